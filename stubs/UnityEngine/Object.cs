// Stand-in for the Unity engine's object model (Object, GameObject, Component, Behaviour,
// MonoBehaviour, ScriptableObject); not Unity's code. Lifecycle calls, coroutines and frames are
// driven by EngineHost.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        private string _name;

        internal bool Destroyed;

        public virtual string name
        {
            get => _name;
            set => _name = value;
        }

        /// <summary>
        /// A destroyed object compares equal to null, as in the engine.
        /// </summary>
        public static bool operator ==(Object x, Object y)
        {
            bool xAlive = IsAlive(x);
            bool yAlive = IsAlive(y);
            return xAlive && yAlive ? ReferenceEquals(x, y) : xAlive == yAlive;
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public static implicit operator bool(Object o) => IsAlive(o);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && !IsAlive(this);

        public override int GetHashCode() => base.GetHashCode();

        public static void Destroy(Object obj) => EngineHost.Destroy(obj);

        public static T FindObjectOfType<T>() where T : Object => EngineHost.FindObjectOfType<T>();

        private static bool IsAlive(Object o) => !ReferenceEquals(o, null) && !o.Destroyed;
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();
        internal readonly int SceneBuildIndex;
        internal bool Dying;
        private bool _activeSelf = true;

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            transform = new Transform();
            transform.gameObject = this;
            Components.Add(transform);
            SceneBuildIndex = EngineHost.Created(this);
        }

        public GameObject gameObject => this;

        public Transform transform { get; }

        /// <summary>
        /// Any string is accepted, whereas Unity throws when the tag is not defined in the
        /// project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy => _activeSelf && !Dying && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (_activeSelf == value)
            {
                return;
            }

            _activeSelf = value;
            EngineHost.Refresh(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>
        /// Adds the components that the type requires first, then wakes the new one at once if
        /// this object is active.
        /// </summary>
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (GetComponent(required.Type) == null)
                {
                    AddComponent(required.Type);
                }
            }

            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            Serialized.Fill(component);
            Components.Add(component);
            EngineHost.Refresh(component);
            return component;
        }

        public Component GetComponent(Type type) => Components.Find(type.IsInstanceOfType);

        public T GetComponent<T>()
        {
            foreach (Component component in Components)
            {
                if (component is T found)
                {
                    return found;
                }
            }

            return default;
        }

        /// <summary>
        /// Inactive parent objects are searched too, whereas Unity's GetComponentInParent skips
        /// inactive parents unless includeInactive is passed.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }

            return default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(this, found, includeInactive);
            return found.ToArray();
        }

        private static void Collect<T>(GameObject gameObject, List<T> found, bool includeInactive)
        {
            if (!includeInactive && !gameObject.activeInHierarchy)
            {
                return;
            }

            foreach (Component component in gameObject.Components)
            {
                if (component is T item)
                {
                    found.Add(item);
                }
            }

            for (int i = 0; i < gameObject.transform.childCount; i++)
            {
                Collect(gameObject.transform.GetChild(i).gameObject, found, includeInactive);
            }
        }
    }

    public class Component : Object
    {
        internal bool Dying;

        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;

        internal bool Awoken;
        internal bool Running;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value)
                {
                    return;
                }

                _enabled = value;
                EngineHost.Refresh(this);
            }
        }

        internal virtual void Awaken()
        {
        }

        internal virtual void Enable()
        {
        }

        internal virtual void Disable()
        {
        }

        internal virtual void Destroying()
        {
        }
    }

    /// <summary>
    /// The engine calls a script's Awake, OnEnable, Start, Update, LateUpdate, OnDisable,
    /// OnDestroy and OnApplicationQuit by name, whatever their access and on whichever class of
    /// its hierarchy they are declared.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool Started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }

            return EngineHost.StartCoroutine(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
            {
                routine.Done = true;
            }
        }

        /// <summary>
        /// Internal here, while Unity's StopAllCoroutines is public to scripts.
        /// </summary>
        internal void StopAllCoroutines() => EngineHost.StopCoroutines(this);

        internal override void Awaken() => EngineHost.Send(this, "Awake");

        internal override void Enable()
        {
            EngineHost.Send(this, "OnEnable");
            if (!Started)
            {
                EngineHost.PendingStart.Add(this);
            }
        }

        internal override void Disable()
        {
            EngineHost.Send(this, "OnDisable");
            if (!gameObject.activeInHierarchy)
            {
                StopAllCoroutines();
            }
        }

        internal override void Destroying()
        {
            StopAllCoroutines();
            EngineHost.Send(this, "OnDestroy");
        }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// No Awake or OnEnable is sent to the new instance, unlike Unity, which calls both on a
        /// ScriptableObject when it is created.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            var instance = (T)Activator.CreateInstance(typeof(T), true);
            instance.name = typeof(T).Name;
            Serialized.Fill(instance);
            return instance;
        }
    }
}
