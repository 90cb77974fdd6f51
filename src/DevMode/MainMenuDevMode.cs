using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using BetterPlayerPrefs;

namespace DevMode
{
    public class MainMenuDevMode: MonoBehaviour
    {
        public Button button;

        private void Start()
        {
            // Read only at Start, so a toggled flag shows up the next time this scene loads.
            if (Prefs.Get("DevMode", false, true))
            {
                button.gameObject.SetActive(true);
                button.onClick.AddListener(delegate
                {
                    SceneManager.LoadScene("DevMenu");
                });
            }
            else
            {
                button.gameObject.SetActive(false);
            }
        }
    }
}
