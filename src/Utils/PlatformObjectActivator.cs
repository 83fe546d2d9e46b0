using System.Collections.Generic;
using System.Linq;
using UnityEngine;


namespace Utils {
    public class PlatformObjectActivator : MonoBehaviour {
        public List<DevicePlatform> activeOnPlatforms = new List<DevicePlatform>
            {DevicePlatform.iOS};

        private void Awake() {
            var currentPlatform =
#if UNITY_IOS
            DevicePlatform.iOS;
#else
                DevicePlatform.Android;
#endif

            gameObject.SetActive(activeOnPlatforms.Contains(currentPlatform));
        }
    }
}
