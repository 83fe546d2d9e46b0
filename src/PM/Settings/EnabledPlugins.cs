/*
 * A ScriptableObject asset holding one list of PluginConfig entries per platform, along with two
 * boolean build flags and an integer target version that defaults to 27.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PM.Settings
{
    [System.Serializable]
    public class EnabledPlugins : ScriptableObject
    {
        public bool enableMultidex;
        public bool disableBackup;

        /// <summary>
        /// Each per-platform list starts empty rather than null, so code reading a newly created
        /// asset can iterate the lists without null checks.
        /// </summary>
        public List<PluginConfig> iOSPlugins = new List<PluginConfig>();
        public List<PluginConfig> tvOSPlugins = new List<PluginConfig>();
        public List<PluginConfig> androidPlugins = new List<PluginConfig>();
        public List<PluginConfig> amazonPlugins = new List<PluginConfig>();
        public List<PluginConfig> windowsPlugins = new List<PluginConfig>();
        public List<PluginConfig> webplayerPlugins = new List<PluginConfig>();

        public int sdkTargetVersion = 27;
    }

}
