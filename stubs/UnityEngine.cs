// Stand-in for the Unity engine: not Unity, and it draws nothing. It holds a scene of GameObjects
// and runs it one frame at a time (Engine.Step), sending the scripts' messages by name, with only
// the members that the game's scripts, iTween and the start call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine {

    public struct Vector3 {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
        public float this[int i] {
            get { return i == 0 ? x : i == 1 ? y : z; }
            set { if (i == 0) x = value; else if (i == 1) y = value; else z = value; }
        }
        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
    }

    public class Object {
        internal bool destroyed;

        /// <summary>A copy of the object with its children and components, placed in the scene.</summary>
        public static GameObject Instantiate(GameObject original) {
            // Unity runs Awake on an active copy during Instantiate; here Awake waits for the next
            // Step.
            GameObject copy = Clone(original);
            copy.transform.localPosition = original.transform.position;
            Engine.roots.Add(copy);
            return copy;
        }

        static GameObject Clone(GameObject original) {
            var copy = new GameObject(original.name + "(Clone)", false) { tag = original.tag, active = original.active };
            Transform from = original.transform, to = copy.transform;
            to.localPosition = from.localPosition;
            to.eulerAngles = from.eulerAngles;
            to.localScale = from.localScale;
            // These are shallow copies, so fields that refer to the original's children still
            // point at the original, unlike Unity, which remaps them to the copy.
            foreach (Component c in original.components.Skip(1)) {
                var cc = (Component)c.MemberwiseClone();
                cc.gameObject = copy;
                if (cc is MonoBehaviour b) { b.awake = b.started = false; b.lastActiveFrame = -1; }
                copy.components.Add(cc);
            }
            foreach (Transform child in from.children) {
                GameObject childCopy = Clone(child.gameObject);
                childCopy.transform.parentTransform = to;
                to.children.Add(childCopy.transform);
            }
            return copy;
        }

        /// <summary>Deferred to the end of the frame, as Unity does.</summary>
        public static void Destroy(GameObject obj) {
            Engine.destroys.Add(obj);
        }
    }

    public class GameObject : Object {
        public string name;
        public string tag = "Untagged";
        internal bool active = true;
        internal readonly List<Component> components = new List<Component>();
        public Transform transform { get { return (Transform)components[0]; } }

        /// <summary>Like Unity's, a new object stands at the root of the scene.</summary>
        public GameObject(string name) : this(name, true) { }

        internal GameObject(string name, bool inScene) {
            this.name = name;
            components.Add(new Transform { gameObject = this });
            if (inScene) Engine.roots.Add(this);
        }

        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy {
            get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }
        /// <summary>
        /// Unity sends OnEnable and OnDisable at once. Here OnEnable waits for the next Step, and
        /// OnDisable is never sent.
        /// </summary>
        public void SetActive(bool value) { active = value; }

        public T AddComponent<T>() where T : Component, new() {
            var c = new T { gameObject = this };
            // Unity's serializer leaves public list fields empty, not null.
            foreach (FieldInfo f in typeof(T).GetFields())
                if (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>) && f.GetValue(c) == null)
                    f.SetValue(c, Activator.CreateInstance(f.FieldType));
            components.Add(c);
            return c;
        }

        public T GetComponent<T>() where T : Component {
            return components.OfType<T>().FirstOrDefault();
        }
    }

    public class Component : Object {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public string tag { get { return gameObject.tag; } }
    }

    /// <summary>Position alone passes from parent to child; rotation and scale are the object's own.</summary>
    public class Transform : Component {
        public Vector3 localPosition;
        public Vector3 eulerAngles;
        public Vector3 localScale = new Vector3(1f, 1f, 1f);
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 position {
            get { return parentTransform == null ? localPosition : parentTransform.position + localPosition; }
            set { localPosition = parentTransform == null ? value : value - parentTransform.position; }
        }

        /// <summary>Setting it keeps the world position.</summary>
        public Transform parent {
            get { return parentTransform; }
            set {
                Vector3 world = position;
                if (parentTransform != null) parentTransform.children.Remove(this);
                else Engine.roots.Remove(gameObject);
                parentTransform = value;
                if (value != null) value.children.Add(this);
                else Engine.roots.Add(gameObject);
                position = world;
            }
        }

        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }
        public bool IsChildOf(Transform parent) { return this == parent || (parentTransform != null && parentTransform.IsChildOf(parent)); }
    }

    public class MonoBehaviour : Component {
        internal bool awake, started;
        internal int lastActiveFrame = -1;

        public void Invoke(string methodName, float time) {
            Engine.invokes.Add(new Engine.Invocation { owner = this, method = methodName, due = Time.time + time });
        }

        /// <summary>Runs the named coroutine up to its first yield now, then from the frame loop.</summary>
        public void StartCoroutine(string methodName) {
            var routine = (IEnumerator)Engine.Send(this, methodName);
            Engine.Resume(new Engine.Invocation { owner = this, routine = routine });
        }
    }

    public class WaitForSeconds {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>A box of the given size around its object's position.</summary>
    public class Collider : Component {
        public Vector3 size = new Vector3(1f, 1f, 1f);

        internal bool Overlaps(Collider other) {
            Vector3 a = transform.position, b = other.transform.position;
            for (int i = 0; i < 3; i++)
                if (Math.Abs(a[i] - b[i]) * 2f >= size[i] + other.size[i]) return false;
            return true;
        }
    }

    public class Camera : Component {
        /// <summary>The active camera tagged MainCamera.</summary>
        public static Camera main {
            get { return Engine.ActiveObjects().Where(o => o.tag == "MainCamera").Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c != null); }
        }
    }

    /// <summary>There is no sound device: playing logs the source's name.</summary>
    public class AudioSource : Component {
        public void Play() { Debug.Log("AudioSource.Play: " + gameObject.name); }
    }

    public static class Time {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
    }

    public static class Screen {
        /// <summary>
        /// The screen size is fixed here; Unity gives the device's own.
        /// </summary>
        public static int width { get { return 1080; } }
        public static int height { get { return 1920; } }
    }

    public enum KeyCode { LeftArrow, RightArrow }

    /// <summary>Press and Touch hold a key or a touch for the next frame only.</summary>
    public static class Input {
        static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        static bool touched;
        public static Vector3 mousePosition { get; private set; }

        public static void Press(KeyCode key) { keys.Add(key); }
        public static void Touch(float x, float y) { touched = true; mousePosition = new Vector3(x, y, 0f); }
        public static bool GetKeyDown(KeyCode key) { return keys.Contains(key); }
        public static bool GetMouseButtonDown(int button) { return button == 0 && touched; }
        internal static void Clear() { keys.Clear(); touched = false; }
    }

    public static class Debug {
        public static void Log(object message) { Console.WriteLine(message); }
    }

    public static class Random {
        static System.Random random = new System.Random();
        public static void InitState(int seed) { random = new System.Random(seed); }
        public static int Range(int min, int max) { return random.Next(min, max); }
    }

    public enum RuntimePlatform { Android, IPhonePlayer, OSXPlayer }

    /// <summary>The phone: an Android device, which tests may change.</summary>
    public static class Application {
        public static RuntimePlatform platform = RuntimePlatform.Android;
    }

    public static class SystemInfo {
        public static string operatingSystem = "Android OS 7.1.2 / API-25 (N2G47H/4564)";
    }

    /// <summary>Kept in a file, one "key TAB value" a line; path points it at another file.</summary>
    public static class PlayerPrefs {
        static string file = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".shinyracing", "playerprefs.txt");
        static Dictionary<string, string> values;

        public static string path {
            get { return file; }
            set { file = value; values = null; }
        }

        static Dictionary<string, string> Values {
            get {
                if (values == null)
                    values = File.Exists(file) ? File.ReadAllLines(file).Select(l => l.Split('\t')).ToDictionary(p => p[0], p => p[1]) : new Dictionary<string, string>();
                return values;
            }
        }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static int GetInt(string key) { return HasKey(key) ? int.Parse(Values[key]) : 0; }
        public static string GetString(string key) { return HasKey(key) ? Values[key] : ""; }
        public static void SetInt(string key, int value) { SetString(key, value.ToString()); }

        public static void SetString(string key, string value) {
            Values[key] = value;
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(file)));
            // Every set writes the file, whereas Unity writes on Save or on quit.
            File.WriteAllLines(file, values.Select(p => p.Key + "\t" + p.Value));
        }
    }

    /// <summary>
    /// The frame loop, in Unity's order: Awake and OnEnable for what became active, Start before a
    /// behaviour's first Update, OnTriggerEnter for colliders that began to overlap, Update, due
    /// Invokes and coroutines, then the frame's Destroys. Objects outside the scene (prefabs) and
    /// objects not active in the hierarchy get no messages.
    /// </summary>
    public static class Engine {
        internal class Invocation {
            public MonoBehaviour owner;
            public string method;
            public IEnumerator routine;
            public float due;
        }

        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<GameObject> destroys = new List<GameObject>();
        internal static List<Invocation> invokes = new List<Invocation>();
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();
        static int frame;
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Takes a new object out of the scene: a prefab that the scene hands in.</summary>
        public static GameObject Prefab(GameObject obj) {
            roots.Remove(obj);
            return obj;
        }

        /// <summary>Empties the scene and the clock.</summary>
        public static void Reset() {
            roots.Clear();
            destroys.Clear();
            invokes.Clear();
            touching.Clear();
            Time.time = 0;
            Input.Clear();
        }

        internal static object Send(MonoBehaviour target, string message, params object[] args) {
            MethodInfo method;
            if (!methods.TryGetValue((target.GetType(), message), out method))
                methods[(target.GetType(), message)] = method = target.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            return method == null ? null : method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
        }

        internal static IEnumerable<GameObject> ActiveObjects() {
            var stack = new Stack<GameObject>(roots.AsEnumerable().Reverse());
            while (stack.Count > 0) {
                GameObject obj = stack.Pop();
                if (!obj.active) continue;
                yield return obj;
                for (int i = obj.transform.children.Count - 1; i >= 0; i--) stack.Push(obj.transform.children[i].gameObject);
            }
        }

        static List<MonoBehaviour> Behaviours(IEnumerable<GameObject> objects) {
            return objects.SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();
        }

        internal static void Resume(Invocation co) {
            if (co.routine.MoveNext()) {
                var wait = co.routine.Current as WaitForSeconds;
                co.due = Time.time + (wait == null ? 0f : wait.seconds);
                invokes.Add(co);
            }
        }

        /// <summary>Advances the scene by one frame of the given length in seconds.</summary>
        public static void Step(float seconds) {
            frame++;
            Time.deltaTime = seconds;
            Time.time += seconds;

            foreach (MonoBehaviour b in Behaviours(ActiveObjects())) {
                if (!b.awake) { b.awake = true; Send(b, "Awake"); }
                if (b.lastActiveFrame != frame - 1) Send(b, "OnEnable");
                b.lastActiveFrame = frame;
            }
            foreach (MonoBehaviour b in Behaviours(ActiveObjects()))
                if (!b.started) { b.started = true; Send(b, "Start"); }

            List<Collider> colliders = ActiveObjects().SelectMany(o => o.components.OfType<Collider>()).ToList();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count; j++)
                    if (colliders[i].Overlaps(colliders[j])) now.Add((colliders[i], colliders[j]));
            foreach (var (a, b) in now.Where(p => !touching.Contains(p) && !touching.Contains((p.Item2, p.Item1))).ToList()) {
                // Any two overlapping colliders get OnTriggerEnter here; Unity also needs a
                // Rigidbody on one of them.
                foreach (MonoBehaviour m in Behaviours(new[] { a.gameObject })) Send(m, "OnTriggerEnter", b);
                foreach (MonoBehaviour m in Behaviours(new[] { b.gameObject })) Send(m, "OnTriggerEnter", a);
            }
            touching = now;

            foreach (MonoBehaviour b in Behaviours(ActiveObjects()))
                if (b.started && b.gameObject.activeInHierarchy) Send(b, "Update");

            List<Invocation> due = invokes.Where(i => i.due <= Time.time).ToList();
            invokes = invokes.Except(due).ToList();
            // A coroutine goes on after its object is deactivated, though Unity stops it. Only
            // destruction ends it here.
            foreach (Invocation i in due.Where(i => !i.owner.destroyed)) {
                if (i.routine == null) Send(i.owner, i.method);
                else Resume(i);
            }

            foreach (GameObject obj in destroys.ToList()) {
                if (obj.transform.parent != null) obj.transform.parent.children.Remove(obj.transform);
                else roots.Remove(obj);
                // OnDestroy is never sent, unlike Unity.
                MarkDestroyed(obj);
            }
            destroys.Clear();
            Input.Clear();
        }

        static void MarkDestroyed(GameObject obj) {
            obj.destroyed = true;
            foreach (Component c in obj.components) c.destroyed = true;
            foreach (Transform child in obj.transform.children) MarkDestroyed(child.gameObject);
        }
    }
}

namespace UnityEngine.UI {
    public class Text : Component {
        public string text = "";
    }

    public class Image : Component {
        public float fillAmount = 1f;
    }
}

namespace UnityEngine.SceneManagement { }
