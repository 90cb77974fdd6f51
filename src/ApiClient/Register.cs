/*
 * Creates an account on the account server as a coroutine, posting the pseudo, email, a SHA-256
 * hash of the password and the local registration time as JSON. A reply counts as success when it
 * has the shape of a token, which is then kept in Token.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json;
using JetBrains.Annotations;

namespace ApiClient {
	public class Register {
		private class UserRegister {
			public string Pseudo { get; set; }
			public string Email { get; set; }
			public string Password { get; set; }
			public DateTime RegisterDate { get; set; }

			public UserRegister() {}
		}

		/// <summary>
		/// Null until a reply arrives, and it stays null after a transport error.
		/// </summary>
		public bool? Result { get; private set; }
		
		[CanBeNull]
		public string Token { get; private set; }

		public IEnumerator Post(string username, string email, string password) {
			using UnityWebRequest www = new UnityWebRequest(string.Concat(ApiInfo.TalmeroAccountUrl, "/api/1.1/register"), "POST");
			
			// The password is hashed before serializing, so the body carries its digest rather
			// than the plain text.
			byte[] bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new UserRegister {
				Pseudo = username,
				Email = email,
				Password = Auth.ComputeSha256Hash(password),
				RegisterDate = DateTime.Now
			}));
			www.uploadHandler = new UploadHandlerRaw(bytes);
			www.downloadHandler = new DownloadHandlerBuffer();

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
					// Newlines and spaces are stripped first, and success needs both no
					// duplicate-account message and exactly 50 characters left, so only a
					// 50-character reply is stored as Token.
					string result = www.downloadHandler.text.Replace("\n", "").Replace(" ", "");
					Result = !result.Contains("Pseudo/Emailalreadyexists") && result.Length == 50;

					if (Result.Value) {
						Token = result;
					}
	
					break;
				}
			}
			yield return new WaitForSeconds(.01f);
		}
	}
}
