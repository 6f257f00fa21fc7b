// Stand-in for Unity (not Unity's code): objects, the hierarchy, behaviours, coroutines, input, time and logs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public virtual string name { get; set; } = "";

        // A destroyed Object tests false and equals null.
        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
        public static bool operator ==(Object a, Object b) => a ? ReferenceEquals(a, b) : !b;
        public static bool operator !=(Object a, Object b) => !(a == b);

        /// <summary>
        /// Gives the name alone, whereas Unity adds the type in parentheses.
        /// </summary>
        public override string ToString() => name;

        // Copies the object, its children and their components' field values into the scene.
        public static GameObject Instantiate(GameObject original)
        {
            GameObject copy = new GameObject(original.name) { tag = original.tag, layer = original.layer };
            copy.SetActive(original.activeSelf);
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localRotation = original.transform.localRotation;
            copy.transform.localScale = original.transform.localScale;
            foreach (Component component in original.components.Where(c => !(c is Transform)))
            {
                // Field values are copied as they stand, so a reference to the original or one of
                // its children still points there in the copy. Unity repoints such references to
                // the copy.
                copy.Add(component.Clone());
            }
            foreach (Transform child in original.transform)
            {
                Instantiate(child.gameObject).transform.Attach(copy.transform);
            }
            return copy;
        }

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            GameObject copy = Instantiate(original);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            return copy;
        }

        // The object is null at once and leaves the scene at the end of the frame.
        public static void Destroy(Object obj)
        {
            // A destroyed component only gets this mark: it stays in its object's list, and
            // GetComponent still returns it, though it equals null. Unity removes it at the end of
            // the frame.
            obj.destroyed = true;
            if (obj is GameObject g)
            {
                g.components.ForEach(c => c.destroyed = true);
                foreach (Transform child in g.transform)
                {
                    Destroy(child.gameObject);
                }
            }
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        public Transform transform;
        public string tag = "Untagged";
        public int layer;

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            AddComponent<Transform>();
            scene.Add(this);
        }

        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public GameObject gameObject => this;

        /// <summary>
        /// Only flips the flag; no OnEnable or OnDisable is sent, as Unity would send.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            Add(component);
            return component;
        }

        internal void Add(Component component)
        {
            component.gameObject = this;
            if (component is Transform t)
            {
                // A RectTransform takes the place of the Transform.
                if (transform != null)
                {
                    components.Remove(transform);
                    t.localPosition = transform.localPosition;
                    t.localRotation = transform.localRotation;
                    t.localScale = transform.localScale;
                    t.Attach(transform.parent);
                    foreach (Transform child in transform)
                    {
                        child.Attach(t);
                    }
                    transform.Attach(null);
                }
                transform = t;
            }
            components.Add(component);
            if (component is UI.Graphic && !(transform is RectTransform))
            {
                AddComponent<RectTransform>();
            }
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default;
        }

        // Those on inactive objects are left out.
        public T[] GetComponentsInChildren<T>() => !activeInHierarchy ? new T[0]
            : components.OfType<T>().Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>())).ToArray();

        public static GameObject[] FindGameObjectsWithTag(string tag) => scene.Where(g => g && g.activeInHierarchy && g.tag == tag).ToArray();

        // The components of type T on the active objects of the scene.
        internal static T[] InScene<T>() => scene.Where(g => g && g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();

        internal virtual Component Clone() => (Component)MemberwiseClone();
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal static readonly List<(MonoBehaviour owner, IEnumerator routine, double at)> routines = new List<(MonoBehaviour, IEnumerator, double)>();
        internal bool started;

        internal override Component Clone()
        {
            MonoBehaviour copy = (MonoBehaviour)base.Clone();
            copy.started = false;
            return copy;
        }

        // Runs to its first yield now; goes on once its WaitForSeconds has run out.
        public void StartCoroutine(IEnumerator routine)
        {
            // A first yield of null, or of anything but WaitForSeconds, from a coroutine started
            // in Start, FixedUpdate or Update resumes in the same frame's coroutine pass. Unity
            // resumes it a frame later. This stub also returns no Coroutine.
            if (routine.MoveNext())
            {
                routines.Add((this, routine, Time.now + (routine.Current is WaitForSeconds wait ? wait.seconds : 0)));
            }
        }

        // Those of destroyed behaviours stop; waits are counted in whole frames.
        internal static void RunCoroutines()
        {
            var due = routines.Where(r => !r.owner || Time.now >= r.at - Time.fixedDeltaTime / 2).ToList();
            routines.RemoveAll(due.Contains);
            foreach (var r in due.Where(r => r.owner))
            {
                r.owner.StartCoroutine(r.routine);
            }
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public enum Space
    {
        World,
        Self
    }

    // Scale is kept but not applied to positions.
    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = new Vector3(1, 1, 1);

        public Transform parent
        {
            get => parentTransform;
            set => SetParent(value);
        }

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
            set => localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        public Vector3 localEulerAngles
        {
            get => localRotation.eulerAngles;
            set => localRotation = Quaternion.Euler(value);
        }

        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 forward => rotation * Vector3.forward;

        // Keeps the world position and rotation.
        public void SetParent(Transform p)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Attach(p);
            position = worldPosition;
            rotation = worldRotation;
        }

        internal void Attach(Transform p)
        {
            if (ReferenceEquals(p, parentTransform))
            {
                return;
            }
            parentTransform?.children.Remove(this);
            parentTransform = p;
            p?.children.Add(this);
        }

        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;
        public Vector3 TransformDirection(float x, float y, float z) => TransformDirection(new Vector3(x, y, z));
        public Vector3 InverseTransformDirection(Vector3 direction) => Quaternion.Inverse(rotation) * direction;
        public Vector3 InverseTransformPoint(Vector3 point) => InverseTransformDirection(point - position);

        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
        {
            if (relativeTo == Space.Self)
            {
                localRotation = localRotation * Quaternion.Euler(eulers);
            }
            else
            {
                rotation = Quaternion.Euler(eulers) * rotation;
            }
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion turn = Quaternion.AngleAxis(angle, axis);
            position = point + turn * (position - point);
            rotation = turn * rotation;
        }

        // Forward (z) at the target, rolled level: worldUp is taken as Vector3.up, the one the scripts pass.
        public void LookAt(Transform target, Vector3 worldUp)
        {
            Vector3 d = (target.position - position).normalized;
            rotation = Quaternion.Euler(new Vector3(-(float)Math.Asin(d.y), (float)Math.Atan2(d.x, d.z), 0) * Mathf.Rad2Deg);
        }

        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
    }

    public class RectTransform : Transform
    {
        public Rect rect;
    }

    public class Camera : Behaviour
    {
    }

    public class AudioListener : Behaviour
    {
    }

    public class Mesh : Object
    {
    }

    public class Sprite : Object
    {
    }

    public class MeshFilter : Component
    {
        public Mesh mesh;
    }

    public static class Time
    {
        internal static double now;
        public static float fixedDeltaTime = 0.02f;
        public static float time => (float)now;
    }

    public enum KeyCode
    {
        Space,
        UpArrow,
        DownArrow,
        A,
        D,
        E,
        Q,
        S,
        W,
        Mouse0,
        Mouse1
    }

    public static class Input
    {
        static HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);

        // The host's part: these keys are down from now on, the others up.
        public static void Hold(params KeyCode[] keys)
        {
            down.UnionWith(keys.Except(held));
            up.UnionWith(held.Except(keys));
            held = new HashSet<KeyCode>(keys);
        }

        internal static void ClearEdges()
        {
            down.Clear();
            up.Clear();
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
    }

    public static class Application
    {
        /// <summary>
        /// Only sets Host.quit, which ends Host.Run and the example's read loop; Unity closes the
        /// player.
        /// </summary>
        public static void Quit() => Host.quit = true;
    }
}
