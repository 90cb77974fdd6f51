/*
 * Coroutine that fetches one level's scoreboard over HTTP and deserializes the JSON array into
 * Result, which the caller reads once the coroutine finishes.
 */
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

namespace ApiClient
{
    public class Scoreboard
    {
        public List<ScoreBoardElement> Result;

        public IEnumerator Get(string level)
        {
            using var uwr = UnityWebRequest.Get(ApiInfo.TetraSwapUrl + "/api/1.1/scoreboard/" + level);

            yield return uwr.SendWebRequest();
            // On a connection or protocol error only the error is logged, so Result keeps its
            // previous value, which is null if no fetch has succeeded.
            if (uwr.result == UnityWebRequest.Result.ConnectionError
                || uwr.result == UnityWebRequest.Result.ProtocolError)
                Debug.LogError(uwr.error);
            else
            {
                var scoreboard = uwr.downloadHandler.text;
                Result = JsonConvert.DeserializeObject<List<ScoreBoardElement>>(scoreboard);
            }

            yield return new WaitForSeconds(0.01f);
        }
    }
}
