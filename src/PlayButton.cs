using BetterPlayerPrefs;
using Neutron;
using NewGarnomex;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Opens the level map in its mode, or plays the cached daily level.
/// </summary>
public class PlayButton : MonoBehaviour {
    public static readonly IGenerator[] Generators = { };

    public NeutronFlecheMap.LevelsMode mode;
    public bool dailyLevel;

    private void Start() {
        DataSync.RunSync();
        GetComponent<Button>().onClick.AddListener(() => {
            if (dailyLevel) {
                // Nothing happens until DataSync has cached a daily level.
                if (Prefs.Get<NeutronLevel?>("cache_DailyLevel") is not {} level) return;
                NeutronLevelManager.SetNextlevel(level, -1);
                SceneManager.LoadScene("NeutronLevel");
                return;
            }
            NeutronFlecheMap.Mode = mode;
            SceneManager.LoadScene("NeutronMap");
        });
    }
}
