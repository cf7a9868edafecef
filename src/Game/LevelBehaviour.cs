/*
 * Runs one round of the word game at a time: it picks a word whose length the current level
 * allows, shows it as static letters, and scatters moving copies of its letters plus distractor
 * letters, obstacles and an optional 1-up inside a spawn rectangle. StartLevel only records the
 * level and sets a flag, and the next Update builds the board. PickupCharacter scores each
 * collected correct letter and flies it onto its slot; the last landing sets an animator trigger.
 * EndCurrentLevel clears the board, animates the word, then starts the next level or completes the
 * simulation. Every spawned object is borrowed from the pool and grouped under child transforms
 * made in Awake.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using FreakLib.Pooling;
using Dravidor.HungrySnake.Management;
using UnityEngine.Events;
using System;

namespace Dravidor.HungrySnake.Game {

    /// <summary>
    /// The Animator receives the StartLevel and EndLevel triggers set by this class.
    /// </summary>
    [RequireComponent(typeof(Animator))]
    public class LevelBehaviour : MonoBehaviour {
        public class LevelEvent : UnityEvent<int> {}
        /// <summary>
        /// Listeners get the 1-based level number, invoked only after InitializeLevel has finished
        /// building the board.
        /// </summary>
        public LevelEvent onLevelChanged = new LevelEvent();


        /// <summary>
        /// FindCharacterPrefab searches these by CharacterBehaviour.Character, so every letter that
        /// can occur in the English word list needs a prefab here, or DisplayWord throws.
        /// </summary>
        [SerializeField]
        private GameObject[] _englishCharacterPrefabs; // Prefabs of all in-game characters for English
        public GameObject[] EnglishCharacterPrefabs { get { return _englishCharacterPrefabs; } set { _englishCharacterPrefabs = value; } }
        /// <summary>
        /// Same rule for Norwegian: a letter of a Norwegian word without a prefab here makes
        /// DisplayWord throw.
        /// </summary>
        [SerializeField]
        private GameObject[] _norwegianCharacterPrefabs; // Prefabs of all in-game characters for Norwegian
        public GameObject[] NorwegianCharacterPrefabs { get { return _norwegianCharacterPrefabs; } set { _norwegianCharacterPrefabs = value; } }
        [SerializeField]
        private GameObject[] _numberCharacterPrefabs; // Prefabs of all in-game characters that is number (independant of language)
        public GameObject[] NumberCharacterPrefabs { get { return _numberCharacterPrefabs; } set { _numberCharacterPrefabs = value; } }
        [SerializeField]
        private GameObject _1upPickupPrefab;
        [SerializeField]
        private GameObject _trianglePrefab;
        [SerializeField]
        private GameObject _squarePrefab;
        [SerializeField]
        private GameObject _circlePrefab;
        [SerializeField]
        private GameObject _clownPrefab;
        /// <summary>
        /// World position every enabled obstacle is borrowed at; obstacles do not go through
        /// FindSpawnPosition.
        /// </summary>
        [SerializeField]
        private Vector3 _obstacleSpawnPosition = Vector3.zero;
        /// <summary>
        /// Gap added between displayed word letters and the uniform scale they are shown at;
        /// DisplayWord uses both for layout.
        /// </summary>
        [SerializeField]
        private float _displayWordCharacterSpacing = 0;
        [SerializeField]
        private float _displayWordScale = 0.5f;
        [SerializeField]
        private Color _currentWordCharacterColor;
        [SerializeField]
        private TextAsset _wordlistEnglish;
        [SerializeField]
        private TextAsset _wordlistNorwegian;
        /// <summary>
        /// Added after DisplayWord has centered the word horizontally.
        /// </summary>
        [SerializeField]
        private Vector3 _currentWordOffset = Vector3.zero;
        /// <summary>
        /// Units per second for a collected letter's flight to its slot; MoveCharacter divides the
        /// distance by it to get the flight duration.
        /// </summary>
        [SerializeField]
        private float _correctCharacterPickedupSpeed = 2f;
        [SerializeField]
        private Color[] _characterColors;
        [SerializeField]
        private float _characterScale = 1;
        /// <summary>
        /// Bounds of a per-object random factor; it multiplies the level's characterSpeed for
        /// CharacterBehaviour.Speed and alone sets the length scale of the launch impulse.
        /// </summary>
        [SerializeField]
        private float _characterMinSpeed = 1;
        [SerializeField]
        private float _characterMaxSpeed = 3;
        /// <summary>
        /// Sampled with t from 0 to 1 in MoveCharacter and fed to LerpUnclamped, so curve values
        /// outside 0..1 overshoot the start or the slot.
        /// </summary>
        [SerializeField]
        AnimationCurve _correctCharacterPositionTween;
        [SerializeField]
        AnimationCurve _correctCharacterScaleTween;
        [SerializeField]
        private int _scorePerCharacter = 1;
        [SerializeField]
        private LevelDescriptor[] _levels;
        /// <summary>
        /// Spawn area in viewport coordinates, 0 to 1 on each axis; the default covers the whole
        /// main-camera view. FindSpawnPosition and the gizmo both convert it to world space.
        /// </summary>
        [SerializeField]
        private Rect _spawnRect = new Rect(0, 0, 1, 1);
        /// <summary>
        /// End-of-level animation: the word rises by _endLevelMoveAmount over _endLevelMoveDuration
        /// while the whole sequence lasts _endLevelDuration; letter scale pulses by a sine of
        /// amplitude _endLevelScaleAmount and angular speed _endLevelScaleSpeed.
        /// </summary>
        [SerializeField]
        private float _endLevelDuration = 3;
        [SerializeField]
        private float _endLevelMoveDuration = 2;
        [SerializeField]
        private float _endLevelMoveAmount = 4.5f;
        [SerializeField]
        private float _endLevelScaleAmount = 0.2f;
        [SerializeField]
        private float _endLevelScaleSpeed = 4;
        [SerializeField]
        private GameObject _wordCompleteSfx;
        /// <summary>
        /// FindSpawnPosition nudges a candidate randomly while it overlaps a collider on
        /// _spawnLayerMask and pulls it toward the origin while it overlaps one on
        /// _boundsLayerMask.
        /// </summary>
        [SerializeField]
        private LayerMask _spawnLayerMask;
        [SerializeField]
        private LayerMask _boundsLayerMask;

        private Animator _levelState;
        private string[] _englishWords;
        private string[] _norwegianWords;
        /// <summary>
        /// Point at the English or Norwegian arrays chosen by SetLanguage; word selection and
        /// prefab lookups read only these.
        /// </summary>
        private string[] _currentWordList;
        private GameObject[] _currentCharacterPrefabsList;
        /// <summary>
        /// Parent of the displayed word's letters; collected letters are reparented here too, so
        /// DestroyCharacters leaves them alone and they move with the word in EndLevel.
        /// </summary>
        private Transform _currentWordTransform;
        private Transform _correctCharactersTransform;
        private Transform _randomCharactersTransform;
        private Transform _pickupsTransform;
        private Transform _obstaclesTransform;
        /// <summary>
        /// Displayed word slots in word order; PickupCharacter marks the first unpicked slot with
        /// the same character, so repeated letters fill left to right.
        /// </summary>
        private List<CharacterBehaviour> _currentWordCharacters = new List<CharacterBehaviour>();
        private string _currentWord;
        private int _currentLevel;
        /// <summary>
        /// Set by StartLevel and consumed by the next Update, which defers board building to the
        /// frame loop.
        /// </summary>
        private bool _shouldInitializeLevel;

        public int CurrentLevel { get { return _currentLevel; } }

        /// <summary>
        /// Creates the grouping transforms and parses both word lists before Start, so SetLanguage
        /// in Start points at already-filled arrays.
        /// </summary>
        private void Awake() {
            _levelState = GetComponent<Animator>();
            CreateWordTransform();
            CreateCorrectCharactersTransform();
            CreateRandomCharactersTransform();
            CreatePickupsTransform();
            CreateObstaclesTransform();
            SetupWords();
        }

        /// <summary>
        /// Registers for later language changes, then applies the current one; GameManager and its
        /// settings must already exist here.
        /// </summary>
        private void Start() {
            SetupLanguageCallback();
            SetLanguage(GameManager.Instance.Settings.CurrentLanguage);
        }

        /// <summary>
        /// Returns pooled letters, pickups and obstacles and stops any flight or end-of-level
        /// sequence; the displayed word is not returned here.
        /// </summary>
        private void OnDisable() {
            DestroyCharacters();
            StopAllCoroutines();
        }

        /// <summary>
        /// Draws the spawn rectangle in red, converting its four viewport corners through the main
        /// camera.
        /// </summary>
        private void OnDrawGizmos() {
            Vector3 one = new Vector3(_spawnRect.xMin, _spawnRect.yMin, 0);
            Vector3 two = new Vector3(_spawnRect.xMin, _spawnRect.yMax, 0);
            Vector3 three = new Vector3(_spawnRect.xMax, _spawnRect.yMax, 0);
            Vector3 four = new Vector3(_spawnRect.xMax, _spawnRect.yMin, 0);
            Vector3 oneInWorld = Camera.main.ViewportToWorldPoint(one);
            Vector3 twoInWorld = Camera.main.ViewportToWorldPoint(two);
            Vector3 threeInWorld = Camera.main.ViewportToWorldPoint(three);
            Vector3 fourInWorld = Camera.main.ViewportToWorldPoint(four);

            Gizmos.color = Color.red;
            Gizmos.DrawLine(oneInWorld, twoInWorld);
            Gizmos.DrawLine(twoInWorld, threeInWorld);
            Gizmos.DrawLine(threeInWorld, fourInWorld);
            Gizmos.DrawLine(fourInWorld, oneInWorld);
        }

        private void Update() {
            if (_shouldInitializeLevel) {
                InitializeLevel();
                _shouldInitializeLevel = false;
            }
        }

        /// <summary>
        /// Level numbers start at 1 and index _levels[index - 1]; the board is built on the next
        /// Update, so two calls in one frame build once, with the last index.
        /// </summary>
        public void StartLevel(int index = 1) {
            _currentLevel = index;
            _shouldInitializeLevel = true;
        }

        /// <summary>
        /// Stops running coroutines, including letter flights, and returns loose letters, obstacles
        /// and pickups; the displayed word and letters reparented onto it stay for the EndLevel
        /// animation.
        /// </summary>
        public void EndCurrentLevel() {
            StopAllCoroutines();
            DestroyCharacters();
            StartCoroutine(EndLevel());
        }

        /// <summary>
        /// Called with a collected correct letter. Example: word BOB with the first B already
        /// picked; collecting a B marks the third slot, leaves only the O unpicked and starts the
        /// flight with charactersLeft 1. A character with no unpicked slot left throws.
        /// </summary>
        public void PickupCharacter(CharacterBehaviour character) {
            // Find next first valid character
            CharacterBehaviour nextCharacter = _currentWordCharacters.Find(c => {
                return c.PickedUp == false && c.Character == character.Character;
            });
            if (nextCharacter == null) {
                throw new UnityException("Picking up non-valid character as valid");
            }
            // Mark it as picked up
            nextCharacter.PickedUp = true;
            // Add score
            GameManager.Instance.Score.CurrentScore += _scorePerCharacter;
            // Check all characters left
            List<CharacterBehaviour> characters = _currentWordCharacters.FindAll(c => {
                return c.PickedUp == false;
            });
            // Counted after marking, so 0 means this was the last letter; MoveCharacter sets the
            // EndLevel trigger only when that flight completes.
            int charactersLeft = characters.Count;
            // Begin animating character
            StartCoroutine(MoveCharacter(character, nextCharacter, charactersLeft));
            // Make invulnerable if it was the last one
            if (charactersLeft == 0) {
                GameManager.Instance.Score.Invulnerable = true;
            }
        }

        /// <summary>
        /// Hides and deactivates the player, then animates the word for _endLevelDuration seconds
        /// before clearing it and moving on.
        /// </summary>
        private IEnumerator EndLevel() {
            // Clear board
            GameManager.Instance.Player.DisplayGraphics(false);
            GameManager.Instance.Player.gameObject.SetActive(false);
            // Lerp word up and fall down while increasing scale
            Vector3 startPos = _currentWordTransform.localPosition;
            Vector3 endPos = startPos + Vector3.up * _endLevelMoveAmount;
            Vector3 scale = _currentWordTransform.GetChild(0).localScale;
            Pool.Borrow(_wordCompleteSfx);
            float time = 0;
            // Vector3.Lerp clamps t, so with the defaults (duration 3, move 2) the word rises 4.5
            // units over 2 s and holds still for the last second.
            while (time < _endLevelDuration) {
                yield return null;
                time += Time.deltaTime;
                float t = time / _endLevelMoveDuration;
                _currentWordTransform.localPosition = Vector3.Lerp(startPos, endPos, t);
                for (int i = 0; i < _currentWordTransform.childCount; i++) {
                    // mod swings between -_endLevelScaleAmount and +_endLevelScaleAmount; with
                    // speed 4 and amount 0.2, at about 0.39 s sin(1.57) is near 1, so each letter
                    // is its start scale plus 0.2 on every axis.
                    float mod = Mathf.Sin(time * _endLevelScaleSpeed) * _endLevelScaleAmount;
                    _currentWordTransform.GetChild(i).localScale = scale + Vector3.one * mod;
                    

                    // Scale outwards
                    SpriteRenderer sr = _currentWordTransform.GetChild(i).GetComponent<SpriteRenderer>();
                    Bounds bounds = sr.bounds;
                    _currentWordTransform.GetChild(i).Translate(bounds.extents * 12.5f * Time.deltaTime * mod);

                }
            }
            // Cleanup characters still on the map
            DestroyCurrentWord();
            DestroyObstacles();
            DestroyPickups();
            // Determine if simulation is complete: levels are numbered from 1, so the last
            // descriptor's level is _levels.Length
            if (_currentLevel >= _levels.Length) {
                GameManager.Instance.CompleteSimulation();
                yield break;
            }
            // Start next level if not
            StartLevel(_currentLevel + 1);
            GameManager.Instance.Player.gameObject.SetActive(true);
            GameManager.Instance.Player.ResetPosition();
            GameManager.Instance.Player.DisplayGraphics(true);
        }

        /// <summary>
        /// Flies a collected letter from where it was caught to its word slot. Duration is distance
        /// over _correctCharacterPickedupSpeed, e.g. 6 units at 2 per second gives 3 s. SetParent
        /// keeps the world position, and the lines after the loop snap to the exact slot because
        /// the last evaluated t can be below 1.
        /// </summary>
        private IEnumerator MoveCharacter(CharacterBehaviour gameCharacter, CharacterBehaviour wordCharacter, int charactersLeft) {
            // Disable physics and set parent to the word
            gameCharacter.Dynamic = false;
            gameCharacter.Blinking = false;
            gameCharacter.transform.SetParent(_currentWordTransform, true);
            Vector3 startPosition = gameCharacter.transform.position;
            Vector3 endPosition = wordCharacter.transform.position;
            Vector3 startScale = gameCharacter.transform.localScale;
            Vector3 endScale = wordCharacter.transform.localScale;
            float distance = (endPosition - startPosition).magnitude;
            float duration = distance / _correctCharacterPickedupSpeed;
            float time = 0;
            while (time <= duration) {
                float t = time / duration;
                // Set position on word
                Vector3 position = Vector3.LerpUnclamped(startPosition, endPosition, _correctCharacterPositionTween.Evaluate(t));
                Vector3 scale = Vector3.LerpUnclamped(startScale, endScale, _correctCharacterScaleTween.Evaluate(t));
                gameCharacter.transform.position = position;
                gameCharacter.transform.localScale = scale;
                yield return null;
                time += Time.deltaTime;
            }
            gameCharacter.transform.position = endPosition;
            gameCharacter.transform.localScale = endScale;
            // After landing, the collected letter takes the slot letter's render order, and the
            // slot letter is returned to the pool so only the collected one stays visible.
            gameCharacter.RenderOrder = -10;
            // Destroy word character
            Pool.Return(wordCharacter.gameObject);
            // If last one was just picked up, trigger end level
            if (charactersLeft <= 0) {
                _levelState.SetTrigger("EndLevel");
            }
        }

        /// <summary>
        /// Clears everything from the previous level, including the word, before reading the
        /// descriptor, then builds the board. DisplayWord must run before SpawnWordCharacters: it
        /// throws on any letter without a prefab, which keeps FindCharacterPrefab from handing
        /// SpawnWordCharacters a null.
        /// </summary>
        private void InitializeLevel() {
            #region Set up level
            // Clear level, re-initialize board and serve new word and randomized characters
            StopAllCoroutines();
            DestroyCharacters();
            DestroyObstacles();
            DestroyPickups();
            DestroyCurrentWord();
            // Forces a full garbage collection between levels, while the board is empty.
            System.GC.Collect();
            // Trigger state
            _levelState.SetTrigger("StartLevel");
            // Clears the invulnerability set by the last pickup of the previous level.
            GameManager.Instance.Score.Invulnerable = false;
            // Get level specific data
            int minLength = _levels[_currentLevel-1].wordMinCharacters;
            int maxLength = _levels[_currentLevel-1].wordMaxCharacters;
            int numRandom = _levels[_currentLevel-1].numRandomCharacters;
            bool hasTriangle = _levels[_currentLevel-1].hasTriangle;
            bool hasCircle = _levels[_currentLevel-1].hasCircle;
            bool hasSquare = _levels[_currentLevel-1].hasSquare;
            bool hasClown = _levels[_currentLevel-1].hasClown;
            bool hasOneUp = _levels[_currentLevel-1].hasOneUp;
            float characterSpeed = _levels[_currentLevel-1].characterSpeed;
            _currentWord = SelectWord(minLength, maxLength);
            DisplayWord(_currentWord);
            SpawnObstacles(hasTriangle, hasCircle, hasSquare, hasClown);
            if (hasOneUp) {
                SpawnOneUp();
            }
            SpawnWordCharacters(characterSpeed);
            SpawnRandomCharacters(numRandom, characterSpeed);
            #endregion
            // Invoke callbacks
            onLevelChanged.Invoke(_currentLevel);
        }

        /// <summary>
        /// Spawns one moving, blinking copy of each word letter under the correct-characters group,
        /// marked CorrectPickup; repeated letters get one copy per occurrence.
        /// </summary>
        private void SpawnWordCharacters(float speed) {
            List<GameObject> spawnGOs = new List<GameObject>();
            for (int i = 0; i < _currentWord.Length; i++) {
                // Get valid character for word
                char wordChar = _currentWord[i];
                GameObject charPrefab = FindCharacterPrefab(wordChar);
                spawnGOs.Add(charPrefab);
            }
            for (int i = 0; i < spawnGOs.Count; i++) {
                // Spawn character on screen at random position
                GameObject go = Pool.Borrow(spawnGOs[i]);
                go.transform.SetParent(_correctCharactersTransform);
                // Choose random spawn position
                go.transform.position = FindSpawnPosition(0.75f);
                go.transform.localScale = _characterScale * Vector3.one;
                int index = UnityEngine.Random.Range(0, _characterColors.Length);
                Color displayColor = _characterColors[index];
                CharacterBehaviour behaviour = go.GetComponent<CharacterBehaviour>();
                Vector2 dir = UnityEngine.Random.insideUnitCircle;
                float randSpeed = UnityEngine.Random.Range(_characterMinSpeed, _characterMaxSpeed);
                behaviour.DisplayColor = displayColor;
                behaviour.Blinking = true;
                behaviour.Direction = dir;
                // Speed multiplies the level's characterSpeed by the random factor, while the
                // impulse below uses the random factor alone. E.g. characterSpeed 1.5 and factor 2
                // give Speed 3 and an impulse of length at most 2, shorter when insideUnitCircle
                // returns a short vector.
                behaviour.Speed = speed * randSpeed;
                behaviour.Dynamic = true;
                behaviour.CorrectPickup = true;
                behaviour.RenderOrder = 10;
                Rigidbody2D rb = go.GetComponent<Rigidbody2D>();
                rb.AddForce(randSpeed * dir, ForceMode2D.Impulse);
            }
        }

        /// <summary>
        /// Distractors come from the current language's prefabs with every letter of the word
        /// removed, so none can be a correct pickup; the same letter may be drawn more than once.
        /// If every prefab's letter occurs in the word, validCharacters is empty and indexing it
        /// throws.
        /// </summary>
        private void SpawnRandomCharacters(int numberOfCharacters, float speed) {
            GameObject[] validCharacters = Array.FindAll(_currentCharacterPrefabsList, c => {
                return !_currentWord.Contains(c.GetComponent<CharacterBehaviour>().Character.ToString());
            });
            for (int i = 0; i < numberOfCharacters; i++) {
                // Spawn character on screen at random position
                int charIndex = UnityEngine.Random.Range(0, validCharacters.Length);
                Vector2 spawnPosition = FindSpawnPosition(0.75f);
                GameObject go = Pool.Borrow(validCharacters[charIndex], spawnPosition);
                go.transform.localScale = _characterScale * Vector3.one;
                go.transform.SetParent(_randomCharactersTransform);
                int colorIndex = UnityEngine.Random.Range(0, _characterColors.Length);
                Color displayColor = _characterColors[colorIndex];
                CharacterBehaviour behaviour = go.GetComponent<CharacterBehaviour>();
                Vector2 dir = UnityEngine.Random.insideUnitCircle;
                // Adding up before normalizing keeps the y component from going negative. E.g.
                // (0.3, -0.4) becomes (0.3, 0.6), then about (0.447, 0.894).
                dir += Vector2.up;
                dir.Normalize();
                float randSpeed = UnityEngine.Random.Range(_characterMinSpeed, _characterMaxSpeed);
                behaviour.DisplayColor = displayColor;
                behaviour.Blinking = false;
                behaviour.Direction = dir;
                behaviour.Speed = speed * randSpeed;
                behaviour.Dynamic = true;
                behaviour.CorrectPickup = false;
                behaviour.RenderOrder = 10;
                Rigidbody2D rb = go.GetComponent<Rigidbody2D>();
                rb.AddForce(randSpeed * dir, ForceMode2D.Impulse);
            }
        }

        /// <summary>
        /// Each enabled shape is borrowed at the same fixed position and parented under the
        /// obstacle group; the clown is driven through ClownBehaviour instead of ObstacleBehaviour.
        /// </summary>
        private void SpawnObstacles(bool triangle, bool circle, bool square, bool clown) {
            if (triangle) {
                GameObject g = Pool.Borrow(_trianglePrefab, _obstacleSpawnPosition);
                ObstacleBehaviour o = g.GetComponent<ObstacleBehaviour>();
                o.Dynamic = true;
                g.transform.SetParent(_obstaclesTransform, true);
            }
            if (circle) {
                GameObject g = Pool.Borrow(_circlePrefab, _obstacleSpawnPosition);
                ObstacleBehaviour o = g.GetComponent<ObstacleBehaviour>();
                o.Dynamic = true;
                g.transform.SetParent(_obstaclesTransform, true);
            }
            if (square) {
                GameObject g = Pool.Borrow(_squarePrefab, _obstacleSpawnPosition);
                ObstacleBehaviour o = g.GetComponent<ObstacleBehaviour>();
                o.Dynamic = true;
                g.transform.SetParent(_obstaclesTransform, true);
            }
            if (clown) {
                GameObject g = Pool.Borrow(_clownPrefab, _obstacleSpawnPosition);
                ClownBehaviour o = g.GetComponent<ClownBehaviour>();
                o.Dynamic = true;
                g.transform.SetParent(_obstaclesTransform, true);
            }
        }

        /// <summary>
        /// Radius 1 instead of 0.75 asks FindSpawnPosition for more clearance. Its speed is the
        /// random factor alone, not scaled by the level's characterSpeed.
        /// </summary>
        private void SpawnOneUp() {
            Vector2 position = FindSpawnPosition(1.0f);
            GameObject go = Pool.Borrow(_1upPickupPrefab, position);
            go.transform.SetParent(_pickupsTransform);
            PickupBehaviour pickup = go.GetComponent<PickupBehaviour>();
            Vector2 dir = UnityEngine.Random.insideUnitCircle;
            float speed = UnityEngine.Random.Range(_characterMinSpeed, _characterMaxSpeed);
            pickup.Direction = dir;
            pickup.Speed = speed;
            Rigidbody2D rb = go.GetComponent<Rigidbody2D>();
            rb.AddForce(speed * dir, ForceMode2D.Impulse);
        }

        /// <summary>
        /// Picks uniformly among words whose length lies in the inclusive range; e.g. min 2, max 3
        /// accepts CAT and OX but not BIRD. If none qualifies, w is empty and w[0] throws.
        /// </summary>
        private string SelectWord(int minLength, int maxLength) {
            string[] w = Array.FindAll(_currentWordList, word => {
                return word.Length >= minLength && word.Length <= maxLength;
            });
            int selectedIndex = UnityEngine.Random.Range(0, w.Length);
            return w[selectedIndex];
        }

        /// <summary>
        /// Looks up every prefab before borrowing any, so a missing letter throws before anything
        /// is placed.
        /// </summary>
        private void DisplayWord(string word) {
            _currentWordCharacters.Clear();
            // Spawn characters associated with word and scale them
            char[] chars = new char[word.Length];
            GameObject[] charPrefabs = new GameObject[word.Length];
            for (int i = 0; i < chars.Length; i++) {
                char c = word[i];
                GameObject go = FindCharacterPrefab(c);
                if (go == null) {
                    throw new UnityException(string.Format("Character {0} not found in Character Prefabs", c));
                }
                charPrefabs[i] = go;
            }
            // Position widths
            float xPos = 0;
            for (int i = 0; i < charPrefabs.Length; i++) {
                GameObject go = Pool.Borrow(charPrefabs[i]);
                go.transform.SetParent(_currentWordTransform);
                go.transform.localScale = _displayWordScale * Vector3.one;
                go.transform.localPosition = Vector3.right * xPos;
                CharacterBehaviour behaviour = go.GetComponent<CharacterBehaviour>();
                behaviour.Dynamic = false;
                behaviour.DisplayColor = _currentWordCharacterColor;
                behaviour.Blinking = false;
                behaviour.RenderOrder = -10;
                Bounds bounds = behaviour.RendererBounds;
                xPos += bounds.size.x;
                xPos += _displayWordCharacterSpacing;
                _currentWordCharacters.Add(behaviour);
            }
            xPos -= _displayWordCharacterSpacing;
            _currentWordTransform.localPosition = new Vector3(-xPos/2, 0, 0) + _currentWordOffset;
        }

        /// <summary>
        /// Returns the first prefab in the current language's list whose
        /// CharacterBehaviour.Character matches, or null if none does; a prefab without
        /// CharacterBehaviour throws as soon as the scan reaches it.
        /// </summary>
        private GameObject FindCharacterPrefab(char character) {
            for (int i = 0; i < _currentCharacterPrefabsList.Length; i++) {
                CharacterBehaviour behaviour = _currentCharacterPrefabsList[i].GetComponent<CharacterBehaviour>();
                if (behaviour == null) {
                    throw new UnityException(string.Format("No CharacterBehaviour found on {0}", _currentCharacterPrefabsList[i]));
                }
                if (behaviour.Character == character) {
                    return _currentCharacterPrefabsList[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Each grouping object is created once in Awake under this object; the Destroy methods
        /// empty them by returning their children to the pool.
        /// </summary>
        private void CreateWordTransform() {
            GameObject go = new GameObject("Current Word");
            _currentWordTransform = go.transform;
            _currentWordTransform.SetParent(transform);
            _currentWordTransform.position = Vector3.zero;
        }

        private void CreateCorrectCharactersTransform() {
            GameObject go = new GameObject("Correct Characters");
            _correctCharactersTransform = go.transform;
            _correctCharactersTransform.SetParent(transform);
            _correctCharactersTransform.position = Vector3.zero;
        }

        private void CreateRandomCharactersTransform() {
            GameObject go = new GameObject("Random Characters");
            _randomCharactersTransform = go.transform;
            _randomCharactersTransform.SetParent(transform);
            _correctCharactersTransform.position = Vector3.zero;
        }

        private void CreatePickupsTransform() {
            GameObject go = new GameObject("Pickups");
            _pickupsTransform = go.transform;
            _pickupsTransform.SetParent(transform);
            _pickupsTransform.position = Vector3.zero;
        }

        private void CreateObstaclesTransform() {
            GameObject go = new GameObject("Obstacles");
            _obstaclesTransform = go.transform;
            _obstaclesTransform.SetParent(transform);
            _obstaclesTransform.position = Vector3.zero;
        }

        /// <summary>
        /// Always returns child 0, so the loop ends only because Pool.Return takes the object out
        /// from under this parent; the same holds for the loops below.
        /// </summary>
        private void DestroyCurrentWord() {
            while (_currentWordTransform.childCount > 0) {
                GameObject go = _currentWordTransform.GetChild(0).gameObject;
                Pool.Return(go);
            }
        }

        private void DestroyObstacles() {
            while (_obstaclesTransform.childCount > 0) {
                GameObject go = _obstaclesTransform.GetChild(0).gameObject;
                Pool.Return(go);
            }
        }
        private void DestroyPickups() {
            while (_pickupsTransform.childCount > 0) {
                GameObject go = _pickupsTransform.GetChild(0).gameObject;
                Pool.Return(go);
            }
        }

        /// <summary>
        /// Empties the correct, random, pickup and obstacle groups, but not the displayed word.
        /// </summary>
        private void DestroyCharacters() {
            while (_correctCharactersTransform.childCount > 0) {
                GameObject go = _correctCharactersTransform.GetChild(0).gameObject;
                Pool.Return(go);
            }
            while (_randomCharactersTransform.childCount > 0) {
                GameObject go = _randomCharactersTransform.GetChild(0).gameObject;
                Pool.Return(go);
            }
            while (_pickupsTransform.childCount > 0) {
                GameObject go = _pickupsTransform.GetChild(0).gameObject;
                Pool.Return(go);
            }
            while (_obstaclesTransform.childCount > 0) {
                GameObject go = _obstaclesTransform.GetChild(0).gameObject;
                Pool.Return(go);
            }
        }

        /// <summary>
        /// Splits each list on newlines, dropping empty lines, then upper-cases and trims each
        /// entry; Trim also strips a trailing carriage return from lines ending in \r\n.
        /// </summary>
        private void SetupWords() {
            string wordlist = _wordlistEnglish.text;
            _englishWords = wordlist.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            // ToUpper and Trim
            for (int i = 0; i < _englishWords.Length; i++) {
                _englishWords[i] = _englishWords[i].ToUpper();
                _englishWords[i] = _englishWords[i].Trim();
            }
            wordlist = _wordlistNorwegian.text;
            _norwegianWords = wordlist.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            // ToUpper and Trim
            for (int i = 0; i < _norwegianWords.Length; i++) {
                _norwegianWords[i] = _norwegianWords[i].ToUpper();
                _norwegianWords[i] = _norwegianWords[i].Trim();
            }
        }

        /// <summary>
        /// The listener is never removed here; a change takes effect at the next word selection and
        /// prefab lookup, not on the board already shown.
        /// </summary>
        private void SetupLanguageCallback() {
            SettingsManager settings = GameManager.Instance.Settings;
            settings.onLanguageChanged.AddListener(language => {
                SetLanguage(language);
            });
        }

        /// <summary>
        /// Any value other than Norwegian, including unlisted ones, falls back to English.
        /// </summary>
        private void SetLanguage(SettingsManager.Language language) {
            switch (language) {
                case SettingsManager.Language.English:
                default:
                    _currentWordList = _englishWords;
                    _currentCharacterPrefabsList = _englishCharacterPrefabs;
                    break;
                case SettingsManager.Language.Norwegian:
                    _currentWordList = _norwegianWords;
                    _currentCharacterPrefabsList = _norwegianCharacterPrefabs;
                    break;
            }
        }

        /// <summary>
        /// Picks a uniform random point inside the spawn rectangle in world space, then adjusts it
        /// until no collider on the spawn mask lies within radius.
        /// </summary>
        private Vector2 FindSpawnPosition(float radius, int num = 0) {
            Vector2 bottomLeftView = new Vector2(_spawnRect.xMin, _spawnRect.yMin);
            Vector2 topRightView = new Vector2(_spawnRect.xMax, _spawnRect.yMax);
            Vector2 bottomLeftWorld = Camera.main.ViewportToWorldPoint(bottomLeftView);
            Vector2 topRightWorld = Camera.main.ViewportToWorldPoint(topRightView);

            float randX = UnityEngine.Random.Range(bottomLeftWorld.x, topRightWorld.x);
            float randY = UnityEngine.Random.Range(bottomLeftWorld.y, topRightWorld.y);
            Vector2 newPosition = new Vector2(randX, randY);

            bool foundGoodSpawn = false;
            while (!foundGoodSpawn) {
                // Check bounds
                Collider2D boundsCollider = Physics2D.OverlapCircle(newPosition, radius, _boundsLayerMask);
                if (boundsCollider != null) {
                    Vector2 offset = -newPosition * radius;
                    newPosition += offset;
                }
                // Check spawn
                Collider2D spawnCollider = Physics2D.OverlapCircle(newPosition, radius, _spawnLayerMask);
                // On a spawn overlap, a random step shorter than 1 is added and the loop tests
                // again; only the spawn check decides when to stop.
                if (spawnCollider != null) {
                    Vector2 offset = UnityEngine.Random.insideUnitCircle;
                    newPosition += offset;
                }
                if (spawnCollider == null) {
                    foundGoodSpawn = true;
                }
            }

            return newPosition;
        }
    }

    /// <summary>
    /// Per-level settings read by InitializeLevel; element n - 1 of _levels describes level n. Word
    /// lengths are inclusive bounds, numRandomCharacters is the distractor count and characterSpeed
    /// multiplies each moving letter's random speed factor.
    /// </summary>
    [Serializable]
    public class LevelDescriptor {
        [SerializeField]
        public int wordMinCharacters = 2;
        [SerializeField]
        public int wordMaxCharacters = 3;
        [SerializeField]
        public int numRandomCharacters = 5;
        [SerializeField]
        public bool hasOneUp;
        [SerializeField]
        public bool hasCircle;
        [SerializeField]
        public bool hasTriangle;
        [SerializeField]
        public bool hasSquare;
        [SerializeField]
        public bool hasClown;
        [SerializeField]
        public float characterSpeed = 1f;
    }
}
