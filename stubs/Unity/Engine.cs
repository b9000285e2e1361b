// Stand-in for the Unity engine, written from what this game calls; it is not Unity's code.
// The life cycle: Awake/OnEnable/Start/Update/OnGUI/OnDisable/OnDestroy called by name, scenes,
// coroutines on frame time and destruction at the end of the frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal sealed class SceneData
    {
        public readonly string Name;
        public readonly List<GameObject> Roots = new List<GameObject>();

        public SceneData(string name) => Name = name;
    }

    internal sealed class SceneDefinition
    {
        public string Name;
        public Action Build;
    }

    internal sealed class Routine
    {
        public MonoBehaviour Owner;
        public IEnumerator Body;
        public int WakeFrame;
        public float WakeTime;
        public bool Stopped;
    }

    internal static class Engine
    {
        internal static readonly List<SceneDefinition> Scenes = new List<SceneDefinition>();
        internal static readonly SceneData KeptScene = new SceneData("DontDestroyOnLoad");
        internal static SceneData ActiveScene = new SceneData("Untitled");
        internal static readonly List<Component> Components = new List<Component>();
        internal static int Frame;
        internal static float Time;

        private static readonly List<Routine> Routines = new List<Routine>();
        private static readonly List<Object> ToDestroy = new List<Object>();
        private static readonly List<MonoBehaviour> Held = new List<MonoBehaviour>();
        private static readonly Dictionary<(Type, string), MethodInfo> Methods = new Dictionary<(Type, string), MethodInfo>();
        private static int _holdDepth;
        private static SceneDefinition _pendingLoad;

        internal static void AddRoot(GameObject gameObject)
        {
            gameObject.Scene = ActiveScene;
            ActiveScene.Roots.Add(gameObject);
        }

        internal static SceneData SceneOf(GameObject gameObject)
        {
            Transform root = gameObject.transform;
            while (root.parent != null)
                root = root.parent;
            return root.gameObject.Scene;
        }

        internal static Component AddComponent(GameObject gameObject, Type type)
        {
            foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                // Only the first type named by each RequireComponent is added here, while Unity
                // also adds the second and third types the attribute can name.
                if (!gameObject.Components.Any(required.m_Type0.IsInstanceOfType))
                    AddComponent(gameObject, required.m_Type0);
            }

            Component component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = gameObject;
            gameObject.Components.Add(component);
            Components.Add(component);

            if (component is MonoBehaviour behaviour)
            {
                if (_holdDepth > 0)
                    Held.Add(behaviour);
                else
                    Activate(behaviour);
            }

            return component;
        }

        /// <summary>Awake (once), then OnEnable unless Awake destroyed the object.</summary>
        private static void Activate(MonoBehaviour behaviour)
        {
            if (Object.IsNull(behaviour) || !behaviour.gameObject.activeInHierarchy)
                return;

            if (!behaviour.Awoken)
            {
                behaviour.Awoken = true;
                Call(behaviour, "Awake");
            }

            if (!behaviour.EnableCalled && !IsDestroyPending(behaviour))
            {
                behaviour.EnableCalled = true;
                Call(behaviour, "OnEnable");
            }
        }

        private static void Deactivate(MonoBehaviour behaviour)
        {
            StopCoroutines(behaviour);
            if (!behaviour.EnableCalled)
                return;

            behaviour.EnableCalled = false;
            Call(behaviour, "OnDisable");
        }

        private static bool IsDestroyPending(Component component)
        {
            if (component.DestroyPending)
                return true;

            for (Transform t = component.transform; t != null; t = t.parent)
            {
                if (t.gameObject.DestroyPending)
                    return true;
            }

            return false;
        }

        internal static List<MonoBehaviour> ActiveBehavioursIn(GameObject gameObject)
        {
            return BehavioursIn(gameObject).Where(b => b.gameObject.activeInHierarchy).ToList();
        }

        private static IEnumerable<MonoBehaviour> BehavioursIn(GameObject gameObject)
        {
            foreach (MonoBehaviour behaviour in gameObject.Components.OfType<MonoBehaviour>().ToList())
                yield return behaviour;

            foreach (Transform child in gameObject.transform.Children.ToList())
            {
                foreach (MonoBehaviour behaviour in BehavioursIn(child.gameObject))
                    yield return behaviour;
            }
        }

        internal static void ActiveChanged(GameObject gameObject, List<MonoBehaviour> activeBefore)
        {
            if (_holdDepth > 0)
                return;

            foreach (MonoBehaviour behaviour in BehavioursIn(gameObject))
            {
                bool wasActive = activeBefore.Contains(behaviour);
                bool isActive = behaviour.gameObject.activeInHierarchy;
                if (isActive && !wasActive)
                    Activate(behaviour);
                else if (!isActive && wasActive)
                    Deactivate(behaviour);
            }
        }

        /// <summary>Calls a private life-cycle method by name, logging what it throws as Unity does.</summary>
        internal static void Call(MonoBehaviour behaviour, string methodName)
        {
            Type type = behaviour.GetType();
            if (!Methods.TryGetValue((type, methodName), out MethodInfo method))
            {
                for (Type t = type; t != null && method == null; t = t.BaseType)
                {
                    method = t.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }

                Methods[(type, methodName)] = method;
            }

            if (method != null)
                Guard(() => method.Invoke(behaviour, null));
        }

        internal static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Exception inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                Debug.LogError($"{inner.GetType().Name}: {inner.Message}\n{inner.StackTrace}");
            }
        }

        /// <summary>Live components, those kept across loads first, then the scene, each in creation order.</summary>
        internal static IEnumerable<Component> LiveComponents()
        {
            return Components.Where(c => !Object.IsNull(c))
                .OrderBy(c => SceneOf(c.gameObject) == KeptScene ? 0 : 1)
                .ToList();
        }

        internal static T FindFirst<T>() where T : Object
        {
            return LiveComponents().OfType<T>().FirstOrDefault(c => (c as Component).gameObject.activeInHierarchy);
        }

        internal static GameObject Find(string name)
        {
            IEnumerable<GameObject> all = KeptScene.Roots.Concat(ActiveScene.Roots).SelectMany(Flatten);
            return all.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }

        internal static IEnumerable<GameObject> Flatten(GameObject gameObject)
        {
            yield return gameObject;
            foreach (Transform child in gameObject.transform.Children)
            {
                foreach (GameObject descendant in Flatten(child.gameObject))
                    yield return descendant;
            }
        }

        internal static void Keep(Object target)
        {
            GameObject gameObject = target as GameObject ?? (target as Component)?.gameObject;
            if (gameObject == null)
                return;

            while (gameObject.transform.parent != null)
                gameObject = gameObject.transform.parent.gameObject;

            gameObject.Scene?.Roots.Remove(gameObject);
            gameObject.Scene = KeptScene;
            KeptScene.Roots.Add(gameObject);
        }

        internal static void ScheduleDestroy(Object obj)
        {
            if (Object.IsNull(obj))
                return;

            obj.DestroyPending = true;
            ToDestroy.Add(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (Object.IsNull(obj))
                return;

            if (obj is GameObject gameObject)
            {
                foreach (Transform child in gameObject.transform.Children.ToList())
                    DestroyNow(child.gameObject);

                foreach (Component component in gameObject.Components.ToList())
                    DestroyComponent(component);

                if (gameObject.transform.parent != null)
                    gameObject.transform.parent.Children.Remove(gameObject.transform);
                else
                    gameObject.Scene?.Roots.Remove(gameObject);
            }
            else if (obj is Component component)
            {
                DestroyComponent(component);
            }

            obj.IsDestroyed = true;
        }

        private static void DestroyComponent(Component component)
        {
            if (component is MonoBehaviour behaviour)
            {
                Deactivate(behaviour);
                if (behaviour.Awoken)
                    Call(behaviour, "OnDestroy");
            }

            component.IsDestroyed = true;
            component.gameObject.Components.Remove(component);
            Components.Remove(component);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator body)
        {
            Routine routine = new Routine { Owner = owner, Body = body };
            Routines.Add(routine);
            Step(routine);
            // The returned Coroutine is not tied to the routine, so a caller that yields it
            // resumes after one frame. In Unity, yielding a Coroutine waits until that coroutine
            // finishes.
            return new Coroutine();
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Routine routine in Routines.Where(r => ReferenceEquals(r.Owner, owner)))
                routine.Stopped = true;
            Routines.RemoveAll(r => r.Stopped);
        }

        private static void Step(Routine routine)
        {
            bool more = false;
            Guard(() => more = routine.Body.MoveNext());
            if (!more || routine.Stopped)
            {
                routine.Stopped = true;
                Routines.Remove(routine);
                return;
            }

            // null waits for the next frame; WaitForSeconds for that much frame time as well.
            routine.WakeFrame = Frame + 1;
            // Any other yielded value, such as a nested IEnumerator, WaitUntil or
            // WaitForEndOfFrame, also resumes on the next frame here. Unity instead runs the
            // nested enumerator or waits for the condition or for the end of the frame.
            routine.WakeTime = routine.Body.Current is WaitForSeconds wait ? Time + wait.Seconds : Time;
        }

        internal static void LoadScene(SceneDefinition definition) => _pendingLoad = definition;

        private static void DoPendingLoad()
        {
            SceneDefinition definition = _pendingLoad;
            _pendingLoad = null;

            foreach (GameObject root in ActiveScene.Roots.ToList())
                DestroyNow(root);

            ActiveScene = new SceneData(definition.Name);

            // Awake and OnEnable wait until the builder returns, as when Unity reads a scene.
            _holdDepth++;
            try
            {
                definition.Build();
            }
            finally
            {
                _holdDepth--;
            }

            List<MonoBehaviour> held = Ordered(Held).ToList();
            Held.Clear();
            foreach (MonoBehaviour behaviour in held)
                Activate(behaviour);

            Guard(() => SceneManager.RaiseSceneLoaded(new Scene(ActiveScene), LoadSceneMode.Single));
        }

        /// <summary>[DefaultExecutionOrder] first, then creation order.</summary>
        private static IEnumerable<MonoBehaviour> Ordered(IEnumerable<MonoBehaviour> behaviours)
        {
            return behaviours.OrderBy(b => b.GetType().GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0);
        }

        private static IEnumerable<MonoBehaviour> Running()
        {
            return Ordered(Components.OfType<MonoBehaviour>().ToList());
        }

        private static bool IsRunning(MonoBehaviour behaviour)
        {
            return !Object.IsNull(behaviour) && behaviour.EnableCalled && behaviour.gameObject.activeInHierarchy;
        }

        internal static void RunFrame(float deltaTime)
        {
            Frame++;
            if (_pendingLoad != null)
                DoPendingLoad();

            Time += deltaTime;
            InputSystem.Keyboard.current?.BeginFrame();

            foreach (MonoBehaviour behaviour in Running())
            {
                if (IsRunning(behaviour) && !behaviour.Started)
                {
                    behaviour.Started = true;
                    Call(behaviour, "Start");
                }
            }

            // Update is the only per-frame method called here; Unity also calls FixedUpdate and
            // LateUpdate, which this stub never calls.
            foreach (MonoBehaviour behaviour in Running())
            {
                if (IsRunning(behaviour) && behaviour.Started)
                    Call(behaviour, "Update");
            }

            foreach (Routine routine in Routines.ToList())
            {
                if (!routine.Stopped && IsRunning(routine.Owner) && Frame >= routine.WakeFrame && Time + 0.0001f >= routine.WakeTime)
                    Step(routine);
            }

            Gui.BeginFrame();
            // OnGUI runs once per frame here, while Unity calls it once for each GUI event, at
            // least for layout and repaint every frame.
            foreach (MonoBehaviour behaviour in Running())
            {
                if (IsRunning(behaviour) && behaviour.Started)
                    Call(behaviour, "OnGUI");
            }
            Gui.EndFrame();

            while (ToDestroy.Count > 0)
            {
                List<Object> batch = ToDestroy.ToList();
                ToDestroy.Clear();
                batch.ForEach(DestroyNow);
            }

            InputSystem.Keyboard.current?.EndFrame();
        }

        internal static void Reset()
        {
            foreach (GameObject root in KeptScene.Roots.Concat(ActiveScene.Roots).ToList())
                DestroyNow(root);

            Scenes.Clear();
            KeptScene.Roots.Clear();
            ActiveScene = new SceneData("Untitled");
            Components.Clear();
            Routines.Clear();
            ToDestroy.Clear();
            Held.Clear();
            _holdDepth = 0;
            _pendingLoad = null;
            Frame = 0;
            Time = 0f;
        }
    }
}
