/*
 * A plain stand-in for the Unity engine, not the engine: objects and components, the lifecycle
 * messages, coroutines, and the host's loop that advances the world in fixed steps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static int _count;
        internal readonly int id = ++_count;
        internal bool destroyed;
        public string name;

        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;

        public static bool operator ==(Object a, Object b) => a ? ReferenceEquals(a, b) : !b;

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static T FindFirstObjectByType<T>() where T : Object
        {
            return GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>()
                .FirstOrDefault();
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        public int layer;
        public string tag = "Untagged";

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            all.Add(this);
            transform = new Transform { gameObject = this };
            components.Add(transform);
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this, name = name };
            components.Add(component);
            // The scene loader's part: serialized fields of [Serializable] classes and arrays are never null.
            foreach (var field in Host.SerializedFields(typeof(T)).Where(f => f.GetValue(component) == null))
            {
                var type = field.FieldType;
                if (type.IsArray)
                {
                    field.SetValue(component, Array.CreateInstance(type.GetElementType(), 0));
                }
                else if (type.IsClass && type.Attributes.HasFlag(TypeAttributes.Serializable) && type.GetConstructor(Type.EmptyTypes) != null)
                {
                    field.SetValue(component, Activator.CreateInstance(type));
                }
            }

            if (activeInHierarchy)
            {
                component.Activate(true);
            }

            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public bool CompareTag(string value) => tag == value;

        public void SetActive(bool value)
        {
            var was = activeInHierarchy;
            activeSelf = value;
            if (was != activeInHierarchy)
            {
                Propagate(value);
            }
        }

        private void Propagate(bool active)
        {
            foreach (var component in components.ToList())
            {
                component.Activate(active);
            }

            foreach (var child in transform.children.Where(c => c.gameObject.activeSelf).ToList())
            {
                child.gameObject.Propagate(active);
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);

        public bool CompareTag(string value) => gameObject.CompareTag(value);

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                if (t.TryGetComponent(out T component))
                {
                    return component;
                }
            }

            return default;
        }

        /// <summary>
        /// Includes components on inactive objects, unlike Unity's
        /// GetComponentsInChildren&lt;T&gt;(), which skips them unless includeInactive is true.
        /// </summary>
        public T[] GetComponentsInChildren<T>()
        {
            return transform.SelfAndDescendants().SelectMany(t => t.gameObject.components.OfType<T>()).ToArray();
        }

        internal virtual void Activate(bool active)
        {
        }
    }

    public class Transform : Component
    {
        private Vector3 _local;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localScale = Vector3.one;

        public Transform parent { get; private set; }
        public int childCount => children.Count;
        public Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);

        /// <summary>
        /// Parent rotation plays no part, as this stub Transform has none; in Unity the parent's
        /// rotation also turns the local offset.
        /// </summary>
        public Vector3 position
        {
            get => parent == null ? _local : parent.position + Vector3.Scale(parent.lossyScale, _local);
            set
            {
                if (parent == null)
                {
                    _local = value;
                    return;
                }

                var scale = parent.lossyScale;
                var offset = value - parent.position;
                _local = new Vector3(offset.x / scale.x, offset.y / scale.y, offset.z / scale.z);
            }
        }

        public void SetParent(Transform newParent)
        {
            var world = position;
            parent?.children.Remove(this);
            parent = newParent;
            parent?.children.Add(this);
            position = world;
        }

        public void Translate(Vector3 translation)
        {
            position += translation;
        }

        internal IEnumerable<Transform> SelfAndDescendants()
        {
            return children.SelectMany(c => c.SelfAndDescendants()).Prepend(this);
        }
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled != value && gameObject.activeInHierarchy)
                {
                    Toggle(value);
                }

                _enabled = value;
            }
        }

        public bool isActiveAndEnabled => _enabled && gameObject.activeInHierarchy;

        internal virtual void Toggle(bool on)
        {
        }
    }

    public class MonoBehaviour : Behaviour
    {
        private static readonly Dictionary<(Type, string), MethodInfo> Messages = new Dictionary<(Type, string), MethodInfo>();
        private readonly List<Coroutine> _coroutines = new List<Coroutine>();
        internal bool awoken, started;

        internal override void Activate(bool active)
        {
            if (!active)
            {
                StopAllCoroutines();
                if (enabled && awoken)
                {
                    Send("OnDisable");
                }

                return;
            }

            if (!awoken)
            {
                awoken = true;
                Host.behaviours.Add(this);
                Send("Awake");
            }

            if (enabled)
            {
                Send("OnEnable");
            }
        }

        internal override void Toggle(bool on)
        {
            if (awoken)
            {
                Send(on ? "OnEnable" : "OnDisable");
            }
        }

        /// <summary>
        /// Starts the routine even on an inactive object; Unity refuses and logs an error there.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            _coroutines.RemoveAll(c => c.done);
            var coroutine = new Coroutine(routine);
            _coroutines.Add(coroutine);
            Host.coroutines.Add(coroutine);
            Host.Resume(coroutine);
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
            {
                routine.done = true;
            }
        }

        public void StopAllCoroutines()
        {
            _coroutines.ForEach(c => c.done = true);
            _coroutines.Clear();
        }

        internal void Send(string message, params object[] args)
        {
            var key = (GetType(), message);
            if (!Messages.TryGetValue(key, out var method))
            {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                for (var type = GetType(); method == null && type != typeof(MonoBehaviour); type = type.BaseType)
                {
                    method = type.GetMethod(message, flags);
                }

                Messages[key] = method;
            }

            try
            {
                // A message method returning IEnumerator, such as an IEnumerator Start, only
                // builds its enumerator here and its body never runs; Unity runs it as a
                // coroutine.
                method?.Invoke(this, args);
            }
            catch (TargetInvocationException e)
            {
                Console.WriteLine(e.InnerException);
            }
        }
    }

    public sealed class Coroutine
    {
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal Func<bool> ready;
        internal bool fixedUpdate, done;
        internal long step;

        internal Coroutine(IEnumerator routine)
        {
            stack.Push(routine);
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

    public sealed class WaitUntil
    {
        internal readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }
    }

    public sealed class WaitForFixedUpdate
    {
    }

    public static class Time
    {
        internal static double now;
        public static float deltaTime { get; internal set; } = 0.02f;
        public static float time => (float)now;
        public static float timeScale { get; set; } = 1f;
    }

    /// <summary>The host's part of the stand-in: the loop, and the scene loader's field setter.</summary>
    public static class Host
    {
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static long _step;

        /// <summary>Advances the world by the given seconds, in fixed steps of 0.02 s times Time.timeScale.</summary>
        public static void Advance(float seconds)
        {
            for (var i = Mathf.RoundToInt(seconds / 0.02f); i > 0; i--)
            {
                _step++;
                Time.deltaTime = 0.02f * Time.timeScale;
                Time.now += Time.deltaTime;
                foreach (var b in Live().Where(b => !b.started))
                {
                    b.started = true;
                    b.Send("Start");
                }

                // FixedUpdate runs on every step, even at Time.timeScale 0 with a deltaTime of 0,
                // whereas Unity runs no FixedUpdate while timeScale is 0.
                Each("FixedUpdate");
                Physics2D.Step(Time.deltaTime);
                ResumeAll(true);
                // No LateUpdate is ever sent, unlike Unity, which sends it after Update each
                // frame.
                Each("Update");
                ResumeAll(false);
            }
        }

        /// <summary>Sets a serialized field, public or private, as the scene file would.</summary>
        public static T Set<T>(this T target, string field, object value) where T : Object
        {
            SerializedFields(target.GetType()).First(f => f.Name == field).SetValue(target, value);
            return target;
        }

        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            var types = new List<Type>();
            for (; type != null && type.Assembly != typeof(Host).Assembly; type = type.BaseType)
            {
                types.Insert(0, type);
            }

            // Public fields count even when readonly or marked NonSerialized, which Unity's
            // serializer leaves out.
            return types.SelectMany(t => t.GetFields(flags))
                .Where(f => f.IsPublic || f.GetCustomAttribute<SerializeField>() != null);
        }

        /// <summary>
        /// Every object goes at once, sending OnDisable to live behaviours but never OnDestroy,
        /// which Unity sends to each awoken behaviour it destroys on a scene load.
        /// </summary>
        internal static void Unload()
        {
            foreach (var b in Live())
            {
                b.Activate(false);
            }

            GameObject.all.ForEach(g =>
            {
                g.destroyed = true;
                g.components.ForEach(c => c.destroyed = true);
            });
            GameObject.all.Clear();
            Physics2D.touching.Clear();
            InputSystem.InputSystem.pressed.Clear();
            behaviours.Clear();
            coroutines.Clear();
        }

        private static List<MonoBehaviour> Live() => behaviours.Where(b => b.isActiveAndEnabled).ToList();

        private static void Each(string message)
        {
            foreach (var b in behaviours.ToList().Where(b => b.isActiveAndEnabled))
            {
                b.Send(message);
            }
        }

        private static void ResumeAll(bool fixedUpdate)
        {
            foreach (var c in coroutines.ToList().Where(c => c.fixedUpdate == fixedUpdate && c.step != _step))
            {
                if (!c.done && c.ready())
                {
                    Resume(c);
                }
            }

            coroutines.RemoveAll(c => c.done);
        }

        internal static void Resume(Coroutine coroutine)
        {
            coroutine.step = _step;
            coroutine.fixedUpdate = false;
            coroutine.ready = () => true;
            while (!coroutine.done)
            {
                var top = coroutine.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    coroutine.done = true;
                    return;
                }

                if (!more)
                {
                    coroutine.stack.Pop();
                    coroutine.done = coroutine.stack.Count == 0;
                    continue;
                }

                // A yielded Coroutine or any other unmatched value falls through and resumes after
                // the next step's Update, so yield return StartCoroutine(...) does not wait for
                // the inner routine here, as it does in Unity.
                switch (top.Current)
                {
                    case IEnumerator nested:
                        coroutine.stack.Push(nested);
                        continue;
                    case WaitForSeconds wait:
                        var until = Time.now + wait.seconds - 1e-4;
                        coroutine.ready = () => Time.now >= until;
                        break;
                    case WaitUntil wait:
                        coroutine.ready = wait.predicate;
                        break;
                    case WaitForFixedUpdate:
                        coroutine.fixedUpdate = true;
                        break;
                }

                return;
            }
        }
    }
}
