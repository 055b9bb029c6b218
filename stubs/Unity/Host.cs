// Stands in for Unity's player loop: messages, frames in simulated time on the main thread (the one that runs them), scenes, cloning, the scene fill; Host holds the hooks a host drives it with.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class Host
    {
        /// <summary>
        /// Each Frame advances Time.now, time and deltaTime by this fixed step, whatever wall-clock
        /// time has passed.
        /// </summary>
        public static float FrameSeconds = 0.05f;
        public static event Action<string> Logged;
        public static string ActiveScene { get; private set; } = "";
        public static bool QuitRequested { get; internal set; }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        internal static readonly List<Coroutine> routines = new List<Coroutine>();
        private static readonly List<Object> doomed = new List<Object>();
        private static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        private static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        private static readonly ConcurrentQueue<Action> mainThreadWork = new ConcurrentQueue<Action>();
        internal static Thread mainThread;
        internal static string nextScene;
        private static int holding;
        private static bool quitSent;
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        public static void RegisterScene(string name, Action build) => scenes[name] = build;
        public static GameObject Prefab(string name) => new GameObject(name) { asset = true };
        public static List<T> FindAll<T>() where T : Component => Live().OfType<T>().ToList();
        internal static IEnumerable<Component> Live() => components.Where(c => !c.destroyed && !c.gameObject.IsAsset);
        internal static void Log(string text) => Logged?.Invoke(text);
        internal static void RunOnMainThread(Action work) => mainThreadWork.Enqueue(work);

        public static void Frame()
        {
            mainThread = Thread.CurrentThread;
            Time.frameCount++;
            Time.deltaTime = FrameSeconds;
            Time.now += FrameSeconds;
            foreach (MonoBehaviour b in Live().OfType<MonoBehaviour>().ToArray())
                if (b.on && !b.started && !b.destroyed)
                {
                    b.started = true;
                    if (Send(b, "Start") is IEnumerator routine) b.StartCoroutine(routine);
                }
            foreach (MonoBehaviour b in Live().OfType<MonoBehaviour>().ToArray())
                if (b.on && b.started && !b.destroyed) Send(b, "Update");
            while (mainThreadWork.TryDequeue(out Action work))
                try { work(); }
                catch (Exception e) { Debug.LogException(e); }
            foreach (Coroutine routine in routines.ToArray()) routine.Resume();
            routines.RemoveAll(r => r.done);
            EndOfFrame();
        }

        public static void Pause(bool paused) { foreach (var b in Live().OfType<MonoBehaviour>().ToArray()) Send(b, "OnApplicationPause", paused); }

        public static void Quit()
        {
            quitSent = true;
            foreach (var b in Live().OfType<MonoBehaviour>().ToArray()) Send(b, "OnApplicationQuit");
        }

        public static void Reset()
        {
            foreach (Component c in components) c.destroyed = true;
            foreach (GameObject go in objects) go.destroyed = true;
            foreach (Coroutine r in routines) r.done = true;
            objects.Clear(); components.Clear(); routines.Clear(); doomed.Clear(); scenes.Clear();
            ActiveScene = "";
            nextScene = null;
            mainThreadWork.Clear();
            mainThread = null;
            holding = 0;
            QuitRequested = quitSent = false;
            Time.now = Time.deltaTime = 0;
            Time.frameCount = 0;
            Input.Clear();
            Application.openedUrls.Clear();
            PlayerPrefs.Reload();
        }

        private static void EndOfFrame()
        {
            while (true)
            {
                var due = doomed.ToList();
                doomed.Clear();
                foreach (Object target in due) DestroyNow(target);
                if (nextScene != null) Switch();
                else if (due.Count == 0) break;
            }
            if (QuitRequested && !quitSent) Quit();
        }

        private static void Switch()
        {
            string name = nextScene;
            nextScene = null;
            foreach (GameObject go in objects.ToArray())
                if (!go.destroyed && go.transform.parent == null && !go.keep && !go.asset) DestroyNow(go);
            if (!scenes.TryGetValue(name, out Action build)) throw new InvalidOperationException("Scene '" + name + "' is not registered with Host.RegisterScene");
            ActiveScene = name;
            int mark = Object.lastId;
            holding++;
            try { build(); }
            finally { holding--; }
            foreach (GameObject go in objects.ToArray())
                if (go.id > mark && !go.destroyed && !go.IsAsset) FillObject(go);
            foreach (GameObject go in objects.ToArray())
                if (!go.destroyed && !go.IsAsset && go.activeInHierarchy) Wake(go);
        }

        // ---- messages ----
        internal static object Send(Component target, string message, params object[] args)
        {
            if (!(target is MonoBehaviour)) return null;
            var key = (target.GetType(), message);
            if (!methods.TryGetValue(key, out MethodInfo method))
            {
                for (Type t = target.GetType(); method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    method = t.GetMethods(Members).FirstOrDefault(m => m.Name == message && m.GetParameters().Length == args.Length);
                methods[key] = method;
            }
            try { return method?.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
        }

        internal static void Wake(GameObject go)
        {
            if (go.destroyed) return;
            foreach (Component c in go.components.ToArray())
            {
                if (c.destroyed || !go.activeInHierarchy) continue;
                if (!c.awoken) { c.awoken = true; Send(c, "Awake"); }
                if (c is Behaviour b && b.enabled && !b.on && !b.destroyed && go.activeInHierarchy) { b.on = true; Send(b, "OnEnable"); }
            }
        }

        private static void Sleep(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
                if (c is Behaviour b && b.on) { b.on = false; Send(b, "OnDisable"); }
            StopCoroutines(r => ReferenceEquals(r.owner.gameObject, go));
        }

        private static List<GameObject> Subtree(GameObject go)
        {
            var all = new List<GameObject> { go };
            for (int i = 0; i < all.Count; i++) all.AddRange(all[i].transform.children.Select(t => t.gameObject));
            return all;
        }

        internal static void Activated(GameObject go, bool on)
        {
            if (holding > 0 || go.destroyed || go.IsAsset) return;
            foreach (GameObject g in Subtree(go))
                if (!on) Sleep(g);
                else if (g.activeInHierarchy) Wake(g);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!b.awoken || holding > 0 || b.destroyed || !b.gameObject.activeInHierarchy || b.gameObject.IsAsset) return;
            if (b.enabled && !b.on) { b.on = true; Send(b, "OnEnable"); }
            else if (!b.enabled && b.on) { b.on = false; Send(b, "OnDisable"); }
        }

        // ---- components and destruction ----
        internal static Component Attach(GameObject go, Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = go;
            go.components.Add(c);
            components.Add(c);
            return c;
        }

        internal static Component Add(GameObject go, Type type)
        {
            if (type == typeof(Transform)) return go.transform;
            if (type == typeof(RectTransform))
            {
                if (go.transform is RectTransform rect) return rect;
                var old = go.transform;
                rect = (RectTransform)Attach(go, type);
                go.components.Remove(rect);
                go.components[0] = rect;
                rect.Adopt(old);
                go.transform = rect;
                components.Remove(old);
                old.destroyed = true;
                return rect;
            }
            foreach (RequireComponent need in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (go.GetComponent(need.type) == null) Add(go, need.type);
            Component c = Attach(go, type);
            if (holding == 0 && go.activeInHierarchy && !go.IsAsset) Wake(go);
            return c;
        }

        internal static void Destroy(Object target)
        {
            if (target != null) doomed.Add(target);
        }

        internal static void DestroyNow(Object target)
        {
            if (target == null) return;
            if (target is GameObject go)
            {
                if (go.activeInHierarchy && !go.IsAsset) Activated(go, false);
                var all = Subtree(go);
                foreach (GameObject g in all)
                    foreach (Component c in g.components) if (c.awoken) Send(c, "OnDestroy");
                go.transform.parent?.children.Remove(go.transform);
                foreach (GameObject g in all)
                {
                    objects.Remove(g);
                    g.destroyed = true;
                    foreach (Component c in g.components) c.destroyed = true;
                }
                components.RemoveAll(c => c.destroyed);
            }
            else if (target is Component c)
            {
                if (c is Transform) { Debug.LogError("Can't destroy Transform component of '" + c.name + "'."); return; }
                if (c is Behaviour b && b.on) { b.on = false; Send(b, "OnDisable"); }
                if (c.awoken) Send(c, "OnDestroy");
                StopCoroutines(r => ReferenceEquals(r.owner, c));
                c.gameObject.components.Remove(c);
                components.Remove(c);
                c.destroyed = true;
            }
            else target.destroyed = true;
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (owner == null || !owner.gameObject.activeInHierarchy || owner.gameObject.IsAsset)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner?.name + "' is inactive!");
                return null;
            }
            var coroutine = new Coroutine(owner, routine);
            routines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        internal static void StopCoroutines(Func<Coroutine, bool> which)
        {
            foreach (Coroutine r in routines.Where(which).ToArray()) r.Stop();
        }

        // ---- Instantiate ----
        internal static FieldInfo[] Fields(Type type)
        {
            if (fieldCache.TryGetValue(type, out FieldInfo[] found)) return found;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                list.AddRange(t.GetFields(Members).Where(f => !f.IsInitOnly && !f.IsLiteral && !f.IsDefined(typeof(NonSerializedAttribute))
                    && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && Serializable(f.FieldType)));
            return fieldCache[type] = list.ToArray();
        }

        internal static bool Serializable(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType()) && !t.GetElementType().IsArray;
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
                || (t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t) && !t.IsGenericType);
        }

        internal static bool RefersToObject(Type t) =>
            typeof(Object).IsAssignableFrom(t) || (t.IsArray && RefersToObject(t.GetElementType())) || (t.IsGenericType && RefersToObject(t.GetGenericArguments()[0]));

        internal static T Clone<T>(T original, Transform parent, bool worldStays, Vector3? position, Quaternion rotation) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            if (source == null)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                return (T)copy;
            }
            GameObject root;
            holding++;
            try
            {
                root = CloneTree(source, map);
                root.name = source.name + "(Clone)";
                foreach (var pair in map.ToArray())
                    if (pair.Key is Component c) CopyFields(c, pair.Value, map);
                if (parent != null) root.transform.SetParent(parent, worldStays);
                if (position.HasValue) { root.transform.position = position.Value; root.transform.eulerAngles = rotation.eulerAngles; }
            }
            finally { holding--; }
            if (holding == 0 && root.activeInHierarchy)
                foreach (GameObject g in Subtree(root))
                    if (g.activeInHierarchy) Wake(g);
            return (T)map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name) { active = source.active };
            if (source.transform is RectTransform) copy.AddComponent<RectTransform>();
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (Component c in source.components.Skip(1)) map[c] = Attach(copy, c.GetType());
            foreach (Transform child in source.transform.children.ToArray())
                CloneTree(child.gameObject, map).transform.SetParent(copy.transform, false);
            return copy;
        }

        private static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in Fields(source.GetType())) f.SetValue(target, CopyValue(f.GetValue(source), map));
        }

        internal static object New(Type t) => t.IsValueType || t.GetConstructor(Members, null, Type.EmptyTypes, null) != null
            ? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);

        private static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            if (value == null) return null;
            if (value is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string) return value;
            if (value is Array array)
            {
                var copy = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map), i);
                return copy;
            }
            object result = New(t);
            if (value is IList list) foreach (object item in list) ((IList)result).Add(CopyValue(item, map));
            else CopyFields(value, result, map);
            return result;
        }

        // ---- scene fill ----
        public static void Fill(GameObject root)
        {
            foreach (GameObject go in Subtree(root)) FillObject(go);
        }

        private static void FillObject(GameObject go)
        {
            // Only components whose types come from outside this stub assembly are filled, so the
            // stub's own Unity types keep their fields as they are.
            foreach (Component c in go.components.ToArray())
                if (c.GetType().Assembly != typeof(Host).Assembly) FillFields(c, c, 0);
        }

        private static void FillFields(object target, Component owner, int depth)
        {
            foreach (FieldInfo f in Fields(target.GetType()))
            {
                Type t = f.FieldType;
                if (typeof(Object).IsAssignableFrom(t))
                {
                    if (ReferenceEquals(f.GetValue(target), null) && Blank(t, f.Name, owner) is Object blank) f.SetValue(target, blank);
                }
                else if ((t.IsArray || typeof(IList).IsAssignableFrom(t)) && f.GetValue(target) == null)
                    f.SetValue(target, t.IsArray ? Array.CreateInstance(t.GetElementType(), 0) : New(t));
                else if (depth < 6 && !t.IsPrimitive && !t.IsEnum && t != typeof(string) && !t.IsArray && !typeof(IList).IsAssignableFrom(t) && !t.IsAbstract)
                {
                    object value = f.GetValue(target) ?? New(t);
                    FillFields(value, owner, depth + 1);
                    f.SetValue(target, value);
                }
            }
        }

        /// <summary>
        /// Unity leaves an unassigned reference null, but here a null field gets a value. A
        /// MonoBehaviour subtype takes the first other matching component under the same root, then
        /// any live one. A GameObject or other component type gets a new child object named after
        /// the field. Any other non-abstract Object type gets a fresh instance with that name.
        /// Abstract types and the bare Component, Behaviour and MonoBehaviour types stay null.
        /// </summary>
        private static Object Blank(Type t, string name, Component owner)
        {
            if (typeof(MonoBehaviour).IsAssignableFrom(t) && t != typeof(MonoBehaviour))
            {
                Func<Component, bool> fits = c => t.IsInstanceOfType(c) && !ReferenceEquals(c, owner);
                return owner.transform.root.GetComponentsInChildren<Component>(true).FirstOrDefault(fits) ?? Live().FirstOrDefault(fits);
            }
            if (t.IsAbstract || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)) return null;
            if (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t))
            {
                var go = new GameObject(name);
                go.transform.SetParent(owner.transform, false);
                return t == typeof(GameObject) ? go : (Object)go.GetComponent(t) ?? go.AddComponent(t);
            }
            var asset = (Object)Activator.CreateInstance(t, true);
            asset.name = name;
            return asset;
        }
    }

    public static class Time
    {
        internal static double now;
        public static float deltaTime { get; internal set; }
        internal static int frameCount;
        public static float time => (float)now;
        /// <summary>
        /// Returns the same simulated time as time. Unity's realtimeSinceStartup counts real
        /// seconds, including time spent inside a blocking frame.
        /// </summary>
        public static float realtimeSinceStartup => (float)now;
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string sceneName) => Host.nextScene = sceneName;
    }
}
