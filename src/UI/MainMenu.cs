/*
 * Public handlers for menu buttons: one loads a fixed scene, the other asks the application to
 * quit.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace KingReborn.UI
{
    public class MainMenu : MonoBehaviour
    {
        public void PlayGame()
        {
            SceneManager.LoadScene("Oleg_dev");
        }

        public void QuitGame()
        {
            Debug.Log("Выход из игры...");
            Application.Quit();
        }
    }
}
