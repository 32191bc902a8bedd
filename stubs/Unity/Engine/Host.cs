// Stand-in for the Unity player's runtime: the frame loop, coroutines, the main-thread SynchronizationContext, scenes,
// Resources, serialized-field defaults and Instantiate's cloning. The start (player/) and the tests drive it through Host.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace UnityStandIn
{
    public static class Host
    {
        static readonly List<SceneData> _scenes = new List<SceneData>();
        static readonly List<(string name, Action build)> _sceneBuilders = new List<(string, Action)>();
        static readonly Dictionary<string, Func<Object>> _resourceBuilders = new Dictionary<string, Func<Object>>();
        static readonly Dictionary<string, Object> _resources = new Dictionary<string, Object>();
        static readonly List<(Object target, double time)> _destroyQueue = new List<(Object, double)>();
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        internal static readonly Scheduler Scheduler = new Scheduler();
        internal static MainThreadContext Context;
        internal static bool Loading;
        internal static SceneData ActiveScene;
        static Stopwatch _clock;
        static int _mainThreadId;

        /// <summary>The folder that holds the player's data: persistent data, streaming assets, temporary cache.</summary>
        public static string DataFolder { get; private set; }
        /// <summary>Receives every Debug line; the start prints them.</summary>
        public static Action<LogType, string> Log = (type, message) => Console.WriteLine(type == LogType.Log ? message : $"[{type}] {message}");
        /// <summary>What Application.Quit does after OnApplicationQuit: the start ends the process.</summary>
        public static Action QuitAction = () => Environment.Exit(0);
        /// <summary>The paths a file dialog returns (the user's choice).</summary>
        public static string[] FileDialogPaths = Array.Empty<string>();
        public static double FramesPerSecond = 60;

        internal static double Now => _clock?.Elapsed.TotalSeconds ?? 0;
        internal static bool IsMainThread => Thread.CurrentThread.ManagedThreadId == _mainThreadId;
        internal static SceneData ActiveSceneData => ActiveScene ??= NewScene("Untitled", -1);

        /// <summary>Starts the engine on the calling thread, which becomes the frame thread.</summary>
        public static void Initialize(string dataFolder)
        {
            DataFolder = System.IO.Path.GetFullPath(dataFolder);
            System.IO.Directory.CreateDirectory(DataFolder);
            _clock = Stopwatch.StartNew();
            _mainThreadId = Thread.CurrentThread.ManagedThreadId;
            Context = new MainThreadContext();
            SynchronizationContext.SetSynchronizationContext(Context);
            Time.Reset();
        }

        public static void RegisterScene(string name, Action build) => _sceneBuilders.Add((name, build));
        /// <summary>Another build: its scenes are registered anew.</summary>
        public static void ClearScenes() => _sceneBuilders.Clear();
        public static void RegisterResource(string path, Func<Object> build) => _resourceBuilders[path] = build;
        internal static bool HasScene(string name) => _sceneBuilders.Any(s => s.name == name);

        /// <summary>A prefab: a GameObject outside every scene, with no lifecycle until it is instantiated.</summary>
        public static GameObject NewPrefab(string name) => new GameObject(name, null, true);
        /// <summary>Turns a scene object into a prefab: out of every scene, active, with no lifecycle until instantiated.</summary>
        public static void MakePrefab(GameObject go)
        {
            if (go.transform.parent != null) go.transform.parent.Children.Remove(go.transform);
            else go.Scene?.Roots.Remove(go);
            go.transform._parent = null;
            MarkAsset(go);
            go.SetActive(true);
        }

        static void MarkAsset(GameObject go)
        {
            go.IsAsset = true;
            go.Scene = null;
            foreach (Transform child in go.transform.Children) MarkAsset(child.gameObject);
        }

        /// <summary>A GameObject created directly under a parent (a prefab's or a scene object's).</summary>
        public static GameObject NewObject(string name, Transform parent)
        {
            var go = new GameObject(name, parent == null ? ActiveSceneData : null, parent != null && parent.gameObject.IsAsset);
            if (parent != null)
            {
                go.transform._parent = parent;
                parent.Children.Add(go.transform);
                go.Scene = parent.gameObject.Scene;
            }
            return go;
        }

        /// <summary>One frame, in Unity's order: time, physics, Start, Update, coroutines, the posted continuations (Unity's
        /// delayed tasks), LateUpdate, end of frame, destroys.</summary>
        public static void Step()
        {
            Time.Advance(Now);
            Physics.Step();
            foreach (MonoBehaviour b in Behaviours.ToList())
                if (b != null && !b._started && b.isActiveAndEnabled) Lifecycle.Start(b);
            foreach (MonoBehaviour b in Behaviours.ToList())
                if (b != null && b._started && b.isActiveAndEnabled) Messages.Send(b, "Update");
            Scheduler.Tick(false);
            Context.Pump();
            foreach (MonoBehaviour b in Behaviours.ToList())
                if (b != null && b._started && b.isActiveAndEnabled) Messages.Send(b, "LateUpdate");
            Scheduler.Tick(true);
            // what was destroyed during the frame goes at its end, as in Unity
            foreach (var (target, time) in _destroyQueue.Where(d => d.time <= Time.time).ToList())
            {
                _destroyQueue.Remove((target, time));
                if (target != null) target.DestroyNow();
            }
        }

        /// <summary>Steps frames at the frame rate until the condition holds or the time runs out; tells whether it held.</summary>
        public static bool RunUntil(Func<bool> condition, double seconds)
        {
            var watch = Stopwatch.StartNew();
            while (true)
            {
                if (condition()) return true;
                if (watch.Elapsed.TotalSeconds > seconds) return false;
                double frameStart = Now;
                Step();
                double rest = 1.0 / FramesPerSecond - (Now - frameStart);
                if (rest > 0) Thread.Sleep(TimeSpan.FromSeconds(rest));
            }
        }
        public static void Run(double seconds) => RunUntil(() => false, seconds);

        /// <summary>Runs the action on the frame thread in the coming frame.</summary>
        public static void Post(Action action)
        {
            if (Context == null) action();
            else Context.Post(_ => action(), null);
        }

        internal static void ScheduleDestroy(Object target, float delay) => _destroyQueue.Add((target, Time.time + delay));

        /// <summary>Every object of the loaded scenes (and the kept ones), in hierarchy order.</summary>
        public static IEnumerable<GameObject> SceneObjects() => AllSceneObjects();

        internal static IEnumerable<GameObject> AllSceneObjects()
        {
            var all = new List<GameObject>();
            foreach (SceneData scene in _scenes.Append(SceneData.DontDestroyOnLoad).ToList())
                foreach (GameObject root in scene.Roots.ToList()) Collect(root, all);
            return all;
        }
        static void Collect(GameObject go, List<GameObject> all)
        {
            all.Add(go);
            foreach (Transform child in go.transform.Children) Collect(child.gameObject, all);
        }

        internal static SceneData NewScene(string name, int buildIndex)
        {
            var scene = new SceneData(name, buildIndex);
            _scenes.Add(scene);
            return scene;
        }
        internal static IReadOnlyList<SceneData> Scenes => _scenes;

        internal static SceneData LoadScene(string name, int buildIndex, bool additive)
        {
            int index = buildIndex >= 0 ? buildIndex : _sceneBuilders.FindIndex(s => s.name == name);
            if (index < 0 || index >= _sceneBuilders.Count) throw new ArgumentException($"Scene '{name}' ({buildIndex}) couldn't be loaded because it has not been added to the build settings");
            if (!additive)
            {
                foreach (SceneData old in _scenes.ToList())
                {
                    foreach (GameObject root in old.Roots.ToList()) root.DestroyNow();
                    old.isLoaded = false;
                    _scenes.Remove(old);
                }
            }
            SceneData scene = NewScene(_sceneBuilders[index].name, index);
            SceneData previous = ActiveScene;
            ActiveScene = scene;
            // as Unity's loader does, every object and field of the scene is in place before the first Awake
            Loading = true;
            try { _sceneBuilders[index].build(); }
            finally { Loading = false; }
            foreach (GameObject root in _scenes.Append(SceneData.DontDestroyOnLoad).SelectMany(s => s.Roots).ToList())
                if (root.activeInHierarchy) Lifecycle.OnHierarchyActiveChanged(root, true);
            if (additive && previous != null && previous.isLoaded) ActiveScene = previous;
            return scene;
        }

        internal static Object LoadResource(string path, Type type)
        {
            string key = path + "|" + type.FullName;
            if (_resources.TryGetValue(key, out Object cached) && cached != null) return cached;
            Object result = _resourceBuilders.TryGetValue(path, out Func<Object> build) ? build() : ShippedFile(path, type);
            if (result is GameObject built && typeof(Component).IsAssignableFrom(type)) result = built.GetComponent(type);
            // A path with no builder and no shipped file, or whose object is not of the asked
            // type, gives a placeholder here. That is an inactive prefab holding the component, a
            // bare GameObject, or a new asset named after the path, and it is cached like a real
            // result. Unity's Resources.Load gives null in these cases.
            if (result == null || !type.IsInstanceOfType(result)) result = Placeholder(path, type);
            _resources[key] = result;
            return result;
        }

        /// <summary>A text or binary asset that ships in a Resources folder beside the program (Resources/path.*).</summary>
        static Object ShippedFile(string path, Type type)
        {
            if (!type.IsAssignableFrom(typeof(TextAsset))) return null;
            string folder = System.IO.Path.Combine(AppContext.BaseDirectory, "Resources", System.IO.Path.GetDirectoryName(path) ?? "");
            string file = System.IO.Directory.Exists(folder)
                ? System.IO.Directory.GetFiles(folder, System.IO.Path.GetFileName(path) + ".*").FirstOrDefault()
                : null;
            return file == null ? null : new TextAsset(System.IO.File.ReadAllBytes(file)) { name = path };
        }

        static Object Placeholder(string path, Type type)
        {
            if (type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                GameObject go = NewPrefab(path);
                go.SetActive(false);
                if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract) return go.AddComponent(type);
                return go;
            }
            var asset = (Object)Activator.CreateInstance(type, true);
            asset.name = path;
            return asset;
        }

        internal static void SendToAll(string message)
        {
            foreach (MonoBehaviour b in Behaviours.ToList())
                if (b != null && b._awoken && b.gameObject.activeInHierarchy) Messages.Send(b, message);
        }
    }

    internal sealed class SceneData
    {
        static int _nextHandle;
        public static readonly SceneData DontDestroyOnLoad = new SceneData("DontDestroyOnLoad", -1);
        public readonly string name;
        public readonly int buildIndex;
        public readonly int handle = ++_nextHandle;
        public readonly List<GameObject> Roots = new List<GameObject>();
        public bool isLoaded = true;
        public SceneData(string name, int buildIndex) { this.name = name; this.buildIndex = buildIndex; }
    }

    internal static class Lifecycle
    {
        public static void OnComponentAdded(Component component)
        {
            if (component is not MonoBehaviour b) return;
            Host.Behaviours.Add(b);
            if (!b.gameObject.activeInHierarchy || Host.Loading) return;
            Awake(b);
            if (b.enabled && b) Enable(b);
        }

        public static void OnHierarchyActiveChanged(GameObject go, bool active)
        {
            if (Host.Loading) return;
            foreach (Component c in go.Components.ToList())
            {
                if (c is not MonoBehaviour b || b._destroyed) continue;
                if (active)
                {
                    if (!b._awoken) Awake(b);
                    if (b.enabled && !b._onEnableCalled && b) Enable(b);
                }
                else if (b._onEnableCalled) Disable(b);
            }
            foreach (Transform child in go.transform.Children.ToList())
                if (child.gameObject.activeSelf) OnHierarchyActiveChanged(child.gameObject, active);
        }

        public static void OnEnabledChanged(MonoBehaviour b, bool enabled)
        {
            if (Host.Loading) return;
            if (enabled && !b._onEnableCalled) Enable(b);
            else if (!enabled && b._onEnableCalled) Disable(b);
        }

        public static void OnComponentDestroyed(Component component, bool wasActive)
        {
            if (component is not MonoBehaviour b) return;
            if (b._onEnableCalled) Disable(b);
            if (b._awoken) Messages.Send(b, "OnDestroy");
            Host.Scheduler.StopAll(b);
            Host.Behaviours.Remove(b);
        }

        public static void Start(MonoBehaviour b)
        {
            b._started = true;
            if (Messages.Invoke(b, "Start") is IEnumerator routine) b.StartCoroutine(routine);
        }

        static void Awake(MonoBehaviour b)
        {
            b._awoken = true;
            Messages.Send(b, "Awake");
        }
        static void Enable(MonoBehaviour b)
        {
            b._onEnableCalled = true;
            Messages.Send(b, "OnEnable");
        }
        static void Disable(MonoBehaviour b)
        {
            b._onEnableCalled = false;
            // Disable also runs when only the behaviour's enabled flag is cleared (through
            // OnEnabledChanged), so here its coroutines stop then too. Unity keeps a disabled
            // behaviour's coroutines running and stops them only when its GameObject goes inactive
            // or the behaviour is destroyed.
            Host.Scheduler.StopAll(b);
            Messages.Send(b, "OnDisable");
        }
    }

    /// <summary>Unity's messages: found by name on the component's class and its bases, public or private.</summary>
    internal static class Messages
    {
        static readonly ConcurrentDictionary<(Type, string, int), MethodInfo> _cache = new ConcurrentDictionary<(Type, string, int), MethodInfo>();
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static MethodInfo Find(Type type, string name, int argCount) => _cache.GetOrAdd((type, name, argCount), key =>
        {
            for (Type t = key.Item1; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo m = t.GetMethods(Flags).FirstOrDefault(x => x.Name == key.Item2 && x.GetParameters().Length == key.Item3)
                               ?? (key.Item3 > 0 ? t.GetMethods(Flags).FirstOrDefault(x => x.Name == key.Item2 && x.GetParameters().Length == 0) : null);
                if (m != null) return m;
            }
            return null;
        });

        public static void Send(MonoBehaviour b, string name, params object[] args) => Invoke(b, name, args);

        public static object Invoke(MonoBehaviour b, string name, params object[] args)
        {
            MethodInfo method = Find(b.GetType(), name, args.Length);
            if (method == null) return null;
            try
            {
                return method.Invoke(b, method.GetParameters().Length == 0 ? null : args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }
    }

    /// <summary>What Unity's loader leaves in a serialized field the scene gave no value.</summary>
    internal static class SerializedFields
    {
        [ThreadStatic] static List<object> _creating;
        static readonly Assembly Engine = typeof(Object).Assembly;

        public static void FillDefaults(Component component)
        {
            bool outermost = _creating == null;
            _creating ??= new List<object>();
            _creating.Add(component);
            try { Fill(component, component.gameObject); }
            finally
            {
                _creating.Remove(component);
                if (outermost) _creating = null;
            }
        }

        static void Fill(object target, GameObject owner)
        {
            foreach (FieldInfo field in Serialized(target.GetType()))
            {
                if (field.GetValue(target) != null) continue;
                object value = Default(field.FieldType, field.Name, owner);
                if (value != null) field.SetValue(target, value);
            }
        }

        static object Default(Type type, string fieldName, GameObject owner)
        {
            if (type == typeof(string)) return "";
            if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
            // From here on, an object reference field left empty is filled, unlike Unity's loader,
            // which leaves it null. It first takes an object still being filled that fits the
            // type, so a field of the component's own type points back at the component. Otherwise
            // it gets a new child object named after the field. That child is kept inactive when
            // it carries one of the project's behaviours or a collider. A Transform field gets the
            // child's own transform.
            object underway = _creating.FirstOrDefault(type.IsInstanceOfType);
            if (underway != null) return underway;
            if (type == typeof(GameObject)) return Host.NewObject(fieldName, owner.transform);
            if (typeof(Component).IsAssignableFrom(type))
            {
                if (type.IsAbstract) return null;
                GameObject placeholder = Host.NewObject(fieldName, owner.transform);
                // the project's own behaviours stay asleep in a placeholder, and a placeholder collider takes no part
                // in physics: only the scene's real objects run
                if ((typeof(MonoBehaviour).IsAssignableFrom(type) && type.Assembly != Engine) || typeof(Collider).IsAssignableFrom(type)) placeholder.SetActive(false);
                return type == typeof(Transform) ? placeholder.transform : placeholder.AddComponent(type);
            }
            if (IsSerializableClass(type) && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                object instance = Activator.CreateInstance(type, true);
                _creating.Add(instance);
                try { Fill(instance, owner); }
                finally { _creating.Remove(instance); }
                return instance;
            }
            return null;
        }

        internal static bool IsSerializableClass(Type type) =>
            type.IsClass && !type.IsAbstract && !typeof(Object).IsAssignableFrom(type) && !typeof(Delegate).IsAssignableFrom(type)
            && type.IsDefined(typeof(SerializableAttribute), false) && !type.IsGenericType
            && !(type.Namespace ?? "").StartsWith("System") && !(type.Namespace ?? "").StartsWith("Newtonsoft");

        internal static bool IsSerializableType(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type)) return true;
            if (type.IsArray) return IsSerializableType(type.GetElementType());
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(type.GetGenericArguments()[0]);
            if (type.IsValueType) return type.Assembly == Engine || type.IsDefined(typeof(SerializableAttribute), false);
            return IsSerializableClass(type);
        }

        /// <summary>The fields Unity serializes: public or [SerializeField], not static, not readonly, of a serializable type.</summary>
        internal static IEnumerable<FieldInfo> Serialized(Type type)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && IsSerializableType(f.FieldType))
                        yield return f;
        }

        /// <summary>The fields a clone takes: the serialized ones, and for the engine's own components all their state.</summary>
        internal static IEnumerable<FieldInfo> Cloned(Type type)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsNotSerialized && (t.Assembly == Engine || (!f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && IsSerializableType(f.FieldType))))
                        yield return f;
        }
    }

    /// <summary>Instantiate: the whole hierarchy with its components and field values, references inside it pointing at the clones.</summary>
    internal static class Cloner
    {
        public static Object Instantiate(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                Object copy = (Object)CopyObject(original, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
                copy.name = original.name + "(Clone)";
                return copy;
            }

            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject clone = CloneTree(source, map);
            foreach (var pair in map.ToList())
                if (pair.Key is Component src && src is not Transform) CopyFields(src, pair.Value, map);
            clone.name = source.name + "(Clone)";

            MakeLive(clone);
            if (parent != null)
            {
                clone.transform._parent = parent;
                parent.Children.Add(clone.transform);
                clone.IsAsset = parent.gameObject.IsAsset;
                clone.SetSceneRecursive(parent.gameObject.Scene);
                if (worldSpace && position == null)
                {
                    clone.transform.position = source.transform.position;
                    clone.transform.rotation = source.transform.rotation;
                }
            }
            else
            {
                clone.Scene = null;
                clone.MoveToScene(Host.ActiveSceneData);
            }
            if (position != null) clone.transform.position = position.Value;
            if (rotation != null) clone.transform.rotation = rotation.Value;

            if (clone.activeInHierarchy && clone.IsLive)
            {
                foreach (Component c in map.Values.OfType<MonoBehaviour>()) Host.Behaviours.Add((MonoBehaviour)c);
                Lifecycle.OnHierarchyActiveChanged(clone, true);
            }
            else if (clone.IsLive)
                foreach (Component c in map.Values.OfType<MonoBehaviour>()) Host.Behaviours.Add((MonoBehaviour)c);
            return (Object)map[original];
        }

        static void MakeLive(GameObject go)
        {
            go.IsAsset = false;
            foreach (Transform child in go.transform.Children) MakeLive(child.gameObject);
        }

        static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
        {
            var clone = new GameObject(source.name, null, true) { layer = source.layer, tag = source.tag };
            if (!source.activeSelf) clone.SetActive(false);
            map[source] = clone;
            Transform st = source.transform;
            Transform ct = st is RectTransform ? clone.transform.ReplaceWithRect() : clone.transform;
            ct._localPosition = st._localPosition; ct._localRotation = st._localRotation; ct._localScale = st._localScale;
            if (st is RectTransform) CopyFields(st, ct, map);
            map[st] = ct;
            foreach (Component c in source.Components.Skip(1))
            {
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy._gameObject = clone;
                if (c is Behaviour b) ((Behaviour)copy).enabled = b.enabled;
                clone.Components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in st.Children)
            {
                GameObject childClone = CloneTree(child.gameObject, map);
                childClone.transform._parent = ct;
                ct.Children.Add(childClone.transform);
            }
            return clone;
        }

        static void CopyFields(object source, object target, Dictionary<object, object> map)
        {
            foreach (FieldInfo f in SerializedFields.Cloned(source.GetType()))
                f.SetValue(target, CloneValue(f.GetValue(source), map));
        }

        static object CloneValue(object value, Dictionary<object, object> map)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out object mapped) ? mapped : o;
                case string _: return value;
                case Delegate d: return RemapDelegate(d, map);
            }
            Type type = value.GetType();
            if (type.IsValueType) return value;
            if (map.TryGetValue(value, out object done)) return done;
            if (value is Array array)
            {
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(CloneValue(array.GetValue(i), map), i);
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                {
                    object cloned = CloneValue(item, map);
                    if (cloned != null || item is not Delegate) list.Add(cloned);
                }
                return list;
            }
            if (SerializedFields.IsSerializableClass(type) || type.Assembly == typeof(Object).Assembly && !(type.Namespace ?? "").StartsWith("System"))
                return CopyObject(value, map);
            return value;
        }

        static object CopyObject(object value, Dictionary<object, object> map)
        {
            Type type = value.GetType();
            object copy = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
            map[value] = copy;
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    f.SetValue(copy, f.IsNotSerialized ? f.GetValue(value) : CloneValue(f.GetValue(value), map));
            return copy;
        }

        static Delegate RemapDelegate(Delegate d, Dictionary<object, object> map)
        {
            Delegate result = null;
            // as in Unity only the listeners a scene or prefab could hold (methods of objects, or static ones) are cloned;
            // the ones code added (closures) stay with the original
            foreach (Delegate single in d.GetInvocationList())
            {
                if (single.Target != null && single.Target is not Object) continue;
                Delegate part = single.Target is Object target && map.TryGetValue(target, out object mapped)
                    ? Delegate.CreateDelegate(single.GetType(), mapped, single.Method)
                    : single;
                result = Delegate.Combine(result, part);
            }
            return result;
        }
    }

    /// <summary>Coroutines: yield null, WaitForSeconds(Realtime), WaitForEndOfFrame, nested IEnumerator, Coroutine,
    /// CustomYieldInstruction and AsyncOperation, resumed by the frame loop as Unity does.</summary>
    internal sealed class Scheduler
    {
        readonly List<Coroutine> _running = new List<Coroutine>();

        public Coroutine Start(IEnumerator routine, MonoBehaviour owner)
        {
            if (routine == null) return null;
            var c = new Coroutine { Owner = owner, Root = routine };
            c.Stack.Push(routine);
            _running.Add(c);
            Advance(c);
            return c;
        }

        public void Stop(Coroutine c) { if (c != null) Finish(c); }
        public void Stop(IEnumerator routine) { foreach (Coroutine c in _running.Where(x => x.Root == routine).ToList()) Finish(c); }
        public void StopAll(MonoBehaviour owner) { foreach (Coroutine c in _running.Where(x => ReferenceEquals(x.Owner, owner)).ToList()) Finish(c); }

        void Finish(Coroutine c)
        {
            c.Done = true;
            _running.Remove(c);
        }

        public void Tick(bool endOfFrame)
        {
            foreach (Coroutine c in _running.ToList())
            {
                if (c.Done) continue;
                if (c.Owner == null) { Finish(c); continue; }
                if (Ready(c, endOfFrame)) Advance(c);
            }
        }

        static bool Ready(Coroutine c, bool endOfFrame)
        {
            switch (c.Waiting)
            {
                case WaitForEndOfFrame _: return endOfFrame;
                case null: return !endOfFrame && Time.frameCount > c.YieldFrame;
                case WaitForSeconds w: return !endOfFrame && Time.time >= c.ResumeAt;
                case CustomYieldInstruction custom: return !endOfFrame && !custom.keepWaiting;
                case AsyncOperation op: return !endOfFrame && op.isDone;
                case Coroutine other: return !endOfFrame && other.Done;
                default: return !endOfFrame && Time.frameCount > c.YieldFrame;
            }
        }

        void Advance(Coroutine c)
        {
            while (!c.Done)
            {
                IEnumerator top = c.Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(c);
                    return;
                }
                if (!moved)
                {
                    c.Stack.Pop();
                    if (c.Stack.Count == 0) { Finish(c); return; }
                    continue;
                }
                object current = top.Current;
                c.Waiting = current;
                c.YieldFrame = Time.frameCount;
                switch (current)
                {
                    case WaitForSeconds w: c.ResumeAt = Time.time + w.Seconds; return;
                    case CustomYieldInstruction _:
                    case AsyncOperation _:
                    case Coroutine _:
                    case WaitForEndOfFrame _:
                    case null: return;
                    case IEnumerator nested: c.Stack.Push(nested); continue;
                    default: return;
                }
            }
        }
    }

    /// <summary>The main thread's SynchronizationContext: continuations posted to it run in the frame loop.</summary>
    internal sealed class MainThreadContext : SynchronizationContext
    {
        readonly ConcurrentQueue<(SendOrPostCallback callback, object state)> _queue = new ConcurrentQueue<(SendOrPostCallback, object)>();

        public override void Post(SendOrPostCallback d, object state) => _queue.Enqueue((d, state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Host.IsMainThread) { d(state); return; }
            using var done = new ManualResetEventSlim();
            _queue.Enqueue((s => { try { d(s); } finally { done.Set(); } }, state));
            done.Wait();
        }

        public override SynchronizationContext CreateCopy() => this;

        public void Pump()
        {
            for (int n = _queue.Count; n > 0 && _queue.TryDequeue(out var item); n--)
            {
                try { item.callback(item.state); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}
