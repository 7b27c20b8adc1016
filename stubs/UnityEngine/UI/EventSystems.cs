// Stand-in for Unity's UnityEngine.EventSystems: UIBehaviour (base of UI components) and EventSystem.
namespace UnityEngine.EventSystems
{
	public partial class UIBehaviour : MonoBehaviour
	{
		protected virtual void OnEnable() { }
		protected virtual void OnDisable() { }
		protected virtual void OnBeforeTransformParentChanged() { }
		protected virtual void OnTransformParentChanged() { }
		protected virtual void OnDidApplyAnimationProperties() { }
		public virtual bool IsActive() { return isActiveAndEnabled; }
	}

	public partial class EventSystem : UIBehaviour
	{
		// The last enabled EventSystem; null when the scene has none.
		public static EventSystem current { get; set; }
		public int pixelDragThreshold = 10;
		// No UI raycasting headless: nothing is under a pointer.
		public bool IsPointerOverGameObject() { return false; }

		protected override void OnEnable() { base.OnEnable(); current = this; }
		protected override void OnDisable() { if (current == this) current = null; base.OnDisable(); }
	}
}
