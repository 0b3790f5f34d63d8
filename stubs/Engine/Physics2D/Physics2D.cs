// Stand-in of UnityEngine 2D physics: Collider2D (box, circle) hit tests in world space, Physics2D queries and a plain Rigidbody2D.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public Vector2 offset;
        public bool isTrigger;

        /// <summary>World-space box around the shape (z at the transform's depth, no thickness).</summary>
        public Bounds bounds => WorldBounds();

        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();

        internal Vector3 WorldCenter => transform.TransformPoint(new Vector3(offset.x, offset.y, 0f));

        /// <summary>A bare Collider2D is a point at its offset.</summary>
        internal virtual Bounds WorldBounds() => new Bounds(WorldCenter, Vector3.zero);

        public virtual bool OverlapPoint(Vector2 point)
        {
            var b = bounds;
            return point.x >= b.min.x && point.x <= b.max.x && point.y >= b.min.y && point.y <= b.max.y;
        }

        /// <summary>Where a ray first meets the shape (its world bounds here): distance along dir (unit length) and the surface normal.</summary>
        internal virtual bool RayHit(Vector2 origin, Vector2 dir, out float distance, out Vector2 normal)
        {
            // The ray is tested against the world bounds, so it meets a rotated BoxCollider2D on
            // its enclosing axis-aligned rectangle. Unity's raycasts test the rotated box itself.
            var b = bounds;
            float enter = 0f;
            float exit = float.PositiveInfinity;
            normal = -dir;
            distance = 0f;
            for (int axis = 0; axis < 2; axis++)
            {
                float o = axis == 0 ? origin.x : origin.y;
                float d = axis == 0 ? dir.x : dir.y;
                float lo = axis == 0 ? b.min.x : b.min.y;
                float hi = axis == 0 ? b.max.x : b.max.y;
                if (Mathf.Abs(d) < 1e-8f)
                {
                    if (o < lo || o > hi)
                    {
                        return false;
                    }
                    continue;
                }
                float t0 = (lo - o) / d;
                float t1 = (hi - o) / d;
                if (t0 > t1)
                {
                    (t0, t1) = (t1, t0);
                }
                if (t0 > enter)
                {
                    enter = t0;
                    normal = axis == 0 ? new Vector2(-Mathf.Sign(d), 0f) : new Vector2(0f, -Mathf.Sign(d));
                }
                exit = Mathf.Min(exit, t1);
                if (enter > exit)
                {
                    return false;
                }
            }
            distance = enter;
            return true;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;

        internal override Bounds WorldBounds()
        {
            var min = new Vector3(float.PositiveInfinity, float.PositiveInfinity, 0f);
            var max = new Vector3(float.NegativeInfinity, float.NegativeInfinity, 0f);
            for (int i = 0; i < 4; i++)
            {
                var corner = transform.TransformPoint(new Vector3(offset.x + size.x * (i % 2 == 0 ? -0.5f : 0.5f), offset.y + size.y * (i < 2 ? -0.5f : 0.5f), 0f));
                min = new Vector3(Mathf.Min(min.x, corner.x), Mathf.Min(min.y, corner.y), 0f);
                max = new Vector3(Mathf.Max(max.x, corner.x), Mathf.Max(max.y, corner.y), 0f);
            }
            var center = (min + max) / 2f;
            center.z = transform.position.z;
            return new Bounds(center, new Vector3(max.x - min.x, max.y - min.y, 0f));
        }

        /// <summary>Exact for a rotated or scaled box: the point is taken into the box's own space.</summary>
        public override bool OverlapPoint(Vector2 point)
        {
            var local = transform.InverseTransformPoint(new Vector3(point.x, point.y, transform.position.z));
            return Mathf.Abs(local.x - offset.x) <= size.x / 2f && Mathf.Abs(local.y - offset.y) <= size.y / 2f;
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        float WorldRadius
        {
            get
            {
                var s = transform.lossyScale;
                return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y));
            }
        }

        internal override Bounds WorldBounds() => new Bounds(WorldCenter, new Vector3(WorldRadius * 2f, WorldRadius * 2f, 0f));

        public override bool OverlapPoint(Vector2 point) => ((Vector2)WorldCenter - point).sqrMagnitude <= WorldRadius * WorldRadius;

        internal override bool RayHit(Vector2 origin, Vector2 dir, out float distance, out Vector2 normal)
        {
            Vector2 center = WorldCenter;
            float r = WorldRadius;
            Vector2 m = origin - center;
            float b = Vector2.Dot(m, dir);
            float c = m.sqrMagnitude - r * r;
            distance = 0f;
            normal = -dir;
            if (c <= 0f)
            {
                return true;
            }
            float disc = b * b - c;
            if (b > 0f || disc < 0f)
            {
                return false;
            }
            distance = -b - Mathf.Sqrt(disc);
            normal = (origin + dir * distance - center).normalized;
            return true;
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public Vector2 point;
        public Vector2 normal;
        public float distance;
        public float fraction;

        public Transform transform => collider != null ? collider.transform : null;
        public Rigidbody2D rigidbody => collider != null ? collider.attachedRigidbody : null;

        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public static class Physics2D
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        public static Vector2 gravity = new Vector2(0f, -9.81f);
        public static bool queriesHitTriggers = true;
        /// <summary>Whether a ray that starts inside a collider hits it (at distance 0).</summary>
        public static bool queriesStartInColliders = true;

        static IEnumerable<Collider2D> Live(int layerMask) =>
            Object.FindObjectsOfType<Collider2D>().Where(c => ((1 << c.gameObject.layer) & layerMask) != 0 && (queriesHitTriggers || !c.isTrigger));

        /// <summary>The collider under the point; with several, the one nearest the camera (lowest z) first.</summary>
        public static Collider2D OverlapPoint(Vector2 point, int layerMask = DefaultRaycastLayers) => OverlapPointAll(point, layerMask).FirstOrDefault();

        public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask = DefaultRaycastLayers) =>
            Live(layerMask).Where(c => c.OverlapPoint(point)).OrderBy(c => c.transform.position.z).ToArray();

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
            RaycastAll(origin, direction, distance, layerMask).FirstOrDefault();

        /// <summary>Every collider the ray meets within the distance, nearest first.</summary>
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var dir = direction.normalized;
            var hits = new List<RaycastHit2D>();
            foreach (var c in Live(layerMask))
            {
                if (!c.RayHit(origin, dir, out float d, out Vector2 n) || d > distance)
                {
                    continue;
                }
                if (d == 0f && !queriesStartInColliders)
                {
                    continue;
                }
                hits.Add(new RaycastHit2D
                {
                    collider = c,
                    point = origin + dir * d,
                    normal = n,
                    distance = d,
                    fraction = float.IsInfinity(distance) ? 0f : d / Mathf.Max(distance, 1e-8f),
                });
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }
    }

    public enum RigidbodyType2D { Dynamic, Kinematic, Static }
    public enum ForceMode2D { Force, Impulse }

    /// <summary>A body moved once a frame: Dynamic ones by gravity, forces and velocity; Kinematic ones by velocity only.</summary>
    public sealed class Rigidbody2D : Component, IDestroyHandler
    {
        public RigidbodyType2D bodyType = RigidbodyType2D.Dynamic;
        public bool simulated = true;
        public float gravityScale = 1f;
        public float mass = 1f;
        /// <summary>Linear damping: velocity shrinks by 1/(1 + drag*dt) each step.</summary>
        public float drag;

        [NonSerialized] Vector2 linearVelocity;
        [NonSerialized] Vector2 pendingForce;

        static readonly List<Rigidbody2D> all = new List<Rigidbody2D>();

        static Rigidbody2D()
        {
            PlayerLoop.OnFrame += StepAll;
            PlayerLoop.ResetHandlers += () => all.Clear();
        }

        public Rigidbody2D()
        {
            all.Add(this);
        }

        void IDestroyHandler.OnDestroyed()
        {
            all.Remove(this);
        }

        public bool isKinematic
        {
            get => bodyType == RigidbodyType2D.Kinematic;
            set => bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic;
        }

        public Vector2 velocity { get => linearVelocity; set => linearVelocity = value; }

        public Vector2 position
        {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }

        /// <summary>
        /// This moves the transform at once. In Unity, MovePosition takes effect during the next
        /// physics step.
        /// </summary>
        public void MovePosition(Vector2 target) => position = target;

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (mode == ForceMode2D.Impulse)
            {
                linearVelocity += force / mass;
            }
            else
            {
                pendingForce += force;
            }
        }

        static void StepAll()
        {
            foreach (var body in all.ToArray())
            {
                // Bodies advance once per rendered frame by Time.deltaTime. Unity steps them in
                // its fixed update with Time.fixedDeltaTime.
                body.Step(Time.deltaTime);
            }
        }

        void Step(float dt)
        {
            if (destroyed || gameObject == null || !gameObject.activeInHierarchy || !simulated || bodyType == RigidbodyType2D.Static || dt <= 0f)
            {
                return;
            }
            if (bodyType == RigidbodyType2D.Dynamic)
            {
                linearVelocity += (gravity * gravityScale + pendingForce / mass) * dt;
                linearVelocity /= 1f + drag * dt;
            }
            pendingForce = Vector2.zero;
            // The position changes with no collision test, so bodies pass through colliders. Unity
            // resolves contacts.
            position += linearVelocity * dt;
        }

        static Vector2 gravity => Physics2D.gravity;
    }
}
