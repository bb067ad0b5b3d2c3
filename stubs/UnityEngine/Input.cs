// Stand-in for Unity's Input (keys, axes, buttons, mouse, touches), fed by the engine console between frames.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        LeftControl = 306,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325
    }

    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> sHeld = new HashSet<KeyCode>(), sDown = new HashSet<KeyCode>(), sUp = new HashSet<KeyCode>();
        static readonly List<KeyValuePair<KeyCode, bool>> sPending = new List<KeyValuePair<KeyCode, bool>>();
        static readonly List<Touch> sTouches = new List<Touch>();
        static readonly List<Touch> sPendingTouches = new List<Touch>();
        static Vector3 sMouse, sPendingMouse, sMouseDelta;

        public static bool GetKey(KeyCode key) { return sHeld.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return sDown.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return sUp.Contains(key); }

        static float Axis(KeyCode neg, KeyCode neg2, KeyCode pos, KeyCode pos2)
        {
            return (GetKey(pos) || GetKey(pos2) ? 1f : 0f) - (GetKey(neg) || GetKey(neg2) ? 1f : 0f);
        }
        public static float GetAxisRaw(string axisName)
        {
            switch (axisName)
            {
                case "Horizontal": return Axis(KeyCode.LeftArrow, KeyCode.A, KeyCode.RightArrow, KeyCode.D);
                case "Vertical": return Axis(KeyCode.DownArrow, KeyCode.S, KeyCode.UpArrow, KeyCode.W);
                case "Mouse X": return sMouseDelta.x * 0.1f;
                case "Mouse Y": return sMouseDelta.y * 0.1f;
            }
            throw new ArgumentException("Input Axis " + axisName + " is not setup.");
        }
        public static float GetAxis(string axisName) { return GetAxisRaw(axisName); }

        static KeyCode[] ButtonKeys(string buttonName)
        {
            switch (buttonName)
            {
                case "Cancel": return new[] { KeyCode.Escape };
                case "Submit": return new[] { KeyCode.Return, KeyCode.Space };
                case "Jump": return new[] { KeyCode.Space };
                case "Fire1": return new[] { KeyCode.LeftControl, KeyCode.Mouse0 };
            }
            throw new ArgumentException("Input Button " + buttonName + " is not setup.");
        }
        public static bool GetButtonUp(string buttonName) { foreach (KeyCode k in ButtonKeys(buttonName)) if (GetKeyUp(k)) return true; return false; }

        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }
        public static Vector3 mousePosition { get { return sMouse; } }

        public static int touchCount { get { return sTouches.Count; } }
        public static Touch GetTouch(int index) { return sTouches[index]; }

        // ---- fed by the console; applied at the start of the next frame ----
        internal static void QueueKey(KeyCode key, bool down) { sPending.Add(new KeyValuePair<KeyCode, bool>(key, down)); }
        internal static void QueueMouse(Vector3 position) { sPendingMouse = position; }
        internal static void QueueTouch(int fingerId, TouchPhase phase, Vector2 position)
        {
            Touch t = new Touch(); t.fingerId = fingerId; t.phase = phase; t.position = position;
            sPendingTouches.Add(t);
        }

        internal static void BeginFrame()
        {
            foreach (KeyValuePair<KeyCode, bool> e in sPending)
            {
                if (e.Value) { if (sHeld.Add(e.Key)) sDown.Add(e.Key); }
                else if (sHeld.Remove(e.Key)) sUp.Add(e.Key);
            }
            sPending.Clear();
            sMouseDelta = sPendingMouse - sMouse;
            sMouse = sPendingMouse;
            foreach (Touch t in sPendingTouches)
            {
                Touch n = t;
                int i = sTouches.FindIndex(x => x.fingerId == t.fingerId);
                if (i >= 0) sTouches[i] = n;
                else sTouches.Add(n);
            }
            sPendingTouches.Clear();
        }

        internal static void EndFrame()
        {
            sDown.Clear(); sUp.Clear();
            sMouseDelta = Vector3.zero;
            sTouches.RemoveAll(t => t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled);
            for (int i = 0; i < sTouches.Count; i++) { Touch t = sTouches[i]; t.phase = TouchPhase.Stationary; sTouches[i] = t; }
        }

        internal static void Reset()
        {
            sHeld.Clear(); sDown.Clear(); sUp.Clear(); sPending.Clear(); sTouches.Clear(); sPendingTouches.Clear();
            sMouse = sPendingMouse = sMouseDelta = Vector3.zero;
        }
    }
}
