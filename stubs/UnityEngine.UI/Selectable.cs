// Stand-in for Unity's UnityEngine.UI selectables (Selectable, Button, Toggle, Scrollbar, Dropdown): values kept, events fired.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        private bool mInteractable = true;
        public bool interactable { get { return mInteractable; } set { mInteractable = value; } }

        // Interactable itself, and no parent CanvasGroup forbids it (as in Unity).
        public virtual bool IsInteractable()
        {
            if (!mInteractable) return false;
            for (Transform t = transform; t != null; t = t.parent)
            {
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                if (group != null && group.enabled && !group.interactable) return false;
            }
            return true;
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        private readonly ButtonClickedEvent mOnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get { return mOnClick; } }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (isActiveAndEnabled && IsInteractable()) mOnClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        private bool mIsOn;
        public ToggleEvent onValueChanged = new ToggleEvent();

        // Setting isOn fires onValueChanged when the value changes, as in Unity.
        public bool isOn
        {
            get { return mIsOn; }
            set
            {
                if (mIsOn == value) return;
                mIsOn = value;
                onValueChanged.Invoke(value);
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (isActiveAndEnabled && IsInteractable()) isOn = !isOn;
        }
    }

    public class Scrollbar : Selectable
    {
        private float mValue;
        public float value { get { return mValue; } set { mValue = Mathf.Clamp01(value); } }
    }

    public class Dropdown : Selectable
    {
        private readonly List<string> mOptions = new List<string>();
        private int mValue;

        public int value { get { return mValue; } set { mValue = mOptions.Count == 0 ? 0 : Mathf.Clamp(value, 0, mOptions.Count - 1); } }
        public void ClearOptions() { mOptions.Clear(); mValue = 0; }
        public void AddOptions(List<string> options) { mOptions.AddRange(options); }
        internal string shownText { get { return mValue < mOptions.Count ? mOptions[mValue] : ""; } }
    }
}
