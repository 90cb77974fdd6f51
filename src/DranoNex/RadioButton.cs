using System;
using UnityEngine;
using UnityEngine.UI;

namespace DranoNex
{
    /// <summary>
    /// One choice of a radio group: pressing it turns the group's buttons off, itself on, then raises OnChecked.
    /// </summary>
    [RequireComponent(typeof(Button))]
    public class RadioButton : MonoBehaviour
    {
        public Button[] buttons;
        public Sprite on;
        public Sprite off;
        public bool isOn;

        public event EventHandler OnChecked;

        private void Start()
        {
            var button = GetComponent<Button>();
            button.onClick.AddListener(() =>
            {
                foreach (var t in buttons)
                {
                    t.image.sprite = off;
                    t.GetComponent<RadioButton>().isOn = false;
                }

                button.image.sprite = on;
                isOn = true;
                OnChecked?.Invoke(this, EventArgs.Empty);
            });
        }
    }
}
