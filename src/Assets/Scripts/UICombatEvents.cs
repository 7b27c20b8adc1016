/*
 * Static event hub for combat UI. Each notification is a delegate type, a static event and a
 * Notify method that raises the event only when it has at least one subscriber, so notifying with
 * no listeners does nothing. Producers call the Notify methods and consumers add handlers to the
 * On events. A static event keeps its handlers' targets referenced until they unsubscribe, so
 * components must remove their handlers when disabled or destroyed.
 */
using UnityEngine;

public static class UICombatEvents {
	public delegate void LevelWasLoadedDelegate();
	public static event LevelWasLoadedDelegate OnLevelLoaded;
	public static void NotifyLevelWasLoaded() {
		if (UICombatEvents.OnLevelLoaded != null) {
			// Handlers run synchronously on the caller's thread in subscription order; an
			// exception thrown by one skips the remaining handlers and propagates to the Notify
			// caller.
			UICombatEvents.OnLevelLoaded();
		}
	}

	public delegate void CombatBuildCompleteDelegate();
	public static event CombatBuildCompleteDelegate OnCombatBuildComplete;
	public static void NotifyCombatBuildComplete() {
		if (UICombatEvents.OnCombatBuildComplete != null) {
			UICombatEvents.OnCombatBuildComplete();
		}
	}
	public delegate void EnergyChangeDelegate();

	public static event EnergyChangeDelegate OnEnergyChange;
	public static void NotifyEnergyChange() {
		if (OnEnergyChange != null) {
			OnEnergyChange();
		}
	}

	public delegate void EndCombatDelegate();
	public static event EndCombatDelegate OnEndCombat;
	public static void NotifyEndCombat() {
		if (UICombatEvents.OnEndCombat != null) {
			UICombatEvents.OnEndCombat();
		}
	}

	/// <summary>
	/// stars is forwarded unchanged; no range is checked here.
	/// </summary>
	public delegate void ShowCombatResultDelegate(int stars);
	public static event ShowCombatResultDelegate OnShowCombatResult;
	public static void NotifyShowCombatResult(int stars) {
		if (UICombatEvents.OnShowCombatResult != null) {
			UICombatEvents.OnShowCombatResult(stars);
		}
	}

	/// <summary>
	/// Separate from UIMapEvents.OnShowTutorial and OnShowTutorialDone, so combat and map listeners
	/// never hear each other's tutorial notifications.
	/// </summary>
	public delegate void ShowTutorialDelegate();
	public static event ShowTutorialDelegate OnShowTutorial;
	public static void NotifyShowTutorial() {
		if (UICombatEvents.OnShowTutorial != null) {
			UICombatEvents.OnShowTutorial();
		}
	}

	public delegate void ShowTutorialDoneDelegate();
	public static event ShowTutorialDoneDelegate OnShowTutorialDone;
	public static void NotifyShowTutorialDone() {
		if (UICombatEvents.OnShowTutorialDone != null) {
			UICombatEvents.OnShowTutorialDone();
		}
	}

	public delegate void CombatStartDelegate();
	public static event CombatStartDelegate OnCombatStart;
	public static void NotifyCombatStart() {
		if (UICombatEvents.OnCombatStart != null) {
			UICombatEvents.OnCombatStart();
		}
	}

	public delegate void HidePopupsDelegate();
	public static event HidePopupsDelegate OnHidePopups;
	public static void NotifyHidePopups() {
		if (UICombatEvents.OnHidePopups != null) {
			UICombatEvents.OnHidePopups();
		}
	}

	/// <summary>
	/// One event covers both selecting and deselecting, told apart by selected.
	/// </summary>
	public delegate void VehicleSelectedDelegate( CombatVehicle vehicle, bool selected );
	public static event VehicleSelectedDelegate OnVehicleSelected;
	public static void NotifyVehicleSelected( CombatVehicle vehicle, bool selected ) {
		if( UICombatEvents.OnVehicleSelected != null ) {
			UICombatEvents.OnVehicleSelected( vehicle, selected );
		}
	}

	/// <summary>
	/// abilityEndTime is forwarded as given; this class attaches no time base to it.
	/// </summary>
	public delegate void AbilityActivatedDelegate( CombatVehicle vehicle, float abilityEndTime );
	public static event AbilityActivatedDelegate OnAbilityActivated;
	public static void NotifyAbilityActivated( CombatVehicle vehicle, float abilityEndTime ) {
		if( UICombatEvents.OnAbilityActivated != null ) {
			UICombatEvents.OnAbilityActivated( vehicle, abilityEndTime );
		}
	}

	/// <summary>
	/// Both counts come straight from the caller; nothing here checks that they are non-negative or
	/// consistent.
	/// </summary>
	public delegate void EnemyDestroyedDelegate( int enemiesDestroyed, int enemiesLeft );
	public static event EnemyDestroyedDelegate OnEnemyDestroyed;
	public static void NotifyEnemyDestroyed( int enemiesDestroyed, int enemiesLeft ) {
		if( UICombatEvents.OnEnemyDestroyed != null ) {
			UICombatEvents.OnEnemyDestroyed( enemiesDestroyed, enemiesLeft );
		}
	}

	public delegate void UnitDestroyedDelegate( CombatUnit unit );
	public static event UnitDestroyedDelegate OnUnitDestroyed;
	public static void NotifyUnitDestroyed( CombatUnit unit ) {
		if( UICombatEvents.OnUnitDestroyed != null ) {
			UICombatEvents.OnUnitDestroyed( unit );
		}
	}

	/// <summary>
	/// show tells handlers whether to open or close the popup for the given ability.
	/// </summary>
	public delegate void ShowTargetSelectPopupDelegate( ConfigAbility configAbility, bool show );
	public static event ShowTargetSelectPopupDelegate OnShowTargetSelectPopup;
	public static void NotifyShowTargetSelectPopup( ConfigAbility configAbility, bool show ) {
		if( UICombatEvents.OnShowTargetSelectPopup != null ) { OnShowTargetSelectPopup( configAbility, show ); }
	}

	/// <summary>
	/// Uses the same show flag convention as the target select popup, but for a tutorial item.
	/// </summary>
	public delegate void ShowTutorialMsgPopup( TutorialItem ti, bool show );
	public static event ShowTutorialMsgPopup OnShowTutorialMsgPopup;
	public static void NotifyShowTutorialMsgPopup( TutorialItem ti, bool show ) {
		if( UICombatEvents.OnShowTutorialMsgPopup != null ) { OnShowTutorialMsgPopup( ti, show ); }
	}

	/// <summary>
	/// A single event carries both states through pause.
	/// </summary>
	public delegate void PauseDelegate( bool pause );
	public static event PauseDelegate OnPause;
	public static void NotifyPause( bool pause ) {
		if( UICombatEvents.OnPause != null ) { OnPause( pause ); }
	}

	/// <summary>
	/// Distinct from UIMapEvents.OnUIFlash: a flash raised here reaches only combat subscribers,
	/// and this class has no next-frame variant.
	/// </summary>
	public delegate void UIFlashDelegate( string id );
	public static event UIFlashDelegate OnUIFlash;
	public static void NotifyUIFlash( string id ) {
		if( UICombatEvents.OnUIFlash != null ) { OnUIFlash( id ); }
	}
}
