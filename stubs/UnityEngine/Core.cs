// Plain stand-in for the Unity engine's object model: objects, components, the frame loop
// (Engine.Step), coroutines, transforms, time and the log. It draws nothing; it is written from what
// the scripts in src/ call, with the engine's names and meaning.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// The host side of the stand-in: steps frames and holds what a device would show.
    /// </summary>
    public static class Engine
    {
        public static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>();
        public static readonly Dictionary<string, GameObject> Prefabs = new Dictionary<string, GameObject>();
        public static string ResourcesFolder = "Resources";
        public static readonly List<string> Log = new List<string>();
        public static readonly List<string> Errors = new List<string>();
        public static readonly List<AudioClip> Sounds = new List<AudioClip>();
        public static readonly List<string> OpenedUrls = new List<string>();
        /// <summary>The 3D textures made since Reset, kept for reading back.</summary>
        public static readonly List<Texture3D> Textures3D = new List<Texture3D>();
        /// <summary>The 2D textures made since Reset, kept for reading back; a destroyed one compares equal to null.</summary>
        public static readonly List<Texture2D> Textures2D = new List<Texture2D>();
        /// <summary>Runs once a frame, before Start; the network stand-in delivers its callbacks here.</summary>
        public static event Action FrameStarted;
        /// <summary>Runs on Reset, so that other stand-ins clear their state too.</summary>
        public static event Action Resetting;

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        internal static readonly List<CoroutineState> coroutines = new List<CoroutineState>();
        internal static readonly List<(Object obj, float at)> dueDestroys = new List<(Object, float)>();
        internal static int frame;

        /// <summary>One frame: Start, trigger messages, Update, coroutines, then the end of the frame.</summary>
        public static void Step(float deltaTime = 1f / 60f)
        {
            frame++;
            Time.deltaTime = deltaTime * Time.timeScale;
            Time.time += Time.deltaTime;
            // Real time advances by the unscaled step rather than by the clock, so
            // WaitForSecondsRealtime counts stepped frames. Unity's realtimeSinceStartup follows
            // wall-clock time instead.
            Time.realtimeSinceStartup += deltaTime;
            FrameStarted?.Invoke();
            RunStarts();
            Physics.Step();
            foreach (var c in components.ToList())
            {
                if (c is MonoBehaviour mb && mb.started && mb.isActiveAndEnabled)
                {
                    // LateUpdate is not sent anywhere in Step, whereas Unity sends it after every
                    // Update pass.
                    mb.Call("Update");
                }
            }
            RunCoroutines(false);
            RunCoroutines(true);
            foreach (var d in dueDestroys.Where(d => d.at <= Time.time).ToList())
            {
                dueDestroys.Remove(d);
                Object.DestroyNow(d.obj);
            }
            SceneManagement.SceneManager.ApplyPending();
        }

        /// <summary>Steps frames until the condition holds, giving requests in flight time to finish.</summary>
        public static bool StepUntil(Func<bool> condition, int maxFrames = 600)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition())
                {
                    return true;
                }
                Step();
                System.Threading.Thread.Sleep(2);
            }
            return condition();
        }

        /// <summary>An empty world: objects, scenes, prefabs, prefs, input, time, log.</summary>
        public static void Reset()
        {
            foreach (var go in objects.ToList())
            {
                Object.DestroyNow(go);
            }
            objects.Clear();
            components.Clear();
            coroutines.Clear();
            dueDestroys.Clear();
            Scenes.Clear();
            Prefabs.Clear();
            Log.Clear();
            Errors.Clear();
            Sounds.Clear();
            OpenedUrls.Clear();
            Textures3D.Clear();
            Textures2D.Clear();
            frame = 0;
            Time.time = 0;
            Time.deltaTime = 0;
            Time.realtimeSinceStartup = 0;
            Time.timeScale = 1;
            Application.targetFrameRate = -1;
            PlayerPrefs.DeleteAll();
            Input.Clear();
            SceneManagement.SceneManager.Clear();
            Resetting?.Invoke();
        }

        /// <summary>Sends a message, as the engine does for mouse and trigger events, to every script on the object.</summary>
        public static void Send(GameObject go, string method, params object[] args)
        {
            foreach (var c in go.components.ToList())
            {
                if (c is MonoBehaviour mb && mb.isActiveAndEnabled)
                {
                    mb.Call(method, args);
                }
            }
        }

        static void RunStarts()
        {
            bool any = true;
            while (any)
            {
                any = false;
                foreach (var c in components.ToList())
                {
                    if (c is MonoBehaviour mb && !mb.started && mb.isActiveAndEnabled)
                    {
                        mb.started = true;
                        any = true;
                        mb.Call("Start");
                    }
                }
            }
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var co in coroutines.ToList())
            {
                if (co.done || !coroutines.Contains(co))
                {
                    continue;
                }
                // Drops the coroutine when its script is disabled as well as when its object is
                // inactive. Unity keeps coroutines running on a disabled script and stops them
                // only when the object is deactivated or the script is destroyed.
                if (!co.owner || !co.owner.isActiveAndEnabled)
                {
                    co.done = true;
                    coroutines.Remove(co);
                    continue;
                }
                if (co.Ready(endOfFrame))
                {
                    co.Advance();
                }
            }
        }

        internal static void Report(Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null)
            {
                e = e.InnerException;
            }
            Debug.LogException(e);
        }
    }

    public class Object
    {
        internal bool destroyed;
        string _name = "";

        public virtual string name { get { return _name; } set { _name = value; } }

        public static implicit operator bool(Object o)
        {
            return !ReferenceEquals(o, null) && !o.destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool an = !a, bn = !b;
            if (an || bn)
            {
                return an && bn;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return other is Object o ? this == o : other == null && !this;
        }

        public override int GetHashCode()
        {
            return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        public static void Destroy(Object obj, float t = 0f)
        {
            if (obj)
            {
                Engine.dueDestroys.Add((obj, Time.time + t));
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go)
            {
                go.transform.root.gameObject.scene = SceneManagement.SceneManager.dontDestroyScene;
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (!obj)
            {
                return;
            }
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform)
                {
                    DestroyNow(child.gameObject);
                }
                foreach (var c in go.components.ToList())
                {
                    DestroyNow(c);
                }
                go.transform.DetachFromParent();
                go.destroyed = true;
                Engine.objects.Remove(go);
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb)
                {
                    if (mb.awoken && mb.isActiveAndEnabled)
                    {
                        mb.Call("OnDisable");
                    }
                    if (mb.awoken)
                    {
                        mb.Call("OnDestroy");
                    }
                }
                c.destroyed = true;
                c.gameObject.components.Remove(c);
                Engine.components.Remove(c);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Clone(original, null, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Clone(original, position, rotation);
        }

        static Object Clone(Object original, Vector3? position, Quaternion? rotation)
        {
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject copy = CopyHierarchy(source, null, map);
            copy.name = source.name + "(Clone)";
            copy.transform.position = position ?? source.transform.position;
            copy.transform.rotation = rotation ?? source.transform.rotation;
            foreach (var copied in map.Values.OfType<Component>().ToList())
            {
                copied.Remap(map);
            }
            foreach (var pair in map)
            {
                if (pair.Value is GameObject go)
                {
                    foreach (var c in go.components.ToList())
                    {
                        go.Wake(c);
                    }
                }
            }
            return map[original];
        }

        static GameObject CopyHierarchy(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : new Type[0]);
            map[source] = copy;
            copy.tag = source.tag;
            copy.layer = source.layer;
            copy.activeSelf = source.activeSelf;
            map[source.transform] = copy.transform;
            if (parent != null)
            {
                copy.transform.SetParent(parent, false);
            }
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            foreach (var c in source.components)
            {
                if (!(c is Transform))
                {
                    var cc = c.CloneFor(copy);
                    map[c] = cc;
                    copy.components.Add(cc);
                    Engine.components.Add(cc);
                }
            }
            foreach (Transform child in source.transform)
            {
                CopyHierarchy(child.gameObject, copy.transform, map);
            }
            return copy;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            // Searches components only, so FindObjectsOfType<GameObject> gives an empty array, and
            // components on inactive objects are included. Unity's FindObjectsOfType also returns
            // game objects and leaves out inactive ones.
            return Engine.components.OfType<T>().Where(o => o).ToArray();
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform _transform;
        internal SceneManagement.Scene scene;

        public string tag = "Untagged";
        public int layer;
        public bool activeSelf { get; internal set; } = true;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, new Type[0])
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            scene = SceneManagement.SceneManager.loadingScene ?? SceneManagement.SceneManager.GetActiveScene();
            bool rect = components.Contains(typeof(RectTransform));
            _transform = rect ? new RectTransform() : new Transform();
            _transform.gameObject = this;
            this.components.Add(_transform);
            Engine.objects.Add(this);
            foreach (var t in components)
            {
                if (t != typeof(RectTransform) && t != typeof(Transform))
                {
                    AddComponent(t);
                }
            }
        }

        public Transform transform { get { return _transform; } }

        public GameObject gameObject { get { return this; } }

        public bool activeInHierarchy
        {
            // A prefab (an object in Engine.Prefabs) is an asset, not part of the world.
            get { return activeSelf && (transform.parent == null ? !Engine.Prefabs.ContainsValue(this) : transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (value == activeSelf)
            {
                return;
            }
            var before = GetComponentsInChildren<MonoBehaviour>(true).Where(m => m.isActiveAndEnabled).ToList();
            activeSelf = value;
            foreach (var mb in GetComponentsInChildren<MonoBehaviour>(true))
            {
                bool now = mb.isActiveAndEnabled;
                if (now && !before.Contains(mb))
                {
                    if (!mb.awoken)
                    {
                        mb.awoken = true;
                        mb.Call("Awake");
                    }
                    mb.Call("OnEnable");
                }
                else if (!now && before.Contains(mb))
                {
                    mb.Call("OnDisable");
                }
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform) || type == typeof(Transform))
            {
                if (type == typeof(RectTransform) && !(transform is RectTransform))
                {
                    transform.ReplaceWith(new RectTransform());
                }
                return transform;
            }
            if (typeof(UI.UIBehaviour).IsAssignableFrom(type) && !(transform is RectTransform))
            {
                transform.ReplaceWith(new RectTransform());
            }
            // RequireComponent is never checked here, so required components are not added; Unity
            // adds them along with the requested one.
            var c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            Serializer.FillFields(c);
            components.Add(c);
            Engine.components.Add(c);
            Wake(c);
            return c;
        }

        internal void Wake(Component c)
        {
            if (c is MonoBehaviour mb && activeInHierarchy && !mb.awoken)
            {
                mb.awoken = true;
                mb.Call("Awake");
                if (mb.isActiveAndEnabled)
                {
                    mb.Call("OnEnable");
                }
            }
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            return components.FirstOrDefault(c => type.IsInstanceOfType(c) && c);
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentsInChildren<T>(false).FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(this, found, includeInactive);
            return found.ToArray();
        }

        static void Collect<T>(GameObject go, List<T> found, bool includeInactive)
        {
            if (!includeInactive && !go.activeInHierarchy)
            {
                return;
            }
            found.AddRange(go.components.OfType<T>());
            foreach (Transform child in go.transform)
            {
                Collect(child.gameObject, found, includeInactive);
            }
        }

        /// <summary>Finds an active object by name, or by a path such as "Canvas/input".</summary>
        public static GameObject Find(string name)
        {
            string[] parts = name.Trim('/').Split('/');
            foreach (var go in Engine.objects.ToList())
            {
                if (!go || !go.activeInHierarchy || go.name != parts[parts.Length - 1])
                {
                    continue;
                }
                Transform t = go.transform;
                bool match = true;
                for (int i = parts.Length - 2; i >= 0 && match; i--)
                {
                    t = t.parent;
                    match = t != null && t.name == parts[i];
                }
                if (match && (!name.StartsWith("/") || t.parent == null))
                {
                    return go;
                }
            }
            return null;
        }

        public static GameObject FindWithTag(string tag)
        {
            return FindGameObjectsWithTag(tag).FirstOrDefault();
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            // An undefined tag gives an empty array in this stub, unlike Unity, which throws a
            // UnityException for a tag that is not defined.
            return Engine.objects.Where(go => go && go.activeInHierarchy && go.tag == tag).ToArray();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform { get { return gameObject.transform; } }

        public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }

        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public Component GetComponent(Type type)
        {
            return gameObject.GetComponent(type);
        }

        public T GetComponentInChildren<T>()
        {
            return gameObject.GetComponentInChildren<T>();
        }

        internal virtual Component CloneFor(GameObject go)
        {
            // The copy is shallow, so arrays, lists and [Serializable] class fields stay shared
            // with the original. Unity's Instantiate gives the clone its own copies of serialized
            // data.
            var c = (Component)MemberwiseClone();
            c.gameObject = go;
            return c;
        }

        /// <summary>Points references into the copied hierarchy at their copies; events start empty.</summary>
        internal virtual void Remap(Dictionary<Object, Object> map)
        {
            for (Type t = GetType(); t != typeof(Component); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object v = f.GetValue(this);
                    if (v is Object o && map.TryGetValue(o, out Object copy))
                    {
                        f.SetValue(this, copy);
                    }
                    else if (v is Events.UnityEventBase)
                    {
                        // Every UnityEvent field restarts empty here, which drops its listeners.
                        // Unity's Instantiate keeps a serialized event's persistent listeners on
                        // the clone.
                        f.SetValue(this, Activator.CreateInstance(v.GetType()));
                    }
                    else if (v is Coroutine || f.Name == "started" || f.Name == "awoken")
                    {
                        f.SetValue(this, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
                    }
                }
            }
        }
    }

    public class Behaviour : Component
    {
        bool _enabled = true;

        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (value == _enabled)
                {
                    return;
                }
                _enabled = value;
                if (this is MonoBehaviour mb && mb.awoken && gameObject.activeInHierarchy)
                {
                    mb.Call(value ? "OnEnable" : "OnDisable");
                }
            }
        }

        public bool isActiveAndEnabled { get { return enabled && gameObject && gameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;
        internal bool awoken;
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Calls a script's message method, public or private, if it has one; an exception is logged.</summary>
        internal void Call(string method, params object[] args)
        {
            MethodInfo m = Lookup(GetType(), method);
            if (m == null)
            {
                return;
            }
            try
            {
                object r = m.Invoke(this, m.GetParameters().Length == 0 ? null : args);
                if (r is IEnumerator e)
                {
                    StartCoroutine(e);
                }
            }
            catch (Exception e)
            {
                Engine.Report(e);
            }
        }

        static MethodInfo Lookup(Type type, string method)
        {
            if (!methods.TryGetValue((type, method), out MethodInfo m))
            {
                for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(x => x.Name == method && x.GetParameters().Length <= 1)
                        .OrderByDescending(x => x.GetParameters().Length).FirstOrDefault();
                }
                methods[(type, method)] = m;
            }
            return m;
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // Runs the routine to its first yield even when the object is inactive, after which
            // RunCoroutines drops it. Unity refuses to start a coroutine on an inactive object and
            // logs an error.
            var co = new CoroutineState(this, routine);
            Engine.coroutines.Add(co);
            co.Advance();
            return co.handle;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
            {
                routine.state.Stop();
            }
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            // Runs as a coroutine here, so it stops once the script is disabled or its object is
            // deactivated. Unity's InvokeRepeating keeps calling on a disabled script.
            StartCoroutine(Repeat(methodName, time, repeatRate));
        }

        IEnumerator Repeat(string methodName, float time, float repeatRate)
        {
            yield return new WaitForSeconds(time);
            while (true)
            {
                Call(methodName);
                yield return new WaitForSeconds(repeatRate);
            }
        }

        public static void print(object message)
        {
            Debug.Log(message);
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSecondsRealtime(float time)
        {
            seconds = time;
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        public virtual bool isDone { get; internal set; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal CoroutineState state;
    }

    internal class CoroutineState
    {
        internal readonly MonoBehaviour owner;
        internal readonly Coroutine handle;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        object waiting;
        int waitFrame;
        float waitUntil;

        internal CoroutineState(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            handle = new Coroutine { state = this };
            stack.Push(routine);
        }

        internal void Stop()
        {
            done = true;
            Engine.coroutines.Remove(this);
        }

        internal bool Ready(bool endOfFrame)
        {
            switch (waiting)
            {
                case WaitForEndOfFrame _:
                    return endOfFrame;
                case WaitForSeconds _:
                    return !endOfFrame && Time.time >= waitUntil && Engine.frame > waitFrame;
                case WaitForSecondsRealtime _:
                    return !endOfFrame && Time.realtimeSinceStartup >= waitUntil && Engine.frame > waitFrame;
                case AsyncOperation op:
                    return !endOfFrame && op.isDone;
                case Coroutine co:
                    return !endOfFrame && co.state.done;
                case CustomYieldInstruction c:
                    return !endOfFrame && !c.keepWaiting && Engine.frame > waitFrame;
                default:
                    return !endOfFrame && Engine.frame > waitFrame;
            }
        }

        /// <summary>Runs the routine to its next yield, stepping into and out of nested routines.</summary>
        internal void Advance()
        {
            while (!done)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Stop();
                    Engine.Report(e);
                    return;
                }
                if (!more)
                {
                    stack.Pop();
                    if (stack.Count == 0)
                    {
                        Stop();
                        return;
                    }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction))
                {
                    stack.Push(nested);
                    continue;
                }
                waiting = y;
                waitFrame = Engine.frame;
                if (y is WaitForSeconds ws)
                {
                    waitUntil = Time.time + ws.seconds;
                }
                else if (y is WaitForSecondsRealtime wr)
                {
                    waitUntil = Time.realtimeSinceStartup + wr.seconds;
                }
                return;
            }
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 _localPosition = Vector3.zero;
        Quaternion _localRotation = Quaternion.identity;
        Vector3 _localScale = Vector3.one;

        public Vector3 localPosition { get { return _localPosition; } set { _localPosition = value; } }
        public Quaternion localRotation { get { return _localRotation; } set { _localRotation = value; } }
        public Vector3 localScale { get { return _localScale; } set { _localScale = value; } }

        public Transform parent
        {
            get { return _parent; }
            set { SetParent(value, true); }
        }

        public Transform root { get { return _parent == null ? this : _parent.root; } }

        public int childCount { get { return children.Count; } }

        public Vector3 lossyScale
        {
            get { return _parent == null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale); }
        }

        public Vector3 position
        {
            get { return _parent == null ? _localPosition : _parent.TransformPoint(_localPosition); }
            set { _localPosition = _parent == null ? value : _parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return _parent == null ? _localRotation : _parent.rotation * _localRotation; }
            set { _localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 localEulerAngles
        {
            get { return _localRotation.eulerAngles; }
            set { _localRotation = Quaternion.Euler(value); }
        }

        public Vector3 right { get { return rotation * Vector3.right; } }
        public Vector3 up { get { return rotation * Vector3.up; } }
        public Vector3 forward { get { return rotation * Vector3.forward; } }

        public Vector3 TransformPoint(Vector3 p)
        {
            return position + rotation * Vector3.Scale(lossyScale, p);
        }

        /// <summary>The world box around the local box (min, max) under this transform.</summary>
        internal Bounds WorldBox(Vector3 min, Vector3 max)
        {
            var b = new Bounds(TransformPoint(min), Vector3.zero);
            for (int i = 1; i < 8; i++)
            {
                b.Encapsulate(TransformPoint(new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z)));
            }
            return b;
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 s = lossyScale;
            Vector3 local = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(s.x == 0 ? 0 : local.x / s.x, s.y == 0 ? 0 : local.y / s.y, s.z == 0 ? 0 : local.z / s.z);
        }

        public void SetParent(Transform p)
        {
            SetParent(p, true);
        }

        /// <summary>With worldPositionStays the world pose is kept, as in the engine.</summary>
        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            DetachFromParent();
            _parent = p;
            if (p != null)
            {
                p.children.Add(this);
            }
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                _localScale = new Vector3(ps.x == 0 ? 0 : scale.x / ps.x, ps.y == 0 ? 0 : scale.y / ps.y, ps.z == 0 ? 0 : scale.z / ps.z);
            }
        }

        internal void DetachFromParent()
        {
            if (_parent != null)
            {
                _parent.children.Remove(this);
                _parent = null;
            }
        }

        internal void ReplaceWith(Transform t)
        {
            t.gameObject = gameObject;
            t._parent = _parent;
            t._localPosition = _localPosition;
            t._localRotation = _localRotation;
            t._localScale = _localScale;
            t.children.AddRange(children);
            foreach (var c in children)
            {
                c._parent = t;
            }
            if (_parent != null)
            {
                _parent.children[_parent.children.IndexOf(this)] = t;
            }
            gameObject.components[gameObject.components.IndexOf(this)] = t;
            gameObject._transform = t;
            destroyed = true;
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public Transform Find(string n)
        {
            // Matches direct children by name only, so a path such as "a/b" finds nothing. Unity's
            // Transform.Find follows such paths down the hierarchy.
            return children.FirstOrDefault(c => c.name == n);
        }

        public IEnumerator GetEnumerator()
        {
            return children.ToList().GetEnumerator();
        }

        public void Rotate(Vector3 eulers)
        {
            _localRotation = _localRotation * Quaternion.Euler(eulers);
        }

        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            Rotate(new Vector3(xAngle, yAngle, zAngle));
        }

        /// <summary>The old two-argument form: turns about a world axis through the object's own position, angle in radians.</summary>
        public void RotateAround(Vector3 axis, float angle)
        {
            rotation = Quaternion.AngleAxis(angle * Mathf.Rad2Deg, axis) * rotation;
        }

        public void LookAt(Vector3 worldPosition)
        {
            Vector3 dir = worldPosition - position;
            if (dir.sqrMagnitude > 0)
            {
                rotation = Quaternion.LookRotation(dir, Vector3.up);
            }
        }

    }

    public class RectTransform : Transform
    {
        /// <summary>
        /// Holds only sizeDelta and lays nothing out; Unity's RectTransform also has anchors, a
        /// pivot and a rect.
        /// </summary>
        public Vector2 sizeDelta;
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float realtimeSinceStartup { get; internal set; }
        public static float timeScale { get; set; } = 1f;
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Engine.Log.Add(message == null ? "Null" : message.ToString());
        }

        public static void LogError(object message)
        {
            Log(message);
            Engine.Errors.Add(message == null ? "Null" : message.ToString());
        }

        public static void LogException(Exception exception)
        {
            // Logs only the type name and message. Unity logs the whole exception, including its
            // stack trace.
            LogError(exception.GetType().Name + ": " + exception.Message);
        }
    }

    public static class Application
    {
        /// <summary>
        /// Only a stored value here, which Engine.Step ignores; Unity paces its frames by it.
        /// </summary>
        public static int targetFrameRate = -1;

        public static void OpenURL(string url)
        {
            // Only records the URL in Engine.OpenedUrls, whereas Unity opens it in the browser or
            // handling app.
            Engine.OpenedUrls.Add(url);
        }
    }

    public static class QualitySettings
    {
        public static int vSyncCount = 1;
    }

    public static class SystemInfo
    {
        /// <summary>No graphics device here; the engine reports this name when run without one.</summary>
        public static string graphicsDeviceName { get { return "Null Device"; } }
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    public abstract class PropertyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type m_Type0;

        public RequireComponent(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }
    }

    /// <summary>Fills null serialized fields of a [Serializable] class type, as the engine's serializer does.</summary>
    internal static class Serializer
    {
        internal static void FillFields(object target)
        {
            for (Type t = target.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool serialized = f.IsPublic || f.IsDefined(typeof(SerializeField), false);
                    Type ft = f.FieldType;
                    if (serialized && f.GetValue(target) == null && ft.IsClass && !typeof(Object).IsAssignableFrom(ft)
                        && (ft.IsDefined(typeof(SerializableAttribute), false) || ft.IsArray || ft == typeof(string)) && !typeof(Delegate).IsAssignableFrom(ft))
                    {
                        object value = ft == typeof(string) ? "" : ft.IsArray ? Array.CreateInstance(ft.GetElementType(), 0) : Activator.CreateInstance(ft);
                        f.SetValue(target, value);
                    }
                }
            }
        }
    }
}
