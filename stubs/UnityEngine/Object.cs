// Plain stand-in of the Unity engine (not Unity's code): the object model. Objects belong to the
// loaded scene; a destroyed one compares equal to null, as in Unity.
namespace UnityEngine
{
    using System.Collections;
    using System.Collections.Generic;

    public class Object
    {
        private string _name;

        internal bool destroyed;

        public virtual string name
        {
            get { return _name; }
            set { _name = value; }
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.destroyed;
            bool bNull = ReferenceEquals(b, null) || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        /// <summary>
        /// Equals here is plain reference identity, so a destroyed object does not Equal null;
        /// Unity's Equals uses the same null-aware comparison as ==.
        /// </summary>
        public override bool Equals(object other) => ReferenceEquals(this, other);

        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);

        /// <summary>
        /// Only the name is returned; Unity's ToString gives the name followed by the type in
        /// brackets.
        /// </summary>
        public override string ToString() => name;

        internal Object ShallowCopy() => (Object)MemberwiseClone();

        /// <summary>Clones the whole hierarchy; references inside it point at the copies.</summary>
        public static GameObject Instantiate(GameObject original) => PlayerLoop.Clone(original);

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (GameObject go in PlayerLoop.objects)
            {
                if (go.activeInHierarchy && go.GetComponent<T>() is T found)
                {
                    return found;
                }
            }
            return null;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        internal bool active = true;

        public int layer;

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            components.Add(new Transform { owner = this });
            PlayerLoop.objects.Add(this);
        }

        public Transform transform => (Transform)components[0];

        public bool activeSelf => active;

        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (active == value)
            {
                return;
            }
            active = value;
            PlayerLoop.UpdateActivation(this);
        }

        /// <summary>On an active object the new component gets Awake and OnEnable at once.</summary>
        public T AddComponent<T>() where T : Component
        {
            // RequireComponent attributes are not read here; Unity also adds any component the new
            // one requires.
            T component = (T)System.Activator.CreateInstance(typeof(T), true);
            component.owner = this;
            components.Add(component);
            PlayerLoop.Register(component);
            PlayerLoop.Refresh(component);
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T found)
                {
                    return found;
                }
            }
            return default;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] found = GetComponentsInChildren<T>(includeInactive);
            return found.Length > 0 ? found[0] : default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(GameObject go, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !go.activeInHierarchy)
            {
                return;
            }
            foreach (Component c in go.components)
            {
                if (c is T t)
                {
                    found.Add(t);
                }
            }
            for (int i = 0; i < go.transform.childCount; i++)
            {
                Collect(go.transform.GetChild(i).gameObject, includeInactive, found);
            }
        }
    }

    public class Component : Object
    {
        internal GameObject owner;

        public GameObject gameObject => owner;

        /// <summary>The name of its object.</summary>
        public override string name
        {
            get { return owner.name; }
            set { owner.name = value; }
        }

        public Transform transform => owner.transform;

        public T GetComponent<T>() => owner.GetComponent<T>();

        public T GetComponentInChildren<T>(bool includeInactive = false) => owner.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => owner.GetComponentsInChildren<T>(includeInactive);

        /// <summary>Drops the per-instance state that a copy made by Instantiate must not share.</summary>
        internal virtual void ResetForClone()
        {
        }
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;

        internal bool awoken;

        internal bool enabledState;

        internal bool started;

        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled != value)
                {
                    _enabled = value;
                    PlayerLoop.Refresh(this);
                }
            }
        }

        internal override void ResetForClone()
        {
            awoken = false;
            enabledState = false;
            started = false;
        }
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>Runs the routine up to its first yield at once, then after each frame's Update.</summary>
        public Coroutine StartCoroutine(IEnumerator routine) => PlayerLoop.StartCoroutine(this, routine);

        public void StopAllCoroutines() => PlayerLoop.StopCoroutines(this);
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool stopped;
        internal int frame;
        internal float resumeTime;
    }

    public class YieldInstruction
    {
    }

    /// <summary>Waits that much scaled game time.</summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    [System.AttributeUsage(System.AttributeTargets.Field)]
    public sealed class SerializeField : System.Attribute
    {
    }

    [System.AttributeUsage(System.AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : System.Attribute
    {
        public RequireComponent(System.Type requiredComponent)
        {
            RequiredComponent = requiredComponent;
        }

        public System.Type RequiredComponent { get; }
    }

    public class UnityException : System.Exception
    {
        public UnityException(string message) : base(message)
        {
        }
    }
}
