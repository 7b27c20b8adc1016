// Stand-in for the engine's yield instructions, Coroutine and AsyncOperation.
using System.Collections;

namespace UnityEngine
{
	public partial class YieldInstruction { }

	public partial class WaitForSeconds : YieldInstruction
	{
		internal float m_seconds;
		public WaitForSeconds(float seconds) { m_seconds = seconds; }
	}
	public sealed partial class WaitForEndOfFrame : YieldInstruction { }
	public sealed partial class WaitForFixedUpdate : YieldInstruction { }

	public sealed partial class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_owner;
		internal IEnumerator m_routine;
		internal string m_methodName;
		internal bool m_done;
		internal object m_wait;
		internal int m_frame;
		internal float m_until;
	}

	public partial class AsyncOperation : YieldInstruction
	{
		// Done unless the engine has work pending for it (a queued scene load).
		public bool isDone { get; internal set; } = true;
		public float progress { get; internal set; } = 1f;
		public int priority { get; set; }
		public bool allowSceneActivation { get; set; } = true;
	}
}
