// Plain stand-in of the Unity engine (not Unity's code): scene loading from the list of scenes
// that the host registers, as a build's scene list would give them.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        private static System.Action[] _scenesInBuild = new System.Action[0];

        private static int _pending = -1;

        /// <summary>The host: the code that builds each scene, by build index.</summary>
        public static void SetScenesInBuild(params System.Action[] scenes)
        {
            _scenesInBuild = scenes;
        }

        /// <summary>Asked for during a frame, the load happens at the frame's end.</summary>
        public static void LoadScene(int sceneBuildIndex)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= _scenesInBuild.Length)
            {
                throw new UnityException("Scene with build index " + sceneBuildIndex + " is not in the build");
            }
            _pending = sceneBuildIndex;
            if (!PlayerLoop.inFrame)
            {
                LoadPending();
            }
        }

        /// <summary>Unloads the loaded scene, builds the asked one, then wakes what it holds.</summary>
        internal static void LoadPending()
        {
            if (_pending < 0)
            {
                return;
            }
            int index = _pending;
            _pending = -1;
            PlayerLoop.Unload();
            PlayerLoop.loading = true;
            try
            {
                _scenesInBuild[index]();
            }
            finally
            {
                PlayerLoop.loading = false;
            }
            PlayerLoop.ActivateScene();
        }
    }
}
