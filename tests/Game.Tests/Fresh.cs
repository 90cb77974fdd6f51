using System;
using System.Linq;
using System.Reflection;
using BetterPlayerPrefs;
using DiscordPresence;
using DranoNex;
using Neutron;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The engine's state is static, as in the engine, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>A new launch of the game for each test, and the player's hands.</summary>
    internal static class Fresh
    {
        private static readonly string[] FixedHosts = { "talmero.xyz", "download.talmero.xyz", "reports.example", "node1.service.example" };
        private static StandinServer _server;

        /// <summary>
        /// An empty engine, empty prefs and the once-a-launch guards cleared; the given empty scenes, or the
        /// example's. The fixed hosts point at a closed local port, so nothing reaches the network.
        /// </summary>
        public static void Engine(params string[] emptyScenes)
        {
            EngineHost.Reset();
            EngineHost.ClearScenes();
            if (emptyScenes.Length == 0) Example.Scenes.Register();
            foreach (var name in emptyScenes) EngineHost.RegisterScene(name, () => { });
            PlayerPrefs.DeleteAll();
            Prefs.IsActive = true;
            PointHostsAt(9);
            foreach (var (type, field) in new[] { (typeof(DataSync), "_started"), (typeof(AutoUpdate), "_checked"), (typeof(Instantinater), "_isLoaded") })
                type.GetField(field, BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, false);
            typeof(Prefs).GetField(nameof(Prefs.OnUpdateToServer), BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, null);
            AdManager.Current = null;
            Translator.Reload();
            NeutronLevelButton.CurrentPage = 0;
            NeutronFlecheMap.Mode = NeutronFlecheMap.LevelsMode.Campagne;
            NeutronChip.MovesWithStars = 0;
            NeutronLevelManager.IsPlaying = false;
            AnyCanvasReturn.Activated = true;
        }

        /// <summary>The servers' stand-in, started once on a free port; the fixed hosts point at it.</summary>
        public static StandinServer Server()
        {
            _server ??= StandinServer.Start(0, Application.version);
            PointHostsAt(_server.Port);
            return _server;
        }

        public static void PointHostsAt(int port) => Environment.SetEnvironmentVariable("STANDIN_HOSTS",
            string.Join(",", FixedHosts.Select(h => $"{h}=http://127.0.0.1:{port}")));
    }

    internal static class Ui
    {
        public static void Frames(int n = 3)
        {
            for (var i = 0; i < n; i++) EngineHost.Frame();
        }

        public static void Load(string scene)
        {
            SceneManager.LoadScene(scene);
            Frames();
        }

        public static string Active => SceneManager.GetActiveScene().name;
        public static GameObject Find(string path) => Example.Program.Find(path);
        public static string Tmp(string path) => Find(path).GetComponent<TMP_Text>().text;

        public static void Click(string path)
        {
            var button = Find(path).GetComponent<Button>();
            Assert.True(button.interactable && button.gameObject.activeInHierarchy, path);
            button.onClick.Invoke();
            Frames();
        }

        public static void Type(string path, string text) => Find(path).GetComponent<TMP_InputField>().text = text;

        public static void Key(KeyCode key)
        {
            Input.SetKey(key, true);
            EngineHost.Frame();
            Input.SetKey(key, false);
            Frames();
        }

        public static void Tap(Vector3 world)
        {
            Input.mousePosition = Camera.main.WorldToScreenPoint(world);
            Input.SetMouseButton(0, true);
            EngineHost.Frame();
            Input.SetMouseButton(0, false);
            Frames();
        }

        public static void Until(Func<bool> condition, float seconds = 15f) => Assert.True(EngineHost.RunUntil(condition, seconds));
    }
}
