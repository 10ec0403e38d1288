/*
 * Task kinds, from opening a teaching resource through to planting, each with a French label.
 */
using System.ComponentModel;

namespace BrivaTec.MisaRia.Common.Data
{
    public enum TaskType
    {
        /// <summary>
        /// OpenResource is the zero value, so a task whose Type is never set reads as OpenResource.
        /// </summary>
        [Description("Ouvrir une ressource pédagogique")] OpenResource,
        [Description("Avancer dans le temps")] UpdateForest,
        [Description("Marquage")] Mark,
        [Description("Ajouter un cloisonnement")] AddArea,
        [Description("Ajouter un équipement")] AddEquipment,
        [Description("Planter")] Plant
    }
}
