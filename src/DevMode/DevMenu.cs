using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace DevMode
{
    /// <summary>
    /// Button handlers. Each scene name must match a scene included in the build.
    /// </summary>
    public class DevMenu: MonoBehaviour
    {
        public void CustomNeutron() => SceneManager.LoadScene("CustomNeutronLevel");

        public void AppInfo() => SceneManager.LoadScene("AppInfo");
        
        public void ResourceViewer() => SceneManager.LoadScene("ResourceViewer");
        
        public void Settings() => SceneManager.LoadScene("Settings");
    }
}
