// Stand-in for the Unity engine, written from this game's calls: colliders, Rigidbody, layers, the physics queries and trigger events.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode { VelocityChange }

    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public class PhysicsMaterial : Object
    {
    }

    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public PhysicsMaterial sharedMaterial { get; set; }

        /// <summary>The world-space box around the shape.</summary>
        public Bounds bounds => GetBounds();

        internal abstract Bounds GetBounds();

        // Spheres are tested as true spheres; every other shape as its world bounds.
        internal virtual bool GetSphere(out Vector3 center, out float radius)
        {
            center = default;
            radius = 0f;
            return false;
        }

        internal static float MaxAbs(Vector3 v) => Mathf.Max(Mathf.Abs(v.x), Mathf.Max(Mathf.Abs(v.y), Mathf.Abs(v.z)));
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override Bounds GetBounds()
        {
            Vector3 half = size * 0.5f;
            Bounds box = new Bounds(transform.TransformPoint(center - half), Vector3.zero);
            for (int i = 1; i < 8; i++)
            {
                Vector3 corner = new Vector3((i & 1) != 0 ? half.x : -half.x, (i & 2) != 0 ? half.y : -half.y, (i & 4) != 0 ? half.z : -half.z);
                box.Encapsulate(transform.TransformPoint(center + corner));
            }

            return box;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        internal override bool GetSphere(out Vector3 worldCenter, out float worldRadius)
        {
            worldCenter = transform.TransformPoint(center);
            worldRadius = radius * MaxAbs(transform.lossyScale);
            return true;
        }

        internal override Bounds GetBounds()
        {
            GetSphere(out Vector3 c, out float r);
            return new Bounds(c, Vector3.one * (2f * r));
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;

        internal override Bounds GetBounds()
        {
            Vector3 scale = transform.lossyScale;
            float r = radius * MaxAbs(scale);
            float half = Mathf.Max(0f, height * Mathf.Abs(scale.y) * 0.5f - r);
            Vector3 c = transform.TransformPoint(center);
            Vector3 offset = transform.TransformDirection(Vector3.up).normalized * half;
            Bounds box = new Bounds(c + offset, Vector3.one * (2f * r));
            box.Encapsulate(new Bounds(c - offset, Vector3.one * (2f * r)));
            return box;
        }
    }

    public class Rigidbody : Component
    {
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public Vector3 linearVelocity { get; set; }
        public Vector3 angularVelocity { get; set; }

        // Only the velocity changes; nothing moves the body. Kinematic bodies take no forces, as in the engine.
        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (!isKinematic)
            {
                // The change shows in linearVelocity at once, while Unity applies added forces
                // only at the next physics step.
                linearVelocity += force;
            }
        }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
        /// <summary>
        /// This is always the collider's transform, while Unity gives the transform of the attached
        /// Rigidbody when there is one.
        /// </summary>
        public Transform transform => collider != null ? collider.transform : null;
    }

    public struct LayerMask
    {
        // The engine's built-in layer names; the project adds none.
        private static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };

        public int value { get; set; }

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };

        public static int NameToLayer(string layerName) => layerName == null ? -1 : Array.IndexOf(names, layerName);

        public static string LayerToName(int layer) => layer >= 0 && layer < names.Length ? names[layer] ?? string.Empty : string.Empty;

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string layerName in layerNames)
            {
                int layer = NameToLayer(layerName);
                if (layer >= 0)
                {
                    mask |= 1 << layer;
                }
            }

            return mask;
        }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        // Trigger pairs touching at the last step, by the two colliders' ids (lower first).
        private static Dictionary<(int, int), (Collider A, Collider B)> touching = new Dictionary<(int, int), (Collider, Collider)>();

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return First(Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction, false), out hitInfo);
        }

        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            // Hits come back sorted nearest first, while Unity leaves the order of non-allocating
            // results unspecified.
            return Fill(Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction, false), results);
        }

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return First(Cast(origin, direction, radius, maxDistance, layerMask, queryTriggerInteraction, false), out hitInfo);
        }

        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return SphereCast(ray.origin, radius, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        // Unlike the single cast, this reports colliders the sphere starts in, at distance 0.
        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Fill(Cast(origin, direction, radius, maxDistance, layerMask, queryTriggerInteraction, true), results);
        }

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return OverlapCapsuleNonAlloc(position, position, radius, results, layerMask, queryTriggerInteraction);
        }

        public static int OverlapCapsuleNonAlloc(Vector3 point0, Vector3 point1, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            int count = 0;
            foreach (Collider collider in Candidates(layerMask, queryTriggerInteraction))
            {
                if (count >= results.Length)
                {
                    break;
                }

                if (SegmentDistance(collider, point0, point1) <= radius)
                {
                    results[count++] = collider;
                }
            }

            return count;
        }

        // ---- for the host's frame loop ----

        internal static void StepTriggers()
        {
            List<Collider> live = Candidates(AllLayers, QueryTriggerInteraction.Collide);
            Dictionary<(int, int), (Collider A, Collider B)> now = new Dictionary<(int, int), (Collider, Collider)>();
            for (int i = 0; i < live.Count; i++)
            {
                for (int j = i + 1; j < live.Count; j++)
                {
                    Collider a = live[i];
                    Collider b = live[j];
                    // Any overlapping pair with a trigger gets events here without a Rigidbody,
                    // while Unity sends trigger messages only when at least one of the two
                    // colliders has a Rigidbody.
                    if ((a.isTrigger || b.isTrigger) && a.gameObject != b.gameObject && Overlap(a, b))
                    {
                        if (a.GetInstanceID() > b.GetInstanceID())
                        {
                            (a, b) = (b, a);
                        }

                        now[(a.GetInstanceID(), b.GetInstanceID())] = (a, b);
                    }
                }
            }

            Dictionary<(int, int), (Collider A, Collider B)> before = touching;
            touching = now;
            foreach (KeyValuePair<(int, int), (Collider A, Collider B)> pair in now)
            {
                string message = before.ContainsKey(pair.Key) ? "OnTriggerStay" : "OnTriggerEnter";
                Host.Send(pair.Value.A.gameObject, message, pair.Value.B);
                Host.Send(pair.Value.B.gameObject, message, pair.Value.A);
            }

            // Host.Send skips destroyed and inactive objects.
            foreach (KeyValuePair<(int, int), (Collider A, Collider B)> pair in before)
            {
                if (!now.ContainsKey(pair.Key))
                {
                    Host.Send(pair.Value.A.gameObject, "OnTriggerExit", pair.Value.B);
                    Host.Send(pair.Value.B.gameObject, "OnTriggerExit", pair.Value.A);
                }
            }
        }

        // The cursor is locked at the screen centre, so the ray runs along the main camera's forward.
        internal static void SendMouseDown()
        {
            Camera camera = Camera.main;
            if (camera == null)
            {
                return;
            }

            // All layers are tested, including Ignore Raycast, which Unity leaves out of
            // OnMouseDown, and the ray stops at a fixed 1000 units.
            if (Raycast(camera.transform.position, camera.transform.forward, out RaycastHit hit, 1000f, AllLayers, QueryTriggerInteraction.Collide))
            {
                Host.Send(hit.collider.gameObject, "OnMouseDown", null);
            }
        }

        // ---- geometry ----

        private static List<Collider> Candidates(int layerMask, QueryTriggerInteraction query)
        {
            List<Collider> found = new List<Collider>();
            foreach (Collider collider in Host.FindAll<Collider>(false))
            {
                int layer = collider.gameObject.layer;
                // UseGlobal acts as Collide, so triggers are included, and this stub has no global
                // queries-hit-triggers setting to change that.
                if (collider.enabled && layer >= 0 && layer < 32 && ((1 << layer) & layerMask) != 0
                    && !(query == QueryTriggerInteraction.Ignore && collider.isTrigger))
                {
                    found.Add(collider);
                }
            }

            return found;
        }

        private static bool First(List<RaycastHit> hits, out RaycastHit hitInfo)
        {
            hitInfo = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }

        private static int Fill(List<RaycastHit> hits, RaycastHit[] results)
        {
            int count = Math.Min(hits.Count, results.Length);
            for (int i = 0; i < count; i++)
            {
                results[i] = hits[i];
            }

            return count;
        }

        // A sphere cast is a ray cast against each shape grown by the cast radius. Hits come nearest first.
        private static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask, QueryTriggerInteraction query, bool reportStartInside)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            if (direction.sqrMagnitude < 1e-12f)
            {
                return hits;
            }

            Vector3 d = direction.normalized;
            radius = Mathf.Max(0f, radius);
            foreach (Collider collider in Candidates(layerMask, query))
            {
                bool hit;
                bool inside;
                float t;
                Vector3 point;
                Vector3 normal;
                if (collider.GetSphere(out Vector3 center, out float sphereRadius))
                {
                    hit = RaySphere(origin, d, center, sphereRadius + radius, out t, out inside);
                    Vector3 moved = origin + d * t;
                    normal = (moved - center).sqrMagnitude > 1e-12f ? (moved - center).normalized : -d;
                    point = center + normal * sphereRadius;
                }
                else
                {
                    Bounds box = collider.bounds;
                    Bounds grown = new Bounds(box.center, box.size + Vector3.one * (2f * radius));
                    hit = RayBox(origin, d, grown, out t, out inside, out normal);
                    point = box.ClosestPoint(origin + d * t);
                }

                if (inside)
                {
                    if (reportStartInside)
                    {
                        // For these starting overlaps, Unity returns the zero vector as the point,
                        // while this stub gives the cast origin.
                        hits.Add(new RaycastHit { point = origin, normal = -d, distance = 0f, collider = collider });
                    }
                }
                else if (hit && t <= maxDistance)
                {
                    hits.Add(new RaycastHit { point = point, normal = normal, distance = t, collider = collider });
                }
            }

            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        private static bool RaySphere(Vector3 origin, Vector3 d, Vector3 center, float radius, out float t, out bool inside)
        {
            Vector3 m = origin - center;
            float b = Vector3.Dot(m, d);
            float c = m.sqrMagnitude - radius * radius;
            t = 0f;
            inside = c < 0f;
            float disc = b * b - c;
            if (inside || disc < 0f)
            {
                return false;
            }

            t = -b - Mathf.Sqrt(disc);
            return t >= 0f;
        }

        // Slab test; the normal is that of the face the ray enters by.
        private static bool RayBox(Vector3 origin, Vector3 d, Bounds box, out float t, out bool inside, out Vector3 normal)
        {
            Vector3 lo = box.min;
            Vector3 hi = box.max;
            float enter = float.NegativeInfinity;
            float exit = float.PositiveInfinity;
            int enterAxis = -1;
            t = 0f;
            inside = false;
            normal = Vector3.zero;
            for (int axis = 0; axis < 3; axis++)
            {
                if (Mathf.Abs(d[axis]) < 1e-9f)
                {
                    if (origin[axis] < lo[axis] || origin[axis] > hi[axis])
                    {
                        return false;
                    }

                    continue;
                }

                float t1 = (lo[axis] - origin[axis]) / d[axis];
                float t2 = (hi[axis] - origin[axis]) / d[axis];
                if (Mathf.Min(t1, t2) > enter)
                {
                    enter = Mathf.Min(t1, t2);
                    enterAxis = axis;
                }

                exit = Mathf.Min(exit, Mathf.Max(t1, t2));
            }

            if (enter > exit || exit < 0f)
            {
                return false;
            }

            if (enter < 0f)
            {
                inside = true;
                return false;
            }

            t = enter;
            normal[enterAxis] = d[enterAxis] > 0f ? -1f : 1f;
            return true;
        }

        // Distance from a point to the shape's surface, 0 inside.
        private static float Distance(Collider collider, Vector3 point)
        {
            if (collider.GetSphere(out Vector3 center, out float radius))
            {
                return Mathf.Max(0f, Vector3.Distance(point, center) - radius);
            }

            return Mathf.Sqrt(collider.bounds.SqrDistance(point));
        }

        // Distance from a segment to the shape: the distance to a convex shape is convex along the
        // segment, so a ternary search finds its least value.
        private static float SegmentDistance(Collider collider, Vector3 p0, Vector3 p1)
        {
            if ((p1 - p0).sqrMagnitude < 1e-12f)
            {
                return Distance(collider, p0);
            }

            float lo = 0f;
            float hi = 1f;
            for (int i = 0; i < 40; i++)
            {
                float a = lo + (hi - lo) / 3f;
                float b = hi - (hi - lo) / 3f;
                if (Distance(collider, Vector3.LerpUnclamped(p0, p1, a)) <= Distance(collider, Vector3.LerpUnclamped(p0, p1, b)))
                {
                    hi = b;
                }
                else
                {
                    lo = a;
                }
            }

            return Distance(collider, Vector3.LerpUnclamped(p0, p1, (lo + hi) * 0.5f));
        }

        private static bool Overlap(Collider a, Collider b)
        {
            if (a.GetSphere(out Vector3 center, out float radius))
            {
                return Distance(b, center) <= radius;
            }

            if (b.GetSphere(out center, out radius))
            {
                return Distance(a, center) <= radius;
            }

            return a.bounds.Intersects(b.bounds);
        }
    }
}
