/*
 * Contract for advancing the forest by a number of years and raising an event that carries an int.
 */
using System;

namespace BrivaTec.MisaRia.Simulator.Eden
{
    public interface IForestUpdater
    {
        event Action<int> OnForestUpdate;

        void UpdateForest(int numberOfYears);
    }
}
