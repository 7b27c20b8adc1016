// Stand-in for Unity's UI layout (layout groups, LayoutElement, LayoutRebuilder, CanvasScaler, RectOffset): they keep their settings and lay nothing out.
using UnityEngine.EventSystems;

namespace UnityEngine
{
	[System.Serializable]
	public partial class RectOffset
	{
		public int left, right, top, bottom;
	}
}

namespace UnityEngine.UI
{
	public interface ILayoutElement
	{
		void CalculateLayoutInputHorizontal();
		void CalculateLayoutInputVertical();
		float minWidth { get; }
		float preferredWidth { get; }
		float flexibleWidth { get; }
		float minHeight { get; }
		float preferredHeight { get; }
		float flexibleHeight { get; }
		int layoutPriority { get; }
	}

	public interface ILayoutIgnorer
	{
		bool ignoreLayout { get; }
	}

	[RequireComponent(typeof(RectTransform))]
	public abstract partial class LayoutGroup : UIBehaviour
	{
		public RectOffset padding = new RectOffset();
	}

	public abstract partial class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		public float spacing;
	}

	public partial class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

	public partial class GridLayoutGroup : LayoutGroup
	{
		public Vector2 cellSize = new Vector2(100f, 100f);
	}

	[RequireComponent(typeof(RectTransform))]
	public partial class LayoutElement : UIBehaviour
	{
		public float preferredWidth = -1f, preferredHeight = -1f;
	}

	public static partial class LayoutRebuilder
	{
		// Nothing is laid out headless.
		public static void MarkLayoutForRebuild(RectTransform rect) { }
	}

	[RequireComponent(typeof(Canvas))]
	public partial class CanvasScaler : UIBehaviour
	{
		public Vector2 referenceResolution = new Vector2(800f, 600f);
	}
}
