/*
 * Downloads a user's avatar bytes, decodes them into a texture and wraps it in a sprite. The
 * sprite is cached per user id in a static dictionary shared by all instances, so a repeated id
 * returns at once without a request.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace ApiClient
{
    public class Avatar
    {
        /// <summary>
        /// Entries are never removed, and failed downloads are not added, so a failed id is fetched
        /// again next time.
        /// </summary>
        private static readonly Dictionary<int, Sprite> Cache = new Dictionary<int, Sprite>();
        public Sprite Result;
        public IEnumerator Get(int userId)
        {
            if (Cache.ContainsKey(userId))
            {
                Result = Cache[userId];
                yield break;
            }
            
            using var www = UnityWebRequest.Get(ApiInfo.TalmeroAccountUrl + $"/api/1.3/getrawuseravatar/{userId}");
            yield return www.SendWebRequest();

            switch (www.result)
            {
                case UnityWebRequest.Result.ConnectionError:
                case UnityWebRequest.Result.ProtocolError:
                    // On error Result is not touched and may still hold an earlier sprite.
                    Debug.LogError(www.error);
                    break;
                default:
                    var bytes = www.downloadHandler.data;
                    // The 2x2 size is only a placeholder. LoadImage resizes the texture to the
                    // decoded image.
                    var tex = new Texture2D(2, 2);
                    tex.LoadImage(bytes);

                    // Centre pivot at 100 pixels per unit, so a 256x256 image becomes 2.56 by 2.56
                    // units.
                    var sprite = Sprite.Create(tex, new Rect(0.0f, 0.0f, tex.width, tex.height), new Vector2(0.5f, 0.5f), 100.0f);
                    Result = sprite;
                    Cache[userId] = sprite;
                    break;
            }

            yield return new WaitForSeconds(0.01f);
        }
    }
}
