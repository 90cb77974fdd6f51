/*
 * Asks the server to enable premium for the stored user with a code, as a coroutine, sending the
 * account token as a header. The reply text is matched exactly against known messages to set
 * Status, and only the activation message sets Result to true.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json;

namespace ApiClient {
	public class PremiumEnabler {
		public Results Status;
		public bool? Result;

		public IEnumerator Post(string code) {
			using UnityWebRequest www =
				new UnityWebRequest(ApiInfo.TetraSwapUrl + "/api/1.3/enablepremium/" + BetterPlayerPrefs.Prefs.Get<int>("UserID", 0, false), "POST");

			// The JSON body is built by hand as an object with a single Item1 string, and double
			// quotes in the code are escaped so they stay inside that string.
			byte[] bytes = Encoding.UTF8.GetBytes("{\"Item1\":\"" + code.Replace("\"", "\\\"") + "\"}");
			www.uploadHandler = new UploadHandlerRaw(bytes);
			www.downloadHandler = new DownloadHandlerBuffer();

			www.SetRequestHeader("Token", BetterPlayerPrefs.Prefs.Get<string>("AccountToken", null, true));
			www.SetRequestHeader("Content-Type", "application/json");

			yield return www.SendWebRequest();

			switch (www.result) {
				case UnityWebRequest.Result.ConnectionError:
				case UnityWebRequest.Result.ProtocolError: {
					Debug.LogError(www.error);
					Debug.Log(www.downloadHandler.text);
					break;
				}
				default: {
					string result = www.downloadHandler.text;
					// Result is false for every reply that arrives, so only the activation message
					// below flips it.
					Result = false;
					switch (result) {
						case "Authentification failed": {
							Status = Results.AuthFail;
							break;
						}
						case "Request failed": {
							Status = Results.ReqFail;
							break;
						}
						case "Code doesn't exist": {
							Status = Results.CodeDontExist;
							break;
						}
						case "Already premium !": {
							Status = Results.AlreadyPremium;
							break;
						}
						case "Premium activated": {
							Status = Results.Success;
							Result = true;
							break;
						}
						// Any reply not listed above, including a known message with different
						// spacing or case, counts as Error.
						default: {
							Status = Results.Error;
							break;
						}
					}
					break;
				}
			}
			yield return new WaitForSeconds(.01f);
		}
		
		/// <summary>
		/// AuthFail is the first member, so Status reads AuthFail until a reply sets it.
		/// </summary>
		public enum Results {
			AuthFail,
			ReqFail,
			CodeDontExist,
			Success,
			AlreadyPremium,
			Error
		}
	}
}
