/*
 * Picks a powerup for a row by weighted random choice among configured entries that are unlocked
 * for the level, under their use limit, listed in ObstacleController's available powerups and not
 * the excluded type. The picked entry's use counter goes up, and LevelParams resets all counters
 * before it builds a level.
 */
using System;
using System.Collections.Generic;
using Obstacles;
using Powerups;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Game.LevelController
{
	[System.Serializable]
	public class PowerupContainer
	{
		[SerializeField]
		private List<PowerUpParams> powerupParams;

		private List<PowerupEnumType> avaiablePowerups = new List<PowerupEnumType>();

		private List<PowerUpParams> levelPowerups = new List<PowerUpParams>();

		public List<PowerUpParams> PowerupParams
		{
			get { return powerupParams; }
		}

		public void ResetPowerupsUsedCounters()
		{
			foreach (PowerUpParams p in powerupParams)
			{
				p.ResetUsedCounter();
			}
		}

		private float range;
		private float rand;
		
		public PowerUpParams GetPowerUpType(int level, PowerupEnumType except = PowerupEnumType.None)
		{
			avaiablePowerups = ObstacleController.Instance.AvailablePowerups;
			
			levelPowerups.Clear();

			foreach (PowerUpParams p in powerupParams)
			{
				if (p.IsUnlocked(level))
				{
					if (p.CanUse)
					{
						if (avaiablePowerups.Contains(p.powerupType))
						{
							if (p.powerupType != except)
							{
								levelPowerups.Add(p);
							}

						}
						else
						{
							continue;
						}

					}
					else
					{
						continue;
					}
				}
				else
				{
					continue;
				}
			}

			levelPowerups.Sort(delegate(PowerUpParams x, PowerUpParams y) {
				return x.chanceToSpawn.CompareTo(y.chanceToSpawn);
			});

			// Entries are sorted by chance and given cumulative bounds; for example, chances 0.1
			// and 0.3 give bounds 0.1 and 0.4, so a draw of 0.25 picks the second entry.
			for (int i = 0; i < levelPowerups.Count; i++)
			{
				if (i == 0)
				{
					range = levelPowerups[i].chanceToSpawn;
					levelPowerups[i].percentageRange = levelPowerups[i].chanceToSpawn;
				}
				else
				{
					range += levelPowerups[i].chanceToSpawn;
					levelPowerups[i].percentageRange = levelPowerups[i - 1].percentageRange + levelPowerups[i].chanceToSpawn;
				}
			}

			rand = Random.Range(0f, range);

			foreach (PowerUpParams p in levelPowerups)
			{
				if (rand < p.percentageRange)
				{
					p.IncreaseUsedCounter();
					return p;
				}
			}

			// Reached when no entry qualifies or when all chances are zero.
			return null;
		}
	}
}
