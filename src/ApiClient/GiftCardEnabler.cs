/*
 * Redeems a gift code for the stored user as a coroutine. It posts the local coin count and the
 * code, with a SHA-256 hash of both plus the user ID, and sends the account token as a header.
 * Known text replies set a failure Status. Any other reply is read as a coin count, code and hash,
 * and only a matching hash with a recognised code replaces the local coins and reports success.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json;

namespace ApiClient {
	public class GiftCardEnabler {
		public Results Status;
		public bool? Result;

		public IEnumerator Post(string code) {
			using UnityWebRequest www =
				new UnityWebRequest(ApiInfo.TetraSwapUrl + "/api/1.2/usegiftcard/" + BetterPlayerPrefs.Prefs.Get<int>("UserID", 0, false), "POST");

			// The body is a three-item tuple serialized as JSON (Item1 coins, Item2 code, Item3
			// hash), and the hash input joins coins, code and user ID as text, so 50 coins, code
			// "abc" and ID 7 hash "50abc7".
			byte[] bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new Tuple<int, string, string>(
				     BetterPlayerPrefs.Prefs.Get<int>("Coins", 0, false), code,
				     Auth.ComputeSha256Hash(BetterPlayerPrefs.Prefs.Get<int>("Coins", 0, false) + code + BetterPlayerPrefs.Prefs.Get<int>("UserID", 0, false).ToString()))));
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
					// Result becomes false for every reply that reaches this branch and only the
					// success path sets it true; after a transport error it keeps its earlier
					// value, null if never set.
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
						case "Code already used": {
							Status = Results.CodeUsed;
							break;
						}
						case "Incompatible code": {
							Status = Results.CodeUsed;
							break;
						}
						default: {
							try {
								Tuple<int, string, string> receivedCode = JsonConvert.DeserializeObject<Tuple<int, string, string>>(result);
								// The reply is accepted only when hashing the code followed by the
								// coin count reproduces the sent hash; a body that fails to parse
								// throws and lands in the catch as Error.
								if (Auth.ComputeSha256Hash(receivedCode.Item2 + receivedCode.Item1) == receivedCode.Item3) {
									switch (receivedCode.Item2) {
										// compatible codes
										case "480piecestetraswap" or "120piecestetraswap": {
											// The server's coin total overwrites the local value
											// instead of being added to it, and UpdateServer is
											// called before success is recorded.
											BetterPlayerPrefs.Prefs.Set("Coins", receivedCode.Item1, false);
											BetterPlayerPrefs.Prefs.UpdateServer();
											Status = Results.Success;
											Result = true;
											break;
										}
										// incompatible codes
										default: {
											Status = Results.Incompatible;
											break;
										}
									}
								}
								else Status = Results.Error;
							}
							catch {
								Status = Results.Error;
							}
							break;
						}
					}
					break;
				}
			}
			yield return new WaitForSeconds(.01f);
		}
		
		/// <summary>
		/// Unknown is the first member, so Status reads Unknown until a reply sets it.
		/// </summary>
		public enum Results {
			Unknown,
			AuthFail,
			ReqFail,
			CodeDontExist,
			CodeUsed,
			Incompatible,
			Success,
			Error
		}
	}
}
