using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BetterPlayerPrefs;
using DranoNex;
using Example;
using Neutron;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Game.Tests;
using static Game.Tests.Ui;
using Object = UnityEngine.Object;

/// <summary>
/// The scenes of example/ played through the engine stand-in: the map, a level, the shop, the
/// settings and the developer screens.
/// </summary>
public class ExampleTests {
    public ExampleTests() => Fresh.Engine();

    // ---- helpers ----

    private static float Alpha(string path) => Find(path).GetComponent<Image>().color.a;
    private static Sprite ImageSprite(string path) => Find(path).GetComponent<Image>().sprite;

    internal static void StartLevel(int index) {
        NeutronLevelManager.SetNextlevel(NeutronCampagne.Levels[index], index);
        Load("NeutronLevel");
        foreach (Transform t in Find("Canvas/Tutorials").transform) t.GetComponent<Button>().onClick.Invoke();
        Frames();
        Assert.True(Timer.IsCounting);
    }

    private static (int x, int y) Cell(Vector3 p) => ((int)Math.Round(p.x / 100), (int)Math.Round(-p.y / 100));
    private static Vector3 Gray => NeutronLevelManager.GrayChips[NeutronLevelManager.GrayToTrack].transform.position;
    private static NeutronChip ChipAt((int, int) cell) => Object.FindObjectsOfType<NeutronChip>().First(c => Cell(c.transform.position) == cell);

    /// <summary>Shortest list of cells whose chip slides into the gap, for a one-layer board with one gray.</summary>
    private static List<(int x, int y)> Solve() {
        var colour = GameObject.FindGameObjectsWithTag("Case").ToDictionary(c => Cell(c.transform.position),
            c => "#" + ColorUtility.ToHtmlStringRGB(c.GetComponent<SpriteRenderer>().color));
        var cells = colour.Keys.OrderBy(c => c).ToList();
        var palette = colour.Values.Distinct().ToList();
        var goal = cells.Select(c => (char)('a' + palette.IndexOf(colour[c]))).ToArray();
        var start = new string(cells.Select(c => Cell(Gray) == c ? '-'
            : (char)('a' + palette.IndexOf(ChipAt(c).colorToTrack))).ToArray());
        var from = new Dictionary<string, (string, int)> { [start] = (null, -1) };
        var queue = new Queue<string>(new[] { start });
        while (queue.Count > 0) {
            var s = queue.Dequeue();
            if (s.Select((ch, i) => ch == '-' || ch == goal[i]).All(b => b)) {
                var path = new List<(int, int)>();
                for (var k = s; from[k].Item1 != null; k = from[k].Item1) path.Insert(0, cells[from[k].Item2]);
                return path;
            }
            var g = s.IndexOf('-');
            for (var j = 0; j < cells.Count; j++) {
                if (Math.Abs(cells[j].x - cells[g].x) + Math.Abs(cells[j].y - cells[g].y) != 1) continue;
                var next = s.ToCharArray();
                (next[g], next[j]) = (next[j], next[g]);
                var n = new string(next);
                if (from.TryAdd(n, (s, j))) queue.Enqueue(n);
            }
        }
        throw new InvalidOperationException("no solution");
    }

    /// <summary>Plays the solution by arrow keys (pointing from the gap to the chip) or by taps on the chips.</summary>
    internal static int Play(bool taps) {
        var moves = Solve();
        foreach (var cell in moves) {
            var gray = Gray;
            var chip = ChipAt(cell);
            var p = chip.transform.position;
            if (taps) Tap(p);
            else Key(p.x < gray.x ? KeyCode.LeftArrow : p.x > gray.x ? KeyCode.RightArrow : p.y > gray.y ? KeyCode.UpArrow : KeyCode.DownArrow);
            EngineHost.RunUntil(() => !NeutronChip.IsAnimating, 5);
            Assert.Equal(gray, chip.transform.position);
        }
        Frames();
        return moves.Count;
    }

    private static void AssertWon(int moves, int index) {
        var level = NeutronLevelManager.GetCurrentLevel();
        Assert.True(Find("Canvas/WinPanel").activeSelf);
        float temps = level.TimeForTwoStars;
        var score = (int)(-200 / (temps * 5) * Timer.Temps + 200 + 1) * (((int)(temps * 4) - moves) / 20);
        var coins = Convert.ToInt32(score / 200.0 * level.CoinsCoefficient * 1.15);
        Assert.Equal(moves, NeutronLevelManager.Moves);
        Assert.Equal("Moves : " + moves, Tmp("Canvas/WinPanel/Moves"));
        Assert.Equal($"Score : {score}", Tmp("Canvas/WinPanel/Score"));
        Assert.Equal($"+ {coins} Coins !", Tmp("Canvas/WinPanel/CoinsText"));
        Assert.Equal(coins, Prefs.Get<int>("Coins"));
        var stars = moves <= level.MovesForThreeStars && Timer.Temps <= level.TimeForThreeStars ? 3 : 2;
        Assert.Equal(stars, Prefs.Get<int>("stars-" + (index == -1 ? level.Name : index.ToString())));
        Assert.Equal(stars == 3 ? TextureCache.Current.etoilePleine : TextureCache.Current.etoileVide, ImageSprite("Canvas/WinPanel/Star3"));
        Assert.Contains(Prefs.Get("cache_toPushToScoreboard", new List<ApiClient.ScoreBoardElement>(), true),
            e => e.Level == level.Name && e.Score == score && e.Stars == stars);
    }

    // ---- the map ----

    [Fact]
    public void Map_PageArrowsShownAndHiddenWithSeventeenLevels() {
        Assert.Equal(17, NeutronCampagne.Levels.Length);
        Load("NeutronMap");
        Assert.Equal((1f, 0f), (Alpha("Canvas/Droite"), Alpha("Canvas/Gauche")));
        Click("Canvas/Droite");
        Assert.Equal(1, NeutronLevelButton.CurrentPage);
        Assert.Equal((0f, 1f), (Alpha("Canvas/Droite"), Alpha("Canvas/Gauche")));
        Assert.Equal("17", Tmp("Canvas/Level1/Text"));
        Assert.Equal(0f, Find("Canvas/Level2").GetComponent<CanvasGroup>().alpha);
        Click("Canvas/Gauche");
        Assert.Equal("1", Tmp("Canvas/Level1/Text"));
        Assert.Equal((1f, 0f), (Alpha("Canvas/Droite"), Alpha("Canvas/Gauche")));
    }

    [Fact]
    public void Map_LockedLevelNotPlayable() {
        Load("NeutronMap");
        Assert.True(Find("Canvas/Level1").GetComponent<Button>().interactable);
        Assert.False(Find("Canvas/Level2").GetComponent<Button>().interactable);
    }

    [Fact]
    public void Map_ClearedLevelShowsItsStarsAndOpensTheNext() {
        Prefs.Set("stars-0", 2);
        Prefs.Set("isPlayable-1", 1);
        Load("NeutronMap");
        Assert.Equal(TextureCache.Current.etoilePleine, ImageSprite("Canvas/Level1/Star2"));
        Assert.Equal(TextureCache.Current.etoileVide, ImageSprite("Canvas/Level1/Star3"));
        Click("Canvas/Level2");
        Frames();
        Assert.Equal("NeutronLevel", Active);
        Assert.Equal("2", Tmp("Canvas/LevelText"));
    }

    // ---- a level ----

    [Fact]
    public void Level_WonByArrowKeysUnlocksTheNext() {
        StartLevel(0);
        AssertWon(Play(false), 0);
        Assert.Equal(1, Prefs.Get<int>("isPlayable-1"));
        Click("Canvas/WinPanel/NextLevel");
        Frames();
        Assert.Equal("2", Tmp("Canvas/LevelText"));
    }

    [Fact]
    public void Level_WonByTaps() {
        StartLevel(0);
        AssertWon(Play(true), 0);
    }

    [Fact]
    public void Level_MoveRefusedWhenNotNextToTheGray() {
        StartLevel(0);
        var far = Object.FindObjectsOfType<NeutronChip>().First(c => (c.transform.position - Gray).sqrMagnitude > 10001f);
        var before = far.transform.position;
        Tap(before);
        Assert.Equal(0, NeutronLevelManager.Moves);
        Assert.Equal(before, far.transform.position);
    }

    [Fact]
    public void Level_SwitchingGrays() {
        StartLevel(7);
        Assert.Equal(2, NeutronLevelManager.GrayChips.Count);
        Key(KeyCode.Tab);
        Assert.Equal((1, 1), (NeutronLevelManager.GrayToTrack, NeutronLevelManager.Moves));
        Click("Canvas/SwitchGray");
        Assert.Equal((0, 2), (NeutronLevelManager.GrayToTrack, NeutronLevelManager.Moves));
        Tap(NeutronLevelManager.GrayChips[1].transform.position);
        Assert.Equal((1, 3), (NeutronLevelManager.GrayToTrack, NeutronLevelManager.Moves));
        Assert.True(NeutronLevelManager.GrayChips[1].transform.GetChild(0).gameObject.activeSelf);
        Assert.False(NeutronLevelManager.GrayChips[0].transform.GetChild(0).gameObject.activeSelf);
    }

    [Fact]
    public void Level_GrayGoesDownAndUpALayer() {
        StartLevel(4);
        Assert.False(Find("Canvas/UpGray").activeSelf);
        Click("Canvas/DownGray");
        Assert.Equal(99f, Gray.z);
        Assert.Equal(98f, Camera.main.transform.position.z);
        Assert.True(Find("Canvas/UpGray").activeSelf);
        Key(KeyCode.PageUp);
        Assert.Equal(-1f, Gray.z);
        Key(KeyCode.PageDown);
        Assert.Equal(99f, Gray.z);
    }

    [Fact]
    public void Level_SmokeFollowsTheGray() {
        StartLevel(5);
        Assert.True(Find("Canvas/Blindness").activeSelf);
        Assert.Null(Find("Canvas/Zoom"));
        Assert.Null(Find("Canvas/StarButton"));
        Assert.Equal(500f, Camera.main.orthographicSize);
        Assert.Equal((Gray.x, Gray.y), (Camera.main.transform.position.x, Camera.main.transform.position.y));
    }

    [Fact]
    public void Level_GrayTrackingZoomsOutAndStarsFreeAnyChip() {
        StartLevel(8);
        Assert.Equal(Gray.y, Camera.main.transform.position.y);
        var size = Camera.main.orthographicSize;
        Click("Canvas/Zoom");
        EngineHost.RunFor(0.5f);
        Assert.True(Camera.main.orthographicSize > size);
        Click("Canvas/Zoom");
        EngineHost.RunFor(0.5f);
        Assert.Equal(size, Camera.main.orthographicSize, 1);

        Click("Canvas/StarButton");
        EngineHost.RunFor(0.5f);
        Assert.Equal(3, NeutronChip.MovesWithStars);
        Assert.Equal(2, Prefs.Get<int>("total-stars"));
        var far = Object.FindObjectsOfType<NeutronChip>().First(c => (c.transform.position - Gray).sqrMagnitude > 20001f);
        var gray = Gray;
        Tap(far.transform.position);
        EngineHost.RunUntil(() => !NeutronChip.IsAnimating, 5);
        Assert.Equal(gray, far.transform.position);
        Assert.Equal(2, NeutronChip.MovesWithStars);

        StartLevel(5);
        Assert.Equal(0, NeutronChip.MovesWithStars);
    }

    // ---- the shop ----

    private static GameObject PriceSlot(string carousel) =>
        new[] { "Left", "Main", "Right" }.Select(s => Find($"Canvas/{carousel}/{s}")).First(s => s.transform.Find2("Text") == "100");

    [Fact]
    public void Customize_BuysASkinAndAMusic() {
        Prefs.Set("Coins", 200);
        Load("Customize");
        var skin = PriceSlot("Skins");
        Click($"Canvas/Skins/{skin.name}");
        Assert.Equal("Enabled", skin.transform.Find2("Text"));
        Assert.NotEqual(0, Prefs.Get<int>("ActualSkin"));
        var music = PriceSlot("Musics");
        Click($"Canvas/Musics/{music.name}");
        Assert.Equal("Enabled", music.transform.Find2("Text"));
        Assert.Equal(0, Prefs.Get<int>("Coins"));
        Assert.Equal("O", Tmp("Canvas/Coins/Text"));
        Assert.False(Find("Canvas/NotEnoughCoins").activeSelf);
    }

    [Fact]
    public void Customize_ArrowTurnsTheCarousel() {
        Load("Customize");
        Click("Canvas/Skins/RightArrow");
        EngineHost.RunFor(0.6f);
        Assert.False(Find("Canvas/Skins/Left").activeSelf);
        Assert.True(Find("Canvas/Skins/Sec").activeSelf);
        Assert.Same(TextureCache.Current.skins[0]['r'], ImageSprite("Canvas/Skins/Sec/Skinimage"));
        Assert.True(Find("Canvas/Skins/Right").transform.localScale.x > Find("Canvas/Skins/Main").transform.localScale.x);
    }

    [Fact]
    public void Customize_NotEnoughCoinsPopup() {
        Prefs.Set("Coins", 50);
        Load("Customize");
        Click($"Canvas/Skins/{PriceSlot("Skins").name}");
        Assert.True(Find("Canvas/NotEnoughCoins").activeSelf);
        Assert.Equal(50, Prefs.Get<int>("Coins"));
        Assert.Equal(0, Prefs.Get<int>("ActualSkin"));
    }

    // ---- settings and developer screens ----

    [Fact]
    public void Settings_LanguageSavedAndLabelsTranslated() {
        Load("Settings");
        Click("Canvas/Languages/French");
        Frames();
        Assert.Equal("french", Prefs.Get("Language", "", true));
        var title = Find("Canvas/Title").GetComponent<Text>().text;
        Assert.NotEqual("Settings", title);
        Assert.Equal(Translator.Current.Translate("Settings"), title);
        Assert.Equal(Resources.Load<Sprite>("Stars/full").name, ImageSprite("Canvas/Languages/French").name);
        Load("Customize");
        Assert.Equal("Activé", Find("Canvas/Skins/Main").transform.Find2("Text"));
    }

    [Fact]
    public void Settings_ApiAddressesSavedAndBlankIgnored() {
        Load("Settings");
        Assert.Equal(ApiClient.ApiInfo.TetraSwapUrl, Find("Canvas/TetraSwapApiUrl").GetComponent<InputField>().text);
        Find("Canvas/AccountApiUrl").GetComponent<InputField>().text = "http://127.0.0.1:7001";
        Find("Canvas/TetraSwapApiUrl").GetComponent<InputField>().text = "http://127.0.0.1:7002";
        Find("Canvas/BppSyncWsUrl").GetComponent<InputField>().text = "";
        Click("Canvas/ChangeAccountApi");
        Click("Canvas/ChangeTetraSwapApi");
        Click("Canvas/ChangeBppSyncWs");
        Assert.Equal(("http://127.0.0.1:7001", "http://127.0.0.1:7002"), (ApiClient.ApiInfo.TalmeroAccountUrl, ApiClient.ApiInfo.TetraSwapUrl));
        Assert.Equal("ws://node1.service.example:22001", ApiClient.ApiInfo.BppSyncUrl);
    }

    [Fact]
    public void DevMode_FifteenPressesToggleIt() {
        Load("Mainmenu");
        Assert.False(Find("Canvas/DevMenu").activeSelf);
        for (var i = 0; i < 15; i++) Click("Canvas/DevModeEnableButton");
        Assert.True(Prefs.Get("DevMode", false, true));
        var sound = Find("Canvas/DevModeEnableButton").GetComponent<AudioSource>();
        Assert.True(sound.isPlaying && sound.clip == TextureCache.Current.musics[5]);
        Load("Mainmenu");
        Click("Canvas/DevMenu");
        Assert.Equal("DevMenu", Active);
        Load("Mainmenu");
        for (var i = 0; i < 15; i++) Click("Canvas/DevModeEnableButton");
        Assert.False(Prefs.Get("DevMode", false, true));
    }

    [Fact]
    public void DevMode_CustomLevelFromJsonPlayed() {
        Load("CustomNeutronLevel");
        Find("Canvas/Json").GetComponent<InputField>().text = Resources.Load<TextAsset>("NeutronData/Level1").text;
        Click("Canvas/Load");
        Assert.Equal("NeutronLevel", Active);
        Assert.Equal("Test", Tmp("Canvas/LevelText"));
        Assert.True(Timer.IsCounting);
        AssertWon(Play(false), -1);
        Assert.Equal(0, Prefs.Get<int>("Coins"));

        // A board of one colour has no wrong place to shuffle its chips to: it opens won.
        Load("CustomNeutronLevel");
        Find("Canvas/Json").GetComponent<InputField>().text = Resources.Load<TextAsset>("NeutronData/Level1").text.Replace("2]", "1]").Replace("[2", "[1");
        Assert.True(Task.Run(() => Click("Canvas/Load")).Wait(TimeSpan.FromSeconds(10)));
        Assert.Equal("NeutronLevel", Active);
        Assert.True(Find("Canvas/WinPanel").activeSelf);
    }

    [Fact]
    public void DevMode_BadJsonReturnsToMainMenu() {
        Load("CustomNeutronLevel");
        Find("Canvas/Json").GetComponent<InputField>().text = "{ not json";
        Click("Canvas/Load");
        Assert.Equal("Mainmenu", Active);
    }

    [Fact]
    public void DevMode_AppInfoCountsResources() {
        Load("AppInfo");
        var text = Find("Canvas/AppInfoText").GetComponent<Text>().text;
        var cache = TextureCache.Current;
        Assert.True(cache.skins.Length > 1 && cache.backgrounds.Length > 0 && cache.musics.Length > 1);
        Assert.Contains($"Skins count : {cache.skins.Length}\n", text);
        Assert.Contains($"Backgrounds count : {cache.backgrounds.Length}\n", text);
        Assert.Contains($"Musics count : {cache.musics.Length}\n", text);
    }

    [Fact]
    public void DevMode_ResourceViewerShowsASpriteAndKeepsItForAWrongPath() {
        Load("ResourceViewer");
        Find("Canvas/Path").GetComponent<InputField>().text = "Stars/full";
        Click("Canvas/Load");
        var shown = ImageSprite("Canvas/Target");
        Assert.NotNull(shown);
        Find("Canvas/Path").GetComponent<InputField>().text = "Stars/nothing";
        Click("Canvas/Load");
        Assert.Same(shown, ImageSprite("Canvas/Target"));
    }

    // ---- main menu and errors ----

    [Fact]
    public void Mainmenu_BackgroundFollowsThePrefAndTheLogoAnimates() {
        Prefs.Set("ActualBackground", 1);
        Load("Mainmenu");
        Assert.Same(TextureCache.Current.backgrounds[1], ImageSprite("Canvas/BackgroundImage"));
        var material = Find("Canvas/TetraSwapMaterialLogo").GetComponent<Image>().material;
        var hsla = Shader.PropertyToID("_HSLAAdjust");
        var before = material.GetVector(hsla);
        EngineHost.RunFor(0.2f);
        Assert.NotEqual(before, material.GetVector(hsla));
    }

    [Fact]
    public void EasterEgg_ThirdPressPlaysLevelX() {
        Load("Mainmenu");
        Click("Canvas/EasterEgg");
        Click("Canvas/EasterEgg");
        Assert.Equal("Mainmenu", Active);
        Click("Canvas/EasterEgg");
        Frames();
        Assert.Equal("NeutronLevel", Active);
        Assert.Equal("X", Tmp("Canvas/LevelText"));
    }

    [Fact]
    public void Error_TextShownAndEscapeGoesBack() {
        ErrorText.SetNextErrorText("Something broke");
        Load("Error");
        Assert.Equal("Something broke", Tmp("Canvas/ErrorText"));
        Key(KeyCode.Escape);
        Frames();
        Assert.Equal("Mainmenu", Active);
    }
}

internal static class TransformText {
    /// <summary>The TMP text of the named child.</summary>
    public static string Find2(this Transform t, string child) {
        foreach (Transform c in t)
            if (c.name == child) return c.GetComponent<TMP_Text>().text;
        return null;
    }
}
