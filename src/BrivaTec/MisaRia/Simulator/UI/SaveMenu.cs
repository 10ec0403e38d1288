/*
 * Lists the saves for the current scenario and creates or overwrites manual saves. Enabling the
 * panel starts ReadSaves, which rebuilds the manual save toggles and the latest auto-save entry
 * and then clears the selection. Selecting a toggle stores _selectedSave and switches on
 * overwrite. The name field clears the selection and enables the new-save button only when it has
 * text. Save writes under the field text or under the selected save's name, then refreshes the
 * list.
 */
using Cysharp.Threading.Tasks;
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.Framework.Core;
using BrivaTec.Framework.Core.ClassExtension;
using BrivaTec.MisaRia.Simulator.Saves;
using BrivaTec.MisaRia.Simulator.Session;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace BrivaTec.MisaRia.Simulator.UI
{
    public class SaveMenu : MonoBehaviour
    {
        #region Fields

        [SerializeField] private TMP_InputField _manualSaveNameField = default;

        [SerializeField] private Button _newManualSaveButton = default;
        [SerializeField] private Button _overwriteManualSaveButton = default;

        [FormerlySerializedAs("_saveDataListUI")][SerializeField] private SaveListUI _saveListUI = default;
        [SerializeField] private SaveDataToggle _autoSaveDataToggle = default;

        [Space] [SerializeField] private GameObject _smallLoading = default;

        /// <summary>
        /// Null means a new save named from the input field. Otherwise it is the save to overwrite.
        /// </summary>
        private Save _selectedSave;

        #endregion

        #region MonoBehaviour functions

        private void OnEnable()
        {
            // Fire-and-forget: OnEnable does not wait for the list to load.
            Refresh().Forget();
        }

        private void Start()
        {
            // Focusing the name field drops any selected save, so the next Save makes a new entry.
            _manualSaveNameField.onSelect.AddListener((string _) => UnselectManualSave());
            _manualSaveNameField.onValueChanged.AddListener(CheckNewManualSaveButton);

            // Listeners run in the order added, so the selection is cleared before Save reads
            // _selectedSave. This makes the new-save button always use the typed name.
            _newManualSaveButton.onClick.AddListener(UnselectManualSave);
            _newManualSaveButton.onClick.AddListener(() => Save().Forget());
            _overwriteManualSaveButton.onClick.AddListener(() => Save().Forget());
        }

        #endregion

        #region Events

        private async UniTaskVoid Refresh() => await ReadSaves();

        #endregion

        #region Private methods

        private async UniTask ReadSaves()
        {
            _smallLoading.SetActive(true);

            // The list is emptied before the scenario check, so a missing scenario leaves an empty
            // list and no spinner.
            _saveListUI.RemoveChildren();

            Scenario currentScenario = CurrentSession.Scenario;
            if (CurrentSession.Scenario == null)
            {
                Debug.LogError("No scenario data in the current session. Cannot read save files.");
                _smallLoading.SetActive(false);

                return;
            }

            // Saves are looked up by the scenario's file name and then split into manual and
            // automatic saves.
            List<Save> saves = SaveManager.ReadLocalSaves(currentScenario.FileName);

            List<Save> manualSaves = SaveManager.GetManualSavesFromList(saves);
            List<Save> autoSaves = SaveManager.GetAutoSavesFromList(saves);

            foreach (Save save in manualSaves)
            {
                _saveListUI.AddToggle(save, SelectSave);
            }

            _saveListUI.ToggleOffEverything();
            // Overwriting is hidden while a connection is active and shown otherwise.
            _overwriteManualSaveButton.gameObject.SetActive(!CurrentSession.IsConnected());

            // Only the latest auto-save is shown, through a single toggle.
            _autoSaveDataToggle.SetValues(SaveManager.GetLastSaveFromList(autoSaves));

            // Resets both buttons: overwrite is disabled, and new-save depends on the current
            // field text.
            SelectSave(null);

            _smallLoading.SetActive(false);
        }

        private void SelectSave(Save save)
        {
            _selectedSave = save;

            if (_selectedSave == null)
            {
                // With no save selected, the new-save button follows the field text, and
                // overwriting is not possible.
                CheckNewManualSaveButton();
                _overwriteManualSaveButton.interactable = false;

                return;
            }

            _newManualSaveButton.interactable = false;
            _overwriteManualSaveButton.interactable = true;
        }

        private void UnselectManualSave()
        {
            SelectSave(null);
            _saveListUI.ToggleOffEverything();
        }

        private void CheckNewManualSaveButton(string content = null)
        {
            // Called with no argument from SelectSave and with the new text from onValueChanged.
            // Both cases end up testing a string.
            if (content == null) content = _manualSaveNameField.text;

            // An empty name field keeps the new-save button disabled.
            _newManualSaveButton.interactable = !content.IsNullOrEmpty();
        }

        private async UniTaskVoid Save()
        {
            _smallLoading.SetActive(true);

            // With a save selected, ManualSave gets that save's existing name, so it overwrites
            // instead of adding.
            if (_selectedSave == null)
                await SaveManager.ManualSave(_manualSaveNameField.text);
            else
                await SaveManager.ManualSave(_selectedSave.Name);

            _smallLoading.SetActive(false);

            // Rebuilding the list clears the selection again and shows the new or updated save.
            Refresh().Forget();
        }

        #endregion
    }
}
