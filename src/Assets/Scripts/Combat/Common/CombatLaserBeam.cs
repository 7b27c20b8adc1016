/*
 * Finds the parts of a laser beam and tints them by the firing side. Init caches the base, hit,
 * glare and sparkle children only when they are not cached yet, so reuse skips the lookups, then
 * applies the enemy or friendly colour. Update keeps the sparkles on the hit point.
 */
using UnityEngine;

public class CombatLaserBeam : MonoBehaviour
{
	[SerializeField] private Color m_friendlyBeamColor;
	[SerializeField] private Color m_enemyBeamColor;

	private Transform			m_laserBeamBase;
	private Transform			m_laserBeamHit;
	private Transform			m_laserBeamGlare;
	private ParticleSystem		m_sparklesPS;
	private Transform			m_sparkles;

	public Transform			LaserBeamBase =>	m_laserBeamBase;
	public Transform			LaserBeamHit =>		m_laserBeamHit;
	public Transform			LaserBeamGlare =>	m_laserBeamGlare;
	public ParticleSystem		SparklesPS =>		m_sparklesPS;


	public void Init(CombatUnit unit)
	{
		if ( m_laserBeamBase == null )
		{
			m_laserBeamBase = Utilities.FindNamedChildObject(transform, UIPaths.ObjectProjectileLaserABase);
			DebugUtils.Assert(m_laserBeamBase != null, "can't find projectile_laser_a_base");
		}
		if ( m_laserBeamHit == null )
		{
			m_laserBeamHit = Utilities.FindNamedChildObject(transform, UIPaths.ObjectProjectileLaserAHit);
			DebugUtils.Assert(m_laserBeamHit != null, "can't find projectile_laser_a_hit");
		}
		if ( m_laserBeamGlare == null )
		{
			m_laserBeamGlare = Utilities.FindNamedChildObject(transform, UIPaths.ObjectProjectileLaserAGlare);
			DebugUtils.Assert(m_laserBeamGlare != null, "can't find projectile_laser_a_glare");
		}
		if ( m_sparkles == null )
		{
			m_sparkles = Utilities.FindNamedChildObject(transform, UIPaths.ObjectSparkles);
			DebugUtils.Assert(m_sparkles != null, "can't find sparkles");
			// Sits inside the null check, so the conversion runs only on the first Init.
			Utilities.ConvertToDynamicObject(m_sparkles);
			m_sparklesPS = m_sparkles.gameObject.GetComponent<ParticleSystem>();
			DebugUtils.Assert(m_sparklesPS != null, "can't find PS");
		}

		// Reading .material gives each renderer its own material instance, so tinting one beam
		// leaves other objects that share the material unchanged.
		m_laserBeamBase.GetComponent<Renderer>().material.SetColor("_TintColor", unit.Enemy ? m_enemyBeamColor : m_friendlyBeamColor);
		m_laserBeamHit.GetComponent<Renderer>().material.SetColor("_TintColor", unit.Enemy ? m_enemyBeamColor : m_friendlyBeamColor);
		m_laserBeamGlare.GetComponent<Renderer>().material.SetColor("_TintColor", unit.Enemy ? m_enemyBeamColor : m_friendlyBeamColor);
	}

	void Update()
	{
		// Guards frames before the first Init, while m_sparkles is still null.
		if (m_sparkles != null)
		{
			m_sparkles.position = m_laserBeamHit.position;
		}
	}
}
