// Stand-in for Unity's render assets (Sprite, Material, Shader, Mesh): they keep their data; nothing is drawn.
namespace UnityEngine
{
    public sealed class Sprite : Object
    {
    }

    public class Material : Object
    {
    }

    public sealed class Shader : Object
    {
    }

    public sealed class Mesh : Object
    {
    }
}
