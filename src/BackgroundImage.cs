using BetterPlayerPrefs;
using UnityEngine;
using UnityEngine.UI;

public class BackgroundImage : MonoBehaviour {
    public Image background;

    private void Start() {
        // Throws if the stored index is outside the backgrounds array; 0 is used when the key is
        // absent.
        background.sprite = TextureCache.Current.backgrounds[Prefs.Get("ActualBackground", 0)];
    }
}
