// Stand-in for the Unity player's host (not a Unity API): settings, frame loop and the console that drives the engine stand-in.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineHost
    {
        // "assets.example" (or "assets.example:443") -> "127.0.0.1:8480": where the game's URLs really go.
        public static Dictionary<string, string> HostMap = new Dictionary<string, string>();
        public static string PrefsFile;
        public static RuntimePlatform Platform = RuntimePlatform.Android;
        public static string ResourcesPath = DefaultResourcesPath();
        public static string BundleIdentifier = "com.ralradex.snake";
        public static string Version = "1.0";

        internal static readonly Dictionary<string, GameObject> sPrefabs = new Dictionary<string, GameObject>();
        static readonly Dictionary<string, Action<string[]>> sCommands = new Dictionary<string, Action<string[]>>(StringComparer.OrdinalIgnoreCase);
        static bool sQuit;

        public static void RegisterCommand(string name, Action<string[]> handler) { sCommands[name] = handler; }

        // "GameGUI/StartButton": by names from a scene root, inactive ones too.
        public static GameObject FindPath(string path) { return EngineCore.FindPath(path.TrimStart('/'), false); }

        public static IEnumerable<GameObject> AllObjects { get { return EngineCore.SceneObjects(); } }

        // A GameObject outside the scene (no Awake/Update, not found by Find) to build a prefab on.
        public static GameObject CreatePrefab(string name) { return new GameObject(name, true); }

        // Resources.Load(path) answers this prefab (not a clone); it leaves the scene if it was in it.
        public static void RegisterPrefab(string resourcesPath, GameObject prefab)
        {
            sPrefabs[resourcesPath] = prefab;
            if (!prefab.m_Held) { prefab.m_Held = true; EngineCore.RefreshLive(prefab); }
        }

        public static void Frame() { EngineCore.Frame(); }

        public static void Wait(float seconds)
        {
            int frames = Math.Max(1, (int)Math.Round(seconds / Time.kStep));
            for (int i = 0; i < frames && !sQuit; i++) EngineCore.Frame();
        }

        public static void RunConsole(TextReader input, bool echo)
        {
            string line;
            while (!sQuit && (line = input.ReadLine()) != null)
            {
                if (echo) Console.Out.WriteLine("> " + line);
                Execute(line);
            }
        }

        public static void Execute(string line)
        {
            List<string> words = Split(line);
            if (words.Count == 0 || words[0].StartsWith("#")) return;
            string word = words[0];
            string[] args = words.GetRange(1, words.Count - 1).ToArray();
            try
            {
                Action<string[]> handler;
                if (sCommands.TryGetValue(word, out handler)) { handler(args); return; }
                switch (word.ToLowerInvariant())
                {
                    case "wait": Wait(F(args[0])); break;
                    case "frames": for (int i = int.Parse(args[0]); i > 0 && !sQuit; i--) Frame(); break;
                    case "key": Key((KeyCode)Enum.Parse(typeof(KeyCode), args[0], true), args.Length > 1 ? F(args[1]) : 0f); break;
                    case "mouse": Mouse(args); break;
                    case "touch": Input.QueueTouch(int.Parse(args[0]), (TouchPhase)Enum.Parse(typeof(TouchPhase), args[1], true), new Vector2(F(args[2]), F(args[3]))); Frame(); break;
                    case "focus": bool on = args.Length == 0 || args[0] != "off"; EngineCore.SendToAll("OnApplicationPause", !on); EngineCore.SendToAll("OnApplicationFocus", on); break;
                    case "call": Call(args); break;
                    case "quit": sQuit = true; EngineCore.SendToAll("OnApplicationQuit", null); break;
                    default: Console.Out.WriteLine("unknown command: " + word); break;
                }
            }
            catch (Exception e) { Console.Out.WriteLine("command failed: " + line + ": " + (e is TargetInvocationException && e.InnerException != null ? e.InnerException : e).Message); }
        }

        static float F(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

        static List<string> Split(string line)
        {
            List<string> r = new List<string>();
            int i = 0;
            while (i < line.Length)
            {
                while (i < line.Length && char.IsWhiteSpace(line[i])) i++;
                if (i >= line.Length) break;
                if (line[i] == '"')
                {
                    int end = line.IndexOf('"', i + 1);
                    if (end < 0) end = line.Length;
                    r.Add(line.Substring(i + 1, end - i - 1));
                    i = end + 1;
                }
                else
                {
                    int start = i;
                    while (i < line.Length && !char.IsWhiteSpace(line[i])) i++;
                    r.Add(line.Substring(start, i - start));
                }
            }
            return r;
        }

        // Holds the key for that long (at least one frame), releases it, and runs one more frame.
        static void Key(KeyCode key, float seconds)
        {
            Input.QueueKey(key, true);
            int frames = Math.Max(1, (int)Math.Round(seconds / Time.kStep));
            for (int i = 0; i < frames; i++) Frame();
            Input.QueueKey(key, false);
            Frame();
        }

        // mouse X Y [down|up|click] [button]
        static void Mouse(string[] args)
        {
            Input.QueueMouse(new Vector3(F(args[0]), F(args[1]), 0f));
            string what = args.Length > 2 ? args[2].ToLowerInvariant() : "";
            KeyCode b = KeyCode.Mouse0 + (args.Length > 3 ? int.Parse(args[3]) : 0);
            if (what == "down" || what == "click") Input.QueueKey(b, true);
            if (what == "up") Input.QueueKey(b, false);
            Frame();
            if (what == "click") { Input.QueueKey(b, false); Frame(); }
        }

        // call Type.Method [args]: on a live component of that class (or a static method).
        static void Call(string[] args)
        {
            int dot = args[0].LastIndexOf('.');
            string typeName = args[0].Substring(0, dot), methodName = args[0].Substring(dot + 1);
            string[] rest = new string[args.Length - 1];
            Array.Copy(args, 1, rest, 0, rest.Length);
            Type type = FindType(typeName);
            if (type == null) { Console.Out.WriteLine("call: no class " + typeName); return; }
            MethodInfo method = null;
            for (Type t = type; t != null && method == null; t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static))
                {
                    ParameterInfo[] ps = m.GetParameters();
                    if (m.Name != methodName || m.IsGenericMethodDefinition || ps.Length < rest.Length) continue;
                    bool fits = true;
                    for (int i = rest.Length; i < ps.Length; i++) fits &= ps[i].IsOptional;
                    if (fits) { method = m; break; }
                }
            if (method == null) { Console.Out.WriteLine("call: no method " + typeName + "." + methodName + " taking " + rest.Length + " argument(s)"); return; }
            object target = null;
            if (!method.IsStatic)
            {
                foreach (Object o in EngineCore.FindLive(type, true)) { target = o; break; }
                if (target == null) foreach (Object o in EngineCore.FindLive(type, false)) { target = o; break; }
                if (target == null) { Console.Out.WriteLine("call: no live " + typeName); return; }
            }
            ParameterInfo[] pars = method.GetParameters();
            object[] values = new object[pars.Length];
            for (int i = 0; i < pars.Length; i++) values[i] = i < rest.Length ? Convert(rest[i], pars[i].ParameterType) : pars[i].DefaultValue;
            object result = method.Invoke(target, values);
            IEnumerator routine = result as IEnumerator;
            if (routine != null && target is MonoBehaviour) ((MonoBehaviour)target).StartCoroutine(routine);
            else if (result != null) Console.Out.WriteLine("=> " + result);
        }

        static object Convert(string s, Type t)
        {
            if (t == typeof(string) || t == typeof(object)) return s;
            if (t.IsEnum) return Enum.Parse(t, s, true);
            if (t == typeof(bool)) return s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase) || s.Equals("on", StringComparison.OrdinalIgnoreCase);
            if (t == typeof(GameObject)) return FindPath(s);
            if (typeof(Component).IsAssignableFrom(t)) { GameObject go = FindPath(s); return go != null ? go.GetComponent(t) : null; }
            return System.Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
        }

        static Type FindType(string name)
        {
            Type best = null;
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types; }
                foreach (Type t in types)
                {
                    if (t == null || (t.Name != name && t.FullName != name)) continue;
                    if (typeof(Component).IsAssignableFrom(t)) return t;
                    if (best == null) best = t;
                }
            }
            return best;
        }

        internal static string MapUrl(string url)
        {
            Uri u;
            if (HostMap == null || !Uri.TryCreate(url, UriKind.Absolute, out u)) return url;
            string to;
            if (!HostMap.TryGetValue(u.Authority, out to) && !HostMap.TryGetValue(u.Host, out to)) return url;
            UriBuilder b = new UriBuilder(u);
            b.Scheme = "http";
            int colon = to.LastIndexOf(':');
            b.Host = colon > 0 ? to.Substring(0, colon) : to;
            b.Port = colon > 0 ? int.Parse(to.Substring(colon + 1)) : 80;
            return b.Uri.AbsoluteUri;
        }

        public static void Reset()
        {
            EngineCore.Reset();
            Time.Reset();
            Input.Reset();
            PlayerPrefs.Reset();
            Resources.Reset();
            sPrefabs.Clear();
            Random.InitState(0);
            RenderTexture.active = null;
            sQuit = false;
            DropDestroyedListeners();
        }

        // A new scene in the same process (tests): static events no longer call the methods of destroyed objects.
        static void DropDestroyedListeners()
        {
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (a.IsDynamic || a.GetName().Name != "Assembly-CSharp") continue;
                foreach (Type t in a.GetTypes())
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    {
                        Delegate d = typeof(Delegate).IsAssignableFrom(f.FieldType) && !t.ContainsGenericParameters && !f.IsLiteral ? f.GetValue(null) as Delegate : null;
                        if (d == null) continue;
                        Delegate kept = null;
                        foreach (Delegate one in d.GetInvocationList())
                            if (!(one.Target is Object) || (Object)one.Target != null) kept = Delegate.Combine(kept, one);
                        if (kept != d && !f.IsInitOnly) f.SetValue(null, kept);
                    }
            }
        }

        static string DefaultResourcesPath()
        {
            foreach (string start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
                for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
                {
                    string p = Path.Combine(d.FullName, "002_Assets", "src", "Assets", "Resources");
                    if (Directory.Exists(p)) return p;
                }
            return null;
        }
    }
}
