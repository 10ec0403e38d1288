/*
 * Shows inventory statistics for the trees that pass the species filter, the zone filter and a
 * minimum diameter. Both filters and OnEnable call UpdateTreeData. It builds the filtered sequence
 * from TreeDatas and passes it to UpdateInfo, which writes counts, means and totals to the text
 * fields. SetMinimumDiameter only stores the threshold, so the shown figures change at the next
 * UpdateTreeData call. Decimal figures are formatted with French culture.
 */
using Sirenix.OdinInspector;
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.MisaRia.Simulator.Eden;
using BrivaTec.MisaRia.Simulator.Filters;
using BrivaTec.MisaRia.Simulator.Trees;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.UI
{
    public class InventoryMenu : SerializedMonoBehaviour
    {
        [SerializeField] private TMP_Text _treeCountText = default;
        [SerializeField] private TMP_Text _deadStandingTreeCountText = default;
        [SerializeField] private TMP_Text _deadTreeCountText = default;
        [SerializeField] private TMP_Text _meanDiameterText = default;
        [SerializeField] private TMP_Text _meanHeightText = default;
        [SerializeField] private TMP_Text _totalVolumeText = default;
        [SerializeField] private TMP_Text _meanVolumeText = default;
        [SerializeField] private TMP_Text _exploitedSurfaceText = default;
        [SerializeField] private TMP_Text _polyporeCountText = default;
        [SerializeField] private TMP_Text _peakCavityCountText = default;
        [SerializeField] private TMP_Text _trunkCavityCountText = default;
        [SerializeField] private TMP_Text _sapLeakageCountText = default;
        [SerializeField] private TMP_Text _peeledOffBarkCountText = default;
        [SerializeField] private TMP_Text _deadBranchesInCrownText = default;

        /// <summary>
        /// Both filters start UpdateTreeData through their OnFiltersUpdate events, and each
        /// filter's IsValueInFilter decides whether a tree is kept.
        /// </summary>
        [SerializeField] private Filter<TreeSpecies> _treeSpeciesFilter = default;
        [SerializeField] private Filter<EdenTypeTools.LAND_TAG> _zoneFilter = default;

        /// <summary>
        /// French culture puts a decimal comma in every formatted figure, so a height of 12.345
        /// shows as "12,35 m".
        /// </summary>
        static readonly CultureInfo Fr = CultureInfo.GetCultureInfo("fr-FR");

        /// <summary>
        /// Threshold in centimetres, while DiameterAt130 is compared in metres: 12.5 becomes 0.125
        /// m in the filter.
        /// </summary>
        private float _minimumDiameter = 12.5f;
        /// <summary>
        /// Must be set before the first UpdateTreeData call, since the filter enumerates it without
        /// a null check.
        /// </summary>
        public IList<TreeData> TreeDatas { get; set; }
        public IList<DeadTreeData> DeadTreeDatas { get; set; }
        private void Awake()
        {
            // Handlers are attached before Init, so a filter update raised during Init already
            // reaches UpdateTreeData.
            _treeSpeciesFilter.OnFiltersUpdate += UpdateTreeData;
            _treeSpeciesFilter.Init();

            _zoneFilter.OnFiltersUpdate += UpdateTreeData;
            _zoneFilter.Init();
        }

        private void OnEnable()
        {
            UpdateTreeData();
        }

        public void UpdateTreeData()
        {
            // The query is lazy, so UpdateInfo re-runs both filters and the diameter test for
            // every statistic it computes. A tree with DiameterAt130 0.12 is dropped at the
            // default threshold.
            var treeDatas = TreeDatas.Where(x => _treeSpeciesFilter.IsValueInFilter(x.Species) && _zoneFilter.IsValueInFilter(x.TreeZone) && x.DiameterAt130 >= _minimumDiameter * 0.01f);

            UpdateInfo(treeDatas);
        }

        /// <summary>
        /// Average throws on an empty sequence, so each mean is guarded by treeCount == 0 and shows
        /// "0". Sum returns 0 on empty input and needs no guard.
        /// </summary>
        private void UpdateInfo(IEnumerable<TreeData> treeDatas)
        {
            this.gameObject.SetActive(true);
            var treeCount = treeDatas.Count();
            _treeCountText.text = treeCount.ToString();

            // If DeadTreeDatas is null, this text keeps whatever it showed before.
            if (DeadTreeDatas != null)
            {
                _deadTreeCountText.text = DeadTreeDatas.Count.ToString();
            }

            // Counts only filtered trees that are not alive. This is separate from DeadTreeDatas.
            _deadStandingTreeCountText.text = treeDatas.Count(data => !data.IsAlive).ToString();
            // Diameters are stored in metres and shown in centimetres: a mean of 0.347 becomes "35
            // cm".
            _meanDiameterText.text = treeCount == 0 ? "0" : (treeDatas.Average(data => data.DiameterAt130) * 100).ToString("0 cm", Fr);
            _meanHeightText.text = treeCount == 0 ? "0" : treeDatas.Average(data => data.Height).ToString("0.00 m", Fr);
            _totalVolumeText.text = treeDatas.Sum(data => data.Volume).ToString("0.00 m³", Fr);
            _meanVolumeText.text = treeCount == 0 ? "0" : treeDatas.Average(data => data.Volume).ToString("0.00 m³", Fr);
            // Adds up the basal area π·d²/4 of each tree. For d = 0.4 m this gives about 0.1257
            // m², shown as "0,13 m²".
            _exploitedSurfaceText.text = treeDatas.Sum(data => data.DiameterAt130 * data.DiameterAt130 * 0.25f * Mathf.PI).ToString("0.00 m²", Fr);
            _polyporeCountText.text = treeDatas.Count(data => data.HasPolypore).ToString();
            _peakCavityCountText.text = treeDatas.Count(data => data.HasPeakCavity).ToString();
            _trunkCavityCountText.text = treeDatas.Count(data => data.HasTrunkCavity).ToString();
            _sapLeakageCountText.text = treeDatas.Count(data => data.HasSapLeakage).ToString();
            _peeledOffBarkCountText.text = treeDatas.Count(data => data.HasPeeledOffBark).ToString();
            _deadBranchesInCrownText.text = treeDatas.Count(data => data.HasDeadBranchesInCrown).ToString();
        }

        /// <summary>
        /// Accepts either a comma or a dot as the decimal mark: "17,5" is read as 17.5 under
        /// invariant culture. On a failed parse the previous threshold stays.
        /// </summary>
        public void SetMinimumDiameter(string value)
        {
            if (float.TryParse(value.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out float minimumDiameter))
            {
                _minimumDiameter = minimumDiameter;
            }
        }
    }
}
