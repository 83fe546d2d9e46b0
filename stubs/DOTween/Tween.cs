// Replacement of DOTween: tweens, sequences and the chained settings (ease, delay, loops, callbacks).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening {
    public abstract class Tween {
        internal float delay, duration, position;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease;
        internal bool relative, unscaled, playing, started, active = true, completeFired;
        internal TweenCallback onStart, onComplete;
        internal UnityEngine.Object target;
        int lastLoop;

        internal Tween() {
            DOTween.Add(this);
        }

        internal bool Dead => (object)target != null && target == null;
        int Loops => loops < 0 ? 1 : loops;
        float EndLocal => loopType == LoopType.Yoyo && Loops % 2 == 0 ? 0 : duration;

        public float Duration(bool includeLoops = true) {
            if (!includeLoops) {
                return duration;
            }
            return loops < 0 ? float.PositiveInfinity : duration * loops;
        }

        public void Kill(bool complete = false) {
            if (!active) {
                return;
            }
            if (complete) {
                Begin();
                Render(EndLocal);
                Finish();
            }
            active = false;
            DOTween.Remove(this);
        }

        internal void Finish() {
            active = false;
            DOTween.Remove(this);
            if (!completeFired) {
                completeFired = true;
                onComplete?.Invoke();
            }
        }

        void Begin() {
            if (started) {
                return;
            }
            started = true;
            Startup();
            onStart?.Invoke();
        }

        // Puts the tween at time t (delay included); true once all loops are done.
        internal bool Goto(float t) {
            if (t < delay) {
                if (started) {
                    Render(0);
                }
                return false;
            }
            Begin();
            float e = t - delay;
            if (loops >= 0 && e >= duration * loops) {
                Render(EndLocal);
                return true;
            }
            int loop = duration > 0 ? (int)(e / duration) : 0;
            if (loop > lastLoop) {
                Render(loopType == LoopType.Yoyo && lastLoop % 2 == 1 ? 0 : duration);
                lastLoop = loop;
            }
            float local = e - loop * duration;
            Render(loopType == LoopType.Yoyo && loop % 2 == 1 ? duration - local : local);
            return false;
        }

        internal virtual void Startup() { }

        internal abstract void Render(float local);

        internal float Progress(float local) {
            return duration > 0 ? DOTween.Evaluate(ease, local / duration) : 1;
        }
    }

    public abstract class Tweener : Tween {
        internal Tweener(UnityEngine.Object target, float duration) {
            this.target = target;
            this.duration = duration;
            ease = Ease.OutQuad;
        }
    }

    // A tween of up to three floats; float and colour-alpha tweens use only x.
    internal class ValueTween : Tweener {
        readonly Func<Vector3> get;
        readonly Action<Vector3> set;
        Vector3 start, end;

        internal ValueTween(UnityEngine.Object target, Func<Vector3> get, Action<Vector3> set, Vector3 end, float duration) : base(target, duration) {
            this.get = get;
            this.set = set;
            this.end = end;
        }

        internal override void Startup() {
            start = get();
            if (relative) {
                end = start + end;
            }
        }

        internal override void Render(float local) {
            set(start + (end - start) * Progress(local));
        }
    }

    // Random offsets around the start value, fading out, back to exactly zero offset at the end.
    internal class ShakeTween : Tweener {
        readonly Action capture;
        readonly Action<Vector3> apply;
        readonly Vector3 strength;
        readonly int vibrato;
        readonly float randomness;
        readonly bool fadeOut;
        Vector3[] points;

        internal ShakeTween(UnityEngine.Object target, Action capture, Action<Vector3> apply, float duration, Vector3 strength, int vibrato, float randomness, bool fadeOut) : base(target, duration) {
            this.capture = capture;
            this.apply = apply;
            this.strength = strength;
            this.vibrato = vibrato;
            this.randomness = randomness;
            this.fadeOut = fadeOut;
        }

        internal override void Startup() {
            capture();
            int n = Math.Max(2, (int)MathF.Round(vibrato * duration));
            points = new Vector3[n];
            float angle = UnityEngine.Random.Range(0f, 360f);
            for (int i = 0; i < n - 1; i++) {
                if (i > 0) {
                    angle += 180 + UnityEngine.Random.Range(-randomness, randomness);
                }
                float a = angle * MathF.PI / 180, k = fadeOut ? (float)(n - 1 - i) / (n - 1) : 1;
                points[i] = new Vector3(MathF.Cos(a) * strength.x, MathF.Sin(a) * strength.y, UnityEngine.Random.Range(-1f, 1f) * strength.z) * k;
            }
            points[n - 1] = Vector3.zero;
        }

        internal override void Render(float local) {
            if (local >= duration) {
                apply(Vector3.zero);
                return;
            }
            float p = Progress(local) * points.Length;
            int i = Math.Clamp((int)p, 0, points.Length - 1);
            Vector3 a = i == 0 ? Vector3.zero : points[i - 1];
            apply(a + (points[i] - a) * (p - i));
        }
    }

    public sealed class Sequence : Tween {
        readonly List<(float at, Tween tween)> children = new List<(float, Tween)>();
        float lastAt;

        internal Sequence() {
            ease = Ease.Linear;
        }

        public Sequence Append(Tween t) {
            return Insert(duration, t);
        }

        public Sequence Join(Tween t) {
            return Insert(lastAt, t);
        }

        // The sequence owns the tween from now on: it is no longer updated on its own.
        public Sequence Insert(float atPosition, Tween t) {
            // This stub makes no check that the sequence has not started or that the tween is not
            // already nested. DOTween refuses such additions with a warning.
            DOTween.Remove(t);
            if (t.loops < 0) {
                t.loops = 1;
            }
            children.Add((atPosition, t));
            lastAt = atPosition;
            duration = Math.Max(duration, atPosition + t.delay + t.duration * t.loops);
            return this;
        }

        internal override void Render(float local) {
            float time = Progress(local) * duration;
            foreach (var (at, t) in children) {
                if (t.Dead) {
                    continue;
                }
                if (t.Goto(time - at) && !t.completeFired) {
                    t.completeFired = true;
                    t.onComplete?.Invoke();
                }
            }
        }
    }

    public static class TweenSettingsExtensions {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween {
            t.ease = ease;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween {
            t.delay = delay;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween {
            t.loops = loops == 0 ? 1 : loops;
            t.loopType = loopType;
            return t;
        }

        public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween {
            t.relative = isRelative;
            return t;
        }

        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween {
            t.unscaled = isIndependentUpdate;
            return t;
        }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween {
            t.onStart = action;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween {
            t.onComplete = action;
            return t;
        }

        public static T Play<T>(this T t) where T : Tween {
            t.playing = true;
            return t;
        }
    }
}
