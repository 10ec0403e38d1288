/*
 * Highlight categories for trees: none, selection, marking, and the two ends of a measurement.
 */
namespace BrivaTec.MisaRia.Simulator.Trees
{
    public enum TreeHighlightColorType
    {
        Nothing,
        TreeSelect,
        FlawSelect,
        MicrohabitatSelect,
        MarkForFuture,
        MarkForCut,
        MeasureFrom,
        MeasureTo,
        MarkForLog
    }
}
