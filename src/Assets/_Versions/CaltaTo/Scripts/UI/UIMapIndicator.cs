/*
 * Keeps a UI marker over a world position. Awake reparents it into the UICamp indicators
 * container, so that instance must exist by then.
 */
using UnityEngine;

public class UIMapIndicator : MonoBehaviour
{
		private void Awake()
		{
			base.transform.SetParent(SingletonMono<UICamp>.Instance.IndicatorsContainer.transform);
		}

		public void SetPosition(Vector3 worldPos)
		{
			this.m_worldPos = worldPos;
		}

		/// <summary>
		/// Each frame, the viewport point is scaled into the container rect's local coordinates,
		/// and z is kept.
		/// </summary>
		private void LateUpdate()
		{
			if (SingletonMono<UICamp>.Created)
			{
				Vector3 vector = Camera.main.WorldToViewportPoint(this.m_worldPos);
				vector.x = vector.x * SingletonMono<UICamp>.Instance.IndicatorsContainer.rect.width + SingletonMono<UICamp>.Instance.IndicatorsContainer.rect.x;
				vector.y = vector.y * SingletonMono<UICamp>.Instance.IndicatorsContainer.rect.height + SingletonMono<UICamp>.Instance.IndicatorsContainer.rect.y;
				RectTransform component = base.GetComponent<RectTransform>();
				component.anchoredPosition = vector;
			}
		}

		private Vector3 m_worldPos;
}
