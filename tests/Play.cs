using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dravidor.HungrySnake.Example;
using Dravidor.HungrySnake.Game;
using Dravidor.HungrySnake.Management;
using UnityEngine;
using UnityEngine.SceneManagement;

// The engine stand-in is one world: tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Dravidor.HungrySnake.Tests
{
    /// <summary>Drives the example's scenes the way the example does.</summary>
    internal static class Play
    {
        public static readonly List<string> Log = new List<string>();

        public static DisableForNonEvrevex EvrevexOnly;

        public static void Load(int buildIndex, bool keepHighScore = false)
        {
            Log.Clear();
            if (!keepHighScore)
            {
                PlayerPrefs.FilePath = Path.Combine(Path.GetTempPath(), "snake-tests-" + Guid.NewGuid() + ".txt");
            }
            Time.timeScale = 1f;
            Input.SetMouse(false, Vector3.zero);
            Input.SetTouch(false, Vector2.zero);
            Input.SetAxis("Horizontal", 0f);
            UnityEngine.Random.InitState(7);
            Scenes.Register(Log.Add, index =>
            {
                Log.Add("scene " + index);
                EvrevexOnly = UnityEngine.Object.FindObjectOfType<DisableForNonEvrevex>();
            });
            SceneManager.LoadScene(buildIndex);
            Frame();
        }

        /// <summary>A new game, its first level set up.</summary>
        public static GameManager Started()
        {
            Load(1);
            GameManager.Instance.StartSimulation();
            Frame();
            return GameManager.Instance;
        }

        public static void Frame() => Scenes.Wait(Scenes.FrameTime);

        public static PlayerBehaviour Snake => GameManager.Instance.Player;

        public static string Word => Scenes.Get<string>(GameManager.Instance.Level, "_currentWord");

        public static List<CharacterBehaviour> Slots => Scenes.Get<List<CharacterBehaviour>>(GameManager.Instance.Level, "_currentWordCharacters");

        public static string[] WordList(string language) => File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "Words", language + ".txt"));

        /// <summary>What the level holds in one of its groups, such as "Random Characters".</summary>
        public static List<GameObject> Group(string name)
        {
            Transform level = GameManager.Instance.Level.transform;
            Transform group = Enumerable.Range(0, level.childCount).Select(level.GetChild).First(t => t.name == name);
            return Enumerable.Range(0, group.childCount).Select(i => group.GetChild(i).gameObject).ToList();
        }

        /// <summary>Puts the snake's head on the thing and lets the physics meet them.</summary>
        public static void Touch(GameObject thing)
        {
            Snake.transform.position = thing.transform.position;
            Scenes.Wait(0.05f);
        }

        /// <summary>Eats every letter of the word, then waits out the word animation.</summary>
        public static void EatWord()
        {
            while (Group("Correct Characters").Count > 0)
            {
                Touch(Group("Correct Characters")[0]);
            }
            Scenes.Wait(5f);
        }
    }
}
