/*
 * Translates a TextMeshPro text on Start and again in LateUpdate whenever it differs from the last
 * translated value, so text set later by other code is translated too. Only Start moves Arabic
 * text from top-left to top-right.
 */
using TMPro;
using UnityEngine;

namespace DranoNex
{
    public class TmpTextTranslator : MonoBehaviour
    {
        private string _lastText = "";
        private TMP_Text _text;
        private void Start()
        {
            _text = GetComponent<TMP_Text>();
            _text.text = Translator.Current.Translate(_text.text);
            if (Translator.Current.Language == "arabic" && _text.alignment == TextAlignmentOptions.TopLeft)
            {
                _text.alignment = TextAlignmentOptions.TopRight;
            }

            _lastText = _text.text;
        }

        private void LateUpdate()
        {
            if (_lastText == _text.text) return;
            _text = GetComponent<TMP_Text>();
            _text.text = Translator.Current.Translate(_text.text);
            _lastText = _text.text;
        }
    }
}
