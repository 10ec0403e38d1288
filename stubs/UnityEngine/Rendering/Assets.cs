// Stand-in for Unity's render assets Sprite, Material and Shader: they keep their data (a
// material its properties by id); nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture };
    }

    public class Material : Object
    {
        private static readonly int ColorId = Shader.PropertyToID("_Color");
        private static readonly int MainTexStId = Shader.PropertyToID("_MainTex_ST");

        private Dictionary<int, float> _floats = new Dictionary<int, float>();
        private Dictionary<int, Vector4> _vectors = new Dictionary<int, Vector4>();
        private Dictionary<int, Texture> _textures = new Dictionary<int, Texture>();

        // A colour that was never set reads as white, the usual shader default.
        public Color color
        {
            get => GetColor(ColorId);
            set => SetColor(ColorId, value);
        }

        public Vector2 mainTextureScale
        {
            get => _vectors.TryGetValue(MainTexStId, out var st) ? new Vector2(st.x, st.y) : Vector2.one;
            set
            {
                var st = _vectors.TryGetValue(MainTexStId, out var old) ? old : new Vector4(1f, 1f, 0f, 0f);
                _vectors[MainTexStId] = new Vector4(value.x, value.y, st.z, st.w);
            }
        }

        public void SetFloat(int nameID, float value) => _floats[nameID] = value;

        public void SetColor(int nameID, Color value) => _vectors[nameID] = value;

        public Color GetColor(int nameID) => _vectors.TryGetValue(nameID, out var v) ? v : Color.white;

        public void SetTexture(int nameID, Texture value) => _textures[nameID] = value;

        // The per-renderer copy that Renderer.material hands out.
        internal Material Copy()
        {
            return new Material
            {
                name = name + " (Instance)",
                _floats = new Dictionary<int, float>(_floats),
                _vectors = new Dictionary<int, Vector4>(_vectors),
                _textures = new Dictionary<int, Texture>(_textures)
            };
        }
    }

    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, int> Ids = new Dictionary<string, int>();

        // The same name always gives the same id, in any thread.
        public static int PropertyToID(string name)
        {
            lock (Ids)
            {
                if (!Ids.TryGetValue(name, out int id))
                {
                    id = Ids.Count + 1;
                    Ids.Add(name, id);
                }
                return id;
            }
        }
    }
}
