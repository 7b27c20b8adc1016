/*
 * Two tutorial-item handlers: one queues the item on the manager's wait list for the delay held in
 * its first parameter, the other reports it complete at once.
 */
using UnityEngine;

public class SharedTutorial : SingletonMono<SharedTutorial>
{			
	public bool TutorialDelay(TutorialItem ti)
	{
		SingletonMono<TutorialManager>.Instance.AddToWaitList(ti, (float)ti.Params[0]);
		return true;
	}
	
	public bool TutorialTracker(TutorialItem ti)
	{
		TutorialEvents.NotifyTutorialCompleted(ti.ID);
		return true;
	}
}
