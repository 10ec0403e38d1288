/*
 * A position is given either as coordinates or by a tree.
 */
using System.ComponentModel;

namespace BrivaTec.MisaRia.Common.Data
{
    public enum PositionType
    {
        [Description("Coordonnées")] Coordinates,
        [Description("Arbre")] Tree
    }
}
