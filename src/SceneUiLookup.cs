/*
 * Finds scene objects by name. FindGameObject walks the active scene's roots and their children
 * depth-first and returns the first object whose name matches exactly, and the component helpers
 * build on it. FindRequiredComponent differs from FindOptionalComponent only by logging an error
 * when nothing is found; both return null in that case.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace KingReborn
{
    public static class SceneUiLookup
    {
        public static T FindRequiredComponent<T>(string objectName) where T : Component
        {
            T component = FindOptionalComponent<T>(objectName);
            if (component == null)
            {
                Debug.LogError($"[SceneUiLookup] Required object '{objectName}' with component '{typeof(T).Name}' was not found.");
            }

            return component;
        }

        public static T FindOptionalComponent<T>(string objectName) where T : Component
        {
            GameObject go = FindGameObject(objectName);
            // Null when the object is missing or lacks the component.
            return go != null ? go.GetComponent<T>() : null;
        }

        public static GameObject FindGameObject(string objectName)
        {
            if (string.IsNullOrWhiteSpace(objectName))
            {
                return null;
            }

            // Only the active scene is searched, so objects in other loaded scenes are not found.
            Scene activeScene = SceneManager.GetActiveScene();

            GameObject[] rootObjects = activeScene.GetRootGameObjects();
            for (int i = 0; i < rootObjects.Length; i++)
            {
                Transform match = FindRecursive(rootObjects[i].transform, objectName);
                if (match != null)
                {
                    return match.gameObject;
                }
            }

            return null;
        }

        public static T GetOrAddComponent<T>(GameObject gameObject) where T : Component
        {
            if (gameObject == null)
            {
                return null;
            }

            T existing = gameObject.GetComponent<T>();
            // Reuses an existing component instead of adding a second one.
            return existing != null ? existing : gameObject.AddComponent<T>();
        }

        private static Transform FindRecursive(Transform current, string objectName)
        {
            if (current == null)
            {
                return null;
            }

            // Checks each node before its children, so a parent with the name wins over a matching
            // child, and earlier siblings win over later ones.
            if (current.name == objectName)
            {
                return current;
            }

            for (int i = 0; i < current.childCount; i++)
            {
                Transform match = FindRecursive(current.GetChild(i), objectName);
                if (match != null)
                {
                    return match;
                }
            }

            return null;
        }
    }
}
