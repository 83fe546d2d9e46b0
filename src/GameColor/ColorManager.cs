/*
 * Keeps a list of colour palettes and picks one for each block of levels. It fades the shared
 * background materials from the previous palette to the new one. Start applies the palette for the
 * current level instantly and then, one frame later, subscribes to level-ups and obstacle
 * destruction. Each palette switch raises OnColorChangedEvent once. A tween then lerps into a
 * working copy, animateColors, writes it to the materials and raises OnColorChangingEvent on every
 * step. ApplyColorIndex applies a palette directly, with no tween, no events and no change to the
 * current palette.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Game.LevelController;
using UnityEngine;

namespace GameColor
{
    public class ColorManager : MonoBehaviourSingleton<ColorManager>
    {
        public System.Action<ColorParams> OnColorChangedEvent;
        public System.Action<ColorParams> OnColorChangingEvent;

        private const string BackgroundFogFieldName = "_ColorFog";

        [SerializeField]
        private List<Material> backgroundMaterials;
        private List<Color> backgroundMaterialsDefColors;

        [SerializeField]
        private List<Material> backgroundSecondMaterials;
        private List<Color> backgroundSecondMaterialsDefColors;

        [SerializeField]
        private List<ColorParams> colors;
        [SerializeField]
        private float animateDuration = 1.5f;

        private int currentColorsID = -1;
        private ColorParams _currentColors = new ColorParams();

        private Tweener colorAnimTween;

        public ColorParams CurrentColors {
            get {
                return _currentColors;
            }

            private set {
                _currentColors = value;
            }
        }

        private ColorParams prevColors;
        private ColorParams animateColors;

        public ColorParams GetColorForLevel(int level) {
            // Integer division groups levels into blocks, and the modulo cycles through the
            // palettes. If ChangeColorsOnEveryLevel were 5 with 3 palettes, level 17 gives 17 / 5
            // = 3, and 3 % 3 = 0.
            return colors[(level / LevelController.ChangeColorsOnEveryLevel) % colors.Count];
        }

        void OnDestroy() {
            Obstacles.ObstacleScript.DestroyedObstacleEvent -= DestroyedObstacle;
        }

        void Awake() {
            instance = this;
            backgroundMaterialsDefColors = new List<Color>();
            // Records each material's starting colour, in the same order as the material list.
            foreach (Material mat in backgroundMaterials) {
                backgroundMaterialsDefColors.Add(mat.color);
            }
            backgroundSecondMaterialsDefColors = new List<Color>();
            foreach (Material mat in backgroundSecondMaterials) {
                backgroundSecondMaterialsDefColors.Add(mat.color);
            }
        }

        IEnumerator Start() {
            // currentColorsID starts at -1, so this first refresh picks a palette for any
            // non-negative level. Setting prevColors to the same palette makes TweenProgress(1)
            // apply it at once.
            RefreshCurrentColors(LevelController.Instance.CurrentLevel);
            prevColors = CurrentColors;
            // animateColors is a separate copy, so lerping writes there and never into the palette
            // objects held in colors.
            animateColors = new ColorParams(prevColors);
            TweenProgress(1f);

            // The subscriptions happen one frame later, so earlier level-ups or obstacle
            // destruction do not trigger a colour change.
            yield return null;

            LevelController.Instance.OnLevelUpEvent += LevelUp;
            Obstacles.ObstacleScript.DestroyedObstacleEvent += DestroyedObstacle;
        }

        void LevelUp(int level) {
            // prevColors is the previous target palette. An interrupted fade therefore restarts
            // from that palette's full colours, not from the partly blended ones.
            prevColors = CurrentColors;
            if (RefreshCurrentColors(level)) {
                CleanTween();
                animateColors = new ColorParams(prevColors);
                // The getter always returns 0, so the tweened value runs from 0 to 1 and feeds
                // TweenProgress as the blend factor.
                colorAnimTween = DOTween.To(() => 0f, (x) => {
                    TweenProgress(x);
                }, 1f, animateDuration).SetEase(Ease.InOutSine).OnComplete(CleanTween);
            }
        }

        void DestroyedObstacle(Obstacles.ObstacleScript o) {
            if (o.ItsBigObstacle) {
                // A big obstacle recolours as if the next level had been reached. It only changes
                // the palette when level + 1 crosses into a new block, and it does not change
                // CurrentLevel.
                LevelUp(LevelController.Instance.CurrentLevel + 1);
            }
        }

        bool RefreshCurrentColors(int level) {
            // The block number is not wrapped here, only when the palette is looked up, so block 4
            // with 3 palettes uses palette 1.
            int newColorsID = level / LevelController.ChangeColorsOnEveryLevel;
            if (currentColorsID != newColorsID) {
                currentColorsID = newColorsID;
                CurrentColors = colors[currentColorsID % colors.Count];
                if (OnColorChangedEvent != null)
                    OnColorChangedEvent(CurrentColors);
                return true;
            }
            return false;
        }

        void TweenProgress(float p) {

            animateColors.background = Color.Lerp(prevColors.background, CurrentColors.background, p);
            animateColors.backgroundBottom = Color.Lerp(prevColors.backgroundBottom, CurrentColors.backgroundBottom, p);
            animateColors.backgroundSecond = Color.Lerp(prevColors.backgroundSecond, CurrentColors.backgroundSecond, p);

            // The loop runs over animateColors, so both the previous and new palettes need at
            // least that many obstacle colours.
            for (int c = 0; c < animateColors.obstacleColors.Count; c++) {
                animateColors.obstacleColors[c] = Color.Lerp(prevColors.obstacleColors[c], CurrentColors.obstacleColors[c], p);
            }

            Color backgroundColor = animateColors.background;
            Color backgroundColorBottom = animateColors.backgroundBottom;
            for (int m = 0; m < backgroundMaterials.Count; m++) {
                // Only RGB follows the palette. Each material keeps its own alpha.
                backgroundColor.a = backgroundMaterials[m].color.a;
                backgroundMaterials[m].color = backgroundColor;
                // Materials with the fog property get the palette's bottom colour.
                if (backgroundMaterials[m].HasProperty(BackgroundFogFieldName))
                    backgroundMaterials[m].SetColor(BackgroundFogFieldName, backgroundColorBottom);
            }
            Color backgroundSecondColor = animateColors.backgroundSecond;
            for (int m = 0; m < backgroundSecondMaterials.Count; m++) {
                backgroundSecondColor.a = backgroundSecondMaterials[m].color.a;
                backgroundSecondMaterials[m].color = backgroundSecondColor;
            }
            if (OnColorChangingEvent != null)
                OnColorChangingEvent(animateColors);
        }

        void CleanTween() {
            if (colorAnimTween != null) {
                colorAnimTween.OnComplete(null);
                colorAnimTween.Kill();
                colorAnimTween = null;
            }
        }


        /// <summary>
        /// Any negative index wraps to the last palette and any index past the end wraps to 0. For
        /// example, with 4 palettes, -1 gives 3 and 4 gives 0. The resolved index is returned so
        /// the caller can keep stepping from it.
        /// </summary>
        public int ApplyColorIndex(int index) {
            if (index < 0) {
                index = colors.Count - 1;
            }
            if (index > colors.Count - 1) {
                index = 0;
            }
            Color backgroundColor = colors[index].background;
            Color backgroundColorBottom = colors[index].backgroundBottom;
            for (int m = 0; m < backgroundMaterials.Count; m++) {
                backgroundColor.a = backgroundMaterials[m].color.a;
                backgroundMaterials[m].color = backgroundColor;
                if (backgroundMaterials[m].HasProperty(BackgroundFogFieldName))
                    backgroundMaterials[m].SetColor(BackgroundFogFieldName, backgroundColorBottom);
            }
            Color backgroundSecondColor = colors[index].backgroundSecond;
            for (int m = 0; m < backgroundSecondMaterials.Count; m++) {
                backgroundSecondColor.a = backgroundSecondMaterials[m].color.a;
                backgroundSecondMaterials[m].color = backgroundSecondColor;
            }
            return index;
        }
    }
}
