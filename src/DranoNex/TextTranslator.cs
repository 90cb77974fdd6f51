/*
 * On Start, replaces a UI Text's content with its translation unless the object is tagged
 * "AntiTranslate". For Arabic it right-aligns text that is not middle-centered, and it reverses
 * word order when the original text has a digit. This runs once, so later text changes stay
 * untranslated.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace DranoNex
{
    [RequireComponent(typeof(Text))]
    public class TextTranslator : MonoBehaviour
    {
        private void Start()
        {
            var tr = Translator.Current;
            var t = GetComponent<Text>();
            if (!CompareTag("AntiTranslate"))
            {
                t.text = tr.Language == "arabic" && t.text.Any(char.IsDigit)
                    ? Inverse(tr.Translate(t.text))
                    : tr.Translate(t.text);

                if (t.alignment != TextAnchor.MiddleCenter && tr.Language == "arabic")
                {
                    t.alignment = TextAnchor.MiddleRight;
                }
            }
        }

        /// <summary>
        /// Splits on spaces and joins the words in reverse with spaces around them, so "a b 1"
        /// gives " 1 b a ".
        /// </summary>
        private string Inverse(string text)
        {
            var t = text.Split(' ');
            var r = " ";
            for(var i = t.Length - 1; i > -1; i--)
            {
                r += t[i] + " ";
            }
            Debug.Log("\"" + text + "\" was Inverted to : \"" + r + "\"");
            return r;
        }
    }
}
