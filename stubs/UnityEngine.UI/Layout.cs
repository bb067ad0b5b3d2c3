// Stand-in for Unity's UnityEngine.UI ScrollRect and layout components: values kept; no layout pass is run.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] private RectTransform m_Content;
        [SerializeField] private RectTransform m_Viewport;
        private Vector2 mPrevPosition;

        public ScrollRectEvent onValueChanged = new ScrollRectEvent();
        public RectTransform content { get { return m_Content; } set { m_Content = value; } }
        public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }
        public Vector2 velocity { get; set; }

        // 1 = top, 0 = bottom: places the content within the part of it the viewport cannot show.
        public float verticalNormalizedPosition
        {
            get { float hidden = HiddenHeight(); return hidden > 0 ? 1f - m_Content.anchoredPosition.y / hidden : 1f; }
            set { m_Content.anchoredPosition = new Vector2(m_Content.anchoredPosition.x, (1f - value) * Math.Max(0f, HiddenHeight())); }
        }

        public void StopMovement() { velocity = Vector2.zero; }

        private float HiddenHeight() { return m_Content.sizeDelta.y - (m_Viewport != null ? m_Viewport.rect.height : 0f); }

        // As in Unity, onValueChanged is sent after the frame in which the content moved.
        private void LateUpdate()
        {
            if (m_Content == null || m_Content.anchoredPosition == mPrevPosition) return;
            mPrevPosition = m_Content.anchoredPosition;
            onValueChanged.Invoke(new Vector2(0f, verticalNormalizedPosition));
        }
    }

    public class LayoutElement : UIBehaviour
    {
        public float preferredWidth { get; set; } = -1f;
        public float preferredHeight { get; set; } = -1f;
    }

    public class GridLayoutGroup : UIBehaviour
    {
        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
        public Vector2 spacing { get; set; }
    }

    public static class LayoutRebuilder
    {
        // No layout pass exists here; sizes are the values the code set.
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}
