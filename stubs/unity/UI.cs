// Stand-in of the Unity engine's UI (UnityEngine.UI) and of TextMesh Pro (TMPro): the widgets
// hold their values plainly, and setting one by code fires no event.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
    }

    public class Text : MonoBehaviour
    {
        public string text = "";
    }

    public class Toggle : Selectable
    {
        public bool isOn;
    }

    public class InputField : Selectable
    {
        public string text = "";
    }

    public class Dropdown : Selectable
    {
        public List<OptionData> options = new();
        /// <summary>
        /// Setting value here neither refreshes captionText nor clamps the value to the options;
        /// Unity's Dropdown and TMP_Dropdown do both.
        /// </summary>
        public int value;
        public Text captionText;

        [Serializable]
        public class OptionData
        {
            public string text;
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
        }
    }
}

namespace TMPro
{
    using UnityEngine;
    using UnityEngine.UI;

    public class TMP_Text : MonoBehaviour
    {
        public string text = "";
    }

    public class TMP_InputField : Selectable
    {
        public string text = "";
    }

    public class TMP_Dropdown : Selectable
    {
        public List<OptionData> options = new();
        public int value;
        public TMP_Text captionText;

        [Serializable]
        public class OptionData
        {
            public string text;
            public Sprite image;
            public Color color;
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public OptionData(string text, Sprite image, Color color) { this.text = text; this.image = image; this.color = color; }
        }
    }
}
