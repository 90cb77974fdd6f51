/*
 * Marks the language radio button that matches the saved language, gives the buttons listed for it
 * their off sprite, and then listens to every radio button. A check saves the chosen language,
 * rebuilds Translator.Current and reloads the active scene so the translator components translate
 * it again.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace DranoNex
{
    public class LanguageChanger : MonoBehaviour
    {
        /// <summary>
        /// Index i here must be the same language as lang.childs[i] and as lang.value.
        /// </summary>
        private readonly string[] _languages = { "english", "french", "arabic", "german", "spanish" };
        public RadioButtonsParent lang;
        private void Start()
        {
            for (var i = 0; i < _languages.Length; i++)
            {
                if (LanguageHelper.CurrentLanguage != _languages[i]) continue;
                foreach (Button t in lang.childs[i].buttons)
                {
                    t.image.sprite = lang.childs[i].off;
                    t.gameObject.GetComponent<RadioButton>().isOn = false;
                }

                lang.childs[i].GetComponent<Button>().image.sprite = lang.childs[i].on;
                lang.childs[i].isOn = true;
                break;
            }
            foreach (RadioButton r in lang.childs)
            {
                r.OnChecked += Element_onChecked;
            }
        }
        
        private void Element_onChecked(object sender, System.EventArgs e)
        {
            LanguageHelper.SetLanguage(_languages[lang.value]);
            Translator.Reload();
            SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
        }
    }
}
