/*
 * Tree flaw kinds with explicit values from 0 to 7, so stored numbers keep their meaning even if
 * members are reordered.
 */
namespace BrivaTec.MisaRia.Simulator.Trees
{
    public enum FlawType : int
    {
        Brogne = 0,
        Loupe = 1,
        PeakCavity = 2,
        TrunkCavity = 3,
        PeeledOffBark = 4,
        SapLeakage = 5,
        DeadBranchesInCrown = 6,
        Polypore = 7
    }
}
