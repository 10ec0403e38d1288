/*
 * Each time the submenu is enabled, it asks the parcelEditorMenu instance, when one exists, to
 * size the side panel to getPanelWidth, which returns 334 unless a subclass overrides it.
 */
namespace CYVARO.MisaRia.ParcelEditor
{
    using UnityEngine;

    public class parcelEditorSubMenu : MonoBehaviour {

        private void OnEnable()
        {
            if (parcelEditorMenu.getInstance() != null)
            {
                parcelEditorMenu.getInstance().setSidePanelSize(getPanelWidth());
            }
        }

        protected virtual int getPanelWidth()
        {
            return 334;
        }
    }
}
