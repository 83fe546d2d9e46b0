// Stand-in for the publisher's plugin manager (ads, remote parameters, reminders, push, game state).
// Nothing is served from outside: remote parameters come from the key=value file named by the
// GAME_REMOTE_PARAMS setting, and an ad shows only after the game cached it.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public enum PMGameState {
    Menu,
    Game
}

public static class PluginManager {
    public static event Action<int> VideoWatchedWithSuccessEvent;
    public static event Action FailWhileWathchingVideoEvent;
    public static event Action VideoWatchingCancelledEvent;
    public static event Action EndOfAdEvent;
    public static event Action AdFailEvent;
    public static event Action PluginManagerIsReadyEvent;

    private static readonly Dictionary<string, string> parameters = new Dictionary<string, string>();
    private static readonly HashSet<string> cachedVariants = new HashSet<string>();

    public static bool IsPluginManagerReady { get; private set; }
    public static PMGameState GameState { get; private set; }
    public static bool IsPushRegistered { get; private set; }
    public static List<KeyValuePair<string, DateTime>> ScheduledNotifications { get; } = new List<KeyValuePair<string, DateTime>>();

    /// <summary>
    /// Reads the parameters file again and reports ready on the next frame, as a real fetch would.
    /// </summary>
    public static void StartPluginManager() {
        parameters.Clear();
        string path = Environment.GetEnvironmentVariable("GAME_REMOTE_PARAMS");
        if (!string.IsNullOrEmpty(path) && File.Exists(path)) {
            foreach (string line in File.ReadAllLines(path)) {
                int eq = line.IndexOf('=');
                if (eq > 0 && !line.TrimStart().StartsWith("#")) {
                    parameters[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                }
            }
        }
        Log("started, " + parameters.Count + " remote parameters");
        if (!IsPluginManagerReady) {
            new GameObject("PluginManagerStart").AddComponent<ReadyReporter>();
        }
    }

    public static string GetParameter(string key) {
        string value;
        return parameters.TryGetValue(key, out value) ? value : null;
    }

    public static string GetLocalParameter(string key) {
        return GetParameter(key);
    }

    public static void SetGameState(PMGameState state) {
        GameState = state;
        Log("game state " + state);
    }

    public static void CacheAdWithVariant(string variant) {
        cachedVariants.Add(variant);
        Log("ad cached: " + variant);
    }

    public static bool IsAnyVideoAdAvaileable(string variant) {
        return cachedVariants.Contains(variant);
    }

    public static void ShowVideoForCoin(string variant) {
        if (cachedVariants.Remove(variant)) {
            Log("video shown: " + variant);
            VideoWatchedWithSuccessEvent?.Invoke(0);
        }
        else {
            Log("video failed, none cached: " + variant);
            FailWhileWathchingVideoEvent?.Invoke();
        }
    }

    /// <summary>
    /// An interstitial uses up the ad cached for its variant.
    /// </summary>
    public static void ShowCachedAdWithVariant(string variant) {
        if (cachedVariants.Remove(variant)) {
            Log("interstitial shown: " + variant);
            EndOfAdEvent?.Invoke();
        }
        else {
            Log("interstitial failed, none cached: " + variant);
            AdFailEvent?.Invoke();
        }
    }

    public static void RegisterPush() {
        IsPushRegistered = true;
        Log("push registered");
    }

    public static void ScheduleGameNotification(string message, DateTime date) {
        ScheduledNotifications.Add(new KeyValuePair<string, DateTime>(message, date));
        Log("reminder scheduled for " + date.ToString("yyyy-MM-dd HH:mm") + ": " + message);
    }

    public static void ClearGameNotifications() {
        ScheduledNotifications.Clear();
        Log("reminders cleared");
    }

    private static void Log(string message) {
        Debug.Log("[PluginManager] " + message);
    }

    private class ReadyReporter : MonoBehaviour {
        private void Update() {
            IsPluginManagerReady = true;
            Log("ready");
            Destroy(gameObject);
            PluginManagerIsReadyEvent?.Invoke();
        }
    }
}
