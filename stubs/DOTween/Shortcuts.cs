// Replacement of DOTween: the shortcut tweens on transforms, UI, materials, renderers and audio.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening {
    public static class ShortcutExtensions {
        static Tweener Float(UnityEngine.Object target, Func<float> get, Action<float> set, float end, float duration) {
            return new ValueTween(target, () => new Vector3(get(), 0, 0), v => set(v.x), new Vector3(end, 0, 0), duration);
        }

        static Tweener Alpha(UnityEngine.Object target, Func<Color> get, Action<Color> set, float end, float duration) {
            return Float(target, () => get().a, a => { Color c = get(); c.a = a; set(c); }, end, duration);
        }

        public static Tweener DOMove(this Transform t, Vector3 endValue, float duration) {
            return new ValueTween(t, () => t.position, v => t.position = v, endValue, duration);
        }

        public static Tweener DOMoveX(this Transform t, float endValue, float duration) {
            return Float(t, () => t.position.x, x => { Vector3 p = t.position; p.x = x; t.position = p; }, endValue, duration);
        }

        public static Tweener DOMoveY(this Transform t, float endValue, float duration) {
            return Float(t, () => t.position.y, y => { Vector3 p = t.position; p.y = y; t.position = p; }, endValue, duration);
        }

        /// <summary>
        /// Angles are eased component by component from eulerAngles, which lie between 0 and 360,
        /// so a turn from 350 to 10 goes 340 degrees the long way. DOTween's default
        /// RotateMode.Fast takes the shortest way, 20 degrees.
        /// </summary>
        public static Tweener DORotate(this Transform t, Vector3 endValue, float duration) {
            return new ValueTween(t, () => t.eulerAngles, v => t.rotation = Quaternion.Euler(v), endValue, duration);
        }

        public static Tweener DOScale(this Transform t, Vector3 endValue, float duration) {
            return new ValueTween(t, () => t.localScale, v => t.localScale = v, endValue, duration);
        }

        public static Tweener DOScale(this Transform t, float endValue, float duration) {
            return t.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DOScaleY(this Transform t, float endValue, float duration) {
            return Float(t, () => t.localScale.y, y => { Vector3 s = t.localScale; s.y = y; t.localScale = s; }, endValue, duration);
        }

        public static Tweener DOAnchorPos(this RectTransform t, Vector2 endValue, float duration) {
            return new ValueTween(t, () => t.anchoredPosition, v => t.anchoredPosition = v, endValue, duration);
        }

        public static Tweener DOFade(this Material m, float endValue, float duration) {
            return Alpha(m, () => m.color, c => m.color = c, endValue, duration);
        }

        public static Tweener DOFade(this SpriteRenderer r, float endValue, float duration) {
            return Alpha(r, () => r.color, c => r.color = c, endValue, duration);
        }

        public static Tweener DOFade(this Graphic g, float endValue, float duration) {
            return Alpha(g, () => g.color, c => g.color = c, endValue, duration);
        }

        public static Tweener DOFade(this CanvasGroup g, float endValue, float duration) {
            return Float(g, () => g.alpha, a => g.alpha = a, endValue, duration);
        }

        public static Tweener DOFade(this AudioSource s, float endValue, float duration) {
            return Float(s, () => s.volume, v => s.volume = v, endValue, duration);
        }

        /// <summary>
        /// The snapping argument is ignored here; in DOTween it rounds the shaken values to whole
        /// numbers.
        /// </summary>
        public static Tweener DOShakePosition(this Transform t, float duration, Vector3 strength, int vibrato = 10, float randomness = 90, bool snapping = false, bool fadeOut = true) {
            Vector3 start = default;
            return new ShakeTween(t, () => start = t.localPosition, v => t.localPosition = start + v, duration, strength, vibrato, randomness, fadeOut);
        }

        public static Tweener DOShakeRotation(this Transform t, float duration, Vector3 strength, int vibrato = 10, float randomness = 90, bool fadeOut = true) {
            Quaternion start = default;
            return new ShakeTween(t, () => start = t.localRotation, v => t.localRotation = start * Quaternion.Euler(v), duration, strength, vibrato, randomness, fadeOut);
        }

        public static Tweener DOShakeScale(this Transform t, float duration, Vector3 strength, int vibrato = 10, float randomness = 90, bool fadeOut = true) {
            Vector3 start = default;
            return new ShakeTween(t, () => start = t.localScale, v => t.localScale = start + v, duration, strength, vibrato, randomness, fadeOut);
        }
    }
}
