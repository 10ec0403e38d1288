// Stand-in for UnityEngine's colliders: shapes in their transform's space that the Physics
// queries test (rays are tested in the collider's local space, capsules and meshes by their box;
// overlaps test capsules by their segment and radius, the other shapes by their world box).
using System;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        [field: SerializeField]
        public bool isTrigger { get; set; }

        /// <summary>The shape's box in local space: center and size.</summary>
        internal virtual Bounds LocalBox => new Bounds(Vector3.zero, Vector3.zero);

        public Bounds bounds
        {
            get
            {
                var box = LocalBox;
                var world = new Bounds(transform.TransformPoint(box.center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                {
                    var corner = box.center + Vector3.Scale(box.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
                    world.Encapsulate(transform.TransformPoint(corner));
                }
                return world;
            }
        }

        /// <summary>The square of the distance from the shape to a point (0 inside): by the world box, but for capsules.</summary>
        internal virtual float SqrDistance(Vector3 point) => bounds.SqrDistance(point);

        /// <summary>Whether the two shapes meet: two boxes by their world boxes, a capsule by its segment.</summary>
        internal virtual bool Touches(Collider other) => other is CapsuleCollider ? other.Touches(this) : bounds.Intersects(other.bounds);

        /// <summary>Whether the shape's bounding sphere comes within that distance of the point (a quick first test).</summary>
        internal bool IsNear(Vector3 point, float distance)
        {
            var box = LocalBox;
            var scale = transform.lossyScale;
            float radius = box.extents.magnitude * Math.Max(Math.Abs(scale.x), Math.Max(Math.Abs(scale.y), Math.Abs(scale.z)));
            return (transform.TransformPoint(box.center) - point).sqrMagnitude <= (radius + distance) * (radius + distance);
        }

        /// <summary>Where a ray first meets the shape, if within maxDistance.</summary>
        internal virtual bool Raycast(Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            var sphereBox = LocalBox;
            var lossy = transform.lossyScale;
            float radius = sphereBox.extents.magnitude * Math.Max(Math.Abs(lossy.x), Math.Max(Math.Abs(lossy.y), Math.Abs(lossy.z)));
            var toCenter = transform.TransformPoint(sphereBox.center) - ray.origin;
            float along = Vector3.Dot(toCenter, ray.direction);
            if ((toCenter - ray.direction * along).sqrMagnitude > radius * radius || along < -radius || along - radius > maxDistance)
            {
                return false;
            }
            var toLocal = transform.worldToLocalMatrix;
            var localOrigin = toLocal.MultiplyPoint3x4(ray.origin);
            var localDirection = toLocal.MultiplyVector(ray.direction);
            float scale = localDirection.magnitude;
            if (scale == 0f || !LocalBox.IntersectRay(new Ray(localOrigin, localDirection), out float localDistance))
            {
                return false;
            }
            float distance = localDistance / scale;
            if (distance > maxDistance)
            {
                return false;
            }
            var point = ray.GetPoint(distance);
            hit = new RaycastHit(this, point, BoxNormal(toLocal.MultiplyPoint3x4(point)), distance);
            return true;
        }

        private Vector3 BoxNormal(Vector3 localPoint)
        {
            var box = LocalBox;
            var d = localPoint - box.center;
            var n = Vector3.zero;
            float best = float.MaxValue;
            for (int i = 0; i < 3; i++)
            {
                float gap = Math.Abs(Math.Abs(d[i]) - box.extents[i]);
                if (gap < best)
                {
                    best = gap;
                    n = Vector3.zero;
                    n[i] = Math.Sign(d[i]);
                }
            }
            return transform.TransformDirection(n).normalized;
        }
    }

    public class BoxCollider : Collider
    {
        [field: SerializeField]
        public Vector3 center { get; set; }

        [field: SerializeField]
        public Vector3 size { get; set; } = Vector3.one;

        internal override Bounds LocalBox => new Bounds(center, size);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }

        public float radius { get; set; } = 0.5f;

        internal override Bounds LocalBox => new Bounds(center, Vector3.one * radius * 2f);
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }

        public float radius { get; set; } = 0.5f;

        public float height { get; set; } = 2f;

        public int direction { get; set; } = 1;

        internal override Bounds LocalBox
        {
            get
            {
                var size = Vector3.one * radius * 2f;
                size[direction] = Math.Max(height, radius * 2f);
                return new Bounds(center, size);
            }
        }

        /// <summary>The capsule in world space: the segment between the centres of its two ends, and its radius.</summary>
        private (Vector3 from, Vector3 to, float radius) Segment()
        {
            var scale = transform.lossyScale;
            float worldRadius = radius * Math.Max(Math.Abs(scale[(direction + 1) % 3]), Math.Abs(scale[(direction + 2) % 3]));
            var axis = Vector3.zero;
            axis[direction] = 1f;
            var half = transform.TransformDirection(axis).normalized * Math.Max(0f, height * Math.Abs(scale[direction]) * 0.5f - worldRadius);
            var middle = transform.TransformPoint(center);
            return (middle - half, middle + half, worldRadius);
        }

        internal override float SqrDistance(Vector3 point)
        {
            var (from, to, worldRadius) = Segment();
            var line = to - from;
            float along = line.sqrMagnitude > 0f ? Mathf.Clamp01(Vector3.Dot(point - from, line) / line.sqrMagnitude) : 0f;
            float gap = Math.Max(0f, (point - (from + line * along)).magnitude - worldRadius);
            return gap * gap;
        }

        /// <summary>The other shape's distance to the segment, least where the segment comes nearest (it is convex along it), against the radius.</summary>
        internal override bool Touches(Collider other)
        {
            var (from, to, worldRadius) = Segment();
            var otherBox = other.bounds;
            Func<Vector3, float> sqrDistance = other is CapsuleCollider capsule ? capsule.SqrDistance : otherBox.SqrDistance;
            float low = 0f;
            float high = 1f;
            for (int i = 0; i < 24; i++)
            {
                float a = low + (high - low) / 3f;
                float b = high - (high - low) / 3f;
                if (sqrDistance(Vector3.Lerp(from, to, a)) < sqrDistance(Vector3.Lerp(from, to, b)))
                {
                    high = b;
                }
                else
                {
                    low = a;
                }
            }
            return sqrDistance(Vector3.Lerp(from, to, (low + high) * 0.5f)) <= worldRadius * worldRadius;
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }

        public bool convex { get; set; }

        // As Unity does when the collider is added, the mesh of the object's MeshFilter is taken when none is set.
        internal override Bounds LocalBox => (sharedMesh ?? GetComponent<MeshFilter>()?.sharedMesh)?.bounds ?? base.LocalBox;

    }

    /// <summary>The surface of a terrain's heights: a ray is walked along until it goes from above it to under it.</summary>
    public class TerrainCollider : Collider
    {
        private const float Step = 0.25f;

        public TerrainData terrainData { get; set; }

        internal override Bounds LocalBox
        {
            get
            {
                var size = terrainData != null ? terrainData.size : Vector3.zero;
                return new Bounds(size * 0.5f, size);
            }
        }

        private float HeightAt(Vector3 world, out Vector3 normal)
        {
            var origin = transform.position;
            var size = terrainData.size;
            float u = (world.x - origin.x) / size.x;
            float v = (world.z - origin.z) / size.z;
            normal = terrainData.GetInterpolatedNormal(u, v);
            return origin.y + terrainData.GetInterpolatedHeight(u, v);
        }

        internal override bool Raycast(Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            if (terrainData == null || !bounds.IntersectRay(ray, out float start))
            {
                return false;
            }
            float end = Math.Min(maxDistance, start + bounds.size.magnitude);
            float previous = start;
            bool above = ray.origin.y > HeightAt(ray.origin, out _);
            for (float t = start; t <= end; t += Step)
            {
                var point = ray.GetPoint(t);
                if (!bounds.Contains(point) && t > start)
                {
                    return false;
                }
                // As Unity's, the surface is met from above only: a ray under the ground goes through it
                if (point.y > HeightAt(point, out _))
                {
                    above = true;
                }
                else if (above)
                {
                    float low = previous;
                    float high = t;
                    for (int i = 0; i < 20; i++)
                    {
                        float middle = (low + high) * 0.5f;
                        var p = ray.GetPoint(middle);
                        if (p.y <= HeightAt(p, out _))
                        {
                            high = middle;
                        }
                        else
                        {
                            low = middle;
                        }
                    }
                    var surface = ray.GetPoint(high);
                    surface.y = HeightAt(surface, out var normal);
                    hit = new RaycastHit(this, surface, normal, high);
                    return high <= maxDistance;
                }
                previous = t;
            }
            return false;
        }
    }

    public struct RaycastHit
    {
        internal RaycastHit(Collider collider, Vector3 point, Vector3 normal, float distance)
        {
            this.collider = collider;
            this.point = point;
            this.normal = normal;
            this.distance = distance;
        }

        public Collider collider { get; }

        public Vector3 point { get; }

        public Vector3 normal { get; }

        public float distance { get; }

        public Transform transform => collider != null ? collider.transform : null;
    }
}
