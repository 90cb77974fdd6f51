/*
 * Coroutine that posts one score as JSON, with the account token from stored prefs sent in a Token
 * header, and then sets Result from the response text. The nested type copies the four fields that
 * make up the request body.
 */
using System;
using System.Collections;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

namespace ApiClient
{
    public class ScoreboardPush
    {
        /// <summary>
        /// Null until a response arrives without a transport or protocol error; it is then true
        /// only if the body contains the success phrase, otherwise false. Errors leave it
        /// unchanged.
        /// </summary>
        public bool? Result;

        public IEnumerator Post(ScoreBoardElement element)
        {
            using var uwr = new UnityWebRequest(ApiInfo.TetraSwapUrl + "/api/1.1/insertscore",
                UnityWebRequest.kHttpVerbPOST);
            var t = JsonConvert.SerializeObject(new ScoreboardElementWithoutId(element));
            var bodyRaw = System.Text.Encoding.UTF8.GetBytes(t);
            uwr.uploadHandler = new UploadHandlerRaw(bodyRaw);
            uwr.downloadHandler = new DownloadHandlerBuffer();
            uwr.SetRequestHeader("Token", BetterPlayerPrefs.Prefs.Get<String>("AccountToken", null, true));
            uwr.SetRequestHeader("Content-Type", "application/json");

            yield return uwr.SendWebRequest();
            if (uwr.result == UnityWebRequest.Result.ConnectionError
                || uwr.result == UnityWebRequest.Result.ProtocolError)
            {
                Debug.LogError(uwr.error);
                // On failure the response body is logged along with the error text.
                Debug.Log(uwr.downloadHandler.text);
            }
            else
            {
                var message = uwr.downloadHandler.text;
                Result = message.Contains("Successfully inserted !");
            }

            yield return new WaitForSeconds(0.01f);
        }


        /// <summary>
        /// Only these four properties go into the serialized body, whatever other members the
        /// passed element has.
        /// </summary>
        private class ScoreboardElementWithoutId
        {
            public int UserID { get; set; }
            public string Level { get; set; }
            public int Score { get; set; }
            public int Stars { get; set; }

            public ScoreboardElementWithoutId(ScoreBoardElement e)
            {
                Level = e.Level;
                Score = e.Score;
                Stars = e.Stars;
                UserID = e.UserID;
            }
        }
    }
}
