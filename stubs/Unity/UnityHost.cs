// Stand-in for the Unity engine, written from what this game calls; it is not Unity's code.
// The host side: what the program that does Unity's part (the example, the tests) calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using TMPro;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class UnityHost
    {
        /// <summary>The scenes in build order, each with the builder that fills it.</summary>
        public static void SetScenes(params (string Name, Action Build)[] scenes)
        {
            Engine.Scenes.Clear();
            foreach ((string name, Action build) in scenes)
                Engine.Scenes.Add(new SceneDefinition { Name = name, Build = build });
        }

        public static void RunFrame(float deltaTime) => Engine.RunFrame(deltaTime);

        /// <summary>Presses, in the next frame, an IMGUI button that the last frame drew; white space is folded.</summary>
        public static bool PressGuiButton(string text)
        {
            string folded = Gui.Fold(text);
            if (!Gui.LastFrame.Contains("(" + folded + ")"))
                return false;

            Gui.PendingPress = folded;
            return true;
        }

        /// <summary>Invokes onClick of the Button on the named object, if active and interactable.</summary>
        public static bool ClickButton(string objectName)
        {
            Button button = GameObject.Find(objectName)?.GetComponent<Button>();
            if (button == null || !button.interactable)
                return false;

            Engine.Guard(button.onClick.Invoke);
            return true;
        }

        /// <summary>The key counts as pressed in the next frame only.</summary>
        public static void PressKey(Key key)
        {
            Keyboard.current ??= new Keyboard();
            Keyboard.current.Press(key);
        }

        /// <summary>Runs the first [ContextMenu] item with this name on a component in the scene.</summary>
        public static bool InvokeContextMenu(string item)
        {
            foreach (Component component in Engine.LiveComponents())
            {
                MethodInfo method = component.GetType()
                    .GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(m => m.GetCustomAttributes<ContextMenu>().Any(a => a.menuItem == item));
                if (method != null)
                {
                    Engine.Guard(() => method.Invoke(component, null));
                    return true;
                }
            }

            return false;
        }

        public static bool SetDropdown(string objectName, int value)
        {
            TMP_Dropdown dropdown = GameObject.Find(objectName)?.GetComponent<TMP_Dropdown>();
            if (dropdown == null)
                return false;

            dropdown.value = value;
            return true;
        }

        /// <summary>The active scene, its active texts and buttons, and the IMGUI of the last frame.</summary>
        public static string Screen()
        {
            List<Component> shown = Engine.LiveComponents().Where(c => c.gameObject.activeInHierarchy).ToList();
            StringBuilder screen = new StringBuilder();
            screen.AppendLine($"--- Scene: {SceneManager.GetActiveScene().name} ---");
            foreach (TMP_Text text in shown.OfType<TMP_Text>())
                screen.AppendLine($"  {text.name}: {text.text.Replace("\n", "\n    ")}");

            List<string> buttons = shown.OfType<Button>().Select(b => b.interactable ? $"[{b.name}]" : $"[{b.name} (disabled)]").ToList();
            if (buttons.Count > 0)
                screen.AppendLine("Buttons: " + string.Join(" ", buttons));

            if (Gui.LastFrame.Count > 0)
                screen.AppendLine("IMGUI:");
            foreach (string item in Gui.LastFrame)
                screen.AppendLine("  " + item.Replace("\n", "\n  "));

            return screen.ToString();
        }

        public static IReadOnlyList<string> Log => Debug.Lines;

        public static bool QuitRequested => Application.QuitRequested;

        public static void Seed(int seed) => Random.Seed(seed);

        /// <summary>Destroys everything (with OnDisable and OnDestroy) and clears every engine state.</summary>
        public static void Reset()
        {
            Engine.Reset();
            SceneManager.ClearHandlers();
            Keyboard.current = null;
            Gui.Items.Clear();
            Gui.LastFrame.Clear();
            Gui.PendingPress = null;
            Application.QuitRequested = false;
            Debug.Lines.Clear();
            Random.Seed(0);
        }
    }
}
