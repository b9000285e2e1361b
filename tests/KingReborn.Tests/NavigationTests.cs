/*
 * Checks scene navigation: the main menu's play and quit, the run surviving trips to the camp and
 * back, and the scene buttons' handling of blank names, unknown scenes and build indexes. One
 * manager lasts across scenes, and the extra copy placed in a scene does not survive.
 */
using System.Reflection;
using KingReborn.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace KingReborn.Tests
{
    public class NavigationTests : GameTest
    {
        [Fact]
        public void MainMenuPlaysAndQuits()
        {
            Load("MainMenu");
            Type("Play");
            Assert.Equal("Oleg_dev", Scene);
            Assert.Equal(1, State.CurrentTurn);

            Load("MainMenu");
            // Quitting only records the request on the host.
            Type("Quit");
            Assert.True(UnityHost.QuitRequested);
        }

        [Fact]
        public void TheRunOutlivesSceneChangesAndTheSceneCopyOfTheManagerGoes()
        {
            Load("Oleg_dev");
            GameManager manager = Game;
            // Gold is raised first, so the return trip can show it was kept.
            Type("+100 Gold", "LoadSceneButton");
            Assert.Equal("Camp_dev", Scene);

            Type("BackToRunScene");
            Assert.Equal("RunScene", Scene);
            Assert.Same(manager, Game);
            // 200 plus 100, kept by the same manager.
            Assert.Equal(300, Amount(ResourceType.Gold));
            Assert.Same(manager, GameObject.Find("GameManager").GetComponent<GameManager>());
            // The manager found by name is the surviving one, not a root of the reloaded scene.
            Assert.DoesNotContain(SceneManager.GetActiveScene().GetRootGameObjects(), root => root.name == "GameManager");
        }

        [Fact]
        public void LoadSceneButtonWithoutANameWarnsAndStays()
        {
            Load("Oleg_dev");
            // A blank name set through reflection must be refused with a warning instead of
            // loading.
            typeof(LoadSceneButton).GetField("_sceneToLoad", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(Find<LoadSceneButton>("LoadSceneButton"), " ");
            Type("LoadSceneButton");

            Assert.Equal("Oleg_dev", Scene);
            Assert.True(Logged("Warning: [LoadSceneButton]"));
        }

        [Fact]
        public void SceneSwitcherLoadsByAliasAndIndexAndRefusesUnlistedScenes()
        {
            Load("Oleg_dev");
            Type("SceneSwitcher");
            Assert.Equal("ExpeditionScene", Scene);

            // A fresh switcher rejects a name that is not available for loading and stays in the
            // current scene.
            SceneSwitcher switcher = new GameObject("Switcher").AddComponent<SceneSwitcher>();
            switcher.LoadScene("Nowhere");
            RunSecond();
            Assert.Equal("ExpeditionScene", Scene);
            Assert.True(Logged("Error: [SceneSwitcher] Scene 'Nowhere' is not available for loading."));

            // Build index 5 is Camp_dev.
            switcher.LoadScene(5);
            RunSecond();
            Assert.Equal("Camp_dev", Scene);
        }
    }
}
