// Stand-in for Unity's static services: Time, Debug, Random, PlayerPrefs, Resources, Application, Screen, LayerMask, Physics, Gizmos, attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        internal const float kStep = 1f / 30f;
        public static float time { get; private set; }
        public static float deltaTime { get; private set; } = kStep;
        public static float unscaledTime { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        public static float realtimeSinceStartup { get { return unscaledTime; } }

        internal static void Advance()
        {
            frameCount++;
            deltaTime = kStep * timeScale;
            time += deltaTime;
            unscaledTime += kStep;
        }
        internal static void Reset() { time = 0f; unscaledTime = 0f; frameCount = 0; timeScale = 1f; deltaTime = kStep; }
    }

    public static class Debug
    {
        static void Write(string prefix, object message) { Console.Out.WriteLine(prefix + (message == null ? "Null" : message.ToString())); }
        public static void Log(object message) { Write("", message); }
        public static void LogWarning(object message) { Write("Warning: ", message); }
        public static void LogError(object message) { Write("Error: ", message); }
        public static void LogException(Exception exception) { Write("Exception: ", exception); }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
    }

    public static class Random
    {
        static System.Random sRng = new System.Random(0);
        public static void InitState(int seed) { sRng = new System.Random(seed); }
        public static float value { get { return (float)sRng.NextDouble(); } }
        public static int Range(int min, int max) { return max <= min ? min : sRng.Next(min, max); }
        public static float Range(float min, float max) { return min + (float)sRng.NextDouble() * (max - min); }
    }

    // Saved to EngineHost.PrefsFile (a JSON object of "i:", "f:", "s:" typed values); kept in memory when it is null.
    public static class PlayerPrefs
    {
        static Dictionary<string, string> sValues;
        static string sLoadedFrom;

        static Dictionary<string, string> Values
        {
            get
            {
                if (sValues == null || sLoadedFrom != EngineHost.PrefsFile)
                {
                    sLoadedFrom = EngineHost.PrefsFile;
                    sValues = null;
                    if (sLoadedFrom != null && File.Exists(sLoadedFrom))
                    {
                        try { sValues = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(sLoadedFrom)); }
                        catch (Exception e) { Debug.LogError("PlayerPrefs: cannot read " + sLoadedFrom + ": " + e.Message); }
                    }
                    if (sValues == null) sValues = new Dictionary<string, string>();
                }
                return sValues;
            }
        }
        static void Set(string key, string v) { Values[key] = v; Save(); }
        static string Get(string key, string prefix)
        {
            string v;
            return Values.TryGetValue(key, out v) && v.StartsWith(prefix, StringComparison.Ordinal) ? v.Substring(2) : null;
        }
        public static void SetInt(string key, int value) { Set(key, "i:" + value.ToString(System.Globalization.CultureInfo.InvariantCulture)); }
        public static void SetString(string key, string value) { Set(key, "s:" + value); }
        public static int GetInt(string key, int defaultValue) { string v = Get(key, "i:"); return v == null ? defaultValue : int.Parse(v, System.Globalization.CultureInfo.InvariantCulture); }
        public static string GetString(string key, string defaultValue) { string v = Get(key, "s:"); return v ?? defaultValue; }
        public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }
        public static void Save()
        {
            if (sLoadedFrom == null || sValues == null) return;
            File.WriteAllText(sLoadedFrom, JsonSerializer.Serialize(sValues, new JsonSerializerOptions { WriteIndented = true }));
        }
        internal static void Reset() { sValues = null; sLoadedFrom = null; }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> sLoaded = new Dictionary<string, Object>();

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        public static Object Load(string path, Type type)
        {
            GameObject prefab;
            if (EngineHost.sPrefabs.TryGetValue(path, out prefab) && !prefab.m_Destroyed)
            {
                if (type.IsAssignableFrom(typeof(GameObject))) return prefab;
                if (typeof(Component).IsAssignableFrom(type)) return prefab.GetComponent(type);
            }
            string key = type.FullName + ":" + path;
            Object o;
            if (sLoaded.TryGetValue(key, out o) && !Object.IsNull(o)) return o;
            o = null;
            if (type == typeof(TextAsset) || type == typeof(Object)) o = LoadText(path);
            if (o == null && type != typeof(TextAsset) && type != typeof(Object))
            {
                string name = path.Substring(path.LastIndexOf('/') + 1);
                if (type == typeof(GameObject)) o = new GameObject(name, true);
                else if (typeof(Component).IsAssignableFrom(type)) o = EngineCore.AddComponent(new GameObject(name, true), type, 0);
                else { try { o = (Object)Activator.CreateInstance(type, true); o.name = name; } catch (Exception) { o = null; } }
            }
            if (o != null) sLoaded[key] = o;
            return o;
        }

        static TextAsset LoadText(string path)
        {
            string root = EngineHost.ResourcesPath;
            if (string.IsNullOrEmpty(root)) return null;
            string full = Path.Combine(root, path.Replace('/', Path.DirectorySeparatorChar));
            string dir = Path.GetDirectoryName(full), file = Path.GetFileName(full);
            if (!Directory.Exists(dir)) return null;
            string[] found = Directory.GetFiles(dir, file + ".*");
            if (found.Length == 0) return null;
            Array.Sort(found, StringComparer.Ordinal);
            TextAsset t = new TextAsset(File.ReadAllBytes(found[0]));
            t.name = file;
            return t;
        }

        internal static void Reset() { sLoaded.Clear(); }
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxEditor = 16 }
    public enum ApplicationSandboxType { NotSandboxed = 1, Sandboxed = 2 }

    public static class Application
    {
        public static RuntimePlatform platform { get { return EngineHost.Platform; } }
        public static bool isMobilePlatform { get { return platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer; } }
        public static bool isEditor { get { return platform == RuntimePlatform.OSXEditor || platform == RuntimePlatform.WindowsEditor || platform == RuntimePlatform.LinuxEditor; } }
        public static ApplicationSandboxType sandboxType { get { return ApplicationSandboxType.NotSandboxed; } }
        public static string bundleIdentifier { get { return EngineHost.BundleIdentifier; } }
        public static string version { get { return EngineHost.Version; } }
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }
        public static void OpenURL(string url) { Console.Out.WriteLine("OpenURL: " + url); }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
    }

    public struct LayerMask
    {
        static readonly List<string> sNames = new List<string> { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null };
        // Project layers are numbered from 8 in the order first asked for.
        public static int NameToLayer(string layerName)
        {
            int i = sNames.IndexOf(layerName);
            if (i >= 0) return i;
            if (sNames.Count >= 32) return -1;
            sNames.Add(layerName);
            return sNames.Count - 1;
        }
        public static int GetMask(params string[] layerNames)
        {
            int m = 0;
            foreach (string n in layerNames) { int l = NameToLayer(n); if (l >= 0) m |= 1 << l; }
            return m;
        }
    }

    public enum QueryTriggerInteraction { Ignore = 1, Collide = 2 }

    public static class Physics
    {
        // Overlap of the box with the axis-aligned bounds of enabled BoxColliders in the layer mask.
        public static bool CheckBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            Bounds box = new Bounds(center, halfExtents * 2f);
            foreach (Object o in EngineCore.FindLive(typeof(BoxCollider), true))
            {
                BoxCollider c = (BoxCollider)o;
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (c.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore) continue;
                if (box.Intersects(c.bounds)) return true;
            }
            return false;
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)]
    public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }
}
