/*
 * Downloads the premium level list for the current local date as a coroutine and stores the parsed
 * array in Result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json;

namespace ApiClient {
	public class PremiumLevels {
		public Neutron.NeutronLevel[] Result;
		
		public IEnumerator Get() {
			using UnityWebRequest www =
				UnityWebRequest.Get(ApiInfo.TetraSwapUrl + "/api/1.3/premiumlevels/" + DateTime.Now.ToString("MM-dd-yyyy"));
			yield return www.SendWebRequest();

			// Errors are only logged and Result keeps its earlier value; otherwise the body must
			// be a JSON array of levels, and a literal null body gives a null array.
			switch (www.result) {
				case UnityWebRequest.Result.ConnectionError:
				case UnityWebRequest.Result.ProtocolError: {
                    Debug.LogError(www.error);
					break;
				}
				default: {
                    string result = www.downloadHandler.text;
					Result = JsonConvert.DeserializeObject<Neutron.NeutronLevel[]>(result);
					break;
				}
			}
			yield return new WaitForSeconds(.01f);
		}
	}
}
