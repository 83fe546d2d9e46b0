/*
 * Serializable popup content for a powerup: title and message ids plus a 3D object.
 */
using Powerups;
using System;
using UnityEngine;

namespace UI.Panels
{
    [Serializable]
    public struct PopupInfo
    {
        public PowerupEnumType powerup;
        public string titleID;
        public string messageID;
        public GameObject obj3D;
    }
}
