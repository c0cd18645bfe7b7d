// Plain stand-in for the Unity engine's physics, written from what the scripts in src/ call: box
// colliders as world boxes, and trigger messages for overlapping boxes when one of them is a trigger.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        /// <summary>The world box around the collider's box under the object's transform.</summary>
        public override Bounds bounds
        {
            get { return transform.WorldBox(center - size * 0.5f, center + size * 0.5f); }
        }
    }

    public class Rigidbody : Component
    {
        public bool useGravity = true;
        public bool isKinematic;
    }

    public static class Physics
    {
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        /// <summary>Sends OnTriggerEnter, OnTriggerStay and OnTriggerExit to the scripts of both objects.</summary>
        internal static void Step()
        {
            var live = Engine.components.OfType<Collider>().Where(c => c && c.enabled && c.gameObject.activeInHierarchy).ToList();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < live.Count; i++)
            {
                for (int j = i + 1; j < live.Count; j++)
                {
                    Collider a = live[i], b = live[j];
                    if ((a.isTrigger || b.isTrigger) && a.gameObject != b.gameObject && a.bounds.Intersects(b.bounds))
                    {
                        now.Add((a, b));
                    }
                }
            }
            foreach (var pair in now)
            {
                Message(pair, touching.Contains(pair) ? "OnTriggerStay" : "OnTriggerEnter");
            }
            foreach (var pair in touching.Where(p => !now.Contains(p)).ToList())
            {
                if (pair.Item1 && pair.Item2)
                {
                    Message(pair, "OnTriggerExit");
                }
            }
            touching = now;
        }

        static void Message((Collider a, Collider b) pair, string message)
        {
            Engine.Send(pair.a.gameObject, message, pair.b);
            if (pair.a && pair.b)
            {
                Engine.Send(pair.b.gameObject, message, pair.a);
            }
        }
    }
}
