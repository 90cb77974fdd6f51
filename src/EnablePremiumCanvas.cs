using System.Collections;
using ApiClient;
using BetterPlayerPrefs;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class EnablePremiumCanvas : MonoBehaviour {
    public TMP_InputField premiumCode;
    public TMP_Text incorrectCode;

    public void GetCode() {
        Application.OpenURL("https://talmero.xyz/tetraswap");
    }

    public void EnableCode() {
        var code = premiumCode.text;
        // An empty or null code shows the message without calling the server.
        if (code is "" or null) {
            StartCoroutine(IncorrectCode());
            return;
        }
        StartCoroutine(EnableCodeCor());
    }

    private IEnumerator EnableCodeCor() {
        var premiumEnable = new PremiumEnabler();
        yield return StartCoroutine(premiumEnable.Post(premiumCode.text));
        // AlreadyPremium is handled like Success, so the premium flag is refreshed from the
        // server.
        if (premiumEnable.Status is PremiumEnabler.Results.Success or PremiumEnabler.Results.AlreadyPremium) {
            var premiumSync = new PremiumSync();
            yield return StartCoroutine(premiumSync.Sync());
            // If the sync fails, the stored Premium flag stays unchanged, yet scene 0 still loads.
            if (premiumSync.Success) {
                Prefs.Set("Premium", premiumSync.Result);
                Prefs.UpdateServer();
            }
            SceneManager.LoadScene(0);
        } else if (premiumEnable.Status == PremiumEnabler.Results.CodeDontExist) {
            StartCoroutine(IncorrectCode());
        } else {
            Debug.Log("Premium enable Error");
        }
    }

    private IEnumerator IncorrectCode() {
        incorrectCode.gameObject.SetActive(true);
        yield return new WaitForSeconds(4);
        incorrectCode.gameObject.SetActive(false);
    }
}
