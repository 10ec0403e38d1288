/*
 * Gives a UI offset and whether UI hides or shows around selection.
 */
using UnityEngine;

namespace BrivaTec.Framework.Interaction
{
    public interface IInteractionUIHelper
    {
        public Vector3 GetUIOffset();

        public bool ShouldHideUIOnSelectEnter();
        public bool ShouldShowUIOnSelectExit();
    }
}
