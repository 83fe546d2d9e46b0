/*
 * Serializable per-shot bow settings, edited in the inspector except the hidden force multiplier.
 */
using System;
using UnityEngine;

namespace Bow
{
    [Serializable]
    public struct ShotParams
    {
        public float sensitivity;
        public float arrowSpeed;
        public int durability;
        [HideInInspector] public float forceMultiplier_0_1;
    }
}
