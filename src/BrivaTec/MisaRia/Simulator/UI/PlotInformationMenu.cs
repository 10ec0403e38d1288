/*
 * Fills plot-level forest figures from an IForestInformationProvider each time the panel is
 * enabled. The provider is set only in Init, so Init must run before the first OnEnable, or
 * UpdateInfo reads a null provider. Values are formatted with French culture, and diameters are
 * converted from metres to centimetres.
 */
using BrivaTec.Framework.Core;
using BrivaTec.MisaRia.Simulator.Eden;
using System.Globalization;

using TMPro;
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.UI
{
    public class PlotInformationMenu : MonoBehaviour
    {
        #region Fields

        [SerializeField] private TMP_Text _treeCoveragePercentageText = default;
        [SerializeField] private TMP_Text _exploitedSurfaceText = default;
        [SerializeField] private TMP_Text _meanAgeText = default;
        [SerializeField] private TMP_Text _treeCountText = default;
        [SerializeField] private TMP_Text _deadTreeCountText = default;
        [SerializeField] private TMP_Text _dominantHeightText = default;
        [SerializeField] private TMP_Text _meanDiameterText = default;
        [SerializeField] private TMP_Text _meanHeightOverDiameterText = default;

        private IForestInformationProvider _forestInformationProvider;

        static readonly CultureInfo Fr = CultureInfo.GetCultureInfo("fr-FR");

        #endregion

        #region MonoBehaviour functions

        /// <summary>
        /// Public rather than a Unity message, so something outside this class has to call it
        /// before the panel is enabled.
        /// </summary>
        public void Init()
        {
            _forestInformationProvider = DependencyService.GetService<IForestInformationProvider>();
        }
        
        public void OnEnable()
        {
            UpdateInfo();
        }

        #endregion

        #region Private methods

        private void UpdateInfo()
        {
            // Multiplies the coverage by the plot surface size to get an area. For example, 0.6 ×
            // 25000 gives "15 000 m²", with thousands grouped by the French separator.
            _treeCoveragePercentageText.text = (_forestInformationProvider.GetTreeCoverage() * _forestInformationProvider.GetExploitedSurfaceSize()).ToString("#,##0 m²", Fr);
            // The basal area of the tree group is written to the exploited-surface text.
            _exploitedSurfaceText.text = _forestInformationProvider.GetTreeGroupBasal().ToString("0.00 m²", Fr);
            // Rounds the mean age to whole years, followed by the literal unit text.
            _meanAgeText.text = _forestInformationProvider.GetAverageTreeAge().ToString("0 ans", Fr);
            _treeCountText.text = _forestInformationProvider.GetTreesCount().ToString();
            _deadTreeCountText.text = _forestInformationProvider.GetDeadTreesCount().ToString();
            _dominantHeightText.text = _forestInformationProvider.GetDominantTreeHeight().ToString("0.00 m", Fr);
            // The mean diameter in metres is shown in centimetres: 0.312 becomes "31 cm".
            _meanDiameterText.text = (_forestInformationProvider.GetTreesDiameterMean() * 100).ToString("0 cm", Fr);
            _meanHeightOverDiameterText.text = (_forestInformationProvider.GetTreesHeightOverDiameterMean()).ToString("0.00", Fr);
        }

        #endregion
    }
}
