// Stand-in for Unity's UnityEngine.Events (UnityEvent, UnityEvent<T>, UnityAction): the scene's persistent calls, then runtime listeners.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    // The wiring a scene file keeps (target and method name): Instantiate copies it with the target remapped, as in Unity.
    [Serializable]
    public abstract class UnityEventBase
    {
        internal List<Object> m_Targets = new List<Object>();
        internal List<string> m_Methods = new List<string>();

        protected void InvokePersistent(object[] args)
        {
            for (int i = 0; i < m_Targets.Count; i++)
            {
                if (m_Targets[i] == null) continue;
                System.Reflection.MethodInfo m = m_Targets[i].GetType().GetMethod(m_Methods[i], Type.EmptyTypes);
                if (m != null) m.Invoke(m_Targets[i], null);
                else m_Targets[i].GetType().GetMethod(m_Methods[i]).Invoke(m_Targets[i], args);
            }
        }
    }

    // Runtime listeners belong to the event object itself: a copy made by Instantiate starts without them, as in Unity.
    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        private static readonly ConditionalWeakTable<UnityEvent, List<UnityAction>> sCalls = new ConditionalWeakTable<UnityEvent, List<UnityAction>>();
        private List<UnityAction> Calls { get { return sCalls.GetValue(this, e => new List<UnityAction>()); } }

        public void AddListener(UnityAction call) { Calls.Add(call); }
        public void RemoveListener(UnityAction call) { Calls.RemoveAll(c => c == call); }
        public void Invoke() { InvokePersistent(new object[0]); foreach (UnityAction c in Calls.ToArray()) c(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        private static readonly ConditionalWeakTable<UnityEvent<T0>, List<UnityAction<T0>>> sCalls = new ConditionalWeakTable<UnityEvent<T0>, List<UnityAction<T0>>>();
        private List<UnityAction<T0>> Calls { get { return sCalls.GetValue(this, e => new List<UnityAction<T0>>()); } }

        public void AddListener(UnityAction<T0> call) { Calls.Add(call); }
        public void Invoke(T0 arg0) { InvokePersistent(new object[] { arg0 }); foreach (UnityAction<T0> c in Calls.ToArray()) c(arg0); }
    }
}
