using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using System.Linq;
using UnityEngine.UI;

public class AutoUpdate : MonoBehaviour {
    private static bool _checked;

    public GameObject updatePrefab;

    /// <summary>
    /// The static flag makes the check run once per process, even when the scene holding this
    /// component is loaded again.
    /// </summary>
    private void Start() {
        if (_checked) {
            return;
        }
        _checked = true;

        DontDestroyOnLoad(this);
        StartCoroutine(CheckForUpdate());
    }

    private IEnumerator CheckForUpdate() {
        var currentVersion = Application.version;
        using var req = UnityWebRequest.Get("https://download.talmero.xyz/version.php?app=TetraSwap");
        yield return req.SendWebRequest();
        // On a failed request nothing is shown; the error is only logged.
        if (req.result is UnityWebRequest.Result.ConnectionError or UnityWebRequest.Result.ProtocolError) {
            Debug.LogError(req.error);
        } else if (req.downloadHandler.text != currentVersion) {
            // First throws if no Canvas named "Canvas" is active in the loaded scenes.
            var uiCanvas = FindObjectsOfType<Canvas>().First(c => c.name == "Canvas");
            var prefab = Instantiate(updatePrefab, uiCanvas.transform);
            prefab.AddComponent<PanelTransitions>();

            // Only direct children named UPDATE or IGNORE are wired; deeper buttons get no
            // listener.
            foreach (Transform t in prefab.transform) {
                if (t.name == "UPDATE" && t.gameObject.TryGetComponent(out Button btn)) {
                    btn.onClick.AddListener(() => Application.OpenURL("https://talmero.xyz/tetraswap"));
                } else if (t.name == "IGNORE" && t.gameObject.TryGetComponent(out btn)) {
                    btn.onClick.AddListener(() => prefab.GetComponent<PanelTransitions>().Disable());
                }
            }
        }
    }
}
