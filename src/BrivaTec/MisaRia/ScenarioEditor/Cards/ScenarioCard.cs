/*
 * Displays one Scenario as a toggleable card in the scenario editor. LoadData binds the scenario
 * and the click callbacks, and it must come before ReadData, which sets the background tint, the
 * local or online icon and the text fields from that scenario. Select changes the toggle state
 * without raising events, Contains lets a list find the card for a given scenario, and Destroy
 * removes the card's GameObject.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using BrivaTec.MisaRia.Common.Utilities;
using BrivaTec.MisaRia.Common.Data;
using Color = UnityEngine.Color;
using UnityEngine.Events;
using BrivaTec.Framework.Core.ClassExtension;

namespace BrivaTec.MisaRia.ScenarioEditor.Cards
{
    public class ScenarioCard : MonoBehaviour, ICard<Scenario>
    {
        /// <summary>
        /// Color.clear means the background color has not been captured yet; ReadData replaces it
        /// on its first call.
        /// </summary>
        private Color _originalColor = Color.clear;

        [SerializeField] private Toggle _toggle;
        [SerializeField] private Image _background;
        
        [SerializeField] private Image _localIcon;
        [SerializeField] private Image _onlineIcon;

        [Space]
        [SerializeField] private TMP_Text _titleText;
        [SerializeField] private TMP_Text _idOrFileText;
        [SerializeField] private TMP_Text _dateTimeText;
        [SerializeField] private TMP_Text _authorText;
        [SerializeField] private TMP_Text _parcelText;
        [SerializeField] private TMP_Text _activitiesText;
        [SerializeField] private TMP_Text _modulesText;
        [SerializeField] private TMP_Text _skillsText;
        [SerializeField] private TMP_Text _descriptionText;

        private Scenario _scenario;

        public void LoadData(Scenario scenario, UnityAction<Scenario> onClick, UnityAction<Scenario> onDoubleClick)
        {
            _scenario = scenario;
            _toggle.onValueChanged.RemoveAllListeners();
            // Clearing the listeners first keeps repeated LoadData calls from stacking toggle
            // callbacks. The lambda reads _scenario only when it fires, so it reports the most
            // recently bound scenario whether the toggle turned on or off.
            _toggle.onValueChanged.AddListener((bool _) => onClick.Invoke(_scenario));
            _toggle.GetOrAddComponent<DoubleClickHandler>().OnDoubleClick.AddListener(
                () => onDoubleClick.Invoke(_scenario));
        }

        public void ReadData()
        {
            // The untinted color is captured once so that each later ReadData multiplies from it
            // rather than from the previous tint. For example, white times (0.5, 0.8, 1, 1) gives
            // (0.5, 0.8, 1, 1) again on every refresh instead of darkening.
            if(_originalColor == Color.clear)
                _originalColor = _background.color;
            
            gameObject.name = nameof(ScenarioCard);
            _background.color = _originalColor * _scenario.GetColor();
            
            // Exactly one of the two icons is shown, chosen by IsLocal.
            _localIcon.gameObject.SetActive(_scenario.IsLocal);
            _onlineIcon.gameObject.SetActive(!_scenario.IsLocal);
            
            _titleText.text = _scenario.Title.Format();
            _titleText.color = _scenario.GetColor();

            if (_scenario.IsLocal)
                _idOrFileText.text = _scenario.FileName.Format("Local : ");
            else
                _idOrFileText.text = _scenario.Id.ToString().Format("ID : ");
            
            _dateTimeText.text = _scenario.ModificationDate.ToString("dd/MM/yyyy HH:mm:ss");
            _authorText.text = _scenario.Author.Format("Auteur : ");
            _parcelText.text = _scenario.ParcelName.Format("Parcelle : ");
            _activitiesText.text = _scenario.Activities.Count.Format(" activité", " activités");
            _modulesText.text = _scenario.Modules.Count.Format(" module", " modules");
            _skillsText.text = _scenario.Skills.Count.Format(" compétence", " compétences");
            _descriptionText.text = _scenario.Description.Format();
        }

        public void WriteData()
        {
        }

        public void Select(bool value)
        {
            // The change is silent so that a selection driven by the list does not call onClick
            // again.
            _toggle.SetIsOnWithoutNotify(value);
        }

        public bool Contains(Scenario scenario)
        {
            return _scenario == scenario;
        }

        public void Up()
        {
        }

        public void Down()
        {
        }

        public void Destroy()
        {
            Destroy(gameObject);
        }
    }
}
