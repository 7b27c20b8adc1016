// Stand-in for Unity's RectTransform, Canvas, CanvasGroup and ICanvasRaycastFilter (UI layout on top of Transform).
namespace UnityEngine
{
	public partial class RectTransform : Transform
	{
		public enum Axis { Horizontal, Vertical }

		[SerializeField] Vector2 m_anchorMin = new Vector2(0.5f, 0.5f), m_anchorMax = new Vector2(0.5f, 0.5f), m_pivot = new Vector2(0.5f, 0.5f);
		public Vector2 sizeDelta = new Vector2(100f, 100f);

		Vector2 ParentSize { get { var p = parent as RectTransform; return p != null ? p.rect.size : Vector2.zero; } }

		// A root object carrying a Canvas spans the screen.
		public Rect rect
		{
			get
			{
				Vector2 ps = ParentSize;
				bool screen = !(parent is RectTransform) && GetComponent<Canvas>() != null;
				float w = screen ? Screen.width : sizeDelta.x + (m_anchorMax.x - m_anchorMin.x) * ps.x;
				float h = screen ? Screen.height : sizeDelta.y + (m_anchorMax.y - m_anchorMin.y) * ps.y;
				return new Rect(-m_pivot.x * w, -m_pivot.y * h, w, h);
			}
		}

		// Where the anchors put the pivot in the parent's space; anchoredPosition is the offset from there.
		Vector2 AnchorReference
		{
			get
			{
				var p = parent as RectTransform;
				if (p == null) return Vector2.zero;
				Rect r = p.rect;
				return new Vector2(r.x + r.width * (m_anchorMin.x + (m_anchorMax.x - m_anchorMin.x) * m_pivot.x),
					r.y + r.height * (m_anchorMin.y + (m_anchorMax.y - m_anchorMin.y) * m_pivot.y));
			}
		}

		public Vector2 anchoredPosition
		{
			get { Vector3 lp = localPosition; Vector2 a = AnchorReference; return new Vector2(lp.x - a.x, lp.y - a.y); }
			set { Vector2 a = AnchorReference; localPosition = new Vector3(a.x + value.x, a.y + value.y, localPosition.z); }
		}

		public Vector3 anchoredPosition3D
		{
			get { Vector2 a = anchoredPosition; return new Vector3(a.x, a.y, localPosition.z); }
			set { anchoredPosition = new Vector2(value.x, value.y); Vector3 lp = localPosition; localPosition = new Vector3(lp.x, lp.y, value.z); }
		}

		public Vector2 anchorMin { get { return m_anchorMin; } set { Vector2 a = anchoredPosition; m_anchorMin = value; anchoredPosition = a; } }
		public Vector2 anchorMax { get { return m_anchorMax; } set { Vector2 a = anchoredPosition; m_anchorMax = value; anchoredPosition = a; } }
		public Vector2 pivot { get { return m_pivot; } set { Vector2 a = anchoredPosition; m_pivot = value; anchoredPosition = a; } }

		public Vector2 offsetMin
		{
			get { Vector2 a = anchoredPosition; return new Vector2(a.x - sizeDelta.x * m_pivot.x, a.y - sizeDelta.y * m_pivot.y); }
			set
			{
				Vector2 o = offsetMin, a = anchoredPosition;
				float dx = value.x - o.x, dy = value.y - o.y;
				sizeDelta = new Vector2(sizeDelta.x - dx, sizeDelta.y - dy);
				anchoredPosition = new Vector2(a.x + dx * (1f - m_pivot.x), a.y + dy * (1f - m_pivot.y));
			}
		}

		public Vector2 offsetMax
		{
			get { Vector2 a = anchoredPosition; return new Vector2(a.x + sizeDelta.x * (1f - m_pivot.x), a.y + sizeDelta.y * (1f - m_pivot.y)); }
			set
			{
				Vector2 o = offsetMax, a = anchoredPosition;
				float dx = value.x - o.x, dy = value.y - o.y;
				sizeDelta = new Vector2(sizeDelta.x + dx, sizeDelta.y + dy);
				anchoredPosition = new Vector2(a.x + dx * m_pivot.x, a.y + dy * m_pivot.y);
			}
		}

		public void SetSizeWithCurrentAnchors(Axis axis, float size)
		{
			Vector2 ps = ParentSize;
			if (axis == Axis.Horizontal) sizeDelta = new Vector2(size - (m_anchorMax.x - m_anchorMin.x) * ps.x, sizeDelta.y);
			else sizeDelta = new Vector2(sizeDelta.x, size - (m_anchorMax.y - m_anchorMin.y) * ps.y);
		}

		// Corners in order bottom-left, top-left, top-right, bottom-right.
		public void GetLocalCorners(Vector3[] corners)
		{
			Rect r = rect;
			corners[0] = new Vector3(r.xMin, r.yMin, 0f);
			corners[1] = new Vector3(r.xMin, r.yMax, 0f);
			corners[2] = new Vector3(r.xMax, r.yMax, 0f);
			corners[3] = new Vector3(r.xMax, r.yMin, 0f);
		}

		public void GetWorldCorners(Vector3[] corners)
		{
			GetLocalCorners(corners);
			for (int i = 0; i < 4; i++) corners[i] = TransformPoint(corners[i]);
		}
	}

	[RequireComponent(typeof(RectTransform))]
	public partial class Canvas : Behaviour { }

	public partial class CanvasGroup : Behaviour
	{
		public float alpha = 1f;
	}

	public interface ICanvasRaycastFilter
	{
		bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
	}
}
