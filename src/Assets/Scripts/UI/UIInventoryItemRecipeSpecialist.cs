/*
 * Marks a specialist requirement as owned or missing with a ring that is either full in the
 * available colour or empty in the unavailable colour. SetProgress stores the flag, and Update
 * applies it to a per-instance material once the colour manager exists.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIInventoryItemRecipeSpecialist : MonoBehaviour
{
	[SerializeField]
	private Image									m_image;

	[SerializeField]
	private Image                                   m_circle;

	private bool									m_initialized;
	private bool									m_haveIt = false;

	public Image Image
	{
		get { return m_image; }
	}

	private void Awake()
	{
		#region Assert section
		DebugUtils.Assert(m_image != null, "m_image");
		DebugUtils.Assert(m_circle != null, "m_circle");
		#endregion

		if(!m_initialized)
		{
			// Per-instance material copy, so setting _Range here leaves other rings unchanged.
			m_circle.material = new Material(m_circle.material);
			m_initialized = true;
		}
	}


	private void Update()
	{
		if(SingletonMono<ColorManager>.Created)
		{
			Color itemCircleColor = m_haveIt ? SingletonMono<ColorManager>.Instance.ItemAvailable : SingletonMono<ColorManager>.Instance.ItemUnavailable;
			m_circle.material.SetFloat("_Range", m_haveIt ? 1f : 0f);
			m_circle.material.SetColor("_Color", itemCircleColor);
		}
	}

	public void SetProgress(bool haveIt)
	{
		m_haveIt = haveIt;
	}

}
