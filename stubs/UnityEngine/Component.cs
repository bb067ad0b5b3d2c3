// Stand-in for Unity's Component, Behaviour and MonoBehaviour (component access, enabled, coroutines, Invoke, messages).
using System.Collections;

namespace UnityEngine
{
    public partial class Component : Object
    {
        internal GameObject m_GameObject;
        internal bool m_Awoken;      // Awake delivered
        internal bool m_EnabledOn;   // OnEnable delivered, OnDisable not yet
        internal bool m_Started;     // Start delivered

        public GameObject gameObject { get { return m_GameObject; } }
        public Transform transform { get { return m_GameObject.m_Transform; } }
        public string tag { get { return m_GameObject.tag; } set { m_GameObject.tag = value; } }
        // Called for engine components when their object becomes active (e.g. a particle system plays on awake).
        internal virtual void OnEngineEnable() { }

        public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
        public T[] GetComponents<T>() { return m_GameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return m_GameObject.GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>() { return m_GameObject.GetComponentsInChildren<T>(false); }
        public T GetComponentInParent<T>() { return m_GameObject.GetComponentInParent<T>(); }

        public void SendMessage(string methodName, object value) { m_GameObject.SendMessage(methodName, value); }
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;
        public bool enabled
        {
            get { return m_Enabled; }
            set { if (m_Enabled == value) return; m_Enabled = value; EngineCore.EnabledChanged(this); }
        }
        public bool isActiveAndEnabled { get { return m_Enabled && !ReferenceEquals(m_GameObject, null) && m_GameObject.activeInHierarchy; } }
    }

    public partial class MonoBehaviour : Behaviour
    {

        public Coroutine StartCoroutine(IEnumerator routine) { return EngineCore.StartCoroutine(this, routine, null); }

        public void Invoke(string methodName, float time) { EngineCore.AddInvoke(this, methodName, time, -1f); }
        public void CancelInvoke(string methodName) { EngineCore.CancelInvoke(this, methodName); }

    }
}
