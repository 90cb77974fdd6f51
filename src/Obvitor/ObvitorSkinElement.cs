/*
 * One skin entry of the carousel. Reload sets its skin and labels it from prefs as "Enabled",
 * "Owned" or the price "100". Clicking selects the skin, paying 100 coins first when it is
 * unowned, then refreshes the visible entries and the coin display and pushes prefs to the server.
 * Reload must set a parent before a purchase click.
 */
using BetterPlayerPrefs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

namespace Obvitor
{
    public class ObvitorSkinElement : MonoBehaviour
    {
        private int _id;
        private ObvitorSkinArrow _parent;
        public GameObject vousEtesPauvre;

        // Start is called before the first frame update
        private void Start()
        {
            GetComponent<Button>().onClick.AddListener(() =>
            {
                if (Prefs.Get("ActualSkin", 0) == _id) return;
                // Unless a flag was stored, skin 0 is owned from the start and costs nothing.
                if (!Prefs.Get("OwnsSkin-" + _id, _id == 0))
                {
                    if (Prefs.Get("Coins", 0) >= 100)
                    {
                        Prefs.Set("Coins", Prefs.Get("Coins", 0) - 100);
                    }
                    else
                    {
                        // Turning the warning off and on restarts it even if it is already shown;
                        // no coins or prefs change.
                        vousEtesPauvre.SetActive(false);
                        vousEtesPauvre.SetActive(true);
                        return;
                    }
                }
                Prefs.Set("ActualSkin", _id);
                Prefs.Set("OwnsSkin-"+_id, true);
                _parent.ReloadAllElements();
                Coins.Current.Reload();
                Prefs.UpdateServer();
            });
        }
        
        /// <summary>
        /// Called bare, it keeps the current id and parent and just redraws the label and sprite.
        /// </summary>
        public void Reload(int id = -1, ObvitorSkinArrow parent = null)
        {
            if (id != -1) _id = id;
            if (parent != null) _parent = parent;
            foreach (Transform t in gameObject.transform)
            {
                switch (t.name)
                {
                    case "Text":
                        var texte = t.GetComponent<TMP_Text>();
                        texte.text = (Prefs.Get("ActualSkin", 0) == _id ? "Enabled" :
                        (Prefs.Get("OwnsSkin-" + _id, _id == 0) ? "Owned" : "100"));
                        break;
                    case "Skinimage":
                        t.GetComponent<Image>().sprite = TextureCache.Current.skins[_id]['r'];
                        break;
                }
            }
        }
    }
}
