using System.Collections.Generic;
using UnityEngine;

namespace BrivaTec.Framework.Core
{
    /// <summary>
    /// Gives the object's renderer one of its colour presets (0 is the normal colour).
    /// </summary>
    public class RendererMaterialAccessor : MonoBehaviour
    {
        [SerializeField] private Renderer _renderer;
        [SerializeField] private List<Color> _colors = new List<Color> { Color.white };

        public void ChangeColor(int colorIndex)
        {
            // Renderer.material gives this object its own material copy on first access.
            // colorIndex must be within _colors.
            _renderer.material.color = _colors[colorIndex];
        }
    }
}
