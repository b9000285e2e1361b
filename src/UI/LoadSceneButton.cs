/*
 * Makes the attached Button load the scene named in the Inspector when clicked. The listener is
 * added once in Awake, and a blank name only logs a warning.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace KingReborn.UI
{
    [RequireComponent(typeof(Button))]
    public class LoadSceneButton : MonoBehaviour
    {
        [Tooltip("Введи сюда имя сцены для переключения (например: Ivan_dev)")]
        [SerializeField] private string _sceneToLoad = "Ivan_dev";

        private void Awake()
        {
            GetComponent<Button>().onClick.AddListener(LoadTargetScene);
        }

        private void LoadTargetScene()
        {
            // Whitespace-only names count as missing, so the click does nothing instead of passing
            // an unusable name to SceneManager.
            if (string.IsNullOrWhiteSpace(_sceneToLoad))
            {
                Debug.LogWarning("[LoadSceneButton] Имя сцены не указано! Напишите его в инспекторе.");
                return;
            }

            Debug.Log($"[LoadSceneButton] Загружаем сцену: {_sceneToLoad}...");
            // The default single mode unloads the current scene and replaces it.
            SceneManager.LoadScene(_sceneToLoad);
        }
    }
}
