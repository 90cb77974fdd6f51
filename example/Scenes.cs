using System;
using DevMode;
using DiscordPresence;
using DranoNex;
using Neutron;
using Obvitor;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Example;

/// <summary>
/// The scenes of the game, built in code in build order: each holds the objects its scripts look up,
/// tag or are handed through public fields, and a button for each public handler.
/// </summary>
public static class Scenes {
    public static readonly string[] Names = {
        "Mainmenu", "NeutronMap", "NeutronLevel", "Error", "Danger", "Login", "Register", "TalmeroAccount",
        "EnablePremium", "DevMenu", "AppInfo", "ResourceViewer", "Settings", "CustomNeutronLevel", "Customize",
        "Scoreboard"
    };

    public static void Register() {
        EngineHost.ClearScenes();
        Action[] builders = {
            Mainmenu, NeutronMap, NeutronLevel, Error, Danger, Login, RegisterScene, TalmeroAccount, EnablePremium,
            DevMenuScene, AppInfo, ResourceViewerScene, Settings, CustomNeutronLevel, Customize, Scoreboard
        };
        for (var i = 0; i < Names.Length; i++) EngineHost.RegisterScene(Names[i], builders[i]);
    }

    // ---- building blocks ----

    private static GameObject Go(string name, GameObject parent = null, bool active = true) {
        var go = new GameObject(name);
        if (parent != null) go.transform.parent = parent.transform;
        if (!active) go.SetActive(false);
        return go;
    }

    private static GameObject Canvas() {
        var go = Go("Canvas");
        go.AddComponent<Canvas>();
        return go;
    }

    /// <summary>A TMP label; translated when its text is one of the translation sources.</summary>
    private static TMP_Text Label(GameObject parent, string name, string text, bool translate = true, bool active = true) {
        var go = Go(name, parent, active);
        var t = go.AddComponent<TMP_Text>();
        t.text = text;
        if (translate) go.AddComponent<TmpTextTranslator>();
        return t;
    }

    /// <summary>A legacy UI label with its TextTranslator (the settings and app info screens).</summary>
    private static Text LegacyLabel(GameObject parent, string name, string text) {
        var go = Go(name, parent);
        var t = go.AddComponent<Text>();
        t.text = text;
        go.AddComponent<TextTranslator>();
        return t;
    }

    /// <summary>An image with a button and its label as child "Text"; onClick is the persistent listener.</summary>
    private static Button Btn(GameObject parent, string name, string label, UnityAction onClick = null, bool legacy = false) {
        var go = Go(name, parent);
        go.AddComponent<Image>();
        var b = go.AddComponent<Button>();
        if (label != null) {
            if (legacy) LegacyLabel(go, "Text", label);
            else Label(go, "Text", label);
        }
        if (onClick != null) b.onClick.AddListener(onClick);
        return b;
    }

    private static TMP_InputField TmpField(GameObject parent, string name, string placeholder = null) {
        var go = Go(name, parent);
        go.AddComponent<Image>();
        var f = go.AddComponent<TMP_InputField>();
        if (placeholder != null) Label(go, "Placeholder", placeholder);
        return f;
    }

    private static InputField Field(GameObject parent, string name) {
        var go = Go(name, parent);
        go.AddComponent<Image>();
        return go.AddComponent<InputField>();
    }

    private static Image Img(GameObject parent, string name, Sprite sprite = null) {
        var i = Go(name, parent).AddComponent<Image>();
        if (sprite != null) i.sprite = sprite;
        return i;
    }

    private static void Coins(GameObject canvas) {
        var go = Go("Coins", canvas);
        Label(go, "Text", "O", false);
        go.AddComponent<Coins>();
    }

    private static void Back(int scene) => Go("AnyCanvasReturn").AddComponent<AnyCanvasReturn>().sceneToLoad = scene;

    private static GameObject Prefab(GameObject go) => EngineHost.Prefab(go);

    private static Sprite Full => Resources.Load<Sprite>("Stars/full");
    private static Sprite Empty => Resources.Load<Sprite>("Stars/empty");

    // ---- 0 ----
    private static void Mainmenu() {
        var canvas = Canvas();
        var bg = Go("BackgroundImage", canvas);
        bg.AddComponent<BackgroundImage>().background = bg.AddComponent<Image>();
        var logo = Go("TetraSwapMaterialLogo", canvas);
        var logoImage = logo.AddComponent<Image>();
        logoImage.material = new Material(logoImage.material);
        logo.AddComponent<TetraSwapMaterialLogo>();
        logo.AddComponent<LogoClip>();
        Btn(canvas, "EasterEgg", null).gameObject.AddComponent<EasterEgg>();
        Coins(canvas);

        Btn(canvas, "Play", "Play").gameObject.AddComponent<PlayButton>().mode = NeutronFlecheMap.LevelsMode.Campagne;
        Btn(canvas, "PremiumLevels", "Premium levels").gameObject.AddComponent<PlayButton>().mode =
            NeutronFlecheMap.LevelsMode.PremiumDaily;
        Btn(canvas, "DailyLevel", "Daily level").gameObject.AddComponent<PlayButton>().dailyLevel = true;
        Btn(canvas, "Customize", "Customize", () => SceneManager.LoadScene("Customize"));
        Btn(canvas, "Login", "Login", () => SceneManager.LoadScene("Login"));
        Btn(canvas, "Account", "Account", () => SceneManager.LoadScene(7));
        Btn(canvas, "Scoreboard", "Scoreboard", () => SceneManager.LoadScene("Scoreboard"));

        var devMenu = Btn(canvas, "DevMenu", "Developer menu");
        Go("MainMenuDevMode", canvas).AddComponent<MainMenuDevMode>().button = devMenu;
        var devEnable = Btn(canvas, "DevModeEnableButton", null);
        Label(devEnable.gameObject, "Text", "v" + Application.version, false);
        devEnable.gameObject.AddComponent<DevModeEnableButton>();

        var panel = Go("UpdatePanel");
        panel.AddComponent<Image>();
        Label(panel, "Text", "Update available");
        Btn(panel, "UPDATE", "UPDATE");
        Btn(panel, "IGNORE", "IGNORE");
        Go("AutoUpdate").AddComponent<AutoUpdate>().updatePrefab = Prefab(panel);

        Go("AdManager").AddComponent<AdManager>();
        var presence = Go("PresenceManager");
        presence.AddComponent<PresenceManager>();
        Go("Instantinater").AddComponent<Instantinater>().prefab = Prefab(presence);
    }

    // ---- 1 ----
    private static void NeutronMap() {
        var canvas = Canvas();
        var buttons = new NeutronLevelButton[16];
        for (var i = 0; i < buttons.Length; i++) {
            var b = Go($"Level{i + 1}", canvas);
            b.AddComponent<Image>();
            b.AddComponent<Button>();
            b.AddComponent<CanvasGroup>();
            Label(b, "Text", (i + 1).ToString(), false);
            for (var s = 1; s <= 3; s++) Img(b, $"Star{s}", Empty);
            buttons[i] = b.AddComponent<NeutronLevelButton>();
        }
        Arrow(canvas, "Gauche", NeutronFlecheMap.Direction.Gauche, Array.Empty<NeutronLevelButton>());
        Arrow(canvas, "Droite", NeutronFlecheMap.Direction.Droite, buttons);
        Coins(canvas);
        Back(0);
    }

    private static void Arrow(GameObject canvas, string name, NeutronFlecheMap.Direction dir, NeutronLevelButton[] levels) {
        var a = Btn(canvas, name, null).gameObject.AddComponent<NeutronFlecheMap>();
        a.direction = dir;
        a.levelsButtons = levels;
    }

    // ---- 2 ----
    private static void NeutronLevel() {
        var camGo = Go("Main Camera");
        camGo.tag = "MainCamera";
        var cam = camGo.AddComponent<Camera>();
        cam.orthographicSize = 500;
        var cam2 = Go("SecondCamera").AddComponent<Camera>();

        var glow = Go("Lueur");
        glow.AddComponent<SpriteRenderer>();
        Prefab(glow);
        var box = Go("Case");
        box.tag = "Case";
        box.AddComponent<SpriteRenderer>();
        var gray = Go("Gris");
        gray.AddComponent<SpriteRenderer>();
        gray.AddComponent<NeutronGrayChip>().leueurPrefab = glow;
        var chip = Go("Jeton");
        chip.AddComponent<SpriteRenderer>();
        chip.AddComponent<NeutronChip>().leueurPrefab = glow;

        var canvas = Canvas();
        var levelText = Label(canvas, "LevelText", "", false);
        levelText.gameObject.tag = "LevelText";
        var skip = Btn(canvas, "Skip", "Skip");
        var star = Btn(canvas, "StarButton", null);
        var switchGray = Btn(canvas, "SwitchGray", null);
        var zoom = Btn(canvas, "Zoom", null);
        var up = Btn(canvas, "UpGray", null);
        var down = Btn(canvas, "DownGray", null);
        var blind = Go("Blindness", canvas, false);
        blind.AddComponent<Image>();
        var tutoParent = Go("Tutorials", canvas);
        var pause = Go("PausePanel", canvas);
        pause.tag = "PausePanel";
        Label(pause, "Text", "Pause");
        var spinner = Go("SpinnerPanel", canvas);
        spinner.tag = "SpinnerPanel";
        spinner.AddComponent<Image>();

        var win = Go("WinPanel", canvas, false);
        win.AddComponent<PanelTransitions>();
        foreach (var n in new[] { "Time", "Moves", "Score", "CoinsText", "BestScore" }) Label(win, n, "");
        Img(win, "Star1", Full);
        Img(win, "Star2", Empty);
        Img(win, "Star3", Empty);
        var next = Btn(win, "NextLevel", "Next level");

        var tutorials = new GameObject[5];
        for (var i = 0; i < 5; i++) {
            var t = Go($"Tutorial{i + 1}");
            t.AddComponent<Image>();
            t.AddComponent<Button>();
            t.AddComponent<Tutorial>();
            Label(t, "Text", i == 0 ? "Swap the chips next to the gray one until each stands on its colour"
                : $"Tutorial {i + 1}", false);
            tutorials[i] = Prefab(t);
        }

        var m = Go("NeutronLevelManager").AddComponent<NeutronLevelManager>();
        m.transform.position = new Vector3(0, 0, -2); // where the camera looks at the first layer from
        m.casePrefab = Prefab(box);
        m.cam = cam;
        m.secondCam = cam2;
        m.grisPrefab = Prefab(gray);
        m.jetonPrefab = Prefab(chip);
        m.winPanel = win;
        m.blindnessObjects = blind;
        m.nextLevelButton = next;
        m.skipButton = skip.gameObject;
        m.starButton = star.gameObject.AddComponent<StarButton>();
        m.switchGrayButton = switchGray;
        m.zoomButton = zoom;
        m.upGray = up;
        m.downGray = down;
        m.swapSound = Resources.Load<AudioClip>("Musics/0");
        m.tutoParent = tutoParent;
        m.tutorialsPrefabs = tutorials;
        Go("Timer").AddComponent<Timer>();
        Go("AdManager").AddComponent<AdManager>();
        Back(1);
    }

    // ---- 3, 4 ----
    private static void Error() {
        var canvas = Canvas();
        Label(canvas, "Title", "Error");
        Label(canvas, "ErrorText", "", false).gameObject.AddComponent<ErrorText>();
        Back(0);
    }

    private static void Danger() {
        var canvas = Canvas();
        Label(canvas, "Title", "Error");
        Go("Danger").AddComponent<BetterPlayerPrefs.Danger>();
    }

    // ---- 5 to 8: the account ----
    private static void Login() {
        var canvas = Canvas();
        Label(canvas, "Title", "Login");
        var page = Go("LoginPage", canvas).AddComponent<LoginPage>();
        page.username = TmpField(canvas, "Username", "Username");
        page.password = TmpField(canvas, "Password", "Password");
        page.falsePasswordText = Label(canvas, "WrongPassword", "Wrong password", active: false).gameObject;
        Btn(canvas, "Login", "Login", page.Login);
        Btn(canvas, "Register", "Register", page.LoadRegisterScene);
        Back(0);
    }

    private static void RegisterScene() {
        var canvas = Canvas();
        Label(canvas, "Title", "Register");
        var page = Go("RegisterPage", canvas).AddComponent<RegisterPage>();
        page.username = TmpField(canvas, "Username", "Username");
        page.email = TmpField(canvas, "Email", "Email");
        page.password = TmpField(canvas, "Password", "Password");
        page.errorText = Label(canvas, "ErrorText", "Error", active: false).gameObject;
        Btn(canvas, "Register", "Register", page.Register);
        Back(5);
    }

    private static void TalmeroAccount() {
        var canvas = Canvas();
        Label(canvas, "Title", "Account");
        var acc = Go("TalmeroAccountCanvas", canvas).AddComponent<TalmeroAccountCanvas>();
        acc.pseudo = Label(canvas, "Pseudo", "", false);
        acc.avatar = Img(canvas, "Avatar");
        acc.giftField = TmpField(canvas, "GiftCode");
        acc.giftButton = Btn(canvas, "UseGiftCard", "Use gift card");
        acc.errorText = Label(canvas, "ErrorText", "");
        acc.premiumButton = Btn(canvas, "Premium", "Enable premium", acc.Premium);
        Btn(canvas, "Disconnect", "Disconnect", acc.Disconnect);
        Btn(canvas, "ManageAccount", "Manage account", acc.ManageAccount);
        Back(0);
    }

    private static void EnablePremium() {
        var canvas = Canvas();
        Label(canvas, "Title", "Enable premium");
        var page = Go("EnablePremiumCanvas", canvas).AddComponent<EnablePremiumCanvas>();
        page.premiumCode = TmpField(canvas, "Code");
        page.incorrectCode = Label(canvas, "IncorrectCode", "Incorrect code", active: false);
        Btn(canvas, "EnableCode", "Enable premium", page.EnableCode);
        Btn(canvas, "GetCode", "Get a code", page.GetCode);
        Back(7);
    }

    // ---- 9 to 13: the developer screens ----
    private static void DevMenuScene() {
        var canvas = Canvas();
        Label(canvas, "Title", "Developer menu");
        var menu = Go("DevMenu", canvas).AddComponent<DevMenu>();
        Btn(canvas, "CustomNeutron", "Custom level", menu.CustomNeutron);
        Btn(canvas, "AppInfo", "App info", menu.AppInfo);
        Btn(canvas, "ResourceViewer", "Resource viewer", menu.ResourceViewer);
        Btn(canvas, "Settings", "Settings", menu.Settings);
        Back(0);
    }

    private static void AppInfo() {
        var canvas = Canvas();
        Label(canvas, "Title", "App info");
        Go("AppInfoText", canvas).AddComponent<Text>().gameObject.AddComponent<AppInfoText>();
        Back(9);
    }

    private static void ResourceViewerScene() {
        var canvas = Canvas();
        Label(canvas, "Title", "Resource viewer");
        var field = Field(canvas, "Path");
        var target = Img(canvas, "Target");
        var viewer = Btn(canvas, "Load", "Load").gameObject.AddComponent<ResourceViewer>();
        viewer.path = field;
        viewer.target = target;
        Back(9);
    }

    private static void Settings() {
        var canvas = Canvas();
        LegacyLabel(canvas, "Title", "Settings");
        Api<ChangeAccountApi>(canvas, "ChangeAccountApi").inputField = Field(canvas, "AccountApiUrl");
        Api<ChangeTetraSwapApi>(canvas, "ChangeTetraSwapApi").inputField = Field(canvas, "TetraSwapApiUrl");
        Api<ChangeBppSyncWs>(canvas, "ChangeBppSyncWs").inputField = Field(canvas, "BppSyncWsUrl");

        LegacyLabel(canvas, "Language", "Language");
        var group = Go("Languages", canvas).AddComponent<RadioButtonsParent>();
        string[] names = { "English", "French", "Arabic", "German", "Spanish" };
        var radios = new RadioButton[names.Length];
        var buttons = new Button[names.Length];
        for (var i = 0; i < names.Length; i++) {
            buttons[i] = Btn(group.gameObject, names[i], names[i], legacy: true);
            buttons[i].GetComponent<Image>().sprite = Empty;
            radios[i] = buttons[i].gameObject.AddComponent<RadioButton>();
            radios[i].buttons = buttons;
            radios[i].on = Full;
            radios[i].off = Empty;
        }
        group.childs = radios;
        Go("LanguageChanger", canvas).AddComponent<LanguageChanger>().lang = group;
        Back(9);
    }

    private static T Api<T>(GameObject canvas, string name) where T : Component =>
        Btn(canvas, name, "Save", legacy: true).gameObject.AddComponent<T>();

    private static void CustomNeutronLevel() {
        var canvas = Canvas();
        Label(canvas, "Title", "Custom level");
        var field = Field(canvas, "Json");
        Btn(canvas, "Load", "Load").gameObject.AddComponent<NeutronJSONCLbutton>().inputField = field;
        Back(9);
    }

    // ---- 14, 15 ----
    private static void Customize() {
        var canvas = Canvas();
        Label(canvas, "Title", "Customize");
        Coins(canvas);
        var popup = Go("NotEnoughCoins", canvas, false);
        popup.AddComponent<Image>();
        Label(popup, "Text", "Not enough coins");
        var player = Go("MusicPlayer").AddComponent<AudioSource>();

        var skins = Carousel<ObvitorSkinElement>(canvas, "Skins", e => e.vousEtesPauvre = popup);
        foreach (var dir in new[] { ObvitorSkinArrow.Direction.Right, ObvitorSkinArrow.Direction.Left }) {
            var a = Btn(skins[4], dir + "Arrow", null).gameObject.AddComponent<ObvitorSkinArrow>();
            a.direction = dir;
            (a.left, a.main, a.right, a.sec) = (Slot(skins, 0), Slot(skins, 1), Slot(skins, 2), Slot(skins, 3));
        }
        var musics = Carousel<ObvitorMusicElement>(canvas, "Musics", e => {
            e.vousEtesPauvre = popup;
            e.musicPlayer = player;
        });
        foreach (var dir in new[] { ObvitorMusicArrow.Direction.Right, ObvitorMusicArrow.Direction.Left }) {
            var a = Btn(musics[4], dir + "Arrow", null).gameObject.AddComponent<ObvitorMusicArrow>();
            a.direction = dir;
            (a.left, a.main, a.right, a.sec) = (Slot(musics, 0), Slot(musics, 1), Slot(musics, 2), Slot(musics, 3));
        }
        Back(0);
    }

    private static CanvasGroup Slot(GameObject[] c, int i) => c[i].GetComponent<CanvasGroup>();

    /// <summary>Four slots (Left, Main, Right and the hidden Sec) under a holder, which is returned last.</summary>
    private static GameObject[] Carousel<T>(GameObject canvas, string name, Action<T> setup) where T : Component {
        var holder = Go(name, canvas);
        string[] slots = { "Left", "Main", "Right", "Sec" };
        var result = new GameObject[5];
        for (var i = 0; i < 4; i++) {
            var s = Go(slots[i], holder, i != 3);
            s.GetComponent<RectTransform>().anchoredPosition = new Vector2((i - 1) * 160, i == 1 ? 0 : -150);
            s.AddComponent<CanvasGroup>();
            s.AddComponent<Image>();
            s.AddComponent<Button>();
            setup(s.AddComponent<T>());
            Label(s, "Text", "");
            Go("Skinimage", s).AddComponent<Image>().gameObject.AddComponent<Button>();
            result[i] = s;
        }
        result[4] = holder;
        return result;
    }

    private static void Scoreboard() {
        var canvas = Canvas();
        Label(canvas, "Title", "Scoreboard");
        var board = Go("ScoreboardCanvas", canvas).AddComponent<ScoreboardCanvas>();
        board.levelScores = Label(canvas, "LevelScores", "", false);
        board.userScores = Label(canvas, "UserScores", "", false);
        Back(0);
    }
}

/// <summary>The logo's animation clip: drives TetraSwapMaterialLogo.x, a loop of ten seconds.</summary>
public class LogoClip : MonoBehaviour {
    private void Update() => GetComponent<TetraSwapMaterialLogo>().x = Time.time / 10f % 1f;
}
