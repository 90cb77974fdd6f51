using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Neutron;
using Newtonsoft.Json;

namespace DevMode
{
    public class NeutronJSONCLbutton: MonoBehaviour
    {
        public InputField inputField;

        private void Start()
        {
            GetComponent<Button>().onClick.AddListener(delegate
            {
                // Any exception, malformed JSON included, sends the player back to the main menu.
                try
                {
                    var level = JsonConvert.DeserializeObject<NeutronLevel>(inputField.text);
                    // Zero coin coefficient, suffixed name and fixed display name mark this as a
                    // custom test level.
                    level.CoinsCoefficient = 0;
                    level.Name += "-CUSTOM";
                    level.DisplayName = "Test";
                    NeutronLevelManager.SetNextlevel(level, -1);
                    SceneManager.LoadScene("NeutronLevel");
                }
                catch
                {
                    SceneManager.LoadScene("Mainmenu");
                }
            });
        }
    }
}
