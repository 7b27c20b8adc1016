/*
 * Finds the beam's child effect parts on the first Init and tints them for the owning unit's side.
 * The lookups run only while the base transform is unset, so later Inits on the same object skip
 * them and only recolour. The particle system takes the side colour at full alpha, and the hit and
 * glare materials take it at half alpha through their _TintColor property. The sparkles are
 * converted to a dynamic object when found, and Update keeps them at the hit transform's position.
 */
using UnityEngine;

public class CombatElectroBeam : MonoBehaviour
{
    #region Cached inspector fields

    [SerializeField]
    private Color m_friendlyBeamColor;
    [SerializeField]
    private Color m_enemyBeamColor;
    #endregion

    private Transform m_electroBeamBase;
    private Transform m_electroBeamHit;
    private Transform m_electroBeamGlare;
    private ParticleSystem m_electroBeamPS;
    private ParticleSystem m_sparklesPS;
    private Transform m_sparkles;


    public Transform ElectroBeamBase
    {
        get
        {
            return m_electroBeamBase;
        }
    }

    public Transform ElectroBeamHit
    {
        get
        {
            return m_electroBeamHit;
        }
    }

    public Transform ElectroBeamGlare
    {
        get
        {
            return m_electroBeamGlare;
        }
    }

    public ParticleSystem ElectroBeamPS
    {
        get
        {
            return m_electroBeamPS;
        }
    }

    public ParticleSystem SparklesPS
    {
        get
        {
            return m_sparklesPS;
        }
    }

    public void Init( CombatUnit unit )
    {
        if ( m_electroBeamBase == null )
        {
            if ( m_electroBeamBase == null )
            {
                m_electroBeamBase = Utilities.FindNamedChildObject( transform, UIPaths.ObjectParticleEGPH );
                DebugUtils.Assert(m_electroBeamBase != null, "can't find particle_electrogun_placeholder");
            }

            if ( m_electroBeamHit == null )
            {
                m_electroBeamHit = Utilities.FindNamedChildObject( transform, UIPaths.ObjectParticleEGHit );
                DebugUtils.Assert(m_electroBeamHit != null, "can't find projectile_electrogun_a_hit");
            }

            if ( m_electroBeamPS == null )
            {
                // The particle system is read from the base object found above, so that lookup
                // must succeed first.
                m_electroBeamPS = m_electroBeamBase.gameObject.GetComponent<ParticleSystem>();
                DebugUtils.Assert( m_electroBeamPS != null, "can't find PS" );
            }

            if ( m_electroBeamGlare == null )
            {
                m_electroBeamGlare = Utilities.FindNamedChildObject( transform, UIPaths.ObjectParticleEGGlare );
                DebugUtils.Assert( m_electroBeamGlare != null, "can't find projectile_electrogun_a_glare" );
            }

            if ( m_sparkles == null )
            {
                m_sparkles = Utilities.FindNamedChildObject( transform, UIPaths.ObjectSparkles );
                DebugUtils.Assert( m_sparkles != null, "can't find sparkles" );

                Utilities.ConvertToDynamicObject( m_sparkles );
                m_sparklesPS = m_sparkles.gameObject.GetComponent<ParticleSystem>();
                DebugUtils.Assert( m_sparklesPS != null, "can't find PS" );
            }
        }

        // The side comes from the unit passed in, so a reused beam is recoloured on every Init.
        Color beamColor = unit.Enemy == true ? m_enemyBeamColor : m_friendlyBeamColor;
        m_electroBeamPS.startColor = new Color( beamColor.r, beamColor.g, beamColor.b, 1.0f );
        // Reading Renderer.material gives this renderer its own material instance, so the tint
        // does not change other objects that share the material.
        m_electroBeamHit.GetComponent<Renderer>().material.SetColor( "_TintColor", new Color( beamColor.r, beamColor.g, beamColor.b, 0.5f ) );
        m_electroBeamGlare.GetComponent<Renderer>().material.SetColor( "_TintColor", new Color( beamColor.r, beamColor.g, beamColor.b, 0.5f ) );
    }

    private void Update()
    {
        if ( m_sparkles != null )
        {
            // The sparkles are moved by hand each frame to follow the hit point.
            m_sparkles.position = m_electroBeamHit.position;
        }
    }
}
