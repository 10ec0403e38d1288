// Stand-in for UnityEngine.Collider2D: its offset and its world box (a point: no shape is kept).
namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public Vector2 offset { get; set; }

        /// <summary>
        /// The box always has zero size here; Unity's bounds span the collider's shape.
        /// </summary>
        public Bounds bounds => new Bounds(transform.TransformPoint(offset), Vector3.zero);
    }
}
