/*
 * Drives one colored chip in a sliding puzzle. Each frame while the timer runs, it checks whether
 * the currently selected gray chip (indexed by NeutronLevelManager.GrayToTrack) may swap with it.
 * If so, it shows a glow and accepts arrow keys or a click. A swap bumps the shared move counter,
 * plays a sound and animates both objects over five frames in a coroutine, and the static
 * IsAnimating flag blocks every chip until that ends. Afterwards DetectVictory checks whether the
 * chip sits on a square of its tracked color. Every started chip registers in the static Jetons
 * list, which CanMove scans to find chips that block a diagonal swap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace Neutron
{
    public class NeutronChip : MonoBehaviour
    {
        /// <summary>
        /// Result of the last DetectVictory call: true only when the square under this chip has the
        /// tracked color. It starts true before any move.
        /// </summary>
        public                    bool               isCorrect = true;
        /// <summary>
        /// Gray chips this chip can swap with, indexed by NeutronLevelManager.GrayToTrack, so it
        /// needs an entry for every index that value can take.
        /// </summary>
        public                    GameObject[]       gris;
        /// <summary>
        /// Expected square color as '#RRGGBB'. DetectVictory compares it as an exact string with
        /// the uppercase hex that ColorUtility.ToHtmlStringRGB returns.
        /// </summary>
        public                    string             colorToTrack;
        public                    GameObject         leueurPrefab;
        /// <summary>
        /// Glow child created in Start and shown only while this chip can currently move.
        /// </summary>
        private                   GameObject         _lueur;
        /// <summary>
        /// Shared by all chips: true from the start of a swap until its animation and optional
        /// cooldown end, so only one swap runs at a time.
        /// </summary>
        public static             bool               IsAnimating;
        /// <summary>
        /// While above zero, CanMove allows any swap without adjacency checks, and each finished
        /// swap takes one away.
        /// </summary>
        public static             int                MovesWithStars;
        private                   Camera            _mainCamera;
        public                    AudioSource        audioSource;
        /// <summary>
        /// Every chip that has run Start. CanMove reads it to find chips blocking a diagonal swap,
        /// and OnDestroy empties it.
        /// </summary>
        public static             List<NeutronChip> Jetons     = new();
        private static readonly int                Color1     = Shader.PropertyToID("_Color");
        /// <summary>
        /// Value of NeutronLevelManager.Moves when CanMove last computed its result; -1 forces a
        /// computation on the first call.
        /// </summary>
        private                   int                _lastMoves = -1;

        /// <summary>
        /// Builds the glow from leueurPrefab as a child moved 0.5 along z. The glow reuses this
        /// chip's sprite and is tinted with colorToTrack, after one hex code in that string is
        /// replaced by another.
        /// </summary>
        public void Start()
        {
            // IsAnimating is static and survives scene loads, so each new chip clears it.
            IsAnimating = false;
            Jetons.Add(this);
            _lueur = Instantiate(leueurPrefab, gameObject.transform);
            _lueur.transform.Translate(0f, 0f, 0.5f);
            ColorUtility.TryParseHtmlString(colorToTrack.Replace("663926", "FF6A00"), out var color);
            // Copies the material so SetColor tints only this glow and not every renderer sharing
            // the prefab's material.
            _lueur.GetComponent<SpriteRenderer>().material = new Material(_lueur.GetComponent<SpriteRenderer>().material);
            _lueur.GetComponent<SpriteRenderer>().material.SetColor(Color1, color);
            _lueur.GetComponent<SpriteRenderer>().sprite   = GetComponent<SpriteRenderer>().sprite;
            _lueur.SetActive(false);
            _mainCamera = Camera.main;
        }

        public void Update()
        {
            // Nothing responds while the timer is stopped or when GrayToTrack does not index a
            // gray chip.
            if (!Timer.IsCounting || NeutronLevelManager.GrayToTrack >= NeutronLevelManager.GrayChips.Count)
            {
                return;
            }

            // Input is read only when no swap is animating, the camera is one unit in front of
            // this chip on z (within 0.01) and CanMove allows a swap. Otherwise the branch below
            // hides the glow.
            if (!IsAnimating
                && Math.Abs(_mainCamera.transform.position.z - (transform.position.z - 1f)) < 0.01f
                && CanMove())
            {
                _lueur.SetActive(true);
                // Unit vector toward the gray chip, rounded per axis. The arrows name the way the
                // gray chip travels: a gray chip directly to the right gives (1, 0) and needs
                // LeftArrow alone.
                var direction = (gris[NeutronLevelManager.GrayToTrack].transform.position - transform.position).normalized;
                switch (((int)Math.Round(direction.x), (int)Math.Round(direction.y)))
                {
                    case (1, 0):
                        if (Input.GetKey(KeyCode.LeftArrow) && !Input.GetKey(KeyCode.RightArrow) && !Input.GetKey(KeyCode.UpArrow) && !Input.GetKey(KeyCode.DownArrow))
                        {
                            Move();
                        }
                        break;
                    case (-1, 0):
                        if (Input.GetKey(KeyCode.RightArrow) && !Input.GetKey(KeyCode.LeftArrow) && !Input.GetKey(KeyCode.UpArrow) && !Input.GetKey(KeyCode.DownArrow))
                        {
                            Move();
                        }
                        break;
                    case (0, 1):
                        if (Input.GetKey(KeyCode.DownArrow) && !Input.GetKey(KeyCode.RightArrow) && !Input.GetKey(KeyCode.UpArrow) && !Input.GetKey(KeyCode.LeftArrow))
                        {
                            Move();
                        }
                        break;
                    case (0, -1):
                        if (Input.GetKey(KeyCode.UpArrow) && !Input.GetKey(KeyCode.RightArrow) && !Input.GetKey(KeyCode.LeftArrow) && !Input.GetKey(KeyCode.DownArrow))
                        {
                            Move();
                        }
                        break;
                    // Diagonals need both matching arrows held and the other two released. For
                    // example, (1, 1) means the gray chip is up-right and needs Left plus Down.
                    case (1, 1):
                        if (Input.GetKey(KeyCode.LeftArrow) && Input.GetKey(KeyCode.DownArrow) && !Input.GetKey(KeyCode.UpArrow) && !Input.GetKey(KeyCode.RightArrow))
                        {
                            Move();
                        }
                        break;
                    case (1, -1):
                        if (!Input.GetKey(KeyCode.RightArrow) && !Input.GetKey(KeyCode.DownArrow) && Input.GetKey(KeyCode.UpArrow) && Input.GetKey(KeyCode.LeftArrow))
                        {
                            Move();
                        }
                        break;
                    case (-1, 1):
                        if (Input.GetKey(KeyCode.RightArrow) && Input.GetKey(KeyCode.DownArrow) && !Input.GetKey(KeyCode.UpArrow) && !Input.GetKey(KeyCode.LeftArrow))
                        {
                            Move();
                        }
                        break;
                    case (-1, -1):
                        if (Input.GetKey(KeyCode.RightArrow) && Input.GetKey(KeyCode.UpArrow) && !Input.GetKey(KeyCode.LeftArrow) && !Input.GetKey(KeyCode.DownArrow))
                        {
                            Move();
                        }
                        break;
                }

                // A click within 45 units of this chip on both axes also swaps, without the
                // post-move cooldown. A frame with exactly two touches is ignored.
                if (Input.GetMouseButtonDown(0) && Input.touchCount != 2)
                {
                    var position = _mainCamera.ScreenToWorldPoint(Input.mousePosition);
                    if ((gameObject.transform.position - position).x is > -45f and < 45f
                        && (gameObject.transform.position - position).y is > -45f and < 45f)
                    {
                        Move(false);
                    }
                }
            }
            else if (_lueur.activeInHierarchy)
            {
                // The chip cannot move now, so a glow left on from an earlier frame is switched
                // off.
                _lueur.SetActive(false);
            }
        }

        /// <summary>
        /// Starts a swap: it locks all chips, hides the glow, counts the move and plays the sound
        /// before the coroutine runs. The cooldown adds a 0.1 s pause before input is accepted
        /// again.
        /// </summary>
        private void Move(bool cooldown = true)
        {
            IsAnimating = true;
            _lueur.SetActive(false);
            NeutronLevelManager.Moves++;
            audioSource.Play();
            StartCoroutine(AnimateJetons(gris[NeutronLevelManager.GrayToTrack].transform, gameObject.transform, cooldown));
        }

        /// <summary>
        /// Moves g toward j's position and j toward g's in five equal steps, one per frame. It then
        /// snaps both to the exact swapped positions, so step rounding cannot build up. For
        /// example, with the gray chip at x 0 and this chip at x 100, each step moves them 20 units
        /// toward each other.
        /// </summary>
        private System.Collections.IEnumerator AnimateJetons(Transform g, Transform j, bool cooldown)
        {
            var grayPos = g.position;
            var myPos   = j.position;
            var pas = new Vector3((myPos.x - grayPos.x) / 5, (myPos.y - grayPos.y) / 5,
                (myPos.z - grayPos.z) / 5);
            for (var i = 0; i < 5; i++)
            {
                g.Translate(pas);
                j.Translate(-pas);
                yield return new WaitForEndOfFrame();
            }

            g.position = myPos;
            j.position = grayPos;
            // The counter never goes below zero.
            if (MovesWithStars > 0)
            {
                MovesWithStars--;
            }
            if (cooldown)
            {
                yield return new WaitForSeconds(0.1f);
            }
            // Victory is checked only after the lock is released and the final positions are set.
            IsAnimating = false;
            DetectVictory();
        }

        /// <summary>
        /// Looks for the object tagged Case at exactly this chip's position plus one on z.
        /// Vector3.Equals needs an exact match, so squares must line up with the chips precisely.
        /// isCorrect stays false when no such square exists.
        /// </summary>
        public void DetectVictory()
        {
            var squares = GameObject.FindGameObjectsWithTag("Case");
            isCorrect = false;
            foreach (var square in squares)
            {
                if (!square.transform.position.Equals(new Vector3(transform.position.x, transform.position.y, transform.position.z + 1)))
                {
                    continue;
                }

                isCorrect = "#" + ColorUtility.ToHtmlStringRGB(square.GetComponent<SpriteRenderer>().color) == colorToTrack;
                break;
            }
        }

        /// <summary>
        /// Cached result of CanMove(false) for the move count stored in _lastMoves.
        /// </summary>
        private bool _lastMove;
        /// <summary>
        /// Decides whether the tracked gray chip is a legal swap partner. With useCache it
        /// recomputes only when NeutronLevelManager.Moves changes. NeutronGrayChip also increments
        /// Moves when another gray chip is selected, which refreshes this cache.
        /// </summary>
        private bool CanMove(bool useCache = true)
        {
            if (MovesWithStars > 0)
            {
                return true;
            }
            if (useCache)
            {
                if (_lastMoves == NeutronLevelManager.Moves)
                {
                    return _lastMove;
                }

                _lastMoves = NeutronLevelManager.Moves;
                _lastMove  = CanMove(false);
                return _lastMove;
            }
            var grayChip = gris[NeutronLevelManager.GrayToTrack];
            // Chips more than 0.5 apart on z are on different layers and never swap.
            if (Mathf.Abs(grayChip.transform.position.z - transform.position.z) > .5f)
            {
                return false;
            }

            var direction = transform.position - grayChip.transform.position;
            // Orthogonal case on a 100-unit grid: an offset of (100, 0) gives a squared distance
            // of 10000 with one axis zero. The test accepts any squared distance below 10000.1.
            if (direction.sqrMagnitude - 10000f < 0.1f)
            {
                if (direction.x == 0 || direction.y == 0)
                {
                    return true;
                }
            }

            // Diagonal case: an offset of (100, 100) gives 20000. The swap is refused when a chip
            // in Jetons lies within a squared distance of 10000.1 of both the gray chip and this
            // one, such as a chip on either corner between them.
            if (direction.sqrMagnitude - 20000f < 0.1f)
            {
                var goodDirection = true;
                foreach (var jeton in Jetons)
                {
                    if ((grayChip.transform.position - jeton.transform.position).sqrMagnitude - 10000f < 0.1f
                        && (transform.position - jeton.transform.position).sqrMagnitude - 10000f < 0.1f)
                    {
                        goodDirection = false;
                        break;
                    }
                }

                if (goodDirection)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Empties the static list as soon as any chip is destroyed, for example on scene unload,
        /// so the next scene's chips start with an empty list.
        /// </summary>
        private void OnDestroy()
        {
            if (Jetons.Count != 0)
            {
                Jetons.Clear();
            }
        }
    }
}
