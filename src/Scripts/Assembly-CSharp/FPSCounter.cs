/*
 * Shows a frame-rate readout when the "Debug.FPS counter" tweakable is on; Awake switches it on
 * for development builds. Update samples every half second and keeps an overall average and a
 * last-ten average. It formats them with the device performance level, quality level and iPad Pro
 * flag, and picks a size and colour band for OnGUI to draw with.
 */
using System.Collections.Generic;
using UnityEngine;

public class FPSCounter : MonoBehaviour
{
	private enum Annoyance
	{
		Small,
		Medium,
		Large
	}

	private static TweakableBool sm_fpsCounter = new TweakableBool("Debug.FPS counter", false);

	private float m_fpsLastTime;

	private float m_fpsFrames;

	private float m_fpsTotalFPS;

	private float m_fpsTotalUpdates;

	private int m_fpsSkipUpdates;

	private List<float> m_fpsOverTime;

	private Annoyance m_annoyance;

	private string m_fpsText = string.Empty;

	protected void Awake()
	{
		m_fpsFrames = 0f;
		// -1 makes the first Update take a sample immediately, and that sample is one of the ten
		// that are skipped.
		m_fpsLastTime = -1f;
		m_fpsTotalFPS = 0f;
		m_fpsTotalUpdates = 0f;
		m_fpsSkipUpdates = 10;
		m_fpsOverTime = new List<float>();
		if (SingletonMonoPersistent<GameApplication>.Created && SingletonMonoPersistent<GameApplication>.Instance.DevelopmentBuild())
		{
			sm_fpsCounter.Value = true;
		}
	}

	protected void Update()
	{
		if (sm_fpsCounter.Value)
		{
			float realtimeSinceStartup = Time.realtimeSinceStartup;
			m_fpsFrames += 1f;
			if (realtimeSinceStartup > m_fpsLastTime + 0.5f)
			{
				float num = 0f;
				float num2 = 0f;
				// Frames counted since the last sample divided by the elapsed real time; for
				// example, 30 frames over 0.5 s gives 60.
				float num3 = m_fpsFrames / (realtimeSinceStartup - m_fpsLastTime);
				if (m_fpsSkipUpdates == 0)
				{
					m_fpsTotalFPS += num3;
					m_fpsTotalUpdates += 1f;
					num = m_fpsTotalFPS / m_fpsTotalUpdates;
					m_fpsOverTime.Add(num3);
					// Keeps only the last ten samples. The rolling average stays 0 until an
					// eleventh sample arrives and the oldest is dropped.
					if (m_fpsOverTime.Count > 10)
					{
						m_fpsOverTime.RemoveAt(0);
						float num4 = 0f;
						foreach (float item in m_fpsOverTime)
						{
							num4 += item;
						}
						num2 = num4 / (float)m_fpsOverTime.Count;
					}
				}
				else
				{
					m_fpsSkipUpdates--;
				}
				m_fpsFrames = 0f;
				m_fpsLastTime = realtimeSinceStartup;
				m_fpsText = num3.ToString("n1") + " [" + num.ToString("n1") + "/" + num2.ToString("n1") + "] [" + SingletonMonoPersistent<GameApplication>.Instance.DevicePerfLevel.ToString() + ", " + QualitySettings.GetQualityLevel().ToString() + ", " + SingletonMonoPersistent<GameApplication>.Instance.IsiPadPro.ToString() + "]";
				// Bands: 5 to 30 fps is Large (red), 30 to 40 is Medium (yellow), and anything
				// else is Small (white).
				if (num3 < 5f)
				{
					m_annoyance = Annoyance.Small;
				}
				else if (num3 < 30f)
				{
					m_annoyance = Annoyance.Large;
				}
				else if (num3 < 40f)
				{
					m_annoyance = Annoyance.Medium;
				}
				else
				{
					m_annoyance = Annoyance.Small;
				}
			}
		}
	}

	protected void OnGUI()
	{
		GUIStyle gUIStyle = new GUIStyle(GUI.skin.label);
		switch (m_annoyance)
		{
		case Annoyance.Small:
			GUI.skin.label.fontSize = Camera.main.pixelHeight / 50;
			gUIStyle.normal.textColor = Color.white;
			break;
		case Annoyance.Medium:
			GUI.skin.label.fontSize = Camera.main.pixelHeight / 30;
			gUIStyle.normal.textColor = Color.yellow;
			break;
		case Annoyance.Large:
			GUI.skin.label.fontSize = Camera.main.pixelHeight / 15;
			gUIStyle.normal.textColor = Color.red;
			break;
		}
		GUIStyle gUIStyle2 = new GUIStyle(GUI.skin.label);
		gUIStyle2.normal.textColor = Color.black;
		if (sm_fpsCounter.Value)
		{
			// A black copy offset by 2 pixels draws a shadow behind the coloured text.
			GUI.Label(new Rect(12f, 12f, 802f, 102f), m_fpsText, gUIStyle2);
			GUI.Label(new Rect(10f, 10f, 800f, 100f), m_fpsText, gUIStyle);
		}
	}
}
