/*
 * Holds the color and line constants for an attack-path line. The color defaults to a translucent
 * dark grey, and a static tweakable toggled by the P key controls whether AI paths are shown.
 */
using UnityEngine;

public class CombatAttackPath
{
	public const int MaxPositions = 128;

	public const float LineWidth = 1.4f;

	private LineRenderer m_line;

	private Material m_material;

	private Color m_color = new Color(0.1f, 0.1f, 0.1f, 0.5f);

	private static TweakableBool sm_tweakableAIPath = new TweakableBool("AI.Show AI Paths", false, KeyCode.P);

	public Color Color
	{
		get
		{
			return m_color;
		}
		set
		{
			m_color = value;
		}
	}

	public CombatAttackPath(CombatVehicle vehicle)
	{
	}

	public void Refresh()
	{
	}

	private void SetupLineRenderer()
	{
	}
}
