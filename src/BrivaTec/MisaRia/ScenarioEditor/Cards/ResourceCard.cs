/*
 * Shows a resource as a read-only card with its title, its attached file name and an icon marking
 * whether it is local or online. The card is bound by LoadData and filled by ReadData, and the
 * double-click callback is unused. WriteData, Up and Down do nothing.
 */
using System.IO;
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.MisaRia.Common.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BrivaTec.MisaRia.ScenarioEditor.Cards
{
    public class ResourceCard : MonoBehaviour, ICard<Resource>
    {
        [SerializeField] private Toggle _toggle;

        [SerializeField] private Image _localIcon;
        [SerializeField] private Image _onlineIcon;
        
        [Space]
        [SerializeField] private TMP_Text _titleText;
        [SerializeField] private TMP_Text _fileNameText;

        private Resource _resource;
        
        public void LoadData(Resource resource, UnityAction<Resource> onClick, UnityAction<Resource> onDoubleClick)
        {
            _resource = resource;

            _toggle.onValueChanged.RemoveAllListeners();
            // Clearing first leaves one click handler after rebinding; it runs on both check and
            // uncheck.
            _toggle.onValueChanged.AddListener((_) => onClick(_resource));
        }

        public void ReadData()
        {
            gameObject.name = "ResourceCard";
            // The two icons take opposite states, so exactly one is visible.
            _localIcon.gameObject.SetActive(_resource.IsLocal);
            _onlineIcon.gameObject.SetActive(!_resource.IsLocal);
            _titleText.text = _resource.Title.Format();
            // GetFileName keeps only the last path segment, so "folder/clip.mp4" shows as
            // "clip.mp4" after the prefix.
            _fileNameText.text = Path.GetFileName(_resource.AttachedFilePath).Format("Fichier : ");
        }

        public void WriteData()
        {
        }
        
        public void Select(bool value)
        {
            _toggle.SetIsOnWithoutNotify(value);
        }

        public bool Contains(Resource resource)
        {
            return _resource == resource;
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
