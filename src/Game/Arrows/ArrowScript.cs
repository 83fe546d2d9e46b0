/*
 * Drives a single pooled arrow from the bow to its hit and back. LoadInto parents an Unused arrow
 * to a bow slot with a trigger collider. Shot frees it into the scene as a solid collider that
 * FixedUpdate pushes along its local up axis, and the trigger and collision handlers decide
 * whether it sticks in an obstacle, hooks obstacles and flies on, or stops at a wall. ResetArrow
 * undoes all of that, resets hooked obstacles and hands the arrow back to ArrowController, and
 * every hit is reported through the static OnHittedEvent.
 */
namespace Game.Arrows
{
    using UnityEngine;
    using Powerups;
    using Obstacles;
    using Animations;
    using Sound;
    using UnityEngine.Events;
    using System;

    public class ArrowScript : MonoBehaviour
    {
        public static UnityAction<ArrowScript, ObstacleTypeEnum> OnHittedEvent;
        private const int CustomRenderQueue = 3000;
        [SerializeField]
        private Transform arrowTop;
        [SerializeField]
        private GameObject[] arrowTypes;
        private FadeMaterialAnim[] arrowFadeAnims;
        /// <summary>
        /// Attachment points for hooked obstacles; slotID advances by one per hook and returns to 0
        /// on reset, so there must be a slot for each durability point a shot can spend.
        /// </summary>
        public Transform[] slots;
        private int slotID;

        public ArrowTypeEnum ArrowType { get; private set; }
        public ArrowStateEnum ArrowState { get; private set; }

        public Transform Trans { get; private set; }
        public Rigidbody Rigid { get; private set; }

        [SerializeField]
        private System.Collections.Generic.List<TrailRenderer> trails;
        [SerializeField]
        private Gradient[] trailGradients;
        /// <summary>
        /// Local offsets of the trails, saved because SetTrail(false) detaches them to the scene
        /// root and SetTrail(true) must put them back.
        /// </summary>
        private System.Collections.Generic.List<Vector2> trailsLocPos;

        private Transform defaultParent;
        private Collider coll;
        /// <summary>
        /// World position where an unused arrow is parked out of play.
        /// </summary>
        private Vector3 hidenPos = new Vector3(15, 0, 0);

        private System.Collections.Generic.List<ObstacleScript> hookedObstacles = new System.Collections.Generic.List<ObstacleScript>();

        private Bow.ShotParams shotParams;

        private void Awake()
        {
            Trans = this.transform;
            defaultParent = Trans.parent;
            coll = this.GetComponent<Collider>();
            Rigid = this.GetComponent<Rigidbody>();

            // Get fade materials
            arrowFadeAnims = new FadeMaterialAnim[arrowTypes.Length];
            for (int i = 0; i < arrowFadeAnims.Length; i++)
            {
                arrowFadeAnims[i] = arrowTypes[i].GetComponent<FadeMaterialAnim>();
            }

            // Get trail renderer's def pos.
            trailsLocPos = new System.Collections.Generic.List<Vector2>();
            foreach (var tr in trails)
            {
                trailsLocPos.Add(tr.transform.localPosition);
            }
        }

        /// <summary> Set arrow type </summary>
        public void SetType(ArrowTypeEnum type)
        {
            this.ArrowType = type;
            // Set arrow appearance for the shot arrow.
            for (int i = 0; i < arrowTypes.Length; i++)
            {
                // Only the child matching the type stays active, so the arrow shows one look at a
                // time.
                arrowTypes[i].SetActive(i == ArrowEnums.ArrowTypeInt(type));
            }
        }

        /// <summary> Load Arrow into Slot </summary>
        public void LoadInto(Transform arrowSlot)
        {
            // A loaded, flying or stuck arrow ignores this call; only a reset arrow can be loaded.
            if (ArrowState == ArrowStateEnum.Unused)
            {
                ArrowState = ArrowStateEnum.Loaded;
                // Parenting without keeping the world pose and then zeroing the local transform
                // makes the arrow sit exactly on the slot.
                this.Trans.SetParent(arrowSlot, false);
                this.Trans.localPosition = Vector3.zero;
                this.Trans.localRotation = Quaternion.identity;
                coll.enabled = true;
                // Use triggers when the arrow is in the bow.
                coll.isTrigger = true;
            }
        }

        /// <summary> Shot </summary>
        public void Shot(Bow.ShotParams shotParams)
        {
            this.shotParams = shotParams;

            if (ArrowState == ArrowStateEnum.Loaded)
            {
                // Keeping the world pose while leaving the slot lets the arrow start where the bow
                // held it; only its local z is zeroed.
                this.Trans.SetParent(defaultParent, true);
                Vector3 pos = this.Trans.localPosition;
                pos.z = 0;
                this.Trans.localPosition = pos;
                ArrowState = ArrowStateEnum.Shoted;
                SetTrail(true);
                coll.enabled = true;
                // Arrow's triggers set to false. Tirgger are only for active arrow.
                coll.isTrigger = false;
                // Set is kinematic, cause bow's rigidbody has the physics now.
                Rigid.isKinematic = false;
            }
        }

        private void SetTrail(bool state)
        {
            for (int i = 0; i < trails.Count; i++)
            {
                if (state)
                {
                    trails[i].transform.SetParent(this.Trans, false);
                    trails[i].transform.localPosition = trailsLocPos[i];
                    // Clearing drops the points left from the last flight, so no streak is drawn
                    // from where the arrow was parked.
                    trails[i].Clear();
                    trails[i].colorGradient = this.trailGradients[ArrowEnums.ArrowTypeInt(this.ArrowType)];
                }
                else
                {
                    // Detached trails stay where they are in the scene instead of following the
                    // arrow.
                    trails[i].transform.SetParent(null);
                }
            }
        }

        private void StartFading(float delay, float duration)
        {
            // When the fade of the active look ends, ResetArrow runs and returns the arrow to the
            // pool.
            arrowFadeAnims[ArrowEnums.ArrowTypeInt(ArrowType)].AnimEndEvent += ResetArrow;
            arrowFadeAnims[ArrowEnums.ArrowTypeInt(ArrowType)].StartFading(delay, duration);
        }

        /// <summary> Reset arrow to unused. </summary>
        public void ResetArrow()
        {
            for (int i = 0; i < arrowFadeAnims.Length; i++)
            {
                // Removing the handler from every fade keeps repeated shots from stacking
                // ResetArrow on one AnimEndEvent, which would run it several times.
                arrowFadeAnims[i].AnimEndEvent -= ResetArrow;
                arrowFadeAnims[i].ResetAnim();
            }

            ArrowState = ArrowStateEnum.Unused;
            // Reset Collider, Physics
            coll.enabled = false;
            Rigid.isKinematic = true;
            SetType(ArrowTypeEnum.Normal);
            SetTrail(false);

            this.Trans.SetParent(defaultParent, true);
            this.Trans.position = hidenPos;
            this.Trans.localScale = Vector3.one;
            this.Trans.localRotation = Quaternion.identity;

            this.slotID = 0;

            foreach (var h in hookedObstacles)
            {
                h.ResetObstacle();
            }
            this.hookedObstacles.Clear();

            // Handing the arrow back last means the controller only gets it once it is hidden,
            // unhooked and Unused.
            ArrowController.Instance.ReleaseArrow(this);
        }

        private void FixedUpdate()
        {
            switch (ArrowState)
            {
                case ArrowStateEnum.Shoted:
                    // Unscaled fixed time keeps the flight speed independent of Time.timeScale;
                    // with arrowSpeed 20 and a 0.02 s step, the arrow moves 0.4 units per step.
                    Trans.Translate(0, 1 * shotParams.arrowSpeed * Time.fixedUnscaledDeltaTime, 0, Space.Self);
                    break;
            }
        }

        // Called when arrow hit obstacle with trigger.
        public void OnCollisionEnter(Collision collision)
        {
            if (collision.gameObject.layer == LayerMask.NameToLayer("Obstacle"))
            {
                ObstacleScript obstacle = collision.gameObject.GetComponent<ObstacleScript>();

                if (obstacle && obstacle.CanHit)
                {
                    switch (this.ArrowType)
                    {
                        case ArrowTypeEnum.Fire:
                            // A fire arrow sticks in the obstacle and sets off a fire explosion at
                            // the first contact point instead of calling Hitted.
                            ArrowState = ArrowStateEnum.HittedObstacle;
                            OnHit(obstacle.ObstacleType);
                            coll.enabled = false;
                            Rigid.isKinematic = true;
                            SetTrail(false);
                            obstacle.CatchArrow(this);

                            ObstacleController.Instance.AddExplosion(collision.contacts[0].point, PowerupEnumType.Fire);
                            ParticleController.Instance.PlaySmallExplosionParticles(collision.contacts[0].point);
                            GuiSoundManager.Instance.PlaySound(GuiSoundTypeEnum.Explosion);
                            break;
                        case ArrowTypeEnum.Electro:
                            // The state is HittedObstacle only while OnHit runs and then goes back
                            // to Shoted, so an electric arrow keeps flying after shocking the
                            // obstacle.
                            ArrowState = ArrowStateEnum.HittedObstacle;
                            OnHit(obstacle.ObstacleType);
                            ArrowState = ArrowStateEnum.Shoted;
                            obstacle.Hitted(collision.contacts[0].point, this.Trans.up, shotParams.forceMultiplier_0_1, PowerupEnumType.Electric);
                            break;
                        default:
                            // A normal arrow sticks in the obstacle and passes the shot's force
                            // multiplier to Hitted.
                            ArrowState = ArrowStateEnum.HittedObstacle;
                            OnHit(obstacle.ObstacleType);
                            coll.enabled = false;
                            Rigid.isKinematic = true;
                            SetTrail(false);
                            obstacle.CatchArrow(this);
                            obstacle.Hitted(collision.contacts[0].point, this.Trans.up, shotParams.forceMultiplier_0_1, PowerupEnumType.None);
                            break;
                    }
                }
            }
        }

        // Called when arrow hit something with trigger.
        public void OnTriggerEnter(Collider collider)
        {
            int layer = collider.gameObject.layer;

            // When arrow collides with the wall.
            if (layer == LayerMask.NameToLayer("Wall"))
            {
                // Return if the arrow is in the bow.
                if (ArrowState == ArrowStateEnum.Loaded)
                {
                    return;
                }

                // A wall stop keeps the arrow visible for five seconds and fades it over one, and
                // then the fade's end event resets it.
                ArrowState = ArrowStateEnum.HittedWall;
                OnHit(ObstacleTypeEnum.LENGTH);
                coll.enabled = false;
                Rigid.isKinematic = true;
                SetTrail(false);
                // Start fading, after hit on wall.
                StartFading(5f, 1f);

                if (this.ArrowType == ArrowTypeEnum.Fire)
                {
                    ObstacleController.Instance.AddExplosion(arrowTop.position, PowerupEnumType.Fire);
                    ParticleController.Instance.PlaySmallExplosionParticles(arrowTop.position);
                    GuiSoundManager.Instance.PlaySound(GuiSoundTypeEnum.Explosion);
                }

                // Play Random Hit Sound
                ArrowController.Instance.PlayRandomHitSound();
            }
            // Reset arrow after collide with up wall.
            else if (layer == LayerMask.NameToLayer("WallUp"))
            {
                // The upper wall resets the arrow at once, with no fade.
                OnHit(ObstacleTypeEnum.LENGTH);
                ResetArrow();
            }
            else if (layer == LayerMask.NameToLayer("Obstacle"))
            {
                ObstacleScript obstacle = collider.GetComponentInParent<ObstacleScript>();
                // Without an obstacle that can be hit, neither a loaded nor a flying arrow does
                // anything here.
                if (!obstacle || !obstacle.CanHit)
                {
                    return;
                }
                // Only if it is loaded; the check above has already made sure it can be hit.
                if (this.ArrowState == ArrowStateEnum.Loaded)
                {
                    // A loaded arrow touching an obstacle hits it from its tip with a fixed force
                    // of 0.2, and the return below keeps it from being caught or hooking anything.
                    switch (this.ArrowType)
                    {
                        case ArrowTypeEnum.Fire:
                            OnHit(obstacle.ObstacleType);
                            obstacle.Hitted(arrowTop.position, this.Trans.up, 0.2f, PowerupEnumType.Fire);
                            break;
                        case ArrowTypeEnum.Electro:
                            OnHit(obstacle.ObstacleType);
                            obstacle.Hitted(arrowTop.position, this.Trans.up, 0.2f, PowerupEnumType.Electric);
                            break;
                        default:
                            // Can't be hitted! If the arrow is loaded.
                            if (obstacle.ObstacleType != ObstacleTypeEnum.Skull && obstacle.ObstacleType != ObstacleTypeEnum.Wall)
                            {
                                OnHit(obstacle.ObstacleType);
                                obstacle.Hitted(arrowTop.position, this.Trans.up, 0.2f, PowerupEnumType.None);
                            }
                            break;
                    }
                    return;
                }

                // If the arrow has no more durability point, than hit it.
                if (this.shotParams.durability == 0)
                {
                    // Out of durability, the arrow sticks in this obstacle; with durability 2, the
                    // first two obstacles are hooked into slots 0 and 1 and the third one catches
                    // the arrow.
                    ArrowState = ArrowStateEnum.HittedObstacle;
                    OnHit(obstacle.ObstacleType);
                    coll.enabled = false;
                    Rigid.isKinematic = true;
                    SetTrail(false);
                    obstacle.CatchArrow(this);
                }
                // Hook Up Obstacle.
                else
                {
                    OnHit(obstacle.ObstacleType);
                    this.shotParams.durability--;
                    // The hooked obstacle follows the arrow at the next slot's offset and is
                    // listed so that ResetArrow can reset it.
                    obstacle.HookUp(Trans, slots[slotID++].localPosition);
                    this.hookedObstacles.Add(obstacle);
                }
            }
        }
        
        private void OnHit(ObstacleTypeEnum obstacle)
        {
            // Raised for every hit, including loaded-arrow touches and each hooked obstacle, not
            // only for the hit that stops the arrow; walls report ObstacleTypeEnum.LENGTH.
            if(OnHittedEvent != null)
            {
                OnHittedEvent(this, obstacle);
            }
        }
    }
}
