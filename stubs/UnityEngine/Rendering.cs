// Plain stand-in of the Unity engine (not Unity's code): the camera, sprites, particles, the
// animator and the assets the game reads. Nothing is drawn; what a renderer shows is kept as data.
namespace UnityEngine
{
    using System.Collections.Generic;

    /// <summary>An orthographic camera looking along +z.</summary>
    public sealed class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5f;

        public int pixelWidth { get; } = 1600;

        public int pixelHeight { get; } = 900;

        public float aspect => (float)pixelWidth / pixelHeight;

        /// <summary>The active camera.</summary>
        public static Camera main
        {
            get
            {
                foreach (GameObject go in PlayerLoop.objects)
                {
                    Camera camera = go.GetComponent<Camera>();
                    if (camera != null && camera.enabled && go.activeInHierarchy)
                    {
                        return camera;
                    }
                }
                return null;
            }
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector3 c = transform.position;
            return new Vector3(
                c.x + (position.x - 0.5f) * 2f * orthographicSize * aspect,
                c.y + (position.y - 0.5f) * 2f * orthographicSize,
                c.z + position.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z));
    }

    /// <summary>A blank placeholder: no pixels, only the size it covers in world units.</summary>
    public sealed class Sprite : Object
    {
        public Sprite(Vector2 size)
        {
            bounds = new Bounds(Vector3.zero, size);
        }

        public Bounds bounds { get; }
    }

    public sealed class Material : Object
    {
        public Color color { get; set; } = Color.white;
    }

    public sealed class SpriteRenderer : Component
    {
        private Material _material;

        public Sprite sprite { get; set; }

        public Color color { get; set; } = Color.white;

        public int sortingOrder { get; set; }

        public string sortingLayerName { get; set; } = "Default";

        /// <summary>The renderer's own material, made on first use.</summary>
        public Material material => _material ?? (_material = new Material());

        /// <summary>The sprite's size times the lossy scale, around the position.</summary>
        public Bounds bounds
        {
            get
            {
                Vector3 size = sprite == null ? Vector3.zero : sprite.bounds.size;
                Vector3 s = transform.lossyScale;
                return new Bounds(transform.position, new Vector3(Mathf.Abs(size.x * s.x), Mathf.Abs(size.y * s.y), Mathf.Abs(size.z * s.z)));
            }
        }

        internal override void ResetForClone()
        {
            _material = null;
        }
    }

    public sealed class ParticleSystem : Component
    {
        private Color _startColor = Color.white;

        public MainModule main => new MainModule(this);

        /// <summary>Writes through to its system.</summary>
        public struct MainModule
        {
            private readonly ParticleSystem _system;

            internal MainModule(ParticleSystem system)
            {
                _system = system;
            }

            public Color startColor
            {
                get { return _system._startColor; }
                set { _system._startColor = value; }
            }
        }
    }

    /// <summary>
    /// Holds the parameters; what the controller's states do is played by the host through
    /// <see cref="controller"/>, called with each trigger set and each bool changed.
    /// </summary>
    public sealed class Animator : Behaviour
    {
        private readonly Dictionary<string, bool> _bools = new Dictionary<string, bool>();

        public static System.Action<Animator, string> controller;

        public void SetTrigger(string name)
        {
            controller?.Invoke(this, name);
        }

        public void SetBool(string name, bool value)
        {
            _bools[name] = value;
            controller?.Invoke(this, name);
        }

        public bool GetBool(string name) => _bools.TryGetValue(name, out bool value) && value;
    }

    public struct Keyframe
    {
        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
        }

        public float time { get; }

        public float value { get; }
    }

    /// <summary>Linear between its keys, held flat outside them.</summary>
    public class AnimationCurve
    {
        private readonly Keyframe[] _keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            _keys = keys;
        }

        public float Evaluate(float time)
        {
            if (time <= _keys[0].time)
            {
                return _keys[0].value;
            }
            for (int i = 1; i < _keys.Length; i++)
            {
                if (time <= _keys[i].time)
                {
                    Keyframe a = _keys[i - 1];
                    Keyframe b = _keys[i];
                    return a.value + (b.value - a.value) * (time - a.time) / (b.time - a.time);
                }
            }
            return _keys[_keys.Length - 1].value;
        }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; }
    }

    /// <summary>Editor only: a player run never calls it, and a player build draws nothing.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; }

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }
    }
}
