/*
 * An empty marker component with no fields or callbacks.
 */
namespace Dravidor.HungrySnake.Management
{
    using UnityEngine;

    public class DisableForEvrevex : MonoBehaviour
    {
    }
}
