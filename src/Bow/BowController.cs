/*
 * Drives the player's bow from the left mouse button. A press shows the bow and loads arrows, a
 * drag aims and tensions it, and a release fires if the tension is high enough. Start subscribes
 * to GameController state events and to obstacle destruction. The game events enable Update on
 * start or continue, and hide the bow or clear powerups on end or reset. Powerups are kept as a
 * tripple counter and a list of special arrow types. LoadArrow reads them to choose arrows, a
 * successful Shot uses them up, and every change raises PowerUpCounterChangedEvent.
 * BowTutorialAnim plays its demo through the same ShowBow, SetTensionEndPos and Shot calls.
 */
using Game.Arrows;
using Game.LevelController;
using Obstacles;
using Powerups;
using Sound;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Bow {
    public class BowController : MonoBehaviourSingleton<BowController> {
        /// <summary>
        /// At 1 or more the bow turns toward the aim by a fraction each frame; below 1 it snaps
        /// straight to the aim angle.
        /// </summary>
        public float rotateSpeed = 10f;
        /// <summary>
        /// World-space drag distance that counts as full tension; with 1.5, a drag of 0.75 gives a
        /// tension percent of 0.5.
        /// </summary>
        public float maxBowTension = 1.5f;

        private Vector3 hidenPos = new Vector3(0, -15, 0);
        [SerializeField]
        private ShotParams shotParams;
        [SerializeField]
        private Transform[] arrowSlots;
        [SerializeField]
        private Transform arrowDirection;
        public BowAnim bowAnim;
        public BowLine bowLine;
        public FingerLine fingerLine;

        public Transform Trans { get; private set; }

        /// <summary>
        /// Raised with the tripple counter and the number of Electro and Fire entries in
        /// arrowTypes.
        /// </summary>
        public delegate void PowerUpCounterChanged(int trippleArrowCounts, int electroArrowCounts, int fireArrowCounts);
        public static event PowerUpCounterChanged PowerUpCounterChangedEvent;

        /// <summary>
        /// When true, a press takes the aim start point from the mouse even if the bow is not
        /// spawned under the finger; BowTutorialAnim reads it to choose its demo path.
        /// </summary>
        public bool swipeToShotState { get; private set; }
        public void SwipeToShot(bool b) { swipeToShotState = b; }

        // ezt az irányhúzós vonalat kapcsolja össze a lövés pozációjába
        private bool showFingerLine;
        public void ShowFingerLine(bool b) { showFingerLine = b; }

        // ha ez igaz akkor nem az alap pozícióban jelenik meg hanem oda ahova kattint
        private bool spawnOnMousePos;
        public void BowUnderFinger(bool b) { spawnOnMousePos = b; }
        /// <summary>
        /// Position captured in Awake; ShowBow() uses it as the aim start, and the bow goes back to
        /// it when not spawned under the finger.
        /// </summary>
        private Vector3 defBowPos;

        #region arrow
        /// <summary>
        /// Three arrows per shot while any tripple charge is left, otherwise one.
        /// </summary>
        private int ArrowCount {
            get {
                if (trippleArrowCount > 0)
                    return 3;
                else
                    return 1;
            }
        }
        /// <summary>
        /// Each TrippleArrows powerup adds 3 and each fired multi-arrow shot removes 1, so one
        /// powerup gives three tripple shots.
        /// </summary>
        private int trippleArrowCount;
        /// <summary>
        /// Slot i takes the i-th queued special type when there are enough; e.g. with arrowTypes
        /// [Fire] and a tripple charge, the slots give Fire, OneOfTripple, OneOfTripple.
        /// </summary>
        public ArrowTypeEnum ArrowType(int i) {
            if (arrowTypes.Count > i)
                return arrowTypes[i];
            else {
                if (ArrowCount > 1)
                    return ArrowTypeEnum.OneOfTripple;
                return ArrowTypeEnum.Normal;
            }
        }
        /// <summary>
        /// Counts only Fire and Electro entries; other types are ignored and an empty list leaves
        /// both at zero.
        /// </summary>
        public void ArrowTypeCounts(out int electroCount, out int fireCount) {
            electroCount = 0; fireCount = 0;
            if (arrowTypes.Count > 0) {
                foreach (var item in arrowTypes) {
                    switch (item) {
                        case ArrowTypeEnum.Fire:
                            fireCount++;
                            break;
                        case ArrowTypeEnum.Electro:
                            electroCount++;
                            break;
                    }
                }
            }
        }
        #endregion

        private float currentTension;
        /// <summary>
        /// Ranges from 0 to 1 and is set by SetTensionEndPos; Shot fires only at 0.2 or above.
        /// </summary>
        private float currentTensionPercent;
        private Vector3 dir;
        private Quaternion targetRot;
        private Vector3 lastMousePos;
        private Vector3 mouseDelta;
        private Vector3 startTensionPos;
        private Vector3 mouseWorldPos;
        private Camera cam;
        private bool wasButtonDown;
        private bool shotResult;

        #region arrowSpecial
        private BowTutorialAnim bowTutorialAnim;

        #endregion

        /// <summary>
        /// The null check skips the GameController unsubscription when no instance exists; the
        /// static obstacle event is always unsubscribed.
        /// </summary>
        void OnDestroy() {
            if (GameController.Instance != null) {
                GameController.Instance.OnGameStartEvent -= GameStart;
                GameController.Instance.OnPreGameEndEvent -= PreGameEnd;
                GameController.Instance.OnLevelEndEvent -= LevelEnd;
                GameController.Instance.OnGameResetEvent -= ResetGame;
                GameController.Instance.OnGameContinueEvent -= ContinueGame;
            }
            ObstacleScript.DestroyedObstacleEvent -= RegisterPowerUp;
        }

        /// <summary>
        /// Caches the transform, the default position, the tutorial component and the main camera,
        /// which the later handlers all rely on.
        /// </summary>
        void Awake() {
            Trans = transform;
            defBowPos = Trans.position;
            bowTutorialAnim = GetComponent<BowTutorialAnim>();
            cam = Camera.main;
            Trans.localRotation = Quaternion.Euler(0, 0, 360);
        }

        /// <summary>
        /// Disabling here keeps Update from reading input until GameStart or ContinueGame enables
        /// it.
        /// </summary>
        void Start() {
            GameController.Instance.OnGameStartEvent += GameStart;
            GameController.Instance.OnPreGameEndEvent += PreGameEnd;
            GameController.Instance.OnLevelEndEvent += LevelEnd;
            GameController.Instance.OnGameResetEvent += ResetGame;
            GameController.Instance.OnGameContinueEvent += ContinueGame;
            ObstacleScript.DestroyedObstacleEvent += RegisterPowerUp;
            enabled = false;
        }

        #region GameState
        /// <summary>
        /// Unless the bow spawns under the finger, it is reset and shown upright at once; levels
        /// below 3 also start the tutorial demo.
        /// </summary>
        private void GameStart(int level) {
            if (!spawnOnMousePos) {
                Trans.localRotation = Quaternion.identity;
                bowAnim.TensionAnimPercent(0, true);
                bowAnim.Show();
            }
            if (level < 3)
                bowTutorialAnim.StartTutorialAnim();
            enabled = true;
        }
        private void PreGameEnd() {
            HideBow();
        }
        /// <summary>
        /// Powerups survive a completed level and are cleared only when it fails.
        /// </summary>
        private void LevelEnd(bool isDone) {
            if (!isDone)
                ResetPowerups();
        }
        private void ResetGame() {
            bowTutorialAnim.EndTutorialAnim();
            HideBow();
            ResetPowerups();
        }
        /// <summary>
        /// Same bow reset as GameStart, but it never starts the tutorial.
        /// </summary>
        private void ContinueGame(int fromObstacle) {
            if (!spawnOnMousePos) {
                Trans.localRotation = Quaternion.identity;
                bowAnim.TensionAnimPercent(0, true);
                bowAnim.Show();
            }
            enabled = true;
        }
        #endregion

        /// <summary>
        /// Handles the press, then the hold and the release; wasButtonDown makes a release count
        /// only after a press seen while enabled.
        /// </summary>
        void Update() {
            if (Input.GetMouseButtonDown(0)) {
                // A real press ends the demo. Zeroing tension first makes this Shot take the
                // below-0.2 branch, so the demo's loaded arrows are reset instead of fired.
                if (BowTutorialAnim.IsTutorialAnim) {
                    bowTutorialAnim.EndTutorialAnim();
                    currentTensionPercent = 0;
                    Shot();
                }
                lastMousePos = Input.mousePosition;
                wasButtonDown = true;
                // The aim start is the pressed point in either mode; otherwise it is the default
                // bow position.
                if (spawnOnMousePos || swipeToShotState)
                    ShowBow(cam.ScreenToWorldPoint(lastMousePos));
                else
                    ShowBow();
            }

            if (wasButtonDown) {
                if (Input.GetMouseButton(0)) {
                    mouseDelta = cam.ScreenToViewportPoint(lastMousePos - Input.mousePosition);
                    mouseWorldPos = cam.ScreenToWorldPoint(Input.mousePosition);
                    SetTensionEndPos(mouseWorldPos);
                }
                if (Input.GetMouseButtonUp(0)) {
                    Shot();
                    wasButtonDown = false;
                }
            }

            lastMousePos = Input.mousePosition;
        }

        internal bool ShowBow() {
            return ShowBow(defBowPos);
        }
        /// <summary>
        /// Records the aim start, clears tension and loads fresh arrows on every press. Only the
        /// under-finger mode moves and shows the bow here, since otherwise GameStart already showed
        /// it. Always returns true.
        /// </summary>
        internal bool ShowBow(Vector2 worldPos) {
            // aim start position
            startTensionPos = worldPos;
            bowAnim.TensionAnimPercent(0, true);
            if (spawnOnMousePos) {
                // This matches the 0.1 added in SetTensionEndPos, so the aim is measured from the
                // bow itself.
                worldPos.y += 0.1f;
                Trans.position = worldPos;
                bowAnim.Show();
            } else {
                Trans.position = defBowPos;
            }
            Trans.localRotation = Quaternion.identity;
            bowLine.ShowLine();
            LoadArrow();
            if (showFingerLine)
                fingerLine.ShowLine(startTensionPos);

            return true;
        }
        /// <summary>
        /// Stops input handling, drops a pending press, hides every visual, stops loop sounds and
        /// resets any loaded arrows.
        /// </summary>
        public void HideBow() {
            enabled = false;
            wasButtonDown = false;
            bowAnim.Hide();
            bowLine.HideLine();
            fingerLine.HideLine();
            StopLoopedSounds();
            foreach (var item in currentArrows) {
                item.ResetArrow();
            }
        }

        /// <summary>
        /// Arrows taken from ArrowController for the current press; cleared when new arrows load
        /// and after a successful shot.
        /// </summary>
        List<ArrowScript> currentArrows = new List<ArrowScript>();
        /// <summary>
        /// Queue of special arrow types; each Fire or Electric powerup appends three.
        /// </summary>
        List<ArrowTypeEnum> arrowTypes = new List<ArrowTypeEnum>();
        /// <summary>
        /// Requests ArrowCount arrows, so arrowSlots needs at least three entries for tripple
        /// shots. Fire and Electro arrows start looping sounds, which StopLoopedSounds ends on shot
        /// or hide.
        /// </summary>
        void LoadArrow() {
            currentArrows.Clear();
            for (int i = 0; i < ArrowCount; i++) {
                currentArrows.Add(ArrowController.Instance.GetArrow(ArrowType(i)));
            }
            for (int i = 0; i < currentArrows.Count; i++) {
                currentArrows[i].LoadInto(arrowSlots[i]);
                switch (ArrowType(i)) {
                    case ArrowTypeEnum.Fire:
                        GuiSoundManager.Instance.PlayRandomSound(true, 0.5f, GuiSoundTypeEnum.BurnLoop);
                        break;
                    case ArrowTypeEnum.Electro:
                        GuiSoundManager.Instance.PlayRandomSound(true, 0.5f, GuiSoundTypeEnum.ElectroLoop, GuiSoundTypeEnum.ElectroLoop2, GuiSoundTypeEnum.ElectroLoop3);
                        break;
                }
            }
        }

        /// <summary>
        /// Example: start (0,0), drag to (0,-1): dir is (0,1.1), Atan2 gives 90°, minus 90 gives 0,
        /// so the bow points straight up. Tension 1 with max 1.5 gives about 0.67. Zeroing z keeps
        /// dir in the XY plane.
        /// </summary>
        internal void SetTensionEndPos(Vector3 pos) {
            pos.z = 0;
            dir = startTensionPos + new Vector3(0, 0.1f, 0) - pos;
            targetRot = Quaternion.Euler(0, 0, Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg - 90f);
            currentTension = Vector2.Distance(startTensionPos, pos);
            currentTensionPercent = Mathf.Clamp01(currentTension / maxBowTension);
            bowAnim.TensionAnimPercent(currentTensionPercent, false);
            if (showFingerLine)
                fingerLine.UpdateEndPos(pos);
            if (rotateSpeed >= 1)
                Trans.localRotation = Quaternion.Lerp(Trans.localRotation, targetRot, Time.deltaTime * rotateSpeed);
            else
                Trans.localRotation = targetRot;
        }

        /// <summary>
        /// Always resets the tension animation, lines and loop sounds. A fired shot passes tension
        /// to the arrows as the force factor. Below 0.2 the arrows are reset but stay in
        /// currentArrows. Returns whether arrows were fired.
        /// </summary>
        internal bool Shot() {
            shotResult = false;
            bowAnim.TensionAnimPercent(0, true);
            fingerLine.HideLine();
            bowLine.HideLine();
            StopLoopedSounds();
            if (currentTensionPercent >= 0.2f) {
                GuiSoundManager.Instance.PlayRandomSound(GuiSoundTypeEnum.ArrowShot1, GuiSoundTypeEnum.ArrowShot2, GuiSoundTypeEnum.ArrowShot3);
                shotParams.forceMultiplier_0_1 = currentTensionPercent;
                // This must run before currentArrows is cleared, because UnregisterPowerUp reads
                // the loaded arrows to know what to consume.
                UnregisterPowerUp();
                foreach (var item in currentArrows) {
                    item.Shot(shotParams);
                }
                currentArrows.Clear();
                if (spawnOnMousePos)
                    bowAnim.Hide();
                shotResult = true;
            } else {
                if (spawnOnMousePos)
                    bowAnim.Hide();
                foreach (var item in currentArrows) {
                    item.ResetArrow();
                }
            }
            return shotResult;
        }

        internal void SetAlpha(float a) {
            bowAnim.SetAlpha(a);
        }

        private void StopLoopedSounds() {
            GuiSoundManager.Instance.StopSounds(0.5f, GuiSoundTypeEnum.ElectroLoop, GuiSoundTypeEnum.ElectroLoop2, GuiSoundTypeEnum.ElectroLoop3, GuiSoundTypeEnum.BurnLoop);
        }

        /// <summary>
        /// Obstacles that are not powerups are ignored; each powerup type grants three uses.
        /// </summary>
        public void RegisterPowerUp(ObstacleScript o) {
            if (!o.IsPowerup)
                return;
            switch (o.PowerupType) {
                case PowerupEnumType.TrippleArrows:
                    trippleArrowCount += 3;
                    break;
                case PowerupEnumType.Fire:
                    arrowTypes.Add(ArrowTypeEnum.Fire);
                    arrowTypes.Add(ArrowTypeEnum.Fire);
                    arrowTypes.Add(ArrowTypeEnum.Fire);
                    break;
                case PowerupEnumType.Electric:
                    arrowTypes.Add(ArrowTypeEnum.Electro);
                    arrowTypes.Add(ArrowTypeEnum.Electro);
                    arrowTypes.Add(ArrowTypeEnum.Electro);
                    break;
            }
            OnPowerUpCounterChangedEvent();
        }


        /// <summary>
        /// A multi-arrow shot spends one tripple charge. Each loaded arrow whose type is queued
        /// removes one matching entry. E.g. with [Fire,Fire,Fire] and a tripple charge, only slot 0
        /// is Fire, so one Fire is removed.
        /// </summary>
        private void UnregisterPowerUp() {
            if (currentArrows.Count > 1)
                trippleArrowCount--;
            foreach (var item in currentArrows) {
                if (arrowTypes.Contains(item.ArrowType))
                    arrowTypes.Remove(item.ArrowType);
            }
            OnPowerUpCounterChangedEvent();
        }

        /// <summary>
        /// Clears all powerups and notifies listeners so counters show zero.
        /// </summary>
        private void ResetPowerups() {
            trippleArrowCount = 0;
            arrowTypes.Clear();
            OnPowerUpCounterChangedEvent();
        }

        /// <summary>
        /// Counts the queued types and raises the static event only when it has subscribers.
        /// </summary>
        void OnPowerUpCounterChangedEvent() {
            int electroCount, fireCount;
            ArrowTypeCounts(out electroCount, out fireCount);
            if (PowerUpCounterChangedEvent != null) {
                PowerUpCounterChangedEvent(trippleArrowCount, electroCount, fireCount);
            }
        }
    }
}
