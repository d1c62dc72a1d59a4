// Stand-in for DOTween (DG.Tweening), written from its callers in src/, not from the makers' code.
// Tweens really move their values over the engine's frames in scaled time: every running tween
// advances by Time.deltaTime on EngineHost.AfterUpdate. A tween starts from its target's value at
// the frame it first plays (or from From's value, set at once), eases toward its end value, and on
// its last frame sets the end value, then runs OnComplete once. A zero-length tween completes on
// the next tick. A tween whose target object is destroyed stops; DOKill(target) kills the tweens of
// that target; loading a scene kills every tween. A Sequence plays its tweens on one timeline.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    public enum Ease
    {
        Linear,
        InQuad,
        OutQuad,
        InOutQuad,
        OutCubic,
        InBack,
        OutBack
    }

    public abstract class Tween
    {
        internal object target;
        internal float delay;
        internal float duration;
        internal Ease ease = Ease.OutQuad; // DOTween's default ease
        internal TweenCallback onComplete;
        internal bool active = true; // false once completed or killed
        internal bool nested;        // played by a Sequence, not by the tick
        private float elapsed;

        protected Tween()
        {
            DOTween.Add(this);
        }

        // Moves the tween to `position` seconds after its delay (0..duration).
        internal abstract void Goto(float position);

        internal bool TargetDestroyed()
        {
            return target is UnityEngine.Object o && o == null;
        }

        internal void Advance(float deltaTime)
        {
            if (TargetDestroyed())
            {
                Kill();
                return;
            }
            elapsed += deltaTime;
            float position = elapsed - delay;
            if (position < 0)
            {
                return;
            }
            bool done = position >= duration - DOTween.Epsilon;
            try
            {
                Goto(done ? duration : position);
            }
            catch (Exception e)
            {
                // As DOTween's safe mode does: a tween whose getter or setter fails is killed.
                Debug.LogException(e);
                Kill();
                return;
            }
            if (done && active)
            {
                Complete();
            }
        }

        internal void Complete()
        {
            active = false;
            if (onComplete != null)
            {
                DOTween.Call(onComplete);
            }
        }

        public virtual void Kill()
        {
            active = false;
        }

        public CustomYieldInstruction WaitForCompletion()
        {
            return new WaitForTweenCompletion(this);
        }

        private class WaitForTweenCompletion : CustomYieldInstruction
        {
            private readonly Tween tween;

            public WaitForTweenCompletion(Tween tween)
            {
                this.tween = tween;
            }

            // Stops waiting when the tween completes or is killed.
            public override bool keepWaiting => tween.active;
        }
    }

    public class TweenerCore<T> : Tween
    {
        private readonly DOGetter<T> getter;
        private readonly DOSetter<T> setter;
        private readonly Func<T, T, float, T> lerp;
        private readonly T endValue;
        private T startValue;
        private bool started;

        internal TweenerCore(object target, DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration,
            Func<T, T, float, T> lerp)
        {
            this.target = target;
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = duration;
            this.lerp = lerp;
        }

        // Starts the tween from fromValue instead of the current value, and sets it at once.
        public TweenerCore<T> From(T fromValue)
        {
            startValue = fromValue;
            started = true;
            setter(fromValue);
            return this;
        }

        internal override void Goto(float position)
        {
            if (!started)
            {
                started = true;
                startValue = getter();
            }
            float t = duration > 0 ? Math.Min(position / duration, 1) : 1;
            setter(lerp(startValue, endValue, DOTween.Evaluate(ease, t)));
        }
    }

    public class Sequence : Tween
    {
        private class Entry
        {
            public float at;
            public Tween tween;
        }

        private readonly List<Entry> entries = new List<Entry>();

        internal Sequence()
        {
        }

        public Sequence Insert(float atPosition, Tween t)
        {
            t.nested = true;
            DOTween.Remove(t);
            // Kept in start order; tweens at the same time play in the order they were added.
            int index = entries.FindLastIndex(e => e.at <= atPosition) + 1;
            entries.Insert(index, new Entry { at = atPosition, tween = t });
            duration = Math.Max(duration, atPosition + t.delay + t.duration);
            return this;
        }

        public Sequence AppendInterval(float interval)
        {
            duration += interval;
            return this;
        }

        internal override void Goto(float position)
        {
            foreach (Entry e in entries)
            {
                Tween t = e.tween;
                if (!active)
                {
                    return;
                }
                if (!t.active)
                {
                    continue;
                }
                float local = position - e.at - t.delay;
                if (local < 0)
                {
                    continue;
                }
                if (t.TargetDestroyed())
                {
                    t.Kill();
                    continue;
                }
                bool done = local >= t.duration - DOTween.Epsilon;
                t.Goto(done ? t.duration : local);
                if (done)
                {
                    t.Complete();
                }
            }
        }

        public override void Kill()
        {
            base.Kill();
            foreach (Entry e in entries)
            {
                e.tween.Kill();
            }
        }
    }

    public static class DOTween
    {
        internal const float Epsilon = 0.0001f;
        private static readonly List<Tween> running = new List<Tween>();
        private static bool hooked;

        public static Sequence Sequence()
        {
            return new Sequence();
        }

        public static TweenerCore<float> To(DOGetter<float> getter, DOSetter<float> setter, float endValue,
            float duration)
        {
            return new TweenerCore<float>(null, getter, setter, endValue, duration, LerpFloat);
        }

        public static TweenerCore<Vector2> To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue,
            float duration)
        {
            return new TweenerCore<Vector2>(null, getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t);
        }

        internal static float LerpFloat(float a, float b, float t)
        {
            return a + (b - a) * t;
        }

        internal static void Add(Tween t)
        {
            if (!hooked)
            {
                hooked = true;
                EngineHost.AfterUpdate += Tick;
                EngineHost.SceneUnloading += KillAll;
            }
            running.Add(t);
        }

        internal static void Remove(Tween t)
        {
            running.Remove(t);
        }

        internal static void Kill(object target)
        {
            foreach (Tween t in running)
            {
                if (t.active && ReferenceEquals(t.target, target))
                {
                    t.Kill();
                }
            }
        }

        private static void KillAll()
        {
            foreach (Tween t in running)
            {
                t.Kill();
            }
            running.Clear();
        }

        // Tweens created during the tick (say by an OnComplete) first advance on the next one.
        private static void Tick()
        {
            float deltaTime = Time.deltaTime;
            foreach (Tween t in running.ToArray())
            {
                if (t.active && !t.nested)
                {
                    t.Advance(deltaTime);
                }
            }
            running.RemoveAll(t => !t.active || t.nested);
        }

        internal static void Call(TweenCallback callback)
        {
            try
            {
                callback();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        // Robert Penner's easing curves: t and the result run 0..1 (Back overshoots).
        internal static float Evaluate(Ease ease, float t)
        {
            const float c1 = 1.70158f;
            const float c3 = c1 + 1;
            switch (ease)
            {
                case Ease.InQuad:
                    return t * t;
                case Ease.OutQuad:
                    return 1 - (1 - t) * (1 - t);
                case Ease.InOutQuad:
                    return t < 0.5f ? 2 * t * t : 1 - (-2 * t + 2) * (-2 * t + 2) / 2;
                case Ease.OutCubic:
                    return 1 - (1 - t) * (1 - t) * (1 - t);
                case Ease.InBack:
                    return c3 * t * t * t - c1 * t * t;
                case Ease.OutBack:
                    return 1 + c3 * (t - 1) * (t - 1) * (t - 1) + c1 * (t - 1) * (t - 1);
                default:
                    return t;
            }
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        // Tweens play as soon as they are made; Play only hands the tween back.
        public static T Play<T>(this T t) where T : Tween
        {
            return t;
        }
    }

    public static class ShortcutExtensions
    {

        public static TweenerCore<float> DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return new TweenerCore<float>(target, () => target.alpha, x => target.alpha = x, endValue, duration,
                DOTween.LerpFloat);
        }

        // Image, and TextMeshPro text, which is a Graphic here.
        public static TweenerCore<float> DOFade(this Graphic target, float endValue, float duration)
        {
            return FadeColor(target, () => target.color, c => target.color = c, endValue, duration);
        }

        public static TweenerCore<float> DOFade(this SpriteRenderer target, float endValue, float duration)
        {
            return FadeColor(target, () => target.color, c => target.color = c, endValue, duration);
        }

        private static TweenerCore<float> FadeColor(object target, Func<Color> get, Action<Color> set, float endValue, float duration)
        {
            return new TweenerCore<float>(target, () => get().a, x =>
            {
                Color c = get();
                c.a = x;
                set(c);
            }, endValue, duration, DOTween.LerpFloat);
        }

        public static TweenerCore<float> DOAnchorPosX(this RectTransform target, float endValue, float duration)
        {
            return new TweenerCore<float>(target, () => target.anchoredPosition.x, x =>
            {
                Vector2 p = target.anchoredPosition;
                p.x = x;
                target.anchoredPosition = p;
            }, endValue, duration, DOTween.LerpFloat);
        }

        public static TweenerCore<Vector3> DOScale(this Transform target, float endValue, float duration)
        {
            return new TweenerCore<Vector3>(target, () => target.localScale, x => target.localScale = x,
                new Vector3(endValue, endValue, endValue), duration, (a, b, t) => a + (b - a) * t);
        }

        public static TweenerCore<float> DOLocalMoveY(this Transform target, float endValue, float duration)
        {
            return new TweenerCore<float>(target, () => target.localPosition.y, y =>
            {
                Vector3 p = target.localPosition;
                p.y = y;
                target.localPosition = p;
            }, endValue, duration, DOTween.LerpFloat);
        }

        // Kills the running tweens made on this target.
        public static void DOKill(this Component target)
        {
            DOTween.Kill(target);
        }
    }
}
