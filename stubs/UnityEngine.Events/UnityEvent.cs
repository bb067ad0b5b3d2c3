// Stand-in for Unity's UnityEngine.Events (UnityEvent, UnityEvent<T>, UnityAction): runtime listeners, invoked in order.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    // Runtime listeners belong to the event object itself: a copy made by Instantiate starts without them, as in Unity.
    [Serializable]
    public class UnityEvent
    {
        private static readonly ConditionalWeakTable<UnityEvent, List<UnityAction>> sCalls = new ConditionalWeakTable<UnityEvent, List<UnityAction>>();
        private List<UnityAction> Calls { get { return sCalls.GetValue(this, e => new List<UnityAction>()); } }

        public void AddListener(UnityAction call) { Calls.Add(call); }
        public void RemoveListener(UnityAction call) { Calls.RemoveAll(c => c == call); }
        public void Invoke() { foreach (UnityAction c in Calls.ToArray()) c(); }
    }

    [Serializable]
    public class UnityEvent<T0>
    {
        private static readonly ConditionalWeakTable<UnityEvent<T0>, List<UnityAction<T0>>> sCalls = new ConditionalWeakTable<UnityEvent<T0>, List<UnityAction<T0>>>();
        private List<UnityAction<T0>> Calls { get { return sCalls.GetValue(this, e => new List<UnityAction<T0>>()); } }

        public void AddListener(UnityAction<T0> call) { Calls.Add(call); }
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> c in Calls.ToArray()) c(arg0); }
    }
}
