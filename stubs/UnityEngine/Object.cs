// Stand-in for the Unity engine: objects, game objects, components and the behaviour life cycle
// (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy), coroutines and attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>Base of every engine object; a destroyed object compares equal to null.</summary>
    public class Object
    {
        internal bool destroyed;
        string objectName = string.Empty;

        public string name
        {
            get => this is Component c && c.go is not null ? c.go.objectName : objectName;
            set
            {
                if (this is Component c && c.go is not null) c.go.objectName = value;
                else objectName = value;
            }
        }

        static bool IsNull(Object o) => o is null || o.destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object other) => other is Object o ? this == o : other is null && destroyed;
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        public override string ToString() => $"{name} ({GetType().FullName})";

        /// <summary>Destroys at once: the object is disabled, then compares equal to null.</summary>
        public static void Destroy(Object obj)
        {
            // Unity defers the actual destruction until after the current Update loop, so the
            // object still compares non-null for the rest of that frame. In this stub, OnDisable,
            // OnDestroy and the null comparison all take effect before Destroy returns.
            if (!IsNull(obj)) obj.DestroyNow();
        }

        internal virtual void DestroyNow() => destroyed = true;
    }

    /// <summary>A node of the scene holding components, always with a <see cref="Transform"/>.</summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool dying;
        bool activeSelfValue = true;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { go = this };
            components.Add(transform);
            Host.objects.Add(this);
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type type in components)
                AddComponent(type);
        }

        public Transform transform { get; private set; }
        public bool activeSelf => activeSelfValue;
        public bool activeInHierarchy => !destroyed && !dying && activeSelfValue &&
            (transform.parentTransform is null || transform.parentTransform.go.activeInHierarchy);

        /// <summary>Raises OnEnable/OnDisable on this object's and its children's behaviours whose state changes.</summary>
        public void SetActive(bool value)
        {
            if (value == activeSelfValue || destroyed) return;
            activeSelfValue = value;
            RefreshTree();
        }

        internal void RefreshTree()
        {
            foreach (GameObject g in Subtree())
                foreach (Component c in g.components.ToArray())
                    if (c is Behaviour b) b.Refresh();
        }

        internal List<GameObject> Subtree()
        {
            var result = new List<GameObject> { this };
            for (int i = 0; i < result.Count; i++)
                foreach (Transform child in result[i].transform.children)
                    result.Add(child.go);
            return result;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (destroyed) return null;
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && transform is not RectTransform)
                    ReplaceTransform();
                return transform;
            }
            foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type needed in required.types)
                    if (GetComponent(needed) is null) AddComponent(needed);

            var component = (Component)Activator.CreateInstance(type, true);
            component.go = this;
            if (component is MonoBehaviour) Serializer.Initialize(component);
            components.Add(component);
            if (component is Behaviour behaviour)
            {
                Host.behaviours.Add(behaviour);
                behaviour.Refresh();
            }
            return component;
        }

        void ReplaceTransform()
        {
            Transform old = transform;
            var replacement = new RectTransform { go = this, localPosition = old.localPosition, localScale = old.localScale };
            replacement.parentTransform = old.parentTransform;
            replacement.children.AddRange(old.children);
            foreach (Transform child in replacement.children) child.parentTransform = replacement;
            if (old.parentTransform is not null)
                old.parentTransform.children[old.parentTransform.children.IndexOf(old)] = replacement;
            components[components.IndexOf(old)] = replacement;
            transform = replacement;
            old.destroyed = true;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (!c.destroyed && c is T found) return found;
            return default;
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (Transform t = transform; t is not null; t = t.parentTransform)
                if (includeInactive || t.go.activeInHierarchy)
                {
                    T found = t.go.GetComponent<T>();
                    if (found is not null) return found;
                }
            return default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            void Collect(GameObject g)
            {
                if (!includeInactive && !g.activeInHierarchy) return;
                foreach (Component c in g.components)
                    if (!c.destroyed && c is T found) result.Add(found);
                foreach (Transform child in g.transform.children.ToArray()) Collect(child.go);
            }
            Collect(this);
            return result.ToArray();
        }

        internal override void DestroyNow()
        {
            if (destroyed || dying) return;
            List<GameObject> tree = Subtree();
            foreach (GameObject g in tree) g.dying = true;
            foreach (GameObject g in tree)
                foreach (Component c in g.components.ToArray())
                    if (c is Behaviour b) b.Refresh(); // OnDisable, coroutines stop
            foreach (GameObject g in tree)
                foreach (Component c in g.components.ToArray())
                    if (c is Behaviour b && b.awakened && !b.destroyed) b.Send("OnDestroy");
            foreach (GameObject g in tree)
            {
                g.destroyed = true;
                foreach (Component c in g.components) c.destroyed = true;
            }
            // In this stub the destroyed object leaves its parent's children list before Destroy
            // returns; in Unity that happens only when the deferred destruction runs.
            transform.parentTransform?.children.Remove(transform);
        }
    }

    /// <summary>A part of a <see cref="GameObject"/>.</summary>
    public class Component : Object
    {
        internal GameObject go;

        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public T GetComponent<T>() => go.GetComponent<T>();
        public T GetComponentInParent<T>(bool includeInactive = false) => go.GetComponentInParent<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);

        internal override void DestroyNow()
        {
            if (this is Transform)
            {
                Debug.LogError("A Transform can't be destroyed; destroy its GameObject instead.");
                return;
            }
            destroyed = true;
            go.components.Remove(this);
        }
    }

    /// <summary>A component that can be enabled or disabled, and receives the engine's messages.</summary>
    public class Behaviour : Component
    {
        bool enabledValue = true;
        internal bool awakened, started, live, dying;

        public bool enabled
        {
            get => enabledValue;
            set
            {
                if (enabledValue == value) return;
                enabledValue = value;
                Refresh();
            }
        }

        /// <summary>Brings the messages in line with the state: Awake once active, OnEnable/OnDisable as it changes.</summary>
        internal void Refresh()
        {
            if (destroyed) return;
            bool active = !dying && go.activeInHierarchy;
            if (active && !awakened)
            {
                awakened = true;
                Send("Awake");
                active = !destroyed && !dying && go.activeInHierarchy;
            }
            bool wanted = active && enabledValue;
            if (wanted && !live)
            {
                live = true;
                Send("OnEnable");
            }
            else if (!wanted && live)
            {
                live = false;
                Send("OnDisable");
            }
            if (!active && Host.coroutines.Count > 0)
                foreach (Coroutine c in Host.coroutines.ToArray())
                    if (c.owner == (object)this)
                    {
                        c.done = true;
                        Host.coroutines.Remove(c);
                    }
        }

        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Calls a message method (any access level) declared on the most derived type that has it.</summary>
        internal void Send(string message)
        {
            Type type = GetType();
            MethodInfo method;
            lock (messages)
                if (!messages.TryGetValue((type, message), out method))
                {
                    for (Type t = type; method is null && t is not null && t != typeof(Behaviour); t = t.BaseType)
                        method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic |
                            BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                    messages[(type, message)] = method;
                }
            if (method is null) return;
            try
            {
                object result = method.Invoke(this, null);
                // This stub runs any message that returns an IEnumerator as a coroutine, including
                // Awake and OnEnable. Unity accepts a coroutine only for Start and some event
                // messages, and reports an error for an Awake coroutine.
                if (result is IEnumerator routine && this is MonoBehaviour mono) mono.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Host.Report(e.InnerException ?? e);
            }
        }

        internal override void DestroyNow()
        {
            if (destroyed || dying) return;
            dying = true;
            Refresh();
            if (awakened) Send("OnDestroy");
            destroyed = true;
            go.components.Remove(this);
        }
    }

    /// <summary>Base of the project's scripts: messages found by reflection and coroutines.</summary>
    public class MonoBehaviour : Behaviour
    {
        /// <summary>Runs the routine to its first yield at once, then resumes it each frame.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine is null) throw new ArgumentNullException(nameof(routine));
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive.");
                return null;
            }
            var coroutine = new Coroutine(this, routine);
            Host.coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }
    }

    public class YieldInstruction { }

    /// <summary>Resumes the coroutine after every LateUpdate of the frame.</summary>
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    /// <summary>A running coroutine; yielding it waits until it ends.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingFor;
        internal int yieldFrame;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        /// <summary>Runs until the next yield; nested enumerators run inline.</summary>
        internal void Step()
        {
            while (!done)
            {
                bool moved;
                try
                {
                    moved = stack.Peek().MoveNext();
                }
                catch (Exception e)
                {
                    done = true;
                    Host.Report(e);
                    return;
                }
                if (!moved)
                {
                    stack.Pop();
                    done = stack.Count == 0;
                    continue;
                }
                object current = stack.Peek().Current;
                if (current is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                waitingFor = current;
                yieldFrame = Time.frameCount;
                return;
            }
        }

        /// <summary>Resumes if what it waits for has come: the next frame, the end of the frame or another coroutine.</summary>
        internal void Resume(bool endOfFrame)
        {
            if (done || owner.destroyed || !owner.gameObject.activeInHierarchy)
            {
                done = true;
                return;
            }
            bool ready = waitingFor switch
            {
                WaitForEndOfFrame => endOfFrame,
                Coroutine other => !endOfFrame && other.done,
                _ => !endOfFrame && yieldFrame < Time.frameCount
            };
            if (ready) Step();
        }
    }

    /// <summary>Fills the serialized fields that a Unity scene never leaves null (strings, arrays, lists, events).</summary>
    static class Serializer
    {
        internal static void Initialize(object target)
        {
            for (Type t = target.GetType(); t is not null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute)) ||
                        (!field.IsPublic && !field.IsDefined(typeof(SerializeField))) || field.GetValue(target) is not null)
                        continue;
                    Type type = field.FieldType;
                    object value = null;
                    if (type == typeof(string)) value = string.Empty;
                    else if (type.IsArray && type.GetArrayRank() == 1 && IsSerializable(type.GetElementType()))
                        value = Array.CreateInstance(type.GetElementType(), 0);
                    else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) && IsSerializable(type.GetGenericArguments()[0]))
                        value = Activator.CreateInstance(type);
                    else if (IsSerializable(type) && type.IsClass && !typeof(Object).IsAssignableFrom(type))
                        value = Activator.CreateInstance(type);
                    if (value is not null) field.SetValue(target, value);
                }
        }

        /// <summary>Primitives, enums, strings, engine objects and values, and [Serializable] types of the project.</summary>
        static bool IsSerializable(Type type) =>
            type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type) ||
            (type.IsValueType && type.Namespace == typeof(Object).Namespace) ||
            (type.IsDefined(typeof(SerializableAttribute), false) && !type.IsAbstract && !typeof(Delegate).IsAssignableFrom(type) &&
                type.Namespace?.StartsWith("System") != true && (type.IsValueType || type.GetConstructor(Type.EmptyTypes) is not null));
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute
    {
        public readonly string tooltip;
        public TooltipAttribute(string tooltip) => this.tooltip = tooltip;
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute
    {
        public readonly string header;
        public HeaderAttribute(string header) => this.header = header;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    /// <summary>Adding the component first adds the listed ones it needs.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type[] types;
        /// <summary>
        /// This stub accepts any number of types. Unity's constructors take one to three types and
        /// keep them in separate fields, not in an array.
        /// </summary>
        public RequireComponent(params Type[] types) => this.types = types;
    }
}
