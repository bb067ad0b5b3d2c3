// Stand-in for Unity's UnityEngine.UI selectables (Selectable, Button, Toggle, ToggleGroup, Scrollbar, Dropdown): values kept, events fired.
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
        public ToggleGroup group { get; set; }

        // Setting isOn fires onValueChanged when the value changes, as in Unity. In a group, turning one on turns the
        // one that was on off first; the one on cannot be turned off unless the group allows it.
        public bool isOn
        {
            get { return mIsOn; }
            set
            {
                if (mIsOn == value || (!value && group != null && !group.allowSwitchOff)) return;
                mIsOn = value;
                if (value && group != null)
                    foreach (Toggle other in FindObjectsOfType<Toggle>())
                        if (other != this && other.group == group && other.mIsOn) { other.mIsOn = false; other.onValueChanged.Invoke(false); }
                onValueChanged.Invoke(value);
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (isActiveAndEnabled && IsInteractable()) isOn = !isOn;
        }
    }

    // The toggles whose group it is are tabs: one at a time is on.
    public class ToggleGroup : UIBehaviour
    {
        public bool allowSwitchOff;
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
