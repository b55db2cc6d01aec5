// Stand-in for the Unity engine's physics (not the engine itself): a plain step in which rigidbodies
// move by their velocity and fall under gravity, and colliders, each taken as a bounding sphere, send
// the trigger and collision messages. There is no collision response.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionY = 4
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity, angularVelocity;
        public bool useGravity = true, isKinematic;
        public RigidbodyConstraints constraints;
        public float mass = 1;
    }

    public abstract class Collider : Behaviour
    {
        public bool isTrigger;
        internal abstract float Radius { get; }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = new Vector3(1, 1, 1);
        internal override float Radius => size.magnitude / 2;
    }

    public class CapsuleCollider : Collider
    {
        public float radius = 0.5f, height = 2;
        internal override float Radius => Math.Max(radius, height / 2);
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
        internal override float Radius => radius;
    }

    public struct ContactPoint
    {
        public Vector3 point;
    }

    public class Collision
    {
        public GameObject gameObject;
        public Transform transform;
        public ContactPoint[] contacts;
        public Vector3 impulse;
    }

    public static class Physics
    {
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        internal static void Step()
        {
            var live = Engine.Live().ToList();
            foreach (var body in live.SelectMany(g => g.components.OfType<Rigidbody>()).Where(b => !b.isKinematic))
            {
                if (body.useGravity) body.velocity.y -= 9.81f * Time.deltaTime;
                if (body.constraints.HasFlag(RigidbodyConstraints.FreezePositionY)) body.velocity.y = 0;
                body.transform.position += body.velocity * Time.deltaTime;
            }

            var colliders = live.SelectMany(g => g.components.OfType<Collider>()).Where(c => c.enabled).ToList();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    var a = colliders[i];
                    var b = colliders[j];
                    if (a.gameObject == b.gameObject || !a.GetComponentInParent<Rigidbody>() && !b.GetComponentInParent<Rigidbody>()
                        || Vector3.Distance(a.transform.position, b.transform.position) > a.Radius + b.Radius)
                        continue;
                    now.Add((a, b));
                    if (touching.Contains((a, b)))
                        continue;
                    if (a.isTrigger || b.isTrigger)
                    {
                        a.gameObject.Send("OnTriggerEnter", b);
                        b.gameObject.Send("OnTriggerEnter", a);
                    }
                    else
                    {
                        a.gameObject.Send("OnCollisionEnter", Collide(a, b));
                        b.gameObject.Send("OnCollisionEnter", Collide(b, a));
                    }
                }
            }
            foreach (var (a, b) in touching.Where(pair => !now.Contains(pair)))
            {
                if ((a.isTrigger || b.isTrigger) && a.gameObject && b.gameObject)
                {
                    a.gameObject.Send("OnTriggerExit", b);
                    b.gameObject.Send("OnTriggerExit", a);
                }
            }
            touching = now;
        }

        /// <summary>What the collider a is told of b: a contact point between them, and an impulse from
        /// their relative velocity and masses.</summary>
        static Collision Collide(Collider a, Collider b)
        {
            var bodyA = a.GetComponentInParent<Rigidbody>();
            var bodyB = b.GetComponentInParent<Rigidbody>();
            var relative = (bodyA ? bodyA.velocity : Vector3.zero) - (bodyB ? bodyB.velocity : Vector3.zero);
            var mass = bodyA && bodyB ? bodyA.mass * bodyB.mass / (bodyA.mass + bodyB.mass) : (bodyA ? bodyA : bodyB).mass;
            var point = Vector3.Lerp(a.transform.position, b.transform.position, a.Radius / (a.Radius + b.Radius));
            return new Collision { gameObject = b.gameObject, transform = b.transform, contacts = new[] { new ContactPoint { point = point } }, impulse = relative * mass };
        }
    }
}
