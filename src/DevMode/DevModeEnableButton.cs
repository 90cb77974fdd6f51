using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using BetterPlayerPrefs;

namespace DevMode
{
    public class DevModeEnableButton: MonoBehaviour
    {
        private int _clicks;

        private void Start()
        {
            GetComponent<Button>().onClick.AddListener(delegate
            {
                _clicks++;

                // Every fifteenth click flips the stored flag and restarts the count, so fifteen
                // more clicks undo it.
                if (_clicks != 15) return;

                _clicks = 0;
                Prefs.Set("DevMode", !Prefs.Get("DevMode", false, true), true);

                if (!TryGetComponent<AudioSource>(out var audio))
                    audio = gameObject.AddComponent<AudioSource>();
                audio.clip = Resources.Load<AudioClip>("Musics/5");
                audio.Play();
            });
        }
    }
}
