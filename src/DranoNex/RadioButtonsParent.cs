using System;
using UnityEngine;

namespace DranoNex
{
    /// <summary>
    /// A radio group; value is the index in childs of the button that is on, or -1.
    /// </summary>
    public class RadioButtonsParent : MonoBehaviour
    {
        public RadioButton[] childs;

        public int value => Array.FindIndex(childs, c => c.isOn);
    }
}
