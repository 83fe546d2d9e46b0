/*
 * Builds, at construction, every row of obstacle types for one level and answers queries about
 * those rows by index. Unity's global Random is first seeded with the level number, so the same
 * level, config and available obstacles give the same rows. Rows are added while the accumulated
 * spawnOnDist stays below levelTime; for example, levelTime 30 and spawnOnDist 4 give rows at 0,
 * 4, …, 28, eight in all. Each row gets a random size, may hold one powerup, and never holds a
 * type twice.
 */
using System.Collections.Generic;
using Obstacles;
using UnityEngine;

namespace Game.LevelController
{
	[System.Serializable]
	public class LevelParams
	{
		private const int AllowToNextMaxObstaclesCount = 5;

		public int level;
		public float levelTime;
		public int ObstacleWavesCount { get; private set; }
		public int ObstaclesCount { get; private set; }
		public int PowerUpsCount { get; private set; }

		public float obstacleSpeed;
		public float spawnOnDist;
		public float spawnOnTime
		{
			get { return spawnOnDist / obstacleSpeed; }
		}

		private List<ObstacleTypeEnum> availableObstacles = new List<ObstacleTypeEnum>();
		private MinMaxInt spawnObstaclesPerRow;
		private float powerupProbability;
		private List<List<ObstacleTypeEnum>> listOfObstaclesPerRow = new List<List<ObstacleTypeEnum>>();
		

		public LevelParams()
		{
			
		}
		
		public LevelParams(int level, LevelParamsConfig config, PowerupContainer powerups)
		{
			CreateLevel(level, config, powerups);
		}
		
		private void CreateLevel(int level, LevelParamsConfig config, PowerupContainer powerups)
		{
			// Reseeding here also affects any other code that draws from UnityEngine.Random
			// afterwards.
			Random.InitState(level);
			
			this.level = level;
			levelTime = config.levelTime;
			obstacleSpeed = config.obstacleMoveSpeed;
			spawnOnDist = config.spawnRatioDist;
			spawnObstaclesPerRow = new MinMaxInt(config.spawnObstaclesPerRow);
			powerupProbability = config.powerupProbability;

			availableObstacles = ObstacleController.Instance.AvailableObstacles;

			float wavesTime = 0f;
			int powerUpDelay = 0;
			int sameCountDelay = 0;
			Powerups.PowerupEnumType lastPowerupType = Powerups.PowerupEnumType.None;

			List<ObstacleTypeEnum> obstacles = new List<ObstacleTypeEnum>();

			ObstaclesCount = 0;
			PowerUpsCount = 0;
			listOfObstaclesPerRow.Clear();
			powerups.ResetPowerupsUsedCounters();

			if (GameController.MorePowerupsDebugMode)
			{
				powerupProbability = 0.75f;
			}
			
			while (wavesTime < levelTime)
			{
				obstacles.Clear();
				// The int Range excludes its upper bound, hence max + 1. When max > min, a row of
				// max size makes the next five rows draw from min to max - 1.
				int obstaclesCount = Random.Range(spawnObstaclesPerRow.min, spawnObstaclesPerRow.max + 1);

				if (spawnObstaclesPerRow.max > spawnObstaclesPerRow.min)
				{
					if (sameCountDelay > 0)
					{
						sameCountDelay--;
						obstaclesCount = Random.Range(spawnObstaclesPerRow.min, spawnObstaclesPerRow.max);
					}
					else if (obstaclesCount == spawnObstaclesPerRow.max)
					{
						sameCountDelay = AllowToNextMaxObstaclesCount;
					}
				}
				
				int powerUpIndex = -1;
				
				if (powerUpDelay <= 0)
				{
					if (Random.Range(0f, 1f) < powerupProbability)
					{
						// This is the powerup's slot within the row. The delay set below skips the
						// chance for the next 2, 1 or 0 rows depending on level, even if no
						// powerup type turns out to be available.
						powerUpIndex = Random.Range(0, obstaclesCount);
						
						if (level < 50)
						{
							powerUpDelay = 2;
						}
						else if (level < 100)
						{
							powerUpDelay = 1;
						}
						else
						{
							powerUpDelay = 0;
						}
					}
				}
				else
				{
					powerUpDelay--;
				}

				PowerUpParams p = null;
				
				if (powerUpIndex >= 0)
				{
					// Passing the previous type keeps the same powerup type from being picked for
					// two powerups in a row.
					p = powerups.GetPowerUpType(level, lastPowerupType);
					
					if (p != null)
					{
						if (p.powerupType == Powerups.PowerupEnumType.Wall)
						{
							powerUpIndex = 0; //set wall always to the first pos
							obstaclesCount = 0; // remove other obstacles, just wall remain
						}
						else if (p.powerupType == Powerups.PowerupEnumType.Bomb)
						{
							obstaclesCount = Mathf.Max(obstaclesCount, 2);
						}
						else if (p.powerupType == Powerups.PowerupEnumType.Skull)
						{
							powerUpIndex = 0;
							obstaclesCount = 0; // remove other obstacles, just skull remain
						}
						
						lastPowerupType = p.powerupType;
					}
					else
					{
						powerUpIndex = -1;
					}
				}

				// The loop runs at least once, so a wall or skull row holds just the powerup and
				// no row ends empty; duplicate picks are discarded and redrawn.
				do
				{
					ObstacleTypeEnum o = availableObstacles[Random.Range(0, availableObstacles.Count)];
					if (obstacles.Count == powerUpIndex)
					{
						o = p.obstacleType;
					}
					if (!obstacles.Contains(o))
					{
						if (obstacles.Count == powerUpIndex)
						{
							PowerUpsCount++;
						}
						else
						{
							ObstaclesCount++;
						}
						obstacles.Add(o);
					}
				} while (obstacles.Count < obstaclesCount);

				// Stored as a copy because the working list is cleared and reused for the next
				// row.
				listOfObstaclesPerRow.Add(new List<ObstacleTypeEnum>(obstacles));

				wavesTime += spawnOnDist;
			}

			ObstacleWavesCount = listOfObstaclesPerRow.Count;
		}
		public bool GetSpawnObstacles(int index, ref List<ObstacleTypeEnum> obstaclesList)
		{
			if (index >= 0 && index < listOfObstaclesPerRow.Count)
			{
				// Hands back the stored list itself, not a copy; an out-of-range index returns
				// false and leaves the argument unchanged.
				obstaclesList = listOfObstaclesPerRow[index];
				return true;
			}

			return false;
		}

		public bool IsObstaclesInRow(int index, ObstacleTypeEnum obstacle)
		{
			if (index >= 0 && index < listOfObstaclesPerRow.Count)
			{
				foreach (ObstacleTypeEnum o in listOfObstaclesPerRow[index])
				{
					if (o == obstacle)
					{
						return true;
					}
				}
			}

			return false;
		}
	}
}
