/*
 * Pages the level-select grid with a left arrow and a right arrow, sixteen levels per page,
 * through the shared NeutronLevelButton.CurrentPage. Each arrow finds its counterpart in Awake. A
 * click changes the page and reloads both arrows. Only the right arrow re-initializes the level
 * buttons.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Neutron
{
    public class NeutronFlecheMap : MonoBehaviour
    {
        public NeutronLevelButton[]    levelsButtons;
        public Direction              direction;
        private const         int      PageCount = 16;
        /// <summary>
        /// Set on the first click so repeated clicks before the reload are ignored; Load clears it.
        /// </summary>
        private               bool     _clicked;
        /// <summary>
        /// The other arrow, reloaded after each page change so its visibility follows the new page.
        /// </summary>
        private               NeutronFlecheMap _other;
        private void Awake()
        {
            foreach (var prime in FindObjectsOfType<NeutronFlecheMap>())
            {
                if (prime == this)
                {
                    continue;
                }

                _other = prime;
                break;
            }
            Load();
        }

        /// <summary>
        /// Rebuilds this arrow for the current page and Mode. Runtime listeners are removed first,
        /// so reloads don't stack handlers.
        /// </summary>
        private void Load()
        {
            _clicked = false;
            GetComponent<Button>().onClick.RemoveAllListeners();
            var levels = System.Array.Empty<NeutronLevel>();
            switch (Mode)
            {
                case LevelsMode.Campagne:
                    levels = NeutronCampagne.Levels;
                    break;
                case LevelsMode.PremiumDaily:
                    levels = BetterPlayerPrefs.Prefs.Get("cache_PremiumLevels", System.Array.Empty<NeutronLevel>(), true);
                    break;
            }
            if (direction == Direction.Droite)
            {
                // Last page index: 40 levels give 40 % 16 = 8, so (40 - 8) / 16 = 2. 32 levels
                // give 32 / 16 - 1 = 1. Zero levels give -1, which always hides the arrow. At or
                // past the last page the arrow turns transparent and gets no listener.
                if (NeutronLevelButton.CurrentPage >= (levels.Length % PageCount == 0 ? levels.Length / PageCount - 1 : (levels.Length - levels.Length % PageCount) / PageCount))
                {
                    GetComponent<Image>().color = new Color(1, 1, 1, 0);
                }
                else
                {
                    GetComponent<Image>().color = new Color(1, 1, 1, 1);
                    GetComponent<Button>().onClick.AddListener(() =>
                    {
                        if (_clicked)
                        {
                            return;
                        }
                        _clicked = true;
                        NeutronLevelButton.CurrentPage++;
                        Load();
                        _other.Load();
                    });
                }
                for (var i = 0; i < levelsButtons.Length; i++)
                {
                    // Button i on page p shows level i + 16 * p, so the fourth button on page 2
                    // shows index 35.
                    levelsButtons[i].Init(i + PageCount * NeutronLevelButton.CurrentPage, Mode);
                }
            }
            else if (direction == Direction.Gauche)
            {
                // The left arrow is hidden and inert on the first page.
                if (NeutronLevelButton.CurrentPage <= 0)
                {
                    GetComponent<Image>().color = new Color(1, 1, 1, 0);
                }
                else
                {
                    GetComponent<Image>().color = new Color(1, 1, 1, 1);
                    GetComponent<Button>().onClick.AddListener(() =>
                    {
                        if (_clicked)
                        {
                            return;
                        }
                        _clicked = true;
                        NeutronLevelButton.CurrentPage--;
                        Load();
                        _other.Load();
                    });
                }
            }
        }

        public enum Direction
        {
            Droite,
            Gauche
        }

        /// <summary>
        /// Level source shared by both arrows and passed to each level button.
        /// </summary>
        public static LevelsMode Mode;

        public enum LevelsMode
        {
            Campagne,
            PremiumDaily
        }
    }
}
