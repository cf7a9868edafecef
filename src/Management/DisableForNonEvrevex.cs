/*
 * Switches its own GameObject off each time the component is enabled.
 */
namespace Dravidor.HungrySnake.Management
{
    using UnityEngine;

    public class DisableForNonEvrevex : MonoBehaviour
    {
        private void OnEnable()
        {
            gameObject.SetActive(false);
        }
    }
}
