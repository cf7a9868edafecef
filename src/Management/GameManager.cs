/*
 * Acts as the scene's hub. It is a singleton that caches the main camera and its child components
 * in Awake, throwing if any is missing, and exposes them to the rest of the game. Game flow runs
 * through triggers and a bool on the Animator. A lives listener ends the game once lives drop to
 * zero or below.
 */
namespace Dravidor.HungrySnake.Management
{
    using UnityEngine;
    using FreakLib.Music;
    using Dravidor.HungrySnake.Game;
    using UnityEngine.Audio;
    using FreakLib.Pooling;

    [RequireComponent(typeof(Animator))]
    public class GameManager : MonoBehaviour
    {
        private static GameManager _instance = null;

        [SerializeField]
        private AudioMixer _mainMixer = null;

        [SerializeField]
        private int _startNumberOfLives = 3;

        private Animator _stateAnimator = null;

        private Camera _mainCamera = null;

        private MusicPlayer _mainMusicPlayer = null;

        private InputHandler _input = null;

        private PlayerBehaviour _player = null;

        private LevelBehaviour _level = null;

        private SettingsManager _settings = null;

        private UIManager _userInterface = null;

        private ScoreHandler _score = null;

        /// <summary>
        /// Raised only from EndSimulation, after the high score has been saved.
        /// </summary>
        public UnityEngine.Events.UnityEvent onGameOver = new UnityEngine.Events.UnityEvent();

        public static GameManager Instance
        {
            get
            {
                // A lazy lookup serves callers that run before this Awake. After Awake, the stored
                // instance is returned.
                if (_instance == null)
                {
                    _instance = FindObjectOfType<GameManager>();
                }
                if (_instance == null)
                {
                    throw new UnityException("No GameManager in scene!");
                }
                return _instance;
            }
        }

        public Animator StateAnimator
        {
            get { return _stateAnimator; }
        }

        public Camera MainCamera
        {
            get { return _mainCamera; }
        }

        public MusicPlayer MainMusicPlayer
        {
            get { return _mainMusicPlayer; }
        }

        public InputHandler Input
        {
            get { return _input; }
        }

        public PlayerBehaviour Player
        { 
            get { return _player; }
        }

        public LevelBehaviour Level
        { 
            get { return _level; }
        }

        public SettingsManager Settings
        { 
            get { return _settings; }
        }

        public UIManager UserInterface
        {
            get { return _userInterface; }
        }

        public AudioMixer MainMixer
        { 
            get { return _mainMixer; }
        }
        
        public ScoreHandler Score
        { 
            get { return _score; }
        }

        private void Awake()
        {
            // SetupInstance comes first so that code reached during setup can use Instance.
            // References come before callbacks because SetupCallbacks needs _score.
            SetupInstance();
            GetStateAnimator();
            GetComponentReferences();
            SetupCallbacks();
        }

        public void StartSimulation()
        {
            _stateAnimator.SetTrigger("StartSimulation");
            // Lives go through ScoreHandler.CurrentLives, so this fires onExtraLife if the value
            // rises and onDeath if it falls. onLivesChanged fires in every case, unless a drop is
            // blocked.
            _score.CurrentLives = _startNumberOfLives;
            _score.CurrentScore = 0;
            _level.StartLevel(1);
        }

        public void ToggleSimulationPause()
        { 
            // Pause is an Animator bool, so reading it and writing back the negation flips it.
            bool isPaused = _stateAnimator.GetBool("Pause");
            _stateAnimator.SetBool("Pause", !isPaused);
        }

        public void EndSimulation()
        {
            // The high score is written before onGameOver listeners run, so any listener that
            // calls GetHighScore sees the new value.
            _score.ApplyScore();
            onGameOver.Invoke();
            _stateAnimator.SetTrigger("EndSimulation");
        }

        public void ResetSimulation()
        {
            _stateAnimator.SetTrigger("RestartSimulation");
        }

        public void CompleteSimulation()
        {
            _stateAnimator.SetTrigger("SimulationCompleted");
        }

        public void EndCompleted()
        { 
            // Fires the same trigger as EndSimulation but skips saving the high score and raising
            // onGameOver.
            _stateAnimator.SetTrigger("EndSimulation");
        }

        private void SetupInstance()
        {
            _instance = this;
        }

        private void SetupCallbacks()
        {
            _score.onLivesChanged.AddListener((lives) =>
            {
                // This runs on every lives change, so any write of 0 or below ends the game,
                // including a repeated write of 0.
                if (lives <= 0)
                {
                    EndSimulation();
                }
            });
        }

        private void GetStateAnimator()
        {
            _stateAnimator = GetComponent<Animator>();
            if (_stateAnimator == null)
            {
                throw new UnityException("No Animator found on GameManager!");
            }
        }

        private void GetComponentReferences()
        {
            _mainCamera = Camera.main;
            if (_mainCamera == null)
            {
                throw new UnityException("No Main Camera");
            }

            // The MusicPlayer, InputHandler, PlayerBehaviour and LevelBehaviour lookups include
            // inactive children. The settings, UI and score lookups do not, so those components
            // must sit on active objects.
            _mainMusicPlayer = GetComponentInChildren<MusicPlayer>(true);
            if (_mainMusicPlayer == null)
            {
                throw new UnityException("No MusicPlayer found as child of GameManager");
            }

            _input = GetComponentInChildren<InputHandler>(true);
            if (_input == null)
            {
                throw new UnityException("No InputHandler found as child of GameManager");
            }

            _player = GetComponentInChildren<PlayerBehaviour>(true);
            if (_player == null)
            {
                throw new UnityException("No PlayerBehaviour found as child of GameManager");
            }

            _level = GetComponentInChildren<LevelBehaviour>(true);
            if (_level == null)
            {
                throw new UnityException("No LevelBehaviour found as child of GameManager");
            }

            _settings = GetComponentInChildren<SettingsManager>();
            if (_settings == null)
            { 
                throw new UnityException("No SettingsManager found as child of GameManager");
            }

            _userInterface = GetComponentInChildren<UIManager>();
            if (_userInterface == null)
            {
                throw new UnityException("No UIManager found as child of GameManager");
            }

            _score = GetComponentInChildren<ScoreHandler>();
            if (_score == null)
            {
                throw new UnityException("No ScoreManager found as child of GameManager");
            }
        }
    }
}
