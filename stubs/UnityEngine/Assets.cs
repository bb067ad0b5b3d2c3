// Stand-in for Unity's asset types (TextAsset, Sprite, Texture2D, RenderTexture, Material, Shader, AudioClip, AnimationClip...): values kept, nothing drawn.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { m_Bytes = bytes; }
        public string text { get { return Encoding.UTF8.GetString(m_Bytes).TrimStart('\uFEFF'); } }
        public override string ToString() { return text; }
    }

    public enum FilterMode { Bilinear = 1 }
    public enum TextureFormat { RGBA32 = 4, ARGB32 = 5 }

    public class Texture : Object
    {
        internal int m_Width, m_Height;
        public virtual int width { get { return m_Width; } set { m_Width = value; } }
        public virtual int height { get { return m_Height; } set { m_Height = value; } }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public int anisoLevel { get; set; } = 1;
    }

    public class Texture2D : Texture
    {
        internal Texture2D() { }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) { m_Width = width; m_Height = height; }
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) { }
        public void Apply() { }
    }

    public class RenderTexture : Texture
    {
        internal RenderTexture() { }
        public RenderTexture(int width, int height, int depth) { m_Width = width; m_Height = height; }
        public static RenderTexture active { get; set; }
        public void DiscardContents() { }
        public void Release() { }
    }

    public class Sprite : Object
    {
        internal Sprite() { }
    }

    public class Shader : Object
    {
        internal Shader() { }
    }

    public class Material : Object
    {
        Dictionary<string, object> m_Props = new Dictionary<string, object>();
        internal Material() { shader = null; }
        public Shader shader { get; set; }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

        T Get<T>(string key, T fallback) { object v; return m_Props.TryGetValue(key, out v) && v is T ? (T)v : fallback; }
        public void SetColor(string name, Color value) { m_Props[name] = value; }
        public Color GetColor(string name) { return Get(name, Color.white); }
        public void SetTextureScale(string name, Vector2 value) { m_Props[name + "_ST.scale"] = value; }
        public void SetTextureOffset(string name, Vector2 value) { m_Props[name + "_ST.offset"] = value; }

        internal override Object CloneAsset()
        {
            Material m = (Material)base.CloneAsset();
            m.m_Props = new Dictionary<string, object>(m_Props);
            return m;
        }
    }

    public class AudioClip : Object
    {
        internal AudioClip() { }
    }

    public class AnimationClip : Object
    {
        public AnimationClip() { }
        public float length { get; set; }
        // Animation events: the clip calls these methods on its object's scripts at their times.
        public AnimationEvent[] events { get; set; } = new AnimationEvent[0];
    }

    public class AnimationEvent
    {
        public string functionName { get; set; }
        public float time { get; set; }
    }

    public class RuntimeAnimatorController : Object
    {
        internal RuntimeAnimatorController() { }
        // The controller asset as a scene supplies it: its clips, and the state each trigger parameter leads to.
        public RuntimeAnimatorController(AnimationClip[] clips, Dictionary<string, string> triggerStates)
        {
            m_Clips.AddRange(clips);
            m_TriggerStates = triggerStates;
        }
        internal List<AnimationClip> m_Clips = new List<AnimationClip>();
        internal Dictionary<string, string> m_TriggerStates = new Dictionary<string, string>();
        public AnimationClip[] animationClips { get { return m_Clips.ToArray(); } }
    }
}
