// Stand-in for UnityEngine.Rigidbody and CharacterController: a character controller moves its
// transform and rests on the first collider below it (one above its head, before the move, is passed under).
namespace UnityEngine
{
    public class Rigidbody : Component
    {
        [field: SerializeField]
        public bool isKinematic { get; set; }

        public bool useGravity { get; set; } = true;
    }

    public class CharacterController : Collider
    {
        public float height { get; set; } = 2f;

        public Vector3 center { get; set; }

        public bool isGrounded { get; private set; }

        internal override Bounds LocalBox => new Bounds(center, new Vector3(0.6f, height, 0.6f));

        /// <summary>
        /// Unlike Unity's capsule sweep, nothing blocks the move sideways or above: it only lifts
        /// the bottom onto the nearest non-trigger surface below, and returns Below or None, never
        /// Sides or Above.
        /// </summary>
        public CollisionFlags Move(Vector3 motion)
        {
            var position = transform.position + motion;
            var bottom = position + center - Vector3.up * (height * 0.5f);
            isGrounded = false;
            var ray = new Ray(new Vector3(bottom.x, bottom.y + 1000f, bottom.z), Vector3.down);
            float top = bottom.y - motion.y + height;
            float nearest = float.MaxValue;
            foreach (var collider in Physics.Colliders(~0))
            {
                if (collider != this && !collider.isTrigger
                    && collider.Raycast(ray, 2000f, out var hit) && hit.distance < nearest && ray.GetPoint(hit.distance).y <= top)
                {
                    nearest = hit.distance;
                }
            }
            if (nearest < float.MaxValue && ray.GetPoint(nearest).y >= bottom.y)
            {
                position.y += ray.GetPoint(nearest).y - bottom.y;
                isGrounded = true;
            }
            transform.position = position;
            return isGrounded ? CollisionFlags.Below : CollisionFlags.None;
        }
    }

    public enum CollisionFlags
    {
        None = 0,
        Below = 4
    }
}
