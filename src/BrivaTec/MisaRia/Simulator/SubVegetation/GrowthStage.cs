/*
 * Two sub-vegetation growth stages. FirstStage is fixed at 0, so SecondStage is 1.
 */
namespace BrivaTec.MisaRia.Simulator.SubVegetation
{
    public enum GrowthStage
    {
        FirstStage = 0,
        SecondStage
    }
}
