using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using BetterPlayerPrefs;
using ApiClient;

namespace DevMode
{
    [RequireComponent(typeof(Button))]
    public class ChangeTetraSwapApi : MonoBehaviour
    {
        public InputField inputField;

        private void Start()
        {
            // Starts with the address in use, so saving unedited text keeps it.
            inputField.text = ApiInfo.TetraSwapUrl;
            
            GetComponent<Button>().onClick.AddListener(delegate
            {
                // Blank input is ignored, so the stored address can never be emptied.
                if (inputField.text == "") return;
                
                Prefs.Set("TetraSwapUrl", inputField.text, true);
            });
        }
    }
}
