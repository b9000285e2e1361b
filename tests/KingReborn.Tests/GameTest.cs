using System.Linq;
using System.Reflection;
using KingReborn.Example;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KingReborn.Tests
{
    /// <summary>
    /// Drives the game as the example does: scenes loaded through SceneManager, a second of frames
    /// after each typed line. The game keeps static state, so each test starts from a reset.
    /// </summary>
    public abstract class GameTest
    {
        protected GameTest()
        {
            System.Console.SetOut(System.IO.TextWriter.Null);
            UnityHost.Reset();
            BattleSceneContext.ClearAll();
            PendingExpeditionReward.Clear();
            Scenes.Register();
        }

        protected static GameManager Game => GameManager.Instance;
        protected static GameRunState State => GameManager.Instance.CurrentRunState;
        protected static string Scene => SceneManager.GetActiveScene().name;

        protected static void Load(string scene)
        {
            SceneManager.LoadScene(scene);
            Program.RunSecond();
        }

        protected static void RunSecond() => Program.RunSecond();

        /// <summary>Types a line into the example: a button, an IMGUI button, a key or a menu item.</summary>
        protected static void Type(params string[] lines)
        {
            foreach (string line in lines)
            {
                Assert.True(Program.Press(line), $"nothing answers to '{line}'");
                Program.RunSecond();
            }
        }

        protected static T Find<T>(string objectName) => GameObject.Find(objectName).GetComponent<T>();

        protected static string TextOf(string objectName) => Find<TMPro.TMP_Text>(objectName).text;

        protected static bool Logged(string text) => UnityHost.Log.Any(line => line.Contains(text));

        /// <summary>Destroys the live manager, then adds a new one to the scene as a scene file would.</summary>
        protected static void ReplaceGameManager()
        {
            GameManager.DestroyInstance();
            RunSecond();
            GameManager fresh = new GameObject("GameManager").AddComponent<GameManager>();
            typeof(GameManager).GetField("_runConfig", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(fresh, GameData.RunConfig);
            RunSecond();
        }

        protected static int Amount(ResourceType type) => State.Resources.Get(type);

        protected static int Garrison(UnitData unit) => State.GarrisonArmy.GetCount(unit);

        protected static int Party(UnitData unit) => State.ExpeditionArmy.GetCount(unit);
    }
}
