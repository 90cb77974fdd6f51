using BetterPlayerPrefs;
using UnityEngine;
using Xunit;

// The engine's state is static, as in the engine, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    internal static class Fresh
    {
        /// <summary>An empty engine and empty prefs; the given scenes registered.</summary>
        public static void Engine(params string[] emptyScenes)
        {
            EngineHost.Reset();
            EngineHost.ClearScenes();
            foreach (var name in emptyScenes) EngineHost.RegisterScene(name, () => { });
            PlayerPrefs.DeleteAll();
            Prefs.IsActive = true;
        }
    }
}
