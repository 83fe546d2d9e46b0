/*
 * Reads remote settings by the name of their RemoteKeyName value and parses them as bool, int or
 * float. Whenever the text does not parse, the caller's default is returned instead.
 */
namespace Bindings
{
    using UnityEngine;
    using System.Globalization;

    // Zenmenix game settings binding.
    public class RemoteParameterBinding
    {
        public static bool GetRemoteParameter(RemoteKeyName key, bool defaultValue)
        {
            bool value = defaultValue;
            if (!bool.TryParse(PluginManager.GetParameter(key.ToString()), out value))
            {
                // TryParse leaves false in value on failure, so the default is written back; text
                // such as "1" or "yes" is not a bool and yields the default.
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
        /// Remote values use a dot decimal, whatever the device's locale.
        /// </summary>
        public static float GetRemoteParameter(RemoteKeyName key, float defaultValue)
        {
            float value = defaultValue;
            // Thousands separators are accepted too, so "1,000.5" reads as 1000.5.
            if (!float.TryParse(PluginManager.GetParameter(key.ToString()), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value))
            {
                value = defaultValue;
            }
            return value;
        }
    }
}
