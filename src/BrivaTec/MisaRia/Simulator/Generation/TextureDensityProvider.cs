/*
 * Decides spawn positions at random from a density texture: the red value of the pixel under a
 * position's x and z is compared with a fresh random number, so brighter pixels accept more
 * positions.
 */
using UnityEngine;
using Random = UnityEngine.Random;

namespace BrivaTec.MisaRia.Simulator.Generation
{
    public class TextureDensityProvider : IDensityProvider
    {
        #region Serialized Fields

        [SerializeField] private Texture2D _densityTexture;

        #endregion Serialized Fields

        #region Public Fields and Properties

        public float Threshold { get; set; }

        public Texture2D DensityTexture
        {
            get { return _densityTexture; }
            set { _densityTexture = value; }
        }

        #endregion Public Fields and Properties

        #region Public Methods

        public Vector2 GetSize()
        {
            return new Vector2(_densityTexture.width, _densityTexture.height);
        }

        public bool IsValidPosition(Vector3 position)
        {
            //texture space is xy
            var x = Mathf.RoundToInt(position.x);
            var y = Mathf.RoundToInt(position.z); //position space is xz

            // A new threshold is drawn from 0 to 0.9 on each call. Red 0.45 therefore passes about
            // half the time, red 1 always passes, and red 0 never does.
            return _densityTexture.GetPixel(x, y).r > Random.Range(0f, 0.9f);
        }

        #endregion Public Methods
    }
}
