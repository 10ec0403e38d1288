// Stand-in for UnityEngine.Gizmos: the editor's scene-view drawing; it keeps its colour and draws
// nothing.
namespace UnityEngine
{
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawCube(Vector3 center, Vector3 size)
        {
        }
    }
}
