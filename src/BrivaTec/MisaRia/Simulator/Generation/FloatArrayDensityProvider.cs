/*
 * Answers spawn-density queries from a 2D float grid by flooring a position's x and z to a grid
 * cell and comparing that cell's value with Threshold; IsInverted switches the test from "above"
 * to "below", and a value equal to Threshold fails both ways.
 */
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.Generation
{
    public class FloatArrayDensityProvider : IDensityProvider
    {
        #region Public Fields and Properties

        public float Threshold { get; set; }
        public float[,] Density { get; set; }
        public bool IsInverted { get; set; }

        #endregion Public Fields and Properties

        #region Public Methods

        public Vector2 GetSize()
        {
            return new Vector2(Density.GetLength(0), Density.GetLength(1));
        }

        public bool IsValidPosition(Vector3 position)
        {
            var x = Mathf.FloorToInt(position.x);
            var y = Mathf.FloorToInt(position.z);

            // Only the upper edge is clamped: on a grid 10 cells wide, x = 12.7 floors to 12 and
            // is pulled back to cell 9.
            if (x >= Density.GetLength(0)) x = Density.GetLength(0) - 1;
            if (y >= Density.GetLength(1)) y = Density.GetLength(1) - 1;
            if (IsInverted)
                return Density[x, y] < Threshold; //inverted
            return Density[x, y] > Threshold;
        }

        #endregion Public Methods
    }
}
