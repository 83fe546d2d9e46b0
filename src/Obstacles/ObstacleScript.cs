/*
 * Runs one pooled falling obstacle through its life. Spawn places it and sets WaitingForShow.
 * UpdatePos then drops it fast at first, turns on its colliders once it has fallen
 * spawnIncreasedDistance, and marks it Spawned. After that it falls at the given speed and may
 * bounce sideways. Hitted counts hits against obstacleEnergy and hands off to PickUpItem, which
 * applies its powerup effect and raises the static DestroyedObstacleEvent. PickUpItem then plays
 * its pickup animation before ResetObstacle parks the obstacle and returns it to
 * ObstacleController. The ObstacleState setter switches the live particles and rotation on or off
 * for each state.
 */
using Animations;
using Game.Arrows;
using Game.LevelController;
using Powerups;
using Sound;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Obstacles
{
    public class ObstacleScript : MonoBehaviour
    {
        #region external events and properties

        public static event Action<ObstacleScript> DestroyedObstacleEvent;

        public PowerupEnumType PowerupType {
            get {
                return powerupType;
            }
        }

        public ObstacleTypeEnum ObstacleType {
            get {
                return obstacleType;
            }
        }

        public bool IsPowerup {
            get {
                // LENGTH counts as no powerup, the same as None.
                return PowerupType != PowerupEnumType.None && PowerupType != PowerupEnumType.LENGTH;
            }
        }

        public Color ObstacleColor {
            get {
                // Black means no fixed colour, so the colour set on the renderer in Spawn is used
                // instead.
                if (basicColor != Color.black)
                    return basicColor;
                else
                    return rend.material.color;
            }
        }

        public bool CanHit {
            get {
                // Real time is used, so the hit cooldown does not stretch during slow motion.
                return ObstacleState == ObstacleStateEnum.Spawned && allowTimeToNextHit <= Time.realtimeSinceStartup;
            }
        }

        public virtual bool ItsBigObstacle {
            get {
                return false;
            }
        }
        #endregion

        #region private variables

        [SerializeField]
        private PowerupEnumType powerupType;

        [SerializeField]
        private ObstacleTypeEnum obstacleType;

        /// <summary>
        /// Real-time moment before which hits are ignored. It is set in Hitted.
        /// </summary>
        private float allowTimeToNextHit;

        #endregion
        #region serialized variables

        [SerializeField]
        internal int obstacleEnergy = 1;

        /// <summary>
        /// Hits taken during this life. Spawn resets it and PickUpItem runs once it reaches
        /// obstacleEnergy.
        /// </summary>
        internal int usedEnergy;

        [SerializeField]
        private GameObject notificationBadge;

        [SerializeField]
        internal Color basicColor = Color.black;

        [SerializeField]
        internal bool dontChangeColor;

        [SerializeField]
        private ParticleSystem liveParticles;

        [SerializeField]
        private RotateAnim liveRotateAnim;

        [SerializeField]
        private AnimContainer pickupAnim;

        [SerializeField]
        private PickupParticles pickupParticles;


        [SerializeField]
        private float spawnSpeedIncrease = 10f;
        [SerializeField]
        private float spawnIncreasedDistance = 2f;
        #endregion

        float spawnY;
        float increasedSpeedPercent;

        float spawnSpeedMultiplier = 1f;
        private Vector2 horizontalMoveOffset;

        [SerializeField]
        private float horizontalSpeedFactor = 1f;
        float horizontalMoveDirection = 1f;
        Vector3 translateTarget = Vector3.zero;
        /// <summary>
        /// Parking position used while the obstacle sits unused in the pool.
        /// </summary>
        Vector3 hidenPos = new Vector3(15, 0, 0);

        List<ArrowScript> haveArrows = new List<ArrowScript>(); // here save all flied arrows

        #region Internal logic, main public methods & properties

        public Transform Trans { get; private set; }

        public Rigidbody Rigid { get; private set; }

        Transform defaultParent;

        Renderer rend;

        ObstacleStateEnum _obstacleState;
        public ObstacleStateEnum ObstacleState {
            get {
                return _obstacleState;
            }
            set {
                // Spawned has no case, so the live effects started by WaitingForShow keep running.
                // The new value is stored after the effects are switched.
                switch (value) {
                    case ObstacleStateEnum.Unused:
                        SetLiveState(false);
                        break;
                    case ObstacleStateEnum.WaitingForShow:
                        SetLiveState(true);
                        break;
                    case ObstacleStateEnum.Hitted:
                        SetLiveState(false);
                        break;
                    case ObstacleStateEnum.Hooked:
                        SetLiveState(false);
                        break;
                }
                _obstacleState = value;
            }
        }

        Collider[] colliders;

        void Awake() {
            Trans = transform;
            defaultParent = Trans.parent;
            rend = Trans.GetComponentInChildren<Renderer>();
            Rigid = Trans.GetComponent<Rigidbody>();
            colliders = Trans.GetComponentsInChildren<Collider>();
            SetCollidersTrigger(false);
        }

        internal void SetColliders(bool state) {
            for (int i = 0; i < colliders.Length; i++)
                colliders[i].enabled = state;
        }

        internal void SetCollidersTrigger(bool state) {
            for (int i = 0; i < colliders.Length; i++)
                colliders[i].isTrigger = state;
        }

        /// <summary>
        /// When clear is true, existing particles are removed immediately instead of being left to
        /// finish.
        /// </summary>
        void SetLiveState(bool state, bool clear = true) {
            if (state) {
                if (liveParticles != null) {
                    if (clear)
                        liveParticles.Clear();
                    liveParticles.Play();
                }
                if (liveRotateAnim != null)
                    liveRotateAnim.StartRotate();
            }
            else {
                if (liveParticles != null) {
                    if (clear)
                        liveParticles.Clear();
                    liveParticles.Stop();
                }
                if (liveRotateAnim != null)
                    liveRotateAnim.StopRotate();
            }

        }

        /// <summary>
        /// Called when spawning obstacle
        /// </summary>
        /// <param name="parent">Parent.</param>
        /// <param name="pos">Position.</param>
        public virtual void Spawn(Transform parent, Vector3 pos, Color col) {
            // The spawn height anchors the fast drop-in ramp in UpdatePos.
            spawnY = pos.y;
            usedEnergy = 0;
            Trans.SetParent(parent, false);
            Trans.position = pos;
            Trans.localScale = ObstacleController.Instance.ObstacleScale;
            // Picks -1 or 1 at random as the starting sideways direction.
            horizontalMoveDirection = 1f * (UnityEngine.Random.Range(0, 2) > 0 ? 1f : -1f);
            if (ObstacleType == ObstacleTypeEnum.Wall) {
                // x is the left limit and y the right limit used by the sideways bounce in
                // UpdatePos.
                horizontalMoveOffset = ObstacleController.Instance.CustomGameplayHorizontalBounds(1, 4);
            }
            else {
                horizontalMoveOffset = ObstacleController.Instance.GameplayHorizontalBounds;
            }
            // Live effects start here, but the colliders are only enabled once UpdatePos ends the
            // drop-in.
            ObstacleState = ObstacleStateEnum.WaitingForShow;
            if (!dontChangeColor)
                rend.material.color = col;
        }

        /// <summary>
        /// function to return object in default state, like after pooling it at new level etc
        /// </summary>
        public virtual void ResetObstacle() {
            // The listener removal stops the pickup animation's end from calling ResetObstacle
            // again on a later life, because PickUpItem adds it each time.
            ObstacleState = ObstacleStateEnum.Unused;
            if (pickupAnim) {
                pickupAnim.OnEnd.RemoveListener(ResetObstacle);
                pickupAnim.StopAnim(true);
            }
            Rigid.isKinematic = true;
            // Resets caught arrows before the obstacle is moved away, because they are its
            // children.
            LeaveArrows();

            SetColliders(false);
            Trans.SetParent(defaultParent, false);
            Trans.position = hidenPos;
            Trans.localRotation = Quaternion.identity;
            if (notificationBadge)
                notificationBadge.SetActive(true);

            // Handing back to the pool comes last, after the obstacle is parked and cleared.
            ObstacleController.Instance.ReleaseObstacle(this);
        }

        /// <summary>
        /// Attaches the obstacle to another transform at a local position with the hit scale. Its
        /// colliders and live effects are off, and it is not handed back to the pool.
        /// </summary>
        public void HookUp(Transform parent, Vector3 localPos) {
            LeaveArrows();
            ObstacleState = ObstacleStateEnum.Hooked;
            SetColliders(false);
            Trans.SetParent(parent, true);
            Trans.localScale = ObstacleController.Instance.ObstacleHitedScale;
            Trans.localPosition = localPos;
        }

        public void CatchArrow(ArrowScript arrow) {
            // The arrow keeps its world pose and then moves with the obstacle until LeaveArrows
            // resets it.
            arrow.Trans.SetParent(Trans, true);
            haveArrows.Add(arrow);
        }

        void LeaveArrows() {
            foreach (ArrowScript a in haveArrows) {
                a.ResetArrow();
            }
            haveArrows.Clear();
        }

        internal virtual void OnTriggerEnter(Collider collider) {
            // NameToLayer returns -1 for an unknown name, which matches no layer. Touching WallUp
            // just recycles the obstacle, with no game end.
            if (collider.gameObject.layer == LayerMask.NameToLayer("WallUp")) {
                ResetObstacle();
            }
        }

        internal virtual void OnTriggerExit(Collider collider) {
            // Only an obstacle in the Spawned state that leaves WallDown counts. A non-powerup one
            // also calls GameEnd(false).
            if (ObstacleState == ObstacleStateEnum.Spawned && collider.gameObject.layer == LayerMask.NameToLayer("WallDown")) {
                ResetObstacle();
                if (!IsPowerup)
                    GameController.Instance.GameEnd(false);
            }
        }
        #endregion

        #region changeable func

        public virtual void UpdatePos(float speed) {
            // if obstacle spawned, it will fall down with current speed
            if (ObstacleState == ObstacleStateEnum.WaitingForShow) {
                // The denominator reduces to spawnIncreasedDistance, so this is the fraction of
                // the drop-in distance covered. With spawnY 10 and distance 2, a y of 9 gives 0.5.
                increasedSpeedPercent = (spawnY - Trans.position.y) / (spawnY - (spawnY - spawnIncreasedDistance));
                // The multiplier blends from spawnSpeedIncrease / speed down to 1, so the real
                // speed goes from spawnSpeedIncrease to speed. With speed 2 and spawnSpeedIncrease
                // 10, 0.5 gives a multiplier of 3, which is 6 units per second.
                spawnSpeedMultiplier = Mathf.Lerp(spawnSpeedIncrease / speed, 1f, increasedSpeedPercent);
                if (increasedSpeedPercent >= 1f) {
                    SetColliders(true);
                    ObstacleState = ObstacleStateEnum.Spawned;
                }
                else {
                    Trans.Translate(0, -1f * speed * spawnSpeedMultiplier * Time.deltaTime, 0);
                }
            }
            // This check runs independently, so an obstacle that just finished the drop-in also
            // moves normally in the same frame.
            if (ObstacleState == ObstacleStateEnum.Spawned) {
                switch (ObstacleType) {
                    case ObstacleTypeEnum.HorixontalMove:
                    case ObstacleTypeEnum.BigHorixontalMove:
                        // Direction flips at either limit, so the obstacle bounces between x and y
                        // of the offset.
                        if (Trans.position.x <= horizontalMoveOffset.x)
                            horizontalMoveDirection = 1f;
                        if (Trans.position.x >= horizontalMoveOffset.y)
                            horizontalMoveDirection = -1f;
                        translateTarget.x = horizontalMoveDirection * speed * horizontalSpeedFactor * Time.deltaTime;
                        break;
                    default:
                        translateTarget.x = 0;
                        break;
                }

                translateTarget.y = -1f * speed * Time.deltaTime;
                // Translate works in local space by default. z stays 0.
                Trans.Translate(translateTarget);
            }
        }

        /// <summary>
        /// Order matters: sound first, then arrows released, the Hitted state set and the powerup
        /// effect applied. Colliders go off next, listeners are notified, and only then is the
        /// obstacle reset.
        /// </summary>
        internal virtual void PickUpItem(Vector3 norm, PowerupEnumType fromPowerup) {
            PlayPickUpSound(fromPowerup);
            LeaveArrows();
            ObstacleState = ObstacleStateEnum.Hitted;
            switch (powerupType) {
                case PowerupEnumType.Skull:
                    // A skull ends the game only when hit directly, not when destroyed by a
                    // powerup.
                    if (fromPowerup == PowerupEnumType.None) {
                        ParticleController.Instance.PlayObstacleParticle(ObstacleType, Trans.position, ObstacleColor);
                        GameController.Instance.GameEnd(false);
                    }
                    break;
                case PowerupEnumType.Bomb:
                    ObstacleController.Instance.AddExplosion(Trans.position, powerupType);
                    break;
                case PowerupEnumType.Star:
                    TimeController.SlowMotionTime();
                    break;
            }

            SetColliders(false);

            // Raised before the reset, so listeners still see the obstacle in place with its
            // ItsBigObstacle value.
            if (DestroyedObstacleEvent != null)
                DestroyedObstacleEvent(this);

            if (pickupParticles) {
                pickupParticles.Play(Trans.position, norm, ObstacleColor);
            }

            if (pickupAnim) {
                if (notificationBadge)
                    notificationBadge.SetActive(false);
                // ResetObstacle runs when the animation ends and removes this listener itself.
                pickupAnim.OnEnd.AddListener(ResetObstacle);
                pickupAnim.StartAnim();
            }
            else {
                ResetObstacle();
            }

        }

        public virtual void Hitted(Vector3 position, Vector3 norm, float forceMultieplier, PowerupEnumType fromPowerup = PowerupEnumType.None) {

            if (!CanHit) {
                return;
            }

            if (powerupType == PowerupEnumType.Wall) {
                // Wall-powerup obstacles have no cooldown. All others ignore hits for 0.035
                // seconds of real time.
                allowTimeToNextHit = 0f;
            }
            else {
                allowTimeToNextHit = Time.realtimeSinceStartup + 0.035f;
            }

            // Skulls get no hit particles here.
            if (powerupType != PowerupEnumType.Skull) {
                ParticleController.Instance.PlayObstacleParticle(ObstacleType, position, ObstacleColor);
                if (powerupType == PowerupEnumType.Wall) {
                    ParticleController.Instance.PlaySmallHitParticles(position, norm, ObstacleColor);
                }
            }
            usedEnergy++;

            // Any powerup hit uses up all the energy at once. A plain hit on an obstacle with
            // energy 3 picks it up on the third hit.
            if (fromPowerup != PowerupEnumType.None)
                usedEnergy = obstacleEnergy;

            if (usedEnergy >= obstacleEnergy) {
                PickUpItem(norm, fromPowerup);
            }
            else {
                ArrowController.Instance.PlayRandomHitSound();
            }
        }

        protected virtual void PlayPickUpSound(PowerupEnumType fromPowerup) {
            if (IsPowerup) {
                // Skull and any type not listed play no sound.
                switch (PowerupType) {
                    case PowerupEnumType.Skull:
                        break;
                    case PowerupEnumType.Bomb:
                        GuiSoundManager.Instance.PlaySound(GuiSoundTypeEnum.ExplosionBig);
                        break;
                    case PowerupEnumType.TrippleArrows:
                    case PowerupEnumType.Electric:
                    case PowerupEnumType.Fire:
                    case PowerupEnumType.Star:
                        GuiSoundManager.Instance.PlaySound(GuiSoundTypeEnum.PowerUp4);
                        break;
                    case PowerupEnumType.Wall:
                        GuiSoundManager.Instance.PlaySound(GuiSoundTypeEnum.Smash2, ComboCounter.Pitch);
                        break;
                }

            }
            else {
                GuiSoundManager.Instance.PlaySound(GuiSoundTypeEnum.Smash2, ComboCounter.Pitch);
            }
        }
        #endregion
    }
}
