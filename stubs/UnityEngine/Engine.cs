// Stand-in for the Unity engine: object registry, message dispatch, coroutines, destroys and the player loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine {
    internal static class Engine {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(Object obj, float due)> destroys = new List<(Object, float)>();
        static readonly Dictionary<(Type, string), (MethodInfo m, bool arg)> methods = new Dictionary<(Type, string), (MethodInfo, bool)>();
        /// <summary>While a scene is built, no Awake/OnEnable runs.</summary>
        internal static bool loading;

        internal static void Register(GameObject go) {
            go.sceneData = SceneManager.active;
            objects.Add(go);
        }

        internal static void Added(Component c) {
            if (c is MonoBehaviour mb) { behaviours.Add(mb); UpdateState(mb); }
        }

        // ---- messages ----

        /// <summary>The method of that name declared on the most derived class (any access), or null.</summary>
        static (MethodInfo m, bool arg) Find(Type type, string name) {
            if (methods.TryGetValue((type, name), out var found)) return found;
            MethodInfo m = null;
            for (var t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                     .FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
            return methods[(type, name)] = (m, m != null && m.GetParameters().Length == 1);
        }

        internal static object Send(MonoBehaviour mb, string name, object arg = null) {
            var (m, withArg) = Find(mb.GetType(), name);
            if (m == null) return null;
            try {
                return m.Invoke(mb, withArg ? new[] { arg } : null);
            } catch (TargetInvocationException e) {
                LogException(e.InnerException ?? e);
                return null;
            }
        }

        internal static void LogException(Exception e) => Debug.LogError(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);

        /// <summary>Brings a behaviour's Awake/OnEnable/OnDisable in line with its object's active state and enabled flag.</summary>
        internal static void UpdateState(MonoBehaviour mb) {
            if (loading || !Object.Alive(mb)) return;
            bool act = mb.go.activeInHierarchy;
            if (act && !mb.awoken) {
                mb.awoken = true;
                Send(mb, "Awake");
                if (!Object.Alive(mb)) return;
                act = mb.go.activeInHierarchy;
            }
            if (!act) StopCoroutines(mb, c => true);
            bool want = act && mb.enabled;
            if (want != mb.onEnabled) {
                mb.onEnabled = want;
                Send(mb, want ? "OnEnable" : "OnDisable");
            }
        }

        internal static void Refresh(GameObject root) {
            foreach (var mb in Behaviours(root)) UpdateState(mb);
        }

        static List<MonoBehaviour> Behaviours(GameObject root) {
            var l = new List<MonoBehaviour>();
            void Walk(Transform t) {
                l.AddRange(t.gameObject.components.OfType<MonoBehaviour>());
                foreach (var c in t.children) Walk(c);
            }
            Walk(root.transform);
            return l;
        }

        internal static void SendAll(string name, object arg) {
            foreach (var mb in behaviours.ToArray()) if (Object.Alive(mb) && mb.go.activeInHierarchy) Send(mb, name, arg);
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine, string name) {
            if (routine == null) return null;
            if (!mb.go.activeInHierarchy) {
                Debug.LogError("Coroutine couldn't be started because the game object '" + mb.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = mb, routine = routine, methodName = name };
            coroutines.Add(c);
            Step(c);
            return c;
        }

        /// <summary>Runs a coroutine to its next yield; when it ends, coroutines waiting for it go on at once.</summary>
        static void Step(Coroutine c) {
            bool more;
            c.running = true;
            try { more = c.routine.MoveNext(); } catch (Exception e) { LogException(e); more = false; }
            c.running = false;
            if (!more || c.done) {
                c.done = true;
                coroutines.Remove(c);
                foreach (var w in coroutines.ToArray()) if (w.waitFor == c && !w.running && !w.done) Step(w);
                return;
            }
            c.resumeFrame = Time.frameCount + 1;
            c.resumeTime = 0;
            c.waitFor = null;
            // Any other yielded value, null included, waits only for the next frame. Unity resumes
            // a routine that yields WaitForEndOfFrame at the end of the same frame, and one that
            // yields WaitForFixedUpdate after the next fixed step.
            switch (c.routine.Current) {
                case WaitForSeconds w: c.resumeTime = Time.time + w.seconds; break;
                case Coroutine other: c.waitFor = other; break;
                case IEnumerator e: c.waitFor = StartCoroutine(c.owner, e, null); break;
            }
        }

        internal static void StopCoroutines(MonoBehaviour mb, Func<Coroutine, bool> which) {
            foreach (var c in coroutines.ToArray())
                if (c.owner == (object)mb && which(c)) { c.done = true; coroutines.Remove(c); }
        }

        static void RunCoroutines() {
            foreach (var c in coroutines.ToArray()) {
                if (c.done || Time.frameCount < c.resumeFrame || Time.time < c.resumeTime) continue;
                if (c.waitFor != null && !c.waitFor.done) continue;
                Step(c);
            }
        }

        // ---- destroy ----

        internal static void Destroy(Object o, float t) {
            if (!Object.Alive(o)) return;
            if (t <= 0) o.pendingDestroy = true;
            destroys.Add((o, Time.time + Math.Max(0, t)));
        }

        static void RunDestroys() {
            for (int pass = 0; pass < 100; pass++) {
                var due = destroys.Where(d => d.due <= Time.time).ToList();
                if (due.Count == 0) return;
                destroys.RemoveAll(d => d.due <= Time.time);
                foreach (var d in due) DestroyNow(d.obj);
            }
        }

        internal static void DestroyNow(Object o) {
            if (!Object.Alive(o)) return;
            if (o is GameObject go) {
                var mbs = Behaviours(go);
                foreach (var mb in mbs) {
                    StopCoroutines(mb, c => true);
                    if (mb.onEnabled) { mb.onEnabled = false; Send(mb, "OnDisable"); }
                }
                foreach (var mb in mbs) if (mb.awoken && !mb.isDestroyed) Send(mb, "OnDestroy");
                var t = go.transform;
                t.parentT?.children.Remove(t);
                t.parentT = null;
                MarkDestroyed(t);
                objects.RemoveAll(g => g.isDestroyed);
                behaviours.RemoveAll(b => b.isDestroyed);
            } else if (o is Transform) {
                Debug.LogError("Destroying the transform component is not permitted.");
            } else if (o is Component c) {
                if (c is MonoBehaviour mb) {
                    StopCoroutines(mb, x => true);
                    if (mb.onEnabled) { mb.onEnabled = false; Send(mb, "OnDisable"); }
                    if (mb.awoken) Send(mb, "OnDestroy");
                    behaviours.Remove(mb);
                }
                c.go.components.Remove(c);
                c.isDestroyed = true;
            } else {
                o.isDestroyed = true;
            }
        }

        static void MarkDestroyed(Transform t) {
            t.gameObject.isDestroyed = true;
            foreach (var c in t.gameObject.components) c.isDestroyed = true;
            foreach (var ch in t.children) MarkDestroyed(ch);
        }

        internal static bool DestroyPending(Component c) {
            if (c.pendingDestroy) return true;
            for (var t = c.transform; t != null; t = t.parentT) if (t.gameObject.pendingDestroy) return true;
            return false;
        }

        internal static void DontDestroyOnLoad(Object target) {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.sceneData = SceneManager.DontDestroyScene;
        }

        // ---- player loop ----

        internal static void RunFrame(float dt) {
            Input.BeginFrame();
            Time.BeginFrame(dt);
            RunStarts();
            Time.fixedAccum += Time.deltaTime;
            // Takes as many fixed steps as the accumulated time covers, with no upper bound, so a
            // deltaTime of 0.05 with a fixedDeltaTime of 0.02 gives two steps and leaves 0.01 for
            // the next frame. Unity caps the time one frame can feed to fixed steps with
            // Time.maximumDeltaTime.
            while (Time.fixedAccum >= Time.fixedDeltaTime - 1e-6f) {
                Time.fixedAccum -= Time.fixedDeltaTime;
                Time.inFixed = true;
                foreach (var mb in behaviours.ToArray()) if (mb.onEnabled && mb.started && !mb.isDestroyed) Send(mb, "FixedUpdate");
                Physics.Step(Time.fixedDeltaTime);
                Time.inFixed = false;
            }
            foreach (var mb in behaviours.ToArray()) if (mb.onEnabled && mb.started && !mb.isDestroyed) Send(mb, "Update");
            // No LateUpdate is sent, whereas Unity calls LateUpdate on each enabled behaviour
            // after Update and after the coroutines resumed from yield null.
            RunCoroutines();
            RunDestroys();
        }

        /// <summary>Start for every enabled behaviour on an active object that has not started yet (again for ones those Starts create).</summary>
        static void RunStarts() {
            for (int pass = 0; pass < 100; pass++) {
                var todo = behaviours.Where(b => b.onEnabled && !b.started && !b.isDestroyed).ToList();
                if (todo.Count == 0) return;
                foreach (var mb in todo) {
                    if (!mb.onEnabled || mb.isDestroyed) continue;
                    mb.started = true;
                    if (Send(mb, "Start") is IEnumerator e) mb.StartCoroutine(e);
                }
            }
        }

        internal static void Reset() {
            // Destroyed with OnDisable/OnDestroy, so handlers on static events are taken off.
            foreach (var go in objects.ToArray()) if (go.transform.parentT == null) DestroyNow(go);
            foreach (var go in objects) MarkDestroyed(go.transform);
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            destroys.Clear();
            loading = false;
        }
    }
}
