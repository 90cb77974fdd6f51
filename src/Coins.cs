using BetterPlayerPrefs;
using TMPro;
using UnityEngine;

/// <summary>
/// Current always points to the most recently started instance, and is not cleared when that
/// instance is destroyed.
/// </summary>
public class Coins : MonoBehaviour {
    public static Coins Current;
    
    private void Start() {
        Current = this;
        Reload();
    }

    public void Reload() {
        var coins = Prefs.Get<int>("Coins");
        foreach (Transform t in transform) {
            if (t.gameObject.name == "Text") {
                // Every zero digit is shown as the letter O, so 1050 displays as "1O5O".
                t.gameObject.GetComponent<TMP_Text>().text = coins.ToString().Replace("0", "O");
                return;
            }
        }
    }
}
