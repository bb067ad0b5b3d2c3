// Stand-in for the iTween plug-in (global class iTween): each tween is a component on its object, moved frame by frame.
using System;
using System.Collections;
using System.Reflection;
using UnityEngine;

public class iTween : MonoBehaviour
{
    public enum EaseType { linear, easeOutBack, easeOutCirc }
    public enum LoopType { loop }

    private string mType;
    private float mTime = 1f, mDelay, mElapsed;
    private bool mStarted, mLoop, mStopped;
    private EaseType? mEase;
    private Vector3 mFrom, mTo;
    private Quaternion mFromRot;
    private Color mColorFrom, mColorTo;
    private Hashtable mArgs;

    public static Hashtable Hash(params object[] args)
    {
        Hashtable table = new Hashtable(args.Length / 2);
        for (int i = 0; i + 1 < args.Length; i += 2)
            table[args[i]] = args[i + 1];
        return table;
    }

    public static void MoveTo(GameObject target, Vector3 position, float time) { MoveTo(target, Hash("position", position, "time", time)); }
    public static void MoveTo(GameObject target, Hashtable args) { Launch(target, "move", args); }
    public static void ScaleTo(GameObject target, Vector3 scale, float time) { ScaleTo(target, Hash("scale", scale, "time", time)); }
    public static void ScaleTo(GameObject target, Hashtable args) { Launch(target, "scale", args); }
    public static void RotateTo(GameObject target, Vector3 rotation, float time) { Launch(target, "rotate", Hash("rotation", rotation, "time", time)); }
    public static void RotateAdd(GameObject target, Vector3 amount, float time) { RotateAdd(target, Hash("amount", amount, "time", time)); }
    public static void RotateAdd(GameObject target, Hashtable args) { Launch(target, "rotateadd", args); }
    public static void PunchScale(GameObject target, Vector3 amount, float time) { Launch(target, "punchscale", Hash("amount", amount, "time", time)); }
    public static void ValueTo(GameObject target, Hashtable args) { Launch(target, "value", args); }

    public static void Stop(GameObject target)
    {
        foreach (iTween t in target.GetComponents<iTween>())
            t.Dispose();
    }

    private static void Launch(GameObject target, string type, Hashtable args)
    {
        iTween t = target.AddComponent<iTween>();
        t.mType = type;
        t.mArgs = args;
        if (args.Contains("time")) t.mTime = Convert.ToSingle(args["time"]);
        if (args.Contains("delay")) t.mDelay = Convert.ToSingle(args["delay"]);
        if (args.Contains("easetype")) t.mEase = (EaseType)args["easetype"];
        t.mLoop = args.Contains("looptype") && (LoopType)args["looptype"] == LoopType.loop;
    }

    private Vector3 VectorArg(string key, Vector3 current)
    {
        Vector3 v = mArgs.Contains(key) ? (Vector3)mArgs[key] : current;
        if (mArgs.Contains("x")) v.x = Convert.ToSingle(mArgs["x"]);
        if (mArgs.Contains("y")) v.y = Convert.ToSingle(mArgs["y"]);
        if (mArgs.Contains("z")) v.z = Convert.ToSingle(mArgs["z"]);
        return v;
    }

    // Start values are read when the delay is over; an older tween of the same kind on the object gives way.
    private void Begin()
    {
        foreach (iTween other in GetComponents<iTween>())
            if (other != this && other.mType == mType && other.mStarted) other.Dispose();
        switch (mType)
        {
            case "move": mFrom = transform.position; mTo = VectorArg("position", mFrom); break;
            case "scale": mFrom = transform.localScale; mTo = VectorArg("scale", mFrom); break;
            case "rotate": mFromRot = transform.rotation; mTo = VectorArg("rotation", Vector3.zero); break;
            case "rotateadd": mFromRot = transform.localRotation; mTo = VectorArg("amount", Vector3.zero); break;
            case "punchscale": mFrom = transform.localScale; mTo = (Vector3)mArgs["amount"]; break;
            case "value": mColorFrom = (Color)mArgs["from"]; mColorTo = (Color)mArgs["to"]; break;
        }
    }

    private void Dispose()
    {
        mStopped = true;
        Destroy(this);
    }

    private void Update()
    {
        if (mStopped) return;
        mElapsed += Time.deltaTime;
        if (mElapsed < mDelay) return;
        if (!mStarted) { mStarted = true; Begin(); }
        float p = mTime > 0 ? Mathf.Clamp01((mElapsed - mDelay) / mTime) : 1f;
        Apply(p);
        if (p < 1f) return;
        if (mLoop) { mElapsed -= mTime; return; }
        Dispose();
        if (mArgs.Contains("oncomplete"))
            Send(mArgs.Contains("oncompletetarget") ? (GameObject)mArgs["oncompletetarget"] : gameObject, (string)mArgs["oncomplete"], null);
    }

    private void Apply(float p)
    {
        float e = Evaluate(p);
        switch (mType)
        {
            case "move": transform.position = Vector3.LerpUnclamped(mFrom, mTo, e); break;
            case "scale": transform.localScale = Vector3.LerpUnclamped(mFrom, mTo, e); break;
            case "rotate": transform.rotation = Quaternion.SlerpUnclamped(mFromRot, Quaternion.Euler(mTo), e); break;
            case "rotateadd": transform.localRotation = mFromRot * Quaternion.Euler(mTo * e); break;
            case "punchscale": transform.localScale = mFrom + new Vector3(Punch(mTo.x, p), Punch(mTo.y, p), Punch(mTo.z, p)); break;
            case "value":
                if (mArgs.Contains("onupdate"))
                    Send(mArgs.Contains("onupdatetarget") ? (GameObject)mArgs["onupdatetarget"] : gameObject, (string)mArgs["onupdate"], Color.Lerp(mColorFrom, mColorTo, e));
                break;
        }
    }

    private float Evaluate(float p)
    {
        if (p >= 1f) return 1f;
        switch (mEase)
        {
            case EaseType.linear: return p;
            case EaseType.easeOutBack: p -= 1f; return p * p * (2.70158f * p + 1.70158f) + 1f;
            case EaseType.easeOutCirc: p -= 1f; return Mathf.Sqrt(1f - p * p);
            default: return 1f - Mathf.Pow(2f, -10f * p); // iTween's default, easeOutExpo
        }
    }

    private static float Punch(float amplitude, float p)
    {
        if (p <= 0f || p >= 1f) return 0f;
        const float period = 0.3f;
        return amplitude * Mathf.Pow(2f, -10f * p) * Mathf.Sin(p * (2f * Mathf.PI) / period);
    }

    // Like SendMessage(name, arg, DontRequireReceiver): every behaviour on the object with that method gets the call.
    private static void Send(GameObject target, string method, object arg)
    {
        if (target == null) return;
        foreach (MonoBehaviour mb in target.GetComponents<MonoBehaviour>())
        {
            for (Type type = mb.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
            {
                MethodInfo m = type.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (m == null) continue;
                ParameterInfo[] ps = m.GetParameters();
                if (ps.Length == 0) m.Invoke(mb, null);
                else if (ps.Length == 1 && arg != null) m.Invoke(mb, new object[] { arg });
                break;
            }
        }
    }
}
