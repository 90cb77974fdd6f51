/*
 * Fetches every scoreboard entry for the given user ID as a coroutine and stores the parsed list
 * in Result.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json;

namespace ApiClient {
	public class UserScoreboard {
		public List<ScoreBoardElement> Result;
		
		public IEnumerator Get(int userId) {
			using UnityWebRequest www =
				UnityWebRequest.Get(ApiInfo.TetraSwapUrl + string.Format("/api/1.1/userscoreboard/{0}", userId));
			yield return www.SendWebRequest();

			// On an error the message is logged and Result keeps any earlier list; a successful
			// body must be a JSON array of score rows.
			switch (www.result) {
				case UnityWebRequest.Result.ConnectionError:
				case UnityWebRequest.Result.ProtocolError: {
                    Debug.LogError(www.error);
					break;
				}
				default: {
                    string result = www.downloadHandler.text;
                    Result = JsonConvert.DeserializeObject<List<ScoreBoardElement>>(result);
					break;
				}
			}
            yield return new WaitForSeconds(.01f);
		}
	}
}
