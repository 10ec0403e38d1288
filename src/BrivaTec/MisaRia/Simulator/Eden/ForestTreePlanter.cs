/*
 * Plants a tree in the simulator by turning the species enum into its name and passing that name,
 * the age and the position to EdenParcelManager.InsertTree.
 */
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.MisaRia.Utilities;
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.Eden
{
    public class ForestTreePlanter : ITreePlanter
    {
        public void PlantTree(TreeSpecies species, int age, float x, float y)
        {
            EdenParcelManager.InsertTree(EdenTypeTools.getTreeSpecieName(species), age, x, y);
        }
    }
}
