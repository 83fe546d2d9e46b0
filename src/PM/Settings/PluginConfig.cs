/*
 * Per-platform entry for one plugin: it links a PluginDefinition and stores a name and id
 * alongside it, plus enabled, required and staged-removal flags.
 */
namespace PM.Settings
{
    [System.Serializable]
    public class PluginConfig
    {
        public PluginDefinition pluginDefinition;
        public bool isEnabled;
        public string cachedName;
        public string tag;
        public bool isRequired;
        public int cachedPluginId;
        public bool stagedToRemove;
        /// <summary>
        /// Defaults to 3, unlike the PluginDefinition default of 1.
        /// </summary>
        public int defaultInitValue = 3;
    }
}
