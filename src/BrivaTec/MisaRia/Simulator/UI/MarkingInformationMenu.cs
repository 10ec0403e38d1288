/*
 * Shows three groups of marking statistics from the IMarker service: current cut marking, current
 * future marking and total marking. Each group has a count, a surface, a volume and a mean
 * diameter. The marker is resolved on first use and the texts are rewritten each time the panel is
 * enabled. The figures are therefore taken when the panel opens and are not updated while it stays
 * open.
 */
using UnityEngine;
using BrivaTec.MisaRia.Simulator.Eden;
using TMPro;
using System.Globalization;
using BrivaTec.Framework.Core;

namespace BrivaTec.MisaRia.Simulator.UI
{
    public class MarkingInformationMenu : MonoBehaviour
    {
        [SerializeField] private TMP_Text _currentCutMarkCountText = default;
        [SerializeField] private TMP_Text _currentCutMarkSurfaceText = default;
        [SerializeField] private TMP_Text _currentCutMarkVolumeText = default;
        [SerializeField] private TMP_Text _currentCutMarkAverageDiameterText = default;
        [SerializeField] private TMP_Text _totalCutMarkCountText = default;
        [SerializeField] private TMP_Text _totalCutMarkSurfaceText = default;
        [SerializeField] private TMP_Text _totalCutMarkVolumeText = default;
        [SerializeField] private TMP_Text _totalCutMarkAverageDiameterText = default;
        [SerializeField] private TMP_Text _currentFutureMarkCountText = default;
        [SerializeField] private TMP_Text _currentFutureMarkSurfaceText = default;
        [SerializeField] private TMP_Text _currentFutureMarkVolumeText = default;
        [SerializeField] private TMP_Text _currentFutureMarkAverageDiameterText = default;

        private IMarker _marker;

        /// <summary>
        /// French culture gives decimal commas, for example "3,50 m³".
        /// </summary>
        static readonly CultureInfo Fr = CultureInfo.GetCultureInfo("fr-FR");

        #region MonoBehaviour functions

        private void OnEnable()
        {
            UpdateInfo();
        }

        #endregion

        #region Internal methods

        private void UpdateInfo()
        {
            // The service is fetched lazily on first enable and cached after that. The IMarker
            // service must already be registered when the panel first opens.
            if (_marker == null) _marker = DependencyService.GetService<IMarker>();

            _currentCutMarkCountText.text = _marker.CurrentCutMarkingInfo.MarkedEntitiesCount.ToString();
            _currentCutMarkSurfaceText.text = _marker.CurrentCutMarkingInfo.TotalSurface.ToString("0.00 m²", Fr);
            _currentCutMarkVolumeText.text = _marker.CurrentCutMarkingInfo.TotalVolume.ToString("0.00 m³", Fr);
            // Average diameter is held in metres and multiplied by 100 for centimetres: 0.284
            // shows as "28 cm".
            _currentCutMarkAverageDiameterText.text = (_marker.CurrentCutMarkingInfo.AverageDiameter * 100f).ToString("0 cm", Fr);
            _currentFutureMarkCountText.text = _marker.CurrentFutureMarkingInfo.MarkedEntitiesCount.ToString();
            _currentFutureMarkSurfaceText.text = _marker.CurrentFutureMarkingInfo.TotalSurface.ToString("0.00 m²", Fr);
            _currentFutureMarkVolumeText.text = _marker.CurrentFutureMarkingInfo.TotalVolume.ToString("0.00 m³", Fr);
            _currentFutureMarkAverageDiameterText.text = (_marker.CurrentFutureMarkingInfo.AverageDiameter * 100f).ToString("0 cm", Fr);
            // The "total cut" texts are filled from TotalMarkingInfo, not from the current cut
            // info.
            _totalCutMarkCountText.text = _marker.TotalMarkingInfo.MarkedEntitiesCount.ToString();
            _totalCutMarkSurfaceText.text = _marker.TotalMarkingInfo.TotalSurface.ToString("0.00 m²", Fr);
            _totalCutMarkVolumeText.text = _marker.TotalMarkingInfo.TotalVolume.ToString("0.00 m³", Fr);
            _totalCutMarkAverageDiameterText.text = (_marker.TotalMarkingInfo.AverageDiameter * 100f).ToString("0 cm", Fr);
        }

        #endregion
    }
}
