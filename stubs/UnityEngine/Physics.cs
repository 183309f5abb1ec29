// A plain stand-in for Unity's physics: bodies move by their velocity, colliders are spheres that only report touching
// (nothing pushes anything apart), and a ray finds the nearest sphere. It is not Unity.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Flags]
    public enum RigidbodyConstraints { None = 0, FreezePosition = 14 }

    public class Rigidbody : Component
    {
        Vector3 current;
        public RigidbodyConstraints constraints;

        // As in Unity, a velocity that is not a number is refused and the body keeps the one it had.
        public Vector3 velocity
        {
            get { return current; }
            set { if (!float.IsNaN(value.x) && !float.IsNaN(value.y) && !float.IsNaN(value.z)) current = value; }
        }

        /// <summary>
        /// Returns the linear velocity alone, whereas Unity adds the part that comes from angular
        /// velocity.
        /// </summary>
        public Vector3 GetPointVelocity(Vector3 worldPoint) { return velocity; }
    }

    public class Collider : Component
    {
        public bool isTrigger;
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
    }

    public class Collision
    {
        public GameObject gameObject { get; internal set; }
    }

    public struct Ray
    {
        public Vector3 origin, direction;

        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction / direction.magnitude; }
    }

    public struct RaycastHit
    {
        public Transform transform { get; internal set; }
    }

    public static class Physics
    {
        internal static HashSet<(SphereCollider, SphereCollider)> touching = new HashSet<(SphereCollider, SphereCollider)>();

        /// <summary>
        /// No gravity acts here, unlike Unity's default Rigidbody: a body moves only by its
        /// velocity times 0.02 s.
        /// </summary>
        internal static void Step()
        {
            List<SphereCollider> colliders = new List<SphereCollider>();
            foreach (GameObject g in Engine.Objects())
            {
                Rigidbody body = g.GetComponent<Rigidbody>();
                if (body != null && (body.constraints & RigidbodyConstraints.FreezePosition) != RigidbodyConstraints.FreezePosition)
                    g.transform.position = g.transform.position + body.velocity * Time.deltaTime;
                foreach (Component c in g.components)
                    if (c is SphereCollider s) colliders.Add(s);
            }

            HashSet<(SphereCollider, SphereCollider)> now = new HashSet<(SphereCollider, SphereCollider)>();
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    SphereCollider a = colliders[i], b = colliders[j];
                    if (a.GetComponent<Rigidbody>() == null && b.GetComponent<Rigidbody>() == null) continue;
                    if (Vector3.Distance(a.transform.position, b.transform.position) >= a.radius + b.radius) continue;
                    now.Add((a, b));
                    bool trigger = a.isTrigger || b.isTrigger;
                    // Only enter and stay messages are sent: leaving sends no OnTriggerExit or
                    // OnCollisionExit, and solids that stay in contact get no OnCollisionStay,
                    // unlike Unity.
                    if (!touching.Contains((a, b)))
                    {
                        if (trigger)
                        {
                            Tell(a, "OnTriggerEnter", b);
                            Tell(b, "OnTriggerEnter", a);
                        }
                        else
                        {
                            Tell(a, "OnCollisionEnter", new Collision { gameObject = b.gameObject });
                            Tell(b, "OnCollisionEnter", new Collision { gameObject = a.gameObject });
                        }
                    }
                    if (trigger)
                    {
                        Tell(a, "OnTriggerStay", b);
                        Tell(b, "OnTriggerStay", a);
                    }
                }
            touching = now;
        }

        static void Tell(Component to, string message, object argument)
        {
            foreach (Component c in to.gameObject.components.ToArray())
                if (c is MonoBehaviour m && m.started) m.Call(message, argument);
        }

        // The nearest sphere that the ray enters.
        public static bool Raycast(Ray ray, out RaycastHit hit)
        {
            hit = new RaycastHit();
            float nearest = float.MaxValue;
            foreach (GameObject g in Engine.Objects())
                foreach (Component c in g.components)
                {
                    if (!(c is SphereCollider s)) continue;
                    Vector3 o = ray.origin - g.transform.position;
                    float b = Vector3.Dot(o, ray.direction), d = b * b - (Vector3.Dot(o, o) - s.radius * s.radius);
                    if (d < 0) continue;
                    float t = -b - (float)Math.Sqrt(d);
                    if (t >= 0 && t < nearest)
                    {
                        nearest = t;
                        hit.transform = g.transform;
                    }
                }
            return hit.transform != null;
        }
    }
}
