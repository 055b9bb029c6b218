// Stands in for Unity's object model: Object, GameObject, Component, Behaviour, MonoBehaviour, Transform, RectTransform.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    internal class RequireComponent : Attribute { public readonly Type type; public RequireComponent(Type type) { this.type = type; } }

    public class Object
    {
        internal static int lastId;
        internal readonly int id = ++lastId;
        internal bool destroyed;
        private string objectName = "";

        public virtual string name { get => objectName; set => objectName = value; }
        /// <summary>
        /// This gives only the name, while Unity's Object.ToString also appends the type in
        /// parentheses.
        /// </summary>
        public override string ToString() => name;
        public override int GetHashCode() => id;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;

        private static bool Dead(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b) => Dead(a) ? Dead(b) : !Dead(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !Dead(o);

        public static T Instantiate<T>(T original) where T : Object => Host.Clone(original, null, false, null, Quaternion.identity);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Host.Clone(original, parent, false, null, Quaternion.identity);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Host.Clone(original, null, false, position, rotation);
        public static void Destroy(Object obj) => Host.Destroy(obj);
        public static void DontDestroyOnLoad(Object target) => (target as GameObject ?? (target as Component)?.gameObject).transform.root.gameObject.keep = true;
        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static Object FindObjectOfType(Type type) => Host.Live().FirstOrDefault(c => type.IsInstanceOfType(c) && c.gameObject.activeInHierarchy);
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool asset, keep, active = true;

        public GameObject(string name)
        {
            this.name = name;
            Host.objects.Add(this);
            transform = (Transform)Host.Attach(this, typeof(Transform));
        }

        public Transform transform { get; internal set; }
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        internal bool IsAsset => transform.root.gameObject.asset;

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool was = activeInHierarchy;
            active = value;
            if (was != activeInHierarchy) Host.Activated(this, !was);
        }

        public Component AddComponent(Type type) => Host.Add(this, type);
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }
        private void Collect<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            found.AddRange(components.OfType<T>());
            foreach (Transform child in transform) child.gameObject.Collect(found, includeInactive);
        }
    }

    public class Component : Object
    {
        internal bool awoken;
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        [SerializeField] private bool m_Enabled = true;
        internal bool on;
        public bool enabled
        {
            get => m_Enabled;
            set { if (m_Enabled != value) { m_Enabled = value; Host.EnabledChanged(this); } }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;
        public Coroutine StartCoroutine(IEnumerator routine) => Host.StartCoroutine(this, routine);
        public void StopCoroutine(Coroutine routine) => routine?.Stop();
        public void StopAllCoroutines() => Host.StopCoroutines(r => ReferenceEquals(r.owner, this));
    }

    public class Transform : Component, IEnumerable
    {
        [SerializeField] private Vector3 m_LocalPosition;
        [SerializeField] private Vector3 m_LocalEulerAngles;
        [SerializeField] private Vector3 m_LocalScale = Vector3.one;
        private Transform parentTransform;
        internal List<Transform> children = new List<Transform>();

        public Transform parent { get => parentTransform; set => SetParent(value, true); }
        public Transform root => parentTransform == null ? this : parentTransform.root;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
        public void SetAsFirstSibling()
        {
            parentTransform?.children.Remove(this);
            parentTransform?.children.Insert(0, this);
        }

        public void SetParent(Transform newParent) => SetParent(newParent, true);
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 world = position, euler = eulerAngles;
            bool was = gameObject.activeInHierarchy;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            // Only position and angles are kept here. Unity also changes localScale to preserve
            // the world scale, which this stub leaves unchanged.
            if (worldPositionStays) { position = world; eulerAngles = euler; }
            if (was != gameObject.activeInHierarchy) Host.Activated(gameObject, !was);
        }
        internal void Adopt(Transform old)
        {
            (m_LocalPosition, m_LocalEulerAngles, m_LocalScale, parentTransform, children) = (old.m_LocalPosition, old.m_LocalEulerAngles, old.m_LocalScale, old.parentTransform, old.children);
            if (parentTransform != null) parentTransform.children[parentTransform.children.IndexOf(old)] = this;
            foreach (Transform child in children) child.parentTransform = this;
        }

        private Vector3 lossyScale => parentTransform == null ? m_LocalScale : Vector3.Scale(parentTransform.lossyScale, m_LocalScale);
        public Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }
        public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }
        public Vector3 position
        {
            // World position here applies the parent's scale but not its rotation, unlike Unity,
            // which rotates a child's offset by the parent's rotation.
            get => parentTransform == null ? m_LocalPosition : parentTransform.position + Vector3.Scale(parentTransform.lossyScale, m_LocalPosition);
            set => m_LocalPosition = parentTransform == null ? value : Divide(value - parentTransform.position, parentTransform.lossyScale);
        }
        public Vector3 eulerAngles
        {
            // This adds Euler angles axis by axis, which matches Unity only for rotation about a
            // single axis, since Unity composes rotations as quaternions.
            get => parentTransform == null ? m_LocalEulerAngles : Wrap(parentTransform.eulerAngles + m_LocalEulerAngles);
            set => m_LocalEulerAngles = Wrap(parentTransform == null ? value : value - parentTransform.eulerAngles);
        }

        private static Vector3 Wrap(Vector3 v) => new Vector3(Mathf.Repeat(v.x, 360f), Mathf.Repeat(v.y, 360f), Mathf.Repeat(v.z, 360f));
        private static Vector3 Divide(Vector3 v, Vector3 s) => new Vector3(s.x == 0 ? 0 : v.x / s.x, s.y == 0 ? 0 : v.y / s.y, s.z == 0 ? 0 : v.z / s.z);
    }

    public class RectTransform : Transform
    {
        [SerializeField] private Vector2 m_SizeDelta = new Vector2(100f, 100f);
        public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }
        public Vector2 anchoredPosition
        {
            get => localPosition;
            // This maps straight onto localPosition and ignores anchors and pivot, while Unity
            // measures anchoredPosition from the anchor reference point to the pivot.
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }
    }
}
