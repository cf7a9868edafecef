namespace Dravidor.HungrySnake.Management
{
    using UnityEngine;

    /// <summary>
    /// Marks the user interface that GameManager hands on; its buttons call GameManager's public
    /// methods directly.
    /// </summary>
    public class UIManager : MonoBehaviour
    {
    }
}
