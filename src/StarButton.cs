using BetterPlayerPrefs;
using Neutron;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Spends one star for three free moves, which may take any chip.
/// </summary>
public class StarButton : MonoBehaviour {
    private void Awake() {
        NeutronChip.MovesWithStars = 0;
    }

    private void Start() {
        GetComponent<Button>().onClick.AddListener(() => {
            var stars = Prefs.Get("total-stars", 3);
            if (stars <= 0) return;
            Prefs.Set("total-stars", stars - 1);
            NeutronChip.MovesWithStars += 3;
        });
    }
}
