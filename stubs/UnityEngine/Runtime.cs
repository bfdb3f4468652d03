// Stand-in for the Unity player's loop: scenes, prefabs, messages, coroutines, destruction and the frame
// step. Runtime's public members are the stand-in's own, for the host (and tests) only: Unity has none of them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Runtime
    {
        /// <summary>Seconds of one frame step when the host lets time pass.</summary>
        public const float FrameSeconds = 0.02f;

        internal static readonly List<SceneData> Scenes = new List<SceneData>();
        internal static SceneData DontDestroy = new SceneData("DontDestroyOnLoad");
        internal static SceneData Active;
        private static SceneData _building;
        private static bool _authoring;
        private static int _hold;
        private static readonly Dictionary<string, Action> SceneBuilders = new Dictionary<string, Action>();
        internal static readonly Dictionary<string, GameObject> Prefabs = new Dictionary<string, GameObject>();
        private static readonly List<(Object target, float time)> PendingDestroys = new List<(Object, float)>();
        private static readonly List<(AsyncOperation operation, SceneData scene, LoadSceneMode mode, bool unload)> PendingScenes =
            new List<(AsyncOperation, SceneData, LoadSceneMode, bool)>();
        private static readonly List<Coroutine> Routines = new List<Coroutine>();
        private static readonly List<(MonoBehaviour owner, string method, float time)> Invokes = new List<(MonoBehaviour, string, float)>();
        private static readonly Dictionary<(Type, string), MethodInfo> Methods = new Dictionary<(Type, string), MethodInfo>();
        private static readonly Dictionary<Type, FieldInfo[]> Fields = new Dictionary<Type, FieldInfo[]>();
        private static readonly List<(GameObject a, GameObject b, bool collision)> Contacts = new List<(GameObject, GameObject, bool)>();

        /// <summary>Exceptions that Unity would have logged and gone on after (thrown by messages and coroutines).</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();

        /// <summary>Forgets every object, scene, prefab and setting, as a new start of the player would.</summary>
        public static void Reset()
        {
            var world = Scenes.Append(DontDestroy).SelectMany(s => s.Roots).Concat(Prefabs.Values).SelectMany(r => Walk(r, true));
            foreach (var old in world.SelectMany(go => go.Components.Cast<Object>().Append(go)).Concat(Resources.Cache.Values).ToList())
            {
                old.Destroyed = true;
            }
            Scenes.Clear();
            DontDestroy = new SceneData("DontDestroyOnLoad");
            Active = _building = null;
            _authoring = false;
            _hold = 0;
            SceneBuilders.Clear();
            Prefabs.Clear();
            PendingDestroys.Clear();
            PendingScenes.Clear();
            Routines.Clear();
            Invokes.Clear();
            Contacts.Clear();
            Exceptions.Clear();
            Resources.Cache.Clear();
            Time.Reset();
            Input.SetMouse(Vector2.zero, false);
            Input.BeginFrame();
            PlayerPrefs.Reload();
        }

        public static void AddScene(string name, Action build) => SceneBuilders[name] = build;

        /// <summary>Builds a prefab asset: its objects belong to no scene and get no messages until instantiated.</summary>
        public static GameObject AddPrefab(string path, Func<GameObject> build)
        {
            _authoring = true;
            try
            {
                return Prefabs[path] = build();
            }
            finally
            {
                _authoring = false;
            }
        }

        /// <summary>One frame: scene loads, Start, FixedUpdate, Update, coroutines, invokes, LateUpdate, end of frame, destroys.</summary>
        public static void Step(float seconds = FrameSeconds)
        {
            ProcessScenes();
            Input.BeginFrame();
            Time.BeginFrame(seconds);
            CallStarts();
            // FixedUpdate is broadcast exactly once per step, whatever seconds are given, unlike
            // Unity, which runs it zero or more times per frame to keep to its fixed timestep.
            Broadcast("FixedUpdate");
            Broadcast("Update");
            RunRoutines(false);
            foreach (var due in Invokes.Where(i => i.time <= Time.time).ToList())
            {
                Invokes.Remove(due);
                if (due.owner) Send(due.owner, due.method);
            }
            Broadcast("LateUpdate");
            RunRoutines(true);
            ProcessDestroys();
        }

        /// <summary>Runs frames until the given seconds of game time have passed.</summary>
        public static void Wait(float seconds)
        {
            for (var passed = 0f; passed < seconds - 1e-4f; passed += FrameSeconds) Step();
        }

        /// <summary>A collision between two objects, reported to both (enter, then one stay), as physics would; disabled scripts hear it too.</summary>
        public static void ReportCollision(GameObject a, GameObject b)
        {
            Contacts.Add((a, b, true));
            // Enter and a single Stay are sent at once when the collision is reported, unlike
            // Unity, whose physics keeps sending Stay on each step while the contact lasts.
            foreach (var message in new[] { "OnCollisionEnter2D", "OnCollisionStay2D" })
            {
                Broadcast(a, message, new Collision2D(b.GetComponent<Collider2D>()));
                Broadcast(b, message, new Collision2D(a.GetComponent<Collider2D>()));
            }
        }

        /// <summary>A's trigger entered by B: both hear of the other's collider, as physics would.</summary>
        public static void ReportTrigger(GameObject a, GameObject b)
        {
            Contacts.Add((a, b, false));
            Broadcast(a, "OnTriggerEnter2D", b.GetComponent<Collider2D>());
            Broadcast(b, "OnTriggerEnter2D", a.GetComponent<Collider2D>());
        }

        /// <summary>Ends a collision or trigger contact reported earlier between A and B: both hear the matching exit.</summary>
        public static void ReportExit(GameObject a, GameObject b)
        {
            var index = Contacts.FindIndex(c => ReferenceEquals(c.a, a) && ReferenceEquals(c.b, b));
            if (index < 0) throw new InvalidOperationException($"'{a.name}' and '{b.name}' are not in contact");
            var collision = Contacts[index].collision;
            Contacts.RemoveAt(index);
            if (collision)
            {
                Broadcast(a, "OnCollisionExit2D", new Collision2D(b.GetComponent<Collider2D>()));
                Broadcast(b, "OnCollisionExit2D", new Collision2D(a.GetComponent<Collider2D>()));
            }
            else
            {
                Broadcast(a, "OnTriggerExit2D", b.GetComponent<Collider2D>());
                Broadcast(b, "OnTriggerExit2D", a.GetComponent<Collider2D>());
            }
        }

        private static void Broadcast(GameObject target, string message, object argument)
        {
            if (!target || !target.activeInHierarchy) return;
            foreach (var behaviour in target.Components.OfType<MonoBehaviour>().ToList())
            {
                Send(behaviour, message, argument);
            }
        }

        #region Objects and scenes

        internal static void Register(GameObject go)
        {
            if (_authoring) return;
            var scene = _building ?? Active;
            if (scene == null) Scenes.Add(scene = Active = new SceneData("Untitled"));
            go.Scene = scene;
            scene.Roots.Add(go);
        }

        internal static SceneData SceneOf(GameObject go) => go.transform.root.gameObject.Scene;

        internal static IEnumerable<GameObject> Walk(GameObject go, bool includeInactive)
        {
            if (!includeInactive && !go.activeInHierarchy) yield break;
            yield return go;
            foreach (var child in go.transform.Children.ToList())
            {
                foreach (var descendant in Walk(child.gameObject, includeInactive)) yield return descendant;
            }
        }

        internal static IEnumerable<GameObject> AllGameObjects(bool includeInactive) =>
            Scenes.Append(DontDestroy).ToList().SelectMany(s => s.Roots.ToList()).SelectMany(r => Walk(r, includeInactive));

        internal static IEnumerable<T> Find<T>() => AllGameObjects(false).SelectMany(go => go.Components.OfType<T>());

        internal static bool Matches(GameObject go, string path)
        {
            var parts = path.Split('/');
            var t = go.transform;
            for (var i = parts.Length - 1; i >= 0; i--, t = t.parent)
            {
                if (t == null || t.name != parts[i]) return false;
            }
            return true;
        }

        internal static void Reparent(Transform t, Transform parent)
        {
            var scene = SceneOf(t.gameObject);
            if (t.Parent != null) t.Parent.Children.Remove(t);
            else scene?.Roots.Remove(t.gameObject);
            t.Parent = parent;
            if (parent != null)
            {
                parent.Children.Add(t);
            }
            else if (scene != null)
            {
                t.gameObject.Scene = scene;
                scene.Roots.Add(t.gameObject);
            }
            Awaken(t.gameObject);
        }

        /// <summary>Awake for every behaviour under an active, loaded object that has not had it yet.</summary>
        internal static void Awaken(GameObject go)
        {
            var scene = SceneOf(go);
            if (_hold > 0 || scene == null || !scene.Loaded || !go.activeInHierarchy) return;
            foreach (var behaviour in Walk(go, false).SelectMany(g => g.Components.OfType<MonoBehaviour>()).ToList())
            {
                if (behaviour.Awoken || !behaviour.gameObject.activeInHierarchy) continue;
                behaviour.Awoken = true;
                Send(behaviour, "Awake");
            }
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            // For a child object, the whole root it hangs under is moved to DontDestroyOnLoad
            // here, unlike Unity, which warns and leaves objects that are not roots where they
            // are.
            var root = (target is Component c ? c.gameObject : (GameObject)target).transform.root.gameObject;
            SceneOf(root)?.Roots.Remove(root);
            root.Scene = DontDestroy;
            DontDestroy.Roots.Add(root);
        }

        /// <summary>As in Unity, the scene is listed (not loaded) at once and loads at the start of the next frame.</summary>
        internal static AsyncOperation QueueLoad(string name, LoadSceneMode mode)
        {
            // A scene with no registered builder throws here, unlike Unity, which logs an error
            // and loads nothing, so LoadSceneAsync gives null there.
            if (!SceneBuilders.ContainsKey(name)) throw new ArgumentException($"Scene '{name}' couldn't be loaded: it is not in the build");
            var scene = new SceneData(name) { Loaded = false };
            Scenes.Add(scene);
            var operation = new AsyncOperation();
            PendingScenes.Add((operation, scene, mode, false));
            return operation;
        }

        internal static AsyncOperation QueueUnload(SceneData scene)
        {
            var operation = new AsyncOperation();
            PendingScenes.Add((operation, scene, LoadSceneMode.Single, true));
            return operation;
        }

        private static void ProcessScenes()
        {
            var pending = PendingScenes.ToList();
            PendingScenes.Clear();
            foreach (var (operation, scene, mode, unload) in pending)
            {
                if (unload) UnloadNow(scene);
                else if (Scenes.Contains(scene)) LoadNow(scene, mode);
                operation.Finish();
            }
        }

        private static void LoadNow(SceneData scene, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single) Scenes.Where(s => s != scene).ToList().ForEach(UnloadNow);
            scene.Loaded = true;
            if (mode == LoadSceneMode.Single || Active == null) Active = scene;
            var build = SceneBuilders[scene.Name];
            var outer = _building;
            _building = scene;
            _hold++;
            try
            {
                build();
            }
            finally
            {
                _hold--;
                _building = outer;
            }
            scene.Roots.ToList().ForEach(Awaken);
        }

        internal static void UnloadNow(SceneData scene)
        {
            if (!Scenes.Remove(scene)) return;
            scene.Roots.ToList().ForEach(DestroyNow);
            scene.Loaded = false;
            if (Active == scene) Active = Scenes.FirstOrDefault(s => s.Loaded);
        }

        #endregion

        #region Instantiate

        internal static T Clone<T>(T original, Transform parent, bool placed, (Vector3 position, Quaternion rotation)? pose) where T : Object
        {
            if (!(original is GameObject) && !(original is Component))
            {
                var copy = (Object)New(original.GetType());
                CopyFields(original, copy, new Dictionary<Object, Object>());
                copy.name = original.name + "(Clone)";
                return (T)copy;
            }

            var source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            _hold++;
            GameObject clone;
            try
            {
                clone = CloneHierarchy(source, map);
                foreach (var pair in map.Where(p => p.Key is Component).ToList()) CopyFields(pair.Key, pair.Value, map);
                clone.name = source.name + "(Clone)";
                if (parent != null) Reparent(clone.transform, parent);
                if (pose.HasValue)
                {
                    clone.transform.position = pose.Value.position;
                    clone.transform.rotation = pose.Value.rotation;
                }
            }
            finally
            {
                _hold--;
            }
            Awaken(clone);
            return original is GameObject ? (T)(Object)clone : (T)map[original];
        }

        private static GameObject CloneHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            var clone = new GameObject(source.name) { tag = source.tag, layer = source.layer };
            clone.SetActive(source.activeSelf);
            map[source] = clone;
            if (source.transform is RectTransform) clone.AddComponent<RectTransform>();
            map[source.transform] = clone.transform;
            foreach (var component in source.Components.Skip(1))
            {
                var copy = (Component)Activator.CreateInstance(component.GetType(), true);
                copy.GameObjectRef = clone;
                clone.Components.Add(copy);
                map[component] = copy;
            }
            foreach (var child in source.transform.Children)
            {
                Reparent(CloneHierarchy(child.gameObject, map).transform, clone.transform);
            }
            return clone;
        }

        private static object New(Type type) =>
            type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true)
                : RuntimeHelpers.GetUninitializedObject(type);

        private static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            foreach (var field in SerializedFields(source.GetType(), true))
            {
                field.SetValue(target, CopyValue(field.GetValue(source), field.FieldType, map));
            }
        }

        /// <summary>As Unity's serializer, a copy has no null list, array or serializable class.</summary>
        private static object CopyValue(object value, Type type, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null when type.IsArray:
                    return Array.CreateInstance(type.GetElementType(), 0);
                case null when type == typeof(string) || typeof(Object).IsAssignableFrom(type):
                    return null;
                case null:
                    return New(type);
                case Object o:
                    return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string _:
                    return value;
                case Array array:
                    var copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (var i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), copy.GetType().GetElementType(), map), i);
                    return copy;
                case IList list:
                    var newList = (IList)Activator.CreateInstance(list.GetType());
                    foreach (var item in list) newList.Add(CopyValue(item, list.GetType().GetGenericArguments()[0], map));
                    return newList;
            }
            if (value.GetType().IsValueType) return value;
            var instance = New(value.GetType());
            CopyFields(value, instance, map);
            return instance;
        }

        /// <summary>
        /// The fields Unity's serializer keeps: public or [SerializeField], not static, readonly or [NonSerialized],
        /// of a serializable type. The engine's own components keep all their state.
        /// </summary>
        internal static IEnumerable<FieldInfo> SerializedFields(Type type, bool withObjects)
        {
            lock (Fields)
            {
                if (!Fields.TryGetValue(type, out var fields))
                {
                    var list = new List<FieldInfo>();
                    for (var t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                    {
                        list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                            .Where(f => !f.IsNotSerialized && !f.IsInitOnly && IsSerializable(f.FieldType)
                                        && (f.IsPublic || f.IsDefined(typeof(SerializeField)) || t.Assembly == typeof(Object).Assembly)));
                    }
                    Fields[type] = fields = list.ToArray();
                }
                return withObjects ? fields : fields.Where(f => !typeof(Object).IsAssignableFrom(f.FieldType));
            }
        }

        private static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
            if (t.Assembly == typeof(object).Assembly || typeof(Delegate).IsAssignableFrom(t)) return false;
            return t.IsSerializable && !t.IsAbstract && !t.IsInterface;
        }

        #endregion

        #region Destroy

        internal static void Destroy(Object target, float delay)
        {
            if (target) PendingDestroys.Add((target, Time.time + delay));
        }

        private static void ProcessDestroys()
        {
            List<(Object target, float time)> due;
            while ((due = PendingDestroys.Where(d => d.time <= Time.time + 1e-5f).ToList()).Count > 0)
            {
                due.ForEach(d => PendingDestroys.Remove(d));
                due.ForEach(d => DestroyNow(d.target));
            }
        }

        private static void DestroyNow(Object target)
        {
            if (!target) return;
            switch (target)
            {
                case GameObject go:
                    var all = Walk(go, true).ToList();
                    foreach (var behaviour in all.SelectMany(g => g.Components.OfType<MonoBehaviour>()).Where(b => b.Awoken).ToList())
                    {
                        Send(behaviour, "OnDestroy");
                    }
                    foreach (var g in all)
                    {
                        g.Destroyed = true;
                        g.Components.ForEach(c => c.Destroyed = true);
                    }
                    if (go.transform.Parent != null) go.transform.Parent.Children.Remove(go.transform);
                    else SceneOf(go)?.Roots.Remove(go);
                    break;
                // Destroying a Transform is silently ignored here, unlike Unity, which refuses it
                // and logs an error.
                case Transform _:
                    break;
                case Component component:
                    if (component is MonoBehaviour m && m.Awoken) Send(m, "OnDestroy");
                    component.Destroyed = true;
                    component.gameObject.Components.Remove(component);
                    break;
                default:
                    target.Destroyed = true;
                    break;
            }
        }

        #endregion

        #region Messages

        internal static void Send(Component target, string method, object argument = null)
        {
            MethodInfo info;
            lock (Methods)
            {
                var key = (target.GetType(), method);
                if (!Methods.TryGetValue(key, out info))
                {
                    for (var t = target.GetType(); t != null && info == null; t = t.BaseType)
                    {
                        info = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                            .FirstOrDefault(m => m.Name == method && m.GetParameters().Length <= 1);
                    }
                    Methods[key] = info;
                }
            }
            if (info == null) return;
            try
            {
                info.Invoke(target, info.GetParameters().Length == 0 ? null : new[] { argument });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        private static IEnumerable<MonoBehaviour> Behaviours() =>
            AllGameObjects(false).SelectMany(go => go.Components.OfType<MonoBehaviour>()).ToList();

        private static void CallStarts()
        {
            for (var pass = 0; pass < 8; pass++)
            {
                var pending = Behaviours().Where(b => b.Awoken && !b.Started && b.isActiveAndEnabled).ToList();
                if (pending.Count == 0) return;
                foreach (var behaviour in pending.Where(b => b && b.isActiveAndEnabled && !b.Started))
                {
                    behaviour.Started = true;
                    Send(behaviour, "Start");
                }
            }
        }

        private static void Broadcast(string method)
        {
            foreach (var behaviour in Behaviours())
            {
                if (behaviour && behaviour.Started && behaviour.isActiveAndEnabled) Send(behaviour, method);
            }
        }

        #endregion

        #region Coroutines and Invoke

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine { Owner = owner };
            coroutine.Stack.Push(routine);
            Advance(coroutine);
            if (!coroutine.Done) Routines.Add(coroutine);
            return coroutine;
        }

        internal static void Invoke(MonoBehaviour owner, string method, float delay) => Invokes.Add((owner, method, Time.time + delay));

        private static void Advance(Coroutine coroutine)
        {
            while (coroutine.Stack.Count > 0)
            {
                var top = coroutine.Stack.Peek();
                try
                {
                    if (!top.MoveNext())
                    {
                        coroutine.Stack.Pop();
                        continue;
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    break;
                }
                if (top.Current is IEnumerator nested)
                {
                    coroutine.Stack.Push(nested);
                    continue;
                }
                coroutine.Waiting = top.Current;
                coroutine.Frame = Time.frameCount;
                coroutine.ResumeAt = Time.time + (top.Current is WaitForSeconds w ? w.Seconds : 0f);
                return;
            }
            coroutine.Done = true;
        }

        private static void RunRoutines(bool endOfFrame)
        {
            foreach (var coroutine in Routines.ToList())
            {
                if (!coroutine.Owner || !coroutine.Owner.gameObject.activeInHierarchy) coroutine.Done = true;
                else if (endOfFrame != coroutine.Waiting is WaitForEndOfFrame) continue;
                else if (!endOfFrame && coroutine.Frame >= Time.frameCount) continue;
                else if (Time.time + 1e-5f < coroutine.ResumeAt || coroutine.Waiting is Coroutine { Done: false }) continue;
                else Advance(coroutine);
                if (coroutine.Done) Routines.Remove(coroutine);
            }
        }

        #endregion
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour Owner;
        internal readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
        internal object Waiting;
        internal int Frame;
        internal float ResumeAt;
        internal bool Done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds) => Seconds = seconds;
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }
}
