// The start: does the host's part for the game's scripts. It loads scene 0, reads commands from
// standard input, one a line, and prints what happens; game time passes only on "wait".
namespace Dravidor.HungrySnake.Example
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Reflection;
    using Dravidor.HungrySnake.Game;
    using Dravidor.HungrySnake.Management;
    using UnityEngine;
    using UnityEngine.SceneManagement;

    public static class Program
    {
        /// <summary>
        /// Values that the key command gives the Horizontal axis: left -1, right 1, none 0; any
        /// other argument is malformed.
        /// </summary>
        private static readonly Dictionary<string, float> _keys = new Dictionary<string, float> { { "left", -1f }, { "right", 1f }, { "none", 0f } };

        /// <summary>
        /// High score as read when the game scene loaded, or as raised by the last game over; the
        /// game-over listener compares with it so a new high score is printed only when
        /// GetHighScore has risen.
        /// </summary>
        private static int _highScore;

        public static void Main()
        {
            // Register comes first: it hands SceneManager the two builders that build indexes 0
            // and 1 stand for, and sends trigger and logo messages to standard output.
            Scenes.Register(Console.WriteLine, OnSceneLoaded);
            SceneManager.LoadScene(0);
            string line;
            // ReadLine gives null once standard input is closed, which ends the loop and the
            // program.
            while ((line = Console.ReadLine()) != null)
            {
                try
                {
                    // RemoveEmptyEntries makes runs of spaces act as one and turns a blank line
                    // into an empty array, which Run ignores.
                    Run(line.Split(' ', StringSplitOptions.RemoveEmptyEntries));
                }
                catch (UnityException e)
                {
                    // Only UnityException is printed and the loop goes on; any other exception
                    // ends the program.
                    Console.WriteLine(e.Message);
                }
            }
        }

        private static void Run(string[] args)
        {
            // Only a command with exactly one word after it gets an argument; with more, argument
            // is null, so "wait 1 2" fails its check and is reported as malformed.
            string argument = args.Length == 2 ? args[1] : null;
            // Each case checks its arguments in its when clause; a command whose check fails falls
            // to default, just as an unknown one does.
            switch (args.Length == 0 ? "" : args[0])
            {
                case "":
                    break;
                // NaN and negative times are rejected; "wait 0.5" runs RoundToInt(0.5 / (1/60)) =
                // 30 frames.
                case "wait" when float.TryParse(argument, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds) && seconds >= 0f:
                    Scenes.Wait(seconds);
                    break;
                // Finds a public instance method with no parameters declared on GameManager
                // itself, by the exact, case-sensitive name; inherited methods are not found, and
                // an exception from the method comes wrapped in TargetInvocationException, which
                // Main does not catch.
                case "click" when argument != null && typeof(GameManager).GetMethod(argument, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly, Type.EmptyTypes) is MethodInfo method:
                    method.Invoke(GameManager.Instance, null);
                    break;
                // Enum.TryParse also accepts numbers, so IsDefined drops numbers with no name and
                // the digit check drops input such as 1; names are case-sensitive, so "english" is
                // malformed.
                case "language" when Enum.TryParse(argument, out SettingsManager.Language language) && Enum.IsDefined(language) && !char.IsDigit(argument[0]):
                    GameManager.Instance.Settings.CurrentLanguage = language;
                    break;
                case "cheat" when argument == "on" || argument == "off":
                    GameManager.Instance.Score.Cheat = argument == "on";
                    break;
                // Coordinates are world units, turned into a screen point of the main camera;
                // while the button stays held, further mouse commands only move the pointer, and
                // the press frame is the one after the first.
                case "mouse" when TryPoint(args, out Vector2 point):
                    Input.SetMouse(true, Scenes.ToScreen(point));
                    break;
                case "release" when args.Length == 1:
                    // Release leaves the pointer where it was.
                    Input.SetMouse(false, Input.mousePosition);
                    break;
                case "touch" when TryPoint(args, out Vector2 point):
                    Input.SetTouch(true, Scenes.ToScreen(point));
                    break;
                case "lift" when args.Length == 1:
                    // Lift clears every touch; the position is unused when down is false.
                    Input.SetTouch(false, Vector2.zero);
                    break;
                case "key" when argument != null && _keys.TryGetValue(argument, out float axis):
                    // The axis keeps this value until the next key command, like a key held down.
                    Input.SetAxis("Horizontal", axis);
                    break;
                case "show" when args.Length == 1:
                    Show(GameManager.Instance);
                    break;
                default:
                    Console.WriteLine("unknown or malformed command: " + string.Join(" ", args));
                    break;
            }
        }

        private static bool TryPoint(string[] args, out Vector2 point)
        {
            point = Vector2.zero;
            // Parsing writes straight into the fields of point, so after a failed parse it may
            // hold a partial value; callers use point only when this returns true. The main camera
            // is needed because ToScreen reads it.
            return args.Length == 3
                && float.TryParse(args[1], NumberStyles.Float, CultureInfo.InvariantCulture, out point.x)
                && float.TryParse(args[2], NumberStyles.Float, CultureInfo.InvariantCulture, out point.y)
                && Camera.main != null;
        }

        /// <summary>Prints as they happen the game's own events.</summary>
        private static void OnSceneLoaded(int buildIndex)
        {
            Console.WriteLine("scene {0} loaded", buildIndex);
            // The loader scene's builder makes no GameManager, so there this returns after the
            // message.
            GameManager game = UnityEngine.Object.FindObjectOfType<GameManager>();
            if (game == null)
            {
                return;
            }
            ScoreHandler score = game.GetComponentInChildren<ScoreHandler>();
            // true includes inactive children: the Level object is built inactive.
            LevelBehaviour level = game.GetComponentInChildren<LevelBehaviour>(true);
            _highScore = score.GetHighScore();
            Console.WriteLine("high score {0}", _highScore);
            // _currentWord is read by reflection, since the field is not public, at the moment the
            // event fires.
            level.onLevelChanged.AddListener(number => Console.WriteLine("level {0}: {1}", number, Scenes.Get<string>(level, "_currentWord")));
            score.onScoreChanged.AddListener(value => Console.WriteLine("score {0}", value));
            score.onLivesChanged.AddListener(lives => Console.WriteLine("lives {0}", lives));
            score.onExtraLife.AddListener(lives => Console.WriteLine("extra life"));
            score.onDeath.AddListener(lives => Console.WriteLine("death"));
            game.onGameOver.AddListener(() =>
            {
                Console.WriteLine("game over");
                // Compares with the high score from scene load or the last rise, so each game that
                // beats it is reported once.
                if (score.GetHighScore() > _highScore)
                {
                    _highScore = score.GetHighScore();
                    Console.WriteLine("new high score {0}", _highScore);
                }
            });
        }

        /// <summary>The board: level and word, what moves on it, the snake, and the score.</summary>
        private static void Show(GameManager game)
        {
            LevelBehaviour level = game.Level;
            // The level is inactive in the menu; PlayController shows it on StartSimulation.
            if (level.gameObject.activeInHierarchy)
            {
                string slots = "";
                foreach (CharacterBehaviour slot in Scenes.Get<List<CharacterBehaviour>>(level, "_currentWordCharacters"))
                {
                    // A letter not yet picked up shows as _; for CAT with only C taken this gives
                    // C__.
                    slots += slot.PickedUp ? slot.Character : '_';
                }
                Console.WriteLine("level {0}, word {1} [{2}]", level.CurrentLevel, Scenes.Get<string>(level, "_currentWord"), slots);
                // Every child group of the level except the one named Current Word is listed,
                // child by child.
                for (int i = 0; i < level.transform.childCount; i++)
                {
                    Transform group = level.transform.GetChild(i);
                    if (group.name == "Current Word")
                    {
                        continue;
                    }
                    for (int j = 0; j < group.childCount; j++)
                    {
                        // The cast to Vector2 drops z, so the position prints as (x, y) with two
                        // decimals.
                        Console.WriteLine("{0} at {1}", Describe(group.GetChild(j).gameObject), (Vector2)group.GetChild(j).position);
                    }
                }
            }
            else
            {
                Console.WriteLine("menu");
            }
            Transform snake = game.Player.transform;
            if (snake.gameObject.activeInHierarchy)
            {
                // The heading is the z rotation in degrees, 0 to 360, printed without decimals.
                Console.WriteLine("snake at {0} heading {1:F0}", (Vector2)snake.position, snake.eulerAngles.z);
            }
            Console.WriteLine("score {0}, lives {1}, high score {2}", game.Score.CurrentScore, game.Score.CurrentLives, game.Score.GetHighScore());
        }

        /// <summary>
        /// Order matters: a letter is checked first, then a clown, then a 1-up; anything else is an
        /// obstacle named after its prefab with (Clone) removed, so Triangle(Clone) gives obstacle
        /// Triangle.
        /// </summary>
        private static string Describe(GameObject thing)
        {
            CharacterBehaviour letter = thing.GetComponent<CharacterBehaviour>();
            if (letter != null)
            {
                return "letter " + letter.Character + (letter.CorrectPickup ? " (in the word)" : "");
            }
            if (thing.GetComponent<ClownBehaviour>() != null)
            {
                return "clown";
            }
            return thing.GetComponent<PickupBehaviour>() != null ? "1-up" : "obstacle " + thing.name.Replace("(Clone)", "");
        }
    }
}
