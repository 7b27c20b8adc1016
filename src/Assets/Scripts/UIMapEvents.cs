/*
 * Event hub for the map UI, built the same way as the combat one: each Notify method raises its
 * static event only when it has subscribers, and handlers run synchronously before Notify returns.
 * The class derives from SingletonMonoPersistent so that NotifyUIFlashNextFrame can start its
 * coroutine on Instance. Every other Notify method is static and never touches the instance.
 */
using System.Collections;
using System.Collections.Generic;

public class UIMapEvents : SingletonMonoPersistent<UIMapEvents> {
	/// <summary>
	/// Separate from UICombatEvents.OnShowTutorial; subscribers of one never receive the other.
	/// </summary>
	public delegate void ShowTutorialDelegate();
	public static event ShowTutorialDelegate OnShowTutorial;
	public static void NotifyShowTutorial() {
		if( UIMapEvents.OnShowTutorial != null ) {
			UIMapEvents.OnShowTutorial();
		}
	}

	public delegate void ShowTutorialDoneDelegate();
	public static event ShowTutorialDoneDelegate OnShowTutorialDone;
	public static void NotifyShowTutorialDone() {
		if( UIMapEvents.OnShowTutorialDone != null ) {
			UIMapEvents.OnShowTutorialDone();
		}
	}

	public delegate void UpdateInventoryDelegate();
	public static event UpdateInventoryDelegate OnUpdateInventory;
	public static void NotifyUpdateInventory() {
		if( UIMapEvents.OnUpdateInventory != null ) {
			UIMapEvents.OnUpdateInventory();
		}
	}

	public delegate void UpdateWeatherDelegate();
	public static event UpdateWeatherDelegate OnUpdateWeather;
	public static void NotifyUpdateWeather() {
		if( UIMapEvents.OnUpdateWeather != null ) {
			UIMapEvents.OnUpdateWeather();
		}
	}

	public delegate void UpdateMarketInfosDelegate();
	public static event UpdateMarketInfosDelegate OnUpdateMarketInfos;
	public static void NotifyUpdateMarketInfos() {
		if( UIMapEvents.OnUpdateMarketInfos != null ) {
			UIMapEvents.OnUpdateMarketInfos();
		}
	}

	/// <summary>
	/// The event is the plural OnSettingsChanged while the delegate type is the singular
	/// SettingChangedDelegate; subscribe by the event name.
	/// </summary>
	public delegate void SettingChangedDelegate();
	public static event SettingChangedDelegate OnSettingsChanged;
	public static void NotifySettingsChanged() {
		if( UIMapEvents.OnSettingsChanged != null ) {
			UIMapEvents.OnSettingsChanged();
		}
	}

	public delegate void UpdateMissionsDelegate();
	public static event UpdateMissionsDelegate OnUpdateMissions;
	public static void NotifyUpdateMissions() {
		if( UIMapEvents.OnUpdateMissions != null ) {
			UIMapEvents.OnUpdateMissions();
		}
	}

	public delegate void UpdateLeaderboardDelegate();
	public static event UpdateLeaderboardDelegate OnUpdateLeaderboard;
	public static void NotifyUpdateLeaderboard() {
		if( UIMapEvents.OnUpdateLeaderboard != null ) {
			UIMapEvents.OnUpdateLeaderboard();
		}
	}

	public delegate void UpdateBattleResultsDelegate();
	public static event UpdateBattleResultsDelegate OnUpdateBattleResults;
	public static void NotifyUpdateBattleResults() {
		if( UIMapEvents.OnUpdateBattleResults != null ) {
			UIMapEvents.OnUpdateBattleResults();
		}
	}

	public delegate void ArriveAtNodeDelegate( string node );
	public static event ArriveAtNodeDelegate OnArriveAtNode;
	/// <summary>
	/// node is forwarded as given, null included.
	/// </summary>
	public static void NotifyArriveAtNode( string node ) {
		if( UIMapEvents.OnArriveAtNode != null ) {
			UIMapEvents.OnArriveAtNode( node );
		}
	}

	/// <summary>
	/// This class imposes no order between OnAboutToArriveAtNode and OnArriveAtNode; each fires
	/// only when its own Notify is called, and start is passed through unchanged.
	/// </summary>
	public delegate void AboutToArriveAtNodeDelegate( string node, bool start );
	public static event AboutToArriveAtNodeDelegate OnAboutToArriveAtNode;
	public static void NotifyAboutToArriveAtNode( string node, bool start ) {
		if( UIMapEvents.OnAboutToArriveAtNode != null ) {
			UIMapEvents.OnAboutToArriveAtNode( node, start );
		}
	}

	/// <summary>
	/// UIClientMessage subscribes to this while enabled and shows the latest six messages.
	/// </summary>
	public delegate void ClientMessageDelegate( string msg );
	public static event ClientMessageDelegate OnClientMessage;
	public static void NotifyClientMessage( string msg ) {
		if( UIMapEvents.OnClientMessage != null ) {
			UIMapEvents.OnClientMessage( msg );
		}
	}

	public delegate void LangChangedDelegate();
	public static event LangChangedDelegate OnLangChanged;
	public static void NotifyLangChanged() {
		if( UIMapEvents.OnLangChanged != null ) {
			UIMapEvents.OnLangChanged();
		}
	}

	public delegate void UIFlashDelegate( string id );
	public static event UIFlashDelegate OnUIFlash;
	/// <summary>
	/// Raises immediately, inside the caller's frame; NotifyUIFlashNextFrame defers the same event
	/// by one frame.
	/// </summary>
	public static void NotifyUIFlash( string id ) {
		if( UIMapEvents.OnUIFlash != null ) {
			UIMapEvents.OnUIFlash( id );
		}
	}


	/// <summary>
	/// Relies on Instance to host the coroutine; if that GameObject is deactivated or destroyed
	/// before the next frame, Unity stops the coroutine and the flash is never raised.
	/// </summary>
	public static void NotifyUIFlashNextFrame( string id ) {
		Instance.StartCoroutine( Instance.CoroutineUIFlash( id ) );
	}

	private IEnumerator CoroutineUIFlash( string id ) {
		// Resumes on the next frame; subscribers are checked only then, so handlers added or
		// removed in between are honoured.
		yield return null;
		if( UIMapEvents.OnUIFlash != null ) {
			UIMapEvents.OnUIFlash( id );
		}
	}


	public delegate void AssetBundleLoadedDelegate();
	public static event AssetBundleLoadedDelegate OnAssetBundleLoaded;
	/// <summary>
	/// Carries no payload; handlers read any state they need themselves.
	/// </summary>
	public static void NotifyAssetBundleLoaded() {
		if( UIMapEvents.OnAssetBundleLoaded != null ) {
			UIMapEvents.OnAssetBundleLoaded();
		}
	}

	public delegate void VehiclesHealthChangedDelegate();
	public static event VehiclesHealthChangedDelegate OnVehiclesHealthChanged;
	public static void NotifyVehiclesHealthChanged() {
		if( UIMapEvents.OnVehiclesHealthChanged != null ) {
			UIMapEvents.OnVehiclesHealthChanged();
		}
	}

	public delegate void UpdateUIDelegate();
	public static event UpdateUIDelegate OnUpdateUI;
	public static void NotifyUpdateUI() {
		if( UIMapEvents.OnUpdateUI != null ) {
			UIMapEvents.OnUpdateUI();
		}
	}

	public delegate void FocusNotificationDelegate();
	public static event FocusNotificationDelegate OnFocusNotification;
	/// <summary>
	/// The name differs from its event: NotifyFocus raises OnFocusNotification.
	/// </summary>
	public static void NotifyFocus() {
		if( UIMapEvents.OnFocusNotification != null ) {
			UIMapEvents.OnFocusNotification();
		}
	}

	public delegate void PlayerNameChangeDelegate( string suggestion );
	public static event PlayerNameChangeDelegate OnPlayerNameChange;
	/// <summary>
	/// suggestion is forwarded unchanged, including null.
	/// </summary>
	public static void NotifyPlayerNameChange( string suggestion ) {
		if( UIMapEvents.OnPlayerNameChange != null ) {
			UIMapEvents.OnPlayerNameChange( suggestion );
		}
	}
}
