// The rules, branches and error paths the game rests on, related cases grouped.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Bindings;
using Game.Arrows;
using Game.LevelController;
using Obstacles;
using Kind = Obstacles.ObstacleTypeEnum;
using State = Obstacles.ObstacleStateEnum;
using Powerups;
using Quality;
using Sound;
using UI.Panels;
using UnityEngine;
using static UnityEngine.EngineHost;
using static GameState;
using Flight = Game.Arrows.ArrowStateEnum;
using Sfx = Sound.GuiSoundTypeEnum;
using UnityEngine.UI;
using Xunit;
using Random = UnityEngine.Random;

public class RuleTests : GameTest {
    /// <summary>
    /// Builds the parameters for one level by calling GenerateParamsForLevel on Levels by name,
    /// with false as its last argument, and wraps the result with the shared power-up container
    /// data.
    /// </summary>
    static LevelParams Generate(int level) =>
        new LevelParams(level, (LevelParamsConfig)Call(Levels, "GenerateParamsForLevel", level, false), Levels.PowerupContainerData);

    /// <summary>
    /// Collects every spawn row. GetSpawnObstacles fills the list passed by ref and returns false
    /// once the index runs past the last row, which ends the loop.
    /// </summary>
    static List<List<ObstacleTypeEnum>> Rows(LevelParams level) {
        var rows = new List<List<ObstacleTypeEnum>>();
        var row = new List<ObstacleTypeEnum>();
        // Each row is copied with ToList, so rows already collected keep their contents even if
        // the next call fills the same list object again.
        for (int i = 0; level.GetSpawnObstacles(i, ref row); i++) rows.Add(row.ToList());
        return rows;
    }

    /// <summary>
    /// countPerLevel defaults to -1. The choice test gives this value to types whose picks it
    /// expects to follow their chance, with no fixed count.
    /// </summary>
    static PowerUpParams Power(PowerupEnumType type, int from, float chance, int count = -1) =>
        new PowerUpParams { powerupType = type, availableFromLevel = from, chanceToSpawn = chance, countPerLevel = count };

    /// <summary>A pooled obstacle of the type, put on the field as a spawned one.</summary>
    static ObstacleScript Place(ObstacleTypeEnum type, float x = 0, float y = 5) {
        var o = ObstacleController.Instance.GetUnusedObstacle(type);
        o.Spawn(ObstacleController.Instance.obstaclsSpawnCountainer, new Vector3(x, y, 0), Color.red);
        // The state and colliders are set by hand so that Hit calls made in the same frame act on
        // the obstacle and its state can be checked at once.
        o.ObstacleState = State.Spawned;
        Call(o, "SetColliders", true);
        return o;
    }

    /// <summary>
    /// Checks that generation is repeatable per level and that every row obeys the spawn rules for
    /// levels 0 to 60, with and without the debug power-up flag. It then checks fixed values at
    /// levels 0, 12 and 100, and how the power-up probability reacts to its step and its base.
    /// </summary>
    [Fact]
    public void LevelGeneration_SameLevelSameWavesStepsClampedAndRowRulesHold() {
        LoadGame();
        var seven = Rows(Generate(7));
        // Drawing a random number and generating level 8 in between moves the global Random
        // sequence on. Getting the same rows back shows that level 7 does not depend on that
        // sequence.
        Random.Range(0, 1000);
        Generate(8);
        Assert.Equal(seven, Rows(Generate(7)));

        int powerups = 0;
        for (int level = 0; level <= 120; level++) {
            // The second pass, levels 61 to 120, repeats levels 0 to 60 through the modulo, this
            // time with MorePowerupsDebugMode on.
            GameController.MorePowerupsDebugMode = level > 60;
            var p = Generate(level % 61);
            var rows = Rows(p);
            int max = Get<MinMaxInt>(p, "spawnObstaclesPerRow").max, min = Get<MinMaxInt>(p, "spawnObstaclesPerRow").min;
            // Every obstacle and power-up of the level lands in exactly one row.
            Assert.Equal(p.ObstaclesCount + p.PowerUpsCount, rows.Sum(r => r.Count));
            powerups += p.PowerUpsCount;
            for (int i = 0; i < rows.Count; i++) {
                var row = rows[i];
                // No type appears twice in the same row.
                Assert.Equal(row.Count, row.Distinct().Count());
                // A Wall or Skull takes a row alone. A row with a Bomb holds at least 2, even when
                // max is 1. Any other row holds between min and max.
                if (row.Contains(Kind.Wall) || row.Contains(Kind.Skull)) Assert.Single(row);
                else if (row.Contains(Kind.Bomb)) Assert.InRange(row.Count, 2, Math.Max(2, max));
                else Assert.InRange(row.Count, min, max);
                // After a full row without a Bomb, the next five rows must stay short of max
                // unless they hold a Bomb. When min equals max every row is full, so the rule is
                // skipped.
                if (max > min && row.Count == max && !row.Contains(Kind.Bomb))
                    for (int j = i + 1; j <= i + 5 && j < rows.Count; j++)
                        Assert.True(rows[j].Count < max || rows[j].Contains(Kind.Bomb), $"level {level}: full rows {i} and {j}");
            }
        }
        // Across the 121 generations, at least 21 power-ups must be drawn.
        Assert.True(powerups > 20);
        // The flag is cleared before the exact checks, because the loop left it on.
        GameController.MorePowerupsDebugMode = false;
        var first = Generate(0);
        // Level 0 starts from level time 6, obstacle speed 1.2, spawn distance 2 and three waves.
        Assert.Equal((6f, 1.2f, 2f, 3), (first.levelTime, first.obstacleSpeed, first.spawnOnDist, first.ObstacleWavesCount));
        var twelve = Generate(12);
        // The values are rounded to four places so that float rounding in their calculation cannot
        // break the exact comparison.
        Assert.Equal(new[] { 30f, 2.16f, 1.76f }, new[] { twelve.levelTime, twelve.obstacleSpeed, twelve.spawnOnDist }.Select(v => (float)Math.Round(v, 4)));
        Assert.Equal((2, 4), (Get<MinMaxInt>(twelve, "spawnObstaclesPerRow").min, Get<MinMaxInt>(twelve, "spawnObstaclesPerRow").max));
        var far = Generate(100);
        // At level 100 each value has stopped at its limit: time 40, speed 3.5, spawn distance 1.2
        // and power-up probability 0.4, with rows of 3 to 5 obstacles.
        Assert.Equal((40f, 3.5f, 1.2f, 0.4f), (far.levelTime, far.obstacleSpeed, far.spawnOnDist, Get<float>(far, "powerupProbability")));
        Assert.Equal((3, 5), (Get<MinMaxInt>(far, "spawnObstaclesPerRow").min, Get<MinMaxInt>(far, "spawnObstaclesPerRow").max));
        var steps = Get<LevelParamsConfig>(Levels, "paramsPerLevel");
        // Even with a negative power-up step, level 10 still yields a probability of 0.4.
        steps.powerupProbability = -0.02f;
        Set(Levels, "paramsPerLevel", steps);
        Assert.Equal(0.4f, Get<float>(Generate(10), "powerupProbability"), 3);
        // With the step at zero and a base of 0.9, level 100 keeps 0.9. So the 0.4 seen at level
        // 100 under the default settings is not a ceiling for every base.
        steps.powerupProbability = 0;
        Set(Levels, "paramsPerLevel", steps);
        var basic = Get<LevelParamsConfig>(Levels, "basicLevelParams");
        basic.powerupProbability = 0.9f;
        Set(Levels, "basicLevelParams", basic);
        Assert.Equal(0.9f, Get<float>(Generate(100), "powerupProbability"), 3);

    }

    /// <summary>
    /// Summed over levels 3 to 12, turning MorePowerups on must give more than one and a half times
    /// the normal power-up count. Turning it off must restore the normal count exactly, which also
    /// shows the counts are repeatable.
    /// </summary>
    [Fact]
    public void LevelGeneration_MorePowerupsToggleRaisesTheOdds() {
        LoadGame();
        int Count() => Enumerable.Range(3, 10).Sum(l => Generate(l).PowerUpsCount);
        int normal = Count();
        Game.MorePowerups(true);
        int more = Count();
        Game.MorePowerups(false);
        Assert.True(more > normal * 1.5, $"{normal} power-ups normally, {more} with the toggle");
        Assert.Equal(normal, Count());
    }

    /// <summary>
    /// Picks must respect unlock level, the available list, per-level counts, chance weights and
    /// the excluded last type. At argument 3 the picks follow the chances 0.1, 0.3 and 0.6, which
    /// only holds if Electric and the zero-count Skull are never drawn.
    /// </summary>
    [Fact]
    public void PowerupChoice_OnlyUnlockedAllowedAvailableAndNotTheLastTypeWeightedByChance() {
        LoadGame();
        var container = new PowerupContainer();
        Set(container, "powerupParams", new List<PowerUpParams> {
            Power(PowerupEnumType.TrippleArrows, 2, 0.1f), Power(PowerupEnumType.Fire, 2, 0.3f), Power(PowerupEnumType.Star, 2, 0.6f),
            Power(PowerupEnumType.Bomb, 5, 1f, 2), Power(PowerupEnumType.Skull, 2, 1f, 0), Power(PowerupEnumType.Electric, 2, 1f) });
        // Electric keeps a chance of 1 but is removed from the controller's available list, and
        // the rates below expect it never to be picked.
        ObstacleController.Instance.AvailablePowerups.Remove(PowerupEnumType.Electric);
        Random.InitState(1);
        // At argument 0 no type in the list is unlocked yet, so the result is null.
        Assert.Null(container.GetPowerUpType(0));

        var picks = Enumerable.Range(0, 3000).Select(_ => container.GetPowerUpType(3).powerupType).ToList();
        Assert.Equal(0.1, picks.Count(p => p == PowerupEnumType.TrippleArrows) / 3000.0, 1);
        Assert.Equal(0.3, picks.Count(p => p == PowerupEnumType.Fire) / 3000.0, 1);
        Assert.Equal(0.6, picks.Count(p => p == PowerupEnumType.Star) / 3000.0, 1);
        // Passing Star as the type to avoid keeps it out of 200 picks in a row.
        Assert.DoesNotContain(PowerupEnumType.Star, Enumerable.Range(0, 200).Select(_ => container.GetPowerUpType(3, PowerupEnumType.Star).powerupType));

        // At argument 4, Bomb appears exactly twice in 200 picks, matching its countPerLevel.
        // ResetPowerupsUsedCounters then allows exactly two more.
        var withBomb = Enumerable.Range(0, 200).Select(_ => container.GetPowerUpType(4).powerupType).ToList();
        Assert.Equal(2, withBomb.Count(p => p == PowerupEnumType.Bomb));
        container.ResetPowerupsUsedCounters();
        Assert.Equal(2, Enumerable.Range(0, 200).Count(_ => container.GetPowerUpType(4).powerupType == PowerupEnumType.Bomb));
    }

    /// <summary>
    /// SetGameState stores the state it leaves as LastGameState. SetGameStateFromBack returns to
    /// that state and clears it. SetLastGameState with nothing stored lands in MENU, and entering
    /// MENU clears the stored state. The collected event list shows which calls raise a change.
    /// </summary>
    [Fact]
    public void GameStateHistory_StatesMoveToTheTopMenuClearsAndBackGoesToThePreviousOne() {
        LoadGame();
        var seen = new List<string>();
        Game.OnGameStateChangedEvent += (from, to, args) => seen.Add(from + ">" + to);
        Game.SetGameState(GAMEPLAY);
        Game.SetGameState(RESCUE);
        Game.SetGameState(GAMEPLAY);
        Assert.Equal(RESCUE, Game.LastGameState);
        Game.SetGameStateFromBack();
        // Going back moves to RESCUE and leaves no stored state, so there is nothing to go back to
        // a second time.
        Assert.Equal((RESCUE, (GameState?)null), (Now, Game.LastGameState));
        Game.SetLastGameState();
        Assert.Equal(MENU, Now);
        Assert.Null(Game.LastGameState);
        // None of the next three calls changes the state, and the event list confirms that none of
        // them raised an event.
        Game.SetGameState(MENU);
        Game.SetLastGameState();
        Game.SetGameStateFromBack();
        Game.SetGameState(SETTINGS);
        Game.SetGameState(MENU);
        Assert.Null(Game.LastGameState);
        Assert.Equal("MENU>GAMEPLAY GAMEPLAY>RESCUE RESCUE>GAMEPLAY GAMEPLAY>RESCUE RESCUE>MENU MENU>SETTINGS SETTINGS>MENU", string.Join(" ", seen));
    }

    /// <summary>
    /// The level must end only when the field is clear. No boss appears while the cube is up; the
    /// boss arrives only after the cube is hit; and the menu with the next level comes only after
    /// the boss falls.
    /// </summary>
    [Fact]
    public void ObstacleField_LevelEndsOnlyOnAClearFieldWithTheBossFirstOnEveryFifthLevel() {
        LoadGameAt(4);
        Click("Play");
        Waves(new[] { Kind.Cube, Kind.Skull });
        RunUntil(() => OnField().All(o => o.ObstacleState == State.Spawned) && OnField().Length == 2, 300, "wave");
        var cube = OnField().Single(o => o.ObstacleType == Kind.Cube);
        Frames(60);
        Assert.DoesNotContain(OnField(), o => o.ItsBigObstacle);
        Hit(cube);
        Frames(60);
        var skull = OnField().Single();
        Assert.False(skull.ItsBigObstacle);
        RunUntil(() => OnField().Any(o => o.ItsBigObstacle), 600, "boss");
        // When the boss shows up, the skull sits between y 0.4 and 0.5.
        Assert.InRange(skull.Trans.position.y, 0.4f, 0.5f);
        var boss = OnField().Single(o => o.ItsBigObstacle);
        Assert.Equal(GAMEPLAY, Now);
        Assert.True(Shown("GameplayPanel"));
        // Hits are spaced three frames apart because, as the energy test below shows, a hit within
        // an obstacle's cooldown does not count. Seven counted hits leave the boss standing, and
        // the eighth brings the level end.
        for (int i = 0; i < 7; i++) { Hit(boss); Frames(3); }
        Frames(120);
        Assert.Equal(State.Spawned, boss.ObstacleState);
        Hit(boss);
        // The switch to MENU comes between 80 and 100 frames after the last hit, and the current
        // level then reads 5.
        Frames(80);
        Assert.Equal(GAMEPLAY, Now);
        Frames(20);
        Assert.Equal((MENU, 5), (Now, Levels.CurrentLevel));
    }

    /// <summary>
    /// A cube hooked on an arrow that a heart has caught must still be cleared by ResetGame, which
    /// also returns the arrow to Unused.
    /// </summary>
    [Fact]
    public void ObstacleField_RestartReleasesObstaclesHookedOnAnArrowThatAnotherOneHolds() {
        LoadGameAt(3);
        Click("Play");
        ObstacleScript hooked = Place(Kind.Cube), holder = Place(Kind.Heart, 2);
        // Both obstacles are added to the controller's itemsOnGame list, so the controller tracks
        // them alongside the obstacles it spawned itself.
        Get<List<ObstacleScript>>(ObstacleController.Instance, "itemsOnGame").AddRange(new[] { hooked, holder });
        var arrow = ArrowController.Instance.GetArrow(ArrowTypeEnum.Normal);
        hooked.HookUp(arrow.Trans, Vector3.zero);
        // The hook is set up on both sides: the obstacle follows the arrow's transform, and the
        // arrow lists the obstacle.
        Get<List<ObstacleScript>>(arrow, "hookedObstacles").Add(hooked);
        holder.CatchArrow(arrow);
        Game.ResetGame();
        Assert.Empty(OnField());
        Assert.Equal(Flight.Unused, arrow.ArrowState);
    }

    /// <summary>
    /// With a cube, a skull and a fire-arrow power-up in play, the level does not end after the
    /// cube is hit while the power-up remains. Once the power-up is taken, the panel goes and the
    /// level ends, moving to level 3. In the next level, a skull and a star left alone do not stop
    /// it from ending and moving to level 4.
    /// </summary>
    [Fact]
    public void ObstacleField_GoodPowerupsHoldTheLevelEndBadOnesDoNotAndNoneIsLostThroughTheBottom() {
        LoadGameAt(2);
        Click("Play");
        Tap();
        Waves(new[] { Kind.Cube, Kind.Skull, Kind.ArrowFire });
        RunUntil(() => OnField().Count(o => o.ObstacleState == State.Spawned) == 3, 300, "wave");
        var cube = OnField().Single(o => o.ObstacleType == Kind.Cube);
        Hit(cube);
        // 150 frames after the cube is hit, the gameplay panel is still showing while the fire
        // power-up is on the field.
        Frames(150);
        Assert.True(Showing("GameplayPanel"));
        var fire = OnField().Single(o => o.ObstacleType == Kind.ArrowFire);
        Hit(fire);
        Frames(30);
        Assert.False(Showing("GameplayPanel"));
        Speed(20);
        RunUntil(() => Now != GAMEPLAY, 300, "level end");
        Assert.Equal((MENU, 3), (Now, Levels.CurrentLevel));

        Click("Play");
        Waves(new[] { Kind.Skull, Kind.Star });
        Speed(20);
        RunUntil(() => Now != GAMEPLAY, 300, "level end");
        Assert.Equal((MENU, 4), (Now, Levels.CurrentLevel));
    }

    /// <summary>
    /// A value that does not parse as the requested type falls back to the given default, and a
    /// missing key also returns the default. Float reads give the same result under a German
    /// culture. Each interstitial kind is attempted only on some of its own calls, and intervals of
    /// 0, negative or unparsable turn it off.
    /// </summary>
    [Fact]
    public void RemoteParameters_MissingOrUnparsableFallBackAndAdIntervalsShowEveryNthCall() {
        string file = SettingFile("GAME_REMOTE_PARAMS", "GAME_ADS_INTERVAL_MENU=3", "GAME_DEBUG_MODE=yes", "GAME_BUTTON_BACK_GAMEPLAY=12.5");
        LoadGame();
        Assert.Equal(3, RemoteParameterBinding.GetRemoteParameter(RemoteKeyName.GAME_ADS_INTERVAL_MENU, -1));
        Assert.Equal(3f, RemoteParameterBinding.GetRemoteParameter(RemoteKeyName.GAME_ADS_INTERVAL_MENU, 1.5f));
        // The text 3 reads as true for a bool, while yes reads as false here with a default of
        // false.
        Assert.True(RemoteParameterBinding.GetRemoteParameter(RemoteKeyName.GAME_ADS_INTERVAL_MENU, true));
        Assert.False(RemoteParameterBinding.GetRemoteParameter(RemoteKeyName.GAME_DEBUG_MODE, false));
        // 12.5 is not an int, so the default of 7 is returned.
        Assert.Equal(7, RemoteParameterBinding.GetRemoteParameter(RemoteKeyName.GAME_BUTTON_BACK_GAMEPLAY, 7));
        var culture = CultureInfo.CurrentCulture;
        // German culture uses a comma as the decimal separator, so getting 12.5 shows the float
        // read does not follow the current culture. The old culture is restored afterwards.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        Assert.Equal(12.5f, RemoteParameterBinding.GetRemoteParameter(RemoteKeyName.GAME_BUTTON_BACK_GAMEPLAY, 1f));
        CultureInfo.CurrentCulture = culture;
        Assert.Equal(-4, RemoteParameterBinding.GetRemoteParameter(RemoteKeyName.GAME_ADS_INTERVAL_ENDGAME, -4));
        Assert.Equal(0.5f, RemoteParameterBinding.GetRemoteParameter(RemoteKeyName.GAME_ADS_INTERVAL_ENDGAME, 0.5f));

        var ads = PluginManagerBinding.Instance;
        // Counts log lines that mention an interstitial for the given kind, whether the attempt
        // failed or was shown.
        int Shown(string variant) => Log.ToString().Split('\n').Count(l => l.Contains("interstitial") && l.Contains(": " + variant));
        ads.TryShowInterstitialOnMenu();
        // With interval 3, the first call makes no attempt. The second makes one and fails because
        // nothing is cached. Exactly one of the next three calls makes an attempt that is shown.
        Assert.Equal(0, Shown("MENU"));
        ads.TryShowInterstitialOnMenu();
        Assert.Equal(1, Shown("MENU"));
        Assert.Contains("interstitial failed, none cached: MENU", Log.ToString());
        for (int i = 0; i < 3; i++) ads.TryShowInterstitialOnMenu();
        Assert.Equal(2, Shown("MENU"));
        Assert.Contains("interstitial shown: MENU", Log.ToString());
        // GAME_ADS_INTERVAL_ENDGAME is not in the file, so four end-game calls make no attempt.
        for (int i = 0; i < 4; i++) ads.TryShowInterstitialOnGameEnd();
        Assert.Equal(0, Shown("GAME"));

        // For each interval, both keys are rewritten and StartPluginManager reloads them.
        // Intervals 0, -2 and x give no attempts in four calls of each kind; 2 gives two attempts
        // of each.
        foreach (var (interval, shows) in new[] { ("0", 0), ("-2", 0), ("x", 0), ("2", 2) }) {
            File.WriteAllLines(file, new[] { "GAME_ADS_INTERVAL_ENDGAME=" + interval, "GAME_ADS_INTERVAL_MENU=" + interval });
            PluginManager.StartPluginManager();
            int before = Shown("GAME") + Shown("MENU");
            for (int i = 0; i < 4; i++) { ads.TryShowInterstitialOnGameEnd(); ads.TryShowInterstitialOnMenu(); }
            Assert.Equal(shows * 2, Shown("GAME") + Shown("MENU") - before);
        }
    }

    /// <summary>
    /// The default quality comes from device memory, with thresholds at 1024, 1536 and 2048 MB.
    /// SetQualityLevel clamps to 0..3. The chosen level is saved under the device name and, on the
    /// next run, replaces the memory default for that device.
    /// </summary>
    [Fact]
    public void Quality_MemoryThresholdsClampAndALevelSavedPerDevice() {
        SettingFile("GAME_PREFS_FILE");
        SetDevice(name: "PhoneA", memoryMb: 4000);
        LoadGame();
        var quality = QualitySettingsController.Instance;
        // Each bound belongs to the lower level: 1024 gives 0, 1025 gives 1, 1536 gives 1, 2048
        // gives 2 and 2049 gives 3.
        foreach (var (mb, level) in new[] { (512, 0), (1024, 0), (1025, 1), (1536, 1), (1537, 2), (2048, 2), (2049, 3) }) {
            SetDevice(memoryMb: mb);
            Assert.Equal(level, quality.DefaultQualityLevel);
        }
        // 9 is clamped to 3, which is ULTRA with a target frame rate of 60. -4 is clamped to 0,
        // which is LOW at 30 with shadows disabled.
        quality.SetQualityLevel(9);
        Assert.Equal((3, QualitySettingsController.QualityType.ULTRA, 60), (QualitySettings.GetQualityLevel(), quality.QualityLevelType, Application.targetFrameRate));
        quality.SetQualityLevel(-4);
        Assert.Equal((0, QualitySettingsController.QualityType.LOW, 30, ShadowQuality.Disable),
            (QualitySettings.GetQualityLevel(), quality.QualityLevelType, Application.targetFrameRate, QualitySettings.shadows));
        quality.SetQualityLevel(2);
        // Moving up to level 2 afterwards leaves shadows disabled.
        Assert.Equal(ShadowQuality.Disable, QualitySettings.shadows);

        NewRun();
        SetDevice(name: "PhoneA", memoryMb: 4000);
        LoadGame();
        // PhoneA's 4000 MB would default to 3, but its saved level 2 is loaded instead.
        Assert.Equal(2, QualitySettings.GetQualityLevel());
        NewRun();
        SetDevice(name: "PhoneB", memoryMb: 1200);
        LoadGame();
        // PhoneB has no saved level, so its 1200 MB gives 1, and PhoneA's saved entry stays in
        // PlayerPrefs.
        Assert.Equal(1, QualitySettings.GetQualityLevel());
        Assert.Equal(2, PlayerPrefs.GetInt("QualityDataName_PhoneA"));
    }

    [Fact]
    public void SafeArea_PaddingsThatDoNotParseFallBackOrKeepTheLastValueAndSendNoEvent() {
        string file = SettingFile("GAME_REMOTE_PARAMS", "GAME_IPHONE_X_HORIZONTAL_PADDING=10;20", "GAME_IPHONE_X_VERTICAL_PADDING=70;35");
        LoadScene("Empty", null);
        PluginManager.StartPluginManager();
        Frames(1);
        var safe = new GameObject("SafeArea").AddComponent<SafeAreaController>();
        int events = 0;
        safe.SafeAreaInitDoneEvent.AddListener(() => events++);
        // Rewrites the file, reloads the parameters and calls Init again on the same component, so
        // the events counter adds up across calls.
        void Init(params string[] lines) {
            File.WriteAllLines(file, lines);
            PluginManager.StartPluginManager();
            Call(safe, "Init");
        }
        // A single value leaves the horizontal padding at (10,20), as in the first file. The
        // letters a;b leave the vertical padding at (110,55). The unparsable multiplier gives 1,
        // and no event is raised.
        Init("GAME_IPHONE_X_HORIZONTAL_PADDING=10", "GAME_IPHONE_X_VERTICAL_PADDING=a;b", "GAME_IPHONE_X_DOWN_SCALE_MULTIPLIER=x");
        Assert.Equal((new Vector2(10, 20), new Vector2(110, 55), 1f, 0), (safe.iPhoneXHorizontalPadding, safe.iPhoneXVerticalPadding, safe.DownScaleMultiplier, events));
        // Three parts keep the horizontal padding as it was. Spaces and a colon as the separator
        // still parse the vertical padding to (8,9), and this Init raises the event once.
        Init("GAME_IPHONE_X_HORIZONTAL_PADDING=1;2;3", "GAME_IPHONE_X_VERTICAL_PADDING= 8 : 9 ");
        Assert.Equal((new Vector2(10, 20), new Vector2(8, 9), 1), (safe.iPhoneXHorizontalPadding, safe.iPhoneXVerticalPadding, events));
    }

    /// <summary>
    /// Sounds take the first free channel in list order. When every channel is busy, a new sound is
    /// dropped unless growing is allowed. Looping sounds fade in and out over the given time.
    /// </summary>
    [Fact]
    public void Sound_ChannelsReusedBusyOnesDropOrGrowAndLoopsFadeInAndOut() {
        LoadGame();
        var sound = GuiSoundManager.Instance;
        var channels = Get<List<AudioSource>>(sound, "audioSources");
        AudioSource Playing(GuiSoundTypeEnum s) => channels.FirstOrDefault(c => c.isPlaying && c.clip != null && c.clip.name == s.ToString());
        sound.PlaySound(Sfx.Blop);
        Assert.Same(channels[0], Playing(Sfx.Blop));
        sound.PlaySound(Sfx.Smash1);
        Assert.Same(channels[1], Playing(Sfx.Smash1));
        Frames(20);
        Assert.False(sound.IsPlaying(Sfx.Blop));
        // Blop has ended, so channel 0 is free again and takes Blop2 ahead of any later channel.
        sound.PlaySound(Sfx.Blop2);
        Assert.Same(channels[0], Playing(Sfx.Blop2));

        Time.timeScale = 0.5f;
        sound.PlaySound(Sfx.Clock, true, 0.5f);
        var clock = Playing(Sfx.Clock);
        // At a time scale of 0.5, the loop starts silent with pitch 0.5. After 31 frames it is at
        // full volume.
        Assert.Equal((0f, 0.5f, true), (clock.volume, clock.pitch, clock.loop));
        Frames(31);
        Assert.Equal(1f, clock.volume);
        // Halfway through the fade-out the channel still plays at reduced volume. By the end it
        // has stopped and its clip is cleared.
        sound.StopSound(Sfx.Clock, 0.5f);
        Frames(15);
        Assert.True(clock.isPlaying && clock.volume < 1);
        Frames(16);
        Assert.False(clock.isPlaying);
        Assert.Null(clock.clip);
        Time.timeScale = 1;

        // Twenty BurnLoop loops occupy every channel, so Explosion is dropped. Once
        // canCreateNewAudiosources is set, a 21st channel is added at the end of the list to play
        // it.
        for (int i = 0; i < 20; i++) sound.PlaySound(Sfx.BurnLoop, true, 0);
        sound.PlaySound(Sfx.Explosion);
        Assert.False(sound.IsPlaying(Sfx.Explosion));
        Set(sound, "canCreateNewAudiosources", true);
        sound.PlaySound(Sfx.Explosion);
        Assert.Equal(21, channels.Count);
        Assert.Same(channels[20], Playing(Sfx.Explosion));
        // With no fade time passed, StopSound stops every channel playing BurnLoop, not just one.
        sound.StopSound(Sfx.BurnLoop);
        Assert.DoesNotContain(channels, c => c.isPlaying && c.clip?.name == "BurnLoop");
    }

    /// <summary>
    /// Five cube hits give combo 5 at pitch 1.5. A star hit leaves the combo unchanged. Seven heart
    /// hits bring the combo to 12 with the pitch held at 2, the pitch Smash2 then plays at.
    /// </summary>
    [Fact]
    public void ComboPitchIsCappedAndCountsOnlyPlainObstaclesAndRescueTimerShowsWholeSecondsLeft() {
        LoadGameAt(3);
        Click("Play");
        for (int i = 0; i < 5; i++) { var o = Place(Kind.Cube); Hit(o); }
        Assert.Equal((5, 1.5f), (ComboCounter.Combo, ComboCounter.Pitch));
        var star = Place(Kind.Star);
        Hit(star);
        Assert.Equal(5, ComboCounter.Combo);
        for (int i = 0; i < 7; i++) { var o = Place(Kind.Heart); Hit(o); }
        Assert.Equal((12, 2f), (ComboCounter.Combo, ComboCounter.Pitch));
        Assert.Contains(Get<List<AudioSource>>(GuiSoundManager.Instance, "audioSources"), c => c.isPlaying && c.clip.name == "Smash2" && c.pitch == 2f);

        // The rescue timer starts at 10 and shows whole seconds left, rounded up. At 6.6 elapsed,
        // 3.4 remain, shown as 4, with a fill of 3.4 / 10 = 0.34. At 9.95 it still shows 1 and
        // stays in RESCUE, and the menu follows within five frames.
        Game.GameEnd(false);
        var timer = Find<Text>("Timer");
        var rescue = Find<RescuePanel>("RescuePanel");
        Assert.Equal("10", timer.text);
        RunUntil(() => Get<float>(rescue, "time") >= 6.6f, 600);
        Assert.Equal("4", timer.text);
        Assert.InRange(Find<Image>("TimerImage").fillAmount, 0.33f, 0.34f);
        RunUntil(() => Get<float>(rescue, "time") >= 9.95f, 600);
        Assert.Equal(("1", RESCUE), (timer.text, Now));
        Frames(5);
        Assert.Equal(MENU, Now);
    }

    [Fact]
    public void BowShots_TwentyPercentPullTripleChargesOneAShotSpecialsOneEachKeptOnlyByAClearedLevel() {
        LoadGameAt(3);
        Click("Play");
        Frames(30);
        var bow = Bow.BowController.Instance;
        var counts = (0, 0, 0);
        // The event passes the triple, electro and fire charge counts, in that order.
        Bow.BowController.PowerUpCounterChangedEvent += (t, e, f) => counts = (t, e, f);
        void Pickup(ObstacleTypeEnum type) => bow.RegisterPowerUp(Find<ObstacleScript>(type.ToString()));
        // Waits until earlier arrows are gone, drags down from the bow by the pull distance and
        // returns the types of the arrows now in flight.
        ArrowTypeEnum[] Shot(float pull) {
            RunUntil(() => Arrows(Flight.Shoted).Length == 0, 120, "arrows gone");
            Drag(BowAt, BowAt - new Vector3(0, pull, 0));
            return Arrows(Flight.Shoted).Select(a => a.ArrowType).ToArray();
        }
        // A pull of 0.29 shoots nothing and 0.31 shoots one normal arrow, so the threshold lies
        // between them.
        Assert.Empty(Shot(0.29f));
        Assert.Equal(new[] { ArrowTypeEnum.Normal }, Shot(0.31f));
        Pickup(Kind.Arrows);
        Pickup(Kind.ArrowFire);
        // Picking up a Cube changes no count.
        Pickup(Kind.Cube);
        Assert.Equal((3, 0, 3), counts);
        // A pull too short to shoot uses no charge.
        Assert.Empty(Shot(0.1f));
        Assert.Equal((3, 0, 3), counts);
        // One full shot uses one triple charge and all three fire charges, one per arrow.
        Assert.Equal(new[] { ArrowTypeEnum.Fire, ArrowTypeEnum.Fire, ArrowTypeEnum.Fire }, Shot(1));
        Assert.Equal((2, 0, 0), counts);
        Pickup(Kind.ArrowElectro);
        Pickup(Kind.ArrowFire);
        // With both electro and fire charged, this shot uses electro and keeps the fire charges
        // for the next shot. That next shot also takes the last triple charge, and from then on
        // shots are single normal arrows.
        Assert.Equal(new[] { ArrowTypeEnum.Electro, ArrowTypeEnum.Electro, ArrowTypeEnum.Electro }, Shot(1));
        Assert.Equal((1, 0, 3), counts);
        Assert.Equal(new[] { ArrowTypeEnum.Fire, ArrowTypeEnum.Fire, ArrowTypeEnum.Fire }, Shot(1));
        Assert.Equal(new[] { ArrowTypeEnum.Normal }, Shot(1));

        // Charges survive a won level into the next Play. After a lost level they are unchanged
        // right after GameEnd(false), and both Restart and Close set them to zero.
        Pickup(Kind.Arrows);
        Game.GameEnd(true);
        Click("Play");
        Assert.Equal((3, 0, 0), counts);
        Game.GameEnd(false);
        Click("Restart");
        Assert.Equal((0, 0, 0), counts);
        Pickup(Kind.ArrowElectro);
        Game.GameEnd(false);
        Assert.Equal((0, 3, 0), counts);
        Click("Close");
        Assert.Equal((0, 0, 0), counts);
    }

    [Fact]
    public void ObstacleHits_EnergyWithCooldownWallTakesEveryHitBlastsDestroyAtOnceSkullEndsOnlyWhenShotNoProgressForPowerups() {
        LoadGameAt(3);
        Click("Play");
        var progress = new List<float>();
        Levels.OnLevelProgressEvent += progress.Add;
        var cube = Place(Kind.Cube);
        // With energy set to 3, two hits in the same frame count as one. The hit three frames
        // later is the second and leaves the cube Spawned. The hit after three more frames
        // destroys it and returns it to Unused.
        Set(cube, "obstacleEnergy", 3);
        Hit(cube);
        Hit(cube);
        Frames(3);
        Hit(cube);
        Assert.Equal(State.Spawned, cube.ObstacleState);
        Frames(3);
        Hit(cube);
        Assert.Equal(State.Unused, cube.ObstacleState);

        // A wall takes five hits within one frame with no cooldown: four leave it Spawned, and the
        // fifth marks it Hitted.
        var wall = Place(Kind.Wall);
        for (int i = 0; i < 4; i++) Hit(wall);
        Assert.Equal(State.Spawned, wall.ObstacleState);
        Hit(wall);
        Assert.Equal(State.Hitted, wall.ObstacleState);
        var blasted = Place(Kind.Wall);
        // A Bomb hit marks a fresh wall Hitted at once.
        Hit(blasted, PowerupEnumType.Bomb);
        Assert.Equal(State.Hitted, blasted.ObstacleState);
        var skull = Place(Kind.Skull);
        // A skull hit with the Fire power-up is marked Hitted without leaving GAMEPLAY.
        Hit(skull, PowerupEnumType.Fire);
        Assert.Equal((State.Hitted, GAMEPLAY), (skull.ObstacleState, Now));
        // All of these hits together raise only one progress event and count only one destroyed
        // obstacle.
        Assert.Equal((1, 1), (progress.Count, Levels.DestroyedObstaclesCount));
        // A plain hit on a skull sends the game to RESCUE.
        Hit(Place(Kind.Skull));
        Assert.Equal(RESCUE, Now);
    }

    [Fact]
    public void SpecialArrows_FireBlastsAroundItsHitElectroPassesThroughALoadedArrowSparesSkullAndWall() {
        PlayWaves(new[] { Kind.Cube, Kind.Heart, Kind.Triangle, Kind.Cross, Kind.Apple, Kind.Circle },
                  new[] { Kind.Cube, Kind.Heart, Kind.Cross });
        Speed(0.5f);
        var bow = Bow.BowController.Instance;
        bow.RegisterPowerUp(Find<ObstacleScript>("ArrowFire"));
        RunUntil(() => OnField().Count(o => o.ObstacleState == State.Spawned) == 6, 300, "row");
        var row = OnField().ToDictionary(o => o, o => o.Trans.position.x);
        // The fire arrow is aimed at the moving obstacle that started at x 0.7.
        ShootAtMoving(row.Keys.Single(o => Math.Abs(row[o] - 0.7f) < 0.01f));
        RunUntil(() => OnField().Length < 6, 60, "fire hit");
        Frames(1);
        // After the blast, every obstacle within 2 units of x 0.7 is gone, and every one farther
        // away is still Spawned.
        foreach (var (o, x) in row) Assert.Equal(Math.Abs(x - 0.7f) > 2, o.ObstacleState == State.Spawned);
        // The rest are hit by hand to clear the field before the electro part.
        foreach (var o in OnField()) Hit(o);

        // ResetPowerups clears the fire charge, so only the electro charge applies to the next
        // shot.
        Call(bow, "ResetPowerups");
        bow.RegisterPowerUp(Find<ObstacleScript>("ArrowElectro"));
        // The cube and heart stand in the arrow's path at x 0, at y 2 and 5, while the cross is
        // moved aside to x -3.5.
        var pair = new[] { Spawned(Kind.Cube), Spawned(Kind.Heart) };
        pair[0].Trans.position = new Vector3(0, 2, 0);
        pair[1].Trans.position = new Vector3(0, 5, 0);
        Spawned(Kind.Cross).Trans.position = new Vector3(-3.5f, 6, 0);
        Drag(BowAt, BowAt - new Vector3(0, 2, 0));
        var arrow = Arrows(Flight.Shoted).Single();
        Assert.Equal(ArrowTypeEnum.Electro, arrow.ArrowType);
        RunUntil(() => arrow.ArrowState == Flight.Unused, 120, "top wall");
        // The electro arrow flies on until it becomes Unused and leaves neither obstacle in its
        // path Spawned.
        Assert.All(pair, o => Assert.NotEqual(State.Spawned, o.ObstacleState));

        Call(bow, "ResetPowerups");
        // A press on the bow holds an arrow loaded. A skull and a wall placed at (0,-4) stay
        // Spawned, a triangle placed there is taken out, and the arrow stays Loaded.
        PointerDown(Pixel(BowAt));
        Frames(1);
        var spared = new[] { Place(Kind.Skull, 0, -4), Place(Kind.Wall, 0, -4) };
        Frames(2);
        Assert.All(spared, o => Assert.Equal(State.Spawned, o.ObstacleState));
        var plain = Place(Kind.Triangle, 0, -4);
        Frames(2);
        Assert.NotEqual(State.Spawned, plain.ObstacleState);
        Assert.Equal(Flight.Loaded, Arrows(Flight.Loaded).Single().ArrowState);
    }
}
