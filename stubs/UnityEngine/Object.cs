// Stand-in for the Unity engine (UnityEngine): objects, components and their lifecycle.
// Not Unity's code; it runs the game's scripts the way the engine does, driven by EngineLoop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        string _name;
        internal bool destroyed;
        public virtual string name { get => _name; set => _name = value; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.destroyed, bNull = ReferenceEquals(b, null) || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => base.GetHashCode();
        /// <summary>
        /// This stub gives the bare name; Unity's Object.ToString adds the type in parentheses
        /// after the name.
        /// </summary>
        public override string ToString() => name;

        /// <summary>The game destroys whole objects only; that takes effect at the end of the frame.</summary>
        public static void Destroy(GameObject obj, float t = 0f) => EngineLoop.ScheduleDestroy(obj, t);

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            go.transform.root.gameObject.keptAcrossScenes = true;
        }

        public static GameObject Instantiate(GameObject original) => GameObject.Copy(original, null);

        public static GameObject Instantiate(GameObject original, Transform parent) => GameObject.Copy(original, parent);

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            var copy = GameObject.Copy(original, null, false);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            copy.Activate();
            return copy;
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return EngineLoop.Live.Where(g => g.activeInHierarchy)
                .SelectMany(g => g.components).OfType<T>().ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool keptAcrossScenes, isAsset;
        bool _activeSelf = true;

        public string tag = "Untagged";
        public Transform transform { get; private set; }

        public GameObject(string name = "GameObject", params Type[] types)
        {
            this.name = name;
            transform = types.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            transform.gameObject = this;
            components.Add(transform);
            foreach (var t in types.Where(t => !typeof(Transform).IsAssignableFrom(t))) AddComponent(t);
            EngineLoop.Created(this);
            if (!EngineLoop.copying) Activate();
        }

        /// <summary>A prefab: an asset outside any scene, on which no lifecycle runs.</summary>
        public static GameObject Asset(string name, params Type[] types)
        {
            EngineLoop.buildingAsset = true;
            try { return new GameObject(name, types); } finally { EngineLoop.buildingAsset = false; }
        }

        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        internal bool IsLive => !isAsset && !destroyed && EngineLoop.Live.Contains(this);

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            bool was = activeInHierarchy;
            _activeSelf = value;
            if (IsLive && was != activeInHierarchy) EngineLoop.ActiveChanged(this, activeInHierarchy);
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public Component GetComponent(Type t) => components.FirstOrDefault(t.IsInstanceOfType);
        /// <summary>
        /// This stub searches children whether they are active or not; Unity's
        /// GetComponentsInChildren skips inactive children unless includeInactive is passed.
        /// </summary>
        public T[] GetComponentsInChildren<T>() =>
            components.OfType<T>().Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>())).ToArray();

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(r.type) == null) AddComponent(r.type);
            var c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            components.Add(c);
            if (IsLive && activeInHierarchy) EngineLoop.Wake(c);
            return c;
        }

        internal void RemoveComponentNow(Component c)
        {
            EngineLoop.Disable(c);
            c.destroyed = true;
            components.Remove(c);
        }

        /// <summary>
        /// An unknown tag gives an empty array in this stub, unlike Unity, which throws for a tag
        /// that is not defined.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            EngineLoop.Live.Where(g => g.tag == tag && g.activeInHierarchy).ToArray();

        /// <summary>Calls every method of that name (private or public) on the object's scripts.</summary>
        public void SendMessage(string methodName, object value = null)
        {
            foreach (var c in components.ToArray())
            {
                // A component without the method is passed over silently, even when no component
                // has it; Unity's default SendMessage logs an error when nothing receives the
                // message.
                var m = EngineLoop.FindMethod(c.GetType(), methodName, value == null ? 0 : 1);
                if (m != null) EngineLoop.Run(() => m.Invoke(c, value == null ? null : new[] { value }));
            }
        }

        internal static GameObject Copy(GameObject original, Transform parent, bool activate = true)
        {
            EngineLoop.copying = true;
            GameObject copy;
            try { copy = CopyTree(original, original.name + "(Clone)"); } finally { EngineLoop.copying = false; }
            if (parent != null) copy.transform.SetParent(parent, false);
            if (activate) copy.Activate();
            return copy;
        }

        static GameObject CopyTree(GameObject original, string name)
        {
            var copy = new GameObject(name, original.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            copy.tag = original.tag;
            copy._activeSelf = original._activeSelf;
            copy.transform.CopyPlacement(original.transform);
            foreach (var c in original.components.Where(c => !(c is Transform)))
                copy.components.Add(c.CloneTo(copy));
            foreach (var child in original.transform.children.ToArray())
                CopyTree(child.gameObject, child.gameObject.name).transform.SetParent(copy.transform, false);
            return copy;
        }

        internal void Activate()
        {
            if (IsLive && activeInHierarchy) EngineLoop.ActiveChanged(this, true);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public string tag => gameObject.tag;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();

        internal bool awoken, enableCalled, started;

        internal virtual Component CloneTo(GameObject owner)
        {
            // MemberwiseClone copies fields shallowly, so a field that points at another object or
            // component inside the copied tree still points at the original; Unity's Instantiate
            // points such references at the copies.
            var c = (Component)MemberwiseClone();
            c.gameObject = owner;
            c.awoken = c.enableCalled = c.started = false;
            return c;
        }
    }

    public class Behaviour : Component
    {
        bool _enabled = true;
        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (!gameObject.IsLive || !gameObject.activeInHierarchy) return;
                if (value) EngineLoop.Wake(this); else EngineLoop.Disable(this);
            }
        }
    }

    public class Coroutine
    {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal float resumeAt;
        internal Func<bool> until;
        internal bool finished;
        internal int lastStep;
        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitUntil : YieldInstruction
    {
        internal readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => EngineLoop.StartCoroutine(this, routine);

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) routine.finished = true;
        }

        /// <summary>Stops only coroutines that were started by name, and none are here.</summary>
        public void StopCoroutine(string methodName) { }

        public void StopAllCoroutines() => EngineLoop.StopCoroutines(this);

        public void Invoke(string methodName, float time) => EngineLoop.Invoke(this, methodName, time);
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type type;
        public RequireComponent(Type type) { this.type = type; }
    }

    public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    public sealed class SerializeField : Attribute { }
    public sealed class HideInInspector : Attribute { }
    public sealed class SpaceAttribute : Attribute { public SpaceAttribute(float height = 8) { } }
}
