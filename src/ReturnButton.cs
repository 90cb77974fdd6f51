using UnityEngine;

/// <summary>
/// The back key (Escape, or the Android back button) asks the current screen to go back.
/// </summary>
public static class ReturnButton {
    public static bool HasToPause => Input.GetKeyDown(KeyCode.Escape);
}
