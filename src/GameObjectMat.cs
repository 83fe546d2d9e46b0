/*
 * Serializable pairing of one material with a list of game objects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public struct GameObjectMat
{
    [HideInInspector] public string matName;
    public Material mat;
    public List<GameObject> objects;
}
