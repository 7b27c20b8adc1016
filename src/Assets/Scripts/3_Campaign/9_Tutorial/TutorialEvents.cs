/*
 * A static event hub for the tutorial system: each Notify method raises its event when it has
 * subscribers and does nothing otherwise. Containers announce themselves through it, and items and
 * bubbles report completion through it.
 */
using UnityEngine;

public static class TutorialEvents
{
	//----------------------------------------------------------
	//delegates
	//----------------------------------------------------------
	public delegate void RegisterTutorialDelegate( TutorialContainer tc );
	public delegate void TutorialResetDelegate(string tcID, string id);
	public delegate void TutorialTriggerDelegate( string id );
	public delegate void TutorialTryTriggerDelegate( string id );
	public delegate bool TutorialPushDelegate( string id );
	public delegate void TutorialPopDelegate( string id );
	public delegate void TutorialCompletedDelegate( string id );
	
	//----------------------------------------------------------
	//events
	//----------------------------------------------------------
	public static event RegisterTutorialDelegate OnRegisterTutorial;
	public static event TutorialResetDelegate OnTutorialReset;
	public static event TutorialTriggerDelegate OnTutorialTrigger;
	public static event TutorialTryTriggerDelegate OnTutorialTryTrigger;
	public static event TutorialPushDelegate OnTutorialPush;
	public static event TutorialPopDelegate OnTutorialPop;
	public static event TutorialCompletedDelegate OnTutorialCompleted;
	
	//----------------------------------------------------------
	//Functions
	//----------------------------------------------------------
	public static void NotifyRegisterTutorial( TutorialContainer tc )
	{
		if( OnRegisterTutorial != null )
		{
			OnRegisterTutorial( tc );
		}
	}

	public static void NotifyTutorialReset( string tcID, string id )
	{
		if( OnTutorialReset != null )
		{
			OnTutorialReset( tcID, id );
		}
	}

	public static void NotifyTutorialTrigger( string id )
	{
		if( OnTutorialTrigger != null )
		{
			OnTutorialTrigger( id );
		}
	}

	public static void NotifyTutorialTryTrigger( string id )
	{
		if( OnTutorialTryTrigger != null )
		{
			OnTutorialTryTrigger( id );
		}
	}

	/// <summary>
	/// Returns false when there are no subscribers; with several subscribers, the value returned is
	/// the last handler's.
	/// </summary>
	public static bool NotifyTutorialPush( string id )
	{
		if( OnTutorialPush != null )
		{
			return OnTutorialPush( id );
		}

		return false;
	}

	public static void NotifyTutorialPop( string id )
	{
		if( OnTutorialPop != null )
		{
			OnTutorialPop( id );
		}
	}
	
	public static void NotifyTutorialCompleted( string id )
	{
		if( OnTutorialCompleted != null )
		{
			OnTutorialCompleted( id );
		}
	}
}
