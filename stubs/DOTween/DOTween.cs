// Stand-in for DOTween (DG.Tweening): tweens stepped by Time.deltaTime after each UnityEngine.PlayerLoop frame.
// Only the members the game calls: DOTween.To/Sequence, DOScale/DOMove/DOShakePosition, ease, delay, auto-kill,
// play/pause/forward/backwards/rewind/complete/kill.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Only these three eases exist, and Goto plays every one but Linear, Unset included, as
    /// OutQuad, t(2 − t), which is also DOTween's default ease; the library itself offers many
    /// more.
    /// </summary>
    public enum Ease { Unset, Linear, OutQuad }

    public enum ShakeRandomnessMode { Full }

    public class Tween
    {
        internal float duration, position, delay, delayDone;
        internal bool playing = true, backwards, autoKill = true, killed, started, nested;
        internal Ease ease;
        internal Action startup;
        internal Action<float> apply;

        // Seconds of movement this tween spans inside a sequence (its delay included).
        internal float FullDuration => delay + duration;

        internal void Goto(float pos)
        {
            if (!started) { started = true; startup?.Invoke(); }
            position = Math.Clamp(pos, 0f, duration);
            float t = duration > 0f ? position / duration : (pos > 0f ? 1f : 0f);
            apply?.Invoke(ease == Ease.Linear ? t : t * (2f - t));
        }

        internal virtual void Step(float dt)
        {
            if (killed || !playing) return;
            if (delayDone < delay && !backwards)
            {
                delayDone += dt;
                if (delayDone < delay) return;
                dt = delayDone - delay;
                delayDone = delay;
            }
            Goto(position + (backwards ? -dt : dt));
            if (backwards ? position <= 0f : position >= duration)
            {
                playing = false;
                if (!backwards) OnCompleted();
            }
        }

        internal virtual void OnCompleted()
        {
            if (autoKill) killed = true;
        }

        internal virtual void Rewound() { }
    }

    public class Tweener : Tween { }

    public class Sequence : Tween
    {
        readonly List<(float at, Tween tween, Action callback)> items = new List<(float, Tween, Action)>();
        readonly HashSet<int> fired = new HashSet<int>();

        public Sequence() { apply = _ => Goto(); }

        void Goto()
        {
            for (int i = 0; i < items.Count; i++)
            {
                var (at, tween, callback) = items[i];
                if (tween != null)
                {
                    float local = position >= at + tween.FullDuration && !backwards ? float.MaxValue : position - at - tween.delay;
                    if (local >= 0f || tween.started) tween.Goto(local);
                }
                else if (position >= at && !backwards && fired.Add(i)) callback();
            }
        }

        internal override void OnCompleted()
        {
            if (autoKill) Kill();
        }

        internal override void Rewound() { fired.Clear(); }

        internal void Kill()
        {
            killed = true;
            foreach (var item in items) if (item.tween != null) item.tween.killed = true;
        }

        internal void Add(Tween tween, Action callback)
        {
            if (tween != null)
            {
                tween.nested = true;
                DOTween.active.Remove(tween);
            }
            items.Add((duration, tween, callback));
            duration += tween?.FullDuration ?? 0f;
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> active = new List<Tween>();

        static DOTween()
        {
            PlayerLoop.afterUpdate += () =>
            {
                float dt = Time.deltaTime;
                foreach (var t in active.ToArray())
                {
                    try { t.Step(dt); }
                    catch (Exception e) { t.killed = true; Debug.LogException(e); }
                }
                active.RemoveAll(t => t.killed);
            };
        }

        internal static T Add<T>(T t) where T : Tween
        {
            active.Add(t);
            return t;
        }

        public static Tweener To(Action<float> setter, float startValue, float endValue, float duration)
        {
            return Add(new Tweener { duration = duration, apply = e => setter(startValue + (endValue - startValue) * e) });
        }

        public static Sequence Sequence() => Add(new DG.Tweening.Sequence());

        internal static Tweener Vector(Func<Vector3> getter, Action<Vector3> setter, Vector3 endValue, float duration)
        {
            var t = new Tweener { duration = duration };
            Vector3 start = default;
            t.startup = () => start = getter();
            t.apply = e => setter(start + (endValue - start) * e);
            return Add(t);
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.Vector(() => target.localScale, v => target.localScale = v, endValue, duration);
        }

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.Vector(() => target.position, v => target.position = v, endValue, duration);
        }

        // Shakes around the start position through vibrato random points per second, back to the start at the end;
        // randomness (degrees), snapping and mode are taken but not used.
        public static Tweener DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato,
            float randomness, bool snapping, bool fadeOut, ShakeRandomnessMode randomnessMode)
        {
            var rnd = new System.Random();
            int n = Math.Max(1, (int)(vibrato * duration));
            var points = new Vector3[n + 1];
            for (int i = 1; i < n; i++)
            {
                float f = fadeOut ? 1f - (float)i / n : 1f;
                points[i] = new Vector3(strength.x * R(rnd), strength.y * R(rnd), strength.z * R(rnd)) * f;
            }
            var t = new Tweener { duration = duration, ease = Ease.Linear };
            Vector3 start = default;
            t.startup = () => start = target.position;
            t.apply = e =>
            {
                float x = e * n;
                int i = Math.Min((int)x, n - 1);
                target.position = start + points[i] + (points[i + 1] - points[i]) * (x - i);
            };
            return DOTween.Add(t);
        }

        static float R(System.Random rnd) => (float)rnd.NextDouble() * 2f - 1f;
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t != null) t.ease = ease;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (t != null && !t.started) t.delay = delay;
            return t;
        }

        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion) where T : Tween
        {
            if (t != null) t.autoKill = autoKillOnCompletion;
            return t;
        }

        public static Sequence Append(this Sequence s, Tween t)
        {
            s.Add(t, null);
            return s;
        }

        public static Sequence AppendCallback(this Sequence s, Action callback)
        {
            s.Add(null, callback);
            return s;
        }
    }

    public static class TweenExtensions
    {
        static bool Alive(Tween t) => t != null && !t.killed && !t.nested;

        public static T Play<T>(this T t) where T : Tween
        {
            if (Alive(t)) t.playing = true;
            return t;
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            if (Alive(t)) t.playing = false;
            return t;
        }

        public static void PlayForward(this Tween t)
        {
            if (!Alive(t)) return;
            t.backwards = false;
            t.playing = true;
        }

        public static void PlayBackwards(this Tween t)
        {
            if (!Alive(t)) return;
            t.backwards = true;
            t.playing = true;
        }

        public static void Rewind(this Tween t)
        {
            if (!Alive(t)) return;
            t.playing = false;
            t.delayDone = 0f;
            if (t.started) t.Goto(0f);
            t.Rewound();
        }

        public static void Complete(this Tween t)
        {
            if (!Alive(t)) return;
            t.backwards = false;
            t.delayDone = t.delay;
            t.Goto(t.duration);
            t.playing = false;
            t.OnCompleted();
        }

        public static void Kill(this Tween t, bool complete = false)
        {
            if (!Alive(t)) return;
            if (complete) t.Complete();
            if (t is Sequence s) s.Kill();
            else t.killed = true;
        }
    }
}
