// The host's part, shared by the example and the tests: builds the two scenes in code as their
// scene files would, with the project's layers, and plays the Animator controllers' part.
namespace Dravidor.HungrySnake.Example
{
    using System;
    using System.IO;
    using System.Reflection;
    using Dravidor.HungrySnake.Game;
    using Dravidor.HungrySnake.Management;
    using FreakLib.Music;
    using UnityEngine;
    using UnityEngine.Audio;
    using UnityEngine.SceneManagement;

    public static class Scenes
    {
        /// <summary>
        /// Layer numbers that the builders give objects; Register names them, and every mask below
        /// is built from them, for example CharacterLayer 10 gives bit 1 &lt;&lt; 10 = 1024.
        /// </summary>
        public const int PlayerLayer = 8;
        public const int BoundsLayer = 9;
        public const int CharacterLayer = 10;
        public const int ObstacleLayer = 11;
        public const int PickupLayer = 12;

        /// <summary>
        /// Wait runs whole frames of this length, 1/60 s each.
        /// </summary>
        public const float FrameTime = 1f / 60f;

        /// <summary>
        /// One unit-square sprite shared by every drawn object whose look does not matter.
        /// </summary>
        private static readonly Sprite _square = new Sprite(new Vector2(1f, 1f));

        /// <summary>
        /// A no-op until Register sets it, so ShownReporter and PlayController never need a null
        /// check.
        /// </summary>
        public static Action<string> Log { get; private set; } = _ => { };

        /// <summary>
        /// Registers the layer names, the controllers' part and the two scenes; log gets the
        /// triggers and shown logos, loaded each scene's build index once it is built.
        /// </summary>
        public static void Register(Action<string> log, Action<int> loaded)
        {
            // Log is set first, because the controller and the reporters installed next call it.
            Log = log;
            LayerMask.SetLayerName(PlayerLayer, "Player");
            LayerMask.SetLayerName(BoundsLayer, "Bounds");
            LayerMask.SetLayerName(CharacterLayer, "Character");
            LayerMask.SetLayerName(ObstacleLayer, "Obstacle");
            LayerMask.SetLayerName(PickupLayer, "Pickup");
            // From here on, Animator parameter changes go to PlayController, which does the work
            // of the controller assets.
            Animator.controller = PlayController;
            // Build index 0 builds the loader and index 1 the game; each reports its index to
            // loaded only after its objects exist, so OnSceneLoaded can find them.
            SceneManager.SetScenesInBuild(() => { BuildLoader(); loaded(0); }, () => { BuildGame(); loaded(1); });
        }

        /// <summary>Lets that much time pass, a frame at a time.</summary>
        public static void Wait(float seconds)
        {
            // Rounds to whole frames: 0.01 s gives RoundToInt(0.6) = 1 frame, while 0.005 s gives
            // RoundToInt(0.3) = 0, and no frame runs.
            for (int i = Mathf.RoundToInt(seconds / FrameTime); i > 0; i--)
            {
                PlayerLoop.RunFrame(FrameTime);
            }
        }

        /// <summary>The screen point of the main camera that shows a world point.</summary>
        public static Vector3 ToScreen(Vector2 world)
        {
            // Camera.main must not be null; TryPoint checks this before any command calls here.
            Camera camera = Camera.main;
            Vector3 c = camera.transform.position;
            // The orthographic view spans 2 * size * aspect wide and 2 * size high around the
            // camera, mapped to 0..1. With size 5 and aspect 16/9, a world x equal to the camera's
            // x gives 0.5, which times pixelWidth is the middle column.
            float x = (world.x - c.x) / (2f * camera.orthographicSize * camera.aspect) + 0.5f;
            float y = (world.y - c.y) / (2f * camera.orthographicSize) + 0.5f;
            return new Vector3(x * camera.pixelWidth, y * camera.pixelHeight, 0);
        }

        /// <summary>Sets a serialized field, as a scene file does.</summary>
        public static void Set(object target, string field, object value)
        {
            // Reflection reaches private serialized fields; a misspelled name throws
            // ArgumentException from FindField, so nothing is skipped silently.
            FindField(target, field).SetValue(target, value);
        }

        /// <summary>
        /// Casts the field's value to T; a wrong T throws InvalidCastException and a missing field
        /// throws ArgumentException.
        /// </summary>
        public static T Get<T>(object target, string field) => (T)FindField(target, field).GetValue(target);

        private static FieldInfo FindField(object target, string field)
        {
            // NonPublic finds private fields of the runtime type only; private fields declared in
            // a base class are not returned, though protected and internal ones are.
            return target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?? throw new ArgumentException(target.GetType().Name + " has no field " + field);
        }

        /// <summary>
        /// The level's "EndLevel" state sends EndCurrentLevel; GameManager's states show the
        /// player and the level when the game starts and hide them in the menu; "Pause" stops time.
        /// </summary>
        private static void PlayController(Animator animator, string parameter)
        {
            // Read on every call, because both the log line and the Pause case need it: true logs
            // paused, false logs resumed.
            bool paused = animator.GetBool("Pause");
            Log(parameter == "Pause" ? (paused ? "paused" : "resumed") : "trigger " + parameter);
            // The level has its own Animator; for it only EndLevel does anything, calling
            // EndCurrentLevel directly.
            LevelBehaviour level = animator.GetComponent<LevelBehaviour>();
            if (level != null)
            {
                if (parameter == "EndLevel")
                {
                    level.EndCurrentLevel();
                }
                // Returning here keeps the level's triggers out of the GameManager switch below.
                return;
            }
            // In BuildGame only the level and GameManager objects get Animators, so any other call
            // comes from GameManager's.
            GameManager game = animator.GetComponent<GameManager>();
            switch (parameter)
            {
                case "StartSimulation":
                case "EndSimulation":
                case "RestartSimulation":
                    // StartSimulation shows the player and the level; EndSimulation and
                    // RestartSimulation hide both, which is the menu state.
                    game.Player.gameObject.SetActive(parameter == "StartSimulation");
                    game.Level.gameObject.SetActive(parameter == "StartSimulation");
                    break;
                case "Pause":
                    // timeScale follows the Pause flag: 0 while paused, 1 otherwise.
                    Time.timeScale = paused ? 0f : 1f;
                    break;
            }
        }

        private static void BuildLoader()
        {
            GameObject loaderObject = new GameObject("Loader");
            Loader loader = loaderObject.AddComponent<Loader>();
            // Both logos start inactive; their ShownReporter logs each one as the Loader shows it.
            Set(loader, "_dravidorLogo", Logo(loaderObject, "Dravidor"));
            Set(loader, "_evrevexLogo", Logo(loaderObject, "Evrevex"));
        }

        private static GameObject Logo(GameObject parent, string name)
        {
            GameObject logo = Child(parent, name + " Logo");
            logo.AddComponent<SpriteRenderer>().sprite = _square;
            // ShownReporter writes "<name> shown" to Log whenever the logo is activated.
            logo.AddComponent<ShownReporter>();
            logo.SetActive(false);
            return logo;
        }

        private static void BuildGame()
        {
            GameObject cameraObject = new GameObject("Main Camera");
            // z -10 places the camera in front of the 2D plane; ToScreen uses only its x and y.
            cameraObject.transform.position = new Vector3(0, 0, -10);
            Camera camera = cameraObject.AddComponent<Camera>();

            GameObject game = new GameObject("GameManager");
            game.AddComponent<Animator>();
            Set(game.AddComponent<GameManager>(), "_mainMixer", new AudioMixer());
            Child(game, "MusicPlayer").AddComponent<MusicPlayer>();
            InputHandler input = Child(game, "InputHandler").AddComponent<InputHandler>();
            Set(input, "_mainCamera", camera);
            Set(input, "_keyboardTurnSpeed", 180f);

            // The sound and effect prefabs carry no components; the game only gets the objects.
            GameObject correctSfx = Prefab("Correct Sfx", 0);
            GameObject wrongSfx = Prefab("Wrong Sfx", 0);
            GameObject pickupVfx = Prefab("Pickup Vfx", 0);
            GameObject explosion = Prefab("Explosion", 0);
            explosion.AddComponent<ParticleSystem>();
            // Letters and obstacles bounce off letters, obstacles and the bounds: bits 10, 11 and
            // 9 give 1024 + 2048 + 512 = 3584.
            LayerMask bounceLayers = (1 << CharacterLayer) | (1 << ObstacleLayer) | (1 << BoundsLayer);

            // The player is a child of GameManager and stays inactive until StartSimulation.
            BuildPlayer(game, explosion);

            // The English array holds the first 26 of the 29 Norwegian prefabs, the same objects,
            // so each letter prefab is built once.
            GameObject[] english = new GameObject[26];
            GameObject[] norwegian = new GameObject[29];
            for (int i = 0; i < norwegian.Length; i++)
            {
                // The Norwegian alphabet adds Æ, Ø and Å after Z.
                norwegian[i] = Letter("ABCDEFGHIJKLMNOPQRSTUVWXYZÆØÅ"[i], correctSfx, wrongSfx, pickupVfx, bounceLayers);
                if (i < english.Length)
                {
                    english[i] = norwegian[i];
                }
            }
            GameObject[] digits = new GameObject[10];
            for (int i = 0; i < digits.Length; i++)
            {
                // Digit prefab i is named after digit i; the level and the level number share the
                // same array.
                digits[i] = Prefab(i.ToString(), 0);
                digits[i].AddComponent<SpriteRenderer>().sprite = new Sprite(new Vector2(0.6f, 0.8f));
            }

            GameObject levelObject = Child(game, "Level");
            // Inactive from the start; PlayController's StartSimulation shows it.
            levelObject.SetActive(false);
            levelObject.AddComponent<Animator>();
            LevelBehaviour level = levelObject.AddComponent<LevelBehaviour>();
            level.EnglishCharacterPrefabs = english;
            level.NorwegianCharacterPrefabs = norwegian;
            level.NumberCharacterPrefabs = digits;
            // Set throws if any of these names is not a field of LevelBehaviour.
            Set(level, "_1upPickupPrefab", OneUp(correctSfx, pickupVfx));
            Set(level, "_trianglePrefab", Obstacle("Triangle", 0.5f, wrongSfx, pickupVfx, bounceLayers));
            // Radius 0 makes Body give the square a box collider instead of a circle.
            Set(level, "_squarePrefab", Obstacle("Square", 0f, wrongSfx, pickupVfx, bounceLayers));
            Set(level, "_circlePrefab", Obstacle("Circle", 0.5f, wrongSfx, pickupVfx, bounceLayers));
            Set(level, "_clownPrefab", Clown(wrongSfx, pickupVfx, bounceLayers));
            Set(level, "_obstacleSpawnPosition", new Vector3(4f, 1.5f, 0));
            Set(level, "_displayWordCharacterSpacing", 0.1f);
            Set(level, "_currentWordCharacterColor", new Color(0.5f, 0.5f, 0.5f));
            Set(level, "_wordlistEnglish", WordList("English"));
            Set(level, "_wordlistNorwegian", WordList("Norwegian"));
            Set(level, "_currentWordOffset", new Vector3(0, 4.3f, 0));
            Set(level, "_correctCharacterPickedupSpeed", 8f);
            Set(level, "_characterColors", new[] { new Color(1f, 0.3f, 0.3f), new Color(0.3f, 0.6f, 1f), new Color(1f, 0.8f, 0.2f) });
            Set(level, "_characterMinSpeed", 1f);
            Set(level, "_characterMaxSpeed", 2f);
            Set(level, "_correctCharacterPositionTween", new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1)));
            Set(level, "_correctCharacterScaleTween", new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1)));
            // Three levels, each with longer words, more random letters and faster letters than
            // the last; the second, for example, has words of 4 to 5 letters, 6 random letters and
            // speed 0.7.
            Set(level, "_levels", new[]
            {
                new LevelDescriptor { wordMinCharacters = 3, wordMaxCharacters = 4, numRandomCharacters = 5, hasOneUp = true, hasTriangle = true, characterSpeed = 0.5f },
                new LevelDescriptor { wordMinCharacters = 4, wordMaxCharacters = 5, numRandomCharacters = 6, hasSquare = true, hasClown = true, characterSpeed = 0.7f },
                new LevelDescriptor { wordMinCharacters = 5, wordMaxCharacters = 6, numRandomCharacters = 7, hasOneUp = true, hasCircle = true, hasClown = true, characterSpeed = 0.9f },
            });
            // Spans x 0.08 to 0.92 and y 0.1 to 0.8, as xMax and yMax compute.
            Set(level, "_spawnRect", new Rect(0.08f, 0.1f, 0.84f, 0.7f));
            Set(level, "_wordCompleteSfx", Prefab("Word Complete Sfx", 0));
            // The player, letter, obstacle and pickup layers: 256 + 1024 + 2048 + 4096 = 7424.
            Set(level, "_spawnLayerMask", (LayerMask)((1 << PlayerLayer) | (1 << CharacterLayer) | (1 << ObstacleLayer) | (1 << PickupLayer)));
            Set(level, "_boundsLayerMask", (LayerMask)(1 << BoundsLayer));

            // Settings, UI and Score are children of GameManager, as are Level, Player,
            // MusicPlayer and InputHandler; OnSceneLoaded also looks for Score and Level among its
            // children.
            Child(game, "Settings").AddComponent<SettingsManager>();
            Child(game, "UI").AddComponent<UIManager>();
            Child(game, "Score").AddComponent<ScoreHandler>();

            // The bounds object sits on the Bounds layer, which is in _boundsLayerMask and in
            // every bounce mask.
            new GameObject("Bounds") { layer = BoundsLayer }.AddComponent<BoundsColliders>();
            GameObject levelNumber = new GameObject("Level Number");
            // At the same height as _currentWordOffset, y 4.3.
            levelNumber.transform.position = new Vector3(-7.6f, 4.3f, 0);
            Set(levelNumber.AddComponent<LevelTextNumber>(), "_numberPrefabs", digits);
            new GameObject("Evrevex Only").AddComponent<DisableForNonEvrevex>();
        }

        private static void BuildPlayer(GameObject game, GameObject explosion)
        {
            GameObject player = Child(game, "Player");
            // Layer 8 is part of _spawnLayerMask but not of the bounce masks.
            player.layer = PlayerLayer;
            player.SetActive(false);
            player.AddComponent<Rigidbody2D>();
            player.AddComponent<CircleCollider2D>().radius = 0.3f;
            GameObject head = Child(player, "Head");
            head.AddComponent<SpriteRenderer>().sprite = _square;
            HeadBehaviour headBehaviour = head.AddComponent<HeadBehaviour>();
            Set(headBehaviour, "_leftPupil", Child(head, "Left Pupil").transform);
            Set(headBehaviour, "_rightPupil", Child(head, "Right Pupil").transform);
            Set(headBehaviour, "_pupilMoveDelta", 0.5f);
            TailBehaviour tail = Child(player, "Tail").AddComponent<TailBehaviour>();
            // Twelve tail segments, all drawn with the shared square sprite.
            Set(tail, "_segments", 12);
            Set(tail, "_segmentSprite", _square);
            PlayerBehaviour behaviour = player.AddComponent<PlayerBehaviour>();
            Set(behaviour, "_startPosition", new Vector3(0, -3.5f, 0));
            Set(behaviour, "_moveSpeed", 4f);
            Set(behaviour, "_turnDelta", 360f);
            Set(behaviour, "_tailSegmentSpacing", 2.5f);
            Set(behaviour, "_respawnInvulnerableDuration", 2f);
            Set(behaviour, "_invulnerableBlinkSpeed", 10f);
            Set(behaviour, "_head", head);
            Set(behaviour, "_tail", tail);
            Set(behaviour, "_snakeColors", new[] { new Color(0.2f, 0.8f, 0.2f), new Color(0.6f, 0.3f, 0.9f) });
            Set(behaviour, "_explodeVfx", explosion);
        }

        private static GameObject Letter(char character, GameObject correctSfx, GameObject wrongSfx, GameObject vfx, LayerMask bounceLayers)
        {
            // A circle of radius 0.4 on the Character layer.
            GameObject letter = Body(character.ToString(), CharacterLayer, 0.4f);
            CharacterBehaviour behaviour = letter.AddComponent<CharacterBehaviour>();
            // Character is set as a public member; every other value is a private field set by
            // reflection.
            behaviour.Character = character;
            Set(behaviour, "_sfxCorrectPickup", correctSfx);
            Set(behaviour, "_sfxWrongPickup", wrongSfx);
            Set(behaviour, "_vfxPickup", vfx);
            Set(behaviour, "_bounceLayers", bounceLayers);
            Set(behaviour, "_blinkSpeed", 6f);
            return letter;
        }

        private static GameObject Obstacle(string name, float radius, GameObject sfx, GameObject vfx, LayerMask bounceLayers)
        {
            ObstacleBehaviour behaviour = Body(name, ObstacleLayer, radius).AddComponent<ObstacleBehaviour>();
            Set(behaviour, "_sfxPickup", sfx);
            Set(behaviour, "_vfxPickup", vfx);
            Set(behaviour, "_bounceLayers", bounceLayers);
            return behaviour.gameObject;
        }

        private static GameObject Clown(GameObject sfx, GameObject vfx, LayerMask bounceLayers)
        {
            ClownBehaviour behaviour = Body("Clown", ObstacleLayer, 0.5f).AddComponent<ClownBehaviour>();
            Set(behaviour, "_sfxPickup", sfx);
            Set(behaviour, "_vfxPickup", vfx);
            Set(behaviour, "_bounceLayers", bounceLayers);
            Set(behaviour, "_maxSpeed", 1.5f);
            return behaviour.gameObject;
        }

        private static GameObject OneUp(GameObject sfx, GameObject vfx)
        {
            PickupBehaviour behaviour = Body("1-up", PickupLayer, 0.4f).AddComponent<PickupBehaviour>();
            // A 1-up bounces only off the bounds, unlike letters and obstacles, whose mask also
            // holds letters and obstacles.
            Set(behaviour, "_bounceLayers", (LayerMask)(1 << BoundsLayer));
            Set(behaviour, "_pickupSfx", sfx);
            Set(behaviour, "_pickupVfx", vfx);
            return behaviour.gameObject;
        }

        /// <summary>A prefab with a body, a circle collider of that radius (0: a unit box) and a sprite.</summary>
        private static GameObject Body(string name, int layer, float radius)
        {
            GameObject prefab = Prefab(name, layer);
            prefab.AddComponent<Rigidbody2D>();
            // A radius of 0 or less gives a BoxCollider2D of default size.
            if (radius > 0f)
            {
                prefab.AddComponent<CircleCollider2D>().radius = radius;
            }
            else
            {
                prefab.AddComponent<BoxCollider2D>();
            }
            prefab.AddComponent<SpriteRenderer>().sprite = _square;
            return prefab;
        }

        /// <summary>Prefabs stay inactive, out of the loop, and are only cloned.</summary>
        private static GameObject Prefab(string name, int layer)
        {
            GameObject prefab = new GameObject(name) { layer = layer };
            prefab.SetActive(false);
            return prefab;
        }

        private static GameObject Child(GameObject parent, string name)
        {
            GameObject child = new GameObject(name);
            // false keeps the new object's default local position, rotation and scale, so the
            // child sits at its parent's origin.
            child.transform.SetParent(parent.transform, false);
            return child;
        }

        private static TextAsset WordList(string language)
        {
            // Reads Words/English.txt or Words/Norwegian.txt next to the program; a missing file
            // throws while the game scene is being built.
            return new TextAsset(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Words", language + ".txt")));
        }
    }

    /// <summary>The host's own: tells when its object is shown.</summary>
    public class ShownReporter : MonoBehaviour
    {
        private void OnEnable()
        {
            // Runs on every activation, so a logo shown twice logs twice.
            Scenes.Log(gameObject.name + " shown");
        }
    }
}
