namespace CYVARO.MisaRia.ParcelEditor
{
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// Manage a line who say the data inside a plot
    /// </summary>
    public class plotLineManager : MonoBehaviour
    {
        /// <summary>
        /// Id of the file in the list
        /// </summary>
        public TMP_Text _id;
        /// <summary>
        /// Position in the list, which may differ from the file id shown to the user.
        /// </summary>
        private int _idValue;

        /// <summary>
        /// Name of the file
        /// </summary>
        public TMP_Text _fileName;

        /// <summary>
        /// Date of creation
        /// </summary>
        public TMP_Text _plotDesc;

        public Image _frame;
        
        //Menu file
        private parcelEditorMenuFile _menu;

        /// <summary>
        /// Update UI with data
        /// </summary>
        /// <param name="listId"></param>
        /// <param name="fileId"></param>
        /// <param name="filename"></param>
        /// <param name="plotDesc"></param>
        public void setData(int listId,int fileId,string filename, string plotDesc)
        {
            // The list position, not fileId, is what load and save report back to the menu.
            this._idValue = listId;
            this._id.text = fileId.ToString();
            this._fileName.text = filename;
            this._plotDesc.text = plotDesc;
        }

        /// <summary>
        /// Connect line to the manager
        /// </summary>
        /// <param name="menu"></param>
        public void setMenuFile(parcelEditorMenuFile menu)
        {
            this._menu = menu;
        }

        /// <summary>
        /// Update focus of the line
        /// </summary>
        /// <param name="focus"></param>
        public void setFocus(bool focus)
        {
            // A clear color hides the frame when the line loses focus.
            _frame.color = (focus) ? new Color(0.5566038f, 0.2012207f, 0.1333748f) : (Color.clear);
        }

        /// <summary>
        /// User clic on Load Line plot
        /// </summary>
        public void onClicLoad()
        {
            // setMenuFile must have been called before the user can click, otherwise _menu is
            // null.
            _menu.onSelectLoad(_idValue);
        }

        /// <summary>
        /// User clic on Save Line plot
        /// </summary>
        public void onClicSave()
        {
            _menu.onSelectSave(_idValue);
        }
    }
}
