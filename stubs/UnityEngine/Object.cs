// Stand-in for Unity's UnityEngine.Object (names, destroy, Instantiate clone, find, null on destroyed objects).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Object
    {
        static int sNextId;
        internal int m_InstanceID = ++sNextId;
        internal bool m_Destroyed;
        internal string m_Name = "";

        public string name
        {
            get { Component c = this as Component; return c != null && !ReferenceEquals(c.m_GameObject, null) ? c.m_GameObject.m_Name : m_Name; }
            set { Component c = this as Component; if (c != null && !ReferenceEquals(c.m_GameObject, null)) c.m_GameObject.m_Name = value; else m_Name = value; }
        }



        internal static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_Destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object other)
        {
            if (other == null) return IsNull(this);
            Object o = other as Object;
            return !ReferenceEquals(o, null) && this == o;
        }
        public override int GetHashCode() { return m_InstanceID; }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        // ---- destroy ----
        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            EngineCore.QueueDestroy(obj, t);
        }
        public static void DestroyImmediate(Object obj) { if (!IsNull(obj)) EngineCore.DestroyNow(obj); }

        // ---- instantiate ----
        public static T Instantiate<T>(T original) where T : Object { return (T)EngineCore.Clone(original, null, false, null); }

        // ---- find ----
        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static Object FindObjectOfType(Type type)
        {
            foreach (Object o in EngineCore.FindLive(type, true)) return o;
            return null;
        }
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> r = new List<T>();
            foreach (Object o in EngineCore.FindLive(typeof(T), true)) r.Add((T)o);
            return r.ToArray();
        }

        // Copies an asset (Material, Texture...) for Instantiate: a shallow copy of its fields.
        internal virtual Object CloneAsset()
        {
            Object o = (Object)MemberwiseClone();
            o.m_InstanceID = ++sNextId;
            o.m_Name = m_Name + "(Clone)";
            return o;
        }
    }

    internal class InstantiatePose
    {
        public Vector3 position; public Quaternion rotation;
        public InstantiatePose(Vector3 p, Quaternion r) { position = p; rotation = r; }
    }

    public enum SendMessageOptions { RequireReceiver = 0 }
}
