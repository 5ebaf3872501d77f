// Stand-in for Unity's audio output: each frame the player loop (Engine) hands every live component
// beside an AudioSource the frame's zeroed stereo samples through OnAudioFilterRead and keeps them.
namespace UnityEngine
{
    public class AudioSource : Behaviour { }

    public static class AudioSettings
    {
        public static int outputSampleRate => 48000;
    }
}
