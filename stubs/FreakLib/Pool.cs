// Working replacement of the outside library FreakLib (not served by any registry), written from
// its callers: an object pool that keeps idle instances per prefab.
namespace FreakLib.Pooling
{
    using System.Collections.Generic;
    using UnityEngine;

    public static class Pool
    {
        private static readonly Dictionary<GameObject, Stack<GameObject>> _idle = new Dictionary<GameObject, Stack<GameObject>>();

        private static readonly Dictionary<GameObject, GameObject> _prefabOf = new Dictionary<GameObject, GameObject>();

        public static GameObject Borrow(GameObject prefab)
        {
            return Borrow(prefab, prefab.transform.position);
        }

        /// <summary>
        /// An idle instance of the prefab, else a new one, at the position with no parent, active
        /// (so its Awake and OnEnable have run).
        /// </summary>
        public static GameObject Borrow(GameObject prefab, Vector3 position)
        {
            GameObject go = null;
            if (_idle.TryGetValue(prefab, out Stack<GameObject> idle))
            {
                // Instances of an unloaded scene are gone and compare equal to null.
                while (go == null && idle.Count > 0)
                {
                    go = idle.Pop();
                }
            }
            if (go == null)
            {
                go = Object.Instantiate(prefab);
                _prefabOf[go] = prefab;
            }
            go.transform.SetParent(null);
            go.transform.position = position;
            go.SetActive(true);
            return go;
        }

        /// <summary>Deactivates and detaches the instance and keeps it for the next Borrow.</summary>
        public static void Return(GameObject go)
        {
            go.SetActive(false);
            go.transform.SetParent(null);
            if (_prefabOf.TryGetValue(go, out GameObject prefab))
            {
                if (!_idle.TryGetValue(prefab, out Stack<GameObject> idle))
                {
                    idle = new Stack<GameObject>();
                    _idle[prefab] = idle;
                }
                idle.Push(go);
            }
        }
    }
}
