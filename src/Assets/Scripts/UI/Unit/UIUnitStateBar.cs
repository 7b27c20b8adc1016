using UnityEngine;
using UnityEngine.UI;

public class UIUnitStatBar : MonoBehaviour
{
	[SerializeField] private Image m_fg;
    private CanvasGroup m_canvasGroup;

    private void Awake()
    {
        DebugUtils.Assert(m_fg != null, "m_fg");
        // this is a bit lame, but necessary so that updating the fill amount of a material
        // party doesn't end up effecting every copy of the material that part uses.
        // Instead, it changes only this instance
        m_fg.material = new Material( m_fg.material );
        m_canvasGroup = gameObject.GetComponentInParent<CanvasGroup>();
        // Starts fully opaque. Without a parent CanvasGroup it stays at 1, since Update then never
        // changes it.
        m_fg.material.SetFloat("_GlobalAlpha", 1f);
    }

    private void Update()
    {
        if(m_canvasGroup != null)
        {
            m_fg.material.SetFloat("_GlobalAlpha", m_canvasGroup.alpha);
        }
    }

	public void SetBar(float val)
	{
        // Rounding to tenths, for example 0.46 gives 0.5. The mapping then gives 0.0215 + 0.5 *
        // 0.957 = 0.5, with 0 mapping to 0.0215 and 1 mapping to 0.9785.
        val = Mathf.Round(val * 10) / 10;	// stop value from flickering
        val = 0.0215053763f + (val * 0.9569892f);		// the starting offset in the shader that works with this equation
        val = Mathf.Clamp01(val);
        m_fg.material.SetFloat("_RangeBase", val);
		m_fg.material.SetFloat("_RangeNew", val);
	}
}
