/*
 * Holds the player's level index, saved in PlayerPrefs, and turns it into a LevelParams for the
 * level to play. Awake hooks GameController and obstacle destruction events. Start prepares the
 * saved level, and each successful LevelEnd raises the index by one and prepares the next.
 * Destroyed non-powerup obstacles are counted against the prepared level's obstacle count and
 * reported as a progress fraction. Per-level values grow linearly from the basic params and are
 * bounded by the max params, and two helpers derive the level-100 and per-level configs from each
 * other.
 */
using System;
using Obstacles;
using UnityEngine;

namespace Game.LevelController
{
	public class LevelController : MonoBehaviourSingleton<LevelController>
	{
	    public const int ChangeColorsOnEveryLevel = 5;
	    
	    [SerializeField]
	    private PowerupContainer powerupContainer;
	    [SerializeField]
	    private LevelParamsConfig basicLevelParams;
	    [SerializeField]
	    private LevelParamsConfig paramsPerLevel;
	    [SerializeField]
	    private LevelParamsConfig paramsForLevel100;
	    [SerializeField]
	    private LevelParamsConfig maxLevelParams;
	    
        private const string LevelIndexDataName = "LevelIndexData";
        
        public Action<int> OnLevelUpEvent;
        
        public Action<LevelParams> OnLevelParamsChangedEvent;
        public Action<float> OnLevelProgressEvent;

        public PowerupContainer PowerupContainerData
        {
	        get { return powerupContainer; }
        }
        
        /// <summary>
        /// Returns the first configured powerup whose unlock level is exactly the current level, or
        /// None if there is none. availableFromLevel is compared with CurrentLevel + 1, the number
        /// LevelInfoBar shows.
        /// </summary>
        public Powerups.PowerupEnumType IsNowUnlockedPowerUp
        {
	        get
	        {
		        foreach (PowerUpParams p in PowerupContainerData.PowerupParams)
		        {
			        if (p.IsUnlockedNow(CurrentLevel))
			        {
				        return p.powerupType;
			        }
		        }

		        return Powerups.PowerupEnumType.None;
	        }
        }
        
        public int DestroyedObstaclesCount { get; private set; }
        public int ObstaclesCount { get; private set; }
        public int CurrentLevel
        {
            get
            {
                // -1 marks the index as not yet loaded. The first read loads the saved value,
                // which defaults to 0, and raises OnLevelUpEvent.
                if (_currentLevel == -1)
                {
                    _currentLevel = PlayerPrefs.GetInt(LevelIndexDataName, 0);
                    OnLevelUpEvent?.Invoke(_currentLevel);
                }

                return _currentLevel;
            }
            private set
            {
                // Only increases are stored and saved, so this setter can never lower the level.
                if (_currentLevel < value)
                {
                    _currentLevel = value;
                    PlayerPrefs.SetInt(LevelIndexDataName, value);
                    
                    OnLevelUpEvent?.Invoke(_currentLevel);
                }
            }
        }
        private LevelParams _currentLevelParams;
        public LevelParams CurrentLevelParams
        {
            get { return _currentLevelParams; }
            private set
            {
                _currentLevelParams = value;
                OnLevelParamsChangedEvent?.Invoke(_currentLevelParams);
            }
        }
        private int _currentLevel = -1;

        private void OnDestroy()
        {
            if (GameController.Instance != null)
            {
                GameController.Instance.OnGameStartEvent -= GameStart;
                GameController.Instance.OnGameResetEvent -= GameReset;
                GameController.Instance.OnLevelEndEvent -= LevelEnd;
            }
            
            ObstacleScript.DestroyedObstacleEvent -= DestroyedObstacle;
        }

        private void Awake()
        {
            GameController.Instance.OnGameStartEvent += GameStart;
            GameController.Instance.OnGameResetEvent += GameReset;
            GameController.Instance.OnLevelEndEvent += LevelEnd;
            
            ObstacleScript.DestroyedObstacleEvent += DestroyedObstacle;
        }

        void Start()
        {
            PrepareLevel(CurrentLevel);
        }

        public void TestLevel(int level)
        {
            // Clearing the cached index lets the setter accept any level, even a lower one,
            // because the setter only stores increases; the chosen level is also saved.
            _currentLevel = -1;
            CurrentLevel = level;
            PrepareLevel(level);
        }

        private void GameStart(int level)
        {
            DestroyedObstaclesCount = 0;
        }

        private void GameReset()
        {
            DestroyedObstaclesCount = 0;
        }

        private void LevelEnd(bool isDone)
        {
            if (isDone)
            {
                // Reads the index and stores it plus one, which saves it and raises OnLevelUpEvent
                // before the next level is built.
                CurrentLevel++;
                PrepareLevel(CurrentLevel);
            }
        }

        private void DestroyedObstacle(ObstacleScript o)
        {
            if (!o.IsPowerup)
            {
                DestroyedObstaclesCount++;
                // Powerups are skipped here, matching LevelParams.ObstaclesCount, which leaves
                // them out too; for example, 3 of 12 destroyed reports 0.25.
                OnLevelProgressEvent?.Invoke((float)DestroyedObstaclesCount / ObstaclesCount);
            }
        }

        private void PrepareLevel(int level)
        {
            CurrentLevelParams = new LevelParams(level, GenerateParamsForLevel(level), powerupContainer);
            ObstaclesCount = CurrentLevelParams.ObstaclesCount;
        }

        private LevelParamsConfig GenerateParamsForLevel(int level, bool simulateLevel100 = false)
        {
	        // Each value is the basic value plus level times the per-level step; for example,
	        // basic levelTime 30, step 0.5 and max 60 give 35 at level 10, and 60 instead of 70 at
	        // level 80.
	        LevelParamsConfig c = new LevelParamsConfig();

	        c.levelTime = basicLevelParams.levelTime + level * paramsPerLevel.levelTime;
	        
	        c.obstacleMoveSpeed = basicLevelParams.obstacleMoveSpeed + level * paramsPerLevel.obstacleMoveSpeed;
	        c.spawnRatioDist = basicLevelParams.spawnRatioDist + level * paramsPerLevel.spawnRatioDist;

	        c.spawnObstaclesPerRow = basicLevelParams.spawnObstaclesPerRow + level * paramsPerLevel.spawnObstaclesPerRow;

	        c.powerupProbability = basicLevelParams.powerupProbability + level * paramsPerLevel.powerupProbability;
	        
	        if (!simulateLevel100)
	        {
		        c.levelTime = Mathf.Min(c.levelTime, maxLevelParams.levelTime);
		        c.obstacleMoveSpeed = Mathf.Min(c.obstacleMoveSpeed, maxLevelParams.obstacleMoveSpeed);
		        // Spawn distance is bounded from below by the max config, while the other values
		        // are capped from above.
		        c.spawnRatioDist = Mathf.Max(c.spawnRatioDist, maxLevelParams.spawnRatioDist);
		        c.spawnObstaclesPerRow.x = Mathf.Min(c.spawnObstaclesPerRow.x, maxLevelParams.spawnObstaclesPerRow.x);
		        c.spawnObstaclesPerRow.y = Mathf.Min(c.spawnObstaclesPerRow.y, maxLevelParams.spawnObstaclesPerRow.y);

		        // The clamp direction follows the sign of the per-level step, so the max value
		        // bounds the probability whichever way it moves; with a zero step the probability
		        // is left unclamped.
		        if (paramsPerLevel.powerupProbability > 0)
		        {
			        c.powerupProbability = Mathf.Min(c.powerupProbability, maxLevelParams.powerupProbability);
		        }
		        else if (paramsPerLevel.powerupProbability < 0)
		        {
			        c.powerupProbability = Mathf.Max(c.powerupProbability, maxLevelParams.powerupProbability);
		        }
	        }

	        return c;
        }

        public void GenerateParamsForLevel100()
        {
	        // Evaluates level 100 without clamping, so the stored config holds the uncapped linear
	        // values.
	        paramsForLevel100 = GenerateParamsForLevel(100, true);
        }
        
        public void GenerateParamsPerLevel()
        {
	        // This is the inverse of the level-100 helper: the step is (level-100 value minus
	        // basic value) / 100. For example, speed 2 at basic and 7 at level 100 gives 0.05 per
	        // level.
	        LevelParamsConfig c = new LevelParamsConfig();

	        c.levelTime = (paramsForLevel100.levelTime - basicLevelParams.levelTime) / 100f;
	        c.obstacleMoveSpeed = (paramsForLevel100.obstacleMoveSpeed - basicLevelParams.obstacleMoveSpeed) / 100f;
	        c.spawnRatioDist = (paramsForLevel100.spawnRatioDist - basicLevelParams.spawnRatioDist) / 100f;

	        Vector2 tempVec = paramsForLevel100.spawnObstaclesPerRow - basicLevelParams.spawnObstaclesPerRow;
	        tempVec.x /= 100f;
	        tempVec.y /= 100f;
	        c.spawnObstaclesPerRow = tempVec;
	        
	        c.powerupProbability = (paramsForLevel100.powerupProbability - basicLevelParams.powerupProbability) / 100f;

	        paramsPerLevel = c;
        }
	}
}
