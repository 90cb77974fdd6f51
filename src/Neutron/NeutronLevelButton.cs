/*
 * Sets up one level-select button for a level index and mode: its label, star sprites, whether it
 * can be pressed, and a click handler. The handler records the chosen level in NeutronLevelManager
 * and loads the NeutronLevel scene. NeutronFlecheMap calls Init again on every page change, so
 * each call rebuilds all of this state. The class also holds the persisted current page shared
 * with the arrows.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Neutron
{
    public class NeutronLevelButton : MonoBehaviour
    {
        private static int? _currentPage;
        /// <summary>
        /// Read lazily from the 'LastPage' preference on first use and written back on every set,
        /// so the page persists between sessions.
        /// </summary>
        public static int CurrentPage
        {
            get
            {
                _currentPage ??= BetterPlayerPrefs.Prefs.Get("LastPage", 0, true);
                return (int)_currentPage;
            }
            set
            {
                _currentPage = value;
                BetterPlayerPrefs.Prefs.Set("LastPage", value, true);
            }
        }

        private int _stars;
        private bool _isPlayable;
        /// <summary>
        /// Shared by all buttons: the first accepted click disables every button's handler, which
        /// prevents a second scene load. Each Init turns it back on.
        /// </summary>
        private static bool _canClick;
        public void Init(int id, NeutronFlecheMap.LevelsMode mode)
        {
            var levels = System.Array.Empty<NeutronLevel>();
            switch (mode)
            {
                case NeutronFlecheMap.LevelsMode.Campagne:
                    levels = NeutronCampagne.Levels;
                    // Campaign stars are keyed by index and premium stars by level Name. An index
                    // past the premium list gets 0.
                    _stars = BetterPlayerPrefs.Prefs.Get("stars-" + id, 0, false);
                    break;
                case NeutronFlecheMap.LevelsMode.PremiumDaily:
                    levels = BetterPlayerPrefs.Prefs.Get("cache_PremiumLevels", System.Array.Empty<NeutronLevel>(), true);
                    _stars = id < levels.Length ? BetterPlayerPrefs.Prefs.Get("stars-" + levels[id].Name, 0, false) : 0;
                    break;
            }
            _canClick = true;
            // Level 0 is always marked playable.
            BetterPlayerPrefs.Prefs.Set("isPlayable-0", 1, false);
            // Only pixels with alpha of at least 0.001 take clicks, so transparent parts of the
            // image ignore taps.
            GetComponent<Image>().alphaHitTestMinimumThreshold = .001f;
            var stars = new GameObject[3];
            foreach (Transform trans in transform)
            {
                if (trans.gameObject.name == "Text")
                {
                    trans.gameObject.GetComponent<TMP_Text>().text = (id + 1).ToString();
                }
                else if (trans.gameObject.name == "Star1")
                {
                    stars[0] = trans.gameObject;
                }
                else if (trans.gameObject.name == "Star2")
                {
                    stars[1] = trans.gameObject;
                }
                else if (trans.gameObject.name == "Star3")
                {
                    stars[2] = trans.gameObject;
                }
            }
            // A level is unlocked if its 'isPlayable-' preference is non-zero, if the build
            // version contains 'Beta' or 'Candidate', or always in PremiumDaily mode.
            _isPlayable = BetterPlayerPrefs.Prefs.Get("isPlayable-" + id, 0, false) != 0
                          || Application.version.Contains("Beta")
                          || Application.version.Contains("Candidate")
                          || mode == NeutronFlecheMap.LevelsMode.PremiumDaily;

            GetComponent<Button>().interactable = _isPlayable;
            
            // Expects children named Star1 to Star3. With _stars = 2, the first two get the full
            // sprite and the third gets the empty one.
            for (var j = 0; j < 3; j++)
            {
                if (j < _stars)
                {
                    stars[j].GetComponent<Image>().sprite = TextureCache.Current.etoilePleine;
                }
                else
                {
                    stars[j].GetComponent<Image>().sprite = TextureCache.Current.etoileVide;
                }
            }
            GetComponent<Button>().onClick.RemoveAllListeners();
            if (mode == NeutronFlecheMap.LevelsMode.Campagne)
            {
                GetComponent<Button>().onClick.AddListener(() =>
                {
                    if (!_canClick || id >= levels.Length)
                    {
                        return;
                    }
                    _canClick = false;
                    // Campaign passes the level index; the premium handler below passes -1
                    // instead.
                    NeutronLevelManager.SetNextlevel(levels[id], id);
                    SceneManager.LoadScene("NeutronLevel");
                });
            }
            else
            {
                {
                    GetComponent<Button>().onClick.AddListener(() =>
                    {
                        if (!_canClick || id >= levels.Length)
                        {
                            return;
                        }
                        _canClick = false;
                        NeutronLevelManager.SetNextlevel(levels[id], -1);
                        SceneManager.LoadScene("NeutronLevel");
                    });
                }
            }

            // Buttons past the end of the list are made invisible, and their handlers already
            // ignore clicks for such an id.
            GetComponent<CanvasGroup>().alpha = id < levels.Length ? 1 : 0;
        }
    }
}
