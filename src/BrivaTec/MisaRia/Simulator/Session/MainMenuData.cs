/*
 * An Inspector-editable asset, created from the MisaRia asset menu, that stores main-menu choices
 * as serialized auto-properties.
 */
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.Session
{
    [CreateAssetMenu(fileName = "MainMenuData", menuName = "MisaRia/MainMenuData")]
    public class MainMenuData : ScriptableObject
    {
        /// <summary>
        /// The field: target serializes the property's backing field, so Unity saves the value in
        /// the asset.
        /// </summary>
        [field: SerializeField]
        public string PlotPath { get; set; }
        [field: SerializeField]
        public int ScenarioIndex { get; set; }

        [field: SerializeField]
        public int AutoSaveIndex { get; set; }

        [field: SerializeField]
        public string SaveFileUrl { get; set; }
    }
}
