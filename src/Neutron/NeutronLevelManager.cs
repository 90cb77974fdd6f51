/*
 * Loads and runs one Neutron puzzle level in a Unity scene. A caller hands over the level and its
 * campaign index through SetNextlevel before the scene loads, Awake checks the level, and
 * InitializeGame builds the board tiles and the gray and colored chips, shuffles the colored chips
 * in pairs, places the camera and wires the buttons. After that, Update handles choosing a gray
 * chip and moving it between layers, camera follow, zoom and the star-driven dezoom. Each frame it
 * also checks whether every chip is correct, and if so Win scores the run, saves progress and
 * queues a scoreboard entry. The static fields (level, GrayChips, GrayToTrack, Moves, IsPlaying)
 * are shared with other classes, and Awake resets them for each level.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DiscordPresence;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Neutron
{
    public class NeutronLevelManager : MonoBehaviour
    {
        /// <summary>
        /// Awake requires a level's MinimumVersion.Item2 to contain this name, or it sends the
        /// player to the Error scene.
        /// </summary>
        public const string KernelName = "Neutron";
        /// <summary>
        /// Awake compares this with MinimumVersion.Item1 and refuses a level that asks for a higher
        /// number, for example 17.
        /// </summary>
        public const int KernelVersion = 16;
        public const string KernelDisplayVersion = "Neutron 1.4";

        /// <summary>
        /// A map cell value n picks entry n-1 of this dictionary by enumeration position, so value
        /// 1 gives 'r' and value 10 gives 'd'. The char key picks the chip sprite from the skin.
        /// The hex value tints the tile and becomes the chip's colorToTrack, so two chips count as
        /// matching when their hex strings are equal.
        /// </summary>
        private static readonly ReadOnlyDictionary<char, string> ColorCodes = new ReadOnlyDictionary<char, string>(new Dictionary<char, string>
        {
            { 'r', "#FF0000" },
            { 'b', "#00B7FF" },
            { 'g', "#00FF00" },
            { 'y', "#FFFF00" },
            { 'p', "#FF00FF" },
            { 'o', "#FF6A00" },
            { 'm', "#6C00FF" },
            { 'c', "#663926" },
            { 'w', "#FFFFFF" },
            { 'd', "#000000" }
        });

        public GameObject casePrefab;
        public Camera cam;
        public Camera secondCam;
        public GameObject grisPrefab;
        public GameObject jetonPrefab;
        public GameObject winPanel;
        public GameObject blindnessObjects;
        public Button nextLevelButton;
        public GameObject skipButton;
        public StarButton starButton;
        public Button switchGrayButton;
        public Button zoomButton;
        public Button upGray;
        public Button downGray;
        public AudioClip swapSound;

        public GameObject tutoParent;
        public GameObject[] tutorialsPrefabs;

        /// <summary>
        /// InitializeGame sets this only as its last step and Win clears it. It gates zoom input,
        /// gray-change panning and the victory check, so there is no win before the board exists
        /// and no second win.
        /// </summary>
        private bool _detectionEnabled;

        /// <summary>
        /// Index into GrayChips of the gray chip the player controls; Tab and switchGrayButton
        /// advance it and wrap it to 0.
        /// </summary>
        public static int GrayToTrack;
        /// <summary>
        /// True from the start of InitializeGame until Win.
        /// </summary>
        public static bool IsPlaying;

        /// <summary>
        /// Campaign index of the level, or -1 for a level outside the campaign. It decides whether
        /// the next-level button exists and which key the stars are saved under.
        /// </summary>
        public static int CurrentIndex { get;private set; }

        /// <summary>
        /// Static, so it would keep chips from the previous scene if Awake did not clear it. It is
        /// filled in board scan order as the gray chips are created.
        /// </summary>
        public static readonly List<GameObject> GrayChips = new List<GameObject>();
        private static NeutronLevel _currentLevel;
        /// <summary>
        /// Set by SetNextlevel and cleared once Awake accepts the level. A scene reload without a
        /// new SetNextlevel call therefore goes to the Error scene.
        /// </summary>
        private static bool _canStart;

        /// <summary>
        /// Must be called before the level scene loads. Leaving index at -1 marks a random, daily
        /// or custom level.
        /// </summary>
        public static void SetNextlevel(NeutronLevel level, int index = -1)
        {
            _currentLevel = level;
            _canStart = true;
            CurrentIndex = index;
        }

        public static NeutronLevel GetCurrentLevel()
        {
            return _currentLevel;
        }

        /// <summary>
        /// Resets the shared statics first so that moves, the gray selection and chip references
        /// don't carry over from the last level. Then each of the three checks can send the player
        /// to the Error scene before anything is built.
        /// </summary>
        private void Awake()
        {
            Moves = 0;
            GrayToTrack = 0;
            GrayChips.Clear();

            if (!_canStart)
            {
                ErrorText.SetNextErrorText("Trying to load a null TetraSwap level\n - 404 Not found");
                SceneManager.LoadScene("Error");
                return;
            }

            if (_currentLevel.Name == null)
            {
                ErrorText.SetNextErrorText("Trying to load a null TetraSwap level\n - 404 Not found");
                SceneManager.LoadScene("Error");
                return;
            }

            // With KernelVersion 16, a level asking for 17 is refused, and so is one whose Item2
            // lacks KernelName.
            if (_currentLevel.MinimumVersion.Item1 > KernelVersion || !_currentLevel.MinimumVersion.Item2.Contains(KernelName))
            {
                ErrorText.SetNextErrorText("Trying to load an incompatible TetraSwap level\nPlease update the application");
                SceneManager.LoadScene("Error");
                return;
            }

            // Clearing the flag here means the same level cannot be started again without a fresh
            // SetNextlevel call.
            _canStart = false;
            StartCoroutine(InitializeGame());
        }

        /// <summary>
        /// Has no yield return, so the whole setup runs inside the StartCoroutine call in Awake.
        /// The steps are: tiles, camera mode, chips, shuffle, tutorial or timer, buttons, and then
        /// enabling detection.
        /// </summary>
        private IEnumerator InitializeGame()
        {
            var beginTime = Time.realtimeSinceStartup;
            if (_currentLevel.Name == null)
            {
                ErrorText.SetNextErrorText("Trying to load a null TetraSwap level\n - 404 Not found");
                SceneManager.LoadScene("Error");
                yield break;
            }
            IsPlaying = true;
            // The label is chosen in order. A name containing "CUSTOM" wins, then a campaign
            // index, then "Random", then "Daily", and anything else counts as Custom.
            PresenceManager.UpdatePresence(_currentLevel.DisplayName, "Playing " + (_currentLevel.Name.Contains("CUSTOM") ? "Custom" : (CurrentIndex != -1 ? "Classic" : (_currentLevel.Name.Contains("Random") ? "Random " : (_currentLevel.Name.Contains("Daily") ? "Daily level " : "Custom")))), DateTimeOffset.Now.ToUnixTimeSeconds());

            // Maps is indexed [layer z][column x][row y], with 0 for no cell. Every loop takes its
            // sizes from maps[0] and maps[0][0], so all layers and columns are read as the same
            // size.
            var maps = _currentLevel.Maps;
            for (var z = 0; z < maps.Length; z++)
                for (var x = 0; x < maps[0].Length; x++)
                    for (var y = 0; y < maps[0][0].Length; y++)
                    {
                        if (maps[z][x][y] != 0)
                        {
                            var obj = Instantiate(casePrefab);
                            // Cells are 100 units apart and rows go down the screen: z=1, x=2, y=3
                            // lands at (200, -300, 100).
                            obj.transform.position = new Vector3(x * 100, -y * 100, z * 100);
                            var caseElement = obj.GetComponent<SpriteRenderer>();
                            // The cell value is 1-based; see ColorCodes.
                            var pair = ColorCodes.ElementAt(maps[z][x][y] - 1);
                            ColorUtility.TryParseHtmlString(pair.Value, out var color);
                            caseElement.color = color;
                            // Chooses the tile sprite and rotation from which of the eight
                            // neighbors are empty.
                            SkinCase(caseElement, x, y, z);
                            obj.layer = 3;
                        }
                    }

            Debug.Log("Phase 1 terminée");
            // Centers the second camera on the board. For 5 columns and 7 rows it sits at (200,
            // -300) with size max(250, 350) + 50 = 400.
            secondCam.transform.position = new Vector3((maps[0].Length - 1) * 50, (maps[0][0].Length - 1) * -50, transform.position.z);
            secondCam.orthographicSize = Math.Max(maps[0].Length * 50, maps[0][0].Length * 50) + 50;

            // Picks one of three camera modes: smoke (close view locked on the gray chip), gray
            // tracking (follow with zoom), or a static view of the whole board.
            if (_currentLevel.WithSmoke)
            {
                cam.orthographicSize = 500f;
                blindnessObjects.SetActive(true);
                Destroy(starButton.gameObject);
                Destroy(zoomButton.gameObject);
            }
            else if (_currentLevel.GrayTracking)
            {
                // The star button starts Dezoom only if stars remain, the zoom button isn't
                // already zoomed out, and NeutronChip.MovesWithStars is at most 2.
                starButton.GetComponent<Button>().onClick.AddListener(() =>
                {
                    if (BetterPlayerPrefs.Prefs.Get<int>("total-stars", 3) <= 0 || _zoomed)
                        return;
                    if (NeutronChip.MovesWithStars <= 2)
                        StartCoroutine(Dezoom());
                });
                // Tall boards: 2 × rows ≥ 3 × columns with at most 10 columns. The camera is
                // centered and the size fits the width to the screen. For 6 columns and 9 rows on
                // a 1080×1920 screen: 600 × 1920 / 2160 = 533, plus 30 gives 563, times 1 for
                // portrait.
                if (2 * _currentLevel.Maps[0][0].Length >= 3 * _currentLevel.Maps[0].Length && _currentLevel.Maps[0].Length <= 10)
                {
                    cam.transform.position = new Vector3((maps[0].Length - 1) * 50, (maps[0][0].Length - 1) * -50, transform.position.z);
                    int MainPlateauWidth = maps[0].Length * 100;
                    int LargestSize = MainPlateauWidth * Screen.height / (Screen.width * 2) + 30;

                    cam.orthographicSize = LargestSize * (Screen.height >= Screen.width ? 1 : 2);
                }
                else if (2 * _currentLevel.Maps[0].Length >= 3 * _currentLevel.Maps[0][0].Length && _currentLevel.Maps[0][0].Length <= 10)
                {
                    cam.transform.position = new Vector3((maps[0].Length - 1) * 50, (maps[0][0].Length) * -50, transform.position.z);
                    int MainPlateauHeight = maps[0][0].Length * 100;
                    int LargestSize = MainPlateauHeight / 2 + 300;

                    cam.orthographicSize = LargestSize;
                    cam.transform.Translate(new Vector3(0f, 75f, 0f));
                }
                else
                {
                    // In this case the camera position is not set here; Update's gray follow
                    // places it.
                    cam.orthographicSize = 600f;
                }
                zoomButton.onClick.AddListener(ZoomButtonClick);
            }
            else
            {
                // Static mode uses the larger of a height-fitting size and a width-fitting size.
                // For a 4×4 board at 1080×1920 that is max(200 + 350, 355 + 30) = 550. Because the
                // height term wins, the view is also shifted up 75.
                cam.transform.position = new Vector3((maps[0].Length - 1) * 50, (maps[0][0].Length - 1) * -50, transform.position.z);
                int MainPlateauWidth = maps[0].Length * 100;
                int MainPlateauHeight = maps[0][0].Length * 100;
                int LargestSize = MainPlateauHeight / 2 + 350;
                int HighestSize = MainPlateauWidth * Screen.height / (Screen.width * 2) + 30;

                cam.orthographicSize = LargestSize > HighestSize ? LargestSize : HighestSize;
                if (LargestSize >= HighestSize)
                    cam.transform.Translate(new Vector3(0f, 75f, 0f));
                Destroy(zoomButton.gameObject);
            }


            Debug.Log("Phase 2 terminée");

            // Parallel to maps, with null where the map cell is 0; UpGray and DownGray skip those
            // nulls.
            _jetons = new GameObject[maps.Length][][];
            for (var z = 0; z < maps.Length; z++)
            {
                _jetons[z] = new GameObject[maps[0].Length][];
                for (var x = 0; x < maps[z].Length; x++)
                    _jetons[z][x] = new GameObject[maps[0][0].Length];
            }

            // The first GrayChips non-empty cells in scan order (z, then x, then y) become gray
            // chips. Every colored chip is therefore created after all the gray chips, and the
            // gris snapshot below holds them all.
            var grayChips = _currentLevel.GrayChips;
            var skin = TextureCache.Current.skins[BetterPlayerPrefs.Prefs.Get<int>("ActualSkin", 0)];
            for (var z = 0; z < maps.Length; z++)
                for (var x = 0; x < maps[0].Length; x++)
                    for (var y = 0; y < maps[0][0].Length; y++)
                        if (maps[z][x][y] != 0)
                        {
                            if (grayChips > 0)
                            {
                                grayChips--;
                                _jetons[z][x][y] = Instantiate(grisPrefab);
                                _jetons[z][x][y].GetComponent<SpriteRenderer>().sprite = skin['-'];
                                GrayChips.Add(_jetons[z][x][y]);
                            }
                            else
                            {
                                _jetons[z][x][y] = Instantiate(jetonPrefab);
                                var neutronChip = _jetons[z][x][y].GetComponent<NeutronChip>();
                                var sr = _jetons[z][x][y].GetComponent<SpriteRenderer>();
                                sr.sprite = skin[ColorCodes.ElementAt(maps[z][x][y] - 1).Key];
                                neutronChip.colorToTrack = ColorCodes[ColorCodes.ElementAt(maps[z][x][y] - 1).Key];
                                // ToArray copies the list as it stands, which already holds every
                                // gray chip (see above).
                                neutronChip.gris = GrayChips.ToArray();
                                // Starts as correct; the shuffle below sets the real value for
                                // every chip it pairs.
                                neutronChip.isCorrect = true;

                                // Each colored chip gets its own AudioSource on a new GameObject,
                                // with the swap sound preloaded.
                                var sfxPlayer = new GameObject().AddComponent<AudioSource>();
                                sfxPlayer.clip = swapSound;
                                neutronChip.audioSource = sfxPlayer;
                            }

                            // One unit less in z than the tile in the same cell. Update undoes
                            // this with (z + 1) / 100 to find the layer.
                            _jetons[z][x][y].transform.position = new Vector3(x * 100, y * -100, 100 * z - 1);
                            _jetons[z][x][y].GetComponent<SpriteRenderer>().size = new Vector2(85f, 85f);
                        }

            Debug.Log("Phase 3.1 terminée");
            bool reroll;
            // A Seed other than -1 gives the same shuffle on every play.
            var rand = _currentLevel.Seed != -1 ? new System.Random(_currentLevel.Seed) : new System.Random();
            do
            {
                reroll = true;
                // Only colored chips (those with a NeutronChip) are shuffled; gray chips keep
                // their cells.
                var liste = new List<GameObject>();
                for (var z = 0; z < _jetons.Length; z++)
                    for (var x = 0; x < _jetons[0].Length; x++)
                        for (var y = 0; y < _jetons[0][0].Length; y++)
                            if (maps[z][x][y] != 0 && _jetons[z][x][y].TryGetComponent<NeutronChip>(out _))
                                liste.Add(_jetons[z][x][y]);
                // With fewer than two colors no pair can land mismatched, so the board starts solved.
                if (liste.Select(o => o.GetComponent<NeutronChip>().colorToTrack).Distinct().Count() < 2)
                    reroll = false;
                // Removes random pairs and swaps their positions. With an odd count, one chip
                // stays unpaired and keeps its place and flag. Positions carry over between
                // passes, so a reroll swaps again from the arrangement the last pass left.
                while (liste.Count > 1)
                {
                    var i = rand.Next(liste.Count);
                    var obj1 = liste[i];
                    liste.RemoveAt(i);
                    var j = rand.Next(liste.Count);
                    var obj2 = liste[j];
                    liste.RemoveAt(j);
                    (obj1.transform.position, obj2.transform.position) = (obj2.transform.position, obj1.transform.position);
                    if (obj1.TryGetComponent<NeutronChip>(out var jeton1) && obj2.TryGetComponent<NeutronChip>(out var jeton2))
                    {
                        // Both chips in a pair get the same flag. Red swapped with red leaves both
                        // correct, while red with blue marks both wrong and ends the loop.
                        jeton2.isCorrect = jeton1.colorToTrack == jeton2.colorToTrack;
                        jeton1.isCorrect = jeton2.isCorrect;
                        // The board is reshuffled until at least one pair lands mismatched, so it
                        // never starts already solved, unless it holds a single color.
                        if (!jeton1.isCorrect)
                            reroll = false;
                    }
                }
            } while (reroll);
            Debug.Log("Phase 3.2 terminée");

            // On the first play of each listed level, when no best score is saved, a tutorial is
            // shown and Timer.IsCounting is left as it is here. All other cases start the timer.
            if (BetterPlayerPrefs.Prefs.Get<int>($"bestScore-{_currentLevel.Name}") == 0)
            {
                switch (_currentLevel.Name)
                {
                    case "Level 1":
                        Instantiate(tutorialsPrefabs[0], tutoParent.transform);
                        break;
                    case "Level 2":
                        Instantiate(tutorialsPrefabs[1], tutoParent.transform);
                        break;
                    case "Level 25":
                        Instantiate(tutorialsPrefabs[2], tutoParent.transform);
                        break;
                    case "Level 41":
                        Instantiate(tutorialsPrefabs[3], tutoParent.transform);
                        break;
                    case "Level 57":
                        Instantiate(tutorialsPrefabs[4], tutoParent.transform);
                        break;
                    default:
                        Timer.IsCounting = true;
                        break;
                }
            }
            else
                Timer.IsCounting = true;


            foreach (var levelText in GameObject.FindGameObjectsWithTag("LevelText"))
            {
                levelText.GetComponent<TMP_Text>().text = _currentLevel.DisplayName;
            }

            // There is no next level for a non-campaign level or for the last campaign level.
            if (CurrentIndex == -1 || CurrentIndex + 1 >= NeutronCampagne.Levels.Length)
            {
                Destroy(nextLevelButton.gameObject);
                Destroy(skipButton.gameObject);
            }
            else
            {
                // If the next level is already unlocked, skipping is pointless, so the skip button
                // goes.
                if (BetterPlayerPrefs.Prefs.Get<int>("isPlayable-" + (CurrentIndex + 1)) == 1)
                    Destroy(skipButton.gameObject);
                nextLevelButton.gameObject.SetActive(true);
                // Queues the next campaign level and reloads the same scene. On an even
                // WinMenu.PlayIndex the reload waits for an interstitial ad to close.
                nextLevelButton.onClick.AddListener(() =>
                {
                    SetNextlevel(NeutronCampagne.Levels[CurrentIndex + 1], CurrentIndex + 1);
                    if (WinMenu.PlayIndex % 2 == 0)
                        AdManager.Current.ShowInterstitial(() => SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex));
                    else
                        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
                    WinMenu.PlayIndex++;
                });
            }

            // The switch button is only kept when there are two or more gray chips; each press
            // counts as a move.
            if (_currentLevel.GrayChips <= 1)
                Destroy(switchGrayButton.gameObject);
            else
                switchGrayButton.onClick.AddListener(() =>
                {
                    GrayToTrack++;
                    if (GrayToTrack >= _currentLevel.GrayChips)
                        GrayToTrack = 0;
                    Moves++;
                });

            // Needs at least one gray chip. Both fields start on the same chip, so Update starts
            // no pan until the selection changes.
            _oldGray = GrayChips[GrayToTrack];
            _newGray = GrayChips[GrayToTrack];

            GameObject.FindWithTag("PausePanel").SetActive(false);
            GameObject.FindWithTag("SpinnerPanel").SetActive(false);
            _detectionEnabled = true;


            Debug.Log("Phase 4 terminée");
            upGray.onClick.AddListener(UpGray);
            downGray.onClick.AddListener(DownGray);


            Debug.Log("Time for Init level: " + (Time.realtimeSinceStartup - beginTime).ToString("f6"));
        }

        /// <summary>
        /// Static move counter, reset in Awake and read by Win. Switching the gray chip adds to it
        /// here.
        /// </summary>
        public static int Moves;
        private GameObject[][][] _jetons;

        /// <summary>
        /// Toggled by the zoom button. Dezoom waits for it to be false before zooming back in.
        /// </summary>
        private bool _zoomed;

        /// <summary>
        /// Ignored while star moves remain. The first click starts Dezoom; the second only clears
        /// the flag, which lets the waiting Dezoom zoom back in.
        /// </summary>
        private void ZoomButtonClick()
        {
            if (NeutronChip.MovesWithStars > 0)
                return;
            if (_zoomed)
            {
                _zoomed = false;
                return;
            }

            _zoomed = true;
            StartCoroutine(Dezoom());
        }

        /// <summary>
        /// Swaps the tracked gray chip with the chip exactly one layer up (z − 100) in the same
        /// cell, if one exists. Exact Vector3 equality works because chip positions are only ever
        /// set to these grid values or swapped. A colored chip moved this way re-checks victory.
        /// </summary>
        private void UpGray()
        {
            if (NeutronChip.IsAnimating)
                return;
            var grayPos = GrayChips[GrayToTrack].transform.position;
            foreach (var z in _jetons)
                foreach (var x in z)
                    foreach (var y in x)
                        if (y != null && y.transform.position.Equals(new Vector3(grayPos.x, grayPos.y, grayPos.z - 100)))
                        {
                            (y.transform.position, GrayChips[GrayToTrack].transform.position) = (GrayChips[GrayToTrack].transform.position, y.transform.position);
                            if (y.TryGetComponent<NeutronChip>(out var jeton))
                                jeton.DetectVictory();
                        }
        }

        /// <summary>
        /// Mirror of UpGray for the layer below (z + 100).
        /// </summary>
        private void DownGray()
        {
            if (NeutronChip.IsAnimating)
                return;
            var grayPos = GrayChips[GrayToTrack].transform.position;
            foreach (var z in _jetons)
                foreach (var x in z)
                    foreach (var y in x)
                        if (y != null && y.transform.position.Equals(new Vector3(grayPos.x, grayPos.y, grayPos.z + 100)))
                        {
                            (y.transform.position, GrayChips[GrayToTrack].transform.position) = (GrayChips[GrayToTrack].transform.position, y.transform.position);
                            if (y.TryGetComponent<NeutronChip>(out var jeton))
                                jeton.DetectVictory();
                        }
        }

        /// <summary>
        /// Shared between Dezoom and the zoom-back in Update: the per-frame size change and the
        /// base camera position.
        /// </summary>
        private float _step;
        private Vector3 _nextPos;

        /// <summary>
        /// Over 10 frames, widens the camera to the largest board size plus 100 and moves it to the
        /// board center. It then waits until star moves are used up and the zoom flag is clear, and
        /// hands a 10-frame zoom-back to Update. For 6×9 at 1080×1920 the target is max(750, 563) +
        /// 100 = 850, so from 563 each step adds about 28.7.
        /// </summary>
        private IEnumerator Dezoom()
        {
            if (_currentLevel.Name == null)
                yield break;

            // Stops gray follow so it doesn't pull the camera back during the dezoom.
            _canTrack = false;
            int LargestSize = Mathf.Max(_currentLevel.Maps[0][0].Length * 100 / 2 + 300, _currentLevel.Maps[0].Length * 100 * Screen.height / (Screen.width * 2) + 30) + 100;
            _step = (LargestSize - cam.orthographicSize) / 10f;
            var startPos = cam.transform.position;
            _nextPos = new Vector3((_currentLevel.Maps[0].Length - 1) * 50, (_currentLevel.Maps[0][0].Length - 1) * -50, transform.position.z);
            var stepVector = (_nextPos - startPos) / 10f;
            for (var i = 0; i < 10; i++)
            {
                cam.orthographicSize += _step;
                cam.transform.Translate(stepVector);
                yield return new WaitForEndOfFrame();
            }

            yield return new WaitUntil(() => NeutronChip.MovesWithStars <= 0 && !_zoomed);
            _disableStarsIterable = 10;
            // Update counts _disableStarsIterable down once per frame while it zooms back;
            // tracking resumes only after it reaches 0.
            yield return new WaitUntil(() => _disableStarsIterable <= 0);
            _canTrack = true;

        }

        /// <summary>
        /// Frames left in the zoom-back; 10 means it has just started.
        /// </summary>
        private int _disableStarsIterable;

        private GameObject _oldGray;
        private GameObject _newGray;

        private void Update()
        {
            if (_currentLevel.Name == null)
                return;
            // Tab wraps using the GrayChips count.
            if (Input.GetKeyDown(KeyCode.Tab))
            {
                GrayToTrack++;
                if (GrayToTrack >= GrayChips.Count)
                    GrayToTrack = 0;
                Moves++;
            }

            // If both keys are pressed in the same frame, PageDown wins.
            if (Input.GetKeyDown(KeyCode.PageUp) && !Input.GetKeyDown(KeyCode.PageDown))
                UpGray();
            else if (Input.GetKeyDown(KeyCode.PageDown))
                DownGray();

            if (!NeutronChip.IsAnimating)
            {
                // A chip at z = 99 gives (99 + 1) / 100 = layer 1. Each layer button is shown only
                // when the neighboring layer has a map cell at the same x and y, and the buttons
                // are not updated while chips animate.
                var layer = (int)(GrayChips[GrayToTrack].transform.position.z + 1) / 100;
                var x = (int)(GrayChips[GrayToTrack].transform.position.x / 100);
                var y = (int)(-GrayChips[GrayToTrack].transform.position.y / 100);
                upGray.gameObject.SetActive(layer > 0 && _currentLevel.Maps[layer - 1][x][y] != 0);
                downGray.gameObject.SetActive(layer < _currentLevel.Maps.Length - 1 && _currentLevel.Maps[layer + 1][x][y] != 0);
            }

            // On the first zoom-back frame, records the camera position as the base. Each of the
            // 10 frames then shrinks the size by _step and moves a tenth of the offset toward the
            // gray chip, along the axes the board shape allows.
            if (_disableStarsIterable == 10)
                _nextPos = cam.transform.position;
            if (_disableStarsIterable > 0)
            {
                _disableStarsIterable--;
                cam.orthographicSize -= _step;
                if (2 * _currentLevel.Maps[0][0].Length >= 3 * _currentLevel.Maps[0].Length && _currentLevel.Maps[0].Length <= 10)
                {
                    cam.transform.Translate(new Vector3(0f, (_nextPos.y - GrayChips[GrayToTrack].transform.position.y) / -10f, 0f));
                }
                else if(2 * _currentLevel.Maps[0].Length >= 3 * _currentLevel.Maps[0][0].Length && _currentLevel.Maps[0][0].Length <= 10)
                    cam.transform.Translate(new Vector3((_nextPos.x - GrayChips[GrayToTrack].transform.position.x) / -10f, 0f, 0f));
                else
                    cam.transform.Translate(new Vector3((_nextPos.x - GrayChips[GrayToTrack].transform.position.x) / -10f, (_nextPos.y - GrayChips[GrayToTrack].transform.position.y) / -10f, 0f));
            }


            // Zoom input only applies in gray-tracking mode without smoke.
            if (_detectionEnabled && _currentLevel.GrayTracking && !_currentLevel.WithSmoke)
            {
                if (Input.touchCount == 2)
                {
                    // Store both touches.
                    var touchZero = Input.GetTouch(0);
                    var touchOne = Input.GetTouch(1);

                    // Find the position in the previous frame of each touch.
                    var touchZeroPrevPos = touchZero.position - touchZero.deltaPosition;
                    var touchOnePrevPos = touchOne.position - touchOne.deltaPosition;

                    // Find the magnitude of the vector (the distance) between the touches in each frame.
                    var prevTouchDeltaMag = (touchZeroPrevPos - touchOnePrevPos).magnitude;
                    var touchDeltaMag = (touchZero.position - touchOne.position).magnitude;

                    // Find the difference in the distances between each frame.
                    var deltaMagnitudeDiff = touchDeltaMag - prevTouchDeltaMag;
                    // Fingers spreading by 100 pixels give an increment of 2, and Zoom shrinks the
                    // size by 500, so the view zooms in.
                    Zoom(deltaMagnitudeDiff / 50f);
                }
                else
                    Zoom(Input.GetAxis("Mouse ScrollWheel"));
            }

            var camera = cam.transform;
            // In smoke mode the camera sits on the gray chip every frame, one unit in front of it.
            if (_currentLevel.WithSmoke && GrayChips.Count > GrayToTrack)
                camera.position = new Vector3(GrayChips[GrayToTrack].transform.position.x, GrayChips[GrayToTrack].transform.position.y, GrayChips[GrayToTrack].transform.position.z - 1f);

            // When the selected gray chip changes, a 10-frame pan starts. _canTrack stays false
            // until it ends so the snap-follow below doesn't fight the pan.
            if (_detectionEnabled && _canTrack && _currentLevel.GrayTracking && GrayChips.Count > GrayToTrack && GrayChips[GrayToTrack] != _newGray)
            {
                _newGray = GrayChips[GrayToTrack];
                _canTrack = false;
                StartCoroutine(TranslateToGray());
            }

            // Snap-follow for each board shape: tall boards follow only y, wide boards only x, and
            // others both. z always follows the gray chip's layer.
            if (_canTrack && _currentLevel.GrayTracking && GrayChips.Count > GrayToTrack)
            {
                    if (2 * _currentLevel.Maps[0][0].Length >= 3 * _currentLevel.Maps[0].Length && _currentLevel.Maps[0].Length <= 10)
                    {
                        camera.position = new Vector3(cam.transform.position.x, GrayChips[GrayToTrack].transform.position.y, GrayChips[GrayToTrack].transform.position.z - 1f);
                    }
                    else if(2 * _currentLevel.Maps[0].Length >= 3 * _currentLevel.Maps[0][0].Length && _currentLevel.Maps[0][0].Length <= 10)
                        camera.position = new Vector3(GrayChips[GrayToTrack].transform.position.x, cam.transform.position.y, GrayChips[GrayToTrack].transform.position.z - 1f);
                    else
                        camera.position = new Vector3(GrayChips[GrayToTrack].transform.position.x, GrayChips[GrayToTrack].transform.position.y, GrayChips[GrayToTrack].transform.position.z - 1f);
            }
            // Static mode only moves the camera to the gray chip's layer.
            if (!_currentLevel.WithSmoke && !_currentLevel.GrayTracking && _canTrack)
            {
                camera.position = new Vector3(camera.position.x, camera.position.y, GrayChips[GrayToTrack].transform.position.z - 1f);
            }



            // The non-empty check matters because DetectVictory returns true for an empty chip
            // set.
            if (_detectionEnabled && NeutronChip.Jetons is { Count: > 0 } && DetectVictory())
                Win();
        }

        /// <summary>
        /// Moves by the difference between the old and new gray chip rather than to an absolute
        /// point. Because the camera already sits on the old chip, it ends on the new one. The axes
        /// are limited by board shape as in Update.
        /// </summary>
        private IEnumerator TranslateToGray()
        {
            Vector3 step;
            if (_currentLevel.Name != null && 2 * _currentLevel.Maps[0][0].Length >= 3 * _currentLevel.Maps[0].Length && _currentLevel.Maps[0].Length <= 10)
            {
                step = new Vector3(0f, _newGray.transform.position.y - _oldGray.transform.position.y,
                    _newGray.transform.position.z - _oldGray.transform.position.z) / 10f;
            }
            else if(_currentLevel.Name != null && 2 * _currentLevel.Maps[0].Length >= 3 * _currentLevel.Maps[0][0].Length &&
                    _currentLevel.Maps[0][0].Length <= 10)
            {
                step = new Vector3(_newGray.transform.position.x - _oldGray.transform.position.x, 0f,
                    _newGray.transform.position.z - _oldGray.transform.position.z) / 10f;
            }
            else
                step = (_newGray.transform.position - _oldGray.transform.position) / 10f;

            for (var i = 0; i < 10; i++)
            {
                cam.transform.Translate(step);
                yield return new WaitForEndOfFrame();
            }

            _oldGray = _newGray;
            _canTrack = true;
        }

        private bool _canTrack = true;

        /// <summary>
        /// Lowers the main camera's size by increment × 250, clamped between 250 and the same
        /// largest size Dezoom uses.
        /// </summary>
        private void Zoom(float increment)
        {
            if (_currentLevel.Name == null)
                return;
            int LargestSize = Mathf.Max(_currentLevel.Maps[0][0].Length * 100 / 2 + 300, _currentLevel.Maps[0].Length * 100 * Screen.height / (Screen.width * 2) + 30) + 100;
            if (Camera.main != null)
                Camera.main.orthographicSize = Mathf.Clamp(Camera.main.orthographicSize - (increment * 250f), 250f, LargestSize);
        }

        /// <summary>
        /// Returns false while any chip animates; otherwise true only when every chip in
        /// NeutronChip.Jetons is correct.
        /// </summary>
        private bool DetectVictory()
        {
            if (NeutronChip.IsAnimating)
                return false;
            foreach (var jeton in NeutronChip.Jetons)
                if (!jeton.isCorrect)
                    return false;
            return true;
        }

        /// <summary>
        /// Stops detection and the timer, computes the score and coins, fills the win panel, saves
        /// progress and queues a scoreboard entry.
        /// </summary>
        private void Win()
        {
            _detectionEnabled = false;
            Timer.IsCounting = false;
            IsPlaying = false;

            float temps = _currentLevel.TimeForTwoStars;
            // Score is 201 − 40 × t / temps. With temps 60 and t 30 it is 201 − 20 = 181, and it
            // falls to 1 at t = 5 × temps.
            float score = ((-200 / (temps * 5)) * Timer.Temps + 200 + 1);
            int moves = Moves;

            // Caps moves at 4 × temps − 1 so the move factor below stays at least 0. This capped
            // value is also used for the stars.
            if (moves >= temps * 4)
                moves = (int)(temps * 4) - 1;
            // The move factor is integer-divided by 20. With temps 60 and 50 moves it is (240 −
            // 50) / 20 = 9, giving 181 × 9 = 1629; with 230 moves it is 10 / 20 = 0, giving 0.
            var newBestScore = (int)score * (((int)(temps * 4) - moves) / 20);

            if (newBestScore < 0)
                newBestScore = 0;

            // Convert.ToInt32 rounds to even: 1629 / 200 × 1 × 1.15 ≈ 9.37 gives 9 coins, and
            // Premium makes that round(11.25) = 11.
            var coins = Convert.ToInt32((newBestScore / 200.0) * _currentLevel.CoinsCoefficient * 1.15);
            if (BetterPlayerPrefs.Prefs.Get<bool>("Premium"))
                coins = (int)Math.Round(coins * 1.25);

            int secondes = Timer.Temps;
            int etoiles = 1;

            bool best = false;
            // Only a strictly higher score is saved as the best; an equal score doesn't show "Best
            // score !".
            if (BetterPlayerPrefs.Prefs.Get<int>("bestScore-" + _currentLevel.Name) < newBestScore)
            {
                BetterPlayerPrefs.Prefs.Set("bestScore-" + _currentLevel.Name, newBestScore);
                best = true;
            }

            // Text children are matched by name and skip the star logic with continue. Any other
            // child, including BestScore when it is not a new best, falls through to the star
            // checks.
            foreach (Transform child in winPanel.transform)
            {
                switch (child.name)
                {
                    case "Time":
                        // mm:ss with each zero replaced by the letter O: 125 seconds gives
                        // "02:05", shown as "O2:O5".
                        var minut = (((secondes - (secondes % 60)) / 60).ToString("D2") + ":" +
                                     (secondes % 60).ToString("D2")).Replace("0", "O");
                        child.GetComponent<TMP_Text>().text = "Time : " + minut;
                        continue;
                    case "Moves":
                        child.GetComponent<TMP_Text>().text = "Moves : " + Moves;
                        continue;
                    case "Score":
                        child.GetComponent<TMP_Text>().text = $"Score : {newBestScore}";
                        continue;
                    case "CoinsText":
                        child.GetComponent<TMP_Text>().text = $"+ {coins} Coins !";
                        continue;
                    case "BestScore":
                        if (best)
                        {
                            child.GetComponent<TMP_Text>().text = "Best score !";
                            continue;
                        }
                        break;
                }

                // No extra star unless both the two-star time and move limits are met. Star3 also
                // needs the three-star limits, and etoiles starts at 1.
                if (secondes > _currentLevel.TimeForTwoStars || moves > _currentLevel.MovesForTwoStars)
                    continue;

                if (child.name == "Star2")
                {
                    etoiles++;
                    child.gameObject.GetComponent<Image>().sprite = TextureCache.Current.etoilePleine;
                }
                else if (secondes <= _currentLevel.TimeForThreeStars &&
                         moves <= _currentLevel.MovesForThreeStars && child.name == "Star3")
                {
                    etoiles++;
                    child.gameObject.GetComponent<Image>().sprite = TextureCache.Current.etoilePleine;
                }
            }

            winPanel.GetComponent<PanelTransitions>().Enable();

            BetterPlayerPrefs.Prefs.Set("Coins", BetterPlayerPrefs.Prefs.Get<int>("Coins") + coins);
            // Campaign stars are keyed by index, other levels by name.
            BetterPlayerPrefs.Prefs.Set("stars-" + (CurrentIndex == -1 ? _currentLevel.Name : CurrentIndex.ToString()), etoiles);
            // Adds this run's stars to the stored total, which defaults to 3, and that total is
            // what the star button spends.
            BetterPlayerPrefs.Prefs.Set("total-stars", etoiles + BetterPlayerPrefs.Prefs.Get<int>("total-stars", 3));

            if (CurrentIndex != -1)
                BetterPlayerPrefs.Prefs.Set("isPlayable-" + (CurrentIndex + 1), 1);

            var scoreboardElement = new ApiClient.ScoreBoardElement()
            {
                UserID = BetterPlayerPrefs.Prefs.Get<int>("UserID"),
                Level = _currentLevel.Name,
                Score = newBestScore,
                Stars = etoiles
            };

            // Appends to the cached list of pending scoreboard entries before asking the prefs
            // store to sync with the server.
            var scoreboardList = BetterPlayerPrefs.Prefs.Get<List<ApiClient.ScoreBoardElement>>("cache_toPushToScoreboard", new List<ApiClient.ScoreBoardElement>(), true);
            scoreboardList.Add(scoreboardElement);
            BetterPlayerPrefs.Prefs.Set("cache_toPushToScoreboard", scoreboardList, true);
            BetterPlayerPrefs.Prefs.UpdateServer();
        }

        /// <summary>
        /// Builds the neighbor code and applies the first pattern in RaycastCases.Elements that
        /// equals it. With no match, the prefab's sprite and rotation stay.
        /// </summary>
        private void SkinCase(SpriteRenderer caseElement, int x, int y, int z)
        {
            if (caseElement == null)
                return;
            var code = RaycastCase(x, y, z);
            foreach (var (pattern, plateau, rotationX, rotationY, rotationZ) in RaycastCases.Elements)
            {
                if (code != pattern)
                    continue;
                SkinModify(caseElement, plateau, rotationX, rotationY, rotationZ);
                break;
            }
        }

        private void SkinModify(SpriteRenderer caseElement, int index, float x, float y, float z)
        {
            caseElement.sprite = TextureCache.Current.plateaux[index];
            // Rotate adds to the tile's current rotation rather than replacing it.
            caseElement.transform.Rotate(x, y, z);
        }

        /// <summary>
        /// Builds an 8-character code for the cell's neighbors, going clockwise from up-left:
        /// up-left, up, up-right, right, down-right, down, down-left, left. A '1' means the
        /// neighbor is off the board or empty. An isolated cell gives "11111111"; a cell with only
        /// a right neighbor gives "11101111".
        /// </summary>
        private static RaycastCaseElement RaycastCase(int x, int y, int z)
        {
            if (_currentLevel.Name == null)
                return new RaycastCaseElement() { Data = "xxxxxxxx" };
            var returnValue = "";
            // The edge tests come first, so the array is never indexed outside the map.
            returnValue += (x == 0 || y == 0 || _currentLevel.Maps[z][x - 1][y - 1] == 0 ? '1' : '0');
            returnValue += (y == 0 || _currentLevel.Maps[z][x][y - 1] == 0 ? '1' : '0');
            returnValue += (y == 0 || x == _currentLevel.Maps[z].Length - 1 || _currentLevel.Maps[z][x + 1][y - 1] == 0 ? '1' : '0');
            returnValue += (x == _currentLevel.Maps[z].Length - 1 || _currentLevel.Maps[z][x + 1][y] == 0 ? '1' : '0');
            returnValue += (x == _currentLevel.Maps[z].Length - 1 || y == _currentLevel.Maps[z][0].Length - 1 || _currentLevel.Maps[z][x + 1][y + 1] == 0 ? '1' : '0');
            returnValue += (y == _currentLevel.Maps[z][0].Length - 1 || _currentLevel.Maps[z][x][y + 1] == 0 ? '1' : '0');
            returnValue += (x == 0 || y == _currentLevel.Maps[z][0].Length - 1 || _currentLevel.Maps[z][x - 1][y + 1] == 0 ? '1' : '0');
            returnValue += (x == 0 || _currentLevel.Maps[z][x - 1][y] == 0 ? '1' : '0');
            return new RaycastCaseElement() { Data = returnValue };
        }
    }
}
