// Working replacement of the outside library FreakLib (not served by any registry): the music
// player that GameManager finds among its children. No member of it is called, and nothing here
// plays sound.
namespace FreakLib.Music
{
    using UnityEngine;

    public class MusicPlayer : MonoBehaviour
    {
    }
}
