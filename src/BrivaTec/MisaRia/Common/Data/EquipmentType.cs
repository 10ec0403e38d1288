/*
 * Equipment that can be placed: a picnic table, a lookout tower or a wood deposit.
 */
using System.ComponentModel;

namespace BrivaTec.MisaRia.Common.Data
{
    public enum EquipmentType
    {
        [Description("Table de pique-nique")] Table,
        [Description("Tour de guet")] Tower,
        [Description("Dépôt de bois")] WoodDeposit
    }
}
