// Replacement of DOTween: the global entry points, the enums and the hidden object that drives all tweens each frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening {
    public delegate void TweenCallback();

    /// <summary>
    /// This stub has only six eases, a small part of DOTween's set, and Evaluate computes Unset and
    /// OutQuad alike as OutQuad.
    /// </summary>
    public enum Ease { Unset, Linear, InSine, InOutSine, OutQuad, OutBack }
    public enum LoopType { Restart, Yoyo }
    public enum AutoPlay { None, AutoPlaySequences, AutoPlayTweeners, All }
    public enum LogBehaviour { Default, Verbose, ErrorsOnly }

    public static class DOTween {
        public static AutoPlay defaultAutoPlay = AutoPlay.All;

        static readonly List<Tween> tweens = new List<Tween>();
        static DOTweenComponent driver;

        /// <summary>
        /// The three settings are ignored here, and Init only creates the updating object. In
        /// DOTween they set recycling, safe mode and logging, and Init returns a settings object.
        /// </summary>
        public static void Init(bool? recycleAllByDefault = null, bool? useSafeMode = null, LogBehaviour? logBehaviour = null) {
            EnsureDriver();
        }

        public static Tweener To(Func<float> getter, Action<float> setter, float endValue, float duration) {
            return new ValueTween(null, () => new Vector3(getter(), 0, 0), v => setter(v.x), new Vector3(endValue, 0, 0), duration);
        }

        public static Tweener To(Func<Vector3> getter, Action<Vector3> setter, Vector3 endValue, float duration) {
            return new ValueTween(null, getter, setter, endValue, duration);
        }

        public static Sequence Sequence() {
            return new Sequence();
        }

        // The driver object is destroyed by a reset of the engine stand-in; its tweens belonged to that run.
        static void EnsureDriver() {
            if (driver != null) {
                return;
            }
            if ((object)driver != null) {
                tweens.Clear();
            }
            var go = new GameObject("[DOTween]");
            UnityEngine.Object.DontDestroyOnLoad(go);
            driver = go.AddComponent<DOTweenComponent>();
        }

        internal static void Add(Tween t) {
            EnsureDriver();
            tweens.Add(t);
            t.playing = defaultAutoPlay == AutoPlay.All
                || defaultAutoPlay == (t is Sequence ? AutoPlay.AutoPlaySequences : AutoPlay.AutoPlayTweeners);
        }

        internal static void Remove(Tween t) {
            tweens.Remove(t);
        }

        internal static void Step(float dt, float unscaledDt) {
            foreach (var t in tweens.ToArray()) {
                if (!t.active || !t.playing) {
                    continue;
                }
                if (t.Dead) {
                    t.Kill();
                    continue;
                }
                t.position += t.unscaled ? unscaledDt : dt;
                if (t.Goto(t.position)) {
                    t.Finish();
                }
            }
        }

        internal static float Evaluate(Ease ease, float x) {
            switch (ease) {
                case Ease.Linear: return x;
                case Ease.InSine: return 1 - MathF.Cos(x * MathF.PI / 2);
                case Ease.InOutSine: return -0.5f * (MathF.Cos(MathF.PI * x) - 1);
                case Ease.OutBack: {
                    const float s = 1.70158f;
                    x -= 1;
                    return x * x * ((s + 1) * x + s) + 1;
                }
                default: return -x * (x - 2);
            }
        }
    }

    internal class DOTweenComponent : MonoBehaviour {
        void Update() {
            DOTween.Step(Time.deltaTime, Time.unscaledDeltaTime);
        }
    }
}
