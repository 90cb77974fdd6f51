/*
 * Keeps the active language as one of five lowercase names. ReloadLanguage reads the saved
 * "Language" pref and falls back to the device language. SetLanguage only saves, so
 * CurrentLanguage changes at the next ReloadLanguage, which Translator.Reload calls.
 */
using BetterPlayerPrefs;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace DranoNex
{
    public static class LanguageHelper
    {
        public static string CurrentLanguage;

        public static void ReloadLanguage()
        {
            CurrentLanguage = Prefs.Get("Language", GetDefaultLanguage(), true);
        }
        
        public static void SetLanguage(string lng)
        {
            Prefs.Set("Language", lng, true);
        }

        /// <summary>
        /// French, Arabic, German and Spanish devices map to their own names; any other device
        /// language gives "english".
        /// </summary>
        private static string GetDefaultLanguage()
        {
            if (Application.systemLanguage == SystemLanguage.French)
            {
                return "french";
            }
            if (Application.systemLanguage == SystemLanguage.Arabic)
            {
                return "arabic";
            }
            if (Application.systemLanguage == SystemLanguage.German)
            {
                return "german";
            }
            return Application.systemLanguage == SystemLanguage.Spanish ? "spanish" : "english";
        }
    }
}
