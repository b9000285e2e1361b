// Stand-in for the Unity engine, written from what this game calls; it is not Unity's code.
// Objects, game objects, components and behaviours. The life cycle itself is in Engine.cs.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        private static int _nextId;
        private readonly int _id = ++_nextId;
        private string _name;

        internal bool IsDestroyed;
        internal bool DestroyPending;

        public virtual string name
        {
            get => _name;
            set => _name = value;
        }

        public int GetInstanceID() => _id;

        /// <summary>Carried out at the end of the frame.</summary>
        public static void Destroy(Object obj) => Engine.ScheduleDestroy(obj);

        public static void DontDestroyOnLoad(Object target) => Engine.Keep(target);

        public static T FindFirstObjectByType<T>() where T : Object => Engine.FindFirst<T>();

        // A destroyed object compares equal to null and is false as a bool, as in Unity.
        public static implicit operator bool(Object obj) => !IsNull(obj);

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a);
            bool bNull = IsNull(b);
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);

        public override int GetHashCode() => _id;

        internal static bool IsNull(Object obj) => ReferenceEquals(obj, null) || obj.IsDestroyed;
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();
        internal SceneData Scene;
        private bool _activeSelf = true;

        /// <summary>A new object joins the active scene (or the scene being built) as a root.</summary>
        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            Components.Add(transform);
            Engine.AddRoot(this);
        }

        public Transform transform { get; }
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (_activeSelf == value)
                return;

            List<MonoBehaviour> before = Engine.ActiveBehavioursIn(this);
            _activeSelf = value;
            Engine.ActiveChanged(this, before);
        }

        public T AddComponent<T>() where T : Component => (T)Engine.AddComponent(this, typeof(T));

        public T GetComponent<T>()
        {
            foreach (Component component in Components)
            {
                if (component is T match)
                    return match;
            }

            return default;
        }

        /// <summary>This object first, then its active children depth-first.</summary>
        public T GetComponentInChildren<T>()
        {
            if (!activeInHierarchy)
                return default;

            T own = GetComponent<T>();
            if (own != null)
                return own;

            foreach (Transform child in transform.Children)
            {
                T match = child.gameObject.GetComponentInChildren<T>();
                if (match != null)
                    return match;
            }

            return default;
        }

        /// <summary>The first active object with this name, those kept across loads first.</summary>
        public static GameObject Find(string name) => Engine.Find(name);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
    }

    public class Transform : Component
    {
        internal readonly List<Transform> Children = new List<Transform>();

        public Transform parent { get; private set; }
        public int childCount => Children.Count;

        public Transform GetChild(int index) => Children[index];

        public void SetParent(Transform newParent)
        {
            if (parent != null)
                parent.Children.Remove(this);
            else
                gameObject.Scene?.Roots.Remove(gameObject);

            parent = newParent;
            if (newParent != null)
                newParent.Children.Add(this);
            else
                Engine.AddRoot(gameObject);
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// Setting enabled here only stores the flag and calls no OnEnable or OnDisable, whereas
        /// Unity calls them when a MonoBehaviour is enabled or disabled.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool Awoken;
        internal bool EnableCalled;
        internal bool Started;

        /// <summary>Runs to the first yield at once; the engine resumes it on later frames.</summary>
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);

        public void StopAllCoroutines() => Engine.StopCoroutines(this);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new()
        {
            return new T { name = typeof(T).Name };
        }
    }
}
