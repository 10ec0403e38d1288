using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace BrivaTec.MisaRia.Common.Utilities
{
    /// <summary>
    /// Handles a scroll rect component that can snap on request.
    /// </summary>
    [RequireComponent(typeof(ScrollRect))]
    public class ScrollRectSnapper : MonoBehaviour
    {
        /// <summary>
        /// If verticalNormalizedPosition is changed only when the scroll view was snapped.
        /// </summary>
        [SerializeField] private bool _scrollOnlyWhenSnapped = true;

        /// <summary>
        /// Refreshs the scroll rect in the update loop.
        /// </summary>
        [SerializeField] private bool _refreshInUpdate = false;
        
        /// <summary>
        /// Cache of the scroll rect component.
        /// </summary>
        private ScrollRect _scrollRect;

        /// <summary>
        /// Cache of the rect transform component.
        /// </summary>
        private RectTransform _scrollRectTransform;

        /// <summary>
        /// Where the scroll view will be positionned.
        /// 0 is down.
        /// 1 is top.
        /// </summary>
        private float _scrollSnapValue;

        /// <summary>
        /// Refresh the scroll rect each frame if enabled.
        /// </summary>
        private void Update()
        {
            // Re-applies the last snap value every frame, which also starts both coroutines again
            // on every frame.
            if (_refreshInUpdate)
            {
                Refresh(_scrollSnapValue);
            }
        }

        /// <summary>
        /// Refreshs the scroll rect the snap it on request.
        /// </summary>
        /// <param name="scrollValue">
        /// Where the scroll view will be positionned.
        /// 0 is down.
        /// 1 is top.
        /// </param>
        public void Refresh(float scrollValue = 0f)
        {
            // Stored first so that Update and ScrollDown reuse the latest value.
            _scrollSnapValue = scrollValue;

            // The components are cached on the first call, since there is no Awake.
            if (_scrollRect == null)
            {
                _scrollRect = GetComponent<ScrollRect>();
                _scrollRectTransform = _scrollRect.GetComponent<RectTransform>();
            }

            LayoutRebuilder.MarkLayoutForRebuild(_scrollRectTransform);

            // StartCoroutine cannot run on an inactive object, so an inactive view only gets the
            // layout mark.
            if (_scrollRect.gameObject.activeInHierarchy)
            {
                StartCoroutine(Rebuild());

                // && binds tighter than ||. With _scrollOnlyWhenSnapped set, the view moves only
                // if it already sits within 0.001 of the snap value, so a view scrolled elsewhere
                // is left where it is.
                if (!_scrollOnlyWhenSnapped ||
                    _scrollRect.verticalNormalizedPosition <= _scrollSnapValue + 0.001f &&
                    _scrollRect.verticalNormalizedPosition >= _scrollSnapValue - 0.001f)
                {
                    StartCoroutine(ScrollDown());
                }
            }
        }
        
        /// <summary>
        /// Scrolls down the scroll view.
        /// </summary>
        /// <returns>Coroutine result.</returns>
        private IEnumerator ScrollDown()
        {
            // Waits until the frame's layout has been computed, so the position applies to the new
            // content size.
            yield return new WaitForEndOfFrame();

            _scrollRect.verticalNormalizedPosition = _scrollSnapValue;
        }

        /// <summary>
        /// Refreshes the layout.
        /// </summary>
        /// <returns>Coroutine result.</returns>
        private IEnumerator Rebuild()
        {
            // Marks the layout again after the end of frame, so content resized during this frame
            // is rebuilt on the next.
            yield return new WaitForEndOfFrame();

            LayoutRebuilder.MarkLayoutForRebuild(_scrollRectTransform);
        }
    }
}
