/*
 * Serializable per-level tuning values; the inspector shows powerupProbability as a slider limited
 * to -0.5 through 0.75.
 */
using System;
using UnityEngine;

namespace Game.LevelController
{
    [Serializable]
    public struct LevelParamsConfig
    {
        public float levelTime;
        public float obstacleMoveSpeed;
        public float spawnRatioDist;
        public Vector2 spawnObstaclesPerRow;
        [Range(-0.5f, 0.75f)] public float powerupProbability;
    }
}
