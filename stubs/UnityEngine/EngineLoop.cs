// Stand-in for the Unity engine (UnityEngine): the frame loop, scenes, coroutines and Invoke.
// Not Unity's code. The host (example/) registers scenes, loads the first one and runs frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal static readonly List<GameObject> Live = new List<GameObject>();
        internal static bool buildingAsset, copying;
        static List<GameObject> _sceneBeingBuilt;
        static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>();
        static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        static readonly List<(MonoBehaviour owner, string method, float at)> Invokes = new List<(MonoBehaviour, string, float)>();
        static readonly List<(GameObject go, float at)> Destroys = new List<(GameObject, float)>();
        static readonly Dictionary<(Type, string, int), MethodInfo> Methods = new Dictionary<(Type, string, int), MethodInfo>();
        internal static readonly List<AsyncOperation> Loads = new List<AsyncOperation>();

        /// <summary>The scene that Unity would load by this name: build creates its objects with their fields set.</summary>
        public static void RegisterScene(string name, Action build) => Scenes[name] = build;

        /// <summary>Loads a scene now: every object not kept across scenes is destroyed, then the scene is
        /// built and, once whole, its active objects get Awake and OnEnable.</summary>
        public static void LoadScene(string name)
        {
            foreach (var go in Live.Where(g => g.transform.parent == null && !g.keptAcrossScenes).ToList()) DestroyNow(go);
            _sceneBeingBuilt = new List<GameObject>();
            List<GameObject> built;
            try { Scenes[name](); }
            finally { built = _sceneBeingBuilt; _sceneBeingBuilt = null; }
            Live.AddRange(built);
            foreach (var go in built.Where(g => g.activeInHierarchy))
                foreach (var c in go.components.ToList()) Wake(c);
        }

        /// <summary>Runs one frame: pending scene loads, Start, Update, Invoke, coroutines, then destroys.</summary>
        public static void Frame(float deltaTime = 1f / 60)
        {
            foreach (var op in Loads.Where(o => o.allowSceneActivation).ToList())
            {
                Loads.Remove(op);
                LoadScene(op.sceneName);
                op.isDone = true;
            }
            Time.Advance(deltaTime);
            var behaviours = Live.Where(g => g.activeInHierarchy).SelectMany(g => g.components)
                .OfType<Behaviour>().ToList();
            foreach (var b in behaviours.Where(b => !b.started && b.enabled && b.awoken && Alive(b)))
            {
                b.started = true;
                Call(b, "Start");
            }
            // Only Start and Update are called in this frame loop. Unity also calls FixedUpdate
            // and LateUpdate, which no script gets here.
            foreach (var b in behaviours.Where(b => b.started && b.enabled && Alive(b))) Call(b, "Update");
            foreach (var inv in Invokes.Where(i => i.at <= Time.time).ToList())
            {
                Invokes.Remove(inv);
                if (inv.owner == null) continue;
                var m = FindMethod(inv.owner.GetType(), inv.method, 0);
                if (m == null) Debug.Log("Trying to Invoke method: " + inv.method + " couldn't be called.");
                else Run(() => m.Invoke(inv.owner, null));
            }
            foreach (var co in Coroutines.ToList())
            {
                if (co.finished || co.owner == null || !co.owner.gameObject.activeInHierarchy) { Coroutines.Remove(co); continue; }
                if (co.lastStep == Time.frameCount || co.resumeAt > Time.time) continue;
                if (co.until != null && !co.until()) continue;
                Step(co);
            }
            foreach (var d in Destroys.Where(d => d.at <= Time.time).ToList())
            {
                Destroys.Remove(d);
                DestroyNow(d.go);
            }
            Input.EndFrame();
        }

        /// <summary>Runs frames for the given simulated time.</summary>
        public static void Run(float seconds)
        {
            for (var t = 0f; t < seconds - 1e-4f; t += 1f / 60) Frame();
        }

        /// <summary>Destroys every object and forgets all timers: a fresh start, as a new launch of the game.</summary>
        public static void Reset()
        {
            foreach (var go in Live.Where(g => g.transform.parent == null).ToList()) DestroyNow(go);
            Live.Clear();
            Coroutines.Clear();
            Invokes.Clear();
            Destroys.Clear();
            Loads.Clear();
            Time.Reset();
            Input.Reset();
        }

        internal static void Created(GameObject go)
        {
            if (buildingAsset) { go.isAsset = true; return; }
            if (_sceneBeingBuilt != null) { _sceneBeingBuilt.Add(go); return; }
            Live.Add(go);
        }

        internal static bool Alive(Component c) => !c.destroyed && !c.gameObject.destroyed;

        internal static void Wake(Component c)
        {
            if (!c.awoken) { c.awoken = true; Call(c, "Awake"); }
            if (c is Behaviour b && b.enabled && !c.enableCalled && Alive(c) && c.gameObject.activeInHierarchy)
            {
                c.enableCalled = true;
                Call(c, "OnEnable");
            }
        }

        internal static void Disable(Component c)
        {
            if (!c.enableCalled) return;
            c.enableCalled = false;
            Call(c, "OnDisable");
        }

        internal static void ActiveChanged(GameObject go, bool active)
        {
            if (go.activeInHierarchy != active) return;
            foreach (var c in go.components.ToList())
            {
                if (active) Wake(c);
                else
                {
                    Disable(c);
                    if (c is MonoBehaviour mb) StopCoroutines(mb);
                }
            }
            foreach (var child in go.transform.children.ToList())
                if (child.gameObject.activeSelf) ActiveChanged(child.gameObject, active);
        }

        internal static void ScheduleDestroy(GameObject go, float delay) => Destroys.Add((go, Time.time + delay));

        /// <summary>
        /// A destroyed object's scripts get OnDisable but never OnDestroy in this stub, unlike
        /// Unity, which calls OnDestroy on destroyed scripts that had been active.
        /// </summary>
        static void DestroyNow(GameObject go)
        {
            if (go.destroyed) return;
            foreach (var child in go.transform.children.ToList()) DestroyNow(child.gameObject);
            if (go.activeInHierarchy) foreach (var c in go.components) Disable(c);
            foreach (var c in go.components) c.destroyed = true;
            go.destroyed = true;
            Live.Remove(go);
            go.transform.parent?.children.Remove(go.transform);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.Log("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(owner, routine);
            Coroutines.Add(co);
            Step(co);
            return co;
        }

        static void Step(Coroutine co)
        {
            co.lastStep = Time.frameCount;
            co.until = null;
            co.resumeAt = 0;
            while (co.stack.Count > 0 && !co.finished)
            {
                var top = co.stack.Peek();
                if (!Run(top.MoveNext)) { co.stack.Pop(); continue; }
                switch (top.Current)
                {
                    case WaitForSeconds w: co.resumeAt = Time.time + w.seconds; return;
                    case WaitUntil u: co.until = u.predicate; return;
                    case IEnumerator nested: co.stack.Push(nested); continue;
                    case Coroutine other: co.until = () => other.finished; return;
                    default: return;
                }
            }
            co.finished = true;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var co in Coroutines.Where(c => c.owner == owner)) co.finished = true;
        }

        internal static void Invoke(MonoBehaviour owner, string method, float delay) => Invokes.Add((owner, method, Time.time + delay));

        internal static MethodInfo FindMethod(Type type, string name, int parameterCount)
        {
            if (Methods.TryGetValue((type, name, parameterCount), out var found)) return found;
            for (var t = type; t != null && found == null; t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == parameterCount);
            return Methods[(type, name, parameterCount)] = found;
        }

        static void Call(Component c, string method)
        {
            var m = FindMethod(c.GetType(), method, 0);
            if (m != null) Run(() => m.Invoke(c, null));
        }

        /// <summary>Runs reflected code and rethrows a script's own exception as it was thrown.</summary>
        internal static T Run<T>(Func<T> action)
        {
            // An exception thrown by a script leaves the whole frame in this stub, so the scripts
            // and coroutines still to run in it are skipped. Unity logs such an exception and goes
            // on with the other scripts.
            try { return action(); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
        }
    }
}
