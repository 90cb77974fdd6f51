using Newtonsoft.Json;
using Neutron;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class EasterEgg : MonoBehaviour {
    /// <summary>
    /// The count never resets, so only the third press loads the level; later presses do nothing.
    /// </summary>
    private int _index;
    
    private void Start() {
        GetComponent<Button>().onClick.AddListener(() => {
            _index++;
            if (_index == 3) {
                // Nothing happens when the resource is missing or is not a TextAsset.
                if (Resources.Load("NeutronData/LevelX") as TextAsset is {} text) {
                    var level = JsonConvert.DeserializeObject<NeutronLevel>(text.text);
                    // Passes -1 as the level number.
                    NeutronLevelManager.SetNextlevel(level, -1);
                    SceneManager.LoadSceneAsync("NeutronLevel");
                }
            }
        });
    }
}
