using BetterPlayerPrefs;
using UnityEngine;

/// <summary>
/// Only the first Start creates the persistent instance, so Current stays null until some AdManager
/// in a scene has run Start.
/// </summary>
public class AdManager : MonoBehaviour {
    public static AdManager Current;

    private void Start() {
        if (Current is null) {
            var o = new GameObject("AdManager");
            Current = o.AddComponent<AdManager>();
            DontDestroyOnLoad(o);
        }
    }

    public void ShowInterstitial(System.Action callback) {
        bool premium = Prefs.Get<bool>("Premium");
        callback.Invoke();
    }
}
