/*
 * Registers the combat tutorial sequences and supplies the callbacks that create, show, hide and
 * destroy each step's on-screen helper: a bubble, a popup or an animated finger. Start registers
 * the sequences only when GameApplication exists and its TutorialInEditor flag is set; otherwise
 * nothing is built. Each sequence is a TutorialContainer filled with TutorialItems, each built
 * from an id, an optional callback and parameters that the callback later reads from ti.Params. A
 * creation callback spawns its object, stores it in the item's CustomData and installs a matching
 * ShowDelegate and DestroyDelegate, which read CustomData back on later calls. Scene lookups go
 * through the CombatUnitManager and TutorialManager singletons, and a callback returns false when
 * the unit, area or UI element it needs is absent.
 */
using UnityEngine;

public class CombatTutorial : SingletonMono<CombatTutorial>
{
    public enum CT_Type
    {
        VehiclePopup,
    }

    /// <summary>
    /// Read back by PersistentVehicleBubble from the item's second parameter, where Bottom selects
    /// a taller pivot than Top.
    /// </summary>
    public enum TutAlign
    {
        Top,
        Bottom
    }

    private void Start()
    {
        // Both checks must pass, so outside that setup no container is registered.
        if (GameApplication.Created)
        {
            if (GameApplication.Instance.TutorialInEditor)
            {
                CreateFirstTutorial();
            }    
        }
    }

    /// <summary>
    /// Each container receives its items through Add and is closed with End before the variable is
    /// reused for the next container.
    /// </summary>
    private void CreateFirstTutorial()
    {
        TutorialContainer tc = new TutorialContainer("tc.start_combat");
        tc.Add(new TutorialItem("ct.start"));
        tc.Add(new TutorialItem("ct.start_combat", GUIPopup, "tr.combat_tutorial.start_battle"));
        // Here Params[0] is an empty text and Params[1], "mb.combat_start", is the UI id that
        // InitGUIBubble and the GUI bubble helpers pass to FindUIID.
        tc.Add(new TutorialItem("ct.start_tap", PersistentGUIBubble, string.Empty, "mb.combat_start"));
        tc.End();

        tc = new TutorialContainer("tc.generic_combat");
        tc.Add(new TutorialItem("ct.generic.start"));
        tc.Add(new TutorialItem("ct.generic.defend_hq", FriendlyHQBubble, "tr.combat_tutorial.defend.hq"));
        tc.End();
        

        //------ CombatTutorial ----------//
        /// LEVEL 1_0: TUTORIAL FIGHT

        TutorialContainer cc = new TutorialContainer("tc.bat_tutorial.static_fight");
        cc.Add(new TutorialItem("ct.start.bat_tutorial.static_fight"));
        cc.Add(new TutorialItem("ct.icons.bat_tutorial.static_fight", AddEnemyIcons));
        // The trailing float is handed to SharedTutorial.TutorialDelay as this step's delay
        // parameter.
        cc.Add(new TutorialItem("ct.friendly.bat_tutorial.static_fight.delay0", SingletonMono<SharedTutorial>.Instance.TutorialDelay, 1.0f));
        // Finger reads Params[0] as the mode (Draw) and Params[1] as the finger type (Left); both
        // are required because Finger only initialises the finger when at least two parameters
        // exist.
        cc.Add(new TutorialItem("ct.friendly.bat_tutorial.static_fight.finger", Finger, TutorialFinger.FingerMode.Draw, TutorialFinger.FingerType.Left));
        cc.Fallthrough();
        cc.Add(new TutorialItem("ct.friendly.bat_tutorial.static_fight.delay1", SingletonMono<SharedTutorial>.Instance.TutorialDelay, 0.5f));
        // Passing TutAlign.Bottom makes Params.Count equal 2, so PersistentVehicleBubble uses
        // pivot (2.1, 1.3); the Top step below keeps the default (2.1, 0.9).
        cc.Add(new TutorialItem("ct.friendly.bat_tutorial.static_fight.paint", PersistentVehicleBubble, "tr.combat_tutorial.static_fight.paint", TutAlign.Bottom));
        cc.Add(new TutorialItem("ct.friendly.bat_tutorial.static_fight.delay2", SingletonMono<SharedTutorial>.Instance.TutorialDelay, 1.0f));
        cc.Add(new TutorialItem("ct.friendly.bat_tutorial.static_fight.move", PersistentVehicleBubble, "tr.combat_tutorial.static_fight.move", TutAlign.Top));
        cc.Add(new TutorialItem("ct.friendly.bat_tutorial.static_fight.delay3", SingletonMono<SharedTutorial>.Instance.TutorialDelay, 0.5f));
        cc.Add(new TutorialItem("ct.enemy.bat_tutorial.static_fight", EnemyBubble, "tr.combat_tutorial.static_fight.destroy"));
        cc.End();
        
        //------ CombatTutorial ----------//
        /// LEVEL 1_1: TUTORIAL FIRST SEARCH

        cc = new TutorialContainer("tc.bat_tutorial.recon_fight");
        cc.Add(new TutorialItem("ct.start.bat_tutorial.recon_fight"));
        cc.Add(new TutorialItem("ct.icons.bat_tutorial.recon_fight", AddEnemyIcons));
        cc.Add(new TutorialItem("ct.friendly.bat_tutorial.recon_fight.delay0", SingletonMono<SharedTutorial>.Instance.TutorialDelay, 1.0f));
        cc.Add(new TutorialItem("ct.friendly.bat_tutorial.recon_fight.finger", Finger, TutorialFinger.FingerMode.Draw, TutorialFinger.FingerType.Left));
        cc.Fallthrough();
        cc.Add(new TutorialItem("ct.friendly.bat_tutorial.recon_fight.delay1", SingletonMono<SharedTutorial>.Instance.TutorialDelay, 0.5f));
        // The 7.0f becomes Params[1], which VehicleBubble unboxes with a float cast and passes on
        // as the bubble's display time, so it must stay a float literal; a plain int here would
        // throw InvalidCastException.
        cc.Add(new TutorialItem("ct.friendly.bat_tutorial.recon_fight.drive", VehicleBubble, "tr.combat_tutorial.recon_fight.drive", 7.0f));
        cc.Add(new TutorialItem("ct.friendly.bat_tutorial.recon_fight.delay2", SingletonMono<SharedTutorial>.Instance.TutorialDelay, 3.0f));
        cc.Add(new TutorialItem("ct.friendly.bat_tutorial.recon_fight.stop", VehicleBubble, "tr.combat_tutorial.recon_fight.stop", 7.0f));
        cc.End();

        //------ CombatTutorial ----------//
        /// LEVEL 1_2: TUTORIAL FIRST ABILITY

        cc = new TutorialContainer("tc.bat_tutorial.ability_fight");
        cc.Add(new TutorialItem("ct.start.bat_tutorial.ability_fight"));
        cc.Add(new TutorialItem("ct.friendly.bat_tutorial.ability_fight.delay0", SingletonMono<SharedTutorial>.Instance.TutorialDelay, 1.0f));
        cc.Add(new TutorialItem("ct.finger.bat_tutorial.ability_fight", Finger, TutorialFinger.FingerMode.EnergyZone, TutorialFinger.FingerType.Left));
        cc.Fallthrough();
        cc.Add(new TutorialItem("ct.friendly.bat_tutorial.ability_fight.delay1", SingletonMono<SharedTutorial>.Instance.TutorialDelay, 0.5f));
        cc.Add(new TutorialItem("ct.energy.bat_tutorial.ability_fight", CombatAreaBubble, "tr.combat_tutorial.ability_fight.energy"));
        cc.Add(new TutorialItem("ct.friendly.bat_tutorial.ability_fight.delay2", SingletonMono<SharedTutorial>.Instance.TutorialDelay, 0.5f));
        // "cb.ability/0" is the UI id that the GUI bubble looks up; if no such UI element is
        // registered, the step's callback returns false.
        cc.Add(new TutorialItem("ct.ability.bat_tutorial.ability_fight", PersistentGUIBubble, "tr.combat_tutorial.ability_fight.ability", "cb.ability/0"));
        cc.Add(new TutorialItem("ct.enemy.bat_tutorial.ability_fight", PersistentEnemyBubble, "tr.combat_tutorial.ability_fight.enemy"));
        cc.End();

        //------ CombatTutorial ----------//

        cc = new TutorialContainer("tc.bat_tutorial.liberate_shelter_1");
        cc.Add(new TutorialItem("ct.start.bat_tutorial.liberate_shelter_1"));
        cc.Add(new TutorialItem("ct.start.bat_tutorial.liberate_shelter_1.startdelay", SingletonMono<SharedTutorial>.Instance.TutorialDelay, 0.5f));
        cc.Add(new TutorialItem("ct.defend.bat_tutorial.many_recon_fight", EnemyHQBubble, "tr.combat_tutorial.liberate_shelter.hq"));
        cc.Add(new TutorialItem("ct.delay.bat_tutorial.many_recon_fight", SingletonMono<SharedTutorial>.Instance.TutorialDelay, 5.0f));
        cc.Add(new TutorialItem("ct.enemy.bat_tutorial.many_recon_fight", VehicleBubble, "tr.combat_tutorial.recon_fight.critical", 5.0f));
        cc.End();

        //------ CombatTutorial ----------//
        /// LEVEL 1_4: Combat Pause

        cc = new TutorialContainer("tc.combat_pause");
        // This container is ended without any items.
        cc.End();
    }
    
    /// <summary>
    /// Anchors a persistent bubble at the world position of the first combat area, with pivot (1.4,
    /// 1.4).
    /// </summary>
    public bool CombatAreaBubble(TutorialItem ti)
    {
        if(SingletonMono<CombatUnitManager>.Instance.AllCombatAreas.Count > 0)
        {
            return PositionBubbleHelper(ti, SingletonMono<CombatUnitManager>.Instance.AllCombatAreas[0].transform.position, new Vector2(1.4f, 1.4f), true);
        }
        
        Debug.LogWarning("CombatAreaBubble: No matching CombatArea --> FIX!!!");
        return false;
    }

    /// <summary>
    /// Spawns the bubble prefab at the origin and then places it through InitWorldposBubble at pos,
    /// using the localised text for the key in Params[0] and the item id. It wires BubbleShow and
    /// BubbleDestroy so later show and destroy requests reach this object, and it returns true
    /// without checking the instantiate result.
    /// </summary>
    bool PositionBubbleHelper(TutorialItem ti, Vector3 pos, Vector2 pivot, bool persistent = false)
    {
        GameObject bubbleGo = Utilities.InstantiateDynamicAsset(UIPaths.TUTORIAL_PREFABS + UIPaths.PrefabTutorialBubble, Vector3.zero, Quaternion.identity);
        TutorialBubble bubble = bubbleGo.GetComponent<TutorialBubble>();
        bubble.InitWorldposBubble(pos, LS.TryGet((string)ti.Params[0]), ti.ID);
        bubble.SetPivotAndPersistent(pivot, persistent);
        ti.CustomData = bubbleGo;
        ti.ShowDelegate = BubbleShow;
        ti.DestroyDelegate = BubbleDestroy;
        bubble.Show(true, false);
        return true;
    }
    
    public bool VehicleBubble(TutorialItem ti)
    {
        // Takes the display time from Params[1] when the item has more than one parameter,
        // otherwise -1, which is passed unchanged to InitUnitBubble.
        return VehicleBubbleHelper(ti, false, new Vector2(1.7f, 0.8f), ti.Params.Count > 1 ? (float)ti.Params[1] : -1);
    }

    public bool PersistentVehicleBubble(TutorialItem ti)
    {
        Vector2 pivot = new Vector2(2.1f, 0.9f);
        // The exact check Count == 2 means an item with extra parameters keeps the Top pivot even
        // if its second parameter is Bottom.
        if(ti.Params.Count == 2 && ((int)ti.Params[1]) == (int)TutAlign.Bottom)
        {
            pivot = new Vector2(2.1f, 1.3f);
        }
        return VehicleBubbleHelper(ti, true, pivot);
    }

    /// <summary>
    /// Always targets FriendlyUnits[0]; with no friendly units it logs a warning and the step
    /// fails.
    /// </summary>
    public bool VehicleBubbleHelper(TutorialItem ti, bool persistent, Vector2 pivot, float displayTime = -1)
    {
        if (SingletonMono<CombatUnitManager>.Instance.FriendlyUnits.Count > 0)
        {
            return UnitBubbleHelper(ti, SingletonMono<CombatUnitManager>.Instance.FriendlyUnits[0], pivot, persistent, displayTime);
        }
        
        Debug.LogWarning("VehicleBubble: No matching CombatVehicle --> FIX!!!");
        return false;
    }

    /// <summary>
    /// Same wiring as PositionBubbleHelper, but the bubble follows a unit through InitUnitBubble. A
    /// null unit returns false without logging.
    /// </summary>
    bool UnitBubbleHelper(TutorialItem ti, CombatUnit unit, Vector2 pivot, bool persistent, float displayTime = -1)
    {
        if (unit != null)
        {
            GameObject bubbleGo = Utilities.InstantiateDynamicAsset(UIPaths.TUTORIAL_PREFABS + UIPaths.PrefabTutorialBubble, Vector3.zero, Quaternion.identity);
            TutorialBubble bubble = bubbleGo.GetComponent<TutorialBubble>();
            bubble.InitUnitBubble(unit, LS.TryGet((string)ti.Params[0]), ti.ID, displayTime);
            bubble.SetPivotAndPersistent(pivot, persistent);
            ti.CustomData = bubbleGo;
            ti.ShowDelegate = BubbleShow;
            ti.DestroyDelegate = BubbleDestroy;
            bubble.Show(true, false);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Prefers the first friendly unit whose vehicle class is Armored, falls back to the first
    /// friendly unit, and fails only when there are none. It uses pivot (0, 0), no persistence and
    /// no display time.
    /// </summary>
    public bool TankBubble(TutorialItem ti)
    {
        CombatUnit target = null;

        foreach(CombatUnit u in SingletonMono<CombatUnitManager>.Instance.FriendlyUnits)
        {
            if(u.ConfigVehicle.Class == VehicleClass.Armored)
            {
                target = u;
                break;
            }
        }

        if(target == null)
        {
            if(SingletonMono<CombatUnitManager>.Instance.FriendlyUnits.Count > 0)
            {
                target = SingletonMono<CombatUnitManager>.Instance.FriendlyUnits[0];
            }
            else
            {
                Debug.LogWarning("TankBubble: No matching CombatUnit --> FIX!!!");
                return false;
            }
        }

        return UnitBubbleHelper(ti, target, new Vector2(0, 0), false);
    }

    public bool EnemyBubble(TutorialItem ti)
    {
        // As with VehicleBubble, Params[1] sets the display time when present; the shown
        // EnemyBubble step passes only a text key, so it gets -1.
        return InitEnemyBubble(ti, false, ti.Params.Count > 1 ? (float)ti.Params[1] : -1);
    }

    public bool EnemyHQBubble(TutorialItem ti)
    {
        if (SingletonMono<CombatUnitManager>.Instance.EnemyHQ != null)
        {
            return UnitBubbleHelper(ti, SingletonMono<CombatUnitManager>.Instance.EnemyHQ, new Vector2(1.4f, 1.0f), false);
        }
        
        Debug.LogWarning("CampBubble: No matching CombatCamp --> FIX!!!");
        return false;
    }

    public bool FriendlyHQBubble(TutorialItem ti)
    {
        if (SingletonMono<CombatUnitManager>.Instance.FriendlyHQ != null)
        {
            return UnitBubbleHelper(ti, SingletonMono<CombatUnitManager>.Instance.FriendlyHQ, new Vector2(0.9f, 0.5f), false);
        }
        
        Debug.LogWarning("CampBubble: No matching CombatCamp --> FIX!!!");
        return false;
    }

    public bool PersistentEnemyBubble(TutorialItem ti)
    {
        return InitEnemyBubble(ti, true);
    }

    /// <summary>
    /// Attaches to CombatUnitManager.FirstAliveEnemy with pivot (1.4, 0.7); a null result logs a
    /// warning and returns false.
    /// </summary>
    bool InitEnemyBubble(TutorialItem ti, bool persistent, float displayTime = -1)
    {
        if (SingletonMono<CombatUnitManager>.Instance.FirstAliveEnemy != null)
        {
            return UnitBubbleHelper(ti, SingletonMono<CombatUnitManager>.Instance.FirstAliveEnemy, new Vector2(1.4f, 0.7f), persistent, displayTime);
        }
        
        Debug.LogWarning("EnemyBubble: No matching CombatUnit --> FIX!!!");
        return false;
    }

    /// <summary>
    /// When showing, the object is activated before TutorialBubble.Show runs. When hiding,
    /// activation is left alone and only Show(false, hideImmediately) is called.
    /// </summary>
    public void BubbleShow(TutorialItem ti, bool show, bool hideImmediately)
    {
        GameObject bubbleGo = (GameObject)ti.CustomData;

        if (bubbleGo != null)
        {
            if (show)
            {
                bubbleGo.SetActive(true);
            }

            bubbleGo.GetComponent<TutorialBubble>().Show(show, hideImmediately);
        }
    }

    /// <summary>
    /// With destroyImmediately the GameObject is destroyed at once; otherwise removal is delegated
    /// to TutorialBubble.Destroy.
    /// </summary>
    public void BubbleDestroy(TutorialItem ti, bool destroyImmediately)
    {
        GameObject bubbleGo = (GameObject)ti.CustomData;

        if (bubbleGo != null)
        {
            if (destroyImmediately)
            {
                Destroy(bubbleGo);
            }
            else
            {
                bubbleGo.GetComponent<TutorialBubble>().Destroy();
            }
        }
    }

    public bool GUIBubble(TutorialItem ti)
    {
        return InitGUIBubble(ti, false);
    }

    public bool PersistentGUIBubble(TutorialItem ti)
    {
        return InitGUIBubble(ti, true);
    }

    /// <summary>
    /// Params[1] must be a UI id known to TutorialManager; if FindUIID finds nothing, no bubble is
    /// made and the step fails.
    /// </summary>
    public bool InitGUIBubble(TutorialItem ti, bool persistent)
    {
        TutorialManager.TutorialUIID uiid = SingletonMono<TutorialManager>.Instance.FindUIID((string)ti.Params[1]);
        if(uiid != null)
        {
            GUIBubbleShowHelper(ti, true, false, persistent);
            uiid.uiTutorialID.ShowHighlight(true);
            return true;
        }
        return false;
    }

    public void GUIBubbleShow(TutorialItem ti, bool show, bool hideImmediately)
    {
        GUIBubbleShowHelper(ti, show, hideImmediately, false);
    }

    /// <summary>
    /// On every call this toggles the UI element's highlight, then creates the bubble lazily the
    /// first time it is shown. Creation needs a null CustomData and a found UI id.
    /// </summary>
    public void GUIBubbleShowHelper(TutorialItem ti, bool show, bool hideImmediately, bool persistent)
    {
        GameObject bubbleGo = (GameObject)ti.CustomData;
        TutorialManager.TutorialUIID uiid = SingletonMono<TutorialManager>.Instance.FindUIID((string)ti.Params[1]);
        if (uiid != null)
        {
            uiid.uiTutorialID.ShowHighlight(show);
        }

        // Creation also installs GUIBubbleShow and GUIBubbleDestroy, so later requests come back
        // through this helper. GUIBubbleShow passes persistent as false, so each re-show through
        // it sets the bubble non-persistent.
        if (show && bubbleGo == null && uiid != null)
        {
            bubbleGo = Utilities.InstantiateDynamicAsset(UIPaths.TUTORIAL_PREFABS + UIPaths.PrefabTutorialBubble, Vector3.zero, Quaternion.identity);
            bubbleGo.GetComponent<TutorialBubble>().InitGUIBubble(ti, uiid);
            ti.CustomData = bubbleGo;
            ti.ShowDelegate = GUIBubbleShow;
            ti.DestroyDelegate = GUIBubbleDestroy;
            bubbleGo.GetComponent<TutorialBubble>().Show(true, hideImmediately);
        }

        // This block also runs right after creation, so a newly made bubble gets SetPersistent and
        // a second Show call in the same pass.
        if (bubbleGo != null)
        {
            if (show)
            {
                bubbleGo.SetActive(true);
                bubbleGo.GetComponent<TutorialBubble>().SetPersistent(persistent);
            }

            bubbleGo.GetComponent<TutorialBubble>().Show(show, hideImmediately);
        }
    }

    /// <summary>
    /// Clears the highlight before removing the bubble, so the UI element is unmarked even when no
    /// bubble was ever created.
    /// </summary>
    public void GUIBubbleDestroy(TutorialItem ti, bool destroyImmediately)
    {
        TutorialManager.TutorialUIID uiid = SingletonMono<TutorialManager>.Instance.FindUIID((string)ti.Params[1]);
        if (uiid != null && uiid.uiTutorialID != null)
        {
            uiid.uiTutorialID.ShowHighlight(false);
        }

        GameObject bubbleGo = (GameObject)ti.CustomData;
        if (bubbleGo != null)
        {
            if (destroyImmediately)
            {
                Destroy(bubbleGo);
            }
            else
            {
                bubbleGo.GetComponent<TutorialBubble>().Destroy();
            }
        }
    }

    ///*** CombatPopup ***///
    public bool GUIPopup(TutorialItem ti)
    {
        // Raises the popup event with show true and keeps no object in CustomData; the show and
        // destroy delegates just raise the same event again with the new visibility.
        UICombatEvents.NotifyShowTutorialMsgPopup(ti, true);
        ti.ShowDelegate = GUIPopupShow;
        ti.DestroyDelegate = GUIPopupDestroy;
        return true;
    }

    public void GUIPopupShow(TutorialItem ti, bool show, bool hideImmediately)
    {
        UICombatEvents.NotifyShowTutorialMsgPopup(ti, show);
    }

    public void GUIPopupDestroy(TutorialItem ti, bool destroyImmediately)
    {
        UICombatEvents.NotifyShowTutorialMsgPopup(ti, false);
    }

    /// <summary>
    /// Adds an indicator to every current enemy unit, then places the item on TutorialManager's
    /// wait list with 0f. Enemies added later get no indicator.
    /// </summary>
    public bool AddEnemyIcons(TutorialItem ti)
    {
        for (int i = 0; i < SingletonMono<CombatUnitManager>.Instance.EnemyUnits.Count; ++i)
        {
            SingletonMono<CombatUnitManager>.Instance.EnemyUnits[i].AddEnemyIndicator();
        }

        SingletonMono<TutorialManager>.Instance.AddToWaitList(ti, 0f);
        return true;
    }

    bool Finger(TutorialItem ti)
    {
        GameObject fingerGo = Utilities.InstantiateDynamicAsset(UIPaths.TUTORIAL_PREFABS + UIPaths.PrefabTutorialFinger, Vector3.zero, Quaternion.identity);
        // With fewer than two parameters the finger is still spawned and stored but never parented
        // or initialised.
        if (fingerGo != null && ti.Params.Count >= 2)
        {
            // Passing false keeps the prefab's local layout under the Tutorials parent instead of
            // preserving its world position.
            fingerGo.transform.SetParent(SingletonMono<CombatUIController>.Instance.Tutorials, false);
            TutorialFinger.FingerMode mode = (TutorialFinger.FingerMode)((int)ti.Params[0]);
            switch (mode)
            {
                case TutorialFinger.FingerMode.Draw:
                    if(SingletonMono<CombatUnitManager>.Instance.FriendlyUnits.Count > 0)
                    {
                        Vector3 position = SingletonMono<CombatUnitManager>.Instance.FriendlyUnits[0].transform.position;
                        // The path starts at the first friendly unit and ends at an offset of
                        // (-0.8, 0, 1) * 55 = (-44, 0, 55); for a unit at (10, 0, 20) the finger
                        // ends at (-34, 0, 75). With no friendly units the finger is left
                        // uninitialised.
                        fingerGo.GetComponent<TutorialFinger>().Init(mode, (TutorialFinger.FingerType)((int)ti.Params[1]), position, position + new Vector3(-0.8f, 0, 1) * 55);
                    }
                    break;
                case TutorialFinger.FingerMode.EnergyZone:
                    if (SingletonMono<CombatUnitManager>.Instance.AllCombatAreas.Count > 0)
                    {
                        Vector3 playerPosition = SingletonMono<CombatUnitManager>.Instance.FriendlyUnits[0].transform.position;
                        Vector3 position = SingletonMono<CombatUnitManager>.Instance.AllCombatAreas[0].transform.position;
                        // Copying the unit's height makes the path from the unit to the first
                        // combat area run level.
                        position.y = playerPosition.y;
                        fingerGo.GetComponent<TutorialFinger>().Init(mode, (TutorialFinger.FingerType)((int)ti.Params[1]), playerPosition, position);
                    }
                    break;
            }
        }

        // This stores whatever was instantiated and returns true in every case, so the step does
        // not fail even when no finger mode matched.
        ti.CustomData = fingerGo;
        ti.ShowDelegate = FingerShow;
        ti.DestroyDelegate = FingerDestroy;
        return true;
    }

    public void FingerShow(TutorialItem ti, bool show, bool hideImmediately)
    {
        GameObject go = (GameObject)ti.CustomData;
        if (go != null)
        {
            // hideImmediately is ignored; the finger is simply activated or deactivated.
            go.SetActive(show);
        }
    }

    public void FingerDestroy(TutorialItem ti, bool destroyImmediately)
    {
        GameObject go = (GameObject)ti.CustomData;
        if (go != null)
        {
            // The finger is always destroyed at once, whatever destroyImmediately says.
            Destroy(go);
        }
    }
}
