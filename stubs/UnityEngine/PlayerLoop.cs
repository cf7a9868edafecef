// Plain stand-in of the Unity engine (not Unity's code): the player loop that the host calls once
// a frame, the messages it sends by name (private ones included) in Unity's order, coroutines,
// Instantiate and the time.
namespace UnityEngine
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Reflection;

    public static class Time
    {
        public static float deltaTime { get; internal set; }

        public static float time { get; internal set; }

        public static float timeScale { get; set; } = 1f;

        /// <summary>
        /// This is fixed at 0.02 and read-only here; Unity lets scripts set Time.fixedDeltaTime.
        /// </summary>
        public static float fixedDeltaTime { get; } = 0.02f;

        public static int frameCount { get; internal set; }
    }

    public static class PlayerLoop
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();

        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();

        internal static readonly List<Rigidbody2D> bodies = new List<Rigidbody2D>();

        internal static readonly List<Collider2D> colliders = new List<Collider2D>();

        private static readonly List<Coroutine> _coroutines = new List<Coroutine>();

        private static readonly Dictionary<(System.Type, string), MethodInfo> _methods = new Dictionary<(System.Type, string), MethodInfo>();

        private static double _fixedTimeAhead;

        /// <summary>While a scene is being built, activation messages wait for the end of the build.</summary>
        internal static bool loading;

        internal static bool inFrame;

        /// <summary>
        /// One frame: fixed steps as scaled time accumulates (FixedUpdate, then physics), then
        /// Start and Update, then coroutines; a scene load asked for during the frame happens last.
        /// </summary>
        public static void RunFrame(float deltaTime)
        {
            inFrame = true;
            try
            {
                Time.frameCount++;
                float scaled = deltaTime * Time.timeScale;
                Time.time += scaled;
                _fixedTimeAhead += scaled;
                Time.deltaTime = Time.fixedDeltaTime;
                while (_fixedTimeAhead >= Time.fixedDeltaTime - 1e-6)
                {
                    _fixedTimeAhead -= Time.fixedDeltaTime;
                    SendToStarted("FixedUpdate");
                    Physics2D.Step(Time.fixedDeltaTime);
                }
                Time.deltaTime = scaled;
                SendToStarted("Update");
                // LateUpdate is never sent here; Unity calls it after Update and the coroutines.
                RunCoroutines();
            }
            finally
            {
                inFrame = false;
            }
            SceneManagement.SceneManager.LoadPending();
        }

        internal static void Register(Component component)
        {
            switch (component)
            {
                case MonoBehaviour b: behaviours.Add(b); break;
                case Rigidbody2D r: bodies.Add(r); break;
                case Collider2D c: colliders.Add(c); break;
            }
        }

        /// <summary>Everything of the loaded scene is destroyed.</summary>
        internal static void Unload()
        {
            // Objects are only marked destroyed, and no OnDisable or OnDestroy is sent; Unity
            // sends both to scene objects when a scene unloads.
            foreach (GameObject go in objects)
            {
                go.destroyed = true;
                foreach (Component c in go.components)
                {
                    c.destroyed = true;
                }
            }
            objects.Clear();
            behaviours.Clear();
            bodies.Clear();
            colliders.Clear();
            _coroutines.Clear();
            Physics2D.ClearContacts();
        }

        /// <summary>Activates a newly built scene: Awake and OnEnable for all that is active.</summary>
        internal static void ActivateScene()
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (go.transform.parent == null)
                {
                    UpdateActivation(go);
                }
            }
        }

        internal static void UpdateActivation(GameObject go)
        {
            if (loading)
            {
                return;
            }
            foreach (Component c in go.components.ToArray())
            {
                Refresh(c);
            }
            Transform t = go.transform;
            List<Transform> children = new List<Transform>();
            for (int i = 0; i < t.childCount; i++)
            {
                children.Add(t.GetChild(i));
            }
            foreach (Transform child in children)
            {
                UpdateActivation(child.gameObject);
            }
        }

        /// <summary>
        /// Awake when the object is first active in the hierarchy, then OnEnable while active and
        /// enabled, OnDisable when that ends; going inactive stops the behaviour's coroutines.
        /// </summary>
        internal static void Refresh(Component component)
        {
            if (loading || !(component is Behaviour b) || b.destroyed)
            {
                return;
            }
            if (!b.awoken && b.gameObject.activeInHierarchy)
            {
                b.awoken = true;
                Send(b, "Awake");
            }
            bool shouldBeEnabled = b.awoken && b.enabled && b.gameObject.activeInHierarchy;
            if (shouldBeEnabled && !b.enabledState)
            {
                b.enabledState = true;
                Send(b, "OnEnable");
            }
            else if (!shouldBeEnabled && b.enabledState)
            {
                b.enabledState = false;
                Send(b, "OnDisable");
                if (!b.gameObject.activeInHierarchy && b is MonoBehaviour m)
                {
                    StopCoroutines(m);
                }
            }
        }

        /// <summary>Start once before the behaviour's first FixedUpdate or Update, then the message.</summary>
        private static void SendToStarted(string message)
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (b.enabledState && !b.started)
                {
                    b.started = true;
                    Send(b, "Start");
                }
            }
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (b.enabledState && b.started)
                {
                    Send(b, message);
                }
            }
        }

        /// <summary>Collision messages go to every awake behaviour of an active object.</summary>
        internal static void SendCollision(GameObject target, string message, Collision2D collision)
        {
            if (!target.activeInHierarchy)
            {
                return;
            }
            foreach (Component c in target.components.ToArray())
            {
                if (c is MonoBehaviour b && b.awoken && !b.destroyed && target.activeInHierarchy)
                {
                    Send(b, message, collision);
                }
            }
        }

        private static void Send(Behaviour target, string message, params object[] args)
        {
            MethodInfo method = FindMethod(target.GetType(), message);
            if (method == null)
            {
                return;
            }
            try
            {
                method.Invoke(target, method.GetParameters().Length == 0 ? null : args);
            }
            catch (TargetInvocationException e)
            {
                // The script's exception propagates and ends the rest of the frame. Unity logs an
                // exception from a message and goes on with the frame.
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        private static MethodInfo FindMethod(System.Type type, string message)
        {
            if (_methods.TryGetValue((type, message), out MethodInfo found))
            {
                return found;
            }
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (System.Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(flags))
                {
                    if (m.Name == message && m.GetParameters().Length <= 1)
                    {
                        found = m;
                    }
                }
            }
            _methods[(type, message)] = found;
            return found;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine { owner = owner, routine = routine };
            _coroutines.Add(coroutine);
            Advance(coroutine);
            return coroutine;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in _coroutines)
            {
                if (c.owner == owner)
                {
                    c.stopped = true;
                }
            }
            _coroutines.RemoveAll(c => c.stopped);
        }

        private static void RunCoroutines()
        {
            foreach (Coroutine c in _coroutines.ToArray())
            {
                if (!c.stopped && Time.frameCount > c.frame && Time.time >= c.resumeTime)
                {
                    Advance(c);
                }
            }
        }

        private static void Advance(Coroutine coroutine)
        {
            if (!coroutine.routine.MoveNext() || coroutine.stopped)
            {
                coroutine.stopped = true;
                _coroutines.Remove(coroutine);
                return;
            }
            coroutine.frame = Time.frameCount;
            // Any yield value other than WaitForSeconds, including a nested Coroutine or
            // IEnumerator, resumes on the next frame here; Unity waits until a yielded coroutine
            // has finished.
            coroutine.resumeTime = coroutine.routine.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0f;
        }

        /// <summary>
        /// Instantiate: the hierarchy copied, each component a copy of its fields bound to the copy,
        /// with references into the original hierarchy pointed at their copies.
        /// </summary>
        internal static GameObject Clone(GameObject original)
        {
            Dictionary<Object, Object> copies = new Dictionary<Object, Object>();
            GameObject clone = CloneHierarchy(original, null, copies);
            clone.name = original.name + "(Clone)";
            foreach (Object copy in copies.Values)
            {
                if (copy is Component c && !(c is Transform))
                {
                    PointAtCopies(c, copies);
                }
            }
            UpdateActivation(clone);
            return clone;
        }

        private static GameObject CloneHierarchy(GameObject source, Transform parent, Dictionary<Object, Object> copies)
        {
            GameObject go = new GameObject(source.name) { layer = source.layer, active = source.active };
            go.transform.CopyFrom(source.transform, parent);
            copies[source] = go;
            copies[source.transform] = go.transform;
            foreach (Component c in source.components)
            {
                if (c is Transform)
                {
                    continue;
                }
                // Every field is copied, including private and non-serialized ones, and
                // collections other than Object arrays stay shared with the original. Unity's
                // Instantiate copies only serialized fields, and each collection as its own copy.
                Component copy = (Component)c.ShallowCopy();
                copy.owner = go;
                copy.ResetForClone();
                go.components.Add(copy);
                Register(copy);
                copies[c] = copy;
            }
            for (int i = 0; i < source.transform.childCount; i++)
            {
                CloneHierarchy(source.transform.GetChild(i).gameObject, go.transform, copies);
            }
            return go;
        }

        private static void PointAtCopies(Component component, Dictionary<Object, Object> copies)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (System.Type t = component.GetType(); t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(flags))
                {
                    object value = field.GetValue(component);
                    if (value is Object o && copies.TryGetValue(o, out Object copy))
                    {
                        field.SetValue(component, copy);
                    }
                    else if (value is Object[] array)
                    {
                        Object[] copied = (Object[])array.Clone();
                        for (int i = 0; i < copied.Length; i++)
                        {
                            if (!ReferenceEquals(copied[i], null) && copies.TryGetValue(copied[i], out Object element))
                            {
                                copied[i] = element;
                            }
                        }
                        field.SetValue(component, copied);
                    }
                }
            }
        }
    }
}
