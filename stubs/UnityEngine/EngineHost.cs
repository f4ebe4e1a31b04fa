// Stand-in for the Unity engine's player loop; not Unity's code. The host (the example, the
// tests) lays out scenes, runs frames with a delta time of its choosing and quits.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal static readonly List<MonoBehaviour> PendingStart = new List<MonoBehaviour>();

        private static readonly List<GameObject> Objects = new List<GameObject>();
        private static readonly List<Behaviour> RunningBehaviours = new List<Behaviour>();
        private static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        private static readonly List<Object> DestroyQueue = new List<Object>();
        private static readonly Dictionary<(Type, string), MethodInfo> Messages = new Dictionary<(Type, string), MethodInfo>();

        private static List<GameObject> _spawned;
        private static int _spawningScene = -1;

        /// <summary>
        /// Lays out objects as a scene or prefab does: nothing wakes until the whole layout, with
        /// its serialized fields, exists. Objects made outside a scene's layout belong to no scene.
        /// </summary>
        public static void Spawn(Action layout) => Spawn(layout, -1);

        internal static void Spawn(Action layout, int sceneBuildIndex)
        {
            List<GameObject> outer = _spawned;
            int outerScene = _spawningScene;
            _spawned = new List<GameObject>();
            _spawningScene = sceneBuildIndex;
            List<GameObject> spawned = _spawned;
            try
            {
                layout();
            }
            finally
            {
                _spawned = outer;
                _spawningScene = outerScene;
            }

            if (_spawned != null)
            {
                _spawned.AddRange(spawned);
                return;
            }

            foreach (GameObject gameObject in spawned)
            {
                Transform parent = gameObject.transform.parent;
                if (parent == null || !spawned.Contains(parent.gameObject))
                {
                    Refresh(gameObject);
                }
            }
        }

        /// <summary>
        /// One frame: scene loading, Start (not for what is about to be destroyed), Update,
        /// coroutines, animators, LateUpdate, coroutines waiting for the end of the frame, then the
        /// objects destroyed during it.
        /// </summary>
        public static void RunFrame(float deltaTime = 1f / 60f)
        {
            // No FixedUpdate, physics or rendering step runs in this frame, unlike Unity's player
            // loop.
            Time.frameCount++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;

            SceneManager.Advance();
            while (PendingStart.Count > 0)
            {
                MonoBehaviour[] starting = PendingStart.ToArray();
                PendingStart.Clear();
                foreach (MonoBehaviour behaviour in starting)
                {
                    if (behaviour.Running && !behaviour.Started && !DestroyQueue.Contains(behaviour) && !DestroyQueue.Contains(behaviour.gameObject))
                    {
                        behaviour.Started = true;
                        Send(behaviour, "Start");
                    }
                }
            }

            SendToRunning("Update");
            ResumeCoroutines(false);
            foreach (Behaviour behaviour in RunningBehaviours.ToArray())
            {
                if (behaviour.Running && behaviour is Animator animator)
                {
                    animator.Advance(deltaTime);
                }
            }

            SendToRunning("LateUpdate");
            ResumeCoroutines(true);

            while (DestroyQueue.Count > 0)
            {
                Object obj = DestroyQueue[0];
                DestroyQueue.RemoveAt(0);
                DestroyNow(obj);
            }
        }

        /// <summary>
        /// Runs frames of the given delta time until the condition holds; false when it never did
        /// within maxFrames.
        /// </summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames = 10000, float deltaTime = 1f / 60f)
        {
            for (int i = 0; i < maxFrames && !condition(); i++)
            {
                RunFrame(deltaTime);
            }

            return condition();
        }

        public static void RunSeconds(float seconds, float deltaTime = 1f / 60f)
        {
            float end = Time.time + seconds;
            while (Time.time < end - deltaTime / 2f)
            {
                RunFrame(deltaTime);
            }
        }

        /// <summary>
        /// Quits as the player does: OnApplicationQuit, Application.quitting, then every object is
        /// destroyed.
        /// </summary>
        public static void Quit()
        {
            SendToRunning("OnApplicationQuit");
            Application.RaiseQuitting();
            DestroyAll();
        }

        /// <summary>
        /// A fresh world for the next run: every object is destroyed (without a quit), and time,
        /// scenes, screen, cursor, player prefs and quit handlers start over.
        /// </summary>
        public static void Reset()
        {
            DestroyAll();
            Coroutines.Clear();
            PendingStart.Clear();
            Time.time = 0f;
            Time.deltaTime = 0f;
            Time.frameCount = 0;
            SceneManager.Reset();
            Application.Reset();
            Screen.Reset();
            Cursor.visible = true;
            PlayerPrefs.DeleteAll();
        }

        public static void AddScene(int sceneBuildIndex, Action layout) => SceneManager.Layouts[sceneBuildIndex] = layout;

        internal static int Created(GameObject gameObject)
        {
            Objects.Add(gameObject);
            _spawned?.Add(gameObject);
            return _spawningScene;
        }

        internal static void Refresh(GameObject gameObject)
        {
            if (_spawned != null || gameObject.Destroyed)
            {
                return;
            }

            foreach (Component component in gameObject.Components.ToArray())
            {
                Refresh(component);
            }

            for (int i = 0; i < gameObject.transform.childCount; i++)
            {
                Refresh(gameObject.transform.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// Awake when the object is first active (even for a disabled behaviour), then OnEnable or
        /// OnDisable when the behaviour starts or stops taking part.
        /// </summary>
        internal static void Refresh(Component component)
        {
            if (_spawned != null || !(component is Behaviour behaviour) || behaviour.Destroyed)
            {
                return;
            }

            bool active = behaviour.gameObject.activeInHierarchy && !behaviour.Dying;
            if (active && !behaviour.Awoken)
            {
                behaviour.Awoken = true;
                behaviour.Awaken();
                active = behaviour.gameObject.activeInHierarchy && !behaviour.Dying;
            }

            bool running = active && behaviour.enabled;
            if (running && !behaviour.Running)
            {
                behaviour.Running = true;
                RunningBehaviours.Add(behaviour);
                behaviour.Enable();
            }
            else if (!running && behaviour.Running)
            {
                behaviour.Running = false;
                RunningBehaviours.Remove(behaviour);
                behaviour.Disable();
            }
        }

        internal static void Send(Behaviour behaviour, string message)
        {
            Type type = behaviour.GetType();
            if (!Messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; method == null && t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
                {
                    // Only methods without parameters are found. A message or animation event
                    // method that takes an argument is never called here, which Unity would call.
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }

                Messages[(type, message)] = method;
            }

            // An exception thrown by the method is not wrapped and leaves this call, aborting the
            // rest of the frame or lifecycle step, whereas Unity logs a script's exception and
            // goes on with the other scripts. A Start declared as IEnumerator is invoked, but its
            // result is dropped, where Unity runs it as a coroutine.
            method?.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, null, null);
        }

        /// <summary>
        /// Calls the named method on every script of the object, as animation events do.
        /// </summary>
        internal static void SendMessage(GameObject gameObject, string message)
        {
            // A message that no script defines is skipped silently, while Unity logs an error when
            // an animation event finds no receiver.
            foreach (Component component in gameObject.Components.ToArray())
            {
                if (component is MonoBehaviour behaviour)
                {
                    Send(behaviour, message);
                }
            }
        }

        internal static T FindObjectOfType<T>() where T : Object
        {
            foreach (GameObject gameObject in Objects)
            {
                T found = gameObject.activeInHierarchy ? gameObject.GetComponent<T>() : null;
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        internal static Camera MainCamera()
        {
            foreach (GameObject gameObject in Objects)
            {
                Camera camera = gameObject.tag == "MainCamera" ? gameObject.GetComponent<Camera>() : null;
                if (camera != null && camera.Running)
                {
                    return camera;
                }
            }

            return null;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine(owner, routine);
            Coroutines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine coroutine in Coroutines)
            {
                if (coroutine.Owner == (object)owner)
                {
                    coroutine.Done = true;
                }
            }
        }

        /// <summary>
        /// Runs the coroutine up to its next wait. A yielded IEnumerator (a CustomYieldInstruction
        /// too) runs inside it until it ends.
        /// </summary>
        private static void Step(Coroutine coroutine)
        {
            while (!coroutine.Done)
            {
                IEnumerator routine = coroutine.Routines.Peek();
                if (!routine.MoveNext())
                {
                    coroutine.Routines.Pop();
                    coroutine.Done = coroutine.Done || coroutine.Routines.Count == 0;
                    continue;
                }

                if (routine.Current is IEnumerator nested)
                {
                    coroutine.Routines.Push(nested);
                    continue;
                }

                coroutine.Wait = routine.Current;
                coroutine.WaitFrame = Time.frameCount;
                coroutine.WaitUntilTime = routine.Current is WaitForSeconds wait ? Time.time + wait.Seconds : 0f;
                return;
            }
        }

        private static void ResumeCoroutines(bool endOfFrame)
        {
            Coroutines.RemoveAll(coroutine => coroutine.Done);
            foreach (Coroutine coroutine in Coroutines.ToArray())
            {
                // Any other yielded value, such as an AsyncOperation or WaitForFixedUpdate,
                // resumes on the next frame, whereas Unity waits for the operation to finish or
                // for the next fixed update.
                bool resume = coroutine.Wait is WaitForEndOfFrame
                    ? endOfFrame
                    : !endOfFrame && Time.frameCount > coroutine.WaitFrame && coroutine.Wait switch
                    {
                        WaitForSeconds _ => Time.time >= coroutine.WaitUntilTime,
                        Coroutine other => other.Done,
                        _ => true
                    };
                if (resume && !coroutine.Done)
                {
                    Step(coroutine);
                }
            }
        }

        private static void SendToRunning(string message)
        {
            foreach (Behaviour behaviour in RunningBehaviours.ToArray())
            {
                if (behaviour.Running && behaviour is MonoBehaviour script)
                {
                    Send(script, message);
                }
            }
        }

        internal static void Destroy(Object obj)
        {
            if (!ReferenceEquals(obj, null) && !DestroyQueue.Contains(obj))
            {
                DestroyQueue.Add(obj);
            }
        }

        /// <summary>
        /// The object leaves play first (OnDisable), then each woken script gets OnDestroy.
        /// </summary>
        internal static void DestroyNow(Object obj)
        {
            if (obj.Destroyed)
            {
                return;
            }

            if (obj is GameObject gameObject)
            {
                gameObject.Dying = true;
                Refresh(gameObject);
                DestroyTree(gameObject);
                if (gameObject.transform.parent != null)
                {
                    gameObject.transform.SetParent(null, false);
                }

                return;
            }

            // A Transform given here is marked destroyed while its object stays, whereas Unity
            // refuses to destroy a Transform and logs an error.
            var component = (Component)obj;
            component.Dying = true;
            Refresh(component);
            DestroyComponent(component);
        }

        private static void DestroyTree(GameObject gameObject)
        {
            foreach (Component component in gameObject.Components.ToArray())
            {
                DestroyComponent(component);
            }

            for (int i = gameObject.transform.childCount - 1; i >= 0; i--)
            {
                DestroyTree(gameObject.transform.GetChild(i).gameObject);
            }

            gameObject.Destroyed = true;
            Objects.Remove(gameObject);
        }

        private static void DestroyComponent(Component component)
        {
            if (component.Destroyed)
            {
                return;
            }

            if (component is Behaviour behaviour && behaviour.Awoken)
            {
                behaviour.Destroying();
            }

            component.Destroyed = true;
            if (!(component is Transform))
            {
                component.gameObject.Components.Remove(component);
            }
        }

        internal static void DestroyScene(int sceneBuildIndex)
        {
            foreach (GameObject gameObject in Objects.ToArray())
            {
                if (gameObject.SceneBuildIndex == sceneBuildIndex && gameObject.transform.parent == null)
                {
                    DestroyNow(gameObject);
                }
            }
        }

        private static void DestroyAll()
        {
            DestroyQueue.Clear();
            foreach (GameObject gameObject in Objects.ToArray())
            {
                if (gameObject.transform.parent == null)
                {
                    DestroyNow(gameObject);
                }
            }
        }
    }
}
