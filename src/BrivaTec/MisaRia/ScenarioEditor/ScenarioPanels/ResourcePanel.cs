using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using BrivaTec.Framework.Core;
using BrivaTec.Framework.Core.ClassExtension;
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.MisaRia.Common.Utilities;
using BrivaTec.MisaRia.ScenarioEditor.Cards;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Environment = System.Environment;
using Path = System.IO.Path;
using FileBrowser = SimpleFileBrowser.FileBrowser;

namespace BrivaTec.MisaRia.ScenarioEditor.ScenarioPanels
{
    public class ResourcePanel : MonoBehaviour
    {
        /// <summary>
        /// L'objet du panneau de chargement silencieux à afficher.
        /// </summary>
        [SerializeField] private GameObject _loadingPanel;
        
        /// <summary>
        /// Le bouton pour créer une ressource.
        /// </summary>
        [Space]
        [SerializeField] private Button _createResourceButton;
        /// <summary>
        /// Le bouton pour sauvegarder en local la ressource sélectionnée.
        /// </summary>
        [SerializeField] private Button _saveResourceButton;
        /// <summary>
        /// Le bouton pour recharger les ressources existantes.
        /// </summary>
        [SerializeField] private Button _refreshResourcesButton;
        /// <summary>
        /// Le bouton pour ouvrir le dossier stockant les ressources locales.
        /// </summary>
        [SerializeField] private Button _resourceFolderButton;
        /// <summary>
        /// Le bouton pour supprimer la ressource locale sélectionnée.
        /// </summary>
        [SerializeField] private Button _deleteLocalResourceButton;
        /// <summary>
        /// Le bouton pour supprimer toutes les ressources locales.
        /// </summary>
        [SerializeField] private Button _clearLocalResourcesButton;
        /// <summary>
        /// Le bouton pour déselectionner la ressource courante.
        /// </summary>
        [SerializeField] private Button _unselectResourcesButton;

        /// <summary>
        /// L'objet contenant les informations de la ressource sélectionnée à éditer.
        /// </summary>
        [Space]
        [SerializeField] private GameObject _resourceParameterPanel;
        
        /// <summary>
        /// Le champ de texte pour renseigner le titre de la ressource.
        /// </summary>
        [Space]
        [SerializeField] private TMP_InputField _titleField;
        /// <summary>
        /// Le champ de texte contenant le nom de l'auteur.
        /// <br/> Il n'est pas modifiable depuis l'interface.
        /// </summary>
        [SerializeField] private TMP_Text _authorField;
        /// <summary>
        /// Le bouton pour sélectionner un fichier à attacher à la ressource. 
        /// </summary>
        [SerializeField] private Button _attachedFileButton;
        /// <summary>
        /// L'objet contenant le chemin du fichier attaché.
        /// </summary>
        [SerializeField] private GameObject _attachedFileObject;
        /// <summary>
        /// Le champ de texte contenant le chemin du fichier attaché.
        /// </summary>
        [SerializeField] private TMP_Text _attachedFileField;

        /// <summary>
        /// Le panneau des ressources.
        /// </summary>
        [Space]
        [SerializeField] private Transform _resourceCardParent;
        /// <summary>
        /// Le panneau d'une ressource.
        /// </summary>
        [SerializeField] private GameObject _resourceCardPrefab;

        /// <summary>
        /// La ressource pédagogique actuellement sélectionnée dans le gestionnaire des ressources.
        /// </summary>
        private Resource _selectedResource;
        
        /// <summary>
        /// Le groupe de cartes de ressources pédagogiques.
        /// </summary>
        private CardGroup<Resource> _resourceCardGroup;

        /// <summary>
        /// La ressource pédagogique actuellement sélectionnée a-t-elle été sauvegardée ?
        /// </summary>
        private bool _isSelectedResourceSaved;
        
        /// <summary>
        /// Le chemin du fichier choisi pour la ressource pédagogique sélectionnée, pas encore sauvegardé.
        /// </summary>
        private string _selectedAttachedFilePath;
        
        /// <summary>
        /// Appelé pour supprimer les ressources téléchargées à la fermeture de l'appli.
        /// </summary>
        private void OnDestroy()
        {
            // Downloaded online resources are removed when this panel is destroyed.
            ResourceManager.CleanOnlineResources();
        }
        
        /// <summary>
        /// Appelée pour initialiser dès le lancement du programme.
        /// </summary>
        public void Initialize()
        {
            // Card clicks go through TrySelectResource, so clicking a card triggers the unsaved
            // warning too.
            _resourceCardGroup = new CardGroup<Resource>
                (_resourceCardParent, _resourceCardPrefab, TrySelectResource, null, false);
            
            _createResourceButton.onClick.AddListener(TryCreateResource);
            _saveResourceButton.onClick.AddListener(() => SaveSelectedResource().Forget());
            _refreshResourcesButton.onClick.AddListener(TryRefresh);
            _deleteLocalResourceButton.onClick.AddListener(TryDeleteSelectedLocalResource);
            _clearLocalResourcesButton.onClick.AddListener(TryClearLocalResources);
            // The directory path is turned into a file URL so the operating system opens the
            // folder.
            _resourceFolderButton.onClick.AddListener(() => Application.OpenURL("file://" + ResourceManager.GetFullDirectoryPath()));
            _unselectResourcesButton.onClick.AddListener(TryUnselectResources);
            
            // Any edit to the title, including text set from code, marks the selected resource as
            // unsaved.
            _titleField.onValueChanged.AddListener(_ => _isSelectedResourceSaved = false);
            
            // Listeners run in the order they were added, so the flag is cleared before the picker
            // opens. Cancelling the picker still leaves the resource marked unsaved.
            _attachedFileButton.onClick.AddListener(() => _isSelectedResourceSaved = false);
            _attachedFileButton.onClick.AddListener(OpenFileSelector);
            
            // The saved flag starts out false. Refresh ends by selecting or unselecting, and that
            // sets the flag to true, so the first user action is not met with the unsaved warning.
            Refresh().Forget();
        }
        
        /// <summary>
        /// Applique le bouton pour rafraîchir les ressources pédagogiques.
        /// </summary>
        private void TryRefresh()
        {
            UnityAction action = () => Refresh().Forget();
            // While changes are unsaved, the action is deferred to the confirmation dialog and
            // only runs if the user confirms. Otherwise it runs at once.
            if (!_isSelectedResourceSaved)
            {
                DisplayUnsavedResourceWarning(action);
                return;
            }

            action.Invoke();
        }

        /// <summary>
        /// Recharge les ressources pédagogiques.
        /// </summary>
        private async UniTaskVoid Refresh()
        {
            // The selection is captured before reloading. A local resource is found again by
            // FolderName and an online one by Id, which maps the previous selection onto the
            // freshly loaded list.
            var previousResource = _selectedResource;
            await LoadResources();
            ReadResources();
            if (previousResource != null)
            {
                if (previousResource.IsLocal)
                {
                    SelectResource(ResourceManager.GetResource(previousResource.FolderName));
                }
                else
                {
                    SelectResource(ResourceManager.GetResource(previousResource.Id));
                }
            }
            else
            {
                UnselectResources();
            }
        }
        
        /// <summary>
        /// Charge les ressources pédagogiques disponibles depuis l'API.
        /// </summary>
        private async UniTask LoadResources()
        {
            // The loading panel stays visible until ResourceManager has finished reading.
            _loadingPanel.SetActive(true);
            
            await ResourceManager.ReadResources();
            
            _loadingPanel.SetActive(false);
        }
        
        /// <summary>
        /// Affiche dans le panneau graphique les ressources pédagogiques chargées.
        /// </summary>
        private void ReadResources()
        {
            // The cards are rebuilt from scratch so that they match ResourceManager.Resources
            // exactly.
            _resourceCardGroup.ClearCards();
            foreach (Resource resource in ResourceManager.Resources)
            {
                _resourceCardGroup.CreateCard(resource);
            }
        }
        
        /// <summary>
        /// Applique le bouton pour créer une nouvelle ressource pédagogique.
        /// </summary>
        private void TryCreateResource()
        {
            UnityAction action = CreateResource;
            if (!_isSelectedResourceSaved)
            {
                DisplayUnsavedResourceWarning(action);
                return;
            }
            
            action.Invoke();
        }

        /// <summary>
        /// Crée une ressource vide, la sélectionne et la sauvegarde.
        /// </summary>
        private void CreateResource()
        {
            Resource resource = ResourceManager.CreateResource();
            _resourceCardGroup.CreateCard(resource);
            SelectResource(resource);
            // A new resource is saved immediately, so it is persisted even if the user then moves
            // to another resource.
            SaveSelectedResource().Forget();
        }
        
        /// <summary>
        /// Applique le bouton pour sélectionner une ressource pédagogique. 
        /// </summary>
        /// <param name="resource"></param>
        private void TrySelectResource(Resource resource)
        {
            UnityAction<Resource> action = SelectResource;
            if (!_isSelectedResourceSaved)
            {
                // This overload captures the resource in a closure so it can be passed to the
                // action after confirmation.
                DisplayUnsavedResourceWarning(action, resource);
                return;
            }
            
            action.Invoke(resource);
        }
        
        /// <summary>
        /// Applique la sélection d'une ressource pédagogique.
        /// </summary>
        /// <param name="resource"></param>
        private void SelectResource(Resource resource)
        {
            _selectedResource = resource;

            if (_selectedResource != null)
            {
                _resourceCardGroup.SelectCard(_selectedResource);
                ReadSelectedResource();
            }
            else
            {
                _resourceParameterPanel.SetActive(false);
            }
            
            // This must run after ReadSelectedResource, because setting the title field's text
            // fires onValueChanged, which clears the saved flag. Moving it earlier would make
            // every selection look unsaved.
            _isSelectedResourceSaved = true;
            // Any file picked but not yet saved is discarded when the selection changes.
            _selectedAttachedFilePath = null;
            
            RefreshButtons();
        }
        
        /// <summary>
        /// Applique le bouton pour désécléctionner la ressource sélectionnée.
        /// </summary>
        private void TryUnselectResources()
        {
            UnityAction action = UnselectResources;
            if (!_isSelectedResourceSaved)
            {
                DisplayUnsavedResourceWarning(action);
                return;
            }
            
            action.Invoke();
        }
        
        /// <summary>
        /// Désélectionne la ressource courante et cache le panneau d'informations.
        /// </summary>
        private void UnselectResources()
        {
            // SelectResource(null) hides the panel but does not clear the card highlight, so the
            // cards are unselected separately.
            SelectResource(null);
            _resourceCardGroup.UnselectCards();
        }
        
        /// <summary>
        /// Sauvegarde la ressource pédagogique actuellement sélectionnée en local.
        /// </summary>
        private async UniTaskVoid SaveSelectedResource()
        {
            _loadingPanel.SetActive(true);
            
            // This reads _selectedResource without a null check. The save button is only
            // interactable when a resource is selected, and CreateResource selects one before
            // saving.
            WriteSelectedResource();
            await ResourceManager.SaveResource(_selectedResource);
            
            // The card is refreshed only if the saved resource is still listed in
            // ResourceManager.Resources.
            if (_selectedResource != null && ResourceManager.Resources.Contains(_selectedResource))
            {
                _resourceCardGroup.ReadCardData(_selectedResource);
            }
            
            _isSelectedResourceSaved = true;
            
            _loadingPanel.SetActive(false);
        }
        
        /// <summary>
        /// Affiche les informations de la ressource pédagogique sélectionnée dans les champs de texte.
        /// </summary>
        private void ReadSelectedResource()
        {
            _titleField.text = _selectedResource.Title.Format();
            _authorField.text = _selectedResource.Author.Format();
            if (!_selectedResource.AttachedFilePath.IsNullOrEmpty())
            {
                _attachedFileField.text = _selectedResource.AttachedFilePath;
                _attachedFileObject.SetActive(true);
            }
            else
            {
                _attachedFileObject.SetActive(false);
            }
            
            _resourceParameterPanel.SetActive(true);
        }
        
        /// <summary>
        /// Sauvegarde les informations de la ressource pédagogique sélectionnée dans les champs de texte.
        /// </summary>
        private void WriteSelectedResource()
        {
            _selectedResource.Title = _titleField.text;
            // An empty pending path leaves the stored path untouched, so from this panel an
            // attached file can be replaced but not cleared. The pending path is reset once it has
            // been applied.
            if (!_selectedAttachedFilePath.IsNullOrEmpty())
            {
                _selectedResource.AttachedFilePath = _selectedAttachedFilePath;
                _selectedAttachedFilePath = null;
            }
        }
        
        /// <summary>
        /// Applique le bouton pour supprimer la ressource pédagogique sélectionnée.
        /// <br/> Affiche une boîte de dialogue pour confirmer l'action.
        /// </summary>
        private void TryDeleteSelectedLocalResource()
        {
            ChoicePanel.Instance.Show
                ("Supprimer la ressource", "Voulez-vous supprimer cette ressource pédagogique stockée localement sur " +
                                           "cet ordinateur ? Cette opération est irréversible. Les données seront " +
                                           "définitivement perdues.", DeleteSelectedLocalResource);
        }
        
        /// <inheritdoc cref="TryDeleteSelectedLocalResource" />
        private void DeleteSelectedLocalResource()
        {
            // Both calls read _selectedResource, so they must run before UnselectResources sets it
            // to null.
            _resourceCardGroup.RemoveCard(_selectedResource);
            ResourceManager.DeleteLocalResource(_selectedResource);
            UnselectResources();
        }
        
        /// <summary>
        /// Applique le bouton pour vider la liste des ressources locales.
        /// <br/> Affiche une boîte de dialogue pour confirmer l'action. 
        /// </summary>
        private void TryClearLocalResources()
        {
            ChoicePanel.Instance.Show
                ("Supprimer les ressources", "Voulez-vous supprimer toutes les ressources pédagogiques stockées " +
                                             "localement sur cet ordinateur ? Cette opération est irréversible. Les " +
                                             "données seront définitivement perdues.", ClearResources);
        }
        
        /// <inheritdoc cref="TryClearLocalResources"/>
        private void ClearResources()
        {
            // We use a copy of the list, as Resource.IsLocal may change during deletion, which will cause problems on the first list
            foreach (Resource resource in new List<Resource>(ResourceManager.Resources))
            {
                if (resource.IsLocal)
                {
                    // The resource is unselected before its card is removed, so the selection
                    // never points at a card that has been removed.
                    if (_selectedResource == resource)
                    {
                        UnselectResources();
                    }
                    _resourceCardGroup.RemoveCard(resource);
                    ResourceManager.DeleteLocalResource(resource);
                }
            }
            
            // UnselectResources only refreshes the buttons when the selected resource was local,
            // and it does so partway through the loop. This final call makes the clear button
            // reflect that no local resources remain.
            RefreshButtons();
        }
        
        /// <summary>
        /// Met à jour les interactions des boutons en fonction du contexte actuel.
        /// </summary>
        private void RefreshButtons()
        {
            // The save and delete buttons depend on the selection, and delete is only offered for
            // local resources.
            _saveResourceButton.interactable = _selectedResource != null;
            _deleteLocalResourceButton.interactable = _selectedResource != null && _selectedResource.IsLocal;
            // The clear button is enabled only while at least one local resource exists.
            _clearLocalResourcesButton.interactable = ResourceManager.ContainsLocalResources();
        }

        /// <summary>
        /// Ouvre le sélecteur de fichiers du système d'exploitation.
        /// <br/> Il filtre uniquement les fichiers sous format .json et .jpg.
        /// </summary>
        private void OpenFileSelector()
        {
            // The loading panel blocks the view while the picker is open. It is hidden again in
            // both the success and the cancel callbacks.
            _loadingPanel.SetActive(true);
            
            string folderPathOnWindows = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            // The first argument turns off the "all files" filter, so only .json and .jpg files
            // are listed.
            FileBrowser.SetFilters(false, new FileBrowser.Filter("Fichiers JSON", ".json"), new FileBrowser.Filter("Fichiers JPG", ".jpg"));
            FileBrowser.SetDefaultFilter(".json");
            // No extensions are excluded, so the two filters above are the only file-type
            // restriction.
            FileBrowser.SetExcludedExtensions(Array.Empty<string>());

            // Multi-selection is disabled and only files can be picked. The browser starts in the
            // user's Documents folder.
            FileBrowser.ShowLoadDialog(GetFileSelectorResult, CloseFileSelector,
                FileBrowser.PickMode.Files, false,
                folderPathOnWindows, null, "Sélectionner un fichier", "Sélectionner");
        }
        
        /// <summary>
        /// Sélectionne le chemin du premier élément à l'emplacement souhaité sans effectuer de copie.
        /// </summary>
        /// <param name="filePaths"></param>
        private void GetFileSelectorResult(string[] filePaths)
        {
            _loadingPanel.SetActive(false);

            // A null or empty selection keeps whatever path was pending before.
            if (filePaths == null || filePaths.Length == 0)
            {
                return;
            }

            // Only the first path is kept, as an absolute path; the file itself is not copied
            // here. It is applied to the resource on the next save.
            _selectedAttachedFilePath = Path.GetFullPath(filePaths[0]);
            _attachedFileField.text = _selectedAttachedFilePath;
            _attachedFileObject.SetActive(true);
        }
        
        /// <summary>
        /// Ferme le sélecteur de fichiers.
        /// </summary>
        private void CloseFileSelector()
        {
            _loadingPanel.SetActive(false);
        }
        
        /// <summary>
        /// Affiche une boîte de dialogue pour confirmer l'annulation des modifications et exécute une action.
        /// </summary>
        /// <param name="action"></param>
        private void DisplayUnsavedResourceWarning(UnityAction action)
        {
            ChoicePanel.Instance.Show("Modification en cours", "Voulez-vous continuer ? Les modifications de " +
                                                               "la ressource pédagogique actuelle seront perdues.",
                action);
        }
        
        /// <inheritdoc cref="DisplayUnsavedResourceWarning(UnityAction)" />
        private void DisplayUnsavedResourceWarning(UnityAction<Resource> action, Resource resource)
        {
            ChoicePanel.Instance.Show("Modification en cours", "Voulez-vous continuer ? Les modifications de " +
                                                               "la ressource pédagogique actuelle seront perdues.",
                () => action(resource));
        }
    }
}
