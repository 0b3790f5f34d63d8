// Stand-in of UnityEngine.AudioClip (placeholder until the audio stand-in lands).
namespace UnityEngine
{
    public class AudioClip : Object
    {
        internal static AudioClip FromFile(string path) => new AudioClip();
    }
    public class AudioSource : Behaviour { }
}
