/*
 * Watches the sibling AudioSource every frame. It raises OnPlayEnd once when playback stops with
 * the play position back at zero, and FinishedPlaying then stays true until the source plays
 * again.
 */
using UnityEngine;
using UnityEngine.Events;

namespace BrivaTec.Framework.ScenarioSystem
{
    /// <summary>
    /// Tells when the clip of the audio source beside it has been played to its end.
    /// </summary>
    [RequireComponent(typeof(AudioSource))]
    public class AudioSourceEvents : MonoBehaviour
    {
        [SerializeField] private UnityEvent _onPlayEnd = new UnityEvent();

        private AudioSource _audioSource;
        /// <summary>
        /// Set while playing so the end is reported once per playback. A pause leaves the time
        /// above zero, so it raises nothing.
        /// </summary>
        private bool _wasPlaying;

        public bool FinishedPlaying { get; private set; }

        public UnityEvent OnPlayEnd => _onPlayEnd;

        private void Awake()
        {
            _audioSource = GetComponent<AudioSource>();
        }

        private void Update()
        {
            if (_audioSource.isPlaying)
            {
                _wasPlaying = true;
                FinishedPlaying = false;
            }
            else if (_wasPlaying && _audioSource.time == 0)
            {
                _wasPlaying = false;
                FinishedPlaying = true;
                _onPlayEnd.Invoke();
            }
        }
    }
}
