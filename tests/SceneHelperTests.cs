// The scene helpers, each run by the stand-in's player loop in a short scene of its own.
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using static UnityEngine.EngineHost;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Utils;
using Xunit;

/// <summary>
/// Marker has no members; it only gives the lookup and pool checks a component type to find.
/// </summary>
public class Marker : MonoBehaviour { }
/// <summary>
/// These two types give the test one singleton built on each base: MonoBehaviourSingleton and the
/// plain Singleton.
/// </summary>
public class SceneSingleton : MonoBehaviourSingleton<SceneSingleton> { }
public class PlainSingleton : Singleton<PlainSingleton> { }

public class SceneHelperTests : GameTest {
    /// <summary>
    /// Parents the new object with SetParent(parent, false), so the local position set next is
    /// relative to the parent.
    /// </summary>
    static GameObject Obj(string name, Transform parent = null, float x = 0, float y = 0, float z = 0) {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        go.transform.localPosition = new Vector3(x, y, z);
        return go;
    }

    /// <summary>
    /// The camera sits at z -10 facing the z 0 plane and is tagged MainCamera, so Camera.main and
    /// the helpers that rely on it find it.
    /// </summary>
    static Camera MainCamera(float size) {
        var cam = Obj("Camera", null, 0, 0, -10).AddComponent<Camera>();
        cam.tag = "MainCamera";
        cam.orthographic = true;
        cam.orthographicSize = size;
        return cam;
    }

    [Fact]
    public void ShakeAndAlphaPulse_ShakeEndsAtHomeLoopKeepsGoingPulseFadesAndRestores() {
        ShakeAnim once = null, looped = null;
        AlphaPulseAnim pulse = null;
        Text label = null;
        LoadScene("Shake", () => {
            once = Obj("Once", null, 1, 2).AddComponent<ShakeAnim>();
            once.shakeType = ShakeAnim.ShakeType.POSITION;
            once.duration = 0.5f;
            once.startOnEnable = true;
            looped = Obj("Looped").AddComponent<ShakeAnim>();
            looped.duration = 0.2f;
            looped.loop = true;
            looped.loopDelayFrom = looped.loopDelayTo = 0.1f;
            label = Obj("Label").AddComponent<Text>();
            pulse = label.gameObject.AddComponent<AlphaPulseAnim>();
        });
        Frames(10);
        // Ten frames in, the one-shot shake, started by being enabled, is running and has moved
        // the object away from (1,2). At 35 frames it has ended and returned it there within
        // 0.001.
        Assert.True(once.isAnim);
        Assert.NotEqual(new Vector3(1, 2, 0), once.transform.position);
        Frames(25);
        Assert.False(once.isAnim);
        AssertNear(new Vector3(1, 2, 0), once.transform.position, 0.001f);

        // The looping shake, with a 0.1 delay between rounds, is still running after 60 frames.
        // StopShake ends it at once and brings its scale back to one.
        looped.StartShake();
        Frames(60);
        Assert.True(looped.isAnim);
        looped.StopShake();
        Assert.False(looped.isAnim);
        AssertNear(Vector3.one, looped.transform.localScale, 0.001f);

        // The pulse fades alpha to near 0 within 60 frames and back to near 1 within the next 60.
        pulse.StartPulse();
        Frames(60);
        Assert.InRange(label.color.a, 0f, 0.05f);
        Frames(60);
        Assert.InRange(label.color.a, 0.95f, 1f);
        Frames(30);
        // Stopping without the immediate flag partway through a fade leaves alpha between 0.3 and
        // 0.7, then eases it back to 1 within 61 frames.
        pulse.StopPulse(false);
        Assert.InRange(label.color.a, 0.3f, 0.7f);
        Frames(61);
        Assert.Equal(1f, label.color.a, 3);
        pulse.StartPulse();
        Frames(30);
        pulse.StopPulse(false);
        Frames(15);
        // A restart while it fades back pulses from the full alpha again.
        pulse.StartPulse();
        Frames(120);
        Assert.InRange(label.color.a, 0.95f, 1f);
        Frames(30);
        // Stopping with true puts alpha back at 1 at once.
        pulse.StopPulse(true);
        Assert.Equal(1f, label.color.a);
    }

    [Fact]
    public void CameraAndLayoutHelpers_FitTallScreenMoveToEdgesAndActivateByPlatform() {
        SetScreen(1080, 2340);
        Camera cam = null, square = null;
        GameObject right = null, left = null, top = null, iosOnly = null, android = null;
        // Each edge object starts at (0,1) with a 2 by 1 collider, giving a half width of 1 and a
        // half height of 0.5. It is sent toward one screen edge by the given fraction of the way.
        GameObject Edge(string name, MoveToEdge.ScreenEdge edge, float percent) {
            var go = Obj(name, null, 0, 1, 0);
            go.AddComponent<BoxCollider>().size = new Vector3(2, 1, 1);
            var move = go.AddComponent<MoveToEdge>();
            Set(move, "destinationEdge", edge);
            Set(move, "percentToMove_0_1", percent);
            return go;
        }
        LoadScene("Layout", () => {
            cam = MainCamera(5);
            cam.transform.position = new Vector3(3, 2, -10);
            cam.gameObject.AddComponent<CameraAspectFitter>();
            square = Obj("Square").AddComponent<Camera>();
            square.orthographicSize = 5;
            square.targetTexture = new RenderTexture(100, 100, 16);
            square.gameObject.AddComponent<CameraAspectFitter>();
            right = Edge("Right", MoveToEdge.ScreenEdge.Right, 1);
            left = Edge("Left", MoveToEdge.ScreenEdge.Left, 0.5f);
            top = Edge("Top", MoveToEdge.ScreenEdge.Top, 1);
            iosOnly = Obj("IosOnly");
            iosOnly.AddComponent<PlatformObjectActivator>();
            android = Obj("Android");
            android.AddComponent<PlatformObjectActivator>().activeOnPlatforms = new List<DevicePlatform> { DevicePlatform.Android };
        });
        // 9:16 is the narrowest accepted aspect: the visible width stays 5 * 9/16 * 2 units.
        Assert.Equal(5 * 0.5625f * 2340 / 1080, cam.orthographicSize, 3);
        // The camera rendering into a 100 by 100 texture is square, so the fitter leaves its size
        // at 5.
        Assert.Equal(5f, square.orthographicSize);
        // The activator with no platform list switches its object off, while the one listing
        // Android keeps its object on.
        Assert.False(iosOnly.activeSelf);
        Assert.True(android.activeSelf);

        // After one frame nothing has moved; the moves are in place after the second frame.
        Frames(1);
        Assert.Equal(0f, right.transform.position.x);
        Frames(1);
        // Worked numbers: the size is 5 * 0.5625 * 2340 / 1080 = 6.09375, so the half width is
        // 2.8125. Right lands at 3 + 2.8125 - 1 = 4.8125. Left goes halfway from 0 to 3 - 2.8125 +
        // 1 = 1.1875, ending at 0.59375. Top lands at 2 + 6.09375 - 0.5 = 7.59375. Each keeps its
        // other axis.
        float halfWidth = cam.orthographicSize * 1080 / 2340;
        AssertNear(new Vector3(3 + halfWidth - 1, 1, 0), right.transform.position, 0.001f);
        AssertNear(new Vector3((3 - halfWidth + 1) / 2, 1, 0), left.transform.position, 0.001f);
        AssertNear(new Vector3(0, 2 + cam.orthographicSize - 0.5f, 0), top.transform.position, 0.001f);
    }

    [Fact]
    public void RenderCameraIntoUiImages_RendersWhileEnabledAndResizesOnlyWhenStopped() {
        Camera cam = null;
        RawImage image = null;
        RenderToTextureScript render = null;
        LoadScene("Preview", () => {
            cam = Obj("PreviewCamera").AddComponent<Camera>();
            cam.clearFlags = CameraClearFlags.Depth;
            image = Obj("Image").AddComponent<RawImage>();
            image.enabled = false;
            render = image.gameObject.AddComponent<RenderToTextureScript>();
            Set(render, "startStopOnEnable", true);
            Set(render, "previewCamera", cam);
            Set(render, "previewTexture", new List<RawImage> { image });
        });
        // After the first frame the renderer is idle and its camera is disabled, set to clear to
        // transparent white.
        Frames(1);
        Assert.False(render.isRendering);
        Assert.False(cam.enabled);
        Assert.Equal(CameraClearFlags.SolidColor, cam.clearFlags);
        Assert.Equal(new Color(1, 1, 1, 0), cam.backgroundColor);

        // Toggling the object off and on starts rendering through startStopOnEnable, with one
        // 512-wide texture shared by camera and image.
        image.gameObject.SetActive(false);
        image.gameObject.SetActive(true);
        Assert.True(render.isRendering && cam.enabled && image.enabled);
        Assert.Same(cam.targetTexture, image.texture);
        var first = cam.targetTexture;
        Assert.Equal(512, first.width);
        // A new size requested while rendering is ignored.
        render.StartRender(256, 128);
        Assert.Equal(512, cam.targetTexture.width);

        // Disabling stops rendering and takes the texture off the camera, while the image keeps
        // its last texture. Starting again while stopped creates a 256 by 128 texture.
        image.gameObject.SetActive(false);
        Assert.False(render.isRendering || cam.enabled);
        Assert.Null(cam.targetTexture);
        Assert.NotNull(image.texture);
        render.StartRender(256, 128);
        Assert.Equal((256, 128), (cam.targetTexture.width, cam.targetTexture.height));
        Assert.Same(cam.targetTexture, image.texture);
        var second = cam.targetTexture;
        // Destroying the object destroys both textures, and Unity's == treats a destroyed object
        // as equal to null.
        UnityEngine.Object.Destroy(render.gameObject);
        Frames(1);
        Assert.True(first == null && second == null);
    }

    [Fact]
    public void Rope_FallsWhenEnabledAndReturnsToItsPoseWhenDisabled() {
        Transform rope = null, last = null;
        Rigidbody[] links = new Rigidbody[2];
        LoadScene("Rope", () => {
            rope = Obj("Rope", null, 0, 5).transform;
            Obj("Anchor", rope);
            for (int i = 0; i < 2; i++) {
                links[i] = Obj("Link" + i, rope, 0, -i - 1).AddComponent<Rigidbody>();
                links[i].isKinematic = true;
            }
            last = Obj("Lamp", links[1].transform, 0, -1).transform;
            last.gameObject.AddComponent<SpringJoint>();
            rope.gameObject.AddComponent<Rope>();
            Set(rope.GetComponent<Rope>(), "lastItem", last);
        });
        // On load, the lamp's spring joint is connected to the last link's body.
        Assert.Same(links[1], last.GetComponent<SpringJoint>().connectedBody);
        last.localPosition = new Vector3(3, 3, 0);
        // EnableRope puts the lamp back at (0,-1,0) under its link and lets the links fall. After
        // 30 frames each link is more than half a unit below its start.
        rope.GetComponent<Rope>().EnableRope();
        Assert.Equal(new Vector3(0, -1, 0), last.localPosition);
        Frames(30);
        Assert.True(links[0].transform.localPosition.y < -1.5f && links[1].transform.localPosition.y < -2.5f);

        // DisableRope restores every link's starting local position and rotation, kinematic and
        // without gravity, even after a rotation was added by hand.
        links[1].transform.localRotation = Quaternion.Euler(0, 0, 30);
        rope.GetComponent<Rope>().DisableRope();
        Frames(30);
        Assert.Equal(new Vector3(0, -1, 0), links[0].transform.localPosition);
        Assert.Equal(new Vector3(0, -2, 0), links[1].transform.localPosition);
        Assert.Equal(Quaternion.identity, links[1].transform.localRotation);
        Assert.True(links[1].isKinematic && !links[1].useGravity);
    }

    [Fact]
    public void TimedSelfDestroyAndParticleGradients_DestroyAfterScaledTimeAndApplyGradients() {
        destroyMe timed = null;
        ParticleSystem sparks = null;
        var gradient = new Gradient();
        gradient.SetKeys(new[] { new GradientColorKey(Color.red, 0) }, new[] { new GradientAlphaKey(1, 0) });
        LoadScene("Effects", () => {
            timed = Obj("Timed").AddComponent<destroyMe>();
            timed.deathtimer = 0.5f;
            sparks = Obj("Sparks").AddComponent<ParticleSystem>();
            Obj("Changer").AddComponent<particleColorChanger>().colorChangeList = new[] {
                new particleColorChanger.colorChange { colored_ParticleSystem = new[] { sparks }, customer_Gradient = gradient } };
        });
        // With the time scale at 0 the destroy timer does not advance, yet the gradient is already
        // applied to the particle system's colour over lifetime.
        Time.timeScale = 0;
        Frames(60);
        Assert.True(timed != null);
        Assert.Same(gradient, sparks.colorOverLifetime.color.gradient);
        Time.timeScale = 1;
        // At scale 1 the half-second timer runs out between frame 25 and frame 35.
        Frames(25);
        Assert.True(timed != null);
        Frames(10);
        Assert.True(timed == null);
    }

    [Fact]
    public void ObjectUtilities_PoolSortLayersScenesRaycastAndSingletons() {
        Marker item = null, hidden = null, first = null;
        SceneSingleton one = null, two = null;
        GameObject root = null;
        BoxCollider target = null;
        LoadScene("MainLevel", () => {
            MainCamera(8);
            item = Obj("Item").AddComponent<Marker>();
            root = Obj("Root");
            first = Obj("Z3", root.transform, 0, 0, 3).AddComponent<Marker>();
            Obj("Z1", root.transform, 0, 0, 1).tag = GameObjectUtils.IngoreDeepLayerChangeTag;
            Obj("Deep", root.transform.GetChild(1));
            hidden = Obj("Z2", root.transform, 0, 0, 2).AddComponent<Marker>();
            hidden.gameObject.SetActive(false);
            target = Obj("Target", null, 2, 2).AddComponent<BoxCollider>();
            one = Obj("One").AddComponent<SceneSingleton>();
            two = Obj("Two").AddComponent<SceneSingleton>();
        });
        Assert.Equal("MainLevel", GameObjectUtils.MainScene.name);
        Assert.Single(GameObjectUtils.LoadedScenes);
        // Without inactive objects, two markers are found; with them, three, counting the hidden
        // Z2.
        Assert.Equal(2, GameObjectUtils.FindAllObjectsOfTypeOnScene<Marker>(false).Length);
        Assert.Equal(3, GameObjectUtils.FindAllObjectsOfTypeOnAllScenes<Marker>(true).Length);
        var pool = new ObjectPoolHelper<Marker>();
        // The pool holds three distinct items and throws ArgumentOutOfRangeException on a fourth
        // GetItem.
        pool.InitPool(item, 3);
        Assert.Equal(3, pool.Capacity);
        var taken = new HashSet<Marker> { pool.GetItem(), pool.GetItem(), pool.GetItem() };
        Assert.Equal(3, taken.Count);
        Assert.Throws<ArgumentOutOfRangeException>(() => pool.GetItem());
        // Returning the same item twice gives a capacity of 1, and Clear brings it back to 3.
        pool.AddItem(item);
        pool.AddItem(item);
        Assert.Equal(1, pool.Capacity);
        pool.Clear();
        Assert.Equal(3, pool.Capacity);
        // With the list overload and true, the pool hands out the listed item first and then a
        // different one instead of throwing.
        pool.InitPool(new List<Marker> { item }, true);
        Assert.Same(item, pool.GetItem());
        Assert.NotSame(item, pool.GetItem());

        // Sorting orders the children by z, turning the created Z3, Z1, Z2 into Z1, Z2, Z3.
        GameObjectUtils.SortByZPosition(root);
        Assert.Equal(new[] { "Z1", "Z2", "Z3" }, new[] { 0, 1, 2 }.Select(i => root.transform.GetChild(i).name));
        // The layer reaches Z3, but not Z1, which carries the ignore tag, nor its child Deep.
        GameObjectUtils.SetLayerRecursively(root, 9);
        Assert.Equal((9, 0, 0), (first.gameObject.layer, root.transform.GetChild(0).gameObject.layer, root.transform.GetChild(0).GetChild(0).gameObject.layer));

        // The pointer is moved over the screen point of the target, and the camera ray hits it. A
        // ray along +z from (0,0,-5) misses, while one from (2,2,-5) hits.
        PointerMove(Camera.main.WorldToScreenPoint(new Vector3(2, 2, 0)));
        Frames(1);
        Assert.Same(target, RaycastHelper.RayCast(Camera.main, ~0).collider);
        Assert.Null(RaycastHelper.RayCast(new Vector3(0, 0, -5), new Vector3(0, 0, 1), ~0).collider);
        Assert.Same(target, RaycastHelper.RayCast(new Vector3(2, 2, -5), new Vector3(0, 0, 1), ~0).collider);

        // After the first instance is destroyed, the second becomes Instance one frame later. The
        // plain singleton returns the same object on every read.
        Assert.Same(one, SceneSingleton.Instance);
        UnityEngine.Object.Destroy(one.gameObject);
        Frames(1);
        Assert.Same(two, SceneSingleton.Instance);
        Assert.True(SceneSingleton.IsInstanceExists);
        Assert.NotNull(PlainSingleton.Instance);
        Assert.Same(PlainSingleton.Instance, PlainSingleton.Instance);
    }

    [Fact]
    public void TweenDemos_CubesYoyoTwoUnitsAndSequenceMovesRollsSquashesAndComesBack() {
        Transform a = null, b = null, t = null;
        LoadScene("Tweens", () => {
            var basics = Obj("Basics").AddComponent<Basics>();
            basics.cubeA = a = Obj("CubeA", null, 1, 1, 0).transform;
            basics.cubeB = b = Obj("CubeB", null, 1, 0, 0).transform;
            Obj("Sequences").AddComponent<Sequences>().target = t = Obj("Target").transform;
        });
        // After 60 frames both cubes are 2 units left and 2 up from their starts. The target has
        // moved to (3,2,0), turned 135 degrees about y.
        Frames(60);
        AssertNear(new Vector3(-1, 3, 0), a.position, 0.1f);
        AssertNear(new Vector3(-1, 2, 0), b.position, 0.1f);
        AssertNear(new Vector3(3, 2, 0), t.position, 0.1f);
        Assert.Equal(135f, t.eulerAngles.y, 0);
        // After 120 frames the cubes are back at their starts, and the target is at (4,2,0),
        // squashed to a y scale of 0.2.
        Frames(60);
        AssertNear(new Vector3(1, 1, 0), a.position, 0.1f);
        AssertNear(new Vector3(1, 0, 0), b.position, 0.1f);
        AssertNear(new Vector3(4, 2, 0), t.position, 0.1f);
        Assert.Equal(0.2f, t.localScale.y, 1);
        // By 240 frames the target is back at the origin at full scale and stays there. At 540
        // frames it sits within 0.001 of the origin.
        Frames(120);
        AssertNear(Vector3.zero, t.position, 0.1f);
        Assert.Equal(1f, t.localScale.y, 1);
        Frames(240);
        AssertNear(Vector3.zero, t.position, 0.1f);
        Frames(60);
        AssertNear(Vector3.zero, t.position, 0.001f);
    }
}
