/*
 * Fills a selection information panel with the data of one forest entity, or with averages and
 * shares over a list of trees or shrubs. ShowInfo picks a tree, shrub or sub-vegetation view from
 * the runtime type of the entity. Each view asks the principal menu to open the selection
 * information sub-panel, writes the texts, then shows or hides rows. A row is shown or hidden by
 * toggling the parent GameObject of its text. Tree views start by turning every row on, and the
 * shrub and sub-vegetation views end by hiding the tree-only rows, so rows left over from an
 * earlier selection get reset.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BrivaTec.Framework.Core.ClassExtension;
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.MisaRia.Simulator.ForestEntities;
using BrivaTec.MisaRia.Simulator.Shrubs;
using BrivaTec.MisaRia.Simulator.SubVegetation;
using BrivaTec.MisaRia.Simulator.Trees;
using TMPro;
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.UI
{
    public class SelectionInformationMenu : MonoBehaviour
    {
        /// <summary>
        /// Every call on this menu goes through ?., so with no menu assigned the texts are still
        /// written but no sub-panel is opened or closed.
        /// </summary>
        [SerializeField] private PrincipalMenu _principalMenu;
        [Header("Texts")]
        [SerializeField] private TMP_Text _speciesLabel;
        /// <summary>
        /// For most texts below, the parent GameObject is the row that gets shown or hidden, so
        /// each text is expected to sit inside its own row object.
        /// </summary>
        [SerializeField] private TMP_Text _speciesText;
        [SerializeField] private TMP_Text _aliveText;
        [SerializeField] private TMP_Text _ageText;
        [SerializeField] private TMP_Text _heightText;
        [SerializeField] private TMP_Text _diameterText;
        [SerializeField] private TMP_Text _crownDiameterText;
        [SerializeField] private TMP_Text _trunkHeightText;
        [SerializeField] private TMP_Text _heightByDiameterText;
        [SerializeField] private TMP_Text _volumeText;
        [SerializeField] private TMP_Text _lightExposureText;
        [SerializeField] private TMP_Text _flawHeightText;
        [SerializeField] private TMP_Text _forkHeightText;
        [SerializeField] private TMP_Text _hasPolyporeText;
        [SerializeField] private TMP_Text _hasPeakCavityText;
        [SerializeField] private TMP_Text _hasTrunkCavityText;
        [SerializeField] private TMP_Text _hasBrogneText;
        [SerializeField] private TMP_Text _hasLoupeText;
        [SerializeField] private TMP_Text _hasSapLeakageText;
        [SerializeField] private TMP_Text _hasDeadBranchesText;
        [SerializeField] private TMP_Text _hasPeeledOffBarkText;
        /// <summary>
        /// Section headers; a single-tree view shows each one only when at least one row of its
        /// group is visible.
        /// </summary>
        [SerializeField] private GameObject _singularityTitle;
        [SerializeField] private GameObject _microHabitatTitle;

        /// <summary>
        /// In the single-tree view a flag row is only visible when its flag is true, so its text
        /// can stay a constant "Oui"; ShowTreesInfo overwrites these texts with percentages.
        /// </summary>
        private void Start()
        {
            _hasPolyporeText.text = "Oui";
            _hasPeakCavityText.text = "Oui";
            _hasTrunkCavityText.text = "Oui";
            _hasBrogneText.text = "Oui";
            _hasLoupeText.text = "Oui";
            _hasSapLeakageText.text = "Oui";
            _hasDeadBranchesText.text = "Oui";
            _hasPeeledOffBarkText.text = "Oui";
        }
        
        /// <summary>
        /// Any other entity type, and null, matches none of the patterns and leaves the panel
        /// unchanged.
        /// </summary>
        public void ShowInfo(IForestEntityData forestEntityData)
        {
            if (forestEntityData is TreeData treeData) { ShowTreeInfo(treeData); }
            else if (forestEntityData is ShrubData shrubData) { ShowShrubInfo(shrubData); }
            else if (forestEntityData is SubVegetationData subVegetationData) { ShowSubVegetationInfo(subVegetationData); }
        }
        
        private void ShowTreeInfo(TreeData treeData)
        {
            // Runs first so that rows hidden by a shrub, sub-vegetation or earlier tree view are
            // back on before the per-flag toggles below decide what stays visible.
            ActivateAllTexts();
            _principalMenu?.OpenActionSubPanel(PrincipalMenu.ActionSubPanel.SelectionInformation);

            _speciesLabel.text = "Essence :";
            _speciesText.text = treeData.Species.GetDescription();
            _aliveText.text = treeData.IsAlive ? "Oui" : "Non";
            // The custom format rounds to a whole number and appends the literal " ans", so an age
            // of 12 gives "12 ans".
            _ageText.text = treeData.Age.ToString("0 ans");
            _heightText.text = treeData.Height.ToString("0.00 m");
            // Scaled by 100 before formatting, so a DiameterAt130 of 0.347 is shown as "35 cm".
            _diameterText.text = (treeData.DiameterAt130 * 100).ToString("0 cm");
            _crownDiameterText.text = treeData.CrownDiameter.ToString("0.00 m");
            _trunkHeightText.text = treeData.CrownHeight.ToString("0.00 m");
            _heightByDiameterText.text = treeData.HeightByDiameter.ToString("0.00");
            _volumeText.text = treeData.Volume.ToString("0.00 m³");
            // The value is scaled by 100 and rounded, so 0.418 becomes "42 %".
            _lightExposureText.text = (treeData.LightExposure * 100).ToString("0") + " %";
            // The flaw height row is shown only when the tree has a brogne or a loupe.
            _flawHeightText.transform.parent.gameObject.SetActive(treeData.HasBrogne || treeData.HasLoupe);
            _flawHeightText.text = treeData.FlawHeight.ToString("0.00 m");
            // The { } pattern binds ForkParams only when it is non-null; "N/A" is written only
            // when it is null, and the next line hides the row in that case.
            _forkHeightText.text = treeData.ForkParams is { } forkParams ? forkParams.ForkHeight.ToString("0.00 m") : "N/A";
            _forkHeightText.transform.parent.gameObject.SetActive(treeData.ForkParams is not null);
            // Resets the flag texts because a previous ShowTreesInfo call may have left
            // percentages in them.
            _hasPolyporeText.text = "Oui";
            _hasPeakCavityText.text = "Oui";
            _hasTrunkCavityText.text = "Oui";
            _hasBrogneText.text = "Oui";
            _hasLoupeText.text = "Oui";
            _hasSapLeakageText.text = "Oui";
            _hasDeadBranchesText.text = "Oui";
            _hasPeeledOffBarkText.text = "Oui";
            _hasPolyporeText.transform.parent.gameObject.SetActive(treeData.HasPolypore);
            _hasPeakCavityText.transform.parent.gameObject.SetActive(treeData.HasPeakCavity);
            _hasTrunkCavityText.transform.parent.gameObject.SetActive(treeData.HasTrunkCavity);
            _hasBrogneText.transform.parent.gameObject.SetActive(treeData.HasBrogne);
            _hasLoupeText.transform.parent.gameObject.SetActive(treeData.HasLoupe);
            _hasSapLeakageText.transform.parent.gameObject.SetActive(treeData.HasSapLeakage);
            _hasDeadBranchesText.transform.parent.gameObject.SetActive(treeData.HasDeadBranchesInCrown);
            _hasPeeledOffBarkText.transform.parent.gameObject.SetActive(treeData.HasPeeledOffBark);
            
            // The micro-habitat header follows its six flags, and the singularity header follows
            // brogne, loupe and the presence of a fork, matching the rows toggled above.
            _microHabitatTitle.SetActive(treeData.HasPeakCavity || treeData.HasTrunkCavity || treeData.HasPolypore || treeData.HasSapLeakage || treeData.HasDeadBranchesInCrown || treeData.HasPeeledOffBark);
            _singularityTitle.SetActive(treeData.HasBrogne || treeData.HasLoupe || treeData.ForkParams is not null);
        }
        
        /// <summary>
        /// Does not call ActivateAllTexts; the species row is never hidden by this class, and only
        /// the age and height text objects need turning back on.
        /// </summary>
        private void ShowShrubInfo(ShrubData shrubData)
        {
            _principalMenu?.OpenActionSubPanel(PrincipalMenu.ActionSubPanel.SelectionInformation);

            _speciesLabel.text = "Espèce :";
            _speciesText.text = shrubData.Species.GetDescription();
            _ageText.text = shrubData.Age.ToString("0 ans");
            _heightText.text = shrubData.Height.ToString("0.00 m");
            
            // Activate age and height texts
            _ageText.gameObject.SetActive(true);
            // These toggle the text objects themselves, not their rows, which undoes what
            // ShowSubVegetationInfo does.
            _heightText.gameObject.SetActive(true);

            // Hides the alive row, every tree measurement and flag row, and both section headers.
            DeactivateTreeTexts();
        }
        
        /// <summary>
        /// Shows only the species; age and height are hidden at the text level while their row
        /// parents keep their state.
        /// </summary>
        private void ShowSubVegetationInfo(SubVegetationData subVegetationData)
        {
            _principalMenu?.OpenActionSubPanel(PrincipalMenu.ActionSubPanel.SelectionInformation);

            _speciesLabel.text = "Espèce :";
            _speciesText.text = subVegetationData.Species.GetDescription();
            
            // Deactivate age and height texts
            _ageText.gameObject.SetActive(false);
            _heightText.gameObject.SetActive(false);

            DeactivateTreeTexts();
        }
        
        /// <summary>
        /// Summarises a group of trees. Every percentage divides by treeDatas.Count, so the list is
        /// expected to hold at least one tree.
        /// </summary>
        public void ShowTreesInfo(List<TreeData> treeDatas)
        {
            ActivateAllTexts();
            _principalMenu?.OpenActionSubPanel(PrincipalMenu.ActionSubPanel.SelectionInformation);

            _speciesLabel.text = "Essence(s) :";
            // Get all species without the same name
            List<string> speciesAdded = new();
            StringBuilder speciesStr = new();
            for (int i = 0; i < treeDatas.Count; i++)
            {
                string species = treeDatas[i].Species.GetDescription();
                if (!speciesAdded.Contains(species))
                {
                    // A separator goes before every species except the first, so the text has no
                    // leading or trailing comma.
                    if (speciesStr.Length > 0) { speciesStr.Append(", "); }
                    speciesAdded.Add(species);
                    speciesStr.Append(species);
                }
            }
            _speciesText.text = speciesStr.ToString();
            // The float cast avoids integer division: with 3 of 4 trees alive, 3f / 4 * 100 = 75
            // gives "75 %", while 3 / 4 would give 0.
            _aliveText.text = ((float)treeDatas.Count(data => data.IsAlive) / treeDatas.Count * 100).ToString("0") + " %";
            _ageText.text = treeDatas.Average(data => data.Age).ToString("0 ans");
            _heightText.text = treeDatas.Average(data => data.Height).ToString("0.00 m");
            // Averages in the stored unit first, then scales by 100 for display in cm, as in the
            // single-tree view.
            _diameterText.text = (treeDatas.Average(data => data.DiameterAt130) * 100).ToString("0 cm");
            _crownDiameterText.text = treeDatas.Average(data => data.CrownDiameter).ToString("0.00 m");
            _trunkHeightText.text = treeDatas.Average(data => data.CrownHeight).ToString("0.00 m");
            _heightByDiameterText.text = treeDatas.Average(data => data.HeightByDiameter).ToString("0.00");
            _volumeText.text = treeDatas.Average(data => data.Volume).ToString("0.00 m³");
            _lightExposureText.text = (treeDatas.Average(data => data.LightExposure) * 100).ToString("0") + " %";
            // Flaw and fork heights are not aggregated, so their rows are hidden; the section
            // headers stay on from ActivateAllTexts.
            _flawHeightText.transform.parent.gameObject.SetActive(false);
            _forkHeightText.transform.parent.gameObject.SetActive(false);
            // Flag rows stay visible and show the share of trees that have the flag, for example 1
            // of 3 trees gives 33.33, which is shown as "33 %".
            _hasPolyporeText.text = ((float)treeDatas.Count(data => data.HasPolypore) / treeDatas.Count * 100).ToString("0") + " %";
            _hasPeakCavityText.text = ((float)treeDatas.Count(data => data.HasPeakCavity) / treeDatas.Count * 100).ToString("0") + " %";
            _hasTrunkCavityText.text = ((float)treeDatas.Count(data => data.HasTrunkCavity) / treeDatas.Count * 100).ToString("0") + " %";
            _hasBrogneText.text = ((float)treeDatas.Count(data => data.HasBrogne) / treeDatas.Count * 100).ToString("0") + " %";
            _hasLoupeText.text = ((float)treeDatas.Count(data => data.HasLoupe) / treeDatas.Count * 100).ToString("0") + " %";
            _hasSapLeakageText.text = ((float)treeDatas.Count(data => data.HasSapLeakage) / treeDatas.Count * 100).ToString("0") + " %";
            _hasDeadBranchesText.text = ((float)treeDatas.Count(data => data.HasDeadBranchesInCrown) / treeDatas.Count * 100).ToString("0") + " %";
            _hasPeeledOffBarkText.text = ((float)treeDatas.Count(data => data.HasPeeledOffBark) / treeDatas.Count * 100).ToString("0") + " %";
        }
        
        /// <summary>
        /// The group version of the shrub view clears the species text instead of listing species,
        /// and shows the average age and height.
        /// </summary>
        public void ShowShrubInfo(List<ShrubData> shrubDatas)
        {
            _principalMenu?.OpenActionSubPanel(PrincipalMenu.ActionSubPanel.SelectionInformation);

            _speciesLabel.text = "Espèce(s) :";
            _speciesText.text = "";
            _ageText.text = shrubDatas.Average(data => data.Age).ToString("0 ans");
            _heightText.text = shrubDatas.Average(data => data.Height).ToString("0.00 m");
            
            // Activate age and height texts
            _ageText.gameObject.SetActive(true);
            _heightText.gameObject.SetActive(true);

            DeactivateTreeTexts();
        }
        
        /// <summary>
        /// Delegates to PrincipalMenu.Close; nothing happens when no menu is assigned.
        /// </summary>
        public void Hide()
        {
            _principalMenu?.Close();
        }
        
        /// <summary>
        /// Turns on every row and both headers, and also the age and height text objects
        /// themselves, which ShowSubVegetationInfo may have turned off.
        /// </summary>
        private void ActivateAllTexts()
        {
            _microHabitatTitle.SetActive(true);
            _singularityTitle.SetActive(true);
            _speciesText.transform.parent.gameObject.SetActive(true);
            _aliveText.transform.parent.gameObject.SetActive(true);
            _ageText.transform.parent.gameObject.SetActive(true);
            _heightText.transform.parent.gameObject.SetActive(true);
            _ageText.gameObject.SetActive(true);
            _heightText.gameObject.SetActive(true);
            _flawHeightText.transform.parent.gameObject.SetActive(true);
            _forkHeightText.transform.parent.gameObject.SetActive(true);
            _diameterText.transform.parent.gameObject.SetActive(true);
            _crownDiameterText.transform.parent.gameObject.SetActive(true);
            _trunkHeightText.transform.parent.gameObject.SetActive(true);
            _heightByDiameterText.transform.parent.gameObject.SetActive(true);
            _hasPolyporeText.transform.parent.gameObject.SetActive(true);
            _hasPeakCavityText.transform.parent.gameObject.SetActive(true);
            _hasTrunkCavityText.transform.parent.gameObject.SetActive(true);
            _hasBrogneText.transform.parent.gameObject.SetActive(true);
            _hasLoupeText.transform.parent.gameObject.SetActive(true);
            _hasSapLeakageText.transform.parent.gameObject.SetActive(true);
            _hasDeadBranchesText.transform.parent.gameObject.SetActive(true);
            _hasPeeledOffBarkText.transform.parent.gameObject.SetActive(true);
            _volumeText.transform.parent.gameObject.SetActive(true);
            _lightExposureText.transform.parent.gameObject.SetActive(true);
        }

        /// <summary>
        /// Leaves the species, age and height rows untouched, so callers set the age and height
        /// text objects themselves.
        /// </summary>
        private void DeactivateTreeTexts()
        {
            _microHabitatTitle.SetActive(false);
            _singularityTitle.SetActive(false);
            _flawHeightText.transform.parent.gameObject.SetActive(false);
            _aliveText.transform.parent.gameObject.SetActive(false);
            _forkHeightText.transform.parent.gameObject.SetActive(false);
            _diameterText.transform.parent.gameObject.SetActive(false);
            _crownDiameterText.transform.parent.gameObject.SetActive(false);
            _trunkHeightText.transform.parent.gameObject.SetActive(false);
            _heightByDiameterText.transform.parent.gameObject.SetActive(false);
            _hasPolyporeText.transform.parent.gameObject.SetActive(false);
            _hasPeakCavityText.transform.parent.gameObject.SetActive(false);
            _hasTrunkCavityText.transform.parent.gameObject.SetActive(false);
            _hasBrogneText.transform.parent.gameObject.SetActive(false);
            _hasLoupeText.transform.parent.gameObject.SetActive(false);
            _hasSapLeakageText.transform.parent.gameObject.SetActive(false);
            _hasDeadBranchesText.transform.parent.gameObject.SetActive(false);
            _hasPeeledOffBarkText.transform.parent.gameObject.SetActive(false);
            _volumeText.transform.parent.gameObject.SetActive(false);
            _lightExposureText.transform.parent.gameObject.SetActive(false);
        }
    }
}
