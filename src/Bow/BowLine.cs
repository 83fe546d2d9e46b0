/*
 * Draws a three-point guide line above the bow whose length depends on the current level. ShowLine
 * grows it with a DOTween tween and HideLine shrinks it, while Update scrolls its texture every
 * frame. The level comes from LevelController's level-up event. At or past the end of
 * lineLengthPerLevel the line becomes unavailable and ShowLine does nothing.
 */
using DG.Tweening;
using Game.LevelController;
using UnityEngine;

namespace Bow {
    public class BowLine : MonoBehaviour {
        [SerializeField]
        private float tillingSpeed = -5;
        [SerializeField]
        private float showDuration = 1, hideDuration = 0.3f;
        [SerializeField]
        private float[] lineLengthPerLevel = new float[] { 7, 7, 6, 6, 5, 5, 4, 4, 3, 3, };

        private const string MainTexName = "_MainTex";
        private int mainTexID;
        private bool isShowed;

        public bool IsLineAvailable { get; private set; }
        /// <summary>
        /// Read only after IsLineAvailable has confirmed the level is within the array.
        /// </summary>
        private float TargetLineLength { get { return lineLengthPerLevel[currentLevel]; } }
        private LineRenderer line;
        private Vector3 targetPos = Vector3.zero;
        private Material lineMat;
        private int currentLevel;
        private Tweener showTween;
        private Vector2 targetOffset;

        void Awake() {
            line = GetComponentInChildren<LineRenderer>();
            line.positionCount = 3;
            line.enabled = false;
            mainTexID = Shader.PropertyToID(MainTexName);
            lineMat = line.material;
            targetOffset = lineMat.GetTextureOffset(mainTexID);

            // Collapsing the line here makes the first show tween grow from zero.
            ShowProgress(0);
            LevelController.Instance.OnLevelUpEvent += SetLine;
            enabled = false;
        }

        private void SetLine(int level) {
            currentLevel = level;
            IsLineAvailable = level < lineLengthPerLevel.Length;
        }

        public void ShowLine() {
            if (isShowed)
                return;
            if (IsLineAvailable) {
                isShowed = true;
                CleanUp();
                // The tween starts from the current tip height, so a show that cuts in on a hide
                // continues from where the line is.
                showTween = DOTween.To(() => line.GetPosition(2).y, x => ShowProgress(x), TargetLineLength, showDuration);
                showTween.OnComplete(CleanUp);
                enabled = line.enabled = true;
            }
        }

        /// <summary>
        /// Sets the tip to p and the middle point to half of it; e.g. p = 6 puts the points at y 6
        /// and 3.
        /// </summary>
        private void ShowProgress(float p) {
            targetPos.y = p;
            line.SetPosition(2, targetPos);
            targetPos.y *= 0.5f;
            line.SetPosition(1, targetPos);
        }

        /// <summary>
        /// isShowed clears at once so a later ShowLine can restart; the renderer stays on until the
        /// shrink tween ends in HideEnd.
        /// </summary>
        public void HideLine() {
            if (isShowed) {
                CleanUp();
                isShowed = false;
                showTween = DOTween.To(() => line.GetPosition(2).y, x => ShowProgress(x), 0, hideDuration);
                showTween.OnComplete(HideEnd);
            }
        }

        private void HideEnd() {
            CleanUp();
            enabled = line.enabled = false;
        }

        /// <summary>
        /// Detaching the completion callback before killing means a replaced tween can't later run
        /// CleanUp or HideEnd.
        /// </summary>
        private void CleanUp() {
            if (showTween != null) {
                showTween.OnComplete(null);
                showTween.Kill();
                showTween = null;
            }
        }

        /// <summary>
        /// Runs only while shown or hiding; unscaled time keeps the scroll independent of the
        /// game's time scale.
        /// </summary>
        void Update() {
            targetOffset.x += tillingSpeed * Time.unscaledDeltaTime;
            lineMat.SetTextureOffset(mainTexID, targetOffset);
        }
    }
}
