using TMPro;
using UnityEngine;

public class ErrorText : MonoBehaviour {
    private static string _errorText;

    /// <summary>
    /// The text is never cleared, so each later ErrorText shows the last message set.
    /// </summary>
    public static void SetNextErrorText(string text) {
        _errorText = text;
    }
    
    private void Start() {
        if (_errorText is not null) {
            GetComponent<TMP_Text>().text = _errorText;
        }
    }
}
