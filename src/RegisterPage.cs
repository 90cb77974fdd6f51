using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class RegisterPage : MonoBehaviour {
    public TMP_InputField username;
    public TMP_InputField email;
    public TMP_InputField password;
    public GameObject errorText;

    public void Register() {
        StartCoroutine(RegisterAccount());
    }

    private IEnumerator RegisterAccount() {
        var api = new ApiClient.Register();
        yield return StartCoroutine(api.Post(username.text, email.text, password.text));
        // The new account signs in on the login page.
        if (api.Result is true) {
            SceneManager.LoadScene("Login");
        } else {
            errorText.SetActive(true);
        }
    }
}
