/*
 * Describes an interactive object: its transform, a settable ID, hover and click events each split
 * into begin, ongoing and end stages, and plain select enter and exit events.
 */
using UnityEngine;
using UnityEngine.Events;

namespace BrivaTec.Framework.Interaction
{
    public interface IInteractiveItem
    {
        public Transform ItemTransform { get; }
        public string ItemID { get; set; }
        public UnityObjectEvent OnHoverBegin { get; set; }
        public UnityObjectEvent OnHover { get; set; }
        public UnityObjectEvent OnHoverEnd { get; set; }


        public UnityObjectEvent OnClickBegin { get; set; }
        public UnityObjectEvent OnClickStay { get; set; }
        public UnityObjectEvent OnClickEnd { get; set; }


        public UnityEvent OnSelectEnter { get; set; }
        public UnityEvent OnSelectExit { get; set; }
    }
}
