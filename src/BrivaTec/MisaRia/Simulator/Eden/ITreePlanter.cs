/*
 * Contract for planting one tree of a given species and age at a float x, y position.
 */
using BrivaTec.MisaRia.Common.Data;

namespace BrivaTec.MisaRia.Simulator.Eden
{
    public interface ITreePlanter
    {
        void PlantTree(TreeSpecies species, int age, float x, float y);
    }
}
