// Plain stand-in of the Unity engine (not Unity's code): the input devices, whose state the host
// sets between frames, and PlayerPrefs, kept in a file.
namespace UnityEngine
{
    using System.Collections.Generic;
    using System.IO;

    public struct Touch
    {
        public Vector2 position { get; set; }
    }

    public static class Input
    {
        private static bool _mouseHeld;

        private static int _mousePressFrame = -1;

        private static readonly List<Touch> _touches = new List<Touch>();

        private static readonly Dictionary<string, float> _axes = new Dictionary<string, float>();

        public static int touchCount => _touches.Count;

        public static Touch GetTouch(int index) => _touches[index];

        public static Vector3 mousePosition { get; private set; }

        /// <summary>True in the first frame of a press only.</summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && _mouseHeld && Time.frameCount == _mousePressFrame;

        public static bool GetMouseButton(int button) => button == 0 && _mouseHeld;

        public static float GetAxis(string axisName) => _axes.TryGetValue(axisName, out float value) ? value : 0f;

        /// <summary>The host: the left button held (or not) with the pointer at a screen point.</summary>
        public static void SetMouse(bool held, Vector3 screenPosition)
        {
            if (held && !_mouseHeld)
            {
                _mousePressFrame = Time.frameCount + 1;
            }
            _mouseHeld = held;
            mousePosition = screenPosition;
        }

        /// <summary>The host: one finger down at a screen point, or none.</summary>
        public static void SetTouch(bool down, Vector2 screenPosition)
        {
            _touches.Clear();
            if (down)
            {
                _touches.Add(new Touch { position = screenPosition });
            }
        }

        /// <summary>The host: a virtual axis, -1 to 1.</summary>
        public static void SetAxis(string axisName, float value)
        {
            _axes[axisName] = value;
        }
    }

    public static class PlayerPrefs
    {
        /// <summary>The file the values are kept in, one "key value" a line.</summary>
        public static string FilePath { get; set; } = Path.Combine(System.AppContext.BaseDirectory, "PlayerPrefs.txt");

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Read().TryGetValue(key, out string value) && int.TryParse(value, out int parsed) ? parsed : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Dictionary<string, string> values = Read();
            values[key] = value.ToString();
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, string> pair in values)
            {
                lines.Add(pair.Key + " " + pair.Value);
            }
            File.WriteAllLines(FilePath, lines);
        }

        private static Dictionary<string, string> Read()
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            if (File.Exists(FilePath))
            {
                foreach (string line in File.ReadAllLines(FilePath))
                {
                    int space = line.LastIndexOf(' ');
                    if (space > 0)
                    {
                        values[line.Substring(0, space)] = line.Substring(space + 1);
                    }
                }
            }
            return values;
        }
    }
}
