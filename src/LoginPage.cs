using System.Collections;
using ApiClient;
using BetterPlayerPrefs;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoginPage : MonoBehaviour {
    public TMP_InputField username;
    public TMP_InputField password;
    public GameObject falsePasswordText;
    private Coroutine _auth;

    public void LoadRegisterScene() {
        SceneManager.LoadScene("Register");
    }

    public void Login() {
        if (_auth != null) {
            return;
        }
        _auth = StartCoroutine(Auth());
    }

    private IEnumerator Auth() {
        var api = new Auth();
        yield return StartCoroutine(api.Post(username.text, password.text));
        // Both a true Result and a non-null Token are needed; any other outcome is reported as a
        // wrong password, network errors included.
        if (api.Result is true && api.Token is not null) {
            Prefs.Set("AccountToken", api.Token, true);
            
            var userData = new UserData();
            // Looks up the user by the typed username, after the token is already stored.
            yield return StartCoroutine(userData.Get(username.text));
            
            if (userData.Result is {} user) {
                Prefs.Set("UserID", user.ID);
                Prefs.Set("Pseudo", user.Pseudo);
                
                var con = new ConnectGame();
                yield return StartCoroutine(con.Post("TetraSwap"));
                if (con.Result is true) {
                    var premiumSync = new PremiumSync();
                    yield return StartCoroutine(premiumSync.Sync());
                    // A failed premium sync keeps the previous Premium value but still opens the
                    // account scene.
                    if (premiumSync.Success) {
                        Prefs.Set("Premium", premiumSync.Result);
                    }
                    SceneManager.LoadScene("TalmeroAccount");
                } else {
                    Debug.LogError("Can't connect TetraSwap, Unhandled exception");
                    ErrorText.SetNextErrorText("Can't connect TetraSwap to the account because of a network error, please retry later");
                    SceneManager.LoadScene("Error");
                }
            } else {
                Debug.LogError("Can't get user data, Unhandled exception");
                ErrorText.SetNextErrorText("Can't get the account data because of a network error, please retry later");
                SceneManager.LoadScene("Error");
            }
        } else {
            falsePasswordText.SetActive(true);
            _auth = null;
        }
    }

    private void Update() {
        // Return does nothing while a login is running.
        if (Input.GetKeyDown(KeyCode.Return)) {
            Login();
        }
    }
}
