/*
 * Fills an information panel for one map tile (u, v) of the Eden parcel held by EdenParcelManager.
 * ShowInfo writes the tile's coordinates, elevation, content and land tag, and then hides every
 * entity section. It then reads the tile's content id and, depending on that id, looks up a tree,
 * a shrub, a stump and ground trunk, or a sub-vegetation entry. Only the matching sections are
 * filled and shown. All data comes from static EdenInterface and EdenParcelManager calls on the
 * parcel's maps and entity groups, and the labels are written in French ("Oui", "Non", "ans",
 * "Présent").
 */
using System;
using System.Text;
using TMPro;
using UnityEngine;
using BrivaTec.MisaRia.Simulator.Eden;
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.Framework.Core.ClassExtension;
using BrivaTec.MisaRia.Simulator.SubVegetation;

namespace CYVARO.MisaRia.ParcelEditor
{
    public class SelectionInformationMenu : MonoBehaviour
    {
        [Header("Tile infos")]
        [SerializeField] private TMP_Text _tileCoordinate;
        [SerializeField] private TMP_Text _tileHeight;
        [SerializeField] private TMP_Text _tileLandTag;
        [SerializeField] private TMP_Text _tileContent;

        [Header("Tree infos")]
        [SerializeField] private GameObject _treeTitle;
        [SerializeField] private GameObject _treeRoot;

        [Header("Tree base")]
        [SerializeField] private TMP_Text _treeSpeciesText;
        [SerializeField] private TMP_Text _treePositionText;
        [SerializeField] private TMP_Text _treeAliveText;
        [SerializeField] private TMP_Text _treeHeightText;
        [SerializeField] private TMP_Text _treeAgeText;
        [SerializeField] private TMP_Text _treeCrownDiameterText;
        [SerializeField] private TMP_Text _treeDiameterText;
        [SerializeField] private TMP_Text _treeTrunkHeightText;
        [SerializeField] private TMP_Text _treeLightExposureText;
        [SerializeField] private TMP_Text _treeHeightByDiameterText;
        [SerializeField] private TMP_Text _treeVolumeText;

        [Header("Tree Singularity")]
        [SerializeField] private GameObject _treeSingularityRoot;
        [SerializeField] private GameObject _treeSingularityTitle;
        [SerializeField] private TMP_Text _treeFlawHeightText;
        [SerializeField] private TMP_Text _treeHasForkText;
        [SerializeField] private TMP_Text _treeHasBrogneText;
        [SerializeField] private TMP_Text _treeHasLoupeText;

        [Header("Tree Micro habitat")]
        [SerializeField] private GameObject _treeMicroHabitatRoot;
        [SerializeField] private GameObject _treeMicroHabitatTitle;
        /// <summary>
        /// Each micro-habitat text's parent object is shown or hidden separately, so each row
        /// appears only when the tree has that habitat.
        /// </summary>
        [SerializeField] private TMP_Text _treeHasPolyporeText;
        [SerializeField] private TMP_Text _treeHasPeakCavityText;
        [SerializeField] private TMP_Text _treeHasTrunkCavityText;
        [SerializeField] private TMP_Text _treeHasSapLeakageText;
        [SerializeField] private TMP_Text _treeHasDeadBranchesText;
        [SerializeField] private TMP_Text _treeHasPeeledOffBarkText;

        [Header("Tree base")]
        [SerializeField] private GameObject _shrubRoot;
        [SerializeField] private GameObject _shrubTitle;
        [SerializeField] private TMP_Text _shrubSpeciesText;
        [SerializeField] private TMP_Text _shrubPositionText;
        [SerializeField] private TMP_Text _shrubHeightText;
        [SerializeField] private TMP_Text _shrubAgeText;

        [Header("Stump and ground tree base")]
        [SerializeField] private GameObject _stumpAndTreeRoot;
        [SerializeField] private GameObject _stumpAndTreeTitle;
        [SerializeField] private TMP_Text _refTreeSpeciesText;
        [SerializeField] private TMP_Text _refTreePositionText;
        [SerializeField] private TMP_Text _refTreeAgeText;

        [Header("Stump")]
        [SerializeField] private GameObject _stumpRoot;
        [SerializeField] private GameObject _stumpTitle;
        [SerializeField] private TMP_Text _stumpHeightText;
        [SerializeField] private TMP_Text _stumpDiameterText;
        [SerializeField] private TMP_Text _stumpAgeText;

        [Header("Ground tree")]
        [SerializeField] private GameObject _groundTreeRoot;
        [SerializeField] private GameObject _groundTreeTitle;
        [SerializeField] private TMP_Text _groundTreeHeightText;
        [SerializeField] private TMP_Text _groundTreeDiameterText;
        [SerializeField] private TMP_Text _groundTreeAgeText;

        [Header("Subvegetation")]
        [SerializeField] private GameObject _subVegRoot;
        [SerializeField] private GameObject _subVegTitle;
        [SerializeField] private TMP_Text _subVegTypeText;
        [SerializeField] private TMP_Text _subVegPositionText;
        [SerializeField] private TMP_Text _subVegGrowStageText;

        #region Public methods

        /// <summary>
        /// Shows the panel for tile (u, v). The order matters: tile info comes first, then every
        /// entity section is hidden, then only the sections for this tile's content are switched
        /// on. This way nothing from a previously shown tile stays visible. A tile with any other
        /// content id shows only the tile section.
        /// </summary>
        public void ShowInfo(uint u, uint v)
        {
            showTileInfo(u, v);

            desactivateSubInfo();

            // The content-map value for this tile decides which entity group is queried below.
            uint contentId = EdenInterface.MapPeek(EdenParcelManager.ContentMap(), u, v);

            if(contentId == EdenInterface.ContentTypeTree())
            {
                IntPtr tree = EdenEntityTools.getEntity(EdenParcelManager.TreeGroup(), u, v);
                // A zero handle means no entity was found at this tile, so the tree sections stay
                // hidden.
                if(tree != IntPtr.Zero)
                {
                    ShowTreeInfo(tree);
                }
            }
            else if(contentId == EdenInterface.ContentTypeShrub())
            {
                IntPtr shrub = EdenEntityTools.getEntity(EdenParcelManager.ShrubGroup(), u, v);
                if(shrub != IntPtr.Zero)
                {
                    ShowShrubInfo(shrub);
                }
            }
            else if(contentId == EdenInterface.ContentTypeStump() ||contentId == EdenInterface.ContentTypeGroundTrunk())
            {
                // For either a stump or a ground-trunk id, both groups are queried. If both
                // entities exist, both sections show, and the shared reference-tree section ends
                // up with the ground trunk's tree because that call runs last.
                IntPtr stump = EdenEntityTools.getEntity(EdenParcelManager.StumpGroup(), u, v);
                if(stump != IntPtr.Zero)
                {
                    ShowStumpInfo(stump);
                }

                IntPtr groundTrunk = EdenEntityTools.getEntity(EdenParcelManager.GroundTrunkGroup(), u, v);
                if(groundTrunk != IntPtr.Zero)
                {
                    ShowGroundTrunkInfo(groundTrunk);
                }
            }
            else if(contentId == EdenInterface.ContentTypeRubus1() ||
            contentId == EdenInterface.ContentTypeRubus2() ||
            contentId == EdenInterface.ContentTypeHerbaceous1() ||
            contentId == EdenInterface.ContentTypeHerbaceous2())
            {
                // Sub-vegetation has no entity handle; the content id itself carries the type and
                // growth stage.
                ShowSubVegetationInfo(contentId, u, v);
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Coordinates are zero-padded to three digits: u = 7 gets two zeros ("007"), u = 42 gets
        /// one ("042"), and u = 123 gets none. Values of 1000 or more print in full. With v = 5 the
        /// text is "007 | 005".
        /// </summary>
        private void showTileInfo(uint u, uint v)
        {
            string coordValue = "";

            if(u < 10)
            coordValue += "0";
            if(u < 100)
            coordValue += "0";
            coordValue += u;

            coordValue += " | ";

            if(v < 10)
            coordValue += "0";
            if(v < 100)
            coordValue += "0";
            coordValue += v;

            _tileCoordinate.text = coordValue;

            // Elevation is read as a float and shown with two decimals and an "m" suffix, e.g.
            // 12.3 becomes "12.30m" under a culture that uses a dot.
            float height = EdenInterface.MapRecall(EdenParcelManager.ElevationMap(), u, v);
            _tileHeight.text = height.ToString("F2") + "m";

            uint contentId = EdenInterface.MapPeek(EdenParcelManager.ContentMap(), u, v);
            _tileContent.text = EdenTypeTools.getContentName(contentId);

            // The land tag and content id are uint codes that EdenTypeTools turns into display
            // names.
            uint landTag = EdenInterface.MapPeek(EdenParcelManager.LandMap(), u, v);
            _tileLandTag.text = EdenTypeTools.getLandTagName(landTag);
        }

        /// <summary>
        /// Fills the tree, singularity and micro-habitat sections from a non-zero tree handle. It
        /// only turns sections on; hiding them relies on desactivateSubInfo having run first, as
        /// ShowInfo ensures.
        /// </summary>
        private void ShowTreeInfo(IntPtr tree)
        {
            _treeTitle.SetActive(true);
            _treeRoot.SetActive(true);

            // A 20-character buffer and its size are passed to the native name call; the returned
            // name is mapped to a species enum whose description is displayed.
            StringBuilder speciesName = new StringBuilder(20);
            EdenInterface.TreeSpeciesName(EdenInterface.TreeSpecies(tree), speciesName, 20);
            _treeSpeciesText.text = EdenTypeTools.getTreeSpecieFromName(speciesName.ToString()).GetDescription();

            // Coordinates 0 and 1 of the entity position are shown with two decimals and metre
            // suffixes.
            _treePositionText.text = EdenInterface.EntityPosCoord(tree, 0).ToString("F2") + "m | " + EdenInterface.EntityPosCoord(tree, 1).ToString("F2") + "m";

            _treeAliveText.text = EdenInterface.TreeStatus(tree) == EdenInterface.StatusTypeAlive() ? "Oui" : "Non";

            _treeAgeText.text = EdenInterface.TreeAge(tree).ToString("0 ans");
            _treeHeightText.text = EdenInterface.TreeHeight(tree).ToString("0.00 m");
            // Diameters are multiplied by 100 and shown in centimetres with no decimals, e.g.
            // 0.347 becomes "35 cm".
            _treeDiameterText.text = (EdenInterface.TreeTrunkDiameter(tree) * 100).ToString("0 cm");
            _treeCrownDiameterText.text = (EdenInterface.TreeCrownDiameter(tree) * 100).ToString("0 cm");
            _treeTrunkHeightText.text = EdenInterface.TreeTrunkHeight(tree).ToString("0.00 m");
            _treeHeightByDiameterText.text = EdenInterface.TreeTrunkHeightDiameterRatio(tree).ToString("0.00");
            // Trunk volume is approximated as a cylinder, π·(d/2)²·h. For d = 0.4 and h = 10 this
            // gives 0.04·π·10 ≈ 1.2566, shown as "1.26 m3".
            float volume = Mathf.Pow(EdenInterface.TreeTrunkDiameter(tree) / 2, 2) * Mathf.PI * EdenInterface.TreeTrunkHeight(tree);
            _treeVolumeText.text = volume.ToString("0.00 m3");
            // Light exposure is a fraction scaled to a percentage, e.g. 0.734 shows as "73 %".
            _treeLightExposureText.text = (EdenInterface.TreeLightExposure(tree) * 100).ToString("0") + " %";

            // A tree carries a single feature value, so at most one of fork, gnarl and burl reads
            // "Oui". With no feature, the section stays hidden and its texts keep their previous
            // values.
            int feature = EdenInterface.TreeFeature(tree);
            if(feature != EdenInterface.FeatureTypeNone())
            {
                _treeSingularityRoot.SetActive(true);
                _treeSingularityTitle.SetActive(true);
                _treeFlawHeightText.text = EdenInterface.TreeFeatureHeight(tree).ToString("0.00 m");
                _treeHasForkText.text = feature == EdenInterface.FeatureTypeFork() ? "Oui" : "Non";
                _treeHasBrogneText.text = (feature == EdenInterface.FeatureTypeGnarl()) ? "Oui" : "Non";
                _treeHasLoupeText.text = feature == EdenInterface.FeatureTypeBurl() ? "Oui" : "Non";
            }

            // The micro-habitat section is shown if any of the six habitats is present; the ||
            // chain stops at the first true check.
            bool hasMicroHabitat =
            EdenInterface.TreeMicroHabitat(tree, EdenInterface.MicroHabitatMushroom()) ||
            EdenInterface.TreeMicroHabitat(tree, EdenInterface.MicroHabitatFootCavity()) ||
            EdenInterface.TreeMicroHabitat(tree, EdenInterface.MicroHabitatTrunkCavity()) ||
            EdenInterface.TreeMicroHabitat(tree, EdenInterface.MicroHabitatSapFlow()) ||
            EdenInterface.TreeMicroHabitat(tree, EdenInterface.MicroHabitatDeadBranch()) ||
            EdenInterface.TreeMicroHabitat(tree, EdenInterface.MicroHabitatCrackOrPeelOff());

            _treeMicroHabitatTitle.SetActive(hasMicroHabitat);
            _treeMicroHabitatRoot.SetActive(hasMicroHabitat);

            // Each row's parent is toggled by its own habitat check. The text is always set to
            // "Présent" because an absent row is hidden rather than labelled.
            _treeHasPolyporeText.transform.parent.gameObject.SetActive(EdenInterface.TreeMicroHabitat(tree, EdenInterface.MicroHabitatMushroom()));
            _treeHasPolyporeText.text = "Présent";

            _treeHasPeakCavityText.transform.parent.gameObject.SetActive(EdenInterface.TreeMicroHabitat(tree, EdenInterface.MicroHabitatFootCavity()));
            _treeHasPeakCavityText.text = "Présent";

            _treeHasTrunkCavityText.transform.parent.gameObject.SetActive(EdenInterface.TreeMicroHabitat(tree, EdenInterface.MicroHabitatTrunkCavity()));
            _treeHasTrunkCavityText.text = "Présent";

            _treeHasSapLeakageText.transform.parent.gameObject.SetActive(EdenInterface.TreeMicroHabitat(tree, EdenInterface.MicroHabitatSapFlow()));
            _treeHasSapLeakageText.text = "Présent";

            _treeHasDeadBranchesText.transform.parent.gameObject.SetActive(EdenInterface.TreeMicroHabitat(tree, EdenInterface.MicroHabitatDeadBranch()));
            _treeHasDeadBranchesText.text = "Présent";

            _treeHasPeeledOffBarkText.transform.parent.gameObject.SetActive(EdenInterface.TreeMicroHabitat(tree, EdenInterface.MicroHabitatCrackOrPeelOff()));
            _treeHasPeeledOffBarkText.text = "Présent";
        }

        /// <summary>
        /// Fills the shrub section from a non-zero shrub handle, using the same species-name lookup
        /// and position format as trees.
        /// </summary>
        private void ShowShrubInfo(IntPtr shrub)
        {
            _shrubTitle.SetActive(true);
            _shrubRoot.SetActive(true);

            StringBuilder speciesName = new StringBuilder(20);
            EdenInterface.ShrubSpeciesName(EdenInterface.ShrubSpecies(shrub), speciesName, 20);
            _shrubSpeciesText.text = EdenTypeTools.getShrubSpecieFromName(speciesName.ToString()).GetDescription();

            _shrubPositionText.text = EdenInterface.EntityPosCoord(shrub, 0).ToString("F2") + "m | " + EdenInterface.EntityPosCoord(shrub, 1).ToString("F2") + "m";

            // Ages use the custom format "0 ans", a whole number followed by "ans", e.g. 12 gives
            // "12 ans".
            _shrubAgeText.text = EdenInterface.ShrubAge(shrub).ToString("0 ans");
            _shrubHeightText.text = EdenInterface.ShrubHeight(shrub).ToString("0.00 m");
        }

        /// <summary>
        /// Shows the reference tree first, from the handle StumpTree returns, and then the stump's
        /// own height, diameter and age.
        /// </summary>
        private void ShowStumpInfo(IntPtr stump)
        {
            showRefTreeInfo(EdenInterface.StumpTree(stump));

            _stumpTitle.SetActive(true);
            _stumpRoot.SetActive(true);

            // Stump height and diameter are scaled by 100 to centimetres, e.g. 0.25 becomes "25
            // cm".
            _stumpHeightText.text = (EdenInterface.StumpHeight(stump) * 100).ToString("0 cm");
            _stumpDiameterText.text = (EdenInterface.StumpDiameter(stump) * 100).ToString("0 cm");
            _stumpAgeText.text = EdenInterface.StumpAge(stump).ToString("0 ans");
            
        }

        /// <summary>
        /// Follows the same pattern as ShowStumpInfo for a ground trunk; its length is rounded to
        /// whole metres, e.g. 4.6 becomes "5 m".
        /// </summary>
        private void ShowGroundTrunkInfo(IntPtr groundTrunk)
        {
            showRefTreeInfo(EdenInterface.GroundTrunkTree(groundTrunk));

            _groundTreeTitle.SetActive(true);
            _groundTreeRoot.SetActive(true);

            _groundTreeHeightText.text = EdenInterface.GroundTrunkLength(groundTrunk).ToString("0 m");
            _groundTreeDiameterText.text = (EdenInterface.GroundTrunkDiameter(groundTrunk) * 100).ToString("0 cm");
            _groundTreeAgeText.text = EdenInterface.GroundTrunkAge(groundTrunk).ToString("0 ans");
        }

        /// <summary>
        /// Writes the shared reference-tree section from a tree handle, using the same species,
        /// position and age calls as ShowTreeInfo. Both the stump path and the ground-trunk path
        /// call it.
        /// </summary>
        private void showRefTreeInfo(IntPtr refTree)
        {
            _stumpAndTreeTitle.SetActive(true);
            _stumpAndTreeRoot.SetActive(true);

            StringBuilder speciesName = new StringBuilder(20);
            EdenInterface.TreeSpeciesName(EdenInterface.TreeSpecies(refTree), speciesName, 20);
            _refTreeSpeciesText.text = EdenTypeTools.getTreeSpecieFromName(speciesName.ToString()).GetDescription();

            _refTreePositionText.text = EdenInterface.EntityPosCoord(refTree, 0).ToString("F2") + "m | " + EdenInterface.EntityPosCoord(refTree, 1).ToString("F2") + "m";

            _refTreeAgeText.text = EdenInterface.TreeAge(refTree).ToString("0 ans");
        }

        /// <summary>
        /// Maps the four sub-vegetation content ids to a type label and a growth stage: the 1 ids
        /// give FirstStage and the 2 ids give SecondStage. If none matched, the stage would keep
        /// its default and the type would stay empty, but ShowInfo calls this only with one of the
        /// four.
        /// </summary>
        private void ShowSubVegetationInfo(uint content, uint u, uint v)
        {
            _subVegRoot.SetActive(true);
            _subVegTitle.SetActive(true);

            GrowthStage stage = default;
            string type = "";

            if(content == EdenInterface.ContentTypeRubus1())
            {
                stage = GrowthStage.FirstStage;
                type = "Rubus";
            }
            else if (content == EdenInterface.ContentTypeRubus2())
            {
                stage = GrowthStage.SecondStage;
                type = "Rubus";
            }
            else if (content == EdenInterface.ContentTypeHerbaceous1())
            {
                stage = GrowthStage.FirstStage;
                type = "Herbacée";
            }
            else if (content == EdenInterface.ContentTypeHerbaceous2())
            {
                stage = GrowthStage.SecondStage;
                type = "Herbacée";
            }

            _subVegGrowStageText.text = stage.GetDescription();
            _subVegTypeText.text = type;

            // The position is the centre of tile (u, v) from EdenParcelManager, since
            // sub-vegetation has no entity handle; only X and Y are displayed.
            EdenParcelManager.LocationCenter(u, v, out float posX, out float posY, out float posZ);
            _subVegPositionText.text = posX.ToString("F2") + "m | " + posY.ToString("F2") + "m";
        }

        /// <summary>
        /// Hides every entity section's title and root. Micro-habitat rows are not reset here
        /// because ShowTreeInfo sets each row's visibility itself.
        /// </summary>
        private void desactivateSubInfo()
        {
            _treeTitle.SetActive(false);
            _treeRoot.SetActive(false);

            _treeSingularityRoot.SetActive(false);
            _treeSingularityTitle.SetActive(false);

            _treeMicroHabitatRoot.SetActive(false);
            _treeMicroHabitatTitle.SetActive(false);

            _shrubRoot.SetActive(false);
            _shrubTitle.SetActive(false);

            _stumpAndTreeTitle.SetActive(false);
            _stumpAndTreeRoot.SetActive(false);

            _stumpRoot.SetActive(false);
            _stumpTitle.SetActive(false);

            _groundTreeTitle.SetActive(false);
            _groundTreeRoot.SetActive(false);

            _subVegRoot.SetActive(false);
            _subVegTitle.SetActive(false);
        }
        #endregion
    }
}
