// Stand-in for TextMesh Pro (TMPro): TextMeshProUGUI and TMP_InputField keep their text and fire their events.
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string> { }
        public class SubmitEvent : UnityEvent<string> { }

        private string mText = "";
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();

        // Setting the text fires onValueChanged when it changes, as in TMP.
        public string text
        {
            get { return mText; }
            set
            {
                value = value ?? "";
                if (value == mText) return;
                mText = value;
                onValueChanged.Invoke(value);
            }
        }
    }
}
