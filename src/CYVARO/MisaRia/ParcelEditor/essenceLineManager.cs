/*
 * Drives one species row in a list: initLine fills the colour, name, regeneration toggle and
 * density slider, and each change to the slider or tree count recomputes the shown percentage and
 * tree count. Slider moves are capped by the density still available for the species, read from
 * the parcelEditorMenuCreation singleton.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using BrivaTec.Framework.Core.ClassExtension;

namespace CYVARO.MisaRia.ParcelEditor
{
    public class essenceLineManager : MonoBehaviour
    {
        [SerializeField] private RawImage _background;
        [SerializeField] private TMP_Text _nameEssence;
        [SerializeField] private Toggle _toggleRegen;
        [SerializeField] private Slider _sliderDensity;
        [SerializeField] private TMP_Text _valueDensity;
        [SerializeField] private TMP_Text _valueTreeCount;

        private BrivaTec.MisaRia.Common.Data.TreeSpecies _specie;
        private int _nbTree;
        private float _totalDensity;

        /// <summary>
        /// Sets _nbTree after the slider, so the count shown reflects both new values when
        /// updateLineValues runs.
        /// </summary>
        public void initLine(Color background, BrivaTec.MisaRia.Common.Data.TreeSpecies essence, bool shouldRegen, int density, int treeCount)
        {
            _background.color = background;
            _specie = essence;
            _nameEssence.text = essence.GetDescription();
            _toggleRegen.isOn = shouldRegen;
            _sliderDensity.value = density;
            _nbTree = treeCount;
            updateLineValues();
        }

        public void setNbTree(int nbTree)
        {
            _nbTree = nbTree;
            updateLineValues();
        }

        public void setTotaldensity(float totalDensity)
        {
            _totalDensity = totalDensity;
        }

        public bool shouldRegen()
        {
            return _toggleRegen.isOn;
        }

        public float getDensity()
        {
            return _sliderDensity.value;
        }

        public void onUpdateValueSlider(float value)
        {
            // Stays zero when the singleton is missing, so any positive slider value is pushed
            // back to zero.
            float maxDensity = 0;
            if (parcelEditorMenuCreation.getInstance())
            {
                maxDensity = parcelEditorMenuCreation.getInstance().getAvailableDensity(_specie);
            }

            if (value > maxDensity)
            {
                // Setting without notify keeps the slider's change event from firing again and
                // re-entering this handler.
                _sliderDensity.SetValueWithoutNotify(maxDensity);
            }

            updateLineValues();
        }

        private void updateLineValues()
        {
            float density = _sliderDensity.value;
            _valueDensity.text = density.ToString("F0") + "%";
            // Example: 200 trees at 35% gives (int)70.0 = 70; fractions are truncated toward zero.
            int count = (int)(_nbTree * density / 100f);
            _valueTreeCount.text = count.ToString();
        }
    }
}
