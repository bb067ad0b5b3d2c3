// Stand-in for Unity's UnityEngine.EventSystems (EventSystem, UIBehaviour, pointer handlers); the console's `click` sends the pointer events.
namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

    public class EventSystem : UIBehaviour
    {
        private static EventSystem sCurrent;

        // The scene's event system; one is made on first use when the scene has none.
        public static EventSystem current
        {
            get
            {
                if (sCurrent == null)
                    sCurrent = new GameObject("EventSystem").AddComponent<EventSystem>();
                return sCurrent;
            }
            set { sCurrent = value; }
        }

        // Nothing is drawn, so no pointer is ever over a UI object: pointer presses reach the game.
        public bool IsPointerOverGameObject() { return false; }
        public bool IsPointerOverGameObject(int pointerId) { return false; }

        private void OnEnable() { sCurrent = this; }
        private void OnDisable() { if (sCurrent == this) sCurrent = null; }
    }
}
