using UnityEngine;

namespace BrivaTec.Framework
{
    /// <summary>
    /// A transform matrix as the BRG shaders read it: its first three rows, column by column (3x4 floats).
    /// </summary>
    public struct PackedMatrix
    {
        /// <summary>
        /// Field order is the memory layout read by the shader: 12 floats, or 48 bytes. Reordering
        /// the fields changes what the shader reads.
        /// </summary>
        public float c0x, c0y, c0z;
        public float c1x, c1y, c1z;
        public float c2x, c2y, c2z;
        public float c3x, c3y, c3z;

        public PackedMatrix(Matrix4x4 m)
        {
            // The bottom row is not kept, so only matrices whose last row is 0, 0, 0, 1 are
            // carried whole.
            c0x = m.m00; c0y = m.m10; c0z = m.m20;
            c1x = m.m01; c1y = m.m11; c1z = m.m21;
            c2x = m.m02; c2y = m.m12; c2z = m.m22;
            c3x = m.m03; c3y = m.m13; c3z = m.m23;
        }
    }
}
