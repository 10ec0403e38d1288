/*
 * Panel for zone marking. Its bool properties pass straight through to ZoneMarkInteraction, so UI
 * toggles can bind to them. UpdateText shows totals for the trees marked so far, and the validate
 * button confirms the marking and closes the panel.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.Interactions
{
    /// <summary>
    /// UI du marque par zone.
    /// </summary>
    public class ZoneMarkUI : MonoBehaviour
    {
        [SerializeField] private Simulator.UI.PrincipalMenu _principalMenu;
        [SerializeField] private ZoneMarkInteraction _zoneMarkInteraction;
        [SerializeField] private TMP_Text _text;

        /// <summary>
        /// Change value from the zone mark interaction.
        /// </summary>
        public bool MarkTrees
        {
            get => _zoneMarkInteraction.MarkTrees;
            set => _zoneMarkInteraction.MarkTrees = value;
        }

        public bool MarkShrubs
        {
            get => _zoneMarkInteraction.MarkShrubs;
            set => _zoneMarkInteraction.MarkShrubs = value;
        }

        public bool MarkSubVegetation
        {
            get => _zoneMarkInteraction.MarkSubVegetation;
            set => _zoneMarkInteraction.MarkSubVegetation = value;
        }

        public bool MarkStumps
        {
            get => _zoneMarkInteraction.MarkStumps;
            set => _zoneMarkInteraction.MarkStumps = value;
        }

        public bool MarkDeadTrees
        {
            get => _zoneMarkInteraction.MarkDeadTrees;
            set => _zoneMarkInteraction.MarkDeadTrees = value;
        }

        public void UpdateText(List<Trees.Tree> trees)
        {
            // The totals are plain sums over the list, so an empty list shows a count of 0 and
            // zero for every sum.
            float diameter = trees.Sum(x => x.TreeData.Diameter);
            float surface = trees.Sum(x => x.TreeData.SurfaceAtGround);
            float volume = trees.Sum(x => x.TreeData.Volume);
            int count = trees.Count;

            // In these custom formats, the unit letters and digit after the two decimals are
            // copied literally. For example, a surface of 12.5 prints as "12.50m2".
            _text.text = $"Nombre des arbres : {count}\nSurface totale : {surface:0.00m2}\nVolume total : {volume:0.00m3}\nDiamètre total : {diameter:0.00m}";
        }

        public void Show()
        {
            _principalMenu.OpenActionSubPanel(Simulator.UI.PrincipalMenu.ActionSubPanel.ZoneMarking);
        }

        public void Hide()
        {
            _principalMenu.Close();
        }

        /// <summary>
        /// Confirms before closing, so the marks are kept rather than undone.
        /// </summary>
        public void OnValidateClick()
        {
            _zoneMarkInteraction.ConfirmMarking();
            Hide();
        }
    }
}
