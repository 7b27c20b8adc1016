using UnityEngine;

// The debug menu: while its controls are shown, the game ignores touches meant for the menu
public class TweakableUI : SingletonMono<TweakableUI>
{
	private bool m_showControls = false;

	public bool ShowControls
	{
		get { return m_showControls; }
		set { m_showControls = value; }
	}

	// a menu entry pressed by name ("Group.Name"); false when there is none
	public bool Press(string name)
	{
		Tweakable tweakable = TweakbleManager.Find(name);
		if (tweakable == null)
		{
			return false;
		}
		tweakable.Press();
		return true;
	}
}
