using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A tutorial shown on a first play; its button starts the level's timer and closes it.
/// </summary>
public class Tutorial : MonoBehaviour {
    private void Start() {
        GetComponent<Button>().onClick.AddListener(() => {
            Timer.IsCounting = true;
            Destroy(gameObject);
        });
    }
}
