// The game as a player meets it, in the scene example/ builds, driven by frames and input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Bow;
using Game.Arrows;
using Game.LevelController;
using Obstacles;
using Kind = Obstacles.ObstacleTypeEnum;
using State = Obstacles.ObstacleStateEnum;
using Sound;
using UnityEngine;
using static UnityEngine.EngineHost;
using static GameState;
using Flight = Game.Arrows.ArrowStateEnum;
using Sfx = Sound.GuiSoundTypeEnum;
using UnityEngine.UI;
using Xunit;
using Sdk = TapjoyUnity.Internal.UnityCompat.UnityDependency;

/// <summary>
/// Plays the scene the way a player would, through frames, pointer and key input, button clicks and
/// device settings, and checks what the player would see. The checks cover game states, panels,
/// obstacles, arrows, power-ups, sound, colours, quality, ads, reminders, safe areas and SDK scene
/// hooks. Each test loads the game, then alternates between advancing frames (or RunUntil with a
/// frame budget and a failure label) and asserting on singletons such as Levels, Game,
/// BowController and PluginManager. Several tests call NewRun and LoadGame again to check that
/// saved prefs or remote flags carry over or stop applying. Private fields are reached by name
/// through Get and Set, so renaming them breaks these tests.
/// </summary>
public class GameplayTests : GameTest {

    /// <summary>
    /// Returns the angle in degrees from the arccosine of the normalised dot product. The clamp to
    /// [-1, 1] keeps Math.Acos from returning NaN when rounding pushes the dot product of parallel
    /// vectors just past 1. For example, (0,1,0) and (1,1,0) give a dot product of about 0.707,
    /// which is 45 degrees.
    /// </summary>
    static float Angle(Vector3 a, Vector3 b) {
        a = a.normalized; b = b.normalized;
        return (float)(Math.Acos(Math.Clamp(a.x * b.x + a.y * b.y + a.z * b.z, -1f, 1f)) * 180 / Math.PI);
    }

    [Fact]
    public void GameFlow_PlayEscapeLossRestartAndCloseMoveStatesAndPanels() {
        LoadGame();
        // A bare popup with an escape-handled OK button is built so the test can check that Escape
        // presses that button rather than changing the game state. Its showOnStates list is
        // emptied so it is tied to no game state.
        var popup = new GameObject("Popup");
        popup.AddComponent<RectTransform>();
        var popupAnim = popup.AddComponent<UI.UiPanelAnim>();
        Set(popupAnim, "showOnStates", new List<GameState>());
        Set(Get<object>(popupAnim, "showParams"), "alwaysFromBeginning", true);
        var ok = new GameObject("PopupOK").AddComponent<Button>();
        ok.transform.SetParent(popup.transform, false);
        ok.gameObject.AddComponent<UI.Buttons.EscapeButtonHandler>();
        int oks = 0;
        ok.onClick.AddListener(() => oks++);
        // Thirty frames pass before the panel checks so the menu can finish appearing.
        Frames(30);
        Assert.Equal(MENU, Now);
        Assert.True(Shown("MenuPanel") && !Shown("GameplayPanel") && !Shown("RescuePanel"));
        popupAnim.Show();
        Frames(40);
        Assert.True(popupAnim.IsShowed && popup.activeSelf && ok.interactable);
        // With the popup showing, one Escape press must raise the OK click exactly once, even
        // though the key stays down for five frames.
        KeyDown(KeyCode.Escape);
        Frames(5);
        KeyUp(KeyCode.Escape);
        Assert.Equal(1, oks);
        // The popup is hidden before Play so that the later Escape is checked against gameplay and
        // not against the OK button.
        popupAnim.Hide(true);
        Click("Play");
        Frames(60);
        Assert.Equal(GAMEPLAY, Now);
        Assert.True(Shown("GameplayPanel") && !Shown("MenuPanel"));
        // While gameplay runs, the Play button must not be interactable.
        Assert.False(Named("Play").GetComponent<Button>().interactable);

        // Escape in gameplay changes the state to MENU on the same frame, while the panel swap is
        // only checked after the next 60 frames.
        KeyDown(KeyCode.Escape);
        Frames(1);
        KeyUp(KeyCode.Escape);
        Assert.Equal(MENU, Now);
        Frames(60);
        Assert.True(Shown("MenuPanel") && !Shown("GameplayPanel"));

        Click("Play");
        Tap();
        // With Speed(8) and no shots fired, the obstacles must end the run in RESCUE within the
        // 600-frame budget.
        Speed(8);
        RunUntil(() => Now == RESCUE, 600, "loss");
        Frames(60);
        Assert.True(Shown("RescuePanel") && !Shown("GameplayPanel"));
        // Restart must go straight back to GAMEPLAY with no obstacles left over from the lost run.
        Click("Restart");
        Assert.Equal(GAMEPLAY, Now);
        Assert.Empty(OnField());
        Tap();
        RunUntil(() => Now == RESCUE, 600, "second loss");
        // Close on the rescue panel gives up the run and returns to MENU.
        Click("Close");
        Assert.Equal(MENU, Now);
        Frames(60);
        Assert.True(Shown("MenuPanel") && !Shown("RescuePanel"));
    }

    [Fact]
    public void LevelsAndProgress_ClearedLevelFillsTheBarIsSavedAndReadBackOnTheNextRun() {
        // The prefs file path is taken before loading so the saved level can be read from disk
        // after the level is cleared.
        string prefs = SettingFile("GAME_PREFS_FILE");
        LoadGame();
        Assert.Equal("1", TextOf("LevelTitle"));
        var progress = new List<float>();
        // Progress events are collected to check that the bar rises in equal steps as the level's
        // obstacles are destroyed.
        Levels.OnLevelProgressEvent += progress.Add;
        Click("Play");
        Assert.Equal(("1", "2", 0f), (TextOf("Level"), TextOf("NextLevel"), Find<Image>("Progress").fillAmount));
        Tap();
        ClearLevel();
        // The events must be exactly 1/3, 2/3 and 1: progress rises by a third per step and ends
        // at 1.
        Assert.Equal(new[] { 1 / 3f, 2 / 3f, 1f }, progress);
        Assert.InRange(Find<Image>("Progress").fillAmount, 0.9f, 1f);
        // CurrentLevel counts from zero while the titles count from one. After the first level is
        // cleared, the index is 1 and the title reads 2.
        Assert.Equal((MENU, 1, "2"), (Now, Levels.CurrentLevel, TextOf("LevelTitle")));
        // The cleared index must already be in the prefs file as LevelIndexData=1 before the run
        // ends.
        Assert.Contains("LevelIndexData=1", File.ReadAllLines(prefs));

        // A new run reloads from the saved prefs, so the restored index shows level 2 going to 3
        // after Play.
        NewRun();
        LoadGame();
        Assert.Equal((1, "2"), (Levels.CurrentLevel, TextOf("LevelTitle")));
        Click("Play");
        Assert.Equal(("2", "3"), (TextOf("Level"), TextOf("NextLevel")));
    }

    [Fact]
    public void LevelTuningCalls_Level100ValuesFromStepsAndStepsBackFromLevel100() {
        LoadGame();
        // The level-100 target is changed to 306 seconds and 21 to 51 obstacles per row.
        // GenerateParamsPerLevel then derives the per-level steps from it.
        var target = Get<LevelParamsConfig>(Levels, "paramsForLevel100");
        target.levelTime = 306;
        target.spawnObstaclesPerRow = new Vector2(21, 51);
        Set(Levels, "paramsForLevel100", target);
        Levels.GenerateParamsPerLevel();
        var steps = Get<LevelParamsConfig>(Levels, "paramsPerLevel");
        // Values are rounded to four places to absorb float error. A levelTime step of 3 matches 3
        // × 99 = 297, the gap between the level-100 time of 306 and the 9 seconds that
        // TestLevel(1) yields below.
        Assert.Equal(new[] { 3f, 0.08f, -0.02f, 0.2f, 0.5f, 0.015f },
            new[] { steps.levelTime, steps.obstacleMoveSpeed, steps.spawnRatioDist, steps.spawnObstaclesPerRow.x, steps.spawnObstaclesPerRow.y, steps.powerupProbability }.Select(v => (float)Math.Round(v, 4)));
        // The level-100 config is cleared and GenerateParamsForLevel100 runs the derivation
        // backwards. It must rebuild 306 seconds and 21 to 51 per row from the steps, to three
        // decimal places.
        Set(Levels, "paramsForLevel100", new LevelParamsConfig());
        Levels.GenerateParamsForLevel100();
        var back = Get<LevelParamsConfig>(Levels, "paramsForLevel100");
        Assert.Equal(new[] { 306f, 9.2f, 0f, 21f, 51f, 1.6f },
            new[] { back.levelTime, back.obstacleMoveSpeed, back.spawnRatioDist, back.spawnObstaclesPerRow.x, back.spawnObstaclesPerRow.y, back.powerupProbability }.Select(v => (float)Math.Round(v, 3)));
        Levels.TestLevel(1);
        Assert.Equal(9f, Levels.CurrentLevelParams.levelTime, 3);
    }

    [Fact]
    public void Obstacles_GlideInOnTheGridFallBounceWarnAndEndTheLevelAfterTheLastOne() {
        LoadGame();
        Click("Play");
        Tap();
        // Waves queues obstacle kinds row by row: a cube with a horizontal mover first, then a
        // lone heart.
        Waves(new[] { Kind.Cube, Kind.HorixontalMove }, new[] { Kind.Heart });
        RunUntil(() => OnField().Length == 2, 120, "first wave");
        var wave = OnField();
        // Obstacles snap to six columns 1.4 units apart, from -3.5 to 3.5, and the two obstacles
        // in the row must not share a column.
        float[] columns = { -3.5f, -2.1f, -0.7f, 0.7f, 2.1f, 3.5f };
        Assert.All(wave, o => Assert.Equal(State.WaitingForShow, o.ObstacleState));
        Assert.All(wave, o => Assert.Contains(columns, c => Math.Abs(c - o.Trans.position.x) < 0.01f));
        Assert.NotEqual(wave[0].Trans.position.x, wave[1].Trans.position.x);
        // While gliding in, obstacles stay in WaitingForShow with their colliders off. The
        // colliders only turn on once the state is Spawned.
        Assert.All(wave, o => Assert.False(o.GetComponent<Collider>().enabled));
        RunUntil(() => wave.All(o => o.ObstacleState == State.Spawned), 120, "glide end");
        Assert.All(wave, o => Assert.True(o.GetComponent<Collider>().enabled));
        // Spawned obstacles start between heights 7.4 and 7.5 before falling.
        Assert.All(wave, o => Assert.InRange(o.Trans.position.y, 7.4f, 7.5f));
        var cube = wave.Single(o => o.ObstacleType == Kind.Cube);
        var mover = wave.Single(o => o.ObstacleType == Kind.HorixontalMove);
        float y = cube.Trans.position.y;
        Frames(60);
        // At normal speed the cube falls 1.2 units over 60 frames, checked to one decimal place.
        Assert.Equal(y - 1.2f, cube.Trans.position.y, 1);

        var xs = new List<float>();
        // The mover's x is sampled for 300 frames. It must stay within the outer columns plus 0.05
        // and must turn at least once, which shows as a sign change between consecutive steps.
        for (int i = 0; i < 300; i++) { Frames(1); xs.Add(mover.Trans.position.x); }
        Assert.All(xs, x => Assert.InRange(x, -3.55f, 3.55f));
        Assert.True(Enumerable.Range(1, 298).Any(i => (xs[i] - xs[i - 1]) * (xs[i + 1] - xs[i]) < 0), "the mover never turned");

        Speed(3);
        var red = RedIndicator.Instance;
        // The red indicator must appear by the time the lowest obstacle is between -2.6 and -2.5,
        // and 20 frames later its sprite alpha must be above 0.1.
        RunUntil(() => red.IsShowed, 600, "red glow");
        Assert.InRange(OnField().Min(o => o.Trans.position.y), -2.6f, -2.5f);
        Frames(20);
        Assert.True(red.GetComponent<SpriteRenderer>().color.a > 0.1f);

        float lastDestroyed = 0, levelEnded = 0;
        // The time of the last destroy and of the state change are recorded so the delay between
        // them can be measured.
        ObstacleScript.DestroyedObstacleEvent += o => lastDestroyed = Time.time;
        Game.OnGameStateChangedEvent += (from, to, args) => levelEnded = Time.time;
        RunUntil(() => OnField().Length == 3, 300, "second wave");
        foreach (var o in OnField()) Hit(o);
        RunUntil(() => Now == MENU, 300, "level end");
        // The level ends about 1.5 seconds after the last obstacle is destroyed, with the red
        // warning off by then.
        Assert.Equal(1.5f, levelEnded - lastDestroyed, 1);
        Assert.False(red.IsShowed);
    }

    [Fact]
    public void BowAimingAndShooting_TutorialShootsOnEarlyLevelsTensionFromDragAimAndFingerLines() {
        // On the level opened by LoadGameAt(2), the tutorial animation is active with the bow at
        // full scale, and it fires an arrow by itself within 600 frames.
        LoadGameAt(2);
        Click("Play");
        var bow = BowController.Instance;
        Frames(30);
        Assert.True(BowTutorialAnim.IsTutorialAnim);
        Assert.Equal(Vector3.one, bow.bowAnim.transform.localScale);
        RunUntil(() => Arrows(Flight.Shoted).Length > 0, 600, "tutorial shot");
        // A player tap stops the tutorial.
        Tap();
        Assert.False(BowTutorialAnim.IsTutorialAnim);
        Frames(120);

        var aim = bow.bowLine.GetComponent<LineRenderer>();
        // The drag point sits 1 unit right of and 1.5 units below the bow, so the bow must aim the
        // opposite way.
        Vector3 pull = BowAt + new Vector3(1, -1.5f, 0);
        PointerDown(Pixel(BowAt));
        Frames(1);
        // Pressing on the bow loads exactly one arrow before any drag.
        Assert.Single(Arrows(Flight.Loaded));
        PointerMove(Pixel(pull));
        Frames(70);
        Assert.True(aim.enabled);
        // After 70 frames of dragging, the aim line is on and its third point sits at height 6.
        // The bow's first blend shape must read 60 to 100 as tension.
        Assert.Equal(6f, aim.GetPosition(2).y, 2);
        Assert.InRange(bow.GetComponentInChildren<SkinnedMeshRenderer>().GetBlendShapeWeight(0), 60f, 100f);
        // The expected aim runs from the drag point to a spot 0.1 above the bow and is checked
        // within one degree.
        Vector3 dir = (BowAt + new Vector3(0, 0.1f, 0) - pull).normalized;
        Assert.True(Angle(bow.transform.up, dir) < 1, "bow aims away from the drag");
        PointerUp();
        Frames(1);
        var arrow = Arrows(Flight.Shoted).Single();
        Vector3 from = arrow.Trans.position;
        Frames(12);
        Assert.True(Angle(arrow.Trans.position - from, dir) < 1, "arrow flies where the bow aims");
        // The expected distance is 15 × 12 / 60 = 3 units, so the arrow covers 15 units per 60
        // frames.
        Assert.Equal(15 * 12 / 60f, Vector3.Distance(from, arrow.Trans.position), 1);
        Frames(30);
        // The aim line must be off within 30 frames of the release.
        Assert.False(aim.enabled);

        var finger = bow.fingerLine.GetComponent<LineRenderer>();
        Assert.False(finger.enabled);
        // The finger line stays off until ShowFingerLine(true). Its fourth point then follows the
        // pointer at z = -5, and it turns off within 120 frames of the release.
        bow.ShowFingerLine(true);
        PointerDown(Pixel(BowAt));
        Frames(1);
        PointerMove(Pixel(pull));
        Frames(5);
        Assert.True(finger.enabled);
        AssertNear(new Vector3(pull.x, pull.y, -5), finger.GetPosition(3), 0.01f);
        PointerUp();
        Frames(120);
        Assert.False(finger.enabled);

        Click("Back");
        Frames(30);
        // After Back, the bow is scaled to zero. Moving on with TestNextLevel leaves the tutorial
        // off.
        Assert.Equal(Vector3.zero, bow.bowAnim.transform.localScale);
        Game.TestNextLevel();
        Assert.False(BowTutorialAnim.IsTutorialAnim);
    }

    [Fact]
    public void ArrowsAndHits_HookOnTheWayTopWallReturnsSideWallSticksAndFadesObstacleCatchesListenersHear() {
        // PlayWaves starts a game with these rows queued, and Speed(0.5) slows the run for the
        // shots below.
        PlayWaves(new[] { Kind.Cube }, new[] { Kind.Wall, Kind.Heart });
        Speed(0.5f);
        // The receiver accepts only Normal arrows on Wall obstacles. heard counts its events, so
        // the cube hook must leave it at 0.
        var receiver = new GameObject("Receiver").AddComponent<ArrowHitEventReceiver>();
        Set(receiver, "acceptedObstacleTypes", new List<ObstacleTypeEnum> { Kind.Wall });
        Set(receiver, "acceptedArrowHitTypes", new List<ArrowTypeEnum> { ArrowTypeEnum.Normal });
        int heard = 0;
        receiver.OnHitted = new UnityEngine.Events.UnityEvent();
        receiver.OnHitted.AddListener(() => heard++);

        RunUntil(() => OnField().Length > 0, 300, "cube");
        PointerDown(Pixel(BowAt));
        Frames(1);
        var loaded = Arrows(Flight.Loaded).Single();
        // A loaded arrow touching an obstacle that is still gliding in must stay Loaded.
        loaded.OnTriggerEnter(OnField().Single(o => o.ObstacleState == State.WaitingForShow).GetComponentInChildren<Collider>(true));
        Assert.Equal(Flight.Loaded, loaded.ArrowState);
        PointerUp();
        var cube = Spawned(Kind.Cube);
        // The cube is placed in the 0.7 column so that the upward shot at x 0 passes it on the
        // way.
        cube.Trans.position = new Vector3(0.7f, cube.Trans.position.y, 0);
        var debris = new GameObject("Debris") { layer = LayerMask.NameToLayer("Obstacle") };
        debris.AddComponent<BoxCollider>().isTrigger = true;
        ShootAt(new Vector3(0, 10, 0));
        // A hooked cube is parented to the arrow and carried to the top wall, where both are
        // retired. The cube goes Unused and the arrow returns to (15, 0, 0). Neither a destroyed
        // obstacle nor a receiver event is counted.
        RunUntil(() => cube.ObstacleState == State.Hooked, 60, "hook");
        var arrow = Arrows(Flight.Shoted).Single();
        Assert.Same(arrow.transform, cube.Trans.parent);
        RunUntil(() => arrow.ArrowState == Flight.Unused, 60, "top wall");
        Assert.Equal((State.Unused, 0, 0), (cube.ObstacleState, Levels.DestroyedObstaclesCount, heard));
        Assert.Equal(new Vector3(15, 0, 0), arrow.Trans.position);

        // A shot toward the lower left sticks in the side wall, and the receiver counts that hit
        // once.
        ShootAt(new Vector3(-5, -1, 0));
        RunUntil(() => arrow.ArrowState == Flight.HittedWall || Arrows(Flight.HittedWall).Length > 0, 60, "side wall");
        arrow = Arrows(Flight.HittedWall).Single();
        Vector3 stuck = arrow.Trans.position;
        Assert.Equal(1, heard);
        // A stuck arrow stays still for 330 frames, by which point its visible material is partly
        // faded. Within 40 more frames it is Unused again, back at (15, 0, 0), with full alpha
        // restored.
        Frames(330);
        Assert.Equal((Flight.HittedWall, stuck), (arrow.ArrowState, arrow.Trans.position));
        var look = arrow.GetComponentsInChildren<MeshRenderer>().First(r => r.gameObject.activeInHierarchy);
        Assert.InRange(look.sharedMaterial.color.a, 0.05f, 0.95f);
        Frames(40);
        Assert.Equal((Flight.Unused, new Vector3(15, 0, 0), 1f), (arrow.ArrowState, arrow.Trans.position, look.sharedMaterial.color.a));

        var wall = Spawned(Kind.Wall);
        // An arrow that hits the Wall obstacle is caught. It is parented to the wall, which stays
        // Spawned. heard reaches 2, and the arrow falls 0.5 units over 60 frames along with the
        // wall.
        ShootAtMoving(wall);
        RunUntil(() => Arrows(Flight.HittedObstacle).Length > 0, 60, "catch");
        arrow = Arrows(Flight.HittedObstacle).Single();
        Assert.Same(wall.Trans, arrow.Trans.parent);
        Assert.Equal((State.Spawned, 2), (wall.ObstacleState, heard));
        float y = arrow.Trans.position.y;
        Frames(60);
        Assert.Equal(y - 0.5f, arrow.Trans.position.y, 2);
        // Twenty-one fire arrows taken from the pool without returning any must all be distinct
        // objects of type Fire.
        var taken = Enumerable.Range(0, 21).Select(_ => ArrowController.Instance.GetArrow(ArrowTypeEnum.Fire)).ToList();
        Assert.Equal(21, taken.Distinct().Count());
        Assert.All(taken, a => Assert.Equal(ArrowTypeEnum.Fire, a.ArrowType));
        var flames = taken[0].GetComponentInChildren<ParticleSystem>();
        var fade = flames.GetComponentInParent<Animations.FadeMaterialAnim>();
        // After a fade is started and then reset, the flame particles' start colour alpha must be
        // back at 1.
        fade.StartFading(0, 1);
        Frames(30);
        fade.ResetAnim();
        Frames(2);
        Assert.Equal(1f, flames.main.startColor.color.a);
    }

    [Fact]
    public void PowerUps_StarSlowsTimeTripleArrowsChargeAndABombBlastsItsNeighbours() {
        // Three rows are queued: a star with a cube, a triple-arrows power-up, and a bomb among
        // five other kinds.
        PlayWaves(new[] { Kind.Star, Kind.Cube }, new[] { Kind.Arrows },
                  new[] { Kind.Bomb, Kind.Cube, Kind.Heart, Kind.Triangle, Kind.Cross, Kind.Apple });
        var counters = (triple: 0, electro: 0, fire: 0);
        // The tuple mirrors the triple, electro and fire counts reported by the bow.
        BowController.PowerUpCounterChangedEvent += (t, e, f) => counters = (t, e, f);
        var star = Spawned(Kind.Star);
        var cube = Spawned(Kind.Cube);
        ShootAtMoving(star);
        // Hitting the star drops the time scale to 0.2 or below.
        RunUntil(() => Time.timeScale <= 0.2f, 120, "slow motion");
        Frames(1);
        float y = cube.Trans.position.y;
        ShootAt(new Vector3(cube.Trans.position.x, 10, 0));
        var arrow = Arrows(Flight.Shoted).Single();
        Vector3 from = arrow.Trans.position;
        // In slow motion the arrow still covers 1.5 units in 6 frames, which is 15 × 6 / 60 at
        // full speed, while the cube does not move at all.
        Frames(6);
        Assert.Equal(1.5f, Vector3.Distance(from, arrow.Trans.position), 1);
        Assert.Equal(y, cube.Trans.position.y);
        // The time scale returns to 1 within 300 frames, and the cube must then be falling again.
        RunUntil(() => Time.timeScale == 1, 300, "time back");
        Frames(10);
        Assert.True(cube.Trans.position.y < y, "the field moves again");
        Hit(cube);

        ShootAtMoving(Spawned(Kind.Arrows));
        // Hitting the triple-arrows power-up sets the triple counter to 3.
        RunUntil(() => counters.triple == 3, 60, "triple arrows");
        var bomb = Spawned(Kind.Bomb);
        float bombX = bomb.Trans.position.x;
        // Horizontal distances from the bomb are recorded before the blast. Obstacles within 3.2
        // units must leave Spawned and those farther must stay. At least one must lie farther away
        // for the check to mean anything.
        var row = OnField().Where(o => o != bomb).ToDictionary(o => o, o => Math.Abs(o.Trans.position.x - bombX));
        ShootAtMoving(bomb);
        RunUntil(() => bomb.ObstacleState != State.Spawned, 60, "bomb hit");
        Frames(1);
        Assert.Contains(row.Values, d => d > 3.2f);
        foreach (var (o, distance) in row) Assert.Equal(distance > 3.2f, o.ObstacleState == State.Spawned);
    }

    [Fact]
    public void ComboPitch_DestroysInARowRaiseTheSmashPitchAPlainWallShotBreaksItANewGameResetsIt() {
        PlayWaves(new[] { Kind.Cube }, new[] { Kind.Heart }, new[] { Kind.Triangle });
        // The sound channels are taken once so the smash clip and its pitch can be found after the
        // second hit.
        var channels = GuiSoundManager.Instance.GetComponentsInChildren<AudioSource>();
        var lost = 0;
        ComboCounter.ComboLostEvent += () => lost++;
        ShootAtMoving(Spawned(Kind.Cube));
        RunUntil(() => ComboCounter.Combo == 1, 60, "combo 1");
        ShootAtMoving(Spawned(Kind.Heart));
        RunUntil(() => ComboCounter.Combo == 2, 60, "combo 2");
        // The second destroy in a row must play Smash2 at pitch 1.1.
        Assert.Contains(channels, c => c.isPlaying && c.clip.name == "Smash2" && Math.Abs(c.pitch - 1.1f) < 1e-4);
        // A shot that only hits the side wall ends the combo and raises ComboLostEvent once.
        ShootAt(new Vector3(-5, -1, 0));
        RunUntil(() => ComboCounter.Combo == 0, 60, "combo lost");
        Assert.Equal(1, lost);
        ShootAtMoving(Spawned(Kind.Triangle));
        RunUntil(() => ComboCounter.Combo == 1, 60, "combo again");
        // Leaving with Back and starting again sets the combo to 0 and raises the lost event a
        // second time.
        Click("Back");
        Click("Play");
        Assert.Equal((0, 2), (ComboCounter.Combo, lost));
    }

    [Fact]
    public void SoundAndMusic_MusicLoopsButtonsClickSwitchesAreSavedAndRestored() {
        string prefs = SettingFile("GAME_PREFS_FILE");
        LoadGame();
        var sound = GuiSoundManager.Instance;
        var sources = sound.GetComponentsInChildren<AudioSource>();
        // The first child source is the music, which must be looping; the others are effect
        // channels.
        var music = sources[0];
        Assert.True(music.isPlaying && music.loop && music.clip.name == "Music");
        bool Playing(params string[] clips) => sources.Any(c => c.isPlaying && c != music && clips.Contains(c.clip.name));
        Click("Quality");
        Assert.True(Playing("ButtonDown3"));
        // PlayRandomSound plays one of the given clips on a second channel alongside the button
        // click.
        sound.PlayRandomSound(Sfx.ArrowShot1, Sfx.ArrowShot2);
        Assert.True(Playing("ArrowShot1", "ArrowShot2"));
        Assert.Equal(2, sources.Count(c => c.isPlaying && c != music));

        // Turning both switches off stops the music, shows the off label and silences later
        // clicks. Both switches are saved to the prefs file as 0.
        Click("Sound");
        Click("Music");
        Assert.False(music.isPlaying);
        Assert.True(Find<Text>("SoundOff").gameObject.activeSelf && !Find<Text>("SoundOn").gameObject.activeSelf);
        Frames(60);
        Click("Quality");
        Assert.DoesNotContain(sources, c => c.isPlaying);
        Assert.Contains("GuiSoundState=0", File.ReadAllLines(prefs));
        Assert.Contains("GuiMusicState=0", File.ReadAllLines(prefs));

        // In a new run both switches come back off from the prefs. Turning them on again restarts
        // the music and lets the click play.
        NewRun();
        LoadGame();
        sound = GuiSoundManager.Instance;
        music = sound.GetComponentsInChildren<AudioSource>()[0];
        Assert.False(music.isPlaying);
        Assert.True(Find<Text>("SoundOff").gameObject.activeSelf);
        Click("Music");
        Click("Sound");
        Assert.True(music.isPlaying && Find<Text>("SoundOn").gameObject.activeSelf);
        Assert.False(sound.IsPlaying(Sfx.ButtonDown3));
        Click("Quality");
        Assert.True(sound.IsPlaying(Sfx.ButtonDown3));
    }

    [Fact]
    public void ColourPalettes_PaletteChangesEveryFiveLevelsWithATweenObstaclesAndUiFollow() {
        // LoadGameAt(4) starts on the first palette, and the next level must switch to the second
        // one.
        LoadGameAt(4);
        Frames(1);
        var manager = GameColor.ColorManager.Instance;
        var palettes = Get<List<GameColor.ColorParams>>(manager, "colors");
        var background = Get<List<Material>>(manager, "backgroundMaterials")[0];
        var title = Find<Text>("LevelTitle");
        // Alpha is dropped in the comparisons so only the colour channels are checked.
        Color Opaque(Color c) => new Color(c.r, c.g, c.b, 1);
        Assert.Equal(Opaque(palettes[0].background), Opaque(background.color));
        Assert.Equal(Opaque(palettes[0].obstacleColors[0]), Opaque(title.color));

        Game.TestNextLevel();
        Waves(new[] { Kind.Cube, Kind.Heart, Kind.Triangle, Kind.Cross, Kind.Apple, Kind.Circle });
        // At 45 frames the background matches neither palette, which shows a tween is running. By
        // 105 frames it has reached palette 1, including the fog colour and the UI colours.
        Frames(45);
        Assert.NotEqual(Opaque(palettes[0].background), Opaque(background.color));
        Assert.NotEqual(Opaque(palettes[1].background), Opaque(background.color));
        Frames(60);
        Assert.Equal(Opaque(palettes[1].background), Opaque(background.color));
        Assert.Equal(palettes[1].backgroundBottom, background.GetColor("_ColorFog"));
        Assert.Equal(Opaque(palettes[1].obstacleColors[0]), Opaque(title.color));
        Assert.Equal(Opaque(palettes[1].obstacleColors[0]), Opaque(Find<Image>("Progress").color));
        // Six obstacles in one row must get six different colours, all from the current palette.
        var colours = OnField().Select(o => o.GetComponentInChildren<Renderer>().material.color).ToList();
        Assert.Equal(6, colours.Distinct().Count());
        Assert.All(colours, c => Assert.Contains(c, palettes[1].obstacleColors));

        // ApplyColorIndex wraps indices that fall outside the list: -1 gives 2 and 3 gives 0,
        // which fits a list of three palettes.
        Assert.Equal(2, manager.ApplyColorIndex(-1));
        Assert.Equal(Opaque(palettes[2].background), Opaque(background.color));
        Assert.Equal(0, manager.ApplyColorIndex(3));
        Assert.Equal(Opaque(palettes[0].background), Opaque(background.color));
    }

    [Fact]
    public void QualityLevel_DefaultFromMemoryButtonStepsDownWithWrapObjectsAndParticlesFollow() {
        // A device with 1500 MB of memory defaults to MEDIUM: level 1, 60 fps, drift on, and 50
        // particles at 10 per second on every effect.
        SetDevice(name: "Tablet", memoryMb: 1500);
        LoadGame();
        var title = Find<Text>("QualityName");
        var drift = Find<Transform>("BackgroundElements").gameObject;
        var effects = ParticleController.Instance.GetComponentsInChildren<ParticleSystem>(true);
        (string, int, int, bool, int, float) Seen() =>
            (title.text, QualitySettings.GetQualityLevel(), Application.targetFrameRate, drift.activeSelf, effects[0].main.maxParticles, effects[0].emission.rateOverTime.constant);
        Assert.Equal(("MEDIUM", 1, 60, true, 50, 10f), Seen());
        Assert.All(effects, e => Assert.Equal(50, e.main.maxParticles));

        // Each click steps quality down and saves the index under a key built from the device
        // name. LOW gives 30 fps, drift off, and 20 particles at 5 per second. Below LOW it wraps
        // to ULTRA, then steps to HIGH.
        Click("Quality");
        Assert.Equal(("LOW", 0, 30, false, 20, 5f), Seen());
        Assert.Equal(0, PlayerPrefs.GetInt("QualityDataName_Tablet", -1));
        Click("Quality");
        Assert.Equal(("ULTRA", 3, 60, true, 200, 40f), Seen());
        Click("Quality");
        Assert.Equal("HIGH", title.text);
    }

    [Fact]
    public void AdsAndRescueVideo_StateReportedNoVideoPopupRestartsTheCountVideoContinuesTheLevel() {
        LoadGameAt(3);
        Click("Play");
        // The plugin manager is told Game during play and Menu on the rescue screen.
        Assert.Equal(PMGameState.Game, PluginManager.GameState);
        Waves(new[] { Kind.Cube }, new[] { Kind.Heart });
        RunUntil(() => OnField().Any(o => o.ObstacleState == State.Spawned), 300, "cube");
        // One obstacle is destroyed before the loss so the continued level can be checked to keep
        // that count.
        Hit(OnField().Single());
        Speed(12);
        RunUntil(() => Now == RESCUE, 600, "loss");
        Assert.Equal(PMGameState.Menu, PluginManager.GameState);
        // The rescue timer starts at 10 and reads 9 after 120 frames.
        var timer = Find<Text>("Timer");
        Assert.Equal("10", timer.text);
        Frames(120);
        Assert.Equal("9", timer.text);

        // With no video available, Continue opens a popup and the countdown holds. OK restarts the
        // count at 10.
        Click("Continue");
        Assert.True(Showing("NoVideoPopup"));
        Frames(120);
        Assert.Equal("9", timer.text);
        Click("OK");
        Frames(40);
        Assert.Equal("10", timer.text);
        Click("Close");
        Assert.Equal(MENU, Now);
        // After this, video ads must be reported for both GAME and MENU. The second Continue shows
        // a GAME video and resumes play with the destroyed count kept and the heart still to come.
        Assert.True(PluginManager.IsAnyVideoAdAvaileable("GAME") && PluginManager.IsAnyVideoAdAvaileable("MENU"));

        Click("Play");
        Speed(1.5f);
        RunUntil(() => OnField().Any(o => o.ObstacleState == State.Spawned), 300, "cube");
        Hit(OnField().Single());
        Speed(12);
        RunUntil(() => Now == RESCUE, 600, "loss");
        Speed(1.5f);
        Click("Continue");
        Assert.Contains("video shown: GAME", Log.ToString());
        Assert.Equal((GAMEPLAY, 1), (Now, Levels.DestroyedObstaclesCount));
        Frames(70);
        Assert.Equal(Kind.Heart, OnField().Single().ObstacleType);
    }

    [Fact]
    public void RemoteSwitches_BackButtonHidesItselfWhenItsRemoteFlagIsFalse() {
        // With this remote flag false, the gameplay Back button is hidden and Escape no longer
        // leaves gameplay.
        SettingFile("GAME_REMOTE_PARAMS", "GAME_BUTTON_BACK_GAMEPLAY=false");
        LoadGame();
        Click("Play");
        Frames(40);
        Assert.True(Shown("GameplayPanel"));
        Assert.False(Named("Back").activeInHierarchy);
        KeyDown(KeyCode.Escape);
        Frames(1);
        Assert.Equal(GAMEPLAY, Now);

        // Clearing the variable and starting a new run brings the button back, so the flag is read
        // again on each run.
        Environment.SetEnvironmentVariable("GAME_REMOTE_PARAMS", null);
        NewRun();
        LoadGame();
        Click("Play");
        Frames(40);
        Assert.True(Named("Back").activeInHierarchy);
    }

    [Fact]
    public void RemindersAndPush_PauseSchedulesTwoRemindersResumeClearsAndTheFirstClearedLevelRegistersPush() {
        LoadGame();
        var reminders = PluginManager.ScheduledNotifications;
        // Pausing schedules two reminders for 9:00 and 18:00 tomorrow. Pausing again still leaves
        // two, and resuming clears them.
        SetApplicationPaused(true);
        Assert.Equal(new[] { DateTime.Today.AddDays(1).AddHours(9), DateTime.Today.AddDays(1).AddHours(18) }, reminders.Select(r => r.Value));
        SetApplicationPaused(true);
        Assert.Equal(2, reminders.Count);
        SetApplicationPaused(false);
        Assert.Empty(reminders);
        // With the test panel enabled, the reminders come after about 60 and 180 seconds instead.
        EnableTestPanel.TestPanelIsEnabled = true;
        SetApplicationPaused(true);
        Assert.InRange((reminders[0].Value - DateTime.Now).TotalSeconds, 55, 61);
        Assert.InRange((reminders[1].Value - DateTime.Now).TotalSeconds, 175, 181);
        SetApplicationPaused(false);

        // A lost level registers no push. The first won level registers it, and a later win adds
        // no second registration line to the log.
        Click("Play");
        Game.GameEnd(false);
        Click("Close");
        Assert.False(PluginManager.IsPushRegistered);
        Click("Play");
        Game.GameEnd(true);
        Assert.True(PluginManager.IsPushRegistered);
        Click("Play");
        Game.GameEnd(true);
        Assert.Single(Log.ToString().Split('\n'), l => l.Contains("push registered"));
    }

    [Fact]
    public void DebugTestPanel_UnbrokenHoldOpensItWithTheRemoteFlagAndItsButtonsPickLevels() {
        SettingFile("GAME_REMOTE_PARAMS", "GAME_DEBUG_MODE=true");
        LoadGame();
        var panel = GameScene.Panels.Single(p => p.name == "TestPanel");
        var hold = Named("TestPanelHold").GetComponent<EnableTestPanel>();
        // A 240-frame hold followed by a release does not open the panel, and the count starts
        // over. An unbroken hold opens it between 290 and 310 frames.
        hold.OnPointerDown(null);
        Frames(240);
        hold.OnPointerUp(null);
        Frames(120);
        Assert.False(panel.activeSelf);
        hold.OnPointerDown(null);
        Frames(290);
        Assert.False(panel.activeSelf);
        Frames(20);
        Assert.True(panel.activeSelf && EnableTestPanel.TestPanelIsEnabled);

        var field = Named("LevelField").GetComponent<InputField>();
        // The field is one-based: 3 opens level index 2 in gameplay and clears the field. Prev
        // stops at index 0.
        field.text = "3";
        Click("Test");
        Assert.Equal((2, GAMEPLAY, ""), (Levels.CurrentLevel, Now, field.text));
        Click("Next");
        Assert.Equal(3, Levels.CurrentLevel);
        Click("Prev");
        Click("Prev");
        Click("Prev");
        Click("Prev");
        Assert.Equal(0, Levels.CurrentLevel);
        // Non-numeric input logs a parse error and leaves the level unchanged. An input of 0 also
        // leaves it at index 0.
        field.text = "junk";
        Click("Test");
        field.text = "0";
        Click("Test");
        Assert.Equal(0, Levels.CurrentLevel);
        Assert.Contains("Error: The input string 'junk'", Log.ToString());
        // Hide closes the panel and turns the test-panel flag off.
        Click("Hide");
        Assert.False(panel.activeSelf || EnableTestPanel.TestPanelIsEnabled);

        // Without the debug flag, even a 400-frame hold never opens the panel.
        Environment.SetEnvironmentVariable("GAME_REMOTE_PARAMS", null);
        NewRun();
        LoadGame();
        Named("TestPanelHold").GetComponent<EnableTestPanel>().OnPointerDown(null);
        Frames(400);
        Assert.False(GameScene.Panels.Single(p => p.name == "TestPanel").activeSelf);
    }

    [Fact]
    public void PowerupUnlockPopup_AfterTheFirstFinishedGameAnUnlockingLevelShowsTitleMessageAndPreview() {
        LoadGame();
        var popup = Find<UI.Panels.PowerupInfoPopup>("PowerupInfoPopup");
        var preview = Find<RenderToTextureScript>("Preview");
        // Two TestNextLevel steps reach level index 2 with no popup. Winning that level shows the
        // fire-arrows title, message and preview, rendered to a texture.
        Game.TestNextLevel();
        Game.TestNextLevel();
        Assert.Equal((2, GAMEPLAY, false), (Levels.CurrentLevel, Now, popup.IsShowed));
        Game.GameEnd(true);
        Assert.True(popup.IsShowed);
        Assert.Equal(("Fire arrows", "Shoot it:\nyour arrows explode"), (TextOf("PopupTitle"), TextOf("PopupMessage")));
        Assert.True(Find<Transform>("PreviewFire").gameObject.activeSelf);
        Assert.True(preview.isRendering);
        Assert.NotNull(preview.GetComponent<RawImage>().texture);
        // After OK, the popup, the rendering and the preview object must all be off.
        Frames(40);
        Click("PopupOK");
        Frames(40);
        Assert.False(popup.gameObject.activeSelf || preview.isRendering || Find<Transform>("PreviewFire").gameObject.activeSelf);

        // The next win shows the Wall popup with its own preview.
        Click("Play");
        Game.GameEnd(true);
        Assert.Equal("Wall", TextOf("PopupTitle"));
        Assert.True(popup.IsShowed && Find<Transform>("PreviewWall").gameObject.activeSelf);
    }

    [Fact]
    public void SafeArea_PhoneWithEarsGetsRemotePaddingsOnceReadyAWrapperAndStretchedBars() {
        SettingFile("GAME_REMOTE_PARAMS", "GAME_IPHONE_X_HORIZONTAL_PADDING=10.5;19.5", "GAME_IPHONE_X_VERTICAL_PADDING=100;50",
                    "GAME_IPHONE_X_DOWN_SCALE_MULTIPLIER=2.0", "GAME_IPHONE_X_ORIENTATIONS=portrait");
        SetDevice(model: "HUAWEI P20 EML-L29");
        GameScene.Load();
        // Before the remote values apply, the canvas height grows by 165 × 2, where 165 is the
        // default 110 top plus 55 bottom padding. The top bar is offset the opposite way to the
        // safe area.
        var scaler = Find<CanvasScaler>("Canvas");
        var safe = Find<RectTransform>("SafeArea");
        var bar = Find<RectTransform>("TopBar");
        Assert.Equal(new Vector2(1080, 1920 + 165 * 2), scaler.referenceResolution);
        Assert.Equal((new Vector2(0, -110), new Vector2(0, 55)), (safe.offsetMax, safe.offsetMin));
        Assert.Equal((new Vector2(0, 110), new Vector2(0, -55)), (bar.offsetMax, bar.offsetMin));
        // The menu panel is moved under the SafeArea wrapper.
        Assert.Same(safe, Find<Transform>("MenuPanel").parent);
        // The culture is de-DE for the frame in which the remote values apply, and "10.5" must
        // still be read with a decimal point.
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        Frames(1);
        CultureInfo.CurrentCulture = culture;
        // After that frame the width grows by 30 × 4 and the height by 150 × 4, where 30 is 10.5 +
        // 19.5 and 150 is 100 + 50. The offsets take the remote paddings and the bar stretches
        // across its full anchors.
        Assert.Equal(new Vector2(1080 + 30 * 4, 1920 + 150 * 4), scaler.referenceResolution);
        Assert.Equal((new Vector2(-19.5f, -100), new Vector2(10.5f, 50)), (safe.offsetMax, safe.offsetMin));
        Assert.Equal((new Vector2(19.5f, 100), new Vector2(-10.5f, -50)), (bar.offsetMax, bar.offsetMin));
        Assert.Equal((Vector2.one, Vector2.zero), (bar.anchorMax, bar.anchorMin));
        // The orientations flag leaves only portrait allowed.
        Assert.False(Screen.autorotateToLandscapeLeft || Screen.autorotateToPortraitUpsideDown);
        // Applying the values a second time must not add a second SafeArea wrapper.
        Assert.Single(Find<Transform>("Canvas").GetComponentsInChildren<RectTransform>(true), t => t.name == "SafeArea");

        // A different device model on a 1080 × 2280 screen gets the same reference resolution, but
        // no wrapper and no stretch component on the top bar.
        NewRun();
        SetDevice(model: "Pixel 4");
        SetScreen(1080, 2280);
        LoadGame();
        Assert.Equal(new Vector2(1080 + 30 * 4, 1920 + 150 * 4), Find<CanvasScaler>("Canvas").referenceResolution);
        Assert.Equal("Canvas", Find<Transform>("MenuPanel").parent.name);
        Assert.Null(Find<Transform>("TopBar").GetComponent<SafeAreaStretch>());
    }

    [Fact]
    public void BackgroundDrift_PrewarmedOnTheFirstLevelParamsThenDriftSpinAndRecycle() {
        GameScene.Load();
        var drift = Find<Transform>("BackgroundElements").GetComponent<BackgroundElements>();
        var elements = Enumerable.Range(0, drift.transform.childCount).Select(i => drift.transform.GetChild(i)).ToList();
        // The drift component stays disabled until the first frame runs.
        Assert.False(drift.enabled);
        Frames(1);
        Assert.True(drift.enabled);
        // Five elements are prewarmed into view, within 5 units in x and 6.6 in y; the rest start
        // at or above 20.
        var prewarmed = elements.Where(e => e.position.y < 20).ToList();
        Assert.Equal(5, prewarmed.Count);
        Assert.All(prewarmed, e => Assert.True(Math.Abs(e.position.x) <= 5 && Math.Abs(e.position.y) <= 6.6f));
        var start = prewarmed.Select(e => (e.position.y, e.eulerAngles.z, e.position.x)).ToList();
        Frames(60);
        // Over 60 frames each prewarmed element falls 0.4 to 1.6 units with x unchanged, and at
        // least one of them rotates.
        Assert.All(prewarmed.Zip(start), p => Assert.InRange(p.Second.y - p.First.position.y, 0.4f, 1.6f));
        Assert.All(prewarmed.Zip(start), p => Assert.Equal(p.Second.x, p.First.position.x, 3));
        Assert.Contains(prewarmed.Zip(start), p => Math.Abs(p.First.eulerAngles.z - p.Second.Item2) > 0.1f);
        Frames(40);
        // Forty frames later, a fresh element must have entered between heights 9 and 11.
        Assert.Contains(elements, e => e.position.y > 9 && e.position.y <= 11 && !prewarmed.Contains(e));

        bool recycled = false;
        var last = elements.ToDictionary(e => e, e => e.position.y);
        // Frames of 0.1 s are stepped, up to 500, until an element last seen below -9 shows up
        // above 9, which means it was moved back to the top.
        for (int i = 0; i < 500 && !recycled; i++) {
            Frames(1, 0.1f);
            recycled = elements.Any(e => last[e] < -9 && e.position.y > 9);
            foreach (var e in elements) last[e] = e.position.y;
        }
        Assert.True(recycled, "no element came back to the top");
    }

    [Fact]
    public void TapjoySceneHooks_OncePerRunSceneEventsReachTheSdkWithWrappedScenes() {
        LoadGame();
        var scene = UnityEngine.SceneManagement.SceneManager.GetActiveScene();
        // Once the scene loads, the Android binding must be installed and the SDK wrapper must
        // mirror the active scene's name, validity, build index and path.
        Assert.True(TapjoyUnity.Internal.UnityCompat.ApiBindingAndroid.Installed);
        var loaded = Sdk.LastLoadedScene;
        Assert.Equal(("Game", true, scene.buildIndex, scene.path), (loaded.name, loaded.valid, loaded.buildIndex, loaded.path));
        Assert.Equal(scene, (UnityEngine.SceneManagement.Scene)loaded.scene);
        Assert.Equal("Game", Sdk.ActiveScene.name);
        Assert.Equal(1, Sdk.sceneCount());
        Assert.Equal("Game", Sdk.GetActiveScene().name);
        Assert.Equal("Game", Sdk.GetSceneAt(0).name);
        // ToJson must write the level under the key "level".
        Assert.Contains("\"level\":3", Sdk.ToJson(new LevelParams { level = 3 }));

        // Reloading the scene unloads the old one, and the wrapper reports it. Load and
        // active-change events are logged once per load, giving two each, against a single unload.
        GameScene.Load();
        Assert.Equal(scene, (UnityEngine.SceneManagement.Scene)Sdk.LastUnloadedScene.scene);
        Assert.False(scene.isLoaded);
        var log = Log.ToString().Split('\n');
        Assert.Equal(2, log.Count(l => l.Contains("[Tapjoy] scene loaded")));
        Assert.Equal(2, log.Count(l => l.Contains("[Tapjoy] active scene changed")));
        Assert.Single(log, l => l.Contains("[Tapjoy] scene unloaded"));
    }
}
