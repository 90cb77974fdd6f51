/*
 * Fetches one user's data by appending the user string to the getuserdata path, then deserializes
 * the JSON reply into User. Result is left as it was after a transport error and is set to null
 * when parsing fails.
 */
using System;
using System.Collections;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

namespace ApiClient
{
    public class UserData
    {
        public User? Result;
        public IEnumerator Get(string user)
        {
            using var www = UnityWebRequest.Get(ApiInfo.TalmeroAccountUrl + "/api/1.1/getuserdata/" + user);
            yield return www.SendWebRequest();

            switch (www.result)
            {
                case UnityWebRequest.Result.ConnectionError:
                case UnityWebRequest.Result.ProtocolError:
                    // Result is not reset here, so a value from an earlier call stays.
                    Debug.LogError(www.error);
                    break;
                default:
                    var result = www.downloadHandler.text;
                    try
                    {
                        Result = JsonConvert.DeserializeObject<User>(result);
                    }
                    catch (Exception e)
                    {
                        // A parse failure is logged and Result is cleared, so stale data from an
                        // earlier call is not kept.
                        Debug.LogError(e);
                        Result = null;
                    }

                    break;
            }

            yield return new WaitForSeconds(0.01f);
        }
    }
}
