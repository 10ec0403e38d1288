/*
 * Supplies histogram series keyed by name, each a list of floats, and an argument-free event for
 * filter changes.
 */
using System;
using System.Collections.Generic;

namespace BrivaTec.MisaRia.Simulator.UI.Charts
{
    public interface IHistogramDataProvider
    {
        Dictionary<string, List<float>> GetData();
        event Action OnFilterChange;
    }
}
