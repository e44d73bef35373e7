// Stand-in for the Unity engine (UnityEngine, UnityEngine.Events, UnityEngine.SceneManagement): Unity's object
// model, messages, coroutines and scenes, with no renderer and no physics simulation. The host drives frames with
// engine.step(delta).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    public enum HideFlags { DontSave = 52 }

    public enum RigidbodyConstraints { None = 0, FreezeAll = 126 }

    public static class engine
    {
        internal static List<GameObject> objects = new List<GameObject>();
        private static List<(MonoBehaviour owner, IEnumerator routine, float until, int frame)> routines = new();
        private static int frame;

        internal static void run(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine.MoveNext())
            {
                float wait = routine.Current is WaitForSeconds w ? w.seconds : 0f;
                routines.Add((owner, routine, Time.time + wait - 0.0001f, frame));
            }
        }

        public static void step(float delta)
        {
            frame++;
            Time.deltaTime = Time.unscaledDeltaTime = delta;
            Time.time += delta;
            // FixedUpdate is sent once per step with the same delta as Update, unlike Unity, which
            // runs FixedUpdate on its own fixed timestep, zero or more times per frame.
            foreach (string message in new[] { "FixedUpdate", "Update" })
            {
                foreach (MonoBehaviour b in Object.FindObjectsOfType<MonoBehaviour>())
                {
                    if (b.isActiveAndEnabled)
                    {
                        b.send(message);
                    }
                }
            }
            foreach (var r in routines.ToArray())
            {
                bool waiting = r.routine.Current is AsyncOperation op && !op.isDone;
                if (r.owner.gameObject.destroyed || (r.frame < frame && !waiting && Time.time >= r.until))
                {
                    routines.Remove(r);
                    if (!r.owner.gameObject.destroyed)
                    {
                        run(r.owner, r.routine);
                    }
                }
            }
        }

        public static void reset()
        {
            foreach (GameObject go in objects.ToArray())
            {
                go.destroy();
            }
            routines.Clear();
            Time.time = 0f;
            Resources.sweeps = 0;
        }
    }

    public class Object
    {
        public string name;
        public HideFlags hideFlags;

        /// <summary>
        /// The root of any object is marked to survive loads, unlike Unity, where DontDestroyOnLoad
        /// works only on root GameObjects or components on them.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            ((target as Component)?.gameObject ?? (GameObject)target).transform.root.gameObject.kept = true;
        }

        public static T[] FindObjectsOfType<T>()
        {
            return engine.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();
        }

        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject copy = original.copy(map);
            foreach (Component c in map.Values.OfType<Component>().Where(c => !(c is Transform)))
            {
                retarget(c, c.GetType(), map);
            }
            copy.name = original.name + "(Clone)";
            copy.transform.SetParent(parent, false);
            if (copy.activeInHierarchy)
            {
                copy.notify(true);
            }
            return copy;
        }

        private static void retarget(object target, Type type, Dictionary<object, object> map)
        {
            for (; type != typeof(Component) && type != typeof(object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    field.SetValue(target, copyvalue(field.GetValue(target), map));
                }
            }
        }

        private static object copyvalue(object value, Dictionary<object, object> map)
        {
            if (value == null || map.ContainsKey(value))
            {
                return value == null ? null : map[value];
            }
            Type type = value.GetType();
            if (value is UnityEvent)
            {
                return new UnityEvent(); // listeners added at runtime are not serialized, so a copy holds none
            }
            if (value is Array array)
            {
                var copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++)
                {
                    copy.SetValue(copyvalue(array.GetValue(i), map), i);
                }
                return copy;
            }
            if (type.IsClass && type.IsDefined(typeof(SerializableAttribute), false) && type.Assembly != typeof(object).Assembly)
            {
                object copy = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(value, null);
                retarget(copy, type, map);
                return copy;
            }
            return value;
        }
    }

    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal bool kept;
        internal bool destroyed;
        public bool activeSelf = true;
        public Transform transform;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            engine.objects.Add(this);
        }

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            bool was = activeInHierarchy;
            activeSelf = value;
            if (activeInHierarchy != was)
            {
                notify(value);
            }
        }

        internal void notify(bool on)
        {
            foreach (Component c in components.ToArray())
            {
                c.wake(on);
            }
            foreach (Transform child in transform.children.ToArray())
            {
                if (child.gameObject.activeSelf)
                {
                    child.gameObject.notify(on);
                }
            }
        }

        internal void destroy()
        {
            foreach (Component c in components.Where(c => c.awake).ToArray())
            {
                if (activeInHierarchy && c is Behaviour b && b.enabled)
                {
                    c.send("OnDisable");
                }
                c.send("OnDestroy");
            }
            destroyed = true;
            engine.objects.Remove(this);
        }

        internal GameObject copy(Dictionary<object, object> map)
        {
            var go = new GameObject(name) { activeSelf = activeSelf };
            go.transform.localPosition = transform.localPosition;
            map[this] = go;
            map[transform] = go.transform;
            foreach (Component c in components.Where(c => !(c is Transform)))
            {
                Component clone = c.clone();
                clone.gameObject = go;
                clone.awake = false;
                go.components.Add(clone);
                map[c] = clone;
            }
            foreach (Transform child in transform.children)
            {
                child.gameObject.copy(map).transform.SetParent(go.transform, false);
            }
            return go;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T { gameObject = this };
            components.Add(c);
            if (activeInHierarchy)
            {
                c.wake(true);
            }
            return c;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        internal IEnumerable<GameObject> tree()
        {
            return new[] { this }.Concat(transform.children.Where(c => c.gameObject.activeSelf).SelectMany(c => c.gameObject.tree()));
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        internal bool awake;

        public Transform transform => gameObject.transform;

        internal Component clone()
        {
            return (Component)MemberwiseClone();
        }

        internal void send(string message)
        {
            try
            {
                GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
            }
            catch (TargetInvocationException e)
            {
                Console.Error.WriteLine(e.InnerException);
            }
        }

        internal void wake(bool on)
        {
            if (on && !awake)
            {
                awake = true;
                send("Awake");
            }
            if (this is Behaviour b && b.enabled)
            {
                send(on ? "OnEnable" : "OnDisable");
            }
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T[] GetComponents<T>() => gameObject.components.OfType<T>().ToArray();

        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>() => gameObject.tree().SelectMany(g => g.components.OfType<T>()).ToArray();

        public T GetComponentInParent<T>()
        {
            T found = GetComponent<T>();
            return found != null || transform.parent == null ? found : transform.parent.GetComponentInParent<T>();
        }
    }

    public class Behaviour : Component
    {
        private bool on = true;

        public bool enabled
        {
            get => on;
            set
            {
                if (on != value && awake && gameObject.activeInHierarchy)
                {
                    on = value;
                    send(value ? "OnEnable" : "OnDisable");
                }
                on = value;
            }
        }

        public bool isActiveAndEnabled => on && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        public void StartCoroutine(IEnumerator routine) => engine.run(this, routine);
    }

    public class Transform : Component
    {
        private Transform parentfield;
        internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition;

        public Transform parent => parentfield;

        public Transform root => parentfield == null ? this : parentfield.root;

        public Vector3 position
        {
            // World position is the parent's position plus the local offset, ignoring rotation and
            // scale, unlike Unity, which applies the parent's whole transform.
            get => parentfield == null ? localPosition : parentfield.position + localPosition;
            set => localPosition = parentfield == null ? value : value - parentfield.position;
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Vector3 world = position;
            parentfield?.children.Remove(this);
            parentfield = parent;
            parent?.children.Add(this);
            if (worldPositionStays)
            {
                position = world;
            }
        }

        /// <summary>
        /// Only a direct child with exactly this name matches, unlike Unity, whose Transform.Find
        /// also accepts a slash-separated path.
        /// </summary>
        public Transform Find(string name) => children.FirstOrDefault(c => c.gameObject.name == name);
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public bool freezeRotation;
        public RigidbodyConstraints constraints;

        /// <summary>
        /// Position is read-only and simply follows the transform, unlike Unity, where
        /// Rigidbody.position can also be set.
        /// </summary>
        public Vector3 position => transform.position;
    }

    public class Collider : Component
    {
    }

    public static class Physics
    {
        public static Collider[] OverlapSphere(Vector3 center, float radius)
        {
            // A collider counts when its object's position lies within the radius, unlike Unity,
            // which tests the collider's shape against the sphere.
            return Object.FindObjectsOfType<Collider>().Where(c => Vector3.Distance(center, c.transform.position) <= radius).ToArray();
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0f, 0f, 0f);

        public float magnitude => MathF.Sqrt(x * x + y * y + z * z);

        public Vector3 normalized => magnitude > 0f ? this * (1f / magnitude) : zero;

        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);

        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

        public override string ToString() => $"({x:0.00}, {y:0.00}, {z:0.00})";
    }

    public static class Mathf
    {
        public static int Max(int a, int b) => Math.Max(a, b);

        public static float Max(float a, float b) => Math.Max(a, b);
    }

    public static class Time
    {
        public static float time;
        public static float deltaTime;
        public static float unscaledDeltaTime;
    }

    public class AsyncOperation
    {
        public bool isDone;
    }

    public static class Resources
    {
        public static int sweeps;

        public static AsyncOperation UnloadUnusedAssets()
        {
            sweeps++;
            // The operation is already done when returned, unlike Unity, where UnloadUnusedAssets
            // completes asynchronously; here each call only adds one to sweeps.
            return new AsyncOperation { isDone = true };
        }
    }

    public class WaitForSeconds
    {
        internal float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public class UnityEvent
    {
        internal List<UnityAction> calls = new List<UnityAction>();

        public void AddListener(UnityAction call) => calls.Add(call);

        public void RemoveListener(UnityAction call) => calls.Remove(call);

        public void Invoke()
        {
            foreach (UnityAction call in calls.ToArray())
            {
                call();
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    public static class SceneManager
    {
        private static Scene active;

        public static event UnityAction<Scene, Scene> activeSceneChanged;

        public static void LoadScene(string name)
        {
            // Objects are destroyed and activeSceneChanged is raised inside this call, unlike
            // Unity, which completes a LoadScene on the next frame.
            foreach (GameObject go in engine.objects.Where(g => !g.transform.root.gameObject.kept).ToArray())
            {
                go.destroy();
            }
            Scene previous = active;
            active = new Scene { name = name };
            activeSceneChanged?.Invoke(previous, active);
        }
    }
}
