// Stand-in for Unity's audio, animation and video components: they keep what they are told;
// no sound or picture is made. A clip plays for its length in game time; a prepared video is
// ready on the next frame.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    public class AudioSource : Behaviour
    {
        private float _playEnd;

        public AudioClip clip { get; set; }

        public bool isPlaying => clip != null && Time.time < _playEnd;

        public float time => isPlaying ? clip.length - (_playEnd - Time.time) : 0f;

        public void Play() => _playEnd = Time.time + (clip != null ? clip.length : 0f);

        /// <summary>
        /// Leaves isPlaying and time unchanged in this stub, whereas Unity plays the clip.
        /// </summary>
        public void PlayOneShot(AudioClip clip)
        {
        }
    }

    public class Animator : Behaviour
    {
        public float speed { get; set; } = 1f;

        public void SetBool(string name, bool value)
        {
        }

        public void Play(string stateName, int layer, float normalizedTime)
        {
        }
    }
}

namespace UnityEngine.Video
{
    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        public string url { get; set; }

        public event EventHandler prepareCompleted;

        public void Prepare() => EngineLoop.Post(() => prepareCompleted?.Invoke(this));

        public void Play()
        {
        }
    }
}
