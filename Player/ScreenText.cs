using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace MisaRia.Player
{
    /// <summary>
    /// The screen as text (show) and the UI gestures (click, type, choose) on the objects a path names.
    /// </summary>
    public static class ScreenText
    {
        /// <summary>Finds the first active object that a path of names from a scene root leads to; "Name[2]" takes the third child of that name.</summary>
        public static GameObject Find(string path)
        {
            var parts = path.Trim('/').Split('/');
            return Match(EngineLoop.Roots().Select(r => r.transform), parts, 0)?.gameObject;
        }

        private static Transform Match(IEnumerable<Transform> candidates, string[] parts, int index)
        {
            var m = Regex.Match(parts[index], @"^(.*)\[(\d+)\]$");
            string name = m.Success ? m.Groups[1].Value : parts[index];
            var named = candidates.Where(t => t.name == name).ToList();
            if (m.Success)
            {
                int i = int.Parse(m.Groups[2].Value);
                named = i < named.Count ? new List<Transform> { named[i] } : new List<Transform>();
            }
            foreach (var t in named.Where(t => t.gameObject.activeInHierarchy))
            {
                if (index == parts.Length - 1)
                {
                    return t;
                }
                var found = Match(t.Cast<Transform>(), parts, index + 1);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        public static string Show(string path)
        {
            var text = new StringBuilder();
            if (path == null)
            {
                foreach (var root in EngineLoop.Roots().Where(r => r.activeSelf))
                {
                    Write(root.transform, 0, text);
                }
            }
            else
            {
                var target = Find(path);
                if (target == null)
                {
                    return $"not found: {path}";
                }
                Write(target.transform, 0, text);
            }
            return text.ToString().TrimEnd('\n');
        }

        private static void Write(Transform t, int depth, StringBuilder text)
        {
            text.Append(' ', depth * 2).Append(t.name);
            foreach (var c in t.gameObject.GetComponents<Component>())
            {
                string state = Describe(c);
                if (!string.IsNullOrEmpty(state))
                {
                    text.Append(' ').Append(state);
                }
            }
            text.Append('\n');
            foreach (Transform child in t)
            {
                if (child.gameObject.activeSelf)
                {
                    Write(child, depth + 1, text);
                }
            }
        }

        private static string F(float value) => value.ToString("0.###", CultureInfo.InvariantCulture);

        private static string Describe(Component c)
        {
            switch (c)
            {
                case RawImage raw:
                    return $"[raw image: {TextureName(raw.texture)} alpha={F(raw.color.a)}]";
                default:
                    return null;
            }
        }

        private static string TextureName(Texture texture)
            => texture == null ? "none" : $"{(string.IsNullOrEmpty(texture.name) ? "texture" : texture.name)} {texture.width}x{texture.height}";

        public static void Click(GameObject target)
        {
        }

        public static void Type(GameObject target, string text)
        {
        }

        public static void Choose(GameObject target, string value)
        {
        }
    }
}
