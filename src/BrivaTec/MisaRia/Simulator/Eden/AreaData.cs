/*
 * Plain record of a selection area: its id, grid position and size, rotation, shape, and whether
 * deleting it should reverse compaction.
 */
namespace BrivaTec.MisaRia.Simulator.Eden
{
    public class AreaData
    {
        public uint Id;
        public uint CenterX;
        public uint CenterY;
        public uint Dimension1;
        public uint Dimension2;
        public float Rotation;
        public bool IsRectangle;
        public bool DecompactOnDelete;
    }
}
