// Stand-in for Unity's built-in components (Renderer, Camera, Audio, Animator, Animation, ParticleSystem, colliders): values kept, nothing drawn, played or simulated.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] m_Materials = new Material[0];
        bool m_Own;
        // A unit-sized mesh at the transform: scaled by the world scale.
        public Bounds bounds { get { Vector3 s = transform.lossyScale; return new Bounds(transform.position, new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z))); } }
        public Material[] sharedMaterials { get { return (Material[])m_Materials.Clone(); } set { m_Materials = (Material[])value.Clone(); m_Own = false; } }
        // Like Unity: the first access gives this renderer its own copies of the materials.
        public Material material
        {
            get { MakeOwn(); return m_Materials[0]; }
            set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; }
        }
        public Material[] materials { get { MakeOwn(); return (Material[])m_Materials.Clone(); } set { m_Materials = (Material[])value.Clone(); m_Own = true; } }
        void MakeOwn()
        {
            if (m_Materials.Length == 0) m_Materials = new[] { new Material() };
            if (m_Own) return;
            for (int i = 0; i < m_Materials.Length; i++)
                if (!Object.IsNull(m_Materials[i])) m_Materials[i] = (Material)m_Materials[i].CloneAsset();
            m_Own = true;
        }
    }

    public class MeshRenderer : Renderer { }

    public class Camera : Behaviour
    {
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float depth { get; set; }
        public float nearClipPlane { get; set; } = 0.3f;
        public RenderTexture targetTexture { get; set; }
        float m_Aspect = -1f;
        public float aspect { get { return m_Aspect > 0f ? m_Aspect : (float)pixelWidth / pixelHeight; } set { m_Aspect = value; } }
        public int pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        public int pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }
        public void Render() { }

        // The first enabled camera tagged MainCamera (else the first enabled camera).
        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (Object o in EngineCore.FindLive(typeof(Camera), true))
                {
                    Camera c = (Camera)o;
                    if (!c.enabled) continue;
                    if (c.tag == "MainCamera") return c;
                    if (first == null) first = c;
                }
                return first;
            }
        }
        public static int GetAllCameras(Camera[] cameras)
        {
            int n = 0;
            foreach (Object o in EngineCore.FindLive(typeof(Camera), true))
                if (((Camera)o).enabled && n < cameras.Length) cameras[n++] = (Camera)o;
            return n;
        }

        float TanHalf { get { return Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); } }
        Ray ViewportPointToRay(Vector3 p)
        {
            Transform t = transform;
            float sx = p.x * 2f - 1f, sy = p.y * 2f - 1f;
            if (orthographic)
                return new Ray(t.position + t.right * (sx * orthographicSize * aspect) + t.up * (sy * orthographicSize) + t.forward * nearClipPlane, t.forward);
            Vector3 dir = t.forward + t.right * (sx * TanHalf * aspect) + t.up * (sy * TanHalf);
            return new Ray(t.position, dir);
        }
        public Ray ScreenPointToRay(Vector3 p) { return ViewportPointToRay(ScreenToViewportPoint(p)); }
        Vector3 ScreenToViewportPoint(Vector3 p) { return new Vector3(p.x / pixelWidth, p.y / pixelHeight, p.z); }
        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            if (orthographic)
                return new Vector3(l.x / (2f * orthographicSize * aspect) + 0.5f, l.y / (2f * orthographicSize) + 0.5f, l.z);
            if (Math.Abs(l.z) < 1E-06f) l.z = 1E-06f;
            return new Vector3(l.x / (l.z * TanHalf * aspect) * 0.5f + 0.5f, l.y / (l.z * TanHalf) * 0.5f + 0.5f, l.z);
        }
    }


    public class AudioSource : Behaviour
    {
        public float volume { get; set; } = 1f;
        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; internal set; }
    }

    public struct AnimatorStateInfo
    {
        internal string m_Name; internal float m_Normalized;
        public bool IsName(string name) { return m_Name == name || (m_Name != null && m_Name.EndsWith("." + name, StringComparison.Ordinal)); }
        public float normalizedTime { get { return m_Normalized; } }
    }

    // No state machine: the state is the one last played, or the one a trigger leads to; parameters are kept.
    public class Animator : UnityEngine.Experimental.Director.DirectorPlayer
    {
        readonly Dictionary<string, object> m_Params = new Dictionary<string, object>();
        float m_StateStart;
        public RuntimeAnimatorController runtimeAnimatorController { get; set; } = new RuntimeAnimatorController();
        public float speed { get; set; } = 1f;

        AnimationClip Clip(string name)
        {
            if (runtimeAnimatorController == null || name == null) return null;
            foreach (AnimationClip c in runtimeAnimatorController.m_Clips) if (c != null && c.name == name) return c;
            return null;
        }
        public void Play(string stateName) { Play(stateName, -1, 0f); }
        public void Play(string stateName, int layer, float normalizedTime)
        {
            m_State = stateName;
            AnimationClip c = Clip(stateName);
            m_StateStart = Time.time - (float.IsInfinity(normalizedTime) ? 0f : normalizedTime) * (c != null ? c.length : 0f);
            if (c != null)
                foreach (AnimationEvent e in c.events)
                    foreach (MonoBehaviour mb in GetComponents<MonoBehaviour>())
                        if (EngineCore.FindMethod(mb.GetType(), e.functionName, null) != null)
                            mb.Invoke(e.functionName, (e.time - Time.time + m_StateStart) / speed);
        }
        public void SetTime(double time) { m_StateStart = Time.time - (float)time; }
        public void SetTrigger(string name)
        {
            string state;
            if (runtimeAnimatorController != null && runtimeAnimatorController.m_TriggerStates.TryGetValue(name, out state)) Play(state);
            else m_Params[name] = true;
        }
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            AnimationClip c = Clip(m_State);
            return c == null ? new AnimatorClipInfo[0] : new[] { new AnimatorClipInfo { clip = c } };
        }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            AnimationClip c = Clip(m_State);
            float len = c != null ? c.length : 0f;
            return new AnimatorStateInfo { m_Name = m_State, m_Normalized = len > 0f ? (Time.time - m_StateStart) * speed / len : 0f };
        }
    }

    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

    public class Animation : Behaviour
    {
        readonly Dictionary<string, AnimationClip> m_Clips = new Dictionary<string, AnimationClip>();
        AnimationClip m_Playing; float m_Start;
        public AnimationClip clip { get; set; }
        public AnimationClip GetClip(string name) { AnimationClip c; return m_Clips.TryGetValue(name, out c) ? c : null; }
        public bool Play(string animation) { return Play(animation, PlayMode.StopSameLayer); }
        public bool Play(string animation, PlayMode mode) { AnimationClip c = GetClip(animation); return c != null && Play(c); }
        bool Play(AnimationClip c) { m_Playing = c; m_Start = Time.time; return true; }
        public void Stop() { m_Playing = null; }
        public bool isPlaying { get { return m_Playing != null && Time.time < m_Start + m_Playing.length; } }
        public bool IsPlaying(string name) { AnimationClip c = GetClip(name); return c != null && ReferenceEquals(c, m_Playing) && isPlaying; }
    }

    public class ParticleSystem : Component
    {
        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float lifetime { get; set; }
        }
        float m_Start = Time.time;
        Particle[] m_Particles = new Particle[0];
        public int maxParticles { get; set; } = 1000;
        public float startSpeed { get; set; } = 5f;
        public float startSize { get; set; } = 1f;
        public float startLifetime { get; set; } = 5f;
        // No simulation: alive for the particles' lifetime after it starts (on activation).
        public bool IsAlive() { return Time.time < m_Start + startLifetime; }
        public int GetParticles(Particle[] particles)
        {
            int n = Math.Min(particles.Length, m_Particles.Length);
            Array.Copy(m_Particles, particles, n);
            return n;
        }
        public void SetParticles(Particle[] particles, int size)
        {
            m_Particles = new Particle[Math.Max(0, Math.Min(size, particles.Length))];
            Array.Copy(particles, m_Particles, m_Particles.Length);
        }
        internal override void OnEngineEnable() { m_Start = Time.time; }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        public override Bounds bounds
        {
            get { Vector3 s = Vector3.Scale(transform.lossyScale, size); return new Bounds(transform.TransformPoint(center), new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z))); }
        }
    }

    public class Rigidbody : Component { }
}
