/*
 * Reads the user's premium flag from the server as a coroutine and checks it against a SHA-256
 * hash built from the locally stored pseudo, user ID and account token. Success reports whether
 * the hash matched, and Result is true only when it matched and the flag was set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json;
using JetBrains.Annotations;

namespace ApiClient {
	public class PremiumSync {
		/// <summary>
		/// Mirrors the JSON reply: Item1 is the premium flag and Item2 is the hash the server
		/// computed.
		/// </summary>
		private class Rslt {
			public bool Item1 { get; [UsedImplicitly] set; }

			public string Item2 { get; [UsedImplicitly] set; }
		}
		
		public bool Result;
		public bool Success;

		public IEnumerator Sync() {
			using UnityWebRequest www =
				UnityWebRequest.Get(ApiInfo.TetraSwapUrl + "/api/1.3/getpremiumstatus/" + BetterPlayerPrefs.Prefs.Get<int>("UserID", 0, false));

			www.SetRequestHeader("Token", BetterPlayerPrefs.Prefs.Get<string>("AccountToken", null, true));;

			yield return www.SendWebRequest();

			switch (www.result) {
				case UnityWebRequest.Result.ConnectionError:
				case UnityWebRequest.Result.ProtocolError: {
					Debug.LogError(www.error);
					break;
				}
				default: {
					string result = www.downloadHandler.text;
					// The hash input order depends on the flag, pseudo then ID then token when
					// premium and token then ID then pseudo when not, so a reply with its flag
					// flipped no longer matches.
					Rslt rslt = JsonConvert.DeserializeObject<Rslt>(result);
					
					// security stuff
					string hash = rslt.Item1
						? Auth.ComputeSha256Hash(
							BetterPlayerPrefs.Prefs.Get<string>("Pseudo", "", false) +
							BetterPlayerPrefs.Prefs.Get<int>("UserID", 0, false).ToString() +
							BetterPlayerPrefs.Prefs.Get<string>("AccountToken", null, true))
						: Auth.ComputeSha256Hash(
							BetterPlayerPrefs.Prefs.Get<string>("AccountToken", null, true) +
							BetterPlayerPrefs.Prefs.Get<int>("UserID", 0, false).ToString() +
							BetterPlayerPrefs.Prefs.Get<string>("Pseudo", "", false));

					// Both fields are left unchanged on a transport error, and this coroutine ends
					// without the short wait the other requests add.
					Success = hash == rslt.Item2;
					Result = hash == rslt.Item2 && rslt.Item1;
					break;
				}
			}
		}
	}
}
