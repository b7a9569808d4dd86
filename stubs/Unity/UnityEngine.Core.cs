// Stand-in for the Unity engine's object model (UnityEngine: Object, GameObject, Component, Transform,
// RectTransform, Behaviour, MonoBehaviour, ScriptableObject, coroutines and yield instructions, Time).
// Plain C#, headless: a parent-child tree, components found by type, Unity messages (Awake, OnEnable,
// Start, Update, LateUpdate, OnDisable, OnDestroy) called by reflection from StandInPlayerLoop.Tick(),
// which also steps coroutines, Invoke timers and deferred Destroy calls. Only what the view uses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Stand-in machinery (not a Unity API): the frame pump a headless host calls in place of Unity's
    /// player loop. Each Tick advances Time, performs a pending scene load, calls Start once and Update
    /// on active enabled behaviours, completes tweens, resumes coroutines, calls LateUpdate, resumes
    /// WaitForEndOfFrame coroutines, fires due Invoke calls and carries out deferred Destroy calls.
    /// </summary>
    public static class StandInPlayerLoop
    {
        internal enum Phase
        {
            Outside,
            Update,
            Coroutines,
            LateUpdate,
            EndOfFrame
        }

        public const float DefaultDeltaTime = 1f / 60f;

        internal static readonly List<GameObject> AllGameObjects = new List<GameObject>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        internal static readonly List<Action> FrameHooks = new List<Action>();
        internal static readonly List<(Object target, float time)> PendingDestroys = new List<(Object, float)>();
        internal static readonly List<InvokeRequest> Invokes = new List<InvokeRequest>();
        internal static Phase CurrentPhase = Phase.Outside;
        internal static long PhaseId;

        internal class InvokeRequest
        {
            public MonoBehaviour Target;
            public string MethodName;
            public float Time;
        }

        /// <summary>Runs one frame of deltaTime seconds (1/60 s when not given).</summary>
        public static void Tick(float deltaTime = DefaultDeltaTime)
        {
            // Any deltaTime is used exactly as given, with no upper cap; Unity limits each frame's
            // deltaTime to Time.maximumDeltaTime.
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Time.frameCount++;

            SceneManagement.SceneManager.PerformPendingLoad();

            EnterPhase(Phase.Update);
            foreach (var behaviour in LiveBehaviours())
            {
                if (behaviour._awoken && !behaviour._started && behaviour.isActiveAndEnabled)
                {
                    behaviour._started = true;
                    behaviour.SendMessageToSelf("Start");
                }
            }
            foreach (var behaviour in LiveBehaviours())
            {
                if (behaviour._started && behaviour.isActiveAndEnabled)
                {
                    behaviour.SendMessageToSelf("Update");
                }
            }

            foreach (var hook in FrameHooks.ToList())
            {
                hook();
            }

            EnterPhase(Phase.Coroutines);
            StepCoroutines();

            EnterPhase(Phase.LateUpdate);
            foreach (var behaviour in LiveBehaviours())
            {
                if (behaviour._started && behaviour.isActiveAndEnabled)
                {
                    behaviour.SendMessageToSelf("LateUpdate");
                }
            }

            EnterPhase(Phase.EndOfFrame);
            StepCoroutines();

            foreach (var request in Invokes.Where(i => i.Time <= Time.time).ToList())
            {
                Invokes.Remove(request);
                if (request.Target)
                {
                    request.Target.SendMessageToSelf(request.MethodName);
                }
            }

            ProcessDestroys();
            EnterPhase(Phase.Outside);
        }

        /// <summary>Runs frames until the condition holds or maxFrames have run; returns whether it holds.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames = 100000, float deltaTime = DefaultDeltaTime)
        {
            for (int i = 0; i < maxFrames && !condition(); i++)
            {
                Tick(deltaTime);
            }
            return condition();
        }

        /// <summary>Every live GameObject (active or not).</summary>
        public static IEnumerable<GameObject> GameObjects
        {
            get { return AllGameObjects.Where(g => g).ToList(); }
        }

        private static void EnterPhase(Phase phase)
        {
            CurrentPhase = phase;
            PhaseId++;
        }

        private static List<MonoBehaviour> LiveBehaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (var go in AllGameObjects.ToList())
            {
                if (go && go.activeInHierarchy)
                {
                    foreach (var c in go._components.ToList())
                    {
                        if (c is MonoBehaviour mb && mb)
                        {
                            list.Add(mb);
                        }
                    }
                }
            }
            return list;
        }

        private static void StepCoroutines()
        {
            foreach (var c in Coroutines.ToList())
            {
                if (c._done)
                {
                    continue;
                }
                // Deactivation is noticed only here, at the next coroutine step. A GameObject
                // switched off and back on before then keeps its coroutines, whereas Unity stops
                // them as soon as the GameObject is deactivated.
                if (!c._owner || !c._owner.gameObject.activeInHierarchy)
                {
                    c.Stop();
                    continue;
                }
                if (c.IsReady())
                {
                    c.Step();
                }
            }
        }

        internal static void ProcessDestroys()
        {
            var due = PendingDestroys.Where(d => d.time <= Time.time).ToList();
            foreach (var d in due)
            {
                PendingDestroys.Remove(d);
                Object.DestroyImmediate(d.target);
            }
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; } = StandInPlayerLoop.DefaultDeltaTime;
        public static int frameCount { get; internal set; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public Type m_Type0;

        public RequireComponent(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class CreateAssetMenuAttribute : Attribute
    {
    }

    /// <summary>
    /// Base of everything Unity owns. A destroyed object compares equal to null and converts to false.
    /// </summary>
    public class Object
    {
        private static int _nextInstanceId = 1;
        private int _instanceId = _nextInstanceId++;
        internal bool _destroyed;
        private string _name = "";

        /// <summary>
        /// Reading the name of a destroyed object still returns it here; Unity throws
        /// MissingReferenceException instead.
        /// </summary>
        public virtual string name
        {
            get { return _name; }
            set { _name = value; }
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        public override bool Equals(object other)
        {
            return ReferenceEquals(this, other) || (other == null && _destroyed);
        }

        public override int GetHashCode()
        {
            return _instanceId;
        }

        private static bool IsNullLike(Object o)
        {
            return ReferenceEquals(o, null) || o._destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNullLike(a);
            bool bNull = IsNullLike(b);
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object exists)
        {
            return !IsNullLike(exists);
        }

        /// <summary>Destroys at the end of the current frame (or after t seconds), as Unity does.</summary>
        public static void Destroy(Object obj, float t = 0f)
        {
            if (obj)
            {
                StandInPlayerLoop.PendingDestroys.Add((obj, Time.time + t));
            }
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!obj)
            {
                return;
            }
            if (obj is GameObject go)
            {
                go.DestroyNow();
            }
            else if (obj is Component c)
            {
                if (c is Transform)
                {
                    Debug.LogError("Can't destroy Transform component of '" + c.name + "'. Destroy the GameObject instead.");
                    return;
                }
                c.gameObject.RemoveComponentNow(c);
            }
            else
            {
                obj._destroyed = true;
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go)
            {
                // Given a child, or a component on one, this moves the whole root hierarchy into
                // the DontDestroyOnLoad scene. Unity applies DontDestroyOnLoad only to root
                // GameObjects and their components, and logs a warning for anything else.
                go.transform.root.gameObject._sceneName = SceneManagement.SceneManager.DontDestroyOnLoadSceneName;
            }
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return FindObjectsOfType<T>().FirstOrDefault();
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var list = new List<T>();
            foreach (var go in StandInPlayerLoop.AllGameObjects.ToList())
            {
                if (go && go.activeInHierarchy)
                {
                    if (go is T self)
                    {
                        list.Add(self);
                    }
                    foreach (var c in go._components)
                    {
                        if (c is T t && c && (!(c is Behaviour b) || b.enabled))
                        {
                            list.Add(t);
                        }
                    }
                }
            }
            return list.ToArray();
        }

        public static Object Instantiate(Object original)
        {
            return CloneObject(original, null);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)CloneObject(original, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)CloneObject(original, parent);
        }

        /// <summary>
        /// Clones GameObjects (with their children and components) and plain assets. Serialized component
        /// fields are copied (arrays and lists as new copies); references into the cloned hierarchy are
        /// pointed at the clones, as Unity does.
        /// </summary>
        private static Object CloneObject(Object original, Transform parent)
        {
            if (!original)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject sourceGo = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceGo == null)
            {
                // MemberwiseClone is shallow, so a plain asset's arrays, lists and other reference
                // fields end up shared between the source and the copy. Unity's Instantiate gives
                // the copy its own copy of the serialized data.
                Object copy = (Object)original.MemberwiseClone();
                copy.OnCloned();
                copy.name = original.name + "(Clone)";
                return copy;
            }

            var map = new Dictionary<Object, Object>();
            GameObject cloneGo = GameObject.CloneTree(sourceGo, map);
            cloneGo.name = sourceGo.name + "(Clone)";
            foreach (var pair in map.ToList())
            {
                if (pair.Key is Component src && !(src is Transform))
                {
                    CopyFields(src, (Component)pair.Value, map);
                }
            }
            cloneGo.transform.SetParent(parent, false);
            cloneGo.SendCreationMessages();
            return original is GameObject ? cloneGo : map[original];
        }

        internal virtual void OnCloned()
        {
            _destroyed = false;
            _instanceId = _nextInstanceId++;
        }

        private static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            for (Type type = src.GetType(); type != null && type != typeof(MonoBehaviour) && type != typeof(Behaviour) && type != typeof(Component) && type != typeof(Object); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // A UnityEvent field keeps whatever the clone's own initializer built, so
                    // listeners on the source, persistent ones included, are not carried over.
                    // Unity copies the persistent calls it serializes.
                    if (typeof(Events.UnityEventBase).IsAssignableFrom(field.FieldType))
                    {
                        continue;
                    }
                    // Unity copies what it serializes: for the game's own classes, public or
                    // [SerializeField] fields that are neither readonly nor [NonSerialized].
                    bool standInField = field.DeclaringType.Assembly == typeof(Object).Assembly;
                    // Any public or [SerializeField] field qualifies whatever its type,
                    // dictionaries and delegates included, while Unity skips types it cannot
                    // serialize.
                    bool serialized = (field.IsPublic || field.IsDefined(typeof(SerializeField), false)) && !field.IsNotSerialized && !field.IsInitOnly;
                    if (!standInField && !serialized)
                    {
                        continue;
                    }
                    field.SetValue(dst, Remap(field.GetValue(src), map));
                }
            }
            if (src is Behaviour sb)
            {
                ((Behaviour)dst)._enabled = sb._enabled;
            }
        }

        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o)
            {
                return map.TryGetValue(o, out var mapped) ? mapped : value;
            }
            if (value is Array array)
            {
                var copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++)
                {
                    copy.SetValue(Remap(copy.GetValue(i), map), i);
                }
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (var item in list)
                {
                    copy.Add(Remap(item, map));
                }
                return copy;
            }
            // Any other reference value is returned unchanged, so an instance of a plain class
            // ends up shared by the source and the clone. Unity's serializer gives the clone its
            // own copy of a [Serializable] class field.
            return value;
        }
    }

    public class ScriptableObject : Object
    {
    }

    public class Component : Object
    {
        internal GameObject _gameObject;

        public GameObject gameObject
        {
            get { return _gameObject; }
        }

        public Transform transform
        {
            get { return _gameObject?.transform; }
        }

        public override string name
        {
            get { return _gameObject != null ? _gameObject.name : base.name; }
            set
            {
                if (_gameObject != null)
                {
                    _gameObject.name = value;
                }
                else
                {
                    base.name = value;
                }
            }
        }

        /// <summary>Called once the component sits on its GameObject.</summary>
        internal virtual void OnAdded()
        {
        }

        /// <summary>UI components live on a RectTransform.</summary>
        internal virtual bool NeedsRectTransform
        {
            get { return false; }
        }

        public T GetComponent<T>()
        {
            return _gameObject.GetComponent<T>();
        }

        public T[] GetComponents<T>()
        {
            return _gameObject.GetComponents<T>();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return _gameObject.GetComponentInChildren<T>(includeInactive);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return _gameObject.GetComponentsInChildren<T>(includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            return _gameObject.GetComponentInParent<T>();
        }

    }

    public class Behaviour : Component
    {
        internal bool _enabled = true;

        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value)
                {
                    return;
                }
                _enabled = value;
                if (this is MonoBehaviour mb && _gameObject != null && _gameObject.activeInHierarchy && mb._awoken)
                {
                    mb.SendMessageToSelf(value ? "OnEnable" : "OnDisable");
                }
            }
        }

        public bool isActiveAndEnabled
        {
            get { return _enabled && _gameObject != null && _gameObject.activeInHierarchy; }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        private static readonly Dictionary<(Type, string), MethodInfo> _messageCache = new Dictionary<(Type, string), MethodInfo>();

        internal bool _awoken;
        internal bool _started;

        /// <summary>
        /// Calls a Unity message (Awake, Start, Update, …) that this behaviour declares, private or not.
        /// </summary>
        internal void SendMessageToSelf(string methodName)
        {
            MethodInfo method = FindMessage(GetType(), methodName);
            if (method == null)
            {
                return;
            }
            try
            {
                object result = method.Invoke(this, null);
                if (result is IEnumerator routine)
                {
                    StartCoroutine(routine);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }

        private static MethodInfo FindMessage(Type type, string methodName)
        {
            lock (_messageCache)
            {
                if (_messageCache.TryGetValue((type, methodName), out var cached))
                {
                    return cached;
                }
                MethodInfo found = null;
                for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    found = t.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                    if (found != null)
                    {
                        break;
                    }
                }
                _messageCache[(type, methodName)] = found;
                return found;
            }
        }

        /// <summary>
        /// Runs the routine up to its first yield now, then from StandInPlayerLoop.Tick. As in Unity, it
        /// stops when this behaviour is destroyed or its GameObject deactivated.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            if (_gameObject == null || !_gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var coroutine = new Coroutine(this, routine);
            StandInPlayerLoop.Coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public void StopAllCoroutines()
        {
            foreach (var c in StandInPlayerLoop.Coroutines.Where(c => c._owner == this).ToList())
            {
                c.Stop();
            }
        }

        public void Invoke(string methodName, float time)
        {
            StandInPlayerLoop.Invokes.Add(new StandInPlayerLoop.InvokeRequest { Target = this, MethodName = methodName, Time = Time.time + time });
        }

        public void CancelInvoke(string methodName)
        {
            StandInPlayerLoop.Invokes.RemoveAll(i => i.Target == this && i.MethodName == methodName);
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>A yield that waits while keepWaiting is true.</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public void Reset()
        {
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }

    /// <summary>
    /// A running coroutine: a stack of enumerators (nested IEnumerator yields are run in place) and
    /// what it currently waits for.
    /// </summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour _owner;
        private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        internal bool _done;
        private object _waitFor;
        private float _resumeTime;
        private int _yieldFrame;
        private long _yieldPhase;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            _owner = owner;
            _stack.Push(routine);
        }

        internal void Stop()
        {
            if (!_done)
            {
                _done = true;
                StandInPlayerLoop.Coroutines.Remove(this);
            }
        }

        internal bool IsReady()
        {
            var phase = StandInPlayerLoop.CurrentPhase;
            switch (_waitFor)
            {
                case WaitForEndOfFrame _:
                    return phase == StandInPlayerLoop.Phase.EndOfFrame && StandInPlayerLoop.PhaseId > _yieldPhase;
                case Coroutine c:
                    return c._done;
                case AsyncOperation op:
                    return op.isDone && phase == StandInPlayerLoop.Phase.Coroutines;
                case CustomYieldInstruction custom:
                    return phase == StandInPlayerLoop.Phase.Coroutines && !custom.keepWaiting;
                case WaitForSeconds _:
                    return phase == StandInPlayerLoop.Phase.Coroutines && Time.frameCount > _yieldFrame && Time.time >= _resumeTime;
                default:
                    return phase == StandInPlayerLoop.Phase.Coroutines && Time.frameCount > _yieldFrame;
            }
        }

        internal void Step()
        {
            while (!_done)
            {
                IEnumerator top = _stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish();
                    return;
                }
                if (!moved)
                {
                    _stack.Pop();
                    if (_stack.Count == 0)
                    {
                        Finish();
                        return;
                    }
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested && !(current is CustomYieldInstruction))
                {
                    _stack.Push(nested);
                    continue;
                }
                _waitFor = current;
                _yieldFrame = Time.frameCount;
                _yieldPhase = StandInPlayerLoop.PhaseId;
                if (current is WaitForSeconds wait)
                {
                    _resumeTime = Time.time + wait.m_Seconds;
                }
                if (current is Coroutine c && c._done)
                {
                    continue;
                }
                return;
            }
        }

        private void Finish()
        {
            _done = true;
            StandInPlayerLoop.Coroutines.Remove(this);
            // A parent waiting on this coroutine resumes in the same frame.
            foreach (var waiter in StandInPlayerLoop.Coroutines.Where(w => w._waitFor == this).ToList())
            {
                if (!waiter._done)
                {
                    waiter.Step();
                }
            }
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform _parent;
        internal readonly List<Transform> _children = new List<Transform>();
        private Vector3 _localPosition = Vector3.zero;
        private Quaternion _localRotation = Quaternion.identity;
        private Vector3 _localScale = Vector3.one;

        public Vector3 localPosition
        {
            get { return _localPosition; }
            set { _localPosition = value; }
        }

        public Quaternion localRotation
        {
            get { return _localRotation; }
            set { _localRotation = value; }
        }

        public Vector3 localScale
        {
            get { return _localScale; }
            set { _localScale = value; }
        }

        public Vector3 position
        {
            get { return _parent != null ? _parent.TransformPoint(_localPosition) : _localPosition; }
            set { _localPosition = _parent != null ? _parent.InverseTransformPoint(value) : value; }
        }

        public Quaternion rotation
        {
            get { return _parent != null ? _parent.rotation * _localRotation : _localRotation; }
            set { _localRotation = _parent != null ? Quaternion.Inverse(_parent.rotation) * value : value; }
        }

        public Vector3 lossyScale
        {
            // Scales multiply axis by axis and ignore rotation. Under a rotated parent with uneven
            // scale, Unity's lossyScale gives a different result.
            get { return _parent != null ? Vector3.Scale(_parent.lossyScale, _localScale) : _localScale; }
        }

        public Transform parent
        {
            get { return _parent; }
            set { SetParent(value, true); }
        }

        public Transform root
        {
            get { return _parent != null ? _parent.root : this; }
        }

        public int childCount
        {
            get { return _children.Count; }
        }

        public Transform GetChild(int index)
        {
            return _children[index];
        }

        public IEnumerator GetEnumerator()
        {
            return _children.ToList().GetEnumerator();
        }

        public void SetParent(Transform p)
        {
            SetParent(p, true);
        }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == _parent)
            {
                return;
            }
            for (Transform t = p; t != null; t = t._parent)
            {
                if (t == this)
                {
                    Debug.LogError("Cannot make a transform a child of itself or of its children.");
                    return;
                }
            }
            Vector3 worldPos = position;
            Quaternion worldRot = rotation;
            Vector3 worldScale = lossyScale;
            gameObject.ChangeHierarchy(() =>
            {
                _parent?._children.Remove(this);
                _parent = p;
                p?._children.Add(this);
            });
            if (worldPositionStays)
            {
                rotation = worldRot;
                position = worldPos;
                Vector3 parentScale = p != null ? p.lossyScale : Vector3.one;
                _localScale = new Vector3(Div(worldScale.x, parentScale.x), Div(worldScale.y, parentScale.y), Div(worldScale.z, parentScale.z));
            }
        }

        private static float Div(float a, float b)
        {
            return b == 0f ? a : a / b;
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 local = _localPosition + _localRotation * Vector3.Scale(_localScale, p);
            return _parent != null ? _parent.TransformPoint(local) : local;
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 inParent = _parent != null ? _parent.InverseTransformPoint(p) : p;
            Vector3 v = Quaternion.Inverse(_localRotation) * (inParent - _localPosition);
            return new Vector3(Div(v.x, _localScale.x), Div(v.y, _localScale.y), Div(v.z, _localScale.z));
        }

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.rotation = rotation;
            this.position = position;
        }

        public void Translate(Vector3 translation, Space relativeTo = Space.Self)
        {
            if (relativeTo == Space.World)
            {
                position += translation;
            }
            else
            {
                position += rotation * translation;
            }
        }

        public void Translate(Vector3 translation, Transform relativeTo)
        {
            position += relativeTo != null ? relativeTo.rotation * translation : translation;
        }

        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
        {
            Quaternion q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self)
            {
                _localRotation = _localRotation * q;
            }
            else
            {
                rotation = q * rotation;
            }
        }

        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo = Space.Self)
        {
            Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo);
        }

        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
        {
            if (relativeTo == Space.Self)
            {
                _localRotation = _localRotation * Quaternion.AngleAxis(angle, axis);
            }
            else
            {
                rotation = Quaternion.AngleAxis(angle, axis) * rotation;
            }
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            rotation = Quaternion.LookRotation(worldPosition - position, worldUp);
        }

        /// <summary>Finds a child by name, or by a path of names separated by '/'.</summary>
        public Transform Find(string n)
        {
            Transform current = this;
            foreach (var part in n.Split('/'))
            {
                current = current._children.FirstOrDefault(c => c.name == part);
                if (current == null)
                {
                    return null;
                }
            }
            return current;
        }

        public int GetSiblingIndex()
        {
            // A root transform always answers 0 here, while in Unity roots have their own order
            // within the scene.
            return _parent != null ? _parent._children.IndexOf(this) : 0;
        }

        public void SetSiblingIndex(int index)
        {
            // Reordering a root does nothing here, while Unity reorders it among the scene's root
            // objects.
            if (_parent == null)
            {
                return;
            }
            _parent._children.Remove(this);
            _parent._children.Insert(Mathf.Clamp(index, 0, _parent._children.Count), this);
        }

        public void SetAsFirstSibling()
        {
            SetSiblingIndex(0);
        }

        public void SetAsLastSibling()
        {
            SetSiblingIndex(int.MaxValue);
        }

        internal virtual void CopyLocalValuesTo(Transform other)
        {
            other._localPosition = _localPosition;
            other._localRotation = _localRotation;
            other._localScale = _localScale;
        }
    }

    public class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal,
            Vertical
        }

        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        /// <summary>Position of the pivot relative to the anchors (the plain anchored layout: local x/y).</summary>
        public Vector2 anchoredPosition
        {
            // Unity measures anchoredPosition from the anchor reference point, so it equals
            // localPosition only when that point sits on the parent's pivot. Here it is always
            // local x and y, and changing the anchors or the parent's size never shifts it.
            get { return new Vector2(localPosition.x, localPosition.y); }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }

        private Vector2 ParentSize
        {
            get { return _parent is RectTransform rt ? rt.rect.size : Vector2.zero; }
        }

        public Rect rect
        {
            get
            {
                Vector2 parentSize = ParentSize;
                float w = sizeDelta.x + parentSize.x * (anchorMax.x - anchorMin.x);
                float h = sizeDelta.y + parentSize.y * (anchorMax.y - anchorMin.y);
                return new Rect(-pivot.x * w, -pivot.y * h, w, h);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Vector2 parentSize = ParentSize;
            Vector2 delta = sizeDelta;
            int i = (int)axis;
            delta[i] = size - parentSize[i] * (anchorMax[i] - anchorMin[i]);
            sizeDelta = delta;
        }

        /// <summary>Corners in world space: bottom-left, top-left, top-right, bottom-right.</summary>
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            Rect r = rect;
            fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
            fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
            fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
            fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
        }

        internal override void CopyLocalValuesTo(Transform other)
        {
            base.CopyLocalValuesTo(other);
            if (other is RectTransform rt)
            {
                rt.anchorMin = anchorMin;
                rt.anchorMax = anchorMax;
                rt.pivot = pivot;
                rt.sizeDelta = sizeDelta;
            }
        }
    }

    public enum Space
    {
        World,
        Self
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        private bool _activeSelf = true;
        internal string _sceneName;
        private bool _suppressMessages;

        public GameObject(string name) : this(name, Type.EmptyTypes)
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            _sceneName = SceneManagement.SceneManager.GetActiveScene().name;
            _components.Add(new Transform { _gameObject = this });
            StandInPlayerLoop.AllGameObjects.Add(this);
            foreach (var type in components)
            {
                AddComponent(type);
            }
        }

        public Transform transform
        {
            get { return (Transform)_components[0]; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public bool activeSelf
        {
            get { return _activeSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (_destroyed || !_activeSelf)
                {
                    return false;
                }
                Transform p = transform._parent;
                return p == null || p.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value)
            {
                return;
            }
            ChangeHierarchy(() => _activeSelf = value);
        }

        public static GameObject Find(string name)
        {
            foreach (var go in StandInPlayerLoop.AllGameObjects.ToList())
            {
                if (go && go.activeInHierarchy)
                {
                    if (name.Contains("/"))
                    {
                        string trimmed = name.TrimStart('/');
                        int slash = trimmed.IndexOf('/');
                        if (go.transform._parent == null && slash > 0 && go.name == trimmed.Substring(0, slash))
                        {
                            var t = go.transform.Find(trimmed.Substring(slash + 1));
                            if (t != null && t.gameObject.activeInHierarchy)
                            {
                                return t.gameObject;
                            }
                        }
                    }
                    else if (go.name == name)
                    {
                        return go;
                    }
                }
            }
            return null;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType == typeof(RectTransform) && !(transform is RectTransform))
                {
                    UpgradeToRectTransform();
                    return transform;
                }
                return componentType.IsInstanceOfType(transform) ? transform : null;
            }
            foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (require.m_Type0 != null && GetComponent(require.m_Type0) == null)
                {
                    AddComponent(require.m_Type0);
                }
            }
            var component = (Component)Activator.CreateInstance(componentType, true);
            component._gameObject = this;
            if (component.NeedsRectTransform && !(transform is RectTransform))
            {
                UpgradeToRectTransform();
            }
            _components.Add(component);
            if (!_suppressMessages && component is MonoBehaviour mb && activeInHierarchy)
            {
                mb._awoken = true;
                mb.SendMessageToSelf("Awake");
                if (mb.enabled && mb)
                {
                    mb.SendMessageToSelf("OnEnable");
                }
            }
            component.OnAdded();
            return component;
        }

        private void UpgradeToRectTransform()
        {
            Transform old = transform;
            var rt = new RectTransform { _gameObject = this };
            old.CopyLocalValuesTo(rt);
            rt._parent = old._parent;
            if (old._parent != null)
            {
                int index = old._parent._children.IndexOf(old);
                old._parent._children[index] = rt;
            }
            foreach (var child in old._children)
            {
                child._parent = rt;
                rt._children.Add(child);
            }
            old._children.Clear();
            old._destroyed = true;
            _components[0] = rt;
        }

        public T GetComponent<T>()
        {
            foreach (var c in _components)
            {
                if (c is T t && c)
                {
                    return t;
                }
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            return _components.FirstOrDefault(c => type.IsInstanceOfType(c) && c);
        }

        public T[] GetComponents<T>()
        {
            return _components.Where(c => c).OfType<T>().ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            CollectInChildren(this, includeInactive, list);
            return list.ToArray();
        }

        private static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !go.activeInHierarchy)
            {
                return;
            }
            list.AddRange(go.GetComponents<T>());
            foreach (var child in go.transform._children.ToList())
            {
                CollectInChildren(child.gameObject, includeInactive, list);
            }
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t._parent)
            {
                if (t.gameObject.activeInHierarchy)
                {
                    T found = t.gameObject.GetComponent<T>();
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return default(T);
        }

        private IEnumerable<GameObject> SelfAndDescendants()
        {
            yield return this;
            foreach (var child in transform._children.ToList())
            {
                foreach (var go in child.gameObject.SelfAndDescendants())
                {
                    yield return go;
                }
            }
        }

        /// <summary>
        /// Applies a change to activation or parenting and sends Awake/OnEnable/OnDisable to behaviours
        /// whose active state in the hierarchy changed.
        /// </summary>
        internal void ChangeHierarchy(Action change)
        {
            var before = SelfAndDescendants().ToDictionary(g => g, g => g.activeInHierarchy);
            change();
            foreach (var pair in before)
            {
                GameObject go = pair.Key;
                bool now = go.activeInHierarchy;
                if (now == pair.Value || go._suppressMessages)
                {
                    continue;
                }
                foreach (var mb in go._components.OfType<MonoBehaviour>().ToList())
                {
                    if (!mb)
                    {
                        continue;
                    }
                    if (now)
                    {
                        if (!mb._awoken)
                        {
                            mb._awoken = true;
                            mb.SendMessageToSelf("Awake");
                        }
                        if (mb.enabled)
                        {
                            mb.SendMessageToSelf("OnEnable");
                        }
                    }
                    else if (mb._awoken && mb.enabled)
                    {
                        mb.SendMessageToSelf("OnDisable");
                    }
                }
            }
        }

        internal static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var clone = new GameObject(source.name) { _suppressMessages = true, _activeSelf = source._activeSelf };
            map[source] = clone;
            if (source.transform is RectTransform)
            {
                clone.UpgradeToRectTransform();
            }
            source.transform.CopyLocalValuesTo(clone.transform);
            map[source.transform] = clone.transform;
            foreach (var c in source._components.Skip(1))
            {
                if (c)
                {
                    var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                    copy._gameObject = clone;
                    clone._components.Add(copy);
                    map[c] = copy;
                }
            }
            foreach (var child in source.transform._children.ToList())
            {
                GameObject childClone = CloneTree(child.gameObject, map);
                childClone.transform._parent = clone.transform;
                clone.transform._children.Add(childClone.transform);
            }
            return clone;
        }

        internal void SendCreationMessages()
        {
            var all = SelfAndDescendants().ToList();
            foreach (var go in all)
            {
                go._suppressMessages = false;
            }
            foreach (var go in all)
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                foreach (var mb in go._components.OfType<MonoBehaviour>().ToList())
                {
                    if (mb && !mb._awoken)
                    {
                        mb._awoken = true;
                        mb.SendMessageToSelf("Awake");
                        if (mb.enabled && mb)
                        {
                            mb.SendMessageToSelf("OnEnable");
                        }
                    }
                }
            }
        }

        internal void RemoveComponentNow(Component c)
        {
            if (c is MonoBehaviour mb && mb._awoken)
            {
                if (activeInHierarchy && mb.enabled)
                {
                    mb.SendMessageToSelf("OnDisable");
                }
                mb.SendMessageToSelf("OnDestroy");
            }
            foreach (var routine in StandInPlayerLoop.Coroutines.Where(r => r._owner == c).ToList())
            {
                routine.Stop();
            }
            _components.Remove(c);
            c._destroyed = true;
        }

        internal void DestroyNow()
        {
            foreach (var child in transform._children.ToList())
            {
                child.gameObject.DestroyNow();
            }
            foreach (var c in _components.Skip(1).ToList())
            {
                RemoveComponentNow(c);
            }
            Transform t = transform;
            t._parent?._children.Remove(t);
            t._parent = null;
            t._destroyed = true;
            _destroyed = true;
            StandInPlayerLoop.AllGameObjects.Remove(this);
        }
    }
}
