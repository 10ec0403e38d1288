// Stand-in for Unity's audio, animation and video components: they keep what they are told;
// no sound or picture is made. A prepared video is ready on the next frame.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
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
