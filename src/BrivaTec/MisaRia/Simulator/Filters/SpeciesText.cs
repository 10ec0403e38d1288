/*
 * Shows a species name on a label when the object starts, using the text of the assigned
 * TreeSpecies value.
 */
using BrivaTec.Framework.Core;
using BrivaTec.Framework.Core.ClassExtension;
using BrivaTec.MisaRia.Common.Data;
using TMPro;
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.Filters
{
    /// <summary>
    /// Script used to set the text of the tree species
    /// </summary>
    public class SpeciesText : MonoBehaviour
    {
        [SerializeField] private TreeSpecies _treeSpecies;
        private TMP_Text _treeSpeciesText;
        
        public TreeSpecies TreeSpecies => _treeSpecies;

        private void Start()
        {
            // GetComponentInChildren also looks at this object itself; a TMP_Text must exist on it
            // or below it, or the next line throws.
            _treeSpeciesText = GetComponentInChildren<TMP_Text>();
            // The label is written once in Start; changing _treeSpecies afterwards does not
            // refresh it.
            _treeSpeciesText.text = _treeSpecies.GetDescription();
        }
    }
}
