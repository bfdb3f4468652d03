// Stand-in for the Unity engine's object model (UnityEngine.Object, GameObject, Component, Transform):
// plain C#, called members only, following the rules of DESIGN.md. No rendering, no physics.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        private static int _lastId;
        private readonly int _id = ++_lastId;
        private string _name;
        [NonSerialized] internal bool Destroyed;

        public virtual string name { get => _name; set => _name = value; }
        public HideFlags hideFlags { get; set; }

        public override string ToString() => $"{name} ({GetType().Name})";

        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.Destroyed;

        public static bool operator ==(Object a, Object b)
        {
            if (!a || !b) return !a && !b;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && !this;

        public override int GetHashCode() => _id;

        public static T Instantiate<T>(T original) where T : Object => Runtime.Clone(original, null, false, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object =>
            Runtime.Clone(original, parent, false, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            Runtime.Clone(original, null, true, (position, rotation));

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            Runtime.Clone(original, parent, true, (position, rotation));

        public static void Destroy(Object obj, float t = 0f) => Runtime.Destroy(obj, t);

        public static void DontDestroyOnLoad(Object target) => Runtime.DontDestroyOnLoad(target);

        public static T FindObjectOfType<T>() where T : Object => Runtime.Find<T>().FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object => Runtime.Find<T>().ToArray();
    }

    public enum HideFlags { None = 0, HideAndDontSave = 61 }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();
        internal SceneManagement.SceneData Scene;
        private bool _activeSelf = true;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Components.Add(new Transform { GameObjectRef = this });
            Runtime.Register(this);
            foreach (var type in components) AddComponent(type);
        }

        /// <summary>
        /// Any string is accepted here; Unity throws when the tag is not defined in the project's
        /// tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public Transform transform => (Transform)Components[0];
        public GameObject gameObject => this;
        public SceneManagement.Scene scene => new SceneManagement.Scene(transform.root.gameObject.Scene);
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            _activeSelf = value;
            if (value) Runtime.Awaken(this);
        }

        public bool CompareTag(string other) => tag == other;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.GameObjectRef = this;
            if (component is Transform rect)
            {
                var old = transform;
                rect.CopyFrom(old);
                Components[0] = rect;
            }
            else
            {
                Components.Add(component);
            }
            Runtime.Awaken(this);
            return component;
        }

        public T GetComponent<T>() => Components.OfType<T>().FirstOrDefault();

        public Component GetComponent(Type type) => Components.FirstOrDefault(type.IsInstanceOfType);

        public T[] GetComponents<T>() => Components.OfType<T>().ToArray();

        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            Runtime.Walk(this, includeInactive).SelectMany(go => go.Components.OfType<T>()).ToArray();

        /// <summary>
        /// Inactive parents are searched too; by default, Unity's GetComponentInParent skips
        /// components on inactive objects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        /// <summary>
        /// options is ignored: every MonoBehaviour is passed to Runtime.Send whatever options is,
        /// while Unity logs an error when no method receives a RequireReceiver message.
        /// </summary>
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            foreach (var behaviour in Components.OfType<MonoBehaviour>().ToList())
            {
                Runtime.Send(behaviour, methodName, value);
            }
        }

        public static GameObject Find(string name) =>
            Runtime.AllGameObjects(false).FirstOrDefault(go => Runtime.Matches(go, name));

        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            Runtime.AllGameObjects(false).Where(go => go.tag == tag).ToArray();
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject GameObjectRef;

        public GameObject gameObject => GameObjectRef;
        public Transform transform => GameObjectRef.transform;
        public override string name { get => GameObjectRef.name; set => GameObjectRef.name = value; }
        public string tag => GameObjectRef.tag;

        public bool CompareTag(string tag) => GameObjectRef.tag == tag;
        public T GetComponent<T>() => GameObjectRef.GetComponent<T>();
        public Component GetComponent(Type type) => GameObjectRef.GetComponent(type);
        public T[] GetComponents<T>() => GameObjectRef.GetComponents<T>();
        public T GetComponentInChildren<T>() => GameObjectRef.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => GameObjectRef.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => GameObjectRef.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool Awoken;
        [NonSerialized] internal bool Started;

        public Coroutine StartCoroutine(IEnumerator routine) => Runtime.StartCoroutine(this, routine);

        public void Invoke(string methodName, float time) => Runtime.Invoke(this, methodName, time);
    }

    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform Parent;
        [NonSerialized] internal List<Transform> Children = new List<Transform>();
        private Vector3 _localPosition;
        private Quaternion _localRotation = Quaternion.identity;
        private Vector3 _localScale = Vector3.one;

        internal void CopyFrom(Transform other)
        {
            GameObjectRef = other.GameObjectRef;
            Parent = other.Parent;
            Children = other.Children;
            _localPosition = other._localPosition;
            _localRotation = other._localRotation;
            _localScale = other._localScale;
            if (Parent != null) Parent.Children[Parent.Children.IndexOf(other)] = this;
            foreach (var child in Children) child.Parent = this;
        }

        public Transform parent
        {
            get => Parent;
            set => SetParent(value);
        }

        public Transform root => Parent == null ? this : Parent.root;
        public int childCount => Children.Count;
        public Transform GetChild(int index) => Children[index];

        public Vector3 localPosition { get => _localPosition; set => _localPosition = value; }
        public Vector3 localScale { get => _localScale; set => _localScale = value; }

        public Vector3 position
        {
            get => Parent == null ? _localPosition : Parent.TransformPoint(_localPosition);
            set => _localPosition = Parent == null ? value : Parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => Parent == null ? _localRotation : Parent.rotation * _localRotation;
            set => _localRotation = Parent == null ? value : Quaternion.Inverse(Parent.rotation) * value;
        }

        public Vector3 lossyScale => Parent == null ? _localScale : Vector3.Scale(Parent.lossyScale, _localScale);

        public Vector3 right
        {
            get => rotation * Vector3.right;
            // Only value.x and value.y are read, which gives a pure z rotation; Unity rotates from
            // right to the whole vector, which can tilt the object out of the plane.
            set => rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(value.y, value.x) * Mathf.Rad2Deg);
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            var local = _localPosition + _localRotation * Vector3.Scale(_localScale, point);
            return Parent == null ? local : Parent.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            var p = Quaternion.Inverse(_localRotation) * ((Parent == null ? point : Parent.InverseTransformPoint(point)) - _localPosition);
            return new Vector3(Divide(p.x, _localScale.x), Divide(p.y, _localScale.y), Divide(p.z, _localScale.z));
        }

        private static float Divide(float a, float b) => b == 0f ? 0f : a / b;

        public void SetParent(Transform newParent) => SetParent(newParent, true);

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            var (worldPosition, worldRotation, worldScale) = (position, rotation, lossyScale);
            Runtime.Reparent(this, newParent);
            if (!worldPositionStays) return;
            position = worldPosition;
            rotation = worldRotation;
            var parentScale = Parent == null ? Vector3.one : Parent.lossyScale;
            _localScale = new Vector3(Divide(worldScale.x, parentScale.x), Divide(worldScale.y, parentScale.y), Divide(worldScale.z, parentScale.z));
        }

        public IEnumerator GetEnumerator() => Children.ToList().GetEnumerator();
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; }
    }

    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type)
        {
            var instance = (ScriptableObject)Activator.CreateInstance(type, true);
            // The instance takes the type's name here; Unity leaves a new instance's name empty.
            instance.name = type.Name;
            return instance;
        }
    }

    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }
}
