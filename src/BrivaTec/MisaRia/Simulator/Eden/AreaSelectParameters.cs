/*
 * Flags that choose which kinds of parcel content an area selection marks or clears.
 */
namespace BrivaTec.MisaRia.Simulator.Eden
{
    public class AreaSelectParameters
    {
        public bool SelectTrees;
        public bool SelectShrubs;
        public bool SelectSubVegetation;
        public bool SelectStumps;
        public bool SelectDeadTrees;
    }
}
