/*
 * Drives the editor's side menu through a singleton reached with getInstance. At Start it wires
 * each toggle in the toggle group to showMainMenu, which shows one main panel at a time and hides
 * the rest. showInspector and showAction first open the INFOS or ACTION main panel through
 * showMainMenu, then pick one sub panel from their own dictionaries. The class also resizes the
 * side panel's width, updates an age-progress popup, greys out the parcel edition toggle and
 * forwards an online switch to the file menu.
 */
using System.Collections.Generic;
using UnityEngine;
using CYVARO.MisaRia.ParcelEditor;
using UnityEngine.UI;
using SimpleFileBrowser;
using UnityEngine.Events;
using Sirenix.OdinInspector;
using TMPro;



namespace CYVARO.MisaRia.ParcelEditor
{
    /// <summary>
    /// Derives from Odin's SerializedMonoBehaviour so the dictionary fields below can be serialized
    /// and filled in the inspector.
    /// </summary>
    public class parcelEditorMenu : SerializedMonoBehaviour
    {
        [Header("Root transform for menu panels")]
        [SerializeField] GameObject _sidePanel;

        [Header("Help menu panels")]
        [SerializeField] GameObject _helpPanel;

        [Header("Pair for base panels")]
        [SerializeField] Dictionary<MenuPanel, GameObject> _mainMenuPanels;
        [SerializeField] ToggleGroup _togglesMenu;
        
        [Header("Pair for inspector sub panels")]
        [SerializeField] Dictionary<InfoSubType, GameObject> _inspectorMenuPanels;
        
        [Header("Pair for action sub panels")]
        [SerializeField] Dictionary<ActionSubType, GameObject> _actionMenuPanels;

        [Header("Specials popups")]
        [SerializeField] advancePopupManager _popupUpdateAge;

        [Header("Dynamic enable element")]
        [SerializeField] Toggle _toggleParcelEdition;
        [SerializeField] TMP_Text _toggleParcelEditionText;

        [Header("file management panel")]
        [SerializeField] parcelEditorMenuFile _menuFile;

        /// <summary>
        /// Cached on the first call to setSidePanelSize.
        /// </summary>
        private RectTransform _sidePanelRectTransform;

        private static parcelEditorMenu _instance;
        public static parcelEditorMenu getInstance()
        {
            return _instance;
        }

        private void Awake() {
            // Only the first instance to wake becomes the singleton; getInstance keeps returning
            // it even if later instances exist.
            if(_instance==null)
            {
                _instance = this;
            }
        }
        // Start is called before the first frame update
        void Start()
        {
            // Edition starts disabled and the side panel starts hidden, so no menu shows until a
            // toggle is turned on.
            enableParcelEdition(false);
            _sidePanel.SetActive(false);
            var panel = MenuPanel.PARCEL;
            // Toggles map to MenuPanel values by hierarchy order: the first maps to PARCEL and
            // each next one to the following enum value, so reordering children or enum members
            // changes which panel a toggle opens.
            var toggles = _togglesMenu.transform.GetComponentsInChildren<Toggle>();
            for(int i =0, count = toggles.Length;i<count;i++)
            {
                // Copied into a local inside the loop so each lambda captures its own index;
                // capturing panel would give every listener its final value.
                int panelIndex = (int)panel;
                toggles[i].onValueChanged.AddListener((value) => {
                    showMainMenu(panelIndex,value);
                    
                });
                panel++;
            }
            _popupUpdateAge.show(false);
        }

        public void updateAgePopup(bool show, int current, int max)
        {
            // Progress values are pushed even when hiding, so the popup keeps the last current and
            // max.
            _popupUpdateAge.show(show);
            _popupUpdateAge.updateAdvance(current, max);
        }

        /// <summary>
        /// A toggle turned off passes value false, which hides the side panel and every main panel,
        /// including the requested one.
        /// </summary>
        public void showMainMenu(int menu, bool value, bool resize = true)
        {
            _sidePanel.SetActive(value);
            foreach (var pair in _mainMenuPanels){
                if((int)pair.Key == menu)
                {
                    pair.Value.SetActive(value);
                }
                else
                {
                    pair.Value.SetActive(false);
                }
            }

            // HELP keeps the current width, CHARTS gets 1700 and any other value, including an int
            // matching no member, gets 334; resize false skips this.
            if(resize == true)
            {
                var panel = (MenuPanel)menu;
                switch(panel)
                {
                    case MenuPanel.HELP:
                        break;
                    case MenuPanel.CHARTS:
                        setSidePanelSize(1700);
                        break;
                    default:
                    setSidePanelSize(334);
                        break;
                }
            }

        }
        /// <summary>
        /// toShow false hides the side panel, all main panels and all inspector sub panels; true
        /// opens INFOS at the default width and shows only the requested sub panel.
        /// </summary>
        public void showInspector(InfoSubType type, bool toShow=true)
        {
            showMainMenu((int)MenuPanel.INFOS, toShow);
            foreach (var pair in _inspectorMenuPanels){
                if(pair.Key == type)
                {
                    pair.Value.SetActive(toShow);
                }
                else
                {
                    pair.Value.SetActive(false);
                }
            }
        }
        /// <summary>
        /// Same pattern as showInspector, using the ACTION panel and the action sub panels.
        /// </summary>
        public void showAction(ActionSubType type, bool toShow=true)
        {
            showMainMenu((int)MenuPanel.ACTION, toShow);
            foreach (var pair in _actionMenuPanels){
                if(pair.Key == type)
                {
                    pair.Value.SetActive(toShow);
                }
                else
                {
                    pair.Value.SetActive(false);
                }
            }
        }
        /// <summary>
        /// Only activates the help panel; it does not hide it or touch the main panels.
        /// </summary>
        public void showHelp()
        {
            _helpPanel.SetActive(true);
        }
        public void setSidePanelSize(int width)
        {
            if(_sidePanelRectTransform == null)
            {
                _sidePanelRectTransform = _sidePanel.GetComponent<RectTransform>();
            }
            var size = _sidePanelRectTransform.sizeDelta;
            // Only sizeDelta.x changes: a prior sizeDelta of (1700, 900) with width 334 becomes
            // (334, 900).
            size.x = width;
            _sidePanelRectTransform.sizeDelta = size;

        }
        public void enableParcelEdition(bool enable)
        {
            _toggleParcelEdition.interactable = enable;
            _toggleParcelEditionText.color = enable ? Color.white : Color.gray;
            
        }
        public void enableOnlineElement(bool enable)
        {
            // Delegated entirely to the file management panel.
            _menuFile.enableOnlineElement(enable);
        }
    }
}
