/*
 * Registers a game for the signed-in account by posting its name to the connectgame endpoint,
 * sending the stored account token in a Token header. Result stays null on a transport error and
 * is otherwise true only when the reply contains the success text.
 */
using System.Collections;
using System.Text;
using BetterPlayerPrefs;
using UnityEngine;
using UnityEngine.Networking;

namespace ApiClient
{
    public class ConnectGame
    {
        public bool? Result;

        public IEnumerator Post(string game)
        {
            using var www = new UnityWebRequest(ApiInfo.TalmeroAccountUrl + "/api/1.1/connectgame", "POST");
            // The body is built by hand in the same {"Item1": ...} shape that Newtonsoft gives a
            // Tuple.
            var bodyRaw = Encoding.UTF8.GetBytes("{\"Item1\":\"" + game + "\"}");
            www.uploadHandler = new UploadHandlerRaw(bodyRaw);
            www.downloadHandler = new DownloadHandlerBuffer();
            // Reads the token from the private prefs. This call runs the Prefs integrity check,
            // which can throw and load the Danger scene.
            www.SetRequestHeader("Token", Prefs.Get<string>("AccountToken", null, true));
            www.SetRequestHeader("Content-Type", "application/json");

            yield return www.SendWebRequest();
            switch (www.result)
            {
                case UnityWebRequest.Result.ConnectionError:
                case UnityWebRequest.Result.ProtocolError:
                    Debug.LogError(www.error);
                    Debug.Log(www.downloadHandler.text);
                    break;
                default:
                    var result = www.downloadHandler.text;

                    // Any reply without this exact text, including an empty body, sets Result to
                    // false.
                    Result = result.Contains("Successfully inserted !");
                    break;
            }

            yield return new WaitForSeconds(0.01f);
        }
    }
}
