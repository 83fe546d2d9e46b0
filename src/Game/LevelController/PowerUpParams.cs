/*
 * Configures one powerup type: its obstacle type, its unlock level (compared with the zero-based
 * level + 1), its spawn weight and a per-level use limit. A limit of -1 or less means unlimited,
 * and 0 means the powerup is never used.
 */
using Obstacles;
using Powerups;
using UnityEngine;

namespace Game.LevelController
{
	[System.Serializable]
	public class PowerUpParams
	{
		public PowerupEnumType powerupType;
		public ObstacleTypeEnum obstacleType;

		public int availableFromLevel;

		[Range(0,1)]
		public float chanceToSpawn;
		
		//only for calc
		public float percentageRange;

		public int countPerLevel = -1;
		private int usedCounter;

		public bool IsUnlocked(int level)
		{
			return (level >= availableFromLevel - 1);
		}

		public bool IsUnlockedNow(int level)
		{
			return (level == availableFromLevel - 1); 
		}

		public void ResetUsedCounter()
		{
			usedCounter = 0;
		}

		public void IncreaseUsedCounter()
		{
			if (countPerLevel > 0)
			{
				usedCounter++;
			}
		}
		
		public bool CanUse
		{
			get
			{
				return (countPerLevel <= -1 || usedCounter < countPerLevel);
			}
		}
	}
}
