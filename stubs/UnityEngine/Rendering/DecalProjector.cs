// Stand-in for URP's DecalProjector (UnityEngine.Rendering.Universal): it keeps its size; nothing
// is drawn.
namespace UnityEngine.Rendering.Universal
{
    public class DecalProjector : MonoBehaviour
    {
        [SerializeField] private Vector3 _size = Vector3.one;

        public Vector3 size
        {
            get => _size;
            set => _size = value;
        }
    }
}
