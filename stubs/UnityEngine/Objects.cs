// Stand-in for the Unity engine: objects, components, transforms and the one static world that runs
// their frames. Plain: only what src/, player/ and the tests call (see README).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using N = System.Numerics;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        /// <summary>
        /// A destroyed object converts to false, but == is not overloaded, so it still differs from
        /// null. In Unity a destroyed object also equals null.
        /// </summary>
        public static implicit operator bool(Object o) => o != null && !o.destroyed;

        public static GameObject Instantiate(GameObject original, Transform parent = null)
        {
            // No Awake runs here, unlike Unity, which calls it on each component during
            // Instantiate; Start comes on the next World.Frame.
            GameObject copy = Copy(original);
            copy.name = original.name + "(Clone)";
            if (parent != null) copy.transform.parent = parent;
            return copy;
        }

        // Each component is made anew, so its initialisers run, and gets the template's public
        // fields; a list is copied, never shared.
        static GameObject Copy(GameObject original)
        {
            var copy = new GameObject(original.name) { tag = original.tag };
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localRotation = original.transform.localRotation;
            copy.transform.localScale = original.transform.localScale;
            foreach (Component c in original.components)
            {
                Component made = copy.AddComponent(c.GetType());
                foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                {
                    object value = f.GetValue(c);
                    // Only public fields are copied, and as they are, so a field pointing into the
                    // template's own hierarchy still points at the template. Unity remaps such
                    // references to the copy and also copies serialized private fields.
                    f.SetValue(made, value is IList ? Activator.CreateInstance(value.GetType(), value) : value);
                }
            }
            foreach (Transform child in original.transform.children) Copy(child.gameObject).transform.parent = copy.transform;
            return copy;
        }

        /// <summary>
        /// Only a GameObject can be destroyed here; a component throws InvalidCastException, where
        /// Unity would remove just that component.
        /// </summary>
        public static void Destroy(Object obj) => World.doomed.Add((GameObject)obj);

        public static void DestroyImmediate(Object obj) => ((GameObject)obj).Kill();
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        public Transform transform { get; }
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            World.roots.Add(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        /// <summary>
        /// The Transform is not in the component list, so GetComponent&lt;Transform&gt;() gives
        /// null here, unlike Unity.
        /// </summary>
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>() => Tree().SelectMany(g => g.components.OfType<T>()).ToArray();

        internal IEnumerable<GameObject> Tree() =>
            new[] { this }.Concat(transform.children.ToArray().SelectMany(c => c.gameObject.Tree()));

        public static GameObject Find(string name) => World.Scene().FirstOrDefault(g => g.name == name);

        public static GameObject FindGameObjectWithTag(string tag) => World.Scene().FirstOrDefault(g => g.tag == tag);

        // Calls the named method, public or not, on every component; a method with no parameter
        // ignores the value.
        public void SendMessage(string methodName, object value = null)
        {
            bool received = false;
            foreach (Component c in components.ToArray()) received |= World.Invoke(c, methodName, value);
            if (!received) Debug.LogError("SendMessage " + methodName + " has no receiver on " + name);
        }

        internal void Kill()
        {
            if (destroyed) return;
            foreach (GameObject g in Tree())
            {
                foreach (Component c in g.components)
                {
                    World.Invoke(c, "OnDestroy", null);
                    c.destroyed = true;
                }
                g.destroyed = true;
            }
            transform.parent?.children.Remove(transform);
            World.roots.Remove(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        internal bool started;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();

        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
    }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour
    {
        // Runs at once up to the first yield; the world's frames run the rest.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var co = new Coroutine { owner = this, routine = routine };
            co.Step();
            if (!co.done) World.routines.Add(co);
            return co;
        }
    }

    public enum Space { World, Self }

    public class Transform : Component
    {
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;

        // The local pose is kept when the parent changes.
        public Transform parent
        {
            get => parentTransform;
            // Unity's parent setter keeps the world pose instead.
            set
            {
                if (parentTransform != null) parentTransform.children.Remove(this);
                else World.roots.Remove(gameObject);
                parentTransform = value;
                if (value != null) value.children.Add(this);
                else World.roots.Add(gameObject);
            }
        }

        N.Matrix4x4 Matrix()
        {
            N.Matrix4x4 local = N.Matrix4x4.CreateScale(localScale) * N.Matrix4x4.CreateFromQuaternion(localRotation)
                * N.Matrix4x4.CreateTranslation(localPosition);
            return parent == null ? local : local * parent.Matrix();
        }

        public Vector3 position
        {
            get => Matrix().Translation;
            set
            {
                N.Matrix4x4.Invert(parent == null ? N.Matrix4x4.Identity : parent.Matrix(), out N.Matrix4x4 inverse);
                localPosition = N.Vector3.Transform(value, inverse);
            }
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : (Quaternion)N.Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * Vector3.right;
        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        public Transform FindChild(string name) => children.Find(c => c.gameObject.name == name);

        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
        {
            if (relativeTo == Space.World) rotation = Quaternion.Euler(eulers.x, eulers.y, eulers.z) * rotation;
            else localRotation = localRotation * Quaternion.Euler(eulers.x, eulers.y, eulers.z);
        }

        // Only world space is asked for.
        public void Translate(Vector3 translation, Space relativeTo) => position = position + translation;
    }

    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal object wait;
        internal float resumeAt;
        internal bool done;

        internal void Step()
        {
            if (!owner) { done = true; return; }
            try
            {
                done = !routine.MoveNext();
                wait = done ? null : routine.Current;
                if (wait is WaitForSeconds w) resumeAt = Time.time + w.seconds;
            }
            catch (Exception e)
            {
                done = true;
                Debug.LogError(e);
            }
        }

        internal bool Ready() => wait is Coroutine inner ? inner.done
            : wait is WaitForSeconds ? Time.time >= resumeAt
            : !(wait is WaitForEndOfFrame);
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class WaitForEndOfFrame { }

    /// <summary>
    /// The one static world: the scene's roots, the coroutines and the frame loop that the player runs.
    /// </summary>
    public static class World
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<Coroutine> routines = new List<Coroutine>();
        internal static readonly List<GameObject> doomed = new List<GameObject>();

        public static IEnumerable<GameObject> Scene() => roots.ToArray().SelectMany(r => r.Tree());

        // A template outside the scene: Find, tags and the frame loop do not see it.
        public static GameObject Prefab(string name)
        {
            var prefab = new GameObject(name);
            roots.Remove(prefab);
            return prefab;
        }

        // One frame: Start for new components, Update, coroutines, those waiting for the end of the
        // frame, then pending Destroy; then time advances.
        public static void Frame(params Touch[] touches)
        {
            Input.Set(touches);
            Coroutine[] waiting = routines.ToArray();
            Component[] components = Scene().SelectMany(g => g.components).ToArray();
            foreach (Component c in components.Where(c => !c.started))
            {
                c.started = true;
                Invoke(c, "Start", null);
            }
            foreach (Component c in components) Invoke(c, "Update", null);
            foreach (Coroutine co in waiting.Where(co => !co.done && co.Ready())) co.Step();
            foreach (Coroutine co in routines.ToArray().Where(co => !co.done && co.wait is WaitForEndOfFrame)) co.Step();
            routines.RemoveAll(co => co.done);
            foreach (GameObject g in doomed.ToArray()) g.Kill();
            doomed.Clear();
            Time.time += Time.deltaTime;
        }

        public static void Pause(bool pause)
        {
            foreach (Component c in Scene().SelectMany(g => g.components).ToArray()) Invoke(c, "OnApplicationPause", pause);
        }

        // Calls a method by name as the engine does: an exception is logged, not thrown on.
        internal static bool Invoke(Component c, string method, object value)
        {
            MethodInfo m = c.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (m == null || c.destroyed) return m != null;
            try
            {
                m.Invoke(c, m.GetParameters().Length == 0 ? null : new[] { value });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
            return true;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // The scenes in build order, as the start registers them.
        public static readonly List<Action> scenes = new List<Action>();

        public static void LoadScene(int sceneBuildIndex)
        {
            // Loads at once, while Unity finishes LoadScene in the next frame; prefabs are not
            // roots, so they survive.
            foreach (GameObject root in World.roots.ToArray()) root.Kill();
            scenes[sceneBuildIndex]();
        }
    }
}
