/*
 * Loads the table for LanguageHelper's current language from Resources "Translates/<language>" and
 * translates by plain substring replacement. The static constructor runs Reload, so Current is
 * built on first use of the class. If no asset is found, Current keeps its previous value, or
 * stays null the first time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace DranoNex
{
    public class Translator
    {
        private readonly List<Tuple<string, string>> _sentences;

        public static Translator Current;

        static Translator()
        {
            Reload();
        }

        public static void Reload()
        {
            LanguageHelper.ReloadLanguage();
            var lng = LanguageHelper.CurrentLanguage;
            var textAsset = Resources.Load("Translates/"+lng) as TextAsset;
            if (textAsset != null) Current = new Translator(textAsset.text, lng);
        }
        
        public readonly string Language;

        private Translator(string table, string lng, char rowSeparator = '|', char lineSeparator = '\n')
        {
            Language = lng;
            _sentences = new List<Tuple<string, string>>();
            foreach (var t in table.Split(lineSeparator))
            {
                // Blank lines, such as one after a final newline, are skipped; any other line must
                // hold exactly one '|' or construction throws. Lines split on '\n' only, so a '\r'
                // stays at the end of the target.
                if (t == "") continue;
                var pair = t.Split(rowSeparator);
                if (pair.Length != 2)
                {
                    throw new InvalidDataException("Line contains an illegal number of rows.");
                }

                // A literal backslash-n in the table becomes a real line break on both sides.
                _sentences.Add(new Tuple<string, string>(pair[0].Replace("\\n", "\n"), 
                    pair[1].Replace("\\n", "\n")));
            }

            // Longest source first, so with "Play" and "Play again" the longer phrase is replaced
            // whole before "Play" can match inside it.
            _sentences = _sentences.OrderByDescending(x => x.Item1.Length).ToList();
        }

        public string Represent(string rowSeparator = "|", string lineSeparator = "\n")
        {
            var str = "";
            for (var i = 0; i < _sentences.Count; i++)
            {
                str += _sentences.ElementAt(i).Item1 + rowSeparator +
                       _sentences.ElementAt(i).Item2 + (i != _sentences.Count-1? lineSeparator : "");
            }

            return str;
        }

        /// <summary>
        /// Pairs apply one after another to the running result, so a later source can also match
        /// inside text an earlier pair produced.
        /// </summary>
        public string Translate(string text)
        {
            var strReturn = text;
            for (var i = 0; i < _sentences.Count; i++)
            {
                strReturn = strReturn.Replace(_sentences.ElementAt(i).Item1, _sentences.ElementAt(i).Item2);
            }

            return strReturn;
        }

        /// <summary>
        /// True when any source appears as a substring; an empty table gives false.
        /// </summary>
        public bool CanTranslate(string text)
        {
            var str = text;
            for (var i = 0; i < _sentences.Count; i++)
            {
                if (str.Contains(_sentences.ElementAt(i).Item1))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
