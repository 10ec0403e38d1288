using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;

namespace BrivaTec.Framework
{
    /// <summary>
    /// Sizes of the BRG instance data and the frustum planes of the main camera that the culling jobs test.
    /// </summary>
    public static class BrgUtility
    {
        /// <summary>
        /// A 3x4 float matrix: 12 floats × 4 bytes = 48 bytes.
        /// </summary>
        public const uint SizeOfPackedMatrix = 48;
        public const uint SizeOfFloat4 = 16;
        public const uint SizeOfFloat = 4;

        private const float FarClipPlane = 1000f;

        private static NativeArray<float4> _mainCameraFrustumPlanes;

        /// <summary>
        /// The six planes (inward normal, distance) of the main camera's frustum, as it stands now.
        /// </summary>
        public static NativeArray<float4> MainCameraFrustumPlanes
        {
            // With no main camera this returns a default array. Otherwise one persistent array is
            // allocated once and refilled on every read, so all callers share it.
            get
            {
                Camera camera = Camera.main;
                if (camera == null)
                {
                    return default;
                }

                if (!_mainCameraFrustumPlanes.IsCreated)
                {
                    _mainCameraFrustumPlanes = new NativeArray<float4>(6, Allocator.Persistent);
                }

                Transform t = camera.transform;
                Vector3 p = t.position;
                Vector3 f = t.forward;
                float tanV = Mathf.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad);
                float tanH = tanV * camera.aspect;

                _mainCameraFrustumPlanes[0] = Plane(f, p + f * camera.nearClipPlane);
                // The far plane is placed at FarClipPlane, not at the camera's own far clip
                // distance.
                _mainCameraFrustumPlanes[1] = Plane(-f, p + f * FarClipPlane);
                // Index 2 is the left plane. Its normal right + forward·tanH is perpendicular to
                // the left edge forward − right·tanH and points inward. Index 3 is the right
                // plane, 4 the bottom and 5 the top, in the same way.
                _mainCameraFrustumPlanes[2] = Plane(t.right + f * tanH, p);
                _mainCameraFrustumPlanes[3] = Plane(-t.right + f * tanH, p);
                _mainCameraFrustumPlanes[4] = Plane(t.up + f * tanV, p);
                _mainCameraFrustumPlanes[5] = Plane(-t.up + f * tanV, p);
                return _mainCameraFrustumPlanes;
            }
        }

        /// <summary>
        /// The normal is normalised so that w makes dot(normal, q) + w the signed distance; a point
        /// q is inside when this is at least zero.
        /// </summary>
        private static float4 Plane(Vector3 normal, Vector3 point)
        {
            normal = normal.normalized;
            return new float4(normal.x, normal.y, normal.z, -Vector3.Dot(normal, point));
        }
    }
}
