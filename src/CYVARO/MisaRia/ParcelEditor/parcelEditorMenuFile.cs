namespace CYVARO.MisaRia.ParcelEditor
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using TMPro;
    using UnityEngine;

    using Cysharp.Threading.Tasks;

    using BrivaTec.Framework.Core;
    using BrivaTec.Framework.Core.ClassExtension;
    using BrivaTec.MisaRia.Common.Lms;

    /// <summary>
    /// File panel of the parcel editor. It handles local JSON load/save through the file browser
    /// and lists online parcels in the load and save popups.
    /// </summary>
    public class parcelEditorMenuFile : parcelEditorSubMenu
    {
        [Header("Root of popup for online plot load")]
        [SerializeField] private GameObject _loadPopup;
        [Header("Root of popup for online plot save")]
        [SerializeField] private GameObject _savePopup;
        [Header("Root of lines for plot loading")]
        [SerializeField] private RectTransform _contentLoadPopup;
        [Header("Root of lines for plot saving")]
        [SerializeField] private RectTransform _contentSavePopup;
        [Header("Name of add parcel online")]
        [SerializeField] private TMP_InputField _nameAddParcel;

        [Header("Root online parcel management items")]
        [SerializeField] private GameObject _rootOnlineElements;

        [Header("Root of lines for plot loading")]
        [SerializeField] private GameObject _prefabLinePlotLoading;

        [Header("Root of lines for plot saving")]
        [SerializeField] private GameObject _prefabLinePlotSaving;

        private void Awake()
        {
            _loadPopup.SetActive(false);
            _savePopup.SetActive(false);
            this._lookedLine = -1;
        }

        /// <summary>
        /// Users wants to load into a parcel
        /// </summary>
        public void onClickLoadParcel()
        {
            SimpleFileBrowser.FileBrowser.SetFilters(true, new SimpleFileBrowser.FileBrowser.Filter("Silva Files", ".json"));
            SimpleFileBrowser.FileBrowser.SetDefaultFilter(".json");
            SimpleFileBrowser.FileBrowser.SetExcludedExtensions();
            // Quick links resolve against the current working directory.
            SimpleFileBrowser.FileBrowser.AddQuickLink("Mes parcelles", Directory.GetCurrentDirectory() + "/" + parcelEditorManager.getForestBaseFolder());
            SimpleFileBrowser.FileBrowser.AddQuickLink("Recents", Directory.GetCurrentDirectory() + "/" + parcelEditorManager.getForestRecentFolder());

            SimpleFileBrowser.FileBrowser.ShowLoadDialog((onLoadParcel), (onDialogCancel), SimpleFileBrowser.FileBrowser.PickMode.Files, false, Directory.GetCurrentDirectory() + "/" + parcelEditorManager.getForestBaseFolder(), null, "Charger une parcelle", "Charger");

        }

        /// <summary>
        /// Loading a plot
        /// </summary>
        /// <param name="paths"></param>
        private void onLoadParcel(string[] paths)
        {
            // Multi-selection is off in the dialog, so only the first path is used.
            parcelEditorManager.getInstance().loadParcel(paths[0]);
        }

        /// <summary>
        /// Users wants to save a parcel
        /// </summary>
        public void onClickSaveParcel()
        {
            SimpleFileBrowser.FileBrowser.SetFilters(true, new SimpleFileBrowser.FileBrowser.Filter("Silva Files", ".json"));
            SimpleFileBrowser.FileBrowser.SetDefaultFilter(".json");
            SimpleFileBrowser.FileBrowser.SetExcludedExtensions();
            SimpleFileBrowser.FileBrowser.AddQuickLink("Mes parcelles", Directory.GetCurrentDirectory() + "/" + parcelEditorManager.getForestBaseFolder());

            SimpleFileBrowser.FileBrowser.ShowSaveDialog((onSaveParcel), (onDialogCancel), SimpleFileBrowser.FileBrowser.PickMode.Files, false, Directory.GetCurrentDirectory() + "/" + parcelEditorManager.getForestBaseFolder(), null, "Sauver la parcelle", "Sauver");
        }

        /// <summary>
        /// Saving a plot
        /// </summary>
        /// <param name="paths"></param>
        private void onSaveParcel(string[] paths)
        {
            parcelEditorManager.getInstance().saveParcel(paths[0]);
        }

        /// <summary>
        /// Users cancel the action
        /// </summary>
        private void onDialogCancel()
        {
        }

        /// <summary>
        /// user wants to load into a online parcel
        /// </summary>
        public void onClickLoadOnline()
        {
            // The selection is reset because it is a row index, and the rows are about to be
            // rebuilt. The popup opens at once while the list fills asynchronously.
            this._lookedLine = -1;
            ListParcels().Forget();
            _loadPopup.SetActive(true);
        }

        /// <summary>
        /// User want to add a new parcel online
        /// </summary>
        public void onAddParcelOnline()
        {
            addParcelOnline().Forget();
        }

        /// <summary>
        /// Add a new online parcel
        /// </summary>
        /// <returns></returns>
        private async UniTaskVoid addParcelOnline()
        {
            if (_nameAddParcel.text != "")
            {
                // The add is awaited before relisting so the new parcel appears in the refreshed
                // rows.
                await parcelEditorManager.getInstance().addParcelOnline(_nameAddParcel.text);
                this._lookedLine = -1;
                ListParcels().Forget();
            }
        }

        /// <summary>
        /// User want to save in a online plot
        /// </summary>
        public void onClickSaveOnline()
        {
            this._lookedLine = -1;
            ListParcels().Forget();
            _savePopup.SetActive(true);
        }

        /// <summary>
        /// User cancel the popup
        /// </summary>
        public void onOnlineLoadCancel()
        {
            this._lookedLine = -1;
            _loadPopup.SetActive(false);
        }

        /// <summary>
        /// User cancel the popup
        /// </summary>
        public void onOnlineSaveCancel()
        {
            this._lookedLine = -1;
            _savePopup.SetActive(false);
        }

        /// <summary>
        /// User validate his choice
        /// </summary>
        public void onOnlineLoadValidate()
        {
            // -1 means no row has been picked yet.
            if (this._lookedLine < 0)
            {
                return;
            }
            _loadPopup.SetActive(false);
            // The parcel id is read back from the row's text, so that text must be an integer.
            int id = int.Parse(_contentLoadPopup.GetChild(this._lookedLine).GetComponent<plotLineManager>()._id.text);
            string name = _contentLoadPopup.GetChild(this._lookedLine).GetComponent<plotLineManager>()._fileName.text;
            parcelEditorManager.getInstance().loadParcelOnline(id, name);
        }

        /// <summary>
        /// User validate his choice
        /// </summary>
        public void onOnlineSaveValidate()
        {
            if (this._lookedLine < 0)
            {
                return;
            }
            _loadPopup.SetActive(false);
            int id = int.Parse(_contentSavePopup.GetChild(this._lookedLine).GetComponent<plotLineManager>()._id.text);
            string name = _contentSavePopup.GetChild(this._lookedLine).GetComponent<plotLineManager>()._fileName.text;
            parcelEditorManager.getInstance().saveCurrentParcelOnline(id, name).Forget();
            _savePopup.SetActive(false);
        }

        /// <summary>
        /// Label for the looked line
        /// </summary>
        private int _lookedLine = -1;

        /// <summary>
        /// Select the look line
        /// </summary>
        /// <param name="id"></param>
        public void onSelectLoad(int id)
        {
            this._lookedLine = id;
            int nb = _contentLoadPopup.childCount;
            for (int i = 0; i < nb; i++)
            {
                // Only the clicked row gets focus. All the other rows lose it.
                _contentLoadPopup.GetChild(i).GetComponent<plotLineManager>().setFocus((id == i) ? true : false);
            }
        }

        /// <summary>
        /// Select the look line
        /// </summary>
        /// <param name="id"></param>
        public void onSelectSave(int id)
        {
            this._lookedLine = id;
            int nb = _contentSavePopup.childCount;
            for (int i = 0; i < nb; i++)
            {
                _contentSavePopup.GetChild(i).GetComponent<plotLineManager>().setFocus((id == i) ? true : false);
            }
        }

        /// <summary>
        /// Enable the root of ll elements if the user is log
        /// </summary>
        /// <param name="enable"></param>
        public void enableOnlineElement(bool enable)
        {
            _rootOnlineElements.SetActive(enable);
        }
        /// <summary>
        /// Create the line on plot loading popup
        /// </summary>
        /// <returns></returns>
        private async UniTaskVoid ListParcels()
        {
            // Without a token the request is skipped and the existing rows stay as they are.
            if (ParcelEditorSession.Token.IsNullOrEmpty())
            {
                Debug.Log("No connection");
                return;
            }
            var parcelList = await ParcelRequester.GetParcelList(ParcelEditorSession.Token);
            List<Parcel> parcels = new List<Parcel>();
            // Each parcel is fetched one after another, and the rows are rebuilt only after all
            // fetches finish.
            foreach(Parcel listedParcel in parcelList)
            {
                Parcel parcel=await ParcelRequester.GetParcel(ParcelEditorSession.Token,listedParcel.Id);
                parcels.Add(parcel);
            }
            updateParcelList(parcels);
        }

        /// <summary>
        /// Update parcel list after receive from server
        /// </summary>
        /// <param name="parcels"></param>
        private void updateParcelList(List<Parcel> parcels)
        {
            // Destroy is deferred to the end of the frame, so childCount and GetChild(i) stay
            // valid while this loop runs.
            int nb = _contentLoadPopup.childCount;//we should alway have the same child in the two content
            //clear data
            for (int i=0;i<nb;i++)
            {
                GameObject.Destroy(_contentLoadPopup.GetChild(i).gameObject);
            }
            nb = _contentSavePopup.childCount;//we should alway have the same child in the two content
                                              //clear data
            for (int i = 0; i < nb; i++)
            {
                GameObject.Destroy(_contentSavePopup.GetChild(i).gameObject);
            }
            //Creation new lines
            int nbParcel = parcels.Count;
            //adapt the rect to the nw size
            _contentLoadPopup.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, nbParcel * 50);//50 is the size of the prefab
            _contentSavePopup.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, nbParcel * 50);//50 is the size of the prefab
            // Both popups are built from the same list, so row i is the same parcel in each. The
            // row index passed to setData is what onSelectLoad and onSelectSave receive.
            for (int i=0;i< nbParcel; i++)
            {
                GameObject newLoadLine=GameObject.Instantiate(_prefabLinePlotLoading, _contentLoadPopup);
                newLoadLine.GetComponent<plotLineManager>().setData(i, parcels[i].Id, parcels[i].Name, parcels[i].File.CreationDate.ToString("dd/MM/yyyy HH:mm:ss"));
                newLoadLine.GetComponent<plotLineManager>().setMenuFile(this);

                GameObject newSaveLine = GameObject.Instantiate(_prefabLinePlotSaving, _contentSavePopup);
                newSaveLine.GetComponent<plotLineManager>().setData(i, parcels[i].Id, parcels[i].Name, parcels[i].File.CreationDate.ToString("dd/MM/yyyy HH:mm:ss"));
                newSaveLine.GetComponent<plotLineManager>().setMenuFile(this);
            }
        }
    }
}
