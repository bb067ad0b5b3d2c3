// Stand-in for Unity's Canvas and CanvasGroup (UnityEngine namespace, as in Unity): values kept, nothing drawn.
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1 }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public float planeDistance { get; set; } = 100f;

        // There is no layout pass to force: nothing is drawn.
        public static void ForceUpdateCanvases() { }
    }

    // Its interactable flag is honoured by the Selectables below it (see Selectable.IsInteractable).
    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
    }
}
