/*
 * Asset describing one plugin: its name, disable define, tag, unique id and reference count, plus
 * three platform lists saying where it is supported, on by default and required.
 */
using PM.Settings;
using System.Collections.Generic;
using UnityEngine;

namespace PM.Settings
{
    [System.Serializable]
    public class PluginDefinition : ScriptableObject
    {
        public string name = "";
        [System.Obsolete("This value is unused")]
        public string path = "";
        public string disableDefine = "";
        public int defaultInitValue = 1;
        public string tag = "";
        public bool isAndroidLibrary = true;

        public int uniqueDefinitionId;
        public int referenceCount;

        /// <summary>
        /// The three lists are independent and start empty; no code here keeps defaultPlatforms or
        /// requiredOnPlatforms within supportedPlatforms.
        /// </summary>
        public List<Platform> supportedPlatforms = new List<Platform>();
        public List<Platform> defaultPlatforms = new List<Platform>();
        public List<Platform> requiredOnPlatforms = new List<Platform>();
    }
}
