// Stand-in for Unity's UI graphics (Graphic, MaskableGraphic, Image, RawImage, Text): they keep what is set on them and draw nothing.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public partial class Graphic : UIBehaviour
	{
		static Material s_defaultMaterial;
		[SerializeField] Material m_material;
		public Color color = Color.white;
		// Never null, as the engine gives a shared default material.
		public virtual Material material
		{
			get { return m_material != null ? m_material : (s_defaultMaterial != null ? s_defaultMaterial : (s_defaultMaterial = new Material())); }
			set { m_material = value; }
		}
		public RectTransform rectTransform { get { return transform as RectTransform ?? gameObject.AddComponent<RectTransform>(); } }
	}

	public partial class MaskableGraphic : Graphic { }

	public partial class Image : MaskableGraphic
	{
		[SerializeField] float m_fillAmount = 1f;
		public Sprite sprite;
		Sprite m_overrideSprite;
		public Sprite overrideSprite { get { return m_overrideSprite != null ? m_overrideSprite : sprite; } set { m_overrideSprite = value; } }
		public float fillAmount { get { return m_fillAmount; } set { m_fillAmount = Mathf.Clamp01(value); } }
	}

	public partial class RawImage : MaskableGraphic
	{
		public Texture texture;
	}

	public partial class Text : MaskableGraphic
	{
		public string text = "";
		public int fontSize = 14;
	}
}
