/*
 * Plays the example game end to end. Most tests begin from a started game given by Play.Started,
 * advance simulated time with Scenes.Wait or one step with Play.Frame, and make the snake meet an
 * object with Play.Touch. They then check lives, score, level, the tagged object groups and the
 * lines in Play.Log. Several tests pin a game delay between two waits, so retiming a delay in the
 * game means retiming those waits. Cheat is switched on wherever a test needs the snake to survive
 * its touches.
 */
using System.Collections.Generic;
using System.Linq;
using Dravidor.HungrySnake.Example;
using Dravidor.HungrySnake.Game;
using Dravidor.HungrySnake.Management;
using UnityEngine;
using Xunit;

namespace Dravidor.HungrySnake.Tests
{
    /// <summary>One test a job, played through the example's scenes.</summary>
    public class JobTests
    {
        /// <summary>
        /// The splash shows one logo and not the other, and it loads build index 1 after more than
        /// 1.8 and at most 2.1 seconds. The first wait checks that the load has not come early, and
        /// the second checks that it has come.
        /// </summary>
        [Fact]
        public void SplashShowsTheDravidorLogoThenLoadsTheGame()
        {
            Play.Load(0);
            Assert.Contains("Dravidor Logo shown", Play.Log);
            Assert.DoesNotContain("Evrevex Logo shown", Play.Log);
            Scenes.Wait(1.8f);
            Assert.DoesNotContain("scene 1", Play.Log);
            Scenes.Wait(0.3f);
            Assert.Contains("scene 1", Play.Log);
        }

        [Fact]
        public void StartingSetsUpLevelOneClearOfWallsAndEachOther()
        {
            GameManager game = Play.Started();
            // All three values are compared in one tuple: a new game has 3 lives, score 0 and
            // level 1.
            Assert.Equal((3, 0, 1), (game.Score.CurrentLives, game.Score.CurrentScore, game.Level.CurrentLevel));
            string word = Play.Word;
            Assert.Contains(word, Play.WordList("English"));
            // Level n draws a word of n + 2 to n + 3 letters, as the loop at the three-level test
            // also checks, so level one gives 3 or 4.
            Assert.InRange(word.Length, 3, 4);
            Assert.Equal(word, new string(Play.Slots.Select(s => s.Character).ToArray()));
            Assert.All(Play.Slots, s => Assert.True(s.transform.position.y > 4f));
            List<GameObject> letters = Play.Group("Correct Characters");
            // Both sides are sorted, so a letter that appears twice in the word must appear twice
            // on the board.
            Assert.Equal(word.OrderBy(c => c), letters.Select(l => l.GetComponent<CharacterBehaviour>().Character).OrderBy(c => c));
            Assert.All(letters, l => Assert.True(l.GetComponent<CharacterBehaviour>().Blinking));
            List<GameObject> distractors = Play.Group("Random Characters");
            Assert.Equal(5, distractors.Count);
            Assert.All(distractors, d => Assert.DoesNotContain(d.GetComponent<CharacterBehaviour>().Character, word));
            List<GameObject> board = letters.Concat(distractors).Concat(Play.Group("Obstacles")).Concat(Play.Group("Pickups")).ToList();
            // The letters and the five distractors are skipped, and what remains must be exactly
            // one obstacle followed by one pickup, under the names their clones get.
            Assert.Equal(new[] { "Triangle(Clone)", "1-up(Clone)" }, board.Skip(word.Length + 5).Select(g => g.name));
            // Every board object must lie within x of ±8.3 and y of ±4.4. Each pair, checked once
            // because j starts at i + 1, must be more than 0.9 units apart.
            for (int i = 0; i < board.Count; i++)
            {
                Vector2 p = board[i].transform.position;
                Assert.InRange(p.x, -8.3f, 8.3f);
                Assert.InRange(p.y, -4.4f, 4.4f);
                for (int j = i + 1; j < board.Count; j++)
                {
                    Assert.True(((Vector2)board[j].transform.position - p).magnitude > 0.9f);
                }
            }
            // The level display shows level 1 as a child cloned from the prefab named 1.
            Assert.Equal("1(Clone)", Object.FindObjectOfType<LevelTextNumber>().transform.GetChild(0).name);
        }

        [Fact]
        public void SnakeHeadsForThePointerAtItsTurnRateWithTailHeadAndPupilsFollowing()
        {
            Play.Started();
            PlayerBehaviour snake = Play.Snake;
            Scenes.Wait(0.05f);
            // The pointer goes low on the right, nearly level with the snake, so the target angle
            // is within 10 degrees of zero.
            Input.SetMouse(true, Scenes.ToScreen(new Vector2(6f, -3.3f)));
            Scenes.Wait(0.1f);
            Assert.InRange(snake.TargetAngle, -10f, 10f);
            // After 0.1 s the body is still between 40 and 70 degrees, which shows the turn is
            // limited by rate. After another 0.3 s it has come round to just below 360, that is,
            // just under zero.
            Assert.InRange(snake.transform.eulerAngles.z, 40f, 70f);
            Scenes.Wait(0.3f);
            Assert.InRange(snake.transform.eulerAngles.z, 340f, 360f);
            Transform head = snake.transform.GetChild(0);
            // The head is drawn 90 degrees behind the body. Mathf.Repeat wraps that difference
            // into the range 0 to 360, and the result is compared to one decimal place.
            Assert.Equal(Mathf.Repeat(snake.transform.eulerAngles.z - 90f, 360f), head.eulerAngles.z, 1);
            Assert.NotEqual(Vector3.zero, head.GetChild(0).localPosition);
            Transform[] tail = snake.transform.GetChild(1).GetComponent<TailBehaviour>().Segments;
            // After turning right, the tail trails to the left: its first segment is farthest back
            // and its last is nearest the body.
            Assert.True(tail[0].position.x < tail[tail.Length - 1].position.x);
            Assert.True(tail[tail.Length - 1].position.x < snake.transform.position.x);
        }

        [Fact]
        public void EatingACorrectLetterScoresAndTheLastStartsTheNextLevel()
        {
            GameManager game = Play.Started();
            int length = Play.Word.Length;
            GameObject letter = Play.Group("Correct Characters")[0];
            CharacterBehaviour eaten = letter.GetComponent<CharacterBehaviour>();
            // The slot's position is read before the touch, so the check after 1.5 s shows that
            // the eaten letter has flown into its slot.
            Vector3 slot = Play.Slots.First(s => s.Character == eaten.Character).transform.position;
            Play.Touch(letter);
            Assert.Equal(1, game.Score.CurrentScore);
            Scenes.Wait(1.5f);
            Assert.True((slot - letter.transform.position).magnitude < 1e-3f);
            game.Score.Cheat = true;
            // This loop ends only because each eaten letter leaves the Correct Characters group.
            // Cheat keeps a stray touch from costing a life.
            while (Play.Group("Correct Characters").Count > 0)
            {
                Play.Touch(Play.Group("Correct Characters")[0]);
            }
            Assert.Equal(length, game.Score.CurrentScore);
            // A finished word makes the snake invulnerable. About 1.5 s later the EndLevel trigger
            // fires and the snake is hidden, and after a further 3.5 s level 2 has started with
            // the snake shown again.
            Assert.True(game.Score.Invulnerable);
            Scenes.Wait(1.5f);
            Assert.Contains("trigger EndLevel", Play.Log);
            Assert.False(Play.Snake.gameObject.activeSelf);
            Scenes.Wait(3.5f);
            Assert.Equal(2, game.Level.CurrentLevel);
            Assert.True(Play.Snake.gameObject.activeSelf);
        }

        [Fact]
        public void AfterTheLastLevelTheGameCompletesAndEndCompletedEndsIt()
        {
            GameManager game = Play.Started();
            // The list is seeded with 1 because the listener is added after level 1 has begun, so
            // the event reports only 2 and 3.
            List<int> levels = new List<int> { 1 };
            game.Level.onLevelChanged.AddListener(levels.Add);
            game.Score.Cheat = true;
            for (int level = 1; level <= 3; level++)
            {
                Assert.InRange(Play.Word.Length, level + 2, level + 3);
                Play.EatWord();
            }
            Assert.Equal(new[] { 1, 2, 3 }, levels);
            Assert.Contains("trigger SimulationCompleted", Play.Log);
            game.EndCompleted();
            // EndCompleted must leave EndSimulation as the very last log line and switch the level
            // off.
            Assert.Equal("trigger EndSimulation", Play.Log.Last());
            Assert.False(game.Level.gameObject.activeSelf);
        }

        [Fact]
        public void WrongLetterCostsALifeAndTheSnakeExplodesThenRespawnsBlinking()
        {
            GameManager game = Play.Started();
            SpriteRenderer head = Play.Snake.transform.GetChild(0).GetComponent<SpriteRenderer>();
            Color colour = head.color;
            Play.Touch(Play.Group("Random Characters")[0]);
            Assert.Equal(2, game.Score.CurrentLives);
            // The explosion takes the head's colour, read before the touch, and the head is hidden
            // while it plays.
            Assert.Equal(colour, Object.FindObjectOfType<ParticleSystem>().main.startColor);
            Assert.False(head.gameObject.activeSelf);
            Scenes.Wait(1f);
            Assert.True(head.gameObject.activeSelf);
            // About 1 s later the snake respawns near the bottom, between y of -3.5 and -3.2, and
            // is invulnerable.
            Assert.InRange(Play.Snake.transform.position.y, -3.5f, -3.2f);
            Assert.True(game.Score.Invulnerable);
            bool blinked = false;
            // Blinking is shown by the head's colour differing from the normal colour in at least
            // one of 30 frames. After a further 2 s, invulnerability ends and the colour is back.
            for (int i = 0; i < 30; i++)
            {
                Play.Frame();
                blinked |= !head.color.Equals(colour);
            }
            Assert.True(blinked);
            Scenes.Wait(2f);
            Assert.False(game.Score.Invulnerable);
            Assert.Equal(colour, head.color);
        }

        [Fact]
        public void OneUpAddsALife()
        {
            GameManager game = Play.Started();
            Play.Touch(Play.Group("Pickups")[0]);
            // Lives go from 3 to 4, and the pickup leaves its group.
            Assert.Equal(4, game.Score.CurrentLives);
            Assert.Empty(Play.Group("Pickups"));
        }

        [Fact]
        public void LastLifeEndsTheGameAndABetterScoreOutlivesARestart()
        {
            GameManager game = Play.Started();
            // One correct letter is eaten first so that the final score is above zero.
            Play.Touch(Play.Group("Correct Characters")[0]);
            // Where is evaluated lazily, as each object is reached. Objects already switched off
            // are skipped, and touching stops once the game has ended and the level is off. Cheat
            // is off only for the touch itself, so each touch costs exactly one life and nothing
            // during the 3.2 s wait does. Five distractors and one obstacle give six chances for
            // three lives.
            foreach (GameObject wrong in Play.Group("Random Characters").Concat(Play.Group("Obstacles")).Where(l => l.activeSelf && game.Level.gameObject.activeSelf))
            {
                game.Score.Cheat = false;
                Play.Touch(wrong);
                game.Score.Cheat = true;
                Scenes.Wait(3.2f);
            }
            Assert.Equal(0, game.Score.CurrentLives);
            Assert.Contains("trigger EndSimulation", Play.Log);
            Assert.False(game.Level.gameObject.activeSelf);
            int score = game.Score.CurrentScore;
            Assert.True(score > 0);
            // The scene is reloaded keeping the high score, which must equal the score of the game
            // that just ended.
            Play.Load(1, keepHighScore: true);
            Assert.Equal(score, GameManager.Instance.Score.GetHighScore());
        }

        [Fact]
        public void PauseStopsTimeAndResetGoesBackToTheMenuForANewGame()
        {
            GameManager game = Play.Started();
            Vector3 position = Play.Snake.transform.position;
            game.ToggleSimulationPause();
            Scenes.Wait(1f);
            // While paused, one second of waiting leaves the snake exactly where it was.
            Assert.Equal(position, Play.Snake.transform.position);
            game.ToggleSimulationPause();
            Scenes.Wait(0.1f);
            Assert.NotEqual(position, Play.Snake.transform.position);
            Play.Touch(Play.Group("Correct Characters")[0]);
            game.ResetSimulation();
            Assert.False(game.Level.gameObject.activeSelf);
            Assert.False(Play.Snake.gameObject.activeSelf);
            game.StartSimulation();
            Play.Frame();
            // The tuple order here is score, lives, level, unlike the start test.
            Assert.Equal((0, 3, 1), (game.Score.CurrentScore, game.Score.CurrentLives, game.Level.CurrentLevel));
            Assert.NotEmpty(Play.Group("Correct Characters"));
        }

        [Fact]
        public void ResetBeforeTheFirstFrameStillLetsANewGameStart()
        {
            // Start, reset and start again all happen before any frame runs. After 0.5 s the level
            // must still be 1 and the snake must have left (0, -3.5, 0).
            Play.Load(1);
            GameManager game = GameManager.Instance;
            game.StartSimulation();
            game.ResetSimulation();
            game.StartSimulation();
            Scenes.Wait(0.5f);
            Assert.Equal(1, game.Level.CurrentLevel);
            Assert.NotEqual(new Vector3(0, -3.5f, 0), Play.Snake.transform.position);
        }

        [Fact]
        public void NorwegianTakesOverFromTheNextLevel()
        {
            GameManager game = Play.Started();
            string english = Play.Word;
            game.Settings.CurrentLanguage = SettingsManager.Language.Norwegian;
            Play.Frame();
            // Changing the language keeps the current word. The level 2 word then comes from the
            // Norwegian list, with the 4 to 5 letters of level 2.
            Assert.Equal(english, Play.Word);
            game.Score.Cheat = true;
            Play.EatWord();
            Assert.Contains(Play.Word, Play.WordList("Norwegian"));
            Assert.InRange(Play.Word.Length, 4, 5);
        }

        [Fact]
        public void CheatKeepsEveryLife()
        {
            GameManager game = Play.Started();
            game.Score.Cheat = true;
            Play.Touch(Play.Group("Random Characters")[0]);
            Play.Touch(Play.Group("Obstacles")[0]);
            // With Cheat on, both a distractor and an obstacle leave the lives at 3.
            Assert.Equal(3, game.Score.CurrentLives);
        }

        [Fact]
        public void EvrevexOnlyObjectsSwitchThemselvesOff()
        {
            Play.Load(1);
            // The marked object switches itself off as the scene loads.
            Assert.False(Play.EvrevexOnly.gameObject.activeSelf);
        }

        [Fact]
        public void LettersOneUpAndClownMoveWithinTheirSpeeds()
        {
            GameManager game = Play.Started();
            game.Score.Cheat = true;
            // Jumping to level 3 is what brings a clown onto the board.
            game.Level.StartLevel(3);
            Play.Frame();
            List<GameObject> movers = Play.Group("Correct Characters").Concat(Play.Group("Random Characters")).Concat(Play.Group("Pickups")).Concat(Play.Group("Obstacles")).ToList();
            Assert.Contains(movers, m => m.GetComponent<ClownBehaviour>() != null);
            Vector3[] start = movers.Select(m => m.transform.position).ToArray();
            Scenes.Wait(1f);
            for (int i = 0; i < movers.Count; i++)
            {
                // An obstacle only drifts when pushed, and an eaten letter flies to the word.
                if (movers[i].GetComponent<ObstacleBehaviour>() != null || !movers[i].activeSelf || movers[i].GetComponent<CharacterBehaviour>()?.Dynamic == false)
                {
                    continue;
                }
                // The limit is the letter's or the pickup's own Speed, and 1.5 for anything with
                // neither. With a limit of 1.5, for example, the object must move between 0.05 and
                // 2.0 units in the second, at a speed of at most 2.51.
                float limit = movers[i].GetComponent<CharacterBehaviour>()?.Speed ?? movers[i].GetComponent<PickupBehaviour>()?.Speed ?? 1.5f;
                Assert.InRange((movers[i].transform.position - start[i]).magnitude, 0.05f, limit + 0.5f);
                Assert.True(movers[i].GetComponent<Rigidbody2D>().velocity.magnitude <= limit + 1.01f);
            }
        }
    }
}
