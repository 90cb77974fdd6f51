/*
 * Skin carousel. Each click starts a 20-frame coroutine that slides and scales the three visible
 * slots and brings in the hidden spare with the new neighbour's skin. It then rotates the four
 * static references so another slot becomes the spare. The last Start to run sets the slots, every
 * Start posts a presence status, and the ObvitorSkinElement on each slot shows and sells its skin.
 */
using System.Collections;
using BetterPlayerPrefs;
using DiscordPresence;
using UnityEngine;
using UnityEngine.UI;

namespace Obvitor
{
    
    /// <summary>
    /// Carousel arrow for note skins. It mirrors ObvitorMusicArrow and shares static state among
    /// all skin arrows.
    /// </summary>
    public class ObvitorSkinArrow : MonoBehaviour
    {
        /// <summary>
        /// The setter wraps with %, which keeps the sign, so decrementing from 0 stores -1; every
        /// use folds the value through ToSkinID.
        /// </summary>
        private static int _currentID = 0;
        private static int CurrentID
        {
            get => _currentID;
            set => _currentID = value % TextureCache.Current.skins.Length;
        }
        /// <summary>
        /// Shared by every skin arrow, so a click during a running animation is dropped, not
        /// queued.
        /// </summary>
        private static bool _canMove = true;
        
        public enum Direction { Right, Left }
        
        public Direction direction;
        
        public CanvasGroup left;
        public CanvasGroup main;
        public CanvasGroup right;
        public CanvasGroup sec;
        
        /// <summary>
        /// These are rotated after each move, so they name which object holds each role now, while
        /// the inspector fields keep the first layout.
        /// </summary>
        private static CanvasGroup _left;
        private static CanvasGroup _main;
        private static CanvasGroup _right;
        private static CanvasGroup _sec;
    
        // Start is called before the first frame update
        private void Start()
        {
            // Sends the current Unix time in seconds as the presence start timestamp.
            PresenceManager.UpdatePresence("In customizing menu", "Customizing", System.DateTimeOffset.Now.ToUnixTimeSeconds());
            _left = left;
            _main = main;
            _right = right;
            _sec = sec;
            // The slots open around the saved choice.
            _currentID = Prefs.Get<int>("ActualSkin");
            // Each slot is handed this arrow so a purchase can refresh the visible slots.
            _main.GetComponent<ObvitorSkinElement>().Reload(ToSkinID(_currentID), this);
            _left.GetComponent<ObvitorSkinElement>().Reload(ToSkinID(_currentID - 1), this);
            _right.GetComponent<ObvitorSkinElement>().Reload(ToSkinID(_currentID + 1), this);

            GetComponent<Button>().onClick.AddListener(
                () =>
                {
                    // Right steps the index up via PreviousElement; Left steps it down via
                    // NextElement.
                    switch (direction)
                    {
                        case Direction.Right:
                            StartCoroutine(PreviousElement());
                            break;
                        case Direction.Left:
                            StartCoroutine(NextElement());
                            break;
                    }
                });
        }

        /// <summary>
        /// With 4 skins at index 0, CurrentID-- stores -1. The spare loads ToSkinID(-2) = 2 and
        /// slides in on the left, while the old left skin 3 becomes main.
        /// </summary>
        private IEnumerator NextElement()
        {
            if (!_canMove) yield break;
            _canMove = false;
            CurrentID--;
            _sec.alpha = 0;
            var leftRect = _left.GetComponent<RectTransform>();
            var rightRect = _right.GetComponent<RectTransform>();
            var mainRect = _main.GetComponent<RectTransform>();
            _sec.gameObject.SetActive(true);
            _sec.GetComponent<ObvitorSkinElement>().Reload(ToSkinID(_currentID - 1), this);
            var secRect = _sec.GetComponent<RectTransform>();
            secRect.anchoredPosition = new Vector2(-260, -150);
            _sec.transform.localScale = new Vector3(0.2f,0.2f, 0.2f);
            // Each of the 20 frames adds 0.015 to scale and 0.05 to alpha, so sizes change by 0.3
            // and alpha by 1.0 over the move. The spare ends at scale 0.5 and position
            // (-160,-195), and the right slot fades out.
            for (var i = 0; i < 20; i++)
            {
                _left.transform.localScale += new Vector3(0.015f, 0.015f, 0);
                leftRect.anchoredPosition += new Vector2(8, -2f);
                _main.transform.localScale +=  new Vector3(-0.015f, -0.015f, 0);
                mainRect.anchoredPosition += new Vector2(8, 2);
                _sec.transform.localScale +=  new Vector3(0.015f, 0.015f, 0);
                secRect.anchoredPosition += new Vector2(5, -2.25f);
                _sec.alpha += 0.05f;
                _right.transform.localScale +=  new Vector3(-0.015f, -0.015f, 0);
                rightRect.anchoredPosition += new Vector2(5, 2.25f);
                _right.alpha -= 0.05f;

                yield return new WaitForEndOfFrame();
            }

            (_left, _main, _right, _sec) = (_sec, _left, _main, _right);
            
            // The old right slot is now the spare; it stays hidden until the next move resets its
            // alpha, position and scale.
            _sec.gameObject.SetActive(false);
            _canMove = true;
        }
        
        /// <summary>
        /// With 4 skins at index 3, CurrentID++ stores 0. The spare loads skin 1 and enters on the
        /// right, and the left slot fades to become the spare.
        /// </summary>
        private IEnumerator PreviousElement()
        {
            if (!_canMove) yield break;
            _canMove = false;
            CurrentID++;
            _sec.alpha = 0;
            var leftRect = _left.GetComponent<RectTransform>();
            var rightRect = _right.GetComponent<RectTransform>();
            var mainRect = _main.GetComponent<RectTransform>();
            _sec.gameObject.SetActive(true);
            _sec.GetComponent<ObvitorSkinElement>().Reload(ToSkinID(_currentID + 1), this);
            var secRect = _sec.GetComponent<RectTransform>();
            secRect.anchoredPosition = new Vector2(260, -150);
            _sec.transform.localScale = new Vector3(0.2f,0.2f, 0.2f);
            // The spare moves from (260,-150) to (160,-195), while main and the old right slot
            // each move 160 left.
            for (var i = 0; i < 20; i++)
            {
                _left.transform.localScale += new Vector3(-0.015f, -0.015f, 0);
                leftRect.anchoredPosition += new Vector2(-5, 2.25f);
                _left.alpha -= 0.05f;
                _main.transform.localScale +=  new Vector3(-0.015f, -0.015f, 0);
                mainRect.anchoredPosition += new Vector2(-8, 2);
                _sec.transform.localScale +=  new Vector3(0.015f, 0.015f, 0);
                secRect.anchoredPosition += new Vector2(-5f, -2.25f);
                _sec.alpha += 0.05f;
                _right.transform.localScale +=  new Vector3(0.015f, 0.015f, 0);
                rightRect.anchoredPosition += new Vector2(-8f, -2f);
                yield return new WaitForEndOfFrame();
            }

            (_left, _main, _right, _sec) = (_main, _right, _sec, _left);
            
            _sec.gameObject.SetActive(false);
            _canMove = true;
        }
        
        /// <summary>
        /// Negatives get 20 lengths added before %, so with 4 skins -2 becomes 78 % 4 = 2. The fold
        /// holds down to -20 times the length.
        /// </summary>
        private int ToSkinID(int n)
        {
            return n >= 0 ? n % TextureCache.Current.skins.Length : 
                (n + TextureCache.Current.skins.Length * 20) % TextureCache.Current.skins.Length;
        }

        /// <summary>
        /// Labels of the three visible slots are redrawn for their current skins; the spare is
        /// redrawn when it next enters.
        /// </summary>
        public void ReloadAllElements()
        {
            _main.GetComponent<ObvitorSkinElement>().Reload();
            _left.GetComponent<ObvitorSkinElement>().Reload();
            _right.GetComponent<ObvitorSkinElement>().Reload();
        }
    }
}
