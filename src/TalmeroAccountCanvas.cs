using System.Collections;
using ApiClient;
using BetterPlayerPrefs;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class TalmeroAccountCanvas : MonoBehaviour {
    public TMP_Text pseudo;
    public Image avatar;
    public Button giftButton;
    public TMP_InputField giftField;
    public TMP_Text errorText;
    public Button premiumButton;
    
    /// <summary>
    /// Shows "--------" until a pseudo is stored; the premium button is hidden for premium players.
    /// </summary>
    void Start() {
        pseudo.text = Prefs.Get("Pseudo", "--------");
        StartCoroutine(SetSpriteFromUrl(avatar, Prefs.Get<int>("UserID")));

        giftButton.onClick.AddListener(() => {
            StartCoroutine(GiftCard());
        });

        premiumButton.gameObject.SetActive(!Prefs.Get<bool>("Premium"));
    }

    IEnumerator GiftCard() {
        var api = new GiftCardEnabler();
        yield return StartCoroutine(api.Post(giftField.text));
        // Success needs both a true Result and a Success status; a true Result with any other
        // status falls into the error branch.
        if (api.Result is true && api.Status == GiftCardEnabler.Results.Success) {
            errorText.color = Color.white;
            errorText.text = "Gift card activated !";
        } else {
            errorText.color = Color.red;
            // A status outside these listed cases leaves the text unchanged but still turns it
            // red.
            if (api.Status is GiftCardEnabler.Results.ReqFail or GiftCardEnabler.Results.Unknown or GiftCardEnabler.Results.Error)
                errorText.text = "Error while activating the card";
            else if (api.Status is GiftCardEnabler.Results.Incompatible)
                errorText.text = "The code is not compatible with TetraSwap";
            else if (api.Status is GiftCardEnabler.Results.CodeDontExist)
                errorText.text = "The code doesn't exist";
            else if (api.Status is GiftCardEnabler.Results.CodeUsed)
                errorText.text = "Sorry, the code is already used";
        }
    }
    
    /// <summary>
    /// Keeps the current sprite when the download gives no result.
    /// </summary>
    IEnumerator SetSpriteFromUrl(Image img, int userId) {
        var avatarDwn = new Avatar();
        yield return StartCoroutine(avatarDwn.Get(userId));
        if (avatarDwn.Result != null) {
            img.sprite = avatarDwn.Result;
        }
    }

    /// <summary>
    /// Stop is async and is not awaited, so the socket may still be closing when prefs are wiped
    /// and scene 0 loads.
    /// </summary>
    public void Disconnect() {
        DataSync.Stop();
        Prefs.DeleteAll();
        // Runs after DeleteAll, so the token key exists but holds null.
        Prefs.Set<string>("AccountToken", null, true);
        SceneManager.LoadScene(0);
    }

    public void Premium() {
        SceneManager.LoadScene("EnablePremium");
    }

    public void ManageAccount() {
        Application.OpenURL("https://my.talmero.xyz");
    }
}
