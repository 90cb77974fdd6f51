/*
 * One music entry of the carousel. Reload sets its track and labels it from prefs as "Enabled",
 * "Owned" or the price "100". Clicking it selects the track, first paying 100 coins if it is not
 * owned, then refreshes the visible entries and the coin display and pushes prefs to the server.
 * The child named "Skinimage" plays the track through musicPlayer, and Reload must have set a
 * parent before the first purchase click.
 */
using BetterPlayerPrefs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;
using Transform = UnityEngine.Transform;

namespace Obvitor
{
    public class ObvitorMusicElement : MonoBehaviour
    {
        private int _id;
        private ObvitorMusicArrow _parent;
        public GameObject vousEtesPauvre;
        
        public AudioSource musicPlayer;
        
        // Start is called before the first frame update
        private void Start()
        {
            GetComponent<Button>().onClick.AddListener(() =>
            {
                // Clicking the already selected track does nothing.
                if (Prefs.Get("ActualMusic", 0) == _id) return;
                // With no stored flag, track 0 counts as owned and every other track as unowned.
                if (!Prefs.Get("OwnsMusic-" + _id, _id == 0))
                {
                    // With 130 coins a purchase leaves 30; with 99 the warning shows and nothing
                    // is saved.
                    if (Prefs.Get("Coins", 0) >= 100)
                    {
                        Prefs.Set("Coins", Prefs.Get("Coins", 0) - 100);
                    }
                    else
                    {
                        // Turning it off then on restarts the warning even when it is already
                        // visible.
                        vousEtesPauvre.SetActive(false);
                        vousEtesPauvre.SetActive(true);
                        return;
                    }
                }
                Prefs.Set("ActualMusic", _id);
                Prefs.Set("OwnsMusic-"+_id, true);
                _parent.ReloadAllElements();
                Coins.Current.Reload();
                Prefs.UpdateServer();
            });
            // The listener reads _id when clicked, so the preview follows later Reload calls.
            foreach (Transform t in gameObject.transform)
            {
                if (t.name != "Skinimage") continue;
                t.GetComponent<Button>().onClick.AddListener(() =>
                {
                    musicPlayer.Stop();
                    musicPlayer.clip = TextureCache.Current.musics[_id];
                    musicPlayer.Play();
                });
            }
        }
        
        /// <summary>
        /// An id of -1 and a null parent keep the current values, so a bare call only refreshes the
        /// label and icon.
        /// </summary>
        public void Reload(int id = -1, ObvitorMusicArrow parent = null)
        {
            if (id != -1) _id = id;
            if (parent != null) _parent = parent;
            foreach (Transform t in gameObject.transform)
            {
                switch (t.name)
                {
                    case "Text":
                        var texte = t.GetComponent<TMP_Text>();
                        texte.text = (Prefs.Get("ActualMusic", 0) == _id ? "Enabled" :
                        (Prefs.Get("OwnsMusic-" + _id, _id == 0) ? "Owned" : "100"));
                        break;
                    case "Skinimage":
                        t.GetComponent<Image>().sprite = TextureCache.Current.musicsIcons[_id];
                        t.GetComponent<Button>().onClick.AddListener(() =>
                        {
                            return;
                        });
                        break;
                }
            }
        }
    }
}
