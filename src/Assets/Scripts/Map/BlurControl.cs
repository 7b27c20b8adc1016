/*
 * Fades the main camera's Blur effect in or out over 0.2 seconds of unscaled time. EnableBlur sets
 * the start and target values, and Update interpolates between them each frame. Once a fade-in is
 * done, the blur is frozen and the map render is turned off. The blur is only used on devices with
 * a performance level of 4 or more. On other devices m_blur stays null, and both methods do
 * nothing.
 */
using UnityEngine;

using UnityStandardAssets.ImageEffects;

public class BlurControl : MonoBehaviour
{
    private Blur    m_blur;
    private int     m_blurIterationsStart;
    private int     m_blurIterationsTarget;
    private float   m_blurSpreadStart = 0.6f;
    private float   m_blurSpreadTarget = 0.6f;

    private float   m_time;
    private bool    m_enabled = false;

    public bool Enabled { get { return m_enabled; } }

    protected void Update()
    {
        if (m_blur != null && m_blur.enabled)
        {
            // The factor 5 makes the fade last 0.2 seconds. For example, 0.1 seconds after a
            // fade-in from 0 iterations and spread 0, t is 0.5, giving round(1) = 1 iteration and
            // a spread of 0.3.
            float t = Mathf.Clamp01((Time.unscaledTime - m_time) * 5.0f);
            m_blur.iterations = Mathf.RoundToInt(Mathf.Lerp(m_blurIterationsStart, m_blurIterationsTarget, t));
            m_blur.blurSpread = Mathf.Lerp(m_blurSpreadStart, m_blurSpreadTarget, t);

            if(t > 0.99f && m_enabled == false)
            {
                m_blur.enabled = false;
            }
            if(t > 0.99f && m_enabled == true)
            {
                // After a finished fade-in, the blurred image is frozen and the map is no longer
                // rendered behind it.
                m_blur.Freeze(true);
                if (SingletonMono<UIMap>.Created)
                {
                    SingletonMono<UIMap>.Instance.EnableMapRender(false);
                }
            }
            else
            {
                m_blur.Freeze(false);
            }
        }
    }

    public void EnableBlur(bool enabled)
    {
        // The camera's Blur is looked up lazily and only once. Later calls reuse it even if the
        // performance level changes.
        if (m_blur == null && SingletonMonoPersistent<GameApplication>.Created && SingletonMonoPersistent<GameApplication>.Instance.DevicePerfLevel >= 4)
        {
            m_blur = Camera.main.GetComponent<Blur>();
        }

        if (m_blur != null)
        {
            bool wasEnabled = m_blur.enabled;
            if (enabled)
            {
                m_blur.enabled = true;
            }
            else if(SingletonMono<UIMap>.Created)
            {
                // When switching off, map rendering is turned back on right away, so the map is
                // visible again during the fade-out.
                SingletonMono<UIMap>.Instance.EnableMapRender(true);
            }

            m_enabled = enabled;

            // The start values, targets and start time are taken only when the Blur component was
            // not already enabled. A call made while it is already enabled keeps the previous fade
            // values, and only m_enabled changes.
            if (!wasEnabled)
            {
                m_blurIterationsStart = m_blur.iterations;
                m_blurSpreadStart = m_blur.blurSpread;
                m_blurIterationsTarget = enabled ? 2 : 0;
                m_blurSpreadTarget = enabled ? 0.6f : 0.0f;

                m_time = Time.unscaledTime;
            }
        }
    }
}
