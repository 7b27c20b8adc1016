/*
 * Static localization lookup over ConfigData.Inst.Language, with a debug mode that reverses and
 * pads returned strings. Helpers also copy numbered hint strings into PlayerPrefs under a
 * lowercase language prefix and read them back.
 */
using UnityEngine;

public static class LS
{
	private static bool m_localizationDebug = false;

	public static string Format(string key, params object[] args)
	{
		DebugUtils.DevAssert(key != null, "localization key is null");
		if (key == null)
		{
			return string.Empty;
		}
		string text = GetInternal(key);
		if (args.Length == 0)
		{
			return GetDebugString(text);
		}
		// args go through string.Format, so the localized text's {0}-style placeholders must match
		// the args given.
		return GetDebugString(string.Format(text, args));
	}

	public static void Assert(string key)
	{
		DebugUtils.DevAssert(key != null, "null string in localization");
		string value = null;
		ConfigData.Inst.Language.TryGetValue(key, out value);
		DebugUtils.DevAssert(value != null, "localization key not found: " + key);
	}

	public static bool IsValidKey(string key)
	{
		if (ConfigData.Inst.Language == null)
		{
			return false;
		}
		string value = null;
		ConfigData.Inst.Language.TryGetValue(key, out value);
		return value != null;
	}

	public static string Get(string key)
	{
		return GetDebugString(GetInternal(key));
	}

	private static string GetInternal(string key)
	{
		// An empty or unloaded table returns an empty string without asserting.
		if (ConfigData.Inst.Language == null || ConfigData.Inst.Language.Count == 0)
		{
			return string.Empty;
		}
		string value = null;
		ConfigData.Inst.Language.TryGetValue(key, out value);
		DebugUtils.DevAssert(value != null, "missing localization for: " + key);
		if (value == null)
		{
			value = string.Empty;
		}
		return value;
	}

	public static string TryGet(string key)
	{
		string value = null;
		ConfigData.Inst.Language.TryGetValue(key, out value);
		if (value == null)
		{
			// A missing key falls back to the key text itself, which skips the debug transform.
			return key;
		}
		return GetDebugString(value);
	}

	public static string TryLocalize(string str)
	{
		return str;
	}

	public static int LastValidKeyIndex(string prefix)
	{
		// Probes prefix0, prefix1 and onward, and returns the last index found, or -1 if prefix0
		// is missing; a gap ends the scan.
		int num = -1;
		string key;
		do
		{
			num++;
			key = prefix + num;
		}
		while (IsValidKey(key));
		return num - 1;
	}

	public static void SaveLocalHints()
	{
		string text = StateManager.Instance.Settings.Language.ToLower() + ".";
		// Clears previously saved hints from index 0 up to the first absent one, at most 1024,
		// before saving the current language's hints.
		for (int i = 0; i < 1024; i++)
		{
			string key = text + "tr.hint_" + i;
			if (PlayerPrefs.HasKey(key))
			{
				PlayerPrefs.DeleteKey(key);
				continue;
			}
			break;
		}
		int num = 0;
		while (true)
		{
			string text2 = text + "tr.hint_" + num;
			if (!IsValidKey(text2))
			{
				break;
			}
			// The localization key already carries the language prefix, so the PlayerPrefs key is
			// the same string.
			PlayerPrefs.SetString(text2, Get(text2));
			num++;
		}
		PlayerPrefs.Save();
	}

	public static string GetLocalHint(string key)
	{
		string text = StateManager.Instance.Settings.Language.ToLower() + ".";
		return PlayerPrefs.GetString(text + key, string.Empty);
	}

	public static int LastValidLocalKeyIndex(string prefix)
	{
		string text = StateManager.Instance.Settings.Language.ToLower() + ".";
		int num = -1;
		string key;
		do
		{
			num++;
			key = prefix + num;
		}
		while (PlayerPrefs.GetString(text + key, string.Empty) != string.Empty);
		return num - 1;
	}

	public static void ToggleLocalizationDebug()
	{
		m_localizationDebug = !m_localizationDebug;
	}

	private static string GetDebugString(string str)
	{
		if (str != null && m_localizationDebug && str.Length > 0)
		{
			str = ReverseString(str);
			str += "#";
			// The bound re-reads the growing length on each pass. "abc" becomes "cba#", one "0" is
			// added, the next check fails (1 < 1.25 truncated to 1), and the result is "cba#0#".
			for (int i = 0; i < (int)((float)str.Length * 0.25f); i++)
			{
				str += i % 10;
			}
			str += "#";
			return str;
		}
		return str;
	}

	private static string ReverseString(string str)
	{
		char[] array = str.ToCharArray();
		string text = string.Empty;
		for (int num = array.Length - 1; num >= 0; num--)
		{
			text += array[num];
		}
		return text;
	}
}
