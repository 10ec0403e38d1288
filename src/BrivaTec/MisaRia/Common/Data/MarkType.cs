/*
 * Two marking purposes, for cutting or for the future, each with a French label.
 */
using System.ComponentModel;

namespace BrivaTec.MisaRia.Common.Data
{
    public enum MarkType
    {
        [Description("Marquage pour coupe")] Cut,
        [Description("Marquage pour avenir")] Future
    }
}
