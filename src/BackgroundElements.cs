/*
 * Recycles this object's child transforms as background pieces that fall and spin. The first
 * level-params change places five pieces at random heights and enables the component. Update then
 * moves every active piece and launches one more from the top every spawnTime seconds. A piece
 * that drops below the bottom bound calls ReleaseObject and goes back to the unused pool, so the
 * number on screen can never exceed the number of children.
 */
using System.Collections.Generic;
using Game.LevelController;

using UnityEngine;
using UnityEngine.Events;

public class BackgroundElements : MonoBehaviour {
    [SerializeField]
    private Vector2 moveSpeedRange = new Vector2(0.5f, 1.5f);

    [SerializeField]
    private Vector2 rotateSpeedRange = new Vector2(-20f, 20f);

    [SerializeField]
    private Vector2 spawHorizontalDimensions = new Vector2(-5f, 5f);

    /// <summary>
    /// x is the height where regular spawns start and y is the lower bound where pieces are
    /// released; the defaults are 15 and -15.
    /// </summary>
    [SerializeField]
    private Vector2 spawnVerticalDimensions = new Vector2(15f, -15f);

    [SerializeField]
    private float spawnTime;

    /// <summary>
    /// Between them these two lists hold every child once; an element moves from one to the other
    /// only in AddObjectToAnim and ReleaseObject.
    /// </summary>
    private List<AnimElement> unusedObject = new List<AnimElement>();
    private List<AnimElement> animatedObjects = new List<AnimElement>();

    private Transform trans;
    private LevelParams levelParams;
    private Vector3 spawnPos;

    private float timer;

    private void Awake() {
        // Stays disabled until level params arrive, so Update neither moves nor spawns anything
        // before then.
        enabled = false;

        trans = transform;

        for (int i = 0; i < trans.childCount; i++) {
            unusedObject.Add(new AnimElement(trans.GetChild(i)));
        }

        LevelController.Instance.OnLevelParamsChangedEvent += LevelParamsChanged;
    }

    private void LevelParamsChanged(LevelParams lp) {
        levelParams = lp;

        // Only the first change prewarms and enables; later changes just store the params.
        if (!enabled) {
            for (int i = 0; i < 5; i++) {
                AddObjectToAnim(true);
            }

            enabled = true;
        }
    }

    private void AddObjectToAnim(bool prewarm = false) {
        if (unusedObject.Count == 0) {
            return;
        }

        int index = Random.Range(0, unusedObject.Count);
        AnimElement ae = unusedObject[index];

        // Starts from the element's current position so z is kept and only x and y are randomized.
        spawnPos = ae.pos;
        spawnPos.x = Random.Range(spawHorizontalDimensions.x, spawHorizontalDimensions.y);

        if (prewarm) {
            // Prewarmed pieces start inside 60% of the vertical span, so the screen is already
            // filled. With the defaults y falls between 9 and -9.
            spawnPos.y = Random.Range(spawnVerticalDimensions.x * 0.6f, spawnVerticalDimensions.y * 0.6f);
        }
        else {
            // Regular spawns start at the top edge and fall across the whole span.
            spawnPos.y = spawnVerticalDimensions.x;
        }

        ae.InitAnim(spawnPos, moveSpeedRange, rotateSpeedRange, spawnVerticalDimensions.y, ReleaseObject);

        unusedObject.RemoveAt(index);
        animatedObjects.Add(ae);
    }

    private void ReleaseObject(AnimElement ae) {
        animatedObjects.Remove(ae);
        unusedObject.Add(ae);
    }

    private void Update() {
        // Walks backwards because UpdateAnim can call ReleaseObject, which removes the current
        // element; a forward loop would then skip the next one.
        for (int i = animatedObjects.Count - 1; i >= 0; i--) {
            animatedObjects[i].UpdateAnim();
        }

        timer += Time.deltaTime;

        // At most one spawn per frame, and resetting to zero drops any overshoot. If the pool is
        // empty, AddObjectToAnim returns and that tick is lost.
        if (timer >= spawnTime) {
            timer = 0;

            AddObjectToAnim();
        }
    }

    /// <summary>
    /// Wraps one child transform with the speeds and release callback set at each launch.
    /// </summary>
    public class AnimElement {
        public Transform trans;

        private float moveSpeed;
        private float rotateSpeed;
        private float minY;

        private UnityAction<AnimElement> releaseAction;

        public Vector3 pos => trans.position;

        public AnimElement() {
        }

        public AnimElement(Transform t) {
            trans = t;
        }

        public void InitAnim(Vector3 _position, Vector2 _move, Vector2 _rotate, float _minY, UnityAction<AnimElement> _releaseAction) {
            trans.position = _position;
            // A new speed and spin are drawn on every launch, so a reused piece can move
            // differently each time.
            moveSpeed = Random.Range(_move.x, _move.y);
            rotateSpeed = Random.Range(_rotate.x, _rotate.y);
            minY = _minY;

            releaseAction = _releaseAction;
        }

        public void UpdateAnim() {
            // Falls straight down in world space, so the spin does not bend the path.
            trans.Translate(0, -1 * Time.smoothDeltaTime * moveSpeed, 0, Space.World);
            trans.Rotate(0, 0, Time.smoothDeltaTime * rotateSpeed);

            // After the callback the element is out of animatedObjects, so it gets no more updates
            // until AddObjectToAnim launches it again.
            if (trans.position.y < minY) {
                releaseAction.Invoke(this);
            }
        }
    }
}
