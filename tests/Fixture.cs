// Shared test base: resets the engine stand-in and the game's statics, loads scenes, feeds input, reads fields.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Game.Arrows;
using Game.LevelController;
using Obstacles;
using TapjoyUnity.Internal;
using UnityEngine;
using static UnityEngine.EngineHost;
using static GameState;
using Flight = Game.Arrows.ArrowStateEnum;
using Sfx = Sound.GuiSoundTypeEnum;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class GameTest : IDisposable {
    const BindingFlags All = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
    static readonly string[] Settings = { "GAME_PREFS_FILE", "GAME_REMOTE_PARAMS", "GAME_MEMORY_MB", "GAME_DEVICE_MODEL", "GAME_DEVICE_NAME" };
    readonly TextWriter stdout = Console.Out;
    protected readonly StringWriter Log = new StringWriter();
    readonly string tmp = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

    protected GameTest() {
        foreach (var s in Settings) Environment.SetEnvironmentVariable(s, null);
        Console.SetOut(Log);
        NewRun();
    }

    /// <summary>As if the game were started again: engine and statics reset; settings (and a prefs file) stay.</summary>
    protected static void NewRun() {
        EngineHost.Reset();
        ResetStatics();
    }

    public void Dispose() {
        EngineHost.Reset();
        Console.SetOut(stdout);
        foreach (var s in Settings) Environment.SetEnvironmentVariable(s, null);
        if (Directory.Exists(tmp)) Directory.Delete(tmp, true);
        // The engine stand-in logs exceptions thrown inside messages instead of letting them out.
        var thrown = Regex.Match(Log.ToString(), @"Error: \w+Exception: .*");
        Assert.False(thrown.Success, "exception inside the game: " + thrown.Value);
    }

    /// <summary>Clears what the game keeps in statics: events, instances, flags (not TapjoyUnityInit's once-per-run flag).</summary>
    static void ResetStatics() {
        var types = typeof(GameController).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters && t != typeof(TapjoyUnityInit)).ToList();
        types.AddRange(types.Where(t => t.BaseType?.IsGenericType == true && t.BaseType.GetGenericTypeDefinition() == typeof(MonoBehaviourSingleton<>)).Select(t => t.BaseType).ToList());
        types.Add(typeof(PluginManager));
        foreach (var t in types)
            foreach (var f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                if (f.IsLiteral || f.IsInitOnly && t != typeof(PluginManager)) continue;
                var ft = f.FieldType;
                if (typeof(Delegate).IsAssignableFrom(ft) || typeof(UnityEngine.Object).IsAssignableFrom(ft) || ft == typeof(bool)) f.SetValue(null, ft == typeof(bool) ? false : null);
                else if (f.IsInitOnly) ft.GetMethod("Clear")?.Invoke(f.GetValue(null), null);
            }
        Set(typeof(GameObjectUtils), "mainSceneID", -1);
        Set(typeof(ComboCounter), "combo", 0);
        ((System.Collections.IList)typeof(PluginManager).GetProperty("ScheduledNotifications").GetValue(null)).Clear();
        DG.Tweening.DOTween.defaultAutoPlay = DG.Tweening.AutoPlay.All;
    }

    // ---- reflection ----

    static FieldInfo FieldOf(Type t, string name) {
        for (; t != null; t = t.BaseType) {
            var f = t.GetField(name, All | BindingFlags.DeclaredOnly) ?? t.GetField("<" + name + ">k__BackingField", All | BindingFlags.DeclaredOnly);
            if (f != null) return f;
        }
        throw new MissingFieldException(name);
    }
    protected static T Get<T>(object o, string name) => (T)FieldOf(o as Type ?? o.GetType(), name).GetValue(o is Type ? null : o);
    protected static void Set(object o, string name, object value) => FieldOf(o as Type ?? o.GetType(), name).SetValue(o is Type ? null : o, value);
    protected static object Call(object o, string name, params object[] args) =>
        (o as Type ?? o.GetType()).GetMethods(All).First(m => m.Name == name && m.GetParameters().Length == args.Length).Invoke(o is Type ? null : o, args);

    protected static void AssertNear(Vector3 expected, Vector3 actual, float tolerance = 0.05f) =>
        Assert.True(Vector3.Distance(expected, actual) <= tolerance, $"expected {expected}, got {actual}");

    // ---- settings ----

    /// <summary>Writes a key=value file and names it in the setting; the file goes away after the test.</summary>
    protected string SettingFile(string setting, params string[] lines) {
        Directory.CreateDirectory(tmp);
        string path = Path.Combine(tmp, setting);
        File.WriteAllLines(path, lines);
        Environment.SetEnvironmentVariable(setting, path);
        return path;
    }

    // ---- the game scene ----

    /// <summary>Loads the example's game scene and runs its first frame (Starts; the plugin manager reports ready).</summary>
    protected static void LoadGame() {
        GameScene.Load();
        Frames(1);
    }

    /// <summary>Loads the game scene with the saved level set to the given (0-based) level.</summary>
    protected static void LoadGameAt(int level) {
        PlayerPrefs.SetInt("LevelIndexData", level);
        LoadGame();
    }

    protected static GameController Game => GameController.Instance;
    protected static LevelController Levels => LevelController.Instance;
    protected static GameState Now => Game.CurrentGameState;
    protected static void Speed(float speed) => Levels.CurrentLevelParams.obstacleSpeed = speed;
    protected static string TextOf(string name) => Find<Text>(name).text;

    /// <summary>Replaces the prepared level's waves, as level data would give them.</summary>
    protected static void Waves(params ObstacleTypeEnum[][] rows) {
        var level = Levels.CurrentLevelParams;
        Set(level, "listOfObstaclesPerRow", rows.Select(r => r.ToList()).ToList());
        Set(level, "ObstacleWavesCount", rows.Length);
        Set(Levels, "ObstaclesCount", rows.SelectMany(r => r).Count(t => (int)t < (int)ObstacleTypeEnum.Star || t == ObstacleTypeEnum.HorixontalMove));
    }

    /// <summary>Starts level 4 (no tutorial) with the given waves; a new wave comes only once the field is clear.</summary>
    protected static void PlayWaves(params ObstacleTypeEnum[][] rows) {
        LoadGameAt(3);
        Click("Play");
        Waves(rows);
        Levels.CurrentLevelParams.spawnOnDist = 1000;
        Frames(30);
    }

    protected static ObstacleScript Spawned(ObstacleTypeEnum type) {
        RunUntil(() => OnField().Any(o => o.ObstacleType == type && o.ObstacleState == ObstacleStateEnum.Spawned), 600, type + " on the field");
        return OnField().First(o => o.ObstacleType == type);
    }

    /// <summary>Once the bow is shown, a tap on it with no drag: ends the tutorial hand and shoots nothing.</summary>
    protected static void Tap() {
        Frames(30);
        PointerDown(Pixel(BowAt));
        Frames(1);
        PointerUp();
        Frames(1);
    }

    /// <summary>Shoots at a moving obstacle: its velocity is measured over a frame and the shot aimed where the
    /// arrow's point will meet it (the bow is drawn for 42 frames, the arrow flies 15 units a second).</summary>
    protected static void ShootAtMoving(ObstacleScript o) {
        Vector3 from = o.Trans.position;
        Frames(1);
        Vector3 velocity = (o.Trans.position - from) * 60, target = o.Trans.position + velocity * 0.72f;
        for (int i = 0; i < 5; i++) target = o.Trans.position + velocity * (0.72f + Mathf.Max(0, Vector3.Distance(target, BowAt) - 2.2f) / 15);
        ShootAt(target);
    }

    /// <summary>Shoots at the lowest obstacle on the field until the game leaves GAMEPLAY.</summary>
    protected static void ClearLevel(int maxFrames = 6000) {
        int start = Time.frameCount;
        while (Now == GAMEPLAY) {
            Assert.True(Time.frameCount - start < maxFrames, "level not cleared");
            var low = OnField().Where(o => o.ObstacleState == ObstacleStateEnum.Spawned).OrderBy(o => o.Trans.position.y).FirstOrDefault();
            if (low == null || low.Trans.position.y > 6.5f) Frames(10);
            else {
                ShootAtMoving(low);
                RunUntil(() => Arrows(Flight.Shoted).Length == 0, 120, "arrow flight");
            }
        }
    }

    protected static GameObject Named(string name) => GameScene.Named[name];

    /// <summary>Clicks a button (or toggle) as the player would: only when it is on screen and interactable.</summary>
    protected static void Click(string name) {
        var go = Named(name);
        Assert.True(go.activeInHierarchy && go.GetComponent<Selectable>().IsInteractable(), name + " cannot be clicked now");
        go.GetComponent<IPointerClickHandler>().OnPointerClick(new PointerEventData(null));
    }

    protected static T[] InScene<T>() =>
        UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects().SelectMany(r => r.GetComponentsInChildren<T>(true)).ToArray();

    protected static T Find<T>(string name) where T : Component => InScene<T>().First(c => c.name == name);

    protected static bool Showing(string panel) => GameScene.Panels.Single(p => p.name == panel).GetComponent<UI.UiPanelAnim>().IsShowed;

    protected static bool Shown(string panel) => GameScene.Panels.Single(p => p.name == panel).activeInHierarchy;

    protected static Vector2 Pixel(Vector3 world) => Camera.main.WorldToScreenPoint(world);

    /// <summary>Press at a point, drag to another, hold there, release: the bow aims away from the drag.</summary>
    protected static void Drag(Vector3 from, Vector3 to, int holdFrames = 40) {
        PointerDown(Pixel(from));
        Frames(1);
        PointerMove(Pixel(to));
        Frames(holdFrames);
        PointerUp();
        Frames(1);
    }

    protected static readonly Vector3 BowAt = new Vector3(0, -5, 0);

    /// <summary>Shoots from the bow at a world point: drags from the bow the opposite way, full tension.</summary>
    protected static void ShootAt(Vector3 target) => Drag(BowAt, BowAt - (target - BowAt).normalized * 2f);

    /// <summary>An arrow's hit on the obstacle (or a blast's, when from a power-up).</summary>
    protected static void Hit(ObstacleScript o, Powerups.PowerupEnumType from = Powerups.PowerupEnumType.None) =>
        o.Hitted(o.Trans.position, new Vector3(0, 1, 0), 1, from);

    protected static ArrowScript[] Arrows(ArrowStateEnum state) => InScene<ArrowScript>().Where(a => a.ArrowState == state && a.name.StartsWith("Arrow_")).ToArray();

    protected static ObstacleScript[] OnField() => InScene<ObstacleScript>().Where(o => o.ObstacleState != ObstacleStateEnum.Unused).ToArray();

    protected static void Frames(int count, float dt = EngineHost.DefaultDeltaTime) => EngineHost.RunFrames(count, dt);

    /// <summary>Runs frames until the condition holds; fails after the limit.</summary>
    protected static void RunUntil(Func<bool> condition, int maxFrames = 3000, string what = "condition") {
        for (int i = 0; i < maxFrames; i++) {
            if (condition()) return;
            Frames(1);
        }
        Assert.True(condition(), what + " not reached in " + maxFrames + " frames");
    }
}
