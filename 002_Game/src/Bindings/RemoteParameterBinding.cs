namespace Bindings
{
    using UnityEngine;

    // Zenmenix game settings binding.
    public class RemoteParameterBinding
    {
        /// <summary>
        /// Remote settings come as strings. A missing or unparsable value gives defaultValue,
        /// because TryParse overwrites the out value with default(T).
        /// </summary>
        public static bool GetRemoteParameter(RemoteKeyName key, bool defaultValue)
        {
            bool value = defaultValue;
            if (!bool.TryParse(PluginManager.GetParameter(key.ToString()), out value))
            {
                value = defaultValue;
            }
            return value;
        }

        public static int GetRemoteParameter(RemoteKeyName key, int defaultValue)
        {
            int value = defaultValue;
            if (!int.TryParse(PluginManager.GetParameter(key.ToString()), out value))
            {
                value = defaultValue;
            }
            return value;
        }

        /// <summary>
        /// Parsing uses the current culture, so the decimal separator depends on the device locale.
        /// </summary>
        public static float GetRemoteParameter(RemoteKeyName key, float defaultValue)
        {
            float value = defaultValue;
            if (!float.TryParse(PluginManager.GetParameter(key.ToString()), out value))
            {
                value = defaultValue;
            }
            return value;
        }
    }
}
