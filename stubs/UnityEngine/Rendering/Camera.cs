// Stand-in for UnityEngine.Camera: real perspective and orthographic projection on a
// 1920x1080 screen (the camera looks along its local +z); nothing is drawn.
using System;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        /// <summary>
        /// The screen size is fixed here, while Unity's projection follows the real display or game
        /// view size.
        /// </summary>
        internal const float ScreenWidth = 1920f;
        internal const float ScreenHeight = 1080f;

        public static Camera main => EngineLoop.FindObjects(typeof(Camera), false).Cast<Camera>()
            .FirstOrDefault(c => c.CompareTag("MainCamera"));

        /// <summary>
        /// This gives the main camera, whereas Unity's current is the camera that is rendering at
        /// that moment and is meant for rendering callbacks.
        /// </summary>
        public static Camera current => main;

        public float fieldOfView { get; set; } = 60f;

        public bool orthographic { get; set; }

        public int cullingMask { get; set; } = -1;

        public float orthographicSize { get; set; } = 5f;

        public float nearClipPlane { get; set; } = 0.3f;

        public float aspect => ScreenWidth / ScreenHeight;

        private Vector2 HalfExtents(float depth) => orthographic
            ? new Vector2(orthographicSize * aspect, orthographicSize)
            : new Vector2((float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * aspect * depth, (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * depth);

        public Ray ScreenPointToRay(Vector3 pos)
        {
            float x = pos.x / ScreenWidth * 2f - 1f;
            float y = pos.y / ScreenHeight * 2f - 1f;
            var half = HalfExtents(nearClipPlane);
            var local = new Vector3(x * half.x, y * half.y, nearClipPlane);
            var origin = transform.TransformPoint(Vector3.Scale(local, InverseScale()));
            var direction = orthographic ? transform.forward : transform.rotation * local;
            return new Ray(origin, direction);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            var half = HalfExtents(local.z);
            return new Vector3((local.x / half.x + 1f) * 0.5f * ScreenWidth, (local.y / half.y + 1f) * 0.5f * ScreenHeight, local.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position) => new Vector3(position.x / ScreenWidth, position.y / ScreenHeight, position.z);

        private Vector3 InverseScale()
        {
            var s = transform.lossyScale;
            return new Vector3(1f / s.x, 1f / s.y, 1f / s.z);
        }
    }
}
