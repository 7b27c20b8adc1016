/*
 * Shows the completed-task popup when enabled under the taskCompletedPopUp layout. It reads the
 * mission UID stored in the state memento and replaces any existing mission panel with a new one
 * for that mission. It then clears the memento fields so the same completion is not shown again.
 * Escape goes back to the previous layout.
 */
using System;
using UnityEngine;

public class UITaskCompletedPopUp : MonoBehaviour
{
    [SerializeField]
    private UIMissionPanel m_prefabMissionPanel;
    [SerializeField]
    private GameObject m_missionBody;
    private UIMissionPanel m_missionPanel;

    protected void Awake()
	{
        DebugUtils.Assert( m_prefabMissionPanel != null , "m_prefabMissionPanel" );
        DebugUtils.Assert( m_missionBody != null , "m_missionBody" );
    }

    protected void OnEnable()
	{
        if( !SingletonMonoPersistent< GameApplication >.Created )
        {
            return;
        }

        if( UIShowHide.CurrentLayout != "taskCompletedPopUp" )
        {
            return;
        }

        string msnUID = StateManager.Instance.Memento.TaskCompletedForMission;
        DebugUtils.Assert( msnUID != null , "task completed pop up shouldn't enable without mission uid" );
        StateMission stateMission = StateData.Inst.Missions.Find( ( StateMission m ) =>
        {
            return m.UID == msnUID;
        } );
        DebugUtils.Assert( stateMission != null , "task completed pop up shouldn't enable without mission state" );

        UIMissionPanel[] panels = m_missionBody.GetComponentsInChildren<UIMissionPanel>();
        // Walks backwards and destroys immediately so no stale panel remains beside the new one.
        for( int i = panels.Length - 1 ; i >= 0 ; --i )
        {
            UnityEngine.Object.DestroyImmediate( panels[ i ].gameObject );
        }

        m_missionPanel = Instantiate( m_prefabMissionPanel );
        m_missionPanel.transform.SetParent( m_missionBody.transform , false );
        // The second argument is true only for daily trade and daily fight missions.
        m_missionPanel.Init( msnUID , stateMission.MissionType == MissionType.dailyTrade || stateMission.MissionType == MissionType.dailyFight , false , true , false );

        // Cleared only after the panel is built, with the index reset to -1.
        StateManager.Instance.Memento.TaskCompletedForMission = null;
        StateManager.Instance.Memento.TaskCompletedIndex = -1;
    }
    
    protected void OnDisable()
	{
    }

    private void Update()
    {
        if( SingletonMonoPersistent< GameApplication >.Created )
        {
            if( UIShowHide.CurrentLayout != "map" )
            {
                if( Input.GetKeyDown( KeyCode.Escape ) )
                {
                    SingletonMono< UIMap >.Instance.ClickSound();
                    UIShowHide.AuxChangeLayout( "back" );
                }
            }
        }
    }
}
