// Stand-in for DOTween (DG.Tweening): a small frame-driven tween engine with the calls the game makes.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    public enum Ease { InQuad, OutQuad, InOutQuad, OutBounce }
    public enum LoopType { Restart, Yoyo }

    public abstract class Tween
    {
        internal object target, id;
        internal float delay, elapsed, seqStart;
        internal int loops = 1;
        internal LoopType loopType;
        internal TweenCallback onStart, onUpdate, onComplete;
        internal bool started, completed, killed, nested;

        internal abstract float LoopDuration();
        internal virtual void Startup() { }
        internal abstract void Render(float t);

        public float Duration(bool includeLoops = true)
        {
            float d = LoopDuration();
            return !includeLoops ? d : (loops < 0 ? float.PositiveInfinity : d * loops);
        }

        // Moves to `pos` seconds after the delay (all loops counted) and fires the callbacks that are due.
        internal void Goto(float pos)
        {
            if (!started)
            {
                started = true;
                Startup();
                if (onStart != null) onStart();
                if (killed) return;
            }
            float d = LoopDuration(), full = Duration(true);
            bool end = pos >= full;
            int loop = 0;
            float t = pos;
            if (end) { loop = loops - 1; t = d; }
            else if (d > 0) { loop = (int)(pos / d); t = pos - loop * d; }
            if (loopType == LoopType.Yoyo && loop % 2 == 1) t = d - t;
            Render(t);
            if (onUpdate != null) onUpdate();
            if (end && !completed && !killed)
            {
                completed = true;
                if (onComplete != null) onComplete();
            }
        }

        internal bool Matches(object targetOrId)
        {
            return targetOrId != null && (Equals(id, targetOrId) || Equals(target, targetOrId));
        }
    }

    public abstract class Tweener : Tween
    {
        internal float duration;
        internal Ease ease = Ease.OutQuad;
        internal bool eased = true;

        internal override float LoopDuration() { return duration; }

        internal override void Render(float t)
        {
            float p = duration > 0 ? Mathf.Clamp01(t / duration) : 1f;
            Apply(eased ? Evaluate(ease, p) : p);
        }

        internal abstract void Apply(float e);

        internal static float Evaluate(Ease ease, float p)
        {
            switch (ease)
            {
                case Ease.InQuad: return p * p;
                case Ease.OutQuad: return -p * (p - 2f);
                case Ease.InOutQuad: return p < 0.5f ? 2f * p * p : -1f + (4f - 2f * p) * p;
                case Ease.OutBounce:
                    if (p < 1f / 2.75f) return 7.5625f * p * p;
                    if (p < 2f / 2.75f) { p -= 1.5f / 2.75f; return 7.5625f * p * p + 0.75f; }
                    if (p < 2.5f / 2.75f) { p -= 2.25f / 2.75f; return 7.5625f * p * p + 0.9375f; }
                    p -= 2.625f / 2.75f; return 7.5625f * p * p + 0.984375f;
                default: return p;
            }
        }
    }

    // A value tween: reads the start value when it starts, then sets lerp(start, end, eased) each frame.
    internal sealed class ValueTweener<T> : Tweener
    {
        private readonly Func<T> mGet;
        private readonly Action<T> mSet;
        private readonly Func<T, T, float, T> mLerp;
        private readonly T mEnd;
        private T mStart;

        internal ValueTweener(object target, Func<T> get, Action<T> set, T end, float dur, Func<T, T, float, T> lerp)
        {
            this.target = target; mGet = get; mSet = set; mEnd = end; duration = dur; mLerp = lerp;
        }

        internal override void Startup() { mStart = mGet(); }
        internal override void Apply(float e) { mSet(mLerp(mStart, mEnd, e)); }
    }

    // A punch: oscillates around the start value, fading out, and ends on the start value.
    internal sealed class PunchTweener : Tweener
    {
        private readonly Transform mTransf;
        private readonly Vector3 mPunch;
        private readonly int mVibrato;
        private readonly float mElasticity;
        private Vector3 mStart;

        internal PunchTweener(Transform transf, Vector3 punch, float dur, int vibrato, float elasticity)
        {
            target = transf; mTransf = transf; mPunch = punch; duration = dur; mVibrato = Math.Max(1, vibrato); mElasticity = elasticity; eased = false;
        }

        internal override void Startup() { mStart = mTransf.localScale; }

        internal override void Apply(float p)
        {
            float s = p >= 1f ? 0f : Mathf.Sin(p * Mathf.PI * mVibrato) * (1f - p);
            if (s < 0) s *= mElasticity;
            mTransf.localScale = mStart + mPunch * s;
        }
    }

    public sealed class Sequence : Tween
    {
        private readonly List<Tween> mItems = new List<Tween>();
        private float mDuration, mLastStart;

        private sealed class Callback : Tween
        {
            internal Callback(TweenCallback cb) { onComplete = cb; }
            internal override float LoopDuration() { return 0f; }
            internal override void Render(float t) { }
        }

        internal override float LoopDuration() { return mDuration; }

        internal override void Render(float t)
        {
            foreach (Tween item in mItems.ToArray())
            {
                if (killed) return;
                if (t >= item.seqStart && !item.completed && !item.killed)
                    item.Goto(t - item.seqStart);
            }
        }

        private Sequence Insert(float at, Tween t)
        {
            t.nested = true;
            t.seqStart = at;
            int i = mItems.Count;
            while (i > 0 && mItems[i - 1].seqStart > at) i--;
            mItems.Insert(i, t);
            mDuration = Math.Max(mDuration, at + t.Duration(true));
            return this;
        }

        public Sequence Append(Tween t) { mLastStart = mDuration; return Insert(mDuration, t); }
        public Sequence Join(Tween t) { return Insert(mLastStart, t); }
        public Sequence AppendInterval(float interval) { mLastStart = mDuration; mDuration += interval; return this; }
        public Sequence InsertCallback(float atPosition, TweenCallback callback) { return Insert(Math.Max(0f, atPosition), new Callback(callback)); }
    }

    public static class DOTween
    {
        private static readonly List<Tween> sTweens = new List<Tween>();
        private static DOTweenComponent sRunner;

        internal static T Add<T>(T t) where T : Tween
        {
            if (sRunner == null)
            {
                sTweens.Clear();
                sRunner = new GameObject("[DOTween]").AddComponent<DOTweenComponent>();
            }
            sTweens.Add(t);
            return t;
        }

        internal static void RunnerGone(DOTweenComponent runner)
        {
            if (sRunner != runner) return;
            sRunner = null;
            sTweens.Clear();
        }

        internal static void Update(float deltaTime)
        {
            foreach (Tween t in sTweens.ToArray())
            {
                if (t.killed || t.nested) continue;
                UnityEngine.Object uo = t.target as UnityEngine.Object;
                if (!ReferenceEquals(uo, null) && uo == null) { t.killed = true; continue; }
                t.elapsed += deltaTime;
                if (t.elapsed < t.delay) continue;
                try { t.Goto(t.elapsed - t.delay); }
                catch (Exception e) { Debug.LogWarning("DOTween: a tween callback failed and the tween was killed: " + e); t.killed = true; }
                if (t.completed) t.killed = true;
            }
            sTweens.RemoveAll(t => t.killed || t.nested);
        }

        public static Sequence Sequence() { return Add(new Sequence()); }

        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            return Add(new ValueTweener<Vector3>(null, () => getter(), v => setter(v), endValue, duration, Vector3.LerpUnclamped));
        }

        public static int Kill(object targetOrId, bool complete = false)
        {
            int n = 0;
            foreach (Tween t in sTweens.ToArray())
            {
                if (t.killed || t.nested || !t.Matches(targetOrId)) continue;
                if (complete && !t.completed && t.loops >= 0) t.Goto(t.Duration(true));
                t.killed = true;
                n++;
            }
            return n;
        }

        public static bool IsTweening(object targetOrId)
        {
            foreach (Tween t in sTweens)
                if (!t.killed && !t.nested && !t.completed && t.Matches(targetOrId)) return true;
            return false;
        }
    }

    // The hidden object that drives the tweens from the engine's frame loop; made again when the engine is reset.
    internal sealed class DOTweenComponent : MonoBehaviour
    {
        private void Update() { DOTween.Update(Time.deltaTime); }
        private void OnDestroy() { DOTween.RunnerGone(this); }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetId<T>(this T t, object id) where T : Tween { t.id = id; return t; }
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { Tweener tw = t as Tweener; if (tw != null) tw.ease = ease; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.loops = loops == 0 ? 1 : (loops < 0 ? -1 : loops);
            t.loopType = loopType;
            return t;
        }
        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { t.onStart = action; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.onUpdate = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
    }

    public static class ShortcutExtensions
    {
        private static float LerpF(float a, float b, float e) { return a + (b - a) * e; }

        private static Tweener To<T>(object target, Func<T> get, Action<T> set, T end, float dur, Func<T, T, float, T> lerp)
        {
            return DOTween.Add(new ValueTweener<T>(target, get, set, end, dur, lerp));
        }

        public static int DOKill(this Component target, bool complete = false) { return DOTween.Kill(target, complete); }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return To(target, () => target.localScale, v => target.localScale = v, endValue, duration, Vector3.LerpUnclamped);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DOScaleZ(this Transform target, float endValue, float duration)
        {
            return To(target, () => target.localScale.z, z => { Vector3 s = target.localScale; s.z = z; target.localScale = s; }, endValue, duration, LerpF);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration)
        {
            return To(target, () => target.localPosition, v => target.localPosition = v, endValue, duration, Vector3.LerpUnclamped);
        }

        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            return DOTween.Add(new PunchTweener(target, punch, duration, vibrato, elasticity));
        }

        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration)
        {
            return To(target, () => target.anchoredPosition.x, x => target.anchoredPosition = new Vector2(x, target.anchoredPosition.y), endValue, duration, LerpF);
        }

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration)
        {
            return To(target, () => target.anchoredPosition.y, y => target.anchoredPosition = new Vector2(target.anchoredPosition.x, y), endValue, duration, LerpF);
        }

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return To(target, () => target.alpha, a => target.alpha = a, endValue, duration, LerpF);
        }

        public static Tweener DOFade(this UnityEngine.UI.Graphic target, float endValue, float duration)
        {
            return To(target, () => target.color.a, a => { Color c = target.color; c.a = a; target.color = c; }, endValue, duration, LerpF);
        }

        public static Tweener DOColor(this Material target, Color endValue, string property, float duration)
        {
            return To(target, () => target.GetColor(property), c => target.SetColor(property, c), endValue, duration, Color.Lerp);
        }

        public static Tweener DOOrthoSize(this Camera target, float endValue, float duration)
        {
            return To(target, () => target.orthographicSize, s => target.orthographicSize = s, endValue, duration, LerpF);
        }
    }
}
