// Stand-in for the engine's scene management: SceneManager and Scene (loads happen at the end of the frame).
namespace UnityEngine.SceneManagement;

public readonly struct Scene
{
    internal Scene(string name, int buildIndex)
    {
        this.name = name;
        this.buildIndex = buildIndex;
    }

    public string name { get; }
    public int buildIndex { get; }
}

public static class SceneManager
{
    public static Scene GetActiveScene() => Engine.Active;

    public static void LoadScene(string sceneName) => Request(Engine.Scenes.FindIndex(s => s.name == sceneName), sceneName);
    public static void LoadScene(int sceneBuildIndex) => Request(sceneBuildIndex, "#" + sceneBuildIndex);
    public static AsyncOperation LoadSceneAsync(string sceneName) => Request(Engine.Scenes.FindIndex(s => s.name == sceneName), sceneName);
    public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => Request(sceneBuildIndex, "#" + sceneBuildIndex);

    private static AsyncOperation Request(int index, string what)
    {
        if (index < 0 || index >= Engine.Scenes.Count)
        {
            Debug.LogError($"Scene '{what}' couldn't be loaded because it has not been added to the build settings.");
            return null;
        }
        Engine.Pending = index;
        Engine.PendingOp = new AsyncOperation();
        return Engine.PendingOp;
    }
}
