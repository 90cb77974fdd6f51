using UnityEngine;

/// <summary>
/// Shows and hides a panel.
/// </summary>
public class PanelTransitions : MonoBehaviour {
    public void Enable() {
        gameObject.SetActive(true);
    }

    public void Disable() {
        gameObject.SetActive(false);
    }
}
