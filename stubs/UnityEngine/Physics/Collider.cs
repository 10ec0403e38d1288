// Stand-in for UnityEngine.Collider: world bounds that Physics queries test.
namespace UnityEngine
{
    public class Collider : Component
    {
    }
}
