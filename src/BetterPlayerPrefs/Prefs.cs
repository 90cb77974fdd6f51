using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace BetterPlayerPrefs
{
    /// <summary>
    /// The Prefs static class.
    /// </summary>
    public static class Prefs
    {
        /// <summary>
        /// PlayerPrefs field name.
        /// </summary>
        public const string PlayerPrefsName = "BetterPlayerPrefs";

        /// <summary>
        /// A delegate representing a method which can be subscribed to the OnUpdateToServer change event
        /// </summary>
        public delegate void Updated(object sender, string prefs);

        /// <summary>
        /// The field defining if the script can run or not.
        /// </summary>
        public static bool IsActive = true;

        /// <summary>
        /// The event which will be invoked when the prefs are updated.
        /// </summary>
        public static event Updated OnUpdateToServer;

        /// <summary>
        /// Sends the public snapshot to subscribers. Throws if Prefs is inactive or the stored data
        /// cannot be parsed.
        /// </summary>
        public static void UpdateServer()
        {
            OnUpdateToServer?.Invoke(null, GetAllAsJson());
        }

        /// <summary>
        /// Get all the prefs.
        /// </summary>
        /// <param name="isPrivate">Defines if we want to search in the public prefs or the private ones.</param>
        /// <typeparam name="T">The type of the prefs we want to have (for security we cannot return them all).</typeparam>
        /// <returns>A Json string containing the prefs.</returns>
        public static string GetAllAsJson<T>(bool isPrivate = false)
        {
            // The hash covers only the public snapshot, so private entries never affect the check.
            // A missing BPP.Integrity counts as valid.
            if (!IsActive) throw new Exception();

            // If it's not equals it may be corrupted
            if (!CheckIntegrity(GetAllAsJson()))
            {
                // Deactivate before loading Danger so that any call made before the scene switch
                // throws instead of touching storage.
                IsActive = false;
                SceneManager.LoadScene("Danger");
                throw new Exception();
            }

            try
            {
                // Layout: "BetterPlayerPrefs[Private]-types" holds a JSON list of type full names,
                // and "BetterPlayerPrefs[Private]-{type}" holds that type's list. Example: a
                // private string pref lives under "BetterPlayerPrefsPrivate-System.String".
                var types = JsonConvert.DeserializeObject<List<string>>(
                    PlayerPrefs.GetString($"{PlayerPrefsName}{(isPrivate ? "Private" : "")}-types", "[]"));

                if (types.Contains(typeof(T).FullName)) return PlayerPrefs.GetString($"{PlayerPrefsName}{(isPrivate ? "Private" : "")}-{typeof(T).FullName}", "[]");

                // The first access to a type registers it even when it has no values, and "[]" is
                // returned.
                types.Add(typeof(T).FullName);
                    
                PlayerPrefs.SetString($"{PlayerPrefsName}{(isPrivate ? "Private" : "")}-types", JsonConvert.SerializeObject(types));
                // A newly registered public type adds an empty list to the hashed snapshot, so the
                // stored hash must be refreshed here or the next check fails.
                PlayerPrefs.SetString("BPP.Integrity", Chiffrement.ComputeSha256Hash(Chiffrement.EncryptOrDecrypt(GetAllAsJson())));

                return PlayerPrefs.GetString($"{PlayerPrefsName}{(isPrivate ? "Private" : "")}-{typeof(T).FullName}", "[]");
            }
            catch (Exception e)
            {
                // Any parse or storage failure is handled like corruption.
                Debug.Log(e);
                
                IsActive = false;
                SceneManager.LoadScene("Danger");
                throw new Exception();
            }
        }

        /// <summary>
        /// Get all the prefs.
        /// </summary>
        /// <returns>A Json string containing the prefs.</returns>
        public static string GetAllAsJson()
        {
            // Builds the snapshot of public prefs only. The integrity hash is computed over this
            // exact string, so its format and key order must stay stable between writes and reads.
            if (!IsActive) throw new Exception();

            var result = new Dictionary<string, List<Preference<object>>>();

            try
            {
                // A listed type with no stored list becomes an empty list. A duplicate name in the
                // types list makes Add throw and sends the app to Danger.
                foreach (var type in JsonConvert.DeserializeObject<List<string>>(
                             PlayerPrefs.GetString($"{PlayerPrefsName}-types", "[]")))
                    result.Add(type,
                        JsonConvert.DeserializeObject<List<Preference<object>>>(
                            PlayerPrefs.GetString($"{PlayerPrefsName}-{type}", "[]")));

                // Keys come out in reverse registration order. Changing this order changes the
                // hash and invalidates every stored one.
                result = result.Reverse();
            }
            catch (Exception e)
            {
                Debug.Log(e);
                
                IsActive = false;
                SceneManager.LoadScene("Danger");
                throw new Exception();
            }

            return JsonConvert.SerializeObject(result);
        }

        /// <summary>
        /// Delete all the prefs.
        /// </summary>
        public static void DeleteAll()
        {
            // Only the per-type lists are removed. The types list and private prefs remain, so
            // each type comes back as an empty list, and the hash is recomputed over that.
            if (!IsActive) throw new Exception();

            try
            {
                foreach (var type in JsonConvert.DeserializeObject<List<string>>(
                             PlayerPrefs.GetString($"{PlayerPrefsName}-types", "[]")))
                    PlayerPrefs.DeleteKey($"{PlayerPrefsName}-{type}");

                PlayerPrefs.SetString("BPP.Integrity", Chiffrement.ComputeSha256Hash(Chiffrement.EncryptOrDecrypt(GetAllAsJson())));
            }
            catch (Exception e)
            {
                Debug.Log(e);
                
                IsActive = false;
                SceneManager.LoadScene("Danger");
                throw new Exception();
            }
        }

        /// <summary>
        /// Set all PlayerPrefs from a Json string.
        /// </summary>
        /// <param name="json">The Json string.</param>
        /// <remarks>All the prefs will be deleted by this operation. Please make sure that you really want it.</remarks>
        public static void SetAllFromJson(string json)
        {
            // No integrity check is done here. Each type in json replaces its stored list
            // wholesale, and the types list only grows. A null or "null" json makes the loop
            // throw.
            if (!IsActive) throw new Exception();

            var prefs = JsonConvert.DeserializeObject<Dictionary<string, List<Preference<object>>>>(json);
            var types = JsonConvert.DeserializeObject<List<string>>(PlayerPrefs.GetString("BetterPlayerPrefs-types", "[]"));

            // ReSharper disable once PossibleNullReferenceException
            foreach (var type in prefs)
            {
                if (!types.Contains(type.Key))
                    types.Add(type.Key);

                PlayerPrefs.SetString($"{PlayerPrefsName}-{type.Key}", JsonConvert.SerializeObject(type.Value));
            }

            PlayerPrefs.SetString($"{PlayerPrefsName}-types",
                JsonConvert.SerializeObject(types));
            // The hash is written after the types list so it covers the new snapshot.
            PlayerPrefs.SetString("BPP.Integrity", Chiffrement.ComputeSha256Hash(Chiffrement.EncryptOrDecrypt(GetAllAsJson())));
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Get all the prefs.
        /// </summary>
        /// <param name="isPrivate">Defines if we want to search in the public prefs or the private ones.</param>
        /// <typeparam name="T">The type of the prefs we want to have (for security we cannot return them all).</typeparam>
        /// <returns>A list containing all preferences.</returns>
        public static List<Preference<T>> GetAllAsList<T>(bool isPrivate = false)
        {
            if (!IsActive) throw new Exception();

            var json = GetAllAsJson<T>(isPrivate);

            // "[]" is both the default for an unset type and an empty stored list. Either way an
            // empty list is returned.
            return json == "[]"
                ? new List<Preference<T>>()
                : JsonConvert.DeserializeObject<List<Preference<T>>>(GetAllAsJson<T>(isPrivate));
        }

        /// <summary>
        /// Get a value from PlayerPrefs.
        /// </summary>
        /// <param name="name">The name of the preference.</param>
        /// <param name="defaultValue">The value returned if the preferences hasn't been set.</param>
        /// <param name="isPrivate">Defines if we want to search in the public prefs or the private ones.</param>
        /// <typeparam name="T">The type of the value.</typeparam>
        /// <returns></returns>
        public static T Get<T>(string name, T defaultValue = default, bool isPrivate = false)
        {
            // Each type and each public or private scope is a separate namespace, so Get<int>("a")
            // never sees a string "a". The first entry with the name wins.
            if (!IsActive) throw new Exception();

            foreach (var preference in GetAllAsList<T>(isPrivate))
                if (preference.Name == name)
                    return preference.Value;

            return defaultValue;
        }

        /// <summary>
        /// Set a value to PlayerPrefs.
        /// </summary>
        /// <param name="name">The name of the preference.</param>
        /// <param name="value">The value.</param>
        /// <param name="isPrivate">Defines if we want to search in the public prefs or the private ones.</param>
        /// <typeparam name="T">The type of the value.</typeparam>
        public static void Set<T>(string name, T value, bool isPrivate = false)
        {
            // Updates the first entry with this name or appends a new one, then writes the list,
            // rehashes and saves. The rehash must follow the write, or the next read fails the
            // check and deactivates Prefs.
            if (!IsActive) throw new Exception();

            var set = true;
            var preferences = GetAllAsList<T>(isPrivate);
            foreach (var preference in preferences)
            {
                if (preference.Name != name) continue;

                preference.Value = value;
                set = false;
                break;
            }

            if (set) preferences.Add(new Preference<T>(name, value));

            PlayerPrefs.SetString($"{PlayerPrefsName}{(isPrivate ? "Private" : "")}-{typeof(T).FullName}",
                JsonConvert.SerializeObject(preferences));
            PlayerPrefs.SetString("BPP.Integrity", Chiffrement.ComputeSha256Hash(Chiffrement.EncryptOrDecrypt(GetAllAsJson())));
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Get if a value has been set by developers of your application and/or Unity itself.
        /// </summary>
        /// <param name="name">The name of the preference.</param>
        /// <param name="isPrivate">Defines if we want to search in the public prefs or the private ones.</param>
        /// <typeparam name="T">The type of the value.</typeparam>
        /// <returns></returns>
        public static bool Has<T>(string name, bool isPrivate = false)
        {
            // The IsActive check happens inside GetAllAsList.
            foreach (var preference in GetAllAsList<T>(isPrivate))
                if (preference.Name == name)
                    return true;

            return false;
        }

        /// <summary>
        /// Delete a value from the PlayerPrefs.
        /// </summary>
        /// <param name="name">The name of the preference.</param>
        /// <param name="isPrivate">Defines if we want to search in the public prefs or the private ones.</param>
        /// <typeparam name="T">The type of the value.</typeparam>
        public static void Delete<T>(string name, bool isPrivate = false)
        {
            // Removes matching entries, then writes, rehashes and saves in the same order as Set.
            if (!IsActive) throw new Exception();

            var preferences = GetAllAsList<T>(isPrivate);

            for (var i = 0; i < preferences.Count; i++)
                if (preferences[i].Name == name)
                    preferences.RemoveAt(i);

            PlayerPrefs.SetString($"{PlayerPrefsName}{(isPrivate ? "Private" : "")}-{typeof(T).FullName}",
                JsonConvert.SerializeObject(preferences));
            PlayerPrefs.SetString("BPP.Integrity", Chiffrement.ComputeSha256Hash(Chiffrement.EncryptOrDecrypt(GetAllAsJson())));
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Cleanup all the preferences.
        /// </summary>
        public static void Clear()
        {
            // Wipes every PlayerPrefs key, BPP.Integrity included, and leaves IsActive alone. The
            // next check passes because no hash is stored.
            PlayerPrefs.DeleteAll();
        }

        /// <summary>
        /// Reverse a dictionary.
        /// </summary>
        /// <param name="source">The source dictionary.</param>
        /// <typeparam name="TKey"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <returns>The reversed dictionary.</returns>
        private static Dictionary<TKey, TValue> Reverse<TKey, TValue>(this IDictionary<TKey, TValue> source)
        {
            // Relies on Keys and Values enumerating in the same order. Example: {A,B,C} becomes
            // {C,B,A}. ElementAt makes this quadratic in the number of types.
            var dictionary = new Dictionary<TKey, TValue>();

            for (var i = source.Count - 1; i >= 0; i--)
                dictionary.Add(source.Keys.ElementAt(i), source.Values.ElementAt(i));

            return dictionary;
        }

        /// <summary>
        /// The saved hash defaults to the freshly computed one, so a store with no BPP.Integrity
        /// always passes.
        /// </summary>
        public static bool CheckIntegrity(string prefs)
        {
            var hashPrefs = Chiffrement.ComputeSha256Hash(Chiffrement.EncryptOrDecrypt(prefs));
            var savedPrefs = PlayerPrefs.GetString("BPP.Integrity", hashPrefs);
            return hashPrefs == savedPrefs;
        }
    }
}
