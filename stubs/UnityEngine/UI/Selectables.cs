// Stand-in for Unity's UI controls (Selectable, Button, Slider, InputField, ScrollRect): plain values, no input device.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public partial class Selectable : UIBehaviour
	{
		Image m_image;
		public bool interactable = true;
		public Image image { get { return m_image != null ? m_image : GetComponent<Image>(); } set { m_image = value; } }
	}

	public partial class Button : Selectable
	{
		public UnityEvent onClick = new UnityEvent();
	}

	public partial class Slider : Selectable
	{
		[SerializeField] float m_value;
		public float minValue = 0f, maxValue = 1f;
		public float value { get { return m_value; } set { m_value = Mathf.Clamp(value, minValue, maxValue); } }
	}

	public partial class InputField : Selectable
	{
		public delegate char OnValidateInput(string text, int charIndex, char addedChar);
		public OnValidateInput onValidateInput;
		public string text = "";
		// No keyboard headless: focusing does nothing.
		public void ActivateInputField() { }
	}

	[RequireComponent(typeof(RectTransform))]
	public partial class ScrollRect : UIBehaviour
	{
		public RectTransform content;
		public float horizontalNormalizedPosition, verticalNormalizedPosition;
	}
}
