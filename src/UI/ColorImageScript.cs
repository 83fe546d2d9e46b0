/*
 * Colours an Image, Text or SpriteRenderer on the same object from the palette that ColorManager
 * broadcasts. Awake subscribes to the manager's changing and changed events and OnDestroy
 * unsubscribes. animateColor decides which of the two events applies, and the type field picks
 * which palette colour is used.
 */
using GameColor;

using UnityEngine;
using UnityEngine.UI;


namespace UI {
    public class ColorImageScript : MonoBehaviour {
        public enum ColorType {
            BackgroundTop,
            BackgroundBottom,
            SecondBackgorund,

            RandomObstacle,
            FirstObstacle
        }

        [SerializeField] private ColorType type;

        [SerializeField] private bool animateColor = true;

        private Image          img;
        private Text           txt;
        private SpriteRenderer sprite;

        private Color targetColor;

        private void OnDestroy() {
            // Unsubscribes only while a ColorManager instance is still reachable.
            if (ColorManager.Instance != null) {
                ColorManager.Instance.OnColorChangedEvent -= ColorChanged;
                ColorManager.Instance.OnColorChangingEvent -= ColorChanging;
            }
        }

        private void Awake() {
            img = GetComponent<Image>();
            txt = GetComponent<Text>();
            sprite = GetComponent<SpriteRenderer>();
            ColorManager.Instance.OnColorChangedEvent += ColorChanged;
            ColorManager.Instance.OnColorChangingEvent += ColorChanging;
        }

        /// <summary>
        /// Animated objects follow the changing event; the others take only the final colour from
        /// the changed event.
        /// </summary>
        private void ColorChanged(ColorParams col) {
            if (!animateColor) {
                SetColor(col);
            }
        }

        private void ColorChanging(ColorParams col) {
            if (animateColor) {
                SetColor(col);
            }
        }

        private void SetColor(ColorParams col) {
            // White is the fallback if the type matches no case.
            targetColor = Color.white;

            switch (type) {
                case ColorType.BackgroundTop:
                    targetColor = col.background;
                    break;

                case ColorType.BackgroundBottom:
                    targetColor = col.backgroundBottom;
                    break;

                case ColorType.SecondBackgorund:
                    targetColor = col.backgroundSecond;
                    break;

                case ColorType.RandomObstacle:
                    targetColor = col.GetRandomObstacleColor();
                    break;

                case ColorType.FirstObstacle:
                    targetColor = col.GetFirstObstacleColor();
                    break;
            }

            // Only the first component found is coloured, checked in the order Image, Text,
            // SpriteRenderer, and it keeps its own alpha: palette red with an image alpha of 0.5
            // gives (1, 0, 0, 0.5).
            if (img) {
                targetColor.a = img.color.a;
                img.color = targetColor;
                return;
            }

            if (txt) {
                targetColor.a = txt.color.a;
                txt.color = targetColor;
                return;
            }

            if (sprite) {
                targetColor.a = sprite.color.a;
                sprite.color = targetColor;
            }
        }
    }
}
