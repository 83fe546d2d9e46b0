/*
 * Runs the obstacle side of a level: it pools obstacle objects, spawns them in waves across a row
 * of six slots, moves them each frame, applies powerup explosions and decides when the level is
 * over. Start fills the pool from the objects under obstaclsCountainer and subscribes to
 * GameController and TimeController events. GameStarted then loads the level parameters and
 * colors, and Update spawns a wave when a timer runs out or the field empties. Regular obstacles
 * move between unusedObstacles and itemsOnGame, while big obstacles stay in their own list. After
 * the last wave, CheckLevelEnd either spawns a big obstacle or starts a delayed game end.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;

namespace Obstacles {
    public class ObstacleController : MonoBehaviourSingleton<ObstacleController> {
        public bool canSpawnObstacles = true;
        public const int MaxObstaclesPerRow = 6;
        private const float GameOverDelay = 1.5f;
        private const float BombExplosionRange = 3.15f;
        private const float FireArrowExplosionRange = 2.15f;
        private const float ExplosionPosRand = 1f;

        /// <summary>
        /// Powerups of these types count as obstacles still left in CheckLevelEnd, so an
        /// uncollected one keeps the level from ending.
        /// </summary>
        private List<Powerups.PowerupEnumType> goodPowerups = new List<Powerups.PowerupEnumType>(new Powerups.PowerupEnumType[] {
            Powerups.PowerupEnumType.Fire,
            Powerups.PowerupEnumType.Star,
            Powerups.PowerupEnumType.Electric,
            Powerups.PowerupEnumType.TrippleArrows
        });

        // Dynamic arrays
        private List<ObstacleTypeEnum> _availableObstacles = new List<ObstacleTypeEnum>();
        /// <summary>
        /// Filled on first read from the ObstacleScript children of this object, and cached after
        /// that.
        /// </summary>
        public List<ObstacleTypeEnum> AvailableObstacles {
			get {
				ReadAvaialbleItems();
				return _availableObstacles;
			}
		}

        private List<Powerups.PowerupEnumType> _availablePowerups = new List<Powerups.PowerupEnumType>();
        public List<Powerups.PowerupEnumType> AvailablePowerups {
			get {
				ReadAvaialbleItems();
				return _availablePowerups;
			}
		}

		private bool availableItemsReady = false;
		/// <summary>
		/// Runs its scan only once, because the flag is set before scanning, so children added
		/// later are never picked up. Each child adds its powerup type if it is a powerup and its
		/// obstacle type otherwise, and a type already in the list is not added again.
		/// </summary>
		private void ReadAvaialbleItems() {
			if (availableItemsReady) {
				return;
			} else {
				availableItemsReady = true;
			}

			ObstacleScript[] children = GetComponentsInChildren<ObstacleScript>();
            foreach (var child in children) {
				if (child.IsPowerup) {
					if (!_availablePowerups.Contains(child.PowerupType)) {
						_availablePowerups.Add(child.PowerupType);
					}
				} else {
					if (!_availableObstacles.Contains(child.ObstacleType)) {
						_availableObstacles.Add(child.ObstacleType);
					}
				}
			}
		}

        #region Variables
        // Transforms
        public Transform leftUpPos; // Top left grid position
        /// <summary>
        /// Horizontal spacing between the six row slots, and also the base that the three scale
        /// properties multiply.
        /// </summary>
        public float offset; // Distance at given grid positions
        public float bigObstacleScalePercent = 2.55f; // Size of big obstacle
        public float obstacleScalePercent = 0.85f;// Size of obstacle (walls n' bubles)
        public float obstacleHitedScalePercent = 0.5f; // Size of cracked obstacle (at collision)
        public Transform obstaclsCountainer; // Parent object for all obstacles
        public Transform obstaclsSpawnCountainer;// Parent object for spawned obstacles
        public Transform bigObstaclsCountainer; // Parent object for big obstacles
        public Vector3 bigObstaclePosition; // Spawn point for big obstacles
        public float hittedForce = 500f; // Force multiplier when obstacle is destroyed by collision

        // Transform references
        private Transform trans;

        // Obstacle lists
        private List<BigObstacleScript> bigObstacles = new List<BigObstacleScript>(); // Big obstacles
        /// <summary>
        /// Holds the objects found under obstaclsCountainer when Start runs; InstantiateNewObstacle
        /// clones from these.
        /// </summary>
        private List<ObstacleScript> originObstacles = new List<ObstacleScript>(); // OBstacle list on script start
        /// <summary>
        /// Free regular obstacles. GetUnusedObstacle takes from this list, and the release methods
        /// put obstacles back.
        /// </summary>
        private List<ObstacleScript> unusedObstacles = new List<ObstacleScript>(); // Obstacles waiting in pool
        /// <summary>
        /// Everything currently in play, including big obstacles. Update moves every entry each
        /// frame.
        /// </summary>
        private List<ObstacleScript> itemsOnGame = new List<ObstacleScript>(); // Obstacles in gameplay

        //Game variables
        private int waveIndex = 0; // Current spawning wave index
        /// <summary>
        /// Recomputed from zero on every CheckLevelEnd call, so it only holds the last count.
        /// </summary>
        private int obstaclesCountOnGame = 0; // Number of alive obstacles
        private float waitForGameOverTime = GameOverDelay; // Delay for game lost after last obstacle
        private bool isStarted = false; // Is script started
        private bool checkLevelEnd = false; // Enable checking by number of obstacles exhausted
        private bool waitForGameOver = false; // If waiting for game over
        private float obstacleSpawnTimer = 0f; // Timer for next wave spawning
        private bool bigObstacleSpawned = false; // Is big obstacle already spawned
        private bool canSpawnBigObstacle = false; // Can big obstacle be spawned
        private bool itsFirstObstacle = false; // Its game start, flag for quick obstacle spawn
        private bool isSlowMotionEnabled = false; // Slow motion is enabled
        #endregion

        // Scales derived from grid offset
        public Vector3 BigObstacleScale {
            get {
                // With offset 1, the big scale is 2.55, the normal scale 0.85 and the hit scale
                // 0.5 on every axis.
                float scale = offset * bigObstacleScalePercent;
                return new Vector3(scale, scale, scale);
            }
        }
        public Vector3 ObstacleScale {
            get {
                float scale = offset * obstacleScalePercent;
                return new Vector3(scale, scale, scale);
            }
        }
        public Vector3 ObstacleHitedScale {
            get {
                float scale = offset * obstacleHitedScalePercent;
                return new Vector3(scale, scale, scale);
            }
        }

        /// <summary>
        /// Set in Awake from leftUpPos x to the negated value, so the range is mirrored around x =
        /// 0.
        /// </summary>
        public Vector2 GameplayHorizontalBounds { get; private set; }
        /// <summary>
        /// Both indices are clamped to 0..5. If leftUpPos x is -2.5 and offset is 1, indices 1 and
        /// 3 give (-1.5, 0.5). If the first index is larger than the second after clamping, both
        /// ends stay at leftUpPos x.
        /// </summary>
        public Vector2 CustomGameplayHorizontalBounds(int fromIndex, int toIndex) {
            Vector2 bounds = new Vector2(leftUpPos.position.x, leftUpPos.position.x);
            fromIndex = Mathf.Clamp(fromIndex, 0, MaxObstaclesPerRow - 1);
            toIndex = Mathf.Clamp(toIndex, 0, MaxObstaclesPerRow - 1);
            if (fromIndex <= toIndex) {
                bounds.x += offset * fromIndex;
                bounds.y += offset * toIndex;
            }
            return bounds;
        }

        #region UnityEvents
        private void OnDestroy() {
            // GameController events are removed only if an instance still exists. The
            // TimeController events are static and are always removed.
            if(GameController.Instance != null) {
                GameController.Instance.OnGameStartEvent -= GameStarted;
                GameController.Instance.OnGameEndEvent -= GameEnd;
                GameController.Instance.OnLevelEndEvent -= LevelEnd;
                GameController.Instance.OnGameResetEvent -= ResetGame;
                GameController.Instance.OnGameContinueEvent -= ContinueGame;
            }

            TimeController.SlowMotionDoneEvent -= SlowMotionDone;
            TimeController.SlowMotionStartBackEvent -= SlowMotionStartBack;
        }

        private void Awake() {
            // Reads leftUpPos, so the reference must be assigned before the object wakes.
            GameplayHorizontalBounds = new Vector2(leftUpPos.position.x, -leftUpPos.position.x);
            trans = transform;
        }

        private void Start() {
            // Add obstacles to unuded list
            obstaclsCountainer.GetComponentsInChildren<ObstacleScript>(originObstacles);
            // Each original is put in the pool with four extra clones of its type, so a type with
            // one original starts with five pooled objects.
            for (int i = 0; i < originObstacles.Count; i++) {
                originObstacles[i].ResetObstacle();
                unusedObstacles.Add(originObstacles[i]);
                for (int j = 1; j < 5; j++) { 
                    var obstacle = InstantiateNewObstacle(originObstacles[i].ObstacleType);
                    obstacle.ResetObstacle();
                    unusedObstacles.Add(obstacle);
                } 
            }

            // Add big obstacles to unused list
            bigObstaclsCountainer.GetComponentsInChildren<BigObstacleScript>(bigObstacles);
            // Big obstacles are only reset here. They never enter unusedObstacles.
            foreach (var child in bigObstacles) {
                child.ResetObstacle();
            }

            // Subscribe to game events
            GameController.Instance.OnGameStartEvent += GameStarted;
            // Subscribing after the pool is built means no game event can request obstacles before
            // any exist.
            GameController.Instance.OnGameEndEvent += GameEnd;
            GameController.Instance.OnLevelEndEvent += LevelEnd;
            GameController.Instance.OnGameResetEvent += ResetGame;
            GameController.Instance.OnGameContinueEvent += ContinueGame;
            TimeController.SlowMotionDoneEvent += SlowMotionDone;
            TimeController.SlowMotionStartBackEvent += SlowMotionStartBack;
        }
        #endregion

        #region GameEvents
        // Game start event
        private void GameStarted(int level) {
            // Clears anything left on the field before the new level's state is set.
            ReleaseAllObstacle();

            waveIndex = 0;
            // levelParams and levelColors are only set here, so SpawnObstacles and Update depend
            // on GameStarted having run at least once.
            levelParams = Game.LevelController.LevelController.instance.CurrentLevelParams;
            levelColors = GameColor.ColorManager.instance.CurrentColors;
            isStarted = true;
            checkLevelEnd = false;
            waitForGameOver = false;
            bigObstacleSpawned = false;
            itsFirstObstacle = true;
            // The first wave appears after one second. itsFirstObstacle stops the empty-field
            // shortcut in Update from firing before that.
            obstacleSpawnTimer = 1f;
            // True when the zero-based level plus one is a multiple of five. For example, level 4
            // gives 5 % 5 == 0, and level 5 gives 6 % 5 == 1.
            canSpawnBigObstacle = ((levelParams.level + 1) % 5) == 0;
        }
        // Game end
        private void GameEnd() {
            isStarted = false;
            checkLevelEnd = false;
            waitForGameOver = false;
            bigObstacleSpawned = false;
        }
        // Level end
        private void LevelEnd(bool isDone) { 
            // Obstacles stay on the field when the level ends without being done.
            if (isDone) {
                ReleaseAllObstacle();
            }
        }
        // Game reset event
        private void ResetGame() {
            isStarted = false;
            checkLevelEnd = false;
            waitForGameOver = false;
            bigObstacleSpawned = false;
            isSlowMotionEnabled = false;
            ReleaseAllObstacle();
        }
        // Game continue
        private void ContinueGame(int fromObstacle) {
            // Restarts from the first wave but reuses the levelParams and colors already loaded by
            // the last GameStarted.
            ReleaseAllObstacle();
            waveIndex = 0;
            // Replays waves from the start, skipping the first fromObstacle non-powerup obstacles
            // so play resumes after them.
            SpawnObstacles(fromObstacle);
            obstacleSpawnTimer = 1f;
            isStarted = true;
            itsFirstObstacle = true;
        }
        private void SlowMotionDone() {
            isSlowMotionEnabled = true;
        }
        private void SlowMotionStartBack() {
            isSlowMotionEnabled = false;
        }
        #endregion

        // Instantiates new obstacle if cant find in unused list
        private ObstacleScript InstantiateNewObstacle(ObstacleTypeEnum obstacleType) {
            ObstacleScript newObstacle = null;
            foreach (var originObstacle in originObstacles) {
                if (originObstacle.ObstacleType == obstacleType) {
                    // Clones the first original of the matching type under obstaclsCountainer,
                    // keeping its local transform values. Returns null when no original has that
                    // type.
                    newObstacle = Instantiate(originObstacle, obstaclsCountainer, false);
                    newObstacle.ResetObstacle();
                    break;
                }
            }
            return newObstacle;
        }

        // Return big obstacle from unused pool
        public BigObstacleScript GetUnusedBigObstacle() {
            List<BigObstacleScript> tempUnused = new List<BigObstacleScript>();
            foreach (var bigObstacle in bigObstacles) {
                // Big obstacles are not taken out of a list; an Unused state marks them as
                // free, and one is picked at random.
                if (bigObstacle.ObstacleState == ObstacleStateEnum.Unused) {
                    tempUnused.Add(bigObstacle);
                }
            }

            if(tempUnused.Count > 0) {
                // Random.Range with ints excludes the upper bound, so any free big obstacle can be
                // picked. Null means all of them are in use.
                return tempUnused[Random.Range(0, tempUnused.Count)];
            }
            
            return null;
        }
        // Returns obstacle from unused pool
        public ObstacleScript GetUnusedObstacle(ObstacleTypeEnum type) {
            // Takes the first pooled obstacle of the requested type out of the list. When none is
            // free, the pool grows by one clone.
            for (int i = 0; i < unusedObstacles.Count; i++) {
                if (unusedObstacles[i].ObstacleType == type) {
                    var obs = unusedObstacles[i];
                    unusedObstacles.RemoveAt(i);
                    return obs;
                }
            }
            return InstantiateNewObstacle(type);
        }
        // Releases obstacle to pool
        public void ReleaseObstacle(ObstacleScript obstacle) {
            // Obstacles that are not in play are ignored, so releasing the same obstacle twice
            // does not add it to the pool twice.
            if (itemsOnGame.Contains(obstacle)) {
                itemsOnGame.Remove(obstacle);
                // Big obstacles leave itemsOnGame but do not join unusedObstacles;
                // GetUnusedBigObstacle finds them by their state.
                if (!obstacle.ItsBigObstacle) { 
                    unusedObstacles.Add(obstacle);
                }
            }
        }
        // Releases all spawned obstacles
        private void ReleaseAllObstacle() {
            for (int i = itemsOnGame.Count - 1; i >= 0; i--) {
                // A reset also releases the obstacles hooked on an arrow that this one holds, so
                // the list can shrink below i.
                if (i >= itemsOnGame.Count) continue;
                var obst = itemsOnGame[i];
                itemsOnGame.RemoveAt(i);
                obst.ResetObstacle();
                if (!obst.ItsBigObstacle) { 
                    unusedObstacles.Add(obst);
                }
            }
        }

        // Load game params
        private Game.LevelController.LevelParams levelParams;
        private GameColor.ColorParams levelColors = new GameColor.ColorParams();

        // Explosion from powerups
        public void AddExplosion(Vector3 position, Powerups.PowerupEnumType powerup) {
            Vector3 dir = Vector3.zero;
            // Each of x and y gets a size of 0.5 to 1 with a random sign, which shifts the blast
            // center slightly off the given position.
            Vector3 rand = new Vector3(Random.Range(0.5f, ExplosionPosRand) * (Random.Range(0, 2) > 0 ? -1f : 1f), Random.Range(0.5f, ExplosionPosRand) * (Random.Range(0, 2) > 0 ? -1f : 1f), 0f);
            float distance = 1.5f;

            // Bomb reaches 3.15 units and Fire 2.15 units. Every other powerup keeps the 1.5
            // default.
            switch (powerup) { 
                case Powerups.PowerupEnumType.Bomb:
                    distance = BombExplosionRange;
                    break;

                case Powerups.PowerupEnumType.Fire:
                    distance = FireArrowExplosionRange;
                    break;
            }

            // Goes backward because a hit can take items out of itemsOnGame; the range check skips
            // indices left past the end when more than one is removed.
            for (int i = itemsOnGame.Count - 1; i >= 0; i--) {
                if (i < 0 || i > itemsOnGame.Count - 1) {
                    Debug.LogError("[MAGIK] BARDZO ZLE! " + i + ", itemsCount: " + itemsOnGame.Count);
                    continue;
                }

                // Only obstacles in the Spawned state within range are hit. Each is pushed along
                // the direction from the shifted center to its own position.
                if (itemsOnGame[i].ObstacleState == ObstacleStateEnum.Spawned) { 
                    if (Vector3.Distance(itemsOnGame[i].Trans.position, position) <= distance) {
                        dir = (itemsOnGame[i].Trans.position - (position + rand)).normalized;
                        itemsOnGame[i].Hitted(itemsOnGame[i].Trans.position, dir, 1f, powerup);
                    }
                }
            }
        }

        // Numbers used for spawning, to filter not used grid places
        private List<ObstacleTypeEnum> spawnObstacles = new List<ObstacleTypeEnum>();
        private List<int> usedGridID = new List<int>();
        private List<Color> usedColors = new List<Color>();

        #region Spawning methods
        // Spawns regular obstacles
        private void SpawnObstacles(int fromObstacle = 0) {
            // Slot and color bookkeeping apply to one wave only.
            usedGridID.Clear();
            usedColors.Clear();
            // Wave lists are read from the level parameters by waveIndex. When no wave is
            // returned, nothing spawns and waveIndex stays the same.
            if (levelParams.GetSpawnObstacles(waveIndex, ref spawnObstacles)) {
                waveIndex++;
                // Spawn obstacles
                for (int i = 0; i < spawnObstacles.Count; i++) {
                    var obstacle = GetUnusedObstacle(spawnObstacles[i]);
         
                    // Check used colors
                    var color = levelColors.GetObstacleColor(usedColors);
                    usedColors.Add(color);

                    Vector3 spawnPos;
                    if (obstacle.ObstacleType == ObstacleTypeEnum.Wall) { 
                        // A wall's center slot is 1 to 4, and it also takes the slots on both
                        // sides. For example, 2 marks slots 1, 2 and 3, so later obstacles in the
                        // wave land on 0, 4 or 5.
                        var rand = Random.Range(1, MaxObstaclesPerRow - 1);
                        usedGridID.Add(rand);
                        usedGridID.Add(rand - 1);
                        usedGridID.Add(rand + 1);
                        spawnPos = leftUpPos.position;
                        spawnPos.x += offset * rand;
                    }
                    else { 
                        // Draws slots from 0 to 5 until it finds one not taken in this wave.
                        int gridIndex = Random.Range(0, MaxObstaclesPerRow);
                        while (usedGridID.Contains(gridIndex)) {
                            gridIndex = Random.Range(0, MaxObstaclesPerRow);
                        }
                        usedGridID.Add(gridIndex);
                        spawnPos = leftUpPos.position;
                        spawnPos.x += offset * gridIndex;
                    }

                    // Add obstacle to game
                    itemsOnGame.Add(obstacle);

                    // While skipping, obstacles are added to itemsOnGame but are reset instead of
                    // spawned. Powerups do not reduce the count.
                    if (fromObstacle > 0) {
                        if(obstacle.IsPowerup == false) { 
                            fromObstacle--;
                        }
                        obstacle.ResetObstacle();
                    }
                    else {
                        obstacle.Spawn(obstaclsSpawnCountainer, spawnPos, color);
                    }
                }
                // End level flag
                if (waveIndex == levelParams.ObstacleWavesCount) {
                    // Once the last wave is spawned, Update stops spawning and checks for the
                    // level end on every frame.
                    checkLevelEnd = true;
               }
            }

            // Skipping carries over into the next wave, since fromObstacle is a local copy and
            // only the remainder is passed on.
            if (fromObstacle > 0) {
                SpawnObstacles(fromObstacle);
            }
        }

        // Spawn big obstacle, at end of level
        private void SpawnBigObstacle() {
            // The color is drawn even when no big obstacle is free.
            var color = levelColors.GetRandomObstacleColor();
            BigObstacleScript bigObstacle = GetUnusedBigObstacle();
            if (bigObstacle) {
                itemsOnGame.Add(bigObstacle);
                bigObstacle.Spawn(obstaclsSpawnCountainer, bigObstaclePosition, color);
            }
        }
        #endregion

        // Method for checking end of level, when all obstacles are destroyed
        private void CheckLevelEnd() {
            // Regular obstacles and good powerups always count. Other powerups count only on
            // big-obstacle levels while still above y = 0.5.
            obstaclesCountOnGame = 0;
            foreach (var obstacle in itemsOnGame) {
                if (obstacle.IsPowerup) {
                    if (goodPowerups.Contains(obstacle.PowerupType)) {
                        obstaclesCountOnGame++;
                    } else {
                        if (canSpawnBigObstacle && obstacle.Trans.position.y > 0.5f) {
                            obstaclesCountOnGame++;
                        }
                    }
                } else {
                    obstaclesCountOnGame++;
                }
            }

            if (obstaclesCountOnGame == 0) {
                // On a big-obstacle level, the first empty count spawns the big obstacle and keeps
                // checking. Otherwise, or once that big obstacle is gone, the game-over countdown
                // starts.
                if (!bigObstacleSpawned && canSpawnBigObstacle) {
                    bigObstacleSpawned = true;
                    SpawnBigObstacle();
                    return;
                } else {
                    waitForGameOverTime = GameOverDelay;
                    waitForGameOver = true;
                    GameController.Instance.PreGameEnd();
                }
            }
        }

        // Check if not wait for next spawning obstacle is empty
        private bool IsGameplayEmpty () {
            // Regular obstacles always count, but a powerup counts only while above y = 3, so
            // powerups low on the field do not hold back the next wave.
            int count = 0;
            foreach (var obstacle in itemsOnGame) {
                if(obstacle.IsPowerup) {
                    if (obstacle.Trans.position.y > 3f) {
                        count++;
                    }
                } else {
                    count++;
                }
            }
            return count == 0;
        }

        private void Update() {
            if (isStarted) {
                // During the tutorial animation or slow motion, the whole update is skipped, so
                // timers and obstacle movement pause.
                if (Bow.BowTutorialAnim.IsTutorialAnim) {
                    return;
                }

                if (isSlowMotionEnabled) {
                    return;
                }                

                // After PreGameEnd, waits GameOverDelay seconds (1.5) before calling
                // GameEnd(true).
                if (waitForGameOver) { // Delay to game over
                    waitForGameOverTime -= Time.deltaTime;
                    if (waitForGameOverTime <= 0f) {
                        waitForGameOver = false;
                        GameController.Instance.GameEnd(true);
                    }
                } else {
                    if (checkLevelEnd) { // Checking level end
                        CheckLevelEnd();
                    } else { // Spawning obstacles next wave
                        obstacleSpawnTimer -= Time.deltaTime;
                        // The next wave comes when the timer runs out or, after the first wave, as
                        // soon as the field counts as empty. Either way the timer restarts at the
                        // level's spawnOnTime.
                        if (obstacleSpawnTimer <= 0f || (!itsFirstObstacle && IsGameplayEmpty())) {
                            itsFirstObstacle = false;
                            obstacleSpawnTimer = levelParams.spawnOnTime;
                            SpawnObstacles();
                        }
                    }
                }

                // Update obstacles position
                foreach (ObstacleScript item in itemsOnGame) {
                    // Movement runs even during the game-over delay and level-end checks, with the
                    // same level speed for every item.
                    item.UpdatePos(levelParams.obstacleSpeed);
                }

                // Gets the full in-play list every frame, after this frame's moves.
                RedIndicator.Instance.CheckStatus(itemsOnGame);
            }
        }
    }
}
