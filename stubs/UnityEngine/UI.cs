// Stand-in for Unity: the UI components (UnityEngine.UI and TMPro) as the scripts use them; what is shown is only kept.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class Selectable : MonoBehaviour
    {
        internal static Selectable focused;
        static int focusframe;
        public bool interactable = true;

        // as in Unity, a field selected during a frame is focused from the next frame on
        public void Select()
        {
            focused = this;
            focusframe = Engine.frame;
        }

        public bool isFocused => focused == this && focusframe < Engine.frame;
    }

    public class Text : MonoBehaviour
    {
        public string text = "";
    }

    public class Image : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Toggle : Selectable
    {
        /// <summary>
        /// Setting isOn raises no onValueChanged event here, unlike Unity's Toggle.
        /// </summary>
        public bool isOn;
    }

    public class InputField : Selectable
    {
        public string text = "";
    }

    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public string text;

            public OptionData(string text)
            {
                this.text = text;
            }
        }

        public List<OptionData> options = new List<OptionData>();
        public Text captionText;
        /// <summary>
        /// Setting value only stores the index, while Unity's Dropdown also refreshes captionText
        /// from options and raises onValueChanged.
        /// </summary>
        public int value;
    }

    public class CanvasScaler : MonoBehaviour
    {
        public Vector2 referenceResolution;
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
        public class OptionData
        {
            public string text;

            public OptionData(string text)
            {
                this.text = text;
            }
        }

        public List<OptionData> options = new List<OptionData>();
        public TMP_Text captionText;
        public int value;
    }
}
