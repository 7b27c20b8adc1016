/*
 * Applies one iPad Pro tweak to its GameObject, once, in Start. The chosen mode picks which
 * component is changed and which of the serialized values are used, and values for other modes are
 * ignored. On other devices, or when m_enableOnShield is off, nothing changes, except that
 * OnlyIPadPro objects are destroyed.
 */
using UnityEngine;
using UI = UnityEngine.UI;

using UnityStandardAssets.ImageEffects;

public class IPadProTweaker : MonoBehaviour
{
    public enum ProTweakMode
    {
        None,
        BigMapSnowstorm,
        MapFow,
        EnableBloom,
        SunGlow,
        OnlyIPadPro,
        SetPreferredwidth,
        SetPreferredheight,
        TopBottomPadding,
        CellSize,
        HeightScaler,
        CampHealthbars,
        RectTransformLocalScale,
    }

    [SerializeField]
    ProTweakMode m_mode;

    [SerializeField]
    [Header("Shader")]
    private Shader m_shader;

    [SerializeField]
    [Header("UI")]
    private float m_preferredWidth;
    [SerializeField]
    private float m_preferredHeight;
    [SerializeField]
    private int m_topPadding;
    [SerializeField]
    private int m_bottomPadding;
    [SerializeField]
    private float m_cellWidth;
    [SerializeField]
    private float m_cellHeight;
    [SerializeField]
    private bool m_enableOnShield = true;

    [SerializeField]
    [Header("Particle systems")]
    private int m_maxParticles = 1;
    [SerializeField]
    private float m_emissionRate = 1.0f;
    [SerializeField]
    private float m_sizeFactor = 1.0f;
    [SerializeField]
    private Color m_tintColor = Color.white;

    [SerializeField]
    private float m_heightScale = 1.0f;

    [SerializeField]
    private Vector3 m_localScale = Vector3.zero;

    void Start()
    {
        // Any device that is not an iPad Pro exits here, and so does any device at all when
        // m_enableOnShield is false.
        if (!SingletonMonoPersistent<GameApplication>.Instance.IsiPadPro || !m_enableOnShield)
        {
            if (m_mode == ProTweakMode.OnlyIPadPro)
            {
                // OnlyIPadPro works the other way round: the object is removed wherever the tweaks
                // do not apply.
                Destroy(gameObject);
            }
            return;
        }

        // Modes without a branch below, such as None, change nothing.
        if (m_mode == ProTweakMode.BigMapSnowstorm)
        {
            ParticleSystem emitter = GetComponent<ParticleSystem>();
            if (emitter != null)
            {
                emitter.maxParticles = m_maxParticles;
                emitter.emissionRate = m_emissionRate;
                // Start size is scaled rather than replaced, for example 2 × 0.5 = 1. Particle
                // count and emission rate are set outright.
                emitter.startSize = emitter.startSize * m_sizeFactor;
            }
        }

        if (m_mode == ProTweakMode.MapFow || m_mode == ProTweakMode.SunGlow)
        {
            if (m_shader != null)
            {
                Renderer r = GetComponent<Renderer>();
                if (r != null)
                {
                    // Assigns a new Material copied from the current one before swapping the
                    // shader, so the change stays on this renderer.
                    r.material = new Material(r.material);
                    r.material.shader = m_shader;

                    // The replacement shader must expose a "_Tint" colour property for the tint to
                    // take effect.
                    r.material.SetColor("_Tint", m_tintColor);
                }
            }

        }

        if (m_mode == ProTweakMode.EnableBloom)
        {
            // Bloom must already be on this same GameObject. This mode only switches it on.
            Bloom bloom = GetComponent<Bloom>();
            if (bloom != null)
            {
                bloom.enabled = true;
            }
        }

        if (m_mode == ProTweakMode.SetPreferredwidth)
        {
            UI.LayoutElement preferred = GetComponent<UI.LayoutElement>();
            if(preferred != null)
            {
                preferred.preferredWidth = m_preferredWidth;
            }
        }

        if (m_mode == ProTweakMode.SetPreferredheight)
        {
            UI.LayoutElement preferred = GetComponent<UI.LayoutElement>();
            if(preferred != null)
            {
                preferred.preferredHeight = m_preferredHeight;
            }
        }

        if(m_mode == ProTweakMode.TopBottomPadding)
        {
            UI.HorizontalLayoutGroup layout = GetComponent<UI.HorizontalLayoutGroup>();
            if(layout != null)
            {
                // The padding values are written directly into the layout group's existing padding
                // object.
                layout.padding.top = m_topPadding;
                layout.padding.bottom = m_bottomPadding;
            }
        }

        if (m_mode == ProTweakMode.CellSize)
        {
            UI.GridLayoutGroup layout = GetComponent<UI.GridLayoutGroup>();
            if(layout != null)
            {
                layout.cellSize = new Vector2(m_cellWidth, m_cellHeight);
            }
        }

        // HeightScaler is the only mode with an extra device check: it is skipped on NVIDIA
        // Shield.
        if (m_mode == ProTweakMode.HeightScaler && !SingletonMonoPersistent<GameApplication>.Instance.IsNVIDIAShield)
        {
            RectTransform rect = GetComponent<RectTransform>();
            if (rect != null)
            {
                // The current height is multiplied by m_heightScale, for example 100 × 1.2 = 120.
                rect.SetHeight(rect.GetHeight() * m_heightScale);
            }
        }

        if (m_mode == ProTweakMode.CampHealthbars)
        {
            RectTransform rect = GetComponent<RectTransform>();
            if (rect != null)
            {
                // Scales each axis by the matching component of m_localScale, for example (1, 1,
                // 1) × (0.8, 0.8, 1) = (0.8, 0.8, 1). Left at the default of zero, every axis
                // becomes zero.
                rect.localScale = new Vector3(rect.localScale.x * m_localScale.x, rect.localScale.y * m_localScale.y, rect.localScale.z * m_localScale.z);
            }
        }
    }
}
