/*
 * Tests for the example's game rules, driven through the Play helper. Each test loads a scene with
 * a fresh high-score file, a fixed random seed and cleared input. It then changes game state
 * directly, moves the snake onto objects, fakes mouse, touch or axis input, and waits out
 * simulated time. The checks cover lives and the high score, the exceptions thrown, hazards, the
 * order in which word slots fill, steering, the bounce at the screen edge, and the level number
 * display.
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
    /// <summary>The rules, branches and error paths that the jobs rest on.</summary>
    public class RuleTests
    {
        [Fact]
        public void LivesDropNoLossWhileProtectedAndATiedScoreKeepsTheRecord()
        {
            Play.Load(1);
            ScoreHandler score = GameManager.Instance.Score;
            List<int> deaths = new List<int>();
            List<int> extras = new List<int>();
            score.onDeath.AddListener(deaths.Add);
            score.onExtraLife.AddListener(extras.Add);
            // The asserts expect onDeath to fire only for the drop to 3, made with neither flag
            // set. The drop to 2 under Invulnerable fires nothing, and the drop to 1 under Cheat
            // leaves the count at 4.
            score.Invulnerable = true;
            score.CurrentLives = 2;
            score.CurrentLives = 4;
            score.Invulnerable = false;
            score.Cheat = true;
            score.CurrentLives = 1;
            Assert.Equal(4, score.CurrentLives);
            score.Cheat = false;
            score.CurrentLives = 3;
            Assert.Equal(new[] { 3 }, deaths);
            Assert.Equal(new[] { 4 }, extras);
            // ApplyScore returns true only when the score beats the stored record. Here 5 sets the
            // record, a second 5 ties and returns false, and 4 leaves the record at 5.
            score.CurrentScore = 5;
            Assert.True(score.ApplyScore());
            Assert.False(score.ApplyScore());
            score.CurrentScore = 4;
            Assert.False(score.ApplyScore());
            Assert.Equal(5, score.GetHighScore());
        }

        [Fact]
        public void NoGameManagerAndAFalsePickupFailLoudly()
        {
            Play.Load(0);
            // Scene 0 holds no GameManager, so reading Instance is expected to throw rather than
            // return null.
            Assert.Throws<UnityException>(() => GameManager.Instance);
            GameManager game = Play.Started();
            CharacterBehaviour wrong = Play.Group("Random Characters")[0].GetComponent<CharacterBehaviour>();
            // Picking up a letter from the random group, which is not part of the word, must
            // throw.
            Assert.Throws<UnityException>(() => game.Level.PickupCharacter(wrong));
        }

        [Fact]
        public void ObstacleAndClownCostALifeToo()
        {
            foreach (int level in new[] { 1, 2 })
            {
                GameManager game = Play.Started();
                // Cheat guards the lives through StartLevel and the half-second settle. It is then
                // cleared so that touching the hazard counts, leaving 2 lives and the hazard
                // deactivated.
                game.Score.Cheat = true;
                game.Level.StartLevel(level);
                Scenes.Wait(0.5f);
                game.Score.Cheat = false;
                GameObject hazard = Play.Group("Obstacles").Last();
                Play.Touch(hazard);
                Assert.Equal(2, game.Score.CurrentLives);
                Assert.False(hazard.activeSelf);
            }
        }

        [Fact]
        public void ARepeatedLetterFillsTheLeftmostOpenSlotFirst()
        {
            GameManager game = Play.Started();
            game.Score.Cheat = true;
            // The word is random, so the level restarts up to 50 times until the word has a
            // repeated letter. The value default(char) means none has been found yet.
            char repeated = default(char);
            for (int attempt = 0; attempt < 50 && repeated == default(char); attempt++)
            {
                game.Level.StartLevel(3);
                Play.Frame();
                repeated = Play.Word.GroupBy(c => c).Where(g => g.Count() > 1).Select(g => g.Key).FirstOrDefault();
            }
            List<CharacterBehaviour> slots = Play.Slots.Where(s => s.Character == repeated).ToList();
            List<GameObject> letters = Play.Group("Correct Characters").Where(l => l.GetComponent<CharacterBehaviour>().Character == repeated).ToList();
            // Eating the later matching letter first still fills the leftmost open slot, so slot
            // order decides which slot fills, not which letter was eaten.
            Play.Touch(letters.Last());
            Assert.Equal((true, false), (slots[0].PickedUp, slots[1].PickedUp));
            Play.Touch(letters.First());
            Assert.True(slots[1].PickedUp);
        }

        [Fact]
        public void APressTowardANearWallIsIgnored()
        {
            Play.Started();
            // At x 8.4 a press at 8.8 points at the near wall and the target angle is expected to
            // stay 90. A later press at x 0 on the same height gives about 180.
            Play.Snake.transform.position = new Vector3(8.4f, 0f, 0f);
            Input.SetMouse(true, Scenes.ToScreen(new Vector2(8.8f, 0f)));
            Play.Frame();
            Assert.Equal(90f, Play.Snake.TargetAngle);
            Input.SetMouse(true, Scenes.ToScreen(new Vector2(0f, Play.Snake.transform.position.y)));
            Play.Frame();
            Assert.InRange(Mathf.DeltaAngle(180f, Play.Snake.TargetAngle), -2f, 2f);
        }

        [Fact]
        public void TheSnakeBouncesOffTheScreenEdge()
        {
            Play.Started();
            // Placed near the top edge at y 4.3, the snake is expected within 0.3 s to face 270
            // and to have moved down.
            Play.Snake.transform.position = new Vector3(-3f, 4.3f, 0f);
            Scenes.Wait(0.3f);
            Assert.Equal(270f, Play.Snake.transform.eulerAngles.z, 0);
            Assert.True(Play.Snake.transform.position.y < 4.3f);
        }

        [Fact]
        public void TouchWinsOverTheMouseAndTheKeysTurnTheSnake()
        {
            Play.Started();
            // Touch and mouse point to opposite sides. A target angle near 180, the leftward
            // heading, shows that touch is the one used.
            Input.SetTouch(true, Scenes.ToScreen(new Vector2(-8f, -3.4f)));
            Input.SetMouse(true, Scenes.ToScreen(new Vector2(8f, -3.4f)));
            Play.Frame();
            Assert.InRange(Play.Snake.TargetAngle, 175f, 185f);
            Input.SetTouch(false, Vector2.zero);
            Input.SetMouse(false, Vector3.zero);
            Play.Frame();
            float heading = Play.Snake.transform.eulerAngles.z;
            // With touch and mouse released, a Horizontal axis of 1 held for 0.2 s is expected to
            // lower the heading by 10 to 35 degrees.
            Input.SetAxis("Horizontal", 1f);
            Scenes.Wait(0.2f);
            Assert.InRange(Mathf.DeltaAngle(heading, Play.Snake.transform.eulerAngles.z), -35f, -10f);
        }

        [Fact]
        public void TheLevelNumberShowsEachDigitAndDropsTheOldOnes()
        {
            GameManager game = Play.Started();
            Transform number = Object.FindObjectOfType<LevelTextNumber>().transform;
            // Level 12 gives one clone per digit, placed 0.6 apart in x. Level 3 then leaves a
            // single child, so the old digits are removed.
            game.Level.onLevelChanged.Invoke(12);
            Assert.Equal(new[] { "1(Clone)", "2(Clone)" }, Enumerable.Range(0, number.childCount).Select(i => number.GetChild(i).name));
            Assert.Equal(0.6f, number.GetChild(1).position.x - number.GetChild(0).position.x, 3);
            game.Level.onLevelChanged.Invoke(3);
            Assert.Equal("3(Clone)", number.GetChild(number.childCount - 1).name);
            Assert.Equal(1, number.childCount);
        }
    }
}
