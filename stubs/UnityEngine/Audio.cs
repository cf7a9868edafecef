// Plain stand-in of the Unity engine (not Unity's code): the audio mixer asset, which the game
// only hands on; nothing here plays sound.
namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
    }
}
