// Stand-in for Unity's native engine core: object registry, lifecycle messages, scene placeholders, clone, destroy, frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;

#pragma warning disable SYSLIB0050

namespace UnityEngine
{
    internal static class EngineCore
    {
        const BindingFlags kDecl = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        const int kPlaceholderDepth = 6;
        internal static readonly Assembly sStubs = typeof(EngineCore).Assembly;

        static readonly List<GameObject> sObjects = new List<GameObject>();
        static readonly List<MonoBehaviour> sBehaviours = new List<MonoBehaviour>();
        static readonly List<Object> sDestroyQueue = new List<Object>();
        static readonly List<KeyValuePair<Object, float>> sTimedDestroy = new List<KeyValuePair<Object, float>>();
        static readonly List<InvokeEntry> sInvokes = new List<InvokeEntry>();
        static readonly List<Coroutine> sCoroutines = new List<Coroutine>();
        static bool sFocusSent;
        static int sStamp;

        class InvokeEntry { public MonoBehaviour mb; public string name; public float time; public float rate; public bool dead; }

        // ---------------------------------------------------------------- registry
        internal static void Register(GameObject g) { sObjects.Add(g); }

        static bool InHeldTree(GameObject g)
        {
            for (Transform t = g.m_Transform; !ReferenceEquals(t, null); t = t.m_Parent) if (t.m_GameObject.m_Held) return true;
            return false;
        }

        // Every GameObject of the scene (not destroyed, not in a prefab), inactive ones too.
        internal static IEnumerable<GameObject> SceneObjects()
        {
            foreach (GameObject g in sObjects.ToArray())
                if (!g.m_Destroyed && !InHeldTree(g)) yield return g;
        }

        internal static IEnumerable<Object> FindLive(Type type, bool activeOnly)
        {
            foreach (GameObject g in SceneObjects())
            {
                if (activeOnly && !g.activeInHierarchy) continue;
                if (type == typeof(GameObject) || type == typeof(Object)) { yield return g; if (type == typeof(GameObject)) continue; }
                foreach (Component c in g.m_Components.ToArray())
                    if (!c.m_Destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        internal static GameObject FindPath(string path, bool includeHeld)
        {
            string[] parts = path.Split(new[] { '/' }, 2);
            foreach (GameObject g in sObjects.ToArray())
            {
                if (g.m_Destroyed || !ReferenceEquals(g.m_Transform.m_Parent, null) || g.m_Name != parts[0]) continue;
                if (!includeHeld && g.m_Held) continue;
                if (parts.Length == 1) return g;
                Transform t = g.m_Transform.Find(parts[1]);
                if (t != null) return t.m_GameObject;
            }
            return null;
        }

        internal static int RootIndex(Transform t)
        {
            int i = 0;
            foreach (GameObject g in sObjects)
            {
                if (g.m_Destroyed || !ReferenceEquals(g.m_Transform.m_Parent, null)) continue;
                if (ReferenceEquals(g.m_Transform, t)) return i;
                i++;
            }
            return -1;
        }

        // ---------------------------------------------------------------- reflection helpers
        static readonly Dictionary<(Type, string, Type), MethodInfo> sMethodCache = new Dictionary<(Type, string, Type), MethodInfo>();

        // Finds an instance method by name (public or not, base classes too) fit for the given argument.
        internal static MethodInfo FindMethod(Type type, string name, object value)
        {
            var key = (type, name, value == null ? null : value.GetType());
            MethodInfo found;
            if (sMethodCache.TryGetValue(key, out found)) return found;
            MethodInfo zero = null, one = null;
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(kDecl))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 0 && zero == null) zero = m;
                    else if (ps.Length == 1 && one == null)
                    {
                        Type pt = ps[0].ParameterType;
                        if (value == null ? !pt.IsValueType || Nullable.GetUnderlyingType(pt) != null : pt.IsInstanceOfType(value)) one = m;
                    }
                }
                if (zero != null || one != null) break;
            }
            found = value != null ? (one ?? zero) : (zero ?? one);
            sMethodCache[key] = found;
            return found;
        }

        static MethodInfo Message(Type type, string name)
        {
            var key = (type, name, typeof(EngineCore));
            MethodInfo found;
            if (sMethodCache.TryGetValue(key, out found)) return found;
            for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(kDecl))
                    if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1) { found = m; break; }
            sMethodCache[key] = found;
            return found;
        }

        internal static object Call(object target, MethodInfo m, object arg)
        {
            try
            {
                ParameterInfo[] ps = m.GetParameters();
                return m.Invoke(target, ps.Length == 0 ? null : new object[] { arg });
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
            return null;
        }

        static void CallMessage(MonoBehaviour mb, string name, object arg = null)
        {
            MethodInfo m = Message(mb.GetType(), name);
            if (m == null) return;
            object r = Call(mb, m, arg);
            IEnumerator e = r as IEnumerator;
            if (e != null && name == "Start") StartCoroutine(mb, e, null);
        }

        internal static bool SendMessage(GameObject g, string name, object value)
        {
            if (!g.activeInHierarchy) return false;
            bool any = false;
            foreach (Component c in g.m_Components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null || mb.m_Destroyed) continue;
                MethodInfo m = FindMethod(mb.GetType(), name, value);
                if (m == null) continue;
                any = true;
                object r = Call(mb, m, value);
                if (r is IEnumerator) StartCoroutine(mb, (IEnumerator)r, name);
            }
            return any;
        }

        // ---------------------------------------------------------------- lifecycle
        static bool ComputeLive(GameObject g)
        {
            if (g.m_Destroyed) return false;
            for (Transform t = g.m_Transform; !ReferenceEquals(t, null); t = t.m_Parent)
                if (!t.m_GameObject.m_ActiveSelf || t.m_GameObject.m_Held) return false;
            return true;
        }

        // Applies a change of active state (own, parent's, prefab flag) to the tree: Awake/OnEnable or OnDisable.
        internal static void RefreshLive(GameObject g)
        {
            if (g.m_Destroyed) return;
            bool now = ComputeLive(g);
            if (now == g.m_Live) return;
            g.m_Live = now;
            foreach (Component c in g.m_Components.ToArray())
            {
                if (g.m_Live != now) return;
                if (now) Activate(c); else Deactivate(c);
            }
            if (g.m_Live != now) return;
            foreach (Transform ch in g.m_Transform.m_Children.ToArray()) RefreshLive(ch.m_GameObject);
        }

        static void Activate(Component c)
        {
            if (c.m_Destroyed || !c.m_GameObject.m_Live) return;
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb == null) c.OnEngineEnable();
            if (!c.m_Awoken) { c.m_Awoken = true; if (mb != null) CallMessage(mb, "Awake"); }
            if (mb != null && mb.m_Enabled && !mb.m_EnabledOn && !mb.m_Destroyed && mb.m_GameObject.m_Live)
            {
                mb.m_EnabledOn = true;
                CallMessage(mb, "OnEnable");
            }
        }

        static void Deactivate(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb == null) return;
            if (mb.m_EnabledOn) { mb.m_EnabledOn = false; CallMessage(mb, "OnDisable"); }
            StopCoroutines(mb, co => true);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            MonoBehaviour mb = b as MonoBehaviour;
            if (mb == null || mb.m_Destroyed || ReferenceEquals(mb.m_GameObject, null) || !mb.m_GameObject.m_Live || !mb.m_Awoken) return;
            if (mb.m_Enabled && !mb.m_EnabledOn) { mb.m_EnabledOn = true; CallMessage(mb, "OnEnable"); }
            else if (!mb.m_Enabled && mb.m_EnabledOn) { mb.m_EnabledOn = false; CallMessage(mb, "OnDisable"); }
        }

        // ---------------------------------------------------------------- components and placeholders
        internal static Component AddComponent(GameObject g, Type type, int depth)
        {
            if (type == null || g.m_Destroyed) return null;
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(g.m_Transform is RectTransform)) ReplaceTransform(g);
                return g.m_Transform;
            }
            if (type.IsAbstract || type.IsInterface || !typeof(Component).IsAssignableFrom(type))
            {
                Debug.LogError("AddComponent: cannot add a component of type " + type.Name);
                return null;
            }
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type rt in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (rt != null && g.GetComponent(rt) == null) AddComponent(g, rt, depth);
            Component c = (Component)Activator.CreateInstance(type, true);
            c.m_GameObject = g;
            g.m_Components.Add(c);
            if (c is MonoBehaviour) sBehaviours.Add((MonoBehaviour)c);
            // Placeholder children wake after their owner, as a scene wakes parents before children.
            List<GameObject> made = new List<GameObject>();
            FillPlaceholders(c, depth, made);
            Activate(c);
            foreach (GameObject g2 in made) { g2.m_Held = false; RefreshLive(g2); }
            return c;
        }

        internal static void ReplaceTransform(GameObject g)
        {
            Transform old = g.m_Transform;
            RectTransform rt = new RectTransform();
            rt.m_GameObject = g;
            rt.m_LocalPosition = old.m_LocalPosition; rt.m_LocalRotation = old.m_LocalRotation; rt.m_LocalScale = old.m_LocalScale;
            rt.m_Parent = old.m_Parent;
            if (!ReferenceEquals(old.m_Parent, null)) { List<Transform> l = old.m_Parent.m_Children; l[l.IndexOf(old)] = rt; }
            rt.m_Children.AddRange(old.m_Children);
            foreach (Transform ch in old.m_Children) ch.m_Parent = rt;
            old.m_Children.Clear();
            g.m_Components[g.m_Components.IndexOf(old)] = rt;
            g.m_Transform = rt;
            old.m_Destroyed = true;
        }

        internal static bool IsSerializedField(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) return false;
            return f.IsPublic || f.IsDefined(typeof(SerializeField), true);
        }

        // A scene would have wired these fields: give each null UnityEngine.Object field a blank stand-in.
        static void FillPlaceholders(Component c, int depth, List<GameObject> made)
        {
            if (depth >= kPlaceholderDepth) return;
            for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(kDecl))
                {
                    if (!IsSerializedField(f)) continue;
                    if (!typeof(Object).IsAssignableFrom(f.FieldType))
                    {
                        if (f.GetValue(c) == null && IsUnitySerializable(f.FieldType)) f.SetValue(c, SerializedDefault(f.FieldType, 0));
                        continue;
                    }
                    if (!Object.IsNull((Object)f.GetValue(c))) continue;
                    Object v = MakePlaceholder(c, f.Name, f.FieldType, depth, made);
                    if (!ReferenceEquals(v, null)) f.SetValue(c, v);
                }
            }
        }

        // What Unity's serializer leaves in a null field: "", an empty array or list, a new serializable object.
        static object SerializedDefault(Type ft, int depth)
        {
            if (ft == typeof(string)) return "";
            if (ft.IsArray) return Array.CreateInstance(ft.GetElementType(), 0);
            if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(ft);
            if (ft.IsValueType || depth >= 4) return null;
            object o;
            try { o = Activator.CreateInstance(ft, true); } catch (Exception) { return null; }
            for (Type t = ft; t != null && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(kDecl))
                    if (IsSerializedField(f) && !typeof(Object).IsAssignableFrom(f.FieldType) && IsUnitySerializable(f.FieldType) && f.GetValue(o) == null)
                        f.SetValue(o, SerializedDefault(f.FieldType, depth + 1));
            return o;
        }

        static Object MakePlaceholder(Component owner, string name, Type ft, int depth, List<GameObject> made)
        {
            if (ft.IsAbstract || ft.IsInterface || ft == typeof(Object) || ft == typeof(Component) || ft == typeof(Behaviour) || ft == typeof(MonoBehaviour)) return null;
            if (ft == typeof(GameObject)) return NewChild(owner, name, false, made);
            if (typeof(Transform).IsAssignableFrom(ft)) return NewChild(owner, name, ft == typeof(RectTransform), made).m_Transform;
            if (typeof(Component).IsAssignableFrom(ft))
            {
                for (Transform t = owner.m_GameObject.m_Transform.m_Parent; !ReferenceEquals(t, null); t = t.m_Parent)
                {
                    Component e = t.m_GameObject.GetComponent(ft);
                    if (e != null) return e;
                }
                GameObject child = NewChild(owner, name, false, made);
                return AddComponent(child, ft, depth + 1);
            }
            try
            {
                Object a = (Object)Activator.CreateInstance(ft, true);
                a.name = name;
                return a;
            }
            catch (Exception) { return null; }
        }

        // A child held out of the lifecycle until its owner is awake (see AddComponent).
        static GameObject NewChild(Component owner, string name, bool rect, List<GameObject> made)
        {
            GameObject g = new GameObject(name, true);
            if (rect || owner.m_GameObject.m_Transform is RectTransform) ReplaceTransform(g);
            g.m_Transform.SetParent(owner.m_GameObject.m_Transform, false);
            made.Add(g);
            return g;
        }

        // ---------------------------------------------------------------- Instantiate
        internal static Object Clone(Object original, Transform parent, bool worldStays, InstantiatePose pose)
        {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject;
            if (src == null && original is Component) src = ((Component)original).m_GameObject;
            if (src == null) return original.CloneAsset();
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject root = CloneTree(src, null, map);
            root.m_Name = src.m_Name + "(Clone)";
            foreach (KeyValuePair<Object, Object> kv in map)
            {
                Component sc = kv.Key as Component;
                if (sc != null) CopyFields(sc, (Component)kv.Value, map);
            }
            if (!ReferenceEquals(parent, null)) root.m_Transform.SetParent(parent, worldStays);
            if (pose != null) { root.m_Transform.position = pose.position; root.m_Transform.rotation = pose.rotation; }
            root.m_Held = false;
            RefreshLive(root);
            return original is GameObject ? root : map[original];
        }

        static GameObject CloneTree(GameObject src, GameObject parent, Dictionary<Object, Object> map)
        {
            GameObject g = new GameObject(src.m_Name, true);
            if (parent != null) { g.m_Transform.m_Parent = parent.m_Transform; parent.m_Transform.m_Children.Add(g.m_Transform); g.m_Held = false; }
            g.layer = src.layer; g.tag = src.tag; g.m_ActiveSelf = src.m_ActiveSelf;
            map[src] = g;
            Transform st = src.m_Transform;
            if (st is RectTransform) ReplaceTransform(g);
            g.m_Transform.m_LocalPosition = st.m_LocalPosition; g.m_Transform.m_LocalRotation = st.m_LocalRotation; g.m_Transform.m_LocalScale = st.m_LocalScale;
            map[st] = g.m_Transform;
            foreach (Component c in src.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.m_GameObject = g;
                g.m_Components.Add(cc);
                if (cc is Behaviour) ((Behaviour)cc).m_Enabled = ((Behaviour)c).m_Enabled;
                if (cc is MonoBehaviour) sBehaviours.Add((MonoBehaviour)cc);
                map[c] = cc;
            }
            foreach (Transform ch in st.m_Children) CloneTree(ch.m_GameObject, g, map);
            return g;
        }

        // Game scripts: Unity's serialized fields only (others keep their initial values); engine stand-ins: all their fields.
        static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            for (Type t = src.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Transform); t = t.BaseType)
            {
                bool stub = t.Assembly == sStubs;
                foreach (FieldInfo f in t.GetFields(kDecl))
                {
                    if (f.IsStatic || f.IsLiteral || IsListener(f.FieldType)) continue;
                    if (!stub && (!IsSerializedField(f) || !IsUnitySerializable(f.FieldType))) continue;
                    f.SetValue(dst, CopyValue(f.GetValue(src), map, 0, stub));
                }
            }
        }

        static bool IsUnitySerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsElement(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsElement(t.GetGenericArguments()[0]);
            if (t.Assembly == sStubs && t.IsValueType) return true;
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || t.IsGenericType || t == typeof(object)) return false;
            if (t.Assembly == typeof(object).Assembly) return false;
            return (t.Attributes & TypeAttributes.Serializable) != 0;
        }
        // Runtime listeners (delegates, lists of them) are not cloned, as in Unity: the copy keeps its own.
        static bool IsListener(Type t)
        {
            if (t.IsArray) t = t.GetElementType();
            else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) t = t.GetGenericArguments()[0];
            return typeof(Delegate).IsAssignableFrom(t);
        }
        static bool IsElement(Type e) { return !e.IsArray && !(e.IsGenericType && e.GetGenericTypeDefinition() == typeof(List<>)) && IsUnitySerializable(e); }

        static object CopyValue(object v, Dictionary<Object, Object> map, int depth, bool stub)
        {
            if (v == null) return null;
            Object o = v as Object;
            if (!ReferenceEquals(o, null)) { Object r; return map.TryGetValue(o, out r) ? r : o; }
            Type vt = v.GetType();
            if (vt.IsPrimitive || vt.IsEnum || v is string || depth > 8) return v;
            if (vt.IsArray)
            {
                Array a = (Array)v;
                if (a.Rank != 1) return v;
                Array n = Array.CreateInstance(vt.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) n.SetValue(CopyValue(a.GetValue(i), map, depth + 1, stub), i);
                return n;
            }
            if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList l = (IList)v, n = (IList)Activator.CreateInstance(vt);
                foreach (object x in l) n.Add(CopyValue(x, map, depth + 1, stub));
                return n;
            }
            if (stub && vt.IsGenericType && (vt.GetGenericTypeDefinition() == typeof(Dictionary<,>) || vt.GetGenericTypeDefinition() == typeof(HashSet<>)))
                return Activator.CreateInstance(vt, v);
            if (typeof(Delegate).IsAssignableFrom(vt) || vt.Assembly == typeof(object).Assembly) return v;
            if (vt.Assembly == sStubs && vt.IsValueType) return v;
            bool serializable = (vt.Attributes & TypeAttributes.Serializable) != 0;
            if (!serializable && !(stub && vt.Assembly == sStubs)) return v;
            object copy;
            try { copy = Activator.CreateInstance(vt, true); } catch (Exception) { copy = RuntimeHelpers.GetUninitializedObject(vt); }
            for (Type t = vt; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                bool s = t.Assembly == sStubs;
                foreach (FieldInfo f in t.GetFields(kDecl))
                {
                    if (f.IsStatic || f.IsLiteral || IsListener(f.FieldType)) continue;
                    if (!s && (!IsSerializedField(f) || !IsUnitySerializable(f.FieldType))) continue;
                    f.SetValue(copy, CopyValue(f.GetValue(v), map, depth + 1, s));
                }
            }
            return copy;
        }

        // ---------------------------------------------------------------- destroy
        internal static void QueueDestroy(Object o, float t)
        {
            if (t <= 0f) { if (!sDestroyQueue.Contains(o)) sDestroyQueue.Add(o); }
            else sTimedDestroy.Add(new KeyValuePair<Object, float>(o, Time.time + t));
        }

        internal static void DestroyNow(Object o)
        {
            if (o.m_Destroyed) return;
            GameObject g = o as GameObject;
            if (g != null) { DestroyGameObject(g); return; }
            if (o is Transform) { Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); return; }
            Component c = o as Component;
            if (c != null)
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null && mb.m_EnabledOn) { mb.m_EnabledOn = false; CallMessage(mb, "OnDisable"); }
                if (mb != null && mb.m_Awoken) CallMessage(mb, "OnDestroy");
                c.m_GameObject.m_Components.Remove(c);
                Forget(c);
                return;
            }
            o.m_Destroyed = true;
        }

        static void Collect(GameObject g, List<GameObject> into)
        {
            into.Add(g);
            foreach (Transform ch in g.m_Transform.m_Children) Collect(ch.m_GameObject, into);
        }

        static void DestroyGameObject(GameObject g)
        {
            List<GameObject> all = new List<GameObject>();
            Collect(g, all);
            foreach (GameObject x in all)
            {
                x.m_Live = false;
                foreach (Component c in x.m_Components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb != null && mb.m_EnabledOn) { mb.m_EnabledOn = false; CallMessage(mb, "OnDisable"); }
                }
            }
            foreach (GameObject x in all)
                foreach (Component c in x.m_Components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb != null && mb.m_Awoken && !mb.m_Destroyed) CallMessage(mb, "OnDestroy");
                }
            if (!ReferenceEquals(g.m_Transform.m_Parent, null)) g.m_Transform.m_Parent.m_Children.Remove(g.m_Transform);
            foreach (GameObject x in all)
            {
                x.m_Destroyed = true;
                foreach (Component c in x.m_Components) Forget(c);
            }
        }

        static void Forget(Component c)
        {
            c.m_Destroyed = true;
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb == null) return;
            CancelInvoke(mb, null);
            StopCoroutines(mb, co => true);
        }

        static void ProcessDestroys()
        {
            for (int i = sTimedDestroy.Count - 1; i >= 0; i--)
                if (sTimedDestroy[i].Value <= Time.time) { QueueDestroy(sTimedDestroy[i].Key, 0f); sTimedDestroy.RemoveAt(i); }
            while (sDestroyQueue.Count > 0)
            {
                Object[] q = sDestroyQueue.ToArray();
                sDestroyQueue.Clear();
                foreach (Object o in q) if (!o.m_Destroyed) DestroyNow(o);
            }
            sObjects.RemoveAll(x => x.m_Destroyed);
            sBehaviours.RemoveAll(x => x.m_Destroyed);
            sInvokes.RemoveAll(x => x.dead);
            sCoroutines.RemoveAll(x => x.m_Done);
        }

        // ---------------------------------------------------------------- Invoke
        internal static void AddInvoke(MonoBehaviour mb, string name, float time, float rate)
        {
            sInvokes.Add(new InvokeEntry { mb = mb, name = name, time = Time.time + time, rate = rate });
        }
        internal static void CancelInvoke(MonoBehaviour mb, string name)
        {
            foreach (InvokeEntry e in sInvokes) if (ReferenceEquals(e.mb, mb) && (name == null || e.name == name)) e.dead = true;
        }
        static void RunInvokes()
        {
            foreach (InvokeEntry e in sInvokes.ToArray())
            {
                if (e.dead) continue;
                if (e.mb.m_Destroyed) { e.dead = true; continue; }
                if (Time.time < e.time) continue;
                if (e.rate > 0f) e.time += e.rate; else e.dead = true;
                MethodInfo m = FindMethod(e.mb.GetType(), e.name, null);
                if (m == null) { Debug.LogError("Trying to Invoke method: " + e.mb.GetType().Name + "." + e.name + " couldn't be called."); continue; }
                Call(e.mb, m, null);
            }
        }

        // ---------------------------------------------------------------- coroutines
        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine, string methodName)
        {
            if (routine == null) return null;
            if (mb.m_Destroyed || !mb.m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine();
            co.m_Owner = mb;
            co.m_Stack.Push(routine);
            sCoroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour mb, Predicate<Coroutine> which)
        {
            foreach (Coroutine co in sCoroutines) if (!co.m_Done && ReferenceEquals(co.m_Owner, mb) && which(co)) co.m_Done = true;
        }

        static void Step(Coroutine co)
        {
            while (!co.m_Done)
            {
                IEnumerator top = co.m_Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); co.m_Done = true; return; }
                if (co.m_Done) return;
                if (!moved)
                {
                    co.m_Stack.Pop();
                    if (co.m_Stack.Count == 0) { co.m_Done = true; return; }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator) { co.m_Stack.Push((IEnumerator)y); continue; }
                co.m_Wait = y;
                co.m_WaitFrame = Time.frameCount;
                co.m_Stamp = sStamp;
                WaitForSeconds ws = y as WaitForSeconds;
                if (ws != null) co.m_WaitUntil = Time.time + ws.m_Seconds;
                return;
            }
        }

        static bool Ready(Coroutine co)
        {
            object w = co.m_Wait;
            if (w is WaitForEndOfFrame) return false;
            if (co.m_WaitFrame >= Time.frameCount) return false;
            if (w is WaitForSeconds) return Time.time >= co.m_WaitUntil;
            if (w is Coroutine) return ((Coroutine)w).m_Done;
            if (w is WWW) return ((WWW)w).isDone;
            return true;
        }

        static void RunCoroutines(bool endOfFrame)
        {
            int stamp = ++sStamp;
            foreach (Coroutine co in sCoroutines.ToArray())
            {
                if (co.m_Done) continue;
                if (co.m_Owner.m_Destroyed || !co.m_Owner.m_GameObject.m_Live) { co.m_Done = true; continue; }
                if (endOfFrame ? (co.m_Wait is WaitForEndOfFrame && co.m_Stamp < stamp) : Ready(co)) Step(co);
            }
        }

        // ---------------------------------------------------------------- frame loop
        internal static void Frame()
        {
            Stopwatch sw = Stopwatch.StartNew();
            Time.Advance();
            Input.BeginFrame();
            foreach (MonoBehaviour mb in sBehaviours.ToArray()) TryStart(mb);
            if (!sFocusSent)
            {
                sFocusSent = true;
                foreach (MonoBehaviour mb in sBehaviours.ToArray()) if (!mb.m_Destroyed && mb.m_GameObject.m_Live) CallMessage(mb, "OnApplicationFocus", true);
            }
            SendMouseEvents();
            foreach (MonoBehaviour mb in sBehaviours.ToArray())
            {
                if (!TryStart(mb)) continue;
                CallMessage(mb, "Update");
            }
            RunInvokes();
            RunCoroutines(false);
            foreach (MonoBehaviour mb in sBehaviours.ToArray())
                if (!mb.m_Destroyed && mb.m_Enabled && mb.m_GameObject.m_Live && mb.m_Started) CallMessage(mb, "LateUpdate");
            RunCoroutines(true);
            ProcessDestroys();
            Input.EndFrame();
            if (WWW.sPending > 0)
            {
                int left = (int)(Time.kStep * 1000f - sw.ElapsedMilliseconds);
                if (left > 0) System.Threading.Thread.Sleep(left);
            }
        }

        // Unity's mouse messages: OnMouseDown to the collider under the pointer (nearest box hit by a ray from the
        // enabled cameras, highest depth first), OnMouseDrag to it while the button is held, OnMouseUp on release.
        static GameObject sMouseDownHit;
        static void SendMouseEvents()
        {
            if (Input.GetMouseButtonDown(0))
            {
                sMouseDownHit = MouseHit();
                if (sMouseDownHit != null) SendMessage(sMouseDownHit, "OnMouseDown", null);
            }
            else if (Input.GetMouseButtonUp(0))
            {
                if (sMouseDownHit != null) SendMessage(sMouseDownHit, "OnMouseUp", null);
                sMouseDownHit = null;
            }
            else if (Input.GetMouseButton(0) && sMouseDownHit != null) SendMessage(sMouseDownHit, "OnMouseDrag", null);
        }

        static GameObject MouseHit()
        {
            List<Camera> cameras = new List<Camera>();
            foreach (Object o in FindLive(typeof(Camera), true)) if (((Camera)o).enabled) cameras.Add((Camera)o);
            cameras.Sort((a, b) => b.depth.CompareTo(a.depth));
            foreach (Camera camera in cameras)
            {
                Ray ray = camera.ScreenPointToRay(Input.mousePosition);
                GameObject best = null;
                float bestDistance = float.MaxValue;
                foreach (Object o in FindLive(typeof(BoxCollider), true))
                {
                    BoxCollider c = (BoxCollider)o;
                    Vector3 lo = c.bounds.min, hi = c.bounds.max;
                    float enter = 0f, exit = float.MaxValue;
                    for (int i = 0; i < 3 && enter <= exit; i++)
                    {
                        float o1 = ray.origin[i], d = ray.direction[i];
                        if (Math.Abs(d) < 1e-9f) { if (o1 < lo[i] || o1 > hi[i]) exit = -1f; continue; }
                        float t1 = (lo[i] - o1) / d, t2 = (hi[i] - o1) / d;
                        enter = Math.Max(enter, Math.Min(t1, t2));
                        exit = Math.Min(exit, Math.Max(t1, t2));
                    }
                    if (c.enabled && enter <= exit && enter < bestDistance) { bestDistance = enter; best = c.gameObject; }
                }
                if (best != null) return best;
            }
            return null;
        }

        // Start before the first Update; true when the behaviour is due for Update.
        static bool TryStart(MonoBehaviour mb)
        {
            if (mb.m_Destroyed || !mb.m_Enabled || !mb.m_GameObject.m_Live) return false;
            if (!mb.m_Started) { mb.m_Started = true; CallMessage(mb, "Start"); }
            return !mb.m_Destroyed && mb.m_Enabled && mb.m_GameObject.m_Live;
        }

        internal static void SendToAll(string message, object arg)
        {
            foreach (MonoBehaviour mb in sBehaviours.ToArray())
                if (!mb.m_Destroyed && mb.m_GameObject.m_Live) CallMessage(mb, message, arg);
        }

        internal static void Reset()
        {
            foreach (GameObject g in sObjects.ToArray())
                if (!g.m_Destroyed && ReferenceEquals(g.m_Transform.m_Parent, null)) DestroyNow(g);
            sObjects.Clear(); sBehaviours.Clear(); sDestroyQueue.Clear(); sTimedDestroy.Clear(); sInvokes.Clear(); sCoroutines.Clear();
            sFocusSent = false; sMouseDownHit = null;
        }
    }
}
