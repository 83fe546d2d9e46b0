// The start: loads the game scene, runs the player loop and takes a player's commands (standard input, or the file named as argument).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Bow;
using Game.Arrows;
using Game.LevelController;
using Obstacles;
using Sound;
using UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

static class Program {
    const string Usage = "commands: frames N | press X Y | drag X Y | release | click NAME | type NAME TEXT | hold NAME | unhold NAME"
                         + " | key escape [FRAMES] | pause | resume | show   (screen pixels, origin bottom-left; # starts a comment)";

    static int tripleShots, electroArrows, fireArrows, combo;

    static int Main(string[] args) {
        TextReader commands = args.Length > 0 ? File.OpenText(args[0]) : Console.In;
        EngineHost.SetScreen(GameScene.ScreenWidth, GameScene.ScreenHeight);
        GameScene.Load();
        Watch();
        EngineHost.RunFrame();
        Console.WriteLine($"Game scene loaded on a {Screen.width}x{Screen.height} screen; first frame run. " + Usage);
        string line;
        while ((line = commands.ReadLine()) != null) {
            int hash = line.IndexOf('#');
            line = (hash >= 0 ? line.Substring(0, hash) : line).Trim();
            if (line.Length == 0) continue;
            Console.WriteLine("> " + line);
            string[] w = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            try {
                Run(w);
            } catch (FormatException) {
                Console.WriteLine("? " + Usage);
            } catch (Exception e) {
                // As the engine does with a failing event handler: logged, and the game goes on.
                Debug.LogError(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
            }
        }
        return 0;
    }

    static void Run(string[] w) {
        switch (w[0]) {
            case "frames": EngineHost.RunFrames(int.Parse(Arg(w, 1))); break;
            case "press": EngineHost.PointerDown(Pixel(w)); break;
            case "drag": EngineHost.PointerMove(Pixel(w)); break;
            case "release": EngineHost.PointerUp(); break;
            case "click": Click(Arg(w, 1)); break;
            case "type":
                var field = Shown(Arg(w, 1))?.GetComponent<InputField>();
                if (field != null) field.text = w.Length > 2 ? w[2] : "";
                break;
            case "hold":
            case "unhold":
                var target = Shown(Arg(w, 1));
                if (target == null) break;
                var data = new PointerEventData(EventSystem.current);
                if (w[0] == "hold") target.GetComponent<IPointerDownHandler>()?.OnPointerDown(data);
                else target.GetComponent<IPointerUpHandler>()?.OnPointerUp(data);
                break;
            case "key":
                if (Arg(w, 1) != "escape") throw new FormatException();
                EngineHost.KeyDown(KeyCode.Escape);
                EngineHost.RunFrames(w.Length > 2 ? int.Parse(w[2]) : 1);
                EngineHost.KeyUp(KeyCode.Escape);
                break;
            case "pause": EngineHost.SetApplicationPaused(true); break;
            case "resume": EngineHost.SetApplicationPaused(false); break;
            case "show": Show(); break;
            default: throw new FormatException();
        }
    }

    static string Arg(string[] w, int i) => i < w.Length ? w[i] : throw new FormatException();

    static Vector2 Pixel(string[] w) => new Vector2(float.Parse(Arg(w, 1), CultureInfo.InvariantCulture), float.Parse(Arg(w, 2), CultureInfo.InvariantCulture));

    /// <summary>The named UI object, or null (said why) when there is none or it is not on screen.</summary>
    static GameObject Shown(string name) {
        if (!GameScene.Named.TryGetValue(name, out var go)) Say("nothing named " + name + "; names: " + string.Join(", ", GameScene.Named.Keys));
        else if (!go.activeInHierarchy) Say(name + " is not on screen");
        else return go;
        return null;
    }

    static void Click(string name) {
        var go = Shown(name);
        if (go == null) return;
        if (!go.GetComponent<Selectable>().IsInteractable()) Say(name + " is not interactable now");
        else go.GetComponent<IPointerClickHandler>().OnPointerClick(new PointerEventData(EventSystem.current));
    }

    // ---- what happens, as it happens ----

    static void Say(string what) => Console.WriteLine($"  [{Time.unscaledTime:0.00}s] {what}");

    static void Watch() {
        var levels = LevelController.Instance;
        GameController.Instance.OnGameStateChangedEvent += (from, to, args) => Say($"state {from} -> {to}");
        levels.OnLevelUpEvent += level => Say($"level {level + 1}");
        levels.OnLevelParamsChangedEvent += Waves;
        levels.OnLevelProgressEvent += p => Say($"level progress {p * 100:0}%");
        ObstacleScript.DestroyedObstacleEvent += o => Say($"destroyed {Kind(o)} at {At(o.Trans.position)}");
        ArrowScript.OnHittedEvent += (a, o) => Say($"{a.name} ({a.ArrowType}) hit {(o == ObstacleTypeEnum.LENGTH ? "a wall" : o.ToString())}, now {a.ArrowState}");
        BowController.PowerUpCounterChangedEvent += (t, e, f) => {
            if (t == tripleShots && e == electroArrows && f == fireArrows) return;
            tripleShots = t; electroArrows = e; fireArrows = f;
            Say($"power-ups: triple shots {t}, electro arrows {e}, fire arrows {f}");
        };
        ComboCounter.ComboChangedEvent += c => {
            if (c != combo) Say($"combo {c} (smash pitch {ComboCounter.Pitch:0.##})");
            combo = c;
        };
        TimeController.SlowMotionDoneEvent += () => Say("slow motion");
        TimeController.SlowMotionStartBackEvent += () => Say("time speeds up again");
        foreach (var panel in GameScene.Panels.Select(p => p.GetComponent<UiPanelAnim>()).Where(p => p != null)) {
            panel.ShowEvent.AddListener(() => Say("shows " + panel.name));
            panel.HideEvent.AddListener(() => Say("hides " + panel.name));
        }
    }

    static void Waves(LevelParams level) {
        Say($"level {level.level + 1} prepared: {level.ObstacleWavesCount} waves, {level.ObstaclesCount} obstacles and {level.PowerUpsCount} power-ups,"
            + $" falling {level.obstacleSpeed:0.##}/s, a wave every {level.spawnOnTime:0.##} s");
        var row = new List<ObstacleTypeEnum>();
        for (int i = 0; level.GetSpawnObstacles(i, ref row); i++) Console.WriteLine($"      wave {i + 1}: {string.Join(", ", row)}");
    }

    static string Kind(ObstacleScript o) => o.ItsBigObstacle ? "big obstacle" : o.IsPowerup ? o.PowerupType + " power-up" : o.ObstacleType.ToString();

    /// <summary>World position, and where it is on the screen in pixels.</summary>
    static string At(Vector3 p) {
        Vector3 s = Camera.main.WorldToScreenPoint(p);
        return $"({p.x:0.00}, {p.y:0.00}) = pixel ({s.x:0}, {s.y:0})";
    }

    // ---- the screen ----

    static void Show() {
        var game = GameController.Instance;
        var levels = LevelController.Instance;
        Console.WriteLine($"  == {Time.unscaledTime:0.00} s, frame {Time.frameCount}, time scale {Time.timeScale:0.##}: {game.CurrentGameState},"
                          + $" level {levels.CurrentLevel + 1}{(game.IsGameStarted ? $", destroyed {levels.DestroyedObstaclesCount} of {levels.ObstaclesCount}" : "")},"
                          + $" saved level {(PlayerPrefs.HasKey("LevelIndexData") ? (PlayerPrefs.GetInt("LevelIndexData") + 1).ToString() : "none")}");
        foreach (var panel in GameScene.Panels.Where(p => p.activeInHierarchy)) Console.WriteLine($"  {panel.name}: {Contents(panel)}");
        var canvas = GameScene.Panels.First().GetComponentInParent<CanvasScaler>().referenceResolution;
        Console.WriteLine($"  canvas reference {canvas.x:0}x{canvas.y:0}");

        var bow = BowController.Instance;
        float angle = bow.transform.eulerAngles.z > 180 ? bow.transform.eulerAngles.z - 360 : bow.transform.eulerAngles.z;
        Console.WriteLine($"  bow {(bow.bowAnim.transform.localScale.x > 0.5f ? "shown" : "hidden")}, aimed {(Math.Abs(angle) < 0.5f ? "straight up" : $"{Math.Abs(angle):0}° {(angle > 0 ? "left" : "right")}")},"
                          + $" drawn {bow.bowAnim.GetComponentInChildren<SkinnedMeshRenderer>().GetBlendShapeWeight(0):0}%,"
                          + $" aim line {On(bow.bowLine)}, finger line {On(bow.fingerLine)}, tutorial hand {(BowTutorialAnim.IsTutorialAnim ? "on" : "off")};"
                          + $" triple shots {tripleShots}, electro arrows {electroArrows}, fire arrows {fireArrows}, combo {ComboCounter.Combo}");
        var roots = UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects();
        foreach (var a in roots.SelectMany(r => r.GetComponentsInChildren<ArrowScript>()).Where(a => a.ArrowState != ArrowStateEnum.Unused))
            Console.WriteLine($"  arrow {a.name} {a.ArrowType} {a.ArrowState} at {At(a.Trans.position)}");
        foreach (var o in roots.SelectMany(r => r.GetComponentsInChildren<ObstacleScript>()).Where(o => o.ObstacleState != ObstacleStateEnum.Unused))
            Console.WriteLine($"  obstacle {Kind(o)} {o.ObstacleState} at {At(o.Trans.position)}");
        var effects = ParticleController.Instance.GetComponentInChildren<ParticleSystem>(true).main;
        Console.WriteLine($"  quality {Quality.QualitySettingsController.Instance.QualityLevelType}: background drift"
                          + $" {(roots.Single(r => r.name == "BackgroundElements").activeSelf ? "on" : "off")}, effects up to {effects.maxParticles} particles");
        var sounds = GuiSoundManager.Instance.GetComponentsInChildren<AudioSource>().Where(s => s.isPlaying)
            .Select(s => s.clip.name + (s.loop ? " (loop)" : "") + (s.pitch != 1 ? $" (pitch {s.pitch:0.##})" : ""));
        Console.WriteLine("  sounds: " + (sounds.Any() ? string.Join(", ", sounds) : "none"));
    }

    static string On(Component line) => line.GetComponentInChildren<LineRenderer>().enabled ? "on" : "off";

    /// <summary>A panel's texts, images' fill, input fields, toggles and buttons ([X] can be clicked, (X) not).</summary>
    static string Contents(GameObject panel) {
        var parts = new List<string>();
        foreach (var c in panel.GetComponentsInChildren<Component>()) {
            if (c is Text t && t.text.Length > 0) parts.Add($"{t.name} \"{t.text.Replace("\n", " ")}\"" + (t.color.a < 0.995f ? $" (alpha {t.color.a:0.00})" : ""));
            else if (c is Image i && c.GetComponent<Selectable>() == null) parts.Add($"{i.name} {i.fillAmount * 100:0}%");
            else if (c is RawImage r) parts.Add($"{r.name} {(r.GetComponent<RenderToTextureScript>().isRendering ? "showing the 3D preview" : "blank")}");
            else if (c is InputField f) parts.Add($"{f.name} \"{f.text}\"");
            else if (c is Toggle g) parts.Add($"{g.name} [{(g.isOn ? "x" : " ")}]");
            else if (c is Button b) parts.Add(b.IsInteractable() ? $"[{b.name}]" : $"({b.name})");
        }
        return string.Join(", ", parts);
    }
}
