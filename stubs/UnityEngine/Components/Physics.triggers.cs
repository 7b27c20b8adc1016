// Stand-in for the physics step's trigger messages: a trigger collider and another collider, both enabled on active objects,
// one with a Rigidbody (a different one if both have), whose world bounds overlap: OnTriggerEnter the first step, OnTriggerStay
// while they overlap, OnTriggerExit when they part or one is disabled, deactivated or destroyed. Sent to the behaviours on each
// collider's object and on its Rigidbody's object, with the other collider. Collisions are not sent.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static partial class Physics
    {
        static HashSet<(Collider, Collider)> s_touching = new HashSet<(Collider, Collider)>();

        internal static void Triggers()
        {
            var live = Object.FindObjectsOfType<Collider>().Where(c => c.enabled && c.Shape() != null).OrderBy(c => c.GetInstanceID())
                .Select(c => (c, r: c.attachedRigidbody, b: c.bounds)).ToArray();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < live.Length; i++)
                for (int j = i + 1; j < live.Length; j++)
                {
                    var (a, b) = (live[i], live[j]);
                    if ((a.c.isTrigger || b.c.isTrigger) && (a.r != null || b.r != null) && a.r != b.r && a.b.Intersects(b.b)) now.Add((a.c, b.c));
                }
            foreach (var p in s_touching.Where(p => !now.Contains(p)).ToArray()) Send(p, "OnTriggerExit");
            foreach (var p in now) Send(p, s_touching.Contains(p) ? "OnTriggerStay" : "OnTriggerEnter");
            s_touching = now;
        }

        static void Send((Collider a, Collider b) p, string message) { Send(p.a, p.b, message); Send(p.b, p.a, message); }
        static void Send(Collider c, Collider other, string message)
        {
            if (c == null) return;
            var r = c.attachedRigidbody;
            foreach (var go in r != null && r.gameObject != c.gameObject ? new[] { c.gameObject, r.gameObject } : new[] { c.gameObject })
                if (go.activeInHierarchy)
                    foreach (var mb in go.GetComponents<MonoBehaviour>()) if (!mb.m_destroyed) Engine.Message(mb, message, other);
        }
    }
}
