/*
 * Connects the game to the PluginManager ad and parameter service. It starts the service, passes
 * on its rewarded-video outcomes through static events, tells it whether the game is in a menu or
 * in play, and shows interstitial ads at remotely set intervals. Awake subscribes to the service's
 * events and to game state changes, and OnDestroy removes the same handlers. Ads are cached again
 * on entering the menu and after any ad ends or fails, so a used ad is requested again straight
 * away.
 */
namespace Bindings
{
    using UnityEngine;

    // Zenmenix stuff.
    public class PluginManagerBinding : MonoBehaviourSingleton<PluginManagerBinding>
    {
        public static event System.Action VideoWatchedEvent;
        public static event System.Action VideoFailedEvent;
        public static event System.Action VideoCanceledEvent;
        public static event System.Action VideoNotAvailableEvent;

        /// <summary>
        /// Call counters for the two interstitial schedules; they live only in this instance, so
        /// they start at zero each time it is created.
        /// </summary>
        private int menuAdsCounter;
        private int endAdsCounter;

        private void OnDestroy()
        {
            PluginManager.VideoWatchedWithSuccessEvent -= PluginManager_VideoWatchedWithSuccessEvent;
            PluginManager.FailWhileWathchingVideoEvent -= PluginManager_FailWhileWathchingVideoEvent;
            PluginManager.VideoWatchingCancelledEvent -= PluginManager_VideoWatchingCancelledEvent;
            PluginManager.EndOfAdEvent -= PluginManager_EndOfAdEvent;
            PluginManager.AdFailEvent -= PluginManager_AdFailEvent;
            if (GameController.Instance != null)
            {
                GameController.Instance.OnGameStateChangedEvent -= GameStateChanged;
            }
            PluginManager.PluginManagerIsReadyEvent -= PluginManagerIsReady;
        }

        private void Awake()
        {
            // Subscribe Video Events.
            PluginManager.VideoWatchedWithSuccessEvent += PluginManager_VideoWatchedWithSuccessEvent;
            PluginManager.FailWhileWathchingVideoEvent += PluginManager_FailWhileWathchingVideoEvent;
            PluginManager.VideoWatchingCancelledEvent += PluginManager_VideoWatchingCancelledEvent;
            PluginManager.EndOfAdEvent += PluginManager_EndOfAdEvent;
            PluginManager.AdFailEvent += PluginManager_AdFailEvent;

            // Start plugin manager.
            PluginManager.StartPluginManager();
            // The ready handler runs at once if the service is already ready and otherwise waits
            // for the event; it removes itself either way, so it runs only once.
            if (PluginManager.IsPluginManagerReady)
            {
                PluginManagerIsReady();
            }
            else
            {
                PluginManager.PluginManagerIsReadyEvent += PluginManagerIsReady;
            }

            // Subscribe game state changed.
            GameController.Instance.OnGameStateChangedEvent += GameStateChanged;
        }

        private void PluginManagerIsReady()
        {
            PluginManager.PluginManagerIsReadyEvent -= PluginManagerIsReady;

            Debug.Log("[ZENMENIX] XML: " + PluginManager.GetLocalParameter("xmlUrl"));
        }

        private void GameStateChanged(GameState fromState, GameState toState, params object[] args)
        {
            // Only GAMEPLAY maps to the game state. Every other listed state counts as menu, and
            // only entering MENU also caches ads. Unlisted states leave the service's state as it
            // was.
            switch (toState)
            {
                case GameState.MENU:
                    PluginManager.SetGameState(PMGameState.Menu);
                    CacheAds();
                    break;
                case GameState.RESCUE:
                    PluginManager.SetGameState(PMGameState.Menu);
                    break;
                case GameState.GAMEPLAY:
                    PluginManager.SetGameState(PMGameState.Game);
                    break;
                case GameState.SETTINGS:
                    PluginManager.SetGameState(PMGameState.Menu);
                    break;
                case GameState.LEVELDONE:
                    PluginManager.SetGameState(PMGameState.Menu);
                    break;
                case GameState.LEVELFAIL:
                    PluginManager.SetGameState(PMGameState.Menu);
                    break;
                default:
                    break;
            }
        }

        #region Events
        private void PluginManager_AdFailEvent()
        {
            CacheAds();
        }
       
        private void PluginManager_EndOfAdEvent()
        {
            CacheAds();
        }

        private void PluginManager_VideoWatchingCancelledEvent()
        {
            if (VideoCanceledEvent != null)
            {
                VideoCanceledEvent();
            }
        }

        private void PluginManager_FailWhileWathchingVideoEvent()
        {
            if (VideoFailedEvent != null)
            {
                VideoFailedEvent();
            }
        }

        /// <summary>
        /// The integer the service passes is dropped; listeners only learn that the video finished.
        /// </summary>
        private void PluginManager_VideoWatchedWithSuccessEvent(int obj)
        {
            if (VideoWatchedEvent != null)
            {
                VideoWatchedEvent();
            }
        }
        #endregion
        #region Functions

        public void TryShowVideo()
        {
            // Listeners of VideoNotAvailableEvent hear about a missing ad straight away, while a
            // shown video reports back later through the watched, failed or cancelled events.
            if (PluginManager.IsAnyVideoAdAvaileable("GAME"))
            {
                PluginManager.ShowVideoForCoin("GAME");
            }
            else
            {
                if (VideoNotAvailableEvent != null)
                {
                    VideoNotAvailableEvent();
                }
            }
        }

        public void CacheAds()
        {
            PluginManager.CacheAdWithVariant("GAME");
            PluginManager.CacheAdWithVariant("MENU");

            PluginManager.IsAnyVideoAdAvaileable("GAME");
        }

        public void TryShowInterstitialOnMenu()
        {
            // The interval comes from remote settings; a missing, unparsable or non-positive value
            // turns menu interstitials off.
            int remoteParam = RemoteParameterBinding.GetRemoteParameter(RemoteKeyName.GAME_ADS_INTERVAL_MENU, -1);
            if (remoteParam <= 0)
            {
                return;
            }

            Debug.LogError("TryShowInterstitialOnMenu " + (menuAdsCounter + 1) + " interval: " + remoteParam);

            // The counter is raised before the test. With an interval of 3, calls one and two show
            // nothing, and the third shows the MENU ad and sets the counter back to zero.
            if (++menuAdsCounter % remoteParam == 0)
            {
                menuAdsCounter = 0;
                PluginManager.ShowCachedAdWithVariant("MENU");
            }
        }

        public void TryShowInterstitialOnGameEnd()
        {
            // Same scheme as the menu, with its own counter and interval key, but it shows the
            // GAME variant.
            int remoteParam = RemoteParameterBinding.GetRemoteParameter(RemoteKeyName.GAME_ADS_INTERVAL_ENDGAME, -1);
            if (remoteParam <= 0)
            {
                return;
            }

            Debug.LogError("TryShowInterstitialOnGameEnd " + (endAdsCounter + 1) + " interval: " + remoteParam);

            if (++endAdsCounter % remoteParam == 0)
            {
                endAdsCounter = 0;
                PluginManager.ShowCachedAdWithVariant("GAME");
            }
        }
        #endregion
    }
}
