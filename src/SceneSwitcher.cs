/*
 * Loads scenes by build index or by name. A name first goes through an alias step that maps one
 * known misspelling. The result is then checked for loadability, and an unavailable scene is
 * logged as an error instead of loaded.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneSwitcher : MonoBehaviour
{
    public void LoadScene(int sceneIndex)
    {
        SceneManager.LoadScene(sceneIndex);
    }

    public void LoadScene(string sceneName)
    {
        string resolvedSceneName = ResolveSceneAlias(sceneName);

        if (!Application.CanStreamedLevelBeLoaded(resolvedSceneName))
        {
            Debug.LogError($"[SceneSwitcher] Scene '{resolvedSceneName}' is not available for loading. Original request was '{sceneName}'. Make sure the scene is added to Build Profiles.");
            return;
        }

        SceneManager.LoadScene(resolvedSceneName);
    }

    private string ResolveSceneAlias(string sceneName)
    {
        // Null or blank names skip aliasing and are passed on as given.
        if (string.IsNullOrWhiteSpace(sceneName))
        {
            return sceneName;
        }

        // Common typo alias: "ExpedistionScene" -> "ExpeditionScene" when available.
        if (sceneName == "ExpedistionScene" && Application.CanStreamedLevelBeLoaded("ExpeditionScene"))
        {
            return "ExpeditionScene";
        }

        return sceneName;
    }
}
