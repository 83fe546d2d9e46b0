/*
 * Serializable integer range; the Vector2 constructor rounds each part, so (1.6, 2.4) gives min 2
 * and max 2.
 */
using System;
using UnityEngine;

[Serializable]
public struct MinMaxInt {
    public int min;
    public int max;

    public MinMaxInt(int _min, int _max) {
        min = _min;
        max = _max;
    }

    public MinMaxInt(Vector2 vec2) {
        min = Mathf.RoundToInt(vec2.x);
        max = Mathf.RoundToInt(vec2.y);
    }
}
