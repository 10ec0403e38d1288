// Stand-in for UnityEngine.Renderer and its mesh kinds: they keep their materials and state; nothing is drawn.
namespace UnityEngine
{
    public class Renderer : Component
    {
    }

    public class MeshRenderer : Renderer
    {
    }

    public sealed class MeshFilter : Component
    {
    }
}
