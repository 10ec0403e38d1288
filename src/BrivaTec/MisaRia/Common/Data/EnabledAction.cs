/*
 * Interaction actions such as selecting, marking, measuring, planting and cutting, each with a
 * French label. The fourteen members take the values 0 to 13 in declaration order, so wherever
 * these values are stored as numbers, inserting or reordering members changes what saved data
 * means.
 */
using System.ComponentModel;

namespace BrivaTec.MisaRia.Common.Data
{
    public enum EnabledAction
    {
        /// <summary>
        /// MultipleSelect is 0, the value an unassigned field holds.
        /// </summary>
        [Description("Sélection multiple")] MultipleSelect,
        [Description("Marquage pour coupe simple")] CutMark,
        [Description("Marquage pour coupe et débardage")] LogMark,
        [Description("Marquage pour avenir")] FutureMark,
        [Description("Marquage de zone")] ZoneMark,
        [Description("Avance dans le temps")] UpdateForest,
        [Description("Coupe")] Cut,
        [Description("Mesure entre deux objets")] LineMeasure,
        [Description("Mesure autour d'un objet")] CircleMeasure,
        [Description("Ajout d'équipements forestiers")] AddEquipment,
        [Description("Plantation individuelle")] SinglePlant,
        [Description("Plantation en ligne")] LinePlant,
        [Description("Plantation en bouquet")] BouquetPlan,
        [Description("Zone de cloisonnement")] AddArea
    }
}
