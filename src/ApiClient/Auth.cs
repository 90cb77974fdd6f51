/*
 * Logs in by posting the login and the SHA-256 hex of the password to the account API's auth
 * endpoint, then keeps the returned token. Post is a coroutine, so the caller must run it to its
 * end before reading Result and Token.
 */
using System;
using System.Collections;
using System.Security.Cryptography;
using System.Text;
using JetBrains.Annotations;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

namespace ApiClient
{
    public class Auth
    {
        public IEnumerator Post(string login, string password)
        {
            using var www = new UnityWebRequest(ApiInfo.TalmeroAccountUrl + "/api/1.1/auth", "POST");
            // Newtonsoft serializes the Tuple as {"Item1": login, "Item2": hash}, so the plain
            // password never goes into the body.
            var bodyRaw = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new Tuple<string, string>(login, ComputeSha256Hash(password))));
            www.uploadHandler = new UploadHandlerRaw(bodyRaw);
            www.downloadHandler = new DownloadHandlerBuffer();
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
                    // All newlines and spaces are stripped before the checks. This is why the
                    // failure text is matched with no spaces.
                    var result = www.downloadHandler.text.Replace("\n", "").Replace(" ", "");
                    // A body of exactly 50 characters with no failure marker counts as success. A
                    // 49-character body, or one holding the marker, gives false.
                    Result = !result.Contains("Authentificationfailed!") && result.Length == 50;

                    if (Result == true) Token = result;
                    break;
            }

            yield return new WaitForSeconds(0.01f);
        }

        /// <summary>
        /// Computes the SHA-256 hash of a string.
        /// </summary>
        /// <param name="rawData">The string to hash</param>
        /// <returns>The hash as a lowercase hexadecimal string</returns>
        public static string ComputeSha256Hash(string rawData)
        {
            // Create a SHA256   
            using var sha256Hash = SHA256.Create();
            // ComputeHash - returns byte array  
            var bytes = sha256Hash.ComputeHash(Encoding.UTF8.GetBytes(rawData));

            // Convert byte array to a string   
            var builder = new StringBuilder();
            // Each of the 32 hash bytes becomes two lowercase hex digits, giving 64 characters.
            foreach (var t in bytes)
                builder.Append(t.ToString("x2"));

            return builder.ToString();
        }
        
        /// <summary>
        /// Null until a response arrives without a connection or protocol error, and it stays null
        /// on such errors. False means the server answered but the token test failed.
        /// </summary>
        public bool? Result { get; private set; }
        /// <summary>
        /// Only written when Result is true. A failed attempt does not clear a token from an
        /// earlier call.
        /// </summary>
        [CanBeNull] public string Token { get; private set; }
    }
}
