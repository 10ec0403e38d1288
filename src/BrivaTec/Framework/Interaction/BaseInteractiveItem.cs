/*
 * A Unity component, serialized through Odin, that implements IInteractiveItem. It exposes
 * inspector-configured events for the hover, click and select phases, together with an ItemID and
 * its own transform. It has no logic of its own; other code raises these events.
 */
using UnityEngine;
using UnityEngine.Events;
using BrivaTec.Framework.Core;
using Sirenix.OdinInspector;
using Sirenix.Serialization;

namespace BrivaTec.Framework.Interaction
{
    public class BaseInteractiveItem : SerializedMonoBehaviour, IInteractiveItem
    {
        /// <summary>
        /// The hover and click events are UnityObjectEvent, which carries an argument, while the
        /// two select events are plain UnityEvent with no argument.
        /// </summary>
        [SerializeField] private UnityObjectEvent _onHoverBegin;
        [SerializeField] private UnityObjectEvent _onHover;
        [SerializeField] private UnityObjectEvent _onHoverEnd;

        [SerializeField] private UnityObjectEvent _onClickEnd;
        [SerializeField] private UnityObjectEvent _onClickBegin;
        [SerializeField] private UnityObjectEvent _onClickStay;

        [SerializeField] private UnityEvent _onSelectEnter;
        [SerializeField] private UnityEvent _onSelectExit;

        /// <summary>
        /// Always returns the transform of the GameObject this component sits on.
        /// </summary>
        public Transform ItemTransform => transform;
        public string ItemID { get; set; }
        public UnityObjectEvent OnHoverBegin { get => _onHoverBegin; set => _onHoverBegin = value; }
        public UnityObjectEvent OnHover { get => _onHover; set => _onHover = value; }
        public UnityObjectEvent OnHoverEnd { get => _onHoverEnd; set => _onHoverEnd = value; }
        public UnityObjectEvent OnClickEnd { get => _onClickEnd; set => _onClickEnd = value; }
        public UnityEvent OnSelectEnter { get => _onSelectEnter; set => _onSelectEnter = value; }
        public UnityEvent OnSelectExit { get => _onSelectExit; set => _onSelectExit = value; }
        public UnityObjectEvent OnClickBegin { get => _onClickBegin; set => _onClickBegin = value; }
        public UnityObjectEvent OnClickStay { get => _onClickStay; set => _onClickStay = value; }

    }
}
