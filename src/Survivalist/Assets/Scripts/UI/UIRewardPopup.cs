/*
 * Builds a reward popup each time it is enabled under the mission or treasure reward layout. It
 * picks treasure when the convoy's current node has a treasure point of interest, and otherwise
 * the first completed mission. It removes old reward entries, fills the title, description and
 * images, adds one entry per positive amount in the chosen loot box, and toggles tagged children
 * through the layer set. The mission UID or treasure flag is kept until ConfirmClicked, which runs
 * the matching collect command and returns to the map; Escape takes the same path.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIRewardPopup : MonoBehaviour, UIShowHideChildrenLayerIfc
{
    [SerializeField]
    private UIRewardItem m_prefabRewardItem;
    [SerializeField]
    private GameObject m_body;
    [SerializeField]
    private Text m_title;
    [SerializeField]
    private Text m_description;
    [SerializeField]
    private Image m_imageBackground;
    [SerializeField]
    private Image m_imageForeground;
    private string m_missionUID;
    private bool m_treasure;
    /// <summary>
    /// Layer tags read by UIShowHideChildren. On each enable the set is emptied and then given
    /// either "treasure" or "mission", or nothing when neither applies.
    /// </summary>
    private HashSet<string> m_layers = new HashSet<string>( );

    public HashSet<string> Layers
    {
        get { return m_layers; }
    }

    protected void Awake( )
    {
        DebugUtils.Assert( m_prefabRewardItem != null , "m_prefabRewardItem" );
        DebugUtils.Assert( m_body != null , "m_body" );
        DebugUtils.Assert( m_title != null , "m_title" );
        DebugUtils.Assert( m_description != null , "m_description" );
        DebugUtils.Assert( m_imageBackground != null , "m_imageBackground" );
        DebugUtils.Assert( m_imageForeground != null , "m_imageForeground" );
    }

    protected void OnEnable( )
    {
        // Cleared before the early returns so tags from an earlier showing never carry over.
        m_layers.Clear( );

        if( !SingletonMonoPersistent<GameApplication>.Created )
        {
            return;
        }

        // Only the two reward layouts build content, and the reward sound plays only for the
        // mission layout.
        if( !UIShowHide.CurrentLayout.Equals( "missionRewardPopUp" )
            && !UIShowHide.CurrentLayout.Equals( "treasureRewardPopUp" ) )
        {
            return;
        }

        if( UIShowHide.CurrentLayout.Equals( "missionRewardPopUp" ) )
        {
            SingletonMonoPersistent< AudioController >.Instance.PlayClip( AudioGroupID.UI , AudioID.MissionReward , 1 );
        }

        // Resetting both means ConfirmClicked collects nothing when neither a treasure nor a
        // completed mission is found.
        m_missionUID = null;
        m_treasure = false;
        UIRewardItem[] items = m_body.GetComponentsInChildren<UIRewardItem>( );
        foreach( UIRewardItem item in items )
        {
            // Entries are destroyed immediately rather than at the end of the frame, so the old
            // entries are gone before the new ones are parented to the same body.
            DestroyImmediate( item.gameObject );
        }

        m_description.text = string.Empty;

        ConfigLootBox loot = null;
        StatePOI poi = StatePointsOfInterest.Inst.FindByNode( StateConvoy.Inst.CurrentNode );
        if( poi != null && poi.POIType == POIType.treasure )
        {
            m_title.text = LS.Format( "tr.ui.treasure_reward_popup_title" );
            loot = ConfigData.Inst.GetLootBox( poi.LootBoxId );
            m_treasure = true;
            m_layers.Add( "treasure" );
        }
        else
        {
            m_title.text = LS.Format( "tr.ui.mission_complete_popup_title" );
            StateMission stateMission = null;
            // Takes the first completed mission in list order; any other completed missions are
            // not shown in this pass.
            foreach( StateMission sm in StateManager.Instance.StateData.Missions )
            {
                if( sm.IsCompleted )
                {
                    stateMission = sm;
                    break;
                }
            }
            // With no completed mission, only the title is set: the images keep their previous
            // sprites and no rewards are added.
            if( stateMission != null )
            {
                m_missionUID = stateMission.UID;
                ConfigMission cm = ConfigData.Inst.GetMission( stateMission.MissionID );
                DebugUtils.Assert( cm != null , "config mission not found" );
                m_description.text = LS.Get( cm.Name );
                m_imageBackground.sprite = SingletonMono<SpriteStash>.Instance.GetSprite( UIPaths.MAP_UI_UI + cm.BackgroundIcon );
                m_imageForeground.sprite = SingletonMono<SpriteStash>.Instance.GetSprite( UIPaths.MAP_UI_UI + cm.ForegroundIcon );
                loot = ConfigData.Inst.GetLootBox( cm.Rewards );
                m_layers.Add( "mission" );
            }
        }

        // A loot box has three fixed item slots, and any slot with an amount of 0 or less is
        // skipped. For example, amounts 5, 0 and 2 produce two entries.
        if( loot != null )
        {
            if( loot.ItemAmount_1 > 0 )
            {
                AddItem( loot.ItemID_1 , loot.ItemAmount_1 );
            }
            if( loot.ItemAmount_2 > 0 )
            {
                AddItem( loot.ItemID_2 , loot.ItemAmount_2 );
            }
            if( loot.ItemAmount_3 > 0 )
            {
                AddItem( loot.ItemID_3 , loot.ItemAmount_3 );
            }
        }

        // Applies the layer tags collected above, so only children tagged for treasure or mission
        // stay active.
        UIShowHideChildren.ShowHideChildren( this );
    }

    /// <summary>
    /// Instantiates the entry prefab under the body with worldPositionStays set to false, so it
    /// takes local placement from the layout. It then shows the item's inventory icon and the
    /// amount prefixed with x, so 3 becomes "x3".
    /// </summary>
    private void AddItem( string resourceId , int amount )
    {
        UIRewardItem item = Instantiate<UIRewardItem>( m_prefabRewardItem );
        item.gameObject.GetComponent<RectTransform>( ).SetParent( m_body.transform , false );
        item.gameObject.SetActive( true );
        ConfigItem configItem = ConfigData.Inst.GetItem( resourceId );
        item.Image.sprite = SingletonMono<SpriteStash>.Instance.GetSprite( UIPaths.MAP_UI_INVENTORY + configItem.InventoryIcon );
        item.Text.text = "x" + amount;
    }

    public void ConfirmClicked( )
    {
        // Once the layout is already the map this returns at once, so a second confirm after
        // returning does nothing.
        if( UIShowHide.CurrentLayout == "map" )
        {
            return;
        }

        SingletonMono<MapMain>.Instance.ClickSound();

        // A treasure collection is followed by completing the convoy's pending move, while a
        // mission collects by its UID. If neither was set, only the layout changes.
        if (m_treasure)
        {
          GameCollectTreasure.DoIt( );
          SingletonMono< MapConvoy >.Instance.TryCompletePendingMove( );
        }
        else if( m_missionUID != null )
        {
            GameCollectMissionRewardCommand.DoIt( m_missionUID );
        }

        UIShowHide.AuxChangeLayout( "map" );
    }

    private void Update( )
    {
        // Escape confirms only while the application exists and another layout than the map is
        // current.
        if( SingletonMonoPersistent<GameApplication>.Created && UIShowHide.CurrentLayout != "map" )
        {
            if( Input.GetKeyDown( KeyCode.Escape ) )
            {
                ConfirmClicked();
            }
        }
    }

    /// <summary>
    /// Explicit interface implementation that gives UIShowHideChildren this component's GameObject.
    /// </summary>
    GameObject UIShowHideChildrenLayerIfc.gameObject
    {
        get { return gameObject; }
    }
}
