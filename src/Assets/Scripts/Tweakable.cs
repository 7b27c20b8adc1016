using System.Collections.Generic;
using UnityEngine;

// Debug menu values, named "Group.Name", each with an optional key; all are listed in TweakbleManager
public abstract class Tweakable
{
	private string m_name;
	protected KeyCode? m_key;

	protected Tweakable(string name, KeyCode? key)
	{
		m_name = name;
		m_key = key;
		TweakbleManager.AddTweakable(this);
	}

	public string Name { get { return m_name; } }

	public string Group
	{
		get
		{
			int dot = m_name.IndexOf('.');
			return dot < 0 ? string.Empty : m_name.Substring(0, dot);
		}
	}

	public string ShortName()
	{
		return m_name.Substring(m_name.IndexOf('.') + 1);
	}

	// what the menu does when the entry is pressed
	public virtual void Press()
	{
	}

	protected bool KeyPressed()
	{
		return m_key.HasValue && Input.GetKeyDown(m_key.Value);
	}
}

public class TweakableTrigger : Tweakable
{
	private bool m_pressed;
	private int m_keyFrame = -1;

	public TweakableTrigger(string name, KeyCode? adjustKey = null) : base(name, adjustKey)
	{
	}

	// true once: for a press in the menu, or in the frame its key went down
	public bool Value
	{
		get
		{
			if (m_pressed)
			{
				m_pressed = false;
				return true;
			}
			if (m_keyFrame != Time.frameCount && KeyPressed())
			{
				m_keyFrame = Time.frameCount;
				return true;
			}
			return false;
		}
	}

	public override void Press()
	{
		m_pressed = true;
	}
}

public class TweakableBool : Tweakable
{
	private bool m_value;
	private int m_keyFrame = -1;

	public TweakableBool(string name, bool defaultValue, KeyCode? adjustKey = null) : base(name, adjustKey)
	{
		m_value = defaultValue;
	}

	// toggled by its key (once a frame) or by the menu
	public bool Value
	{
		get
		{
			if (m_keyFrame != Time.frameCount && KeyPressed())
			{
				m_keyFrame = Time.frameCount;
				m_value = !m_value;
			}
			return m_value;
		}
		set { m_value = value; }
	}

	public override void Press()
	{
		m_value = !m_value;
	}
}

public class TweakableInt : Tweakable
{
	private int m_value;
	private int m_min;
	private int m_max;

	public TweakableInt(string name, int defaultValue, int min, int max) : base(name, null)
	{
		m_min = min;
		m_max = max;
		Value = defaultValue;
	}

	public int Value
	{
		get { return m_value; }
		set { m_value = Mathf.Clamp(value, m_min, m_max); }
	}
}

public class TweakableFloat : Tweakable
{
	private float m_value;
	private float m_min;
	private float m_max;

	public TweakableFloat(string name, float defaultValue, float min, float max) : base(name, null)
	{
		m_min = min;
		m_max = max;
		Value = defaultValue;
	}

	public float Value
	{
		get { return m_value; }
		set { m_value = Mathf.Clamp(value, m_min, m_max); }
	}
}

public class TweakableLabel : Tweakable
{
	public TweakableLabel(string name, string text) : base(name, null)
	{
		Text = text;
	}

	public string Text { get; set; }
}

public static class TweakbleManager
{
	private static List<Tweakable> sm_tweakables = new List<Tweakable>();

	public static IList<Tweakable> Tweakables { get { return sm_tweakables.AsReadOnly(); } }

	public static void AddTweakable(Tweakable tweakable)
	{
		sm_tweakables.Add(tweakable);
	}

	public static void RemoveTweakable(Tweakable tweakable)
	{
		sm_tweakables.Remove(tweakable);
	}

	public static Tweakable Find(string name)
	{
		return sm_tweakables.Find(t => t.Name == name);
	}
}
