// Stand-in for the Unity engine, written from this game's calls: the object model (Object, GameObject,
// Component, Behaviour, MonoBehaviour) with destroyed objects comparing equal to null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's object model. Each Object gets an increasing instance id, and destroyed
    /// ones compare equal to null. A GameObject starts with a Transform as its first component.
    /// Registering, destroying, finding, activation changes, enable changes and coroutines are
    /// handed to Host.
    /// </summary>
    public enum FindObjectsInactive { Exclude, Include }
    /// <summary>
    /// Only four shapes exist here; Unity's PrimitiveType also has Plane and Quad.
    /// </summary>
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube }
    public enum Space { World, Self }

    public class Object
    {
        private static int nextInstanceId;
        private readonly int instanceId = ++nextInstanceId;
        private string objectName = string.Empty;
        internal bool isDestroyed;

        public string name
        {
            get => GetName();
            set => SetName(value);
        }

        internal virtual string GetName() => objectName;
        internal virtual void SetName(string value) => objectName = value ?? string.Empty;

        public int GetInstanceID() => instanceId;

        // Destroyed objects answer null to ==, != and bool, as the engine's objects do.
        private static bool IsNull(Object o) => o is null || o.isDestroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a);
            bool bNull = IsNull(b);
            if (aNull || bNull)
            {
                return aNull && bNull;
            }

            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !IsNull(o);

        public override bool Equals(object other) => other is Object o ? this == o : other is null && IsNull(this);
        public override int GetHashCode() => instanceId;
        public override string ToString() => $"{name} ({GetType().Name})";

        public static void Destroy(Object obj) => Host.QueueDestroy(obj);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Cloner.Clone(original, parent, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Cloner.Clone(original, null, position, rotation);

        public static T FindAnyObjectByType<T>() where T : Object => FindAnyObjectByType<T>(FindObjectsInactive.Exclude);

        public static T FindAnyObjectByType<T>(FindObjectsInactive inactive) where T : Object
        {
            foreach (T found in Host.FindAll<T>(inactive == FindObjectsInactive.Include))
            {
                return found;
            }

            return null;
        }

        public static T[] FindObjectsByType<T>() where T : Object => Host.FindAll<T>(false).ToArray();
        public static T[] FindObjectsByType<T>(FindObjectsInactive inactive) where T : Object => Host.FindAll<T>(inactive == FindObjectsInactive.Include).ToArray();
    }

    public class ScriptableObject : Object
    {
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool activeSelfValue = true;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, Array.Empty<Type>())
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = Array.IndexOf(components, typeof(RectTransform)) >= 0;
            Transform t = rect ? new RectTransform() : new Transform();
            t.gameObject = this;
            transform = t;
            this.components.Add(t);
            Host.Register(this);
            foreach (Type type in components)
            {
                if (!typeof(Transform).IsAssignableFrom(type))
                {
                    AddComponent(type);
                }
            }
        }

        public Transform transform { get; }
        public GameObject gameObject => this;
        /// <summary>
        /// Any string is accepted as a tag here, whereas Unity throws when a tag is set that is not
        /// defined in the project.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool activeSelf => activeSelfValue;
        public bool activeInHierarchy => activeSelfValue && !isDestroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public bool CompareTag(string value) => tag == value;

        public void SetActive(bool value)
        {
            if (activeSelfValue == value)
            {
                return;
            }

            activeSelfValue = value;
            Host.RefreshHierarchy(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            // Required types go first, so a script finds them at its Awake.
            foreach (RequireComponent require in type.GetCustomAttributes<RequireComponent>(true))
            {
                foreach (Type needed in require.Types)
                {
                    if (needed != null && GetComponent(needed) == null)
                    {
                        AddComponent(needed.IsAbstract ? typeof(BoxCollider) : needed);
                    }
                }
            }

            Component component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            components.Add(component);
            Host.ComponentAdded(component);
            return component;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (!c.isDestroyed && type.IsInstanceOfType(c))
                {
                    return c;
                }
            }

            return null;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (!c.isDestroyed && c is T found)
                {
                    return found;
                }
            }

            return default;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            List<T> list = new List<T>();
            Collect(this, list, true, includeInactive);
            return list.Count > 0 ? list[0] : default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> list = new List<T>();
            Collect(this, list, true, includeInactive);
            return list.ToArray();
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy)
                {
                    continue;
                }

                T found = t.gameObject.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }

            return default;
        }

        private static void Collect<T>(GameObject go, List<T> list, bool children, bool includeInactive)
        {
            if (go.isDestroyed || (!includeInactive && !go.activeInHierarchy))
            {
                return;
            }

            foreach (Component c in go.components)
            {
                if (!c.isDestroyed && c is T found)
                {
                    list.Add(found);
                }
            }

            if (children)
            {
                foreach (Transform child in go.transform.children)
                {
                    Collect(child.gameObject, list, true, includeInactive);
                }
            }
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject go = new GameObject(type.ToString());
            MeshFilter filter = go.AddComponent<MeshFilter>();
            filter.primitive = type;
            go.AddComponent<MeshRenderer>();
            switch (type)
            {
                case PrimitiveType.Sphere:
                    go.AddComponent<SphereCollider>();
                    break;
                case PrimitiveType.Capsule:
                case PrimitiveType.Cylinder:
                    go.AddComponent<CapsuleCollider>();
                    break;
                default:
                    go.AddComponent<BoxCollider>();
                    break;
            }

            return go;
        }

        /// <summary>
        /// Matches only the exact name of active objects; Unity's Find also accepts a path with '/'
        /// separators to walk down the hierarchy.
        /// </summary>
        public static GameObject Find(string name)
        {
            foreach (GameObject go in Host.FindAll<GameObject>(false))
            {
                if (go.name == name)
                {
                    return go;
                }
            }

            return null;
        }
    }

    public class Component : Object
    {
        private GameObject owner;

        public GameObject gameObject
        {
            get => owner;
            internal set => owner = value;
        }

        public Transform transform => owner.transform;
        public string tag
        {
            get => owner.tag;
            set => owner.tag = value;
        }

        internal override string GetName() => owner != null ? owner.name : base.GetName();
        internal override void SetName(string value)
        {
            if (owner != null)
            {
                owner.name = value;
            }
        }

        public T GetComponent<T>() => owner.GetComponent<T>();
        public Component GetComponent(Type type) => owner.GetComponent(type);
        public T GetComponentInChildren<T>(bool includeInactive = false) => owner.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => owner.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => owner.GetComponentInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        private bool enabledValue = true;
        internal bool awoken;
        internal bool enableCalled;
        internal bool started;

        public bool enabled
        {
            get => enabledValue;
            set
            {
                if (enabledValue == value)
                {
                    return;
                }

                enabledValue = value;
                Host.Refresh(this);
            }
        }

        public bool isActiveAndEnabled => enableCalled && !isDestroyed;

        internal bool enabledSilently
        {
            set => enabledValue = value;
        }
    }

    public sealed class Coroutine
    {
        internal readonly IEnumerator routine;
        internal readonly MonoBehaviour owner;
        internal Func<bool> waitUntil;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float time) => seconds = time;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => Host.StartCoroutine(this, routine);
    }
}
