// Stand-in for Unity's UnityEditor.Events.UnityEventTools (the inspector's event wiring; used by the start to build its scene).
using UnityEngine.Events;

namespace UnityEditor.Events
{
    public static class UnityEventTools
    {
        public static void AddPersistentListener(UnityEvent unityEvent, UnityAction call) { AddVoidPersistentListener(unityEvent, call); }

        public static void AddVoidPersistentListener(UnityEventBase unityEvent, UnityAction call)
        {
            unityEvent.m_Targets.Add((UnityEngine.Object)call.Target);
            unityEvent.m_Methods.Add(call.Method.Name);
        }
    }
}
