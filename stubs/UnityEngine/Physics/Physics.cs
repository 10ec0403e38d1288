// Stand-in for UnityEngine.Physics: ray and sphere queries against the enabled colliders of
// active objects, filtered by layer mask (Ignore Raycast is left out by default).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Physics
    {
        private const int DefaultRaycastLayers = ~(1 << 2);

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        /// <summary>Every collider of every object, registered as it is added and forgotten as it is destroyed.</summary>
        internal static readonly HashSet<Collider> All = new HashSet<Collider>();

        /// <summary>The enabled colliders of active objects on the mask's layers.</summary>
        internal static IEnumerable<Collider> Colliders(int layerMask)
            => All.Where(c => c.enabled && !c._destroyed && (layerMask & (1 << c.gameObject.layer)) != 0 && c.gameObject.activeInHierarchy).ToArray();

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default;
            bool found = false;
            foreach (var collider in Colliders(layerMask))
            {
                if (collider.Raycast(ray, maxDistance, out var hit) && (!found || hit.distance < hitInfo.distance))
                {
                    hitInfo = hit;
                    found = true;
                }
            }
            return found;
        }

        public static bool Raycast(Ray ray, float maxDistance, int layerMask = DefaultRaycastLayers)
            => Raycast(ray, out _, maxDistance, layerMask);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
            => Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = DefaultRaycastLayers)
        {
            int count = 0;
            foreach (var collider in Colliders(layerMask))
            {
                if (count < results.Length && collider.IsNear(position, radius) && collider.SqrDistance(position) <= radius * radius)
                {
                    results[count++] = collider;
                }
            }
            return count;
        }
    }
}
