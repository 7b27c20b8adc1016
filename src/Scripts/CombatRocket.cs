/*
 * Flies a pooled rocket from a launching unit toward a target unit and applies the hit. Init,
 * called on each reuse, resets the flight, decides up front whether the shot misses, and starts
 * the effects and launch sound. Update then moves the rocket until it is close enough to the aim
 * point or starts moving away, and finally returns the object to the ObjectPoolManager under the
 * pool ID given to Init. A hitting rocket homes on the target every frame, spawns an explosion and
 * calls Hit; a missing rocket flies at a fixed point and disappears without damage.
 */
using UnityEngine;

public class CombatRocket : MonoBehaviour
{
    public enum CombatRocketType
    {
        Regular,
        RPG
    }

    [SerializeField]
    private GameObject m_rocketExplosion;

    [SerializeField]
    private MeshRenderer m_glare;

    [SerializeField]
    private GameObject m_mesh;

    [SerializeField]
    private GameObject m_jetParticleSystem;

    private CombatUnit m_unit;
    private ConfigWeapon m_configWeapon;
    private CombatUnit m_target;
    private float m_speed;
    private int m_poolID;
    private float m_prevDist;
    private Vector3 m_targetPos;
    private Vector3 m_targetRandom;
    private bool m_alive;
    private MeshRenderer[] m_meshRenderers;
    private GameObject m_rocketExhaust;
    private CombatRocketType m_rocketType;

    private bool m_miss;

    private float m_missTime;

    protected void Awake()
    {
        DebugUtils.Assert(m_jetParticleSystem != null, "m_jetParticleSystem");
        DebugUtils.Assert(m_mesh != null, "m_mesh");

        Utilities.ConvertToDynamicObject(m_jetParticleSystem);
        m_meshRenderers = m_mesh.GetComponentsInChildren<MeshRenderer>();
    }

    public void Init(CombatUnit unit, ConfigWeapon configWeapon, CombatUnit target, float speed, int poolID, CombatRocketType rocketType, Transform currentMuzzle, bool willMiss)
    {
        m_unit = unit;
        m_configWeapon = configWeapon;
        m_target = target;
        m_speed = speed;
        m_poolID = poolID;
        m_rocketType = rocketType;
        // MaxValue ensures the first Update never takes the moving-away branch.
        m_prevDist = float.MaxValue;

        if (m_rocketType == CombatRocketType.Regular)
        {
            // Regular rockets ask the target whether this shot hits; RPG rockets hit unless
            // willMiss forces a miss.
            m_miss = !m_target.WillItHitUnit(m_configWeapon, m_unit.AimedShot, m_unit);
        }
        else
        {
            m_miss = false;
        }

        // if the rocket miss check was done as part of the finishing blow logic, up the miss flag here
        if (willMiss)
        {
            m_miss = true;
        }

        m_targetRandom = Vector3.zero;
        if (m_unit != null)
        {
            // Check to make sure aim assist is not enabled
            if (m_unit.AimedShotEnabled == false && m_rocketType != CombatRocketType.RPG)
            {
                m_targetRandom.x += (Random.Range(-m_configWeapon.XZRandom, m_configWeapon.XZRandom));
                m_targetRandom.z += (Random.Range(-m_configWeapon.XZRandom, m_configWeapon.XZRandom));
            }
        }

        if (m_miss)
        {
            // A miss enlarges the scatter fivefold and raises the aim 5 units, e.g. an X offset of
            // 0.8 becomes 4; with no scatter the rocket passes 5 units above the target center.
            m_targetRandom *= 5f;
            m_targetRandom.y += 5f;
            m_missTime = Time.time;
        }

        m_targetPos = m_target.UnitCenter + m_targetRandom;

        transform.LookAt(m_targetPos);

        if (m_glare != null)
        {
            m_glare.enabled = true;
        }

        m_mesh.SetActive(true);

        foreach (var meshRenderer in m_meshRenderers)
        {
            meshRenderer.enabled = true;
        }

        m_alive = true;

        m_jetParticleSystem.SetActive(true);
        m_jetParticleSystem.GetComponent<ParticleSystem>().Play();

        // spawn exhaust particle
        m_rocketExhaust = Utilities.InstantiateDynamicAsset(UIPaths.COMBAT_PREFAB_PARTICLES + UIPaths.ParticlesRocketExhaust, transform.position, transform.rotation);
        // The exhaust is parented to the muzzle, 1.3 units behind it and turned roughly backwards
        // with up to ±10° of random yaw.
        m_rocketExhaust.transform.parent = currentMuzzle;
        m_rocketExhaust.transform.localPosition = new Vector3(0, 0, -1.3f);
        m_rocketExhaust.transform.Rotate(0, 180f + Random.Range(-10f, 10f), 0);

        // play launching
        var aid = AudioID.Rocket;

        // Case-insensitive name check picks the alternate launch clip.
        if (name.ToLower().Contains("insane"))
        {
            // insane rocket
            aid = AudioID.RocketInsane;
        }

        SingletonMonoPersistent<AudioController>.Instance.PlayClip(AudioGroupID.Weapon, aid, 1f);
    }

    protected void Update()
    {
        if (!m_alive)
        {
            return;
        }

        transform.Translate(Vector3.forward * m_speed * Time.deltaTime);

        // Only a hitting rocket retargets each frame; a missing one keeps the aim point fixed at
        // launch.
        if (!m_miss)
        {
            m_targetPos = m_target.UnitCenter + m_targetRandom;
            transform.LookAt(m_targetPos);
        }

        // The jet system is placed by hand each frame and turned 180° to point backwards.
        m_jetParticleSystem.transform.position = transform.position;
        m_jetParticleSystem.transform.rotation = transform.rotation;
        m_jetParticleSystem.transform.Rotate(0, 180, 0);

        float dist = Vector3.Distance(transform.position, m_targetPos);

        // The growing-distance check catches frames whose step overshoots the HitDistance sphere;
        // e.g. at speed 100 and 0.02 s per frame the rocket moves 2 units per frame.
        if (dist < m_configWeapon.HitDistance || dist > m_prevDist)
        {
            // A missing rocket flies on for 0.5 s after it stops closing in, since m_missTime is
            // refreshed every frame while it still approaches; during that time only its glare and
            // jet are turned off.
            if (!m_miss || Time.time > m_missTime + 0.5f)
            {
                m_alive = false;

                if (m_glare != null)
                {
                    m_glare.enabled = false;
                }

                foreach (var meshRenderer in m_meshRenderers)
                {
                    meshRenderer.enabled = false;
                }

                m_mesh.SetActive(false);

                m_jetParticleSystem.GetComponent<ParticleSystem>().Stop();

                if (!m_miss)
                {
                    var pos = transform.position;

                    // spawn flaming explosion
                    if (m_rocketExplosion != null)
                    {
                        Utilities.InstantiateDynamicObject(m_rocketExplosion, pos);                        
                    }
                }

                if (!m_miss)
                {
                    m_target.Hit(m_configWeapon, m_unit.AimedShot, transform.forward, m_unit, m_unit.Enemy, true);
                }

                // Released for both hits and misses, so the object comes back through Init on its
                // next use.
                SingletonMono<ObjectPoolManager>.Instance.ReleasePoolObject(m_poolID, gameObject);
            }
            else
            {
                if (m_glare != null)
                {
                    m_glare.enabled = false;
                }

                m_jetParticleSystem.GetComponent<ParticleSystem>().Stop();
            }
        }
        else
        {
            m_missTime = Time.time;
        }

        m_prevDist = dist;
    }
}
