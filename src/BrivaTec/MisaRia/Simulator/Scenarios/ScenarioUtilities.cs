using BrivaTec.MisaRia.Common.Data;
using BrivaTec.MisaRia.Simulator.Equipments;
using BrivaTec.MisaRia.Simulator.Eden;
using EquipmentType = BrivaTec.MisaRia.Common.Data.EquipmentType;

namespace BrivaTec.MisaRia.Simulator.Scenarios
{
    /// <summary>
    /// Extension functions to convert internal enums to Scenario serializable zones and equipment types.
    /// </summary>
    public static class ScenarioUtilities
    {
        /// <summary>
        /// Convert EdenTypeTools.LAND_TAG to Scenario Zone.
        /// </summary>
        /// <param name="edenZone"></param>
        /// <returns></returns>
        public static Zone ToScenarioZone(this EdenTypeTools.LAND_TAG edenZone)
        {
            // Any tag other than the three listed also maps to Flat, so zone filters count it
            // together with LowLand.
            switch (edenZone)
            {
                case EdenTypeTools.LAND_TAG.LowLand: return Zone.Flat;
                case EdenTypeTools.LAND_TAG.Wetland: return Zone.Humid;
                case EdenTypeTools.LAND_TAG.Mountain: return Zone.Slope;
                default: return Zone.Flat;
            }
        }

        /// <summary>
        /// Convert InternalEquipmentType to scenario EquipmentType.
        /// </summary>
        /// <param name="internalEquipmentType"></param>
        /// <returns></returns>
        public static EquipmentType? ToScenarioEquipmentType(this InternalEquipmentType internalEquipmentType)
        {
            // Only tables and towers have a scenario type. All others, fences included, return
            // null.
            switch (internalEquipmentType)
            {
                case InternalEquipmentType.PicnicTable: return EquipmentType.Table;
                case InternalEquipmentType.Watchtower: return EquipmentType.Tower;
                default: return null;
            }
        }
    }
}
