/*
 * Forwards mouse drags on this segment to its parent as messages carrying this object's name,
 * ignoring presses that start over UI. The end message is sent only after a drag actually
 * happened.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DragSnakeSegment : MonoBehaviour
{
    private bool mIgnore;
    private bool mDragEnded = true;

    void OnMouseDown()
    {
        mIgnore = EventSystem.current.IsPointerOverGameObject();
    }

    void OnMouseDrag()
    {
        if (mIgnore)
            return;

        transform.parent.SendMessage("OnDragSnakeSegment", this.gameObject.name);

        mDragEnded = false;
    }

    void OnMouseUp()
    {
        if (mIgnore)
            return;

        if (!mDragEnded)
        {
            transform.parent.SendMessage("OnDragSnakeSegmentEnd", this.gameObject.name);
            mDragEnded = true;
        }
    }
}
