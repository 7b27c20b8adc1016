/*
 * A camera image effect that blits the screen through a vignette shader, using a power and a tint
 * colour. The material is created from the shader on first use and destroyed when the component is
 * disabled. Without a shader the frame is copied through unchanged.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ColorVignette : MonoBehaviour
{
    [SerializeField]
    Shader  m_curShader;
    /// <summary>
    /// The material is created lazily by the material property. OnDisable destroys it, and it is
    /// rebuilt on next use.
    /// </summary>
    Material m_curMaterial;

    [SerializeField]
    float m_vignettePower = 1.0f;
    [SerializeField]
    Color m_vignetteColor = Color.white;   

    public float VignettePower { get { return m_vignettePower; } set { m_vignettePower = value; } }
    public Color VignetteColor { get { return m_vignetteColor; } set { m_vignetteColor = value; } }

    Material material
    {
        get
        {
            if (m_curMaterial == null && m_curShader != null)
            {
                m_curMaterial = new Material(m_curShader);
                // HideAndDontSave keeps this runtime material out of the hierarchy and out of
                // saved scenes. That is why OnDisable destroys it explicitly.
                m_curMaterial.hideFlags = HideFlags.HideAndDontSave;
            }
            return m_curMaterial;
        }
    }

    void Start()
    {
        if (!SystemInfo.supportsImageEffects)
        {
            // Turns the component off for good on hardware without image effect support, so
            // OnRenderImage is never called there.
            enabled = false;
            return;
        }
    }


    // Called by camera to apply image effect
    void OnRenderImage(RenderTexture sourceTexture, RenderTexture destTexture)
    {
        if (m_curShader != null)
        {
            // "_VignettePower" and "_Color" must match the property names declared in the assigned
            // shader.
            material.SetFloat("_VignettePower", m_vignettePower);
            material.SetColor("_Color", m_vignetteColor);
            Graphics.Blit(sourceTexture, destTexture, material);
        }
        else
        {
            Graphics.Blit(sourceTexture, destTexture);
        }
        
    }

    void Update()
    {
        // The power is clamped to [0, 6] each frame, so a value of 8 set through VignettePower
        // becomes 6 on the next Update.
        m_vignettePower = Mathf.Clamp(m_vignettePower, 0.0f, 6.0f);
    }

    // Clean up any objects we've created
    void OnDisable()
    {
        if (m_curMaterial)
        {
            // DestroyImmediate is used because this component also runs in edit mode, where
            // Destroy is not allowed.
            DestroyImmediate(m_curMaterial);
        }
    }
}
