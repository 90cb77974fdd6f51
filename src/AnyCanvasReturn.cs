using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Loads sceneToLoad on every frame while both Activated and ReturnButton.HasToPause are true.
/// </summary>
public class AnyCanvasReturn : MonoBehaviour {
    public static bool Activated = true;

    public int sceneToLoad;

    private void Update() {
        if (!Activated) return;
        if (ReturnButton.HasToPause) {
            SceneManager.LoadSceneAsync(sceneToLoad);
        }
    }
}
