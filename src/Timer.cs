using UnityEngine;

/// <summary>
/// Counts the whole seconds of the level being played while IsCounting is set.
/// </summary>
public class Timer : MonoBehaviour {
    public static bool IsCounting;
    public static int Temps;

    private float _elapsed;

    private void Awake() {
        Temps = 0;
    }

    private void Update() {
        if (!IsCounting) return;
        _elapsed += Time.deltaTime;
        Temps = (int)_elapsed;
    }

    private void OnDestroy() {
        IsCounting = false;
    }
}
