/*
 * Layout element whose preferred height equals its RectTransform's current width, so a parent
 * layout that sizes children by preferred height makes it square. Its other size values are -1,
 * which layout queries skip, leaving them to other elements. It marks its layout for rebuild when
 * enabled, disabled, reparented or animated.
 */
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[AddComponentMenu("Layout/Square Layout", 140), ExecuteInEditMode, RequireComponent(typeof(RectTransform))]
	public class SquareLayout : UIBehaviour, ILayoutElement, ILayoutIgnorer
	{

		protected SquareLayout()
		{}

		private bool m_IgnoreLayout;
		public virtual bool ignoreLayout                        { get { return m_IgnoreLayout; } }
		public virtual void CalculateLayoutInputHorizontal()
		{}
		public virtual void CalculateLayoutInputVertical()
		{}

		private float m_MinWidth = -1f;
		public virtual float minWidth                           { get { return m_MinWidth; } set { m_MinWidth = value; } }
		private float m_MinHeight = -1f;
		public virtual float minHeight                          { get { return m_MinHeight; } }
		[SerializeField]
		private float m_PreferredWidth = -1f;
		public virtual float preferredWidth                     { get { return m_PreferredWidth; } }
		private float m_PreferredHeight;
		public virtual float preferredHeight                    {
			get { 
				RectTransform rTrans = GetComponent<RectTransform>();
				// Read at query time, not cached: a width of 120 yields a preferred height of 120.
				return rTrans.GetWidth();
			}
		}
		private float m_FlexibleWidth = -1f;
		public virtual float flexibleWidth                      { get { return m_FlexibleWidth; } }
		private float m_FlexibleHeight = -1f;
		public virtual float flexibleHeight                     { get { return m_FlexibleHeight; } }
		/// <summary>
		/// Priority 1 outranks the 0 used by Image and Text, so this preferred height wins over
		/// theirs.
		/// </summary>
		public virtual int layoutPriority                       { get { return 1; } }

		protected override void OnEnable()
		{
			base.OnEnable();
			SetDirty();
		}

		protected override void OnTransformParentChanged()
		{
			SetDirty();
		}

		protected override void OnDisable()
		{
			SetDirty();
			base.OnDisable();
		}

		protected override void OnDidApplyAnimationProperties()
		{
			SetDirty();
		}

		protected override void OnBeforeTransformParentChanged()
		{
			SetDirty();
		}

		protected void SetDirty()
		{
			// Inactive components skip marking the rebuild.
			if( !IsActive() )
				return;

			LayoutRebuilder.MarkLayoutForRebuild( transform as RectTransform );
		}
	}
}
