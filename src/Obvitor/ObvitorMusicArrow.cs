/*
 * Runs a music carousel of three visible slots plus a hidden spare. Slot roles, the current index
 * and the _canMove lock are static, so every arrow shares them, and the last Start to run fills
 * the slots. A click starts a 20-frame coroutine that slides and scales the slots and brings the
 * spare in with the new neighbour's track. It then rotates the four references so a different slot
 * becomes the spare, and the ObvitorMusicElement on each slot shows and sells its track.
 */
using System.Collections;
using System.Collections.Generic;
using BetterPlayerPrefs;
using DiscordPresence;
using UnityEngine;
using UnityEngine.UI;

namespace Obvitor
{
    
    public class ObvitorMusicArrow : MonoBehaviour
    {
        /// <summary>
        /// Index of the track in the main slot. It can be negative, so every use goes through
        /// ToMusicID.
        /// </summary>
        private static int _currentID = 0;
        private static int CurrentID
        {
            get => _currentID;
            // Wraps upward only. C# % keeps the sign, so decrementing from 0 stores -1, and later
            // negative values are folded by ToMusicID instead.
            set => _currentID = value % TextureCache.Current.musics.Length;
        }
        /// <summary>
        /// While one arrow animates, clicks on every arrow are ignored.
        /// </summary>
        private static bool _canMove = true;
        
        public enum Direction { Right, Left }
        
        public Direction direction;
        
        public CanvasGroup left;
        public CanvasGroup main;
        public CanvasGroup right;
        public CanvasGroup sec;
        
        /// <summary>
        /// These track which object currently plays each role; the inspector fields keep the
        /// original layout.
        /// </summary>
        private static CanvasGroup _left;
        private static CanvasGroup _main;
        private static CanvasGroup _right;
        private static CanvasGroup _sec;
    
        // Start is called before the first frame update
        private void Start()
        {
            _left = left;
            _main = main;
            _right = right;
            _sec = sec;
            // The slots open around the saved choice.
            _currentID = Prefs.Get<int>("ActualMusic");
            // Passing this as parent lets each element call ReloadAllElements after a purchase.
            _main.GetComponent<ObvitorMusicElement>().Reload(ToMusicID(_currentID), this);
            _left.GetComponent<ObvitorMusicElement>().Reload(ToMusicID(_currentID - 1), this);
            _right.GetComponent<ObvitorMusicElement>().Reload(ToMusicID(_currentID + 1), this);

            GetComponent<Button>().onClick.AddListener(
                () =>
                {
                    // Right moves the index up through PreviousElement; Left moves it down through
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
        /// With 5 tracks and index 0, CurrentID-- stores -1. The spare enters on the left with
        /// ToMusicID(-2) = 3, while the old left track 4 becomes main.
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
            _sec.GetComponent<ObvitorMusicElement>().Reload(ToMusicID(_currentID - 1), this);
            var secRect = _sec.GetComponent<RectTransform>();
            secRect.anchoredPosition = new Vector2(-260, -150);
            _sec.transform.localScale = new Vector3(0.2f,0.2f, 0.2f);
            // Over 20 frames, scale changes by 0.3 and alpha by 1.0. The spare grows from 0.2 to
            // 0.5 while moving from (-260,-150) to (-160,-195), left and main each move 160 right,
            // and right shrinks and fades. These deltas must land each slot where its new role in
            // the rotation below sits.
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
            
            // The rotation made the faded old right slot the spare, so it stays hidden until the
            // next move.
            _sec.gameObject.SetActive(false);
            _canMove = true;
        }
        
        /// <summary>
        /// With 5 tracks and index 4, CurrentID++ stores 0 and the spare enters on the right with
        /// track 1. The left slot fades and becomes the spare.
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
            _sec.GetComponent<ObvitorMusicElement>().Reload(ToMusicID(_currentID + 1), this);
            var secRect = _sec.GetComponent<RectTransform>();
            secRect.anchoredPosition = new Vector2(260, -150);
            _sec.transform.localScale = new Vector3(0.2f,0.2f, 0.2f);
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
        /// Negatives get 20 lengths added before %, so with 5 tracks -2 becomes 98 % 5 = 3. This
        /// fold holds for n down to -20 times the length.
        /// </summary>
        private int ToMusicID(int n)
        {
            return n >= 0 ? n % TextureCache.Current.musics.Length : 
                (n + TextureCache.Current.musics.Length * 20) % TextureCache.Current.musics.Length;
        }

        /// <summary>
        /// Refreshes the labels of the visible slots without changing their tracks; the spare is
        /// reloaded when it next enters.
        /// </summary>
        public void ReloadAllElements()
        {
            _main.GetComponent<ObvitorMusicElement>().Reload();
            _left.GetComponent<ObvitorMusicElement>().Reload();
            _right.GetComponent<ObvitorMusicElement>().Reload();
        }
    }
}
