// Stand-in for the Unity engine: not Unity, only the members the plug-in calls and a frame loop
// that lets a host drive them. Objects live in memory; nothing is rendered.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        // Every live component, in the order it was made.
        internal static readonly List<Component> Live = new List<Component>();

        public string name = "";
        public HideFlags hideFlags;
        internal bool destroyed;

        // A destroyed object compares equal to null, as the engine's objects do.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed;
            bool bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        /// <summary>
        /// Equals is plain reference identity here, so a destroyed object does not equal null
        /// through Equals, unlike Unity, whose Equals treats a destroyed object as null, as ==
        /// does.
        /// </summary>
        public override bool Equals(object other) => ReferenceEquals(this, other);

        public override int GetHashCode() => base.GetHashCode();

        public static T[] FindObjectsOfType<T>() where T : Object => Live.OfType<T>().ToArray();

        // Copies the object with its children and their components, field values included.
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            List<Component> copies = new List<Component>();
            GameObject clone = Copy(original, copies);
            clone.transform.parent = parent;
            foreach (Component copy in copies)
            {
                Engine.Call(copy, "Awake");
            }

            return clone;
        }

        private static GameObject Copy(GameObject original, List<Component> copies)
        {
            // The clone keeps the original's name, unlike Unity, which appends (Clone) to it.
            GameObject clone = new GameObject(original.name) { hideFlags = original.hideFlags };
            clone.transform.localPosition = original.transform.localPosition;
            foreach (Component component in original.components.Where(c => !(c is Transform)))
            {
                Component copy = component.Copy();
                clone.Attach(copy);
                copies.Add(copy);
            }

            foreach (Transform child in original.transform.children)
            {
                Copy(child.gameObject, copies).transform.parent = clone.transform;
            }

            return clone;
        }

        public static void Destroy(Object obj)
        {
            // Destruction and OnDestroy happen at once, unlike Unity, which delays destruction to
            // the end of the current frame.
            Component[] doomed = obj is GameObject gameObject
                ? gameObject.GetComponentsInChildren<Component>(true)
                : new[] { (Component)obj };
            foreach (Component component in doomed)
            {
                Engine.Call(component, "OnDestroy");
            }

            foreach (Component component in doomed)
            {
                component.destroyed = true;
                component.gameObject.destroyed |= obj is GameObject;
                Live.Remove(component);
            }
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
        }

        public Transform transform { get; }

        internal void Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            Live.Add(component);
        }

        // Awake runs at once, as in the engine.
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            Attach(component);
            Engine.Call(component, "Awake");
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// includeInactive is ignored, unlike in Unity, where false leaves out inactive objects.
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            components.OfType<T>()
                .Concat(transform.children.SelectMany(child => child.gameObject.GetComponentsInChildren<T>(includeInactive)))
                .ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);

        internal Component Copy() => (Component)MemberwiseClone();
    }

    public sealed class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;

        public Vector3 localPosition;

        public Transform parent
        {
            get => parentTransform;
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool started;

        // Runs the coroutine to its first yield at once; the frame loop steps it on from there.
        public void StartCoroutine(IEnumerator routine)
        {
            // The coroutine is kept in the engine's list, not on the behaviour, so destroying the
            // behaviour does not stop it, unlike Unity; no Coroutine handle is returned either.
            if (routine.MoveNext())
            {
                Engine.Coroutines.Add(routine);
            }
        }
    }

    /// <summary>The engine's frame loop, which a host calls once a frame.</summary>
    public static class Engine
    {
        internal static readonly List<IEnumerator> Coroutines = new List<IEnumerator>();

        // Runs Start on behaviours that have not started, Update on every live behaviour, steps each
        // coroutine, then moves Time.time on by one step.
        public static void RunFrame(params KeyCode[] keysDown)
        {
            Input.keysDown = new HashSet<KeyCode>(keysDown);
            List<MonoBehaviour> behaviours = Object.Live.OfType<MonoBehaviour>().ToList();
            foreach (MonoBehaviour behaviour in behaviours.Where(b => !b.started && !b.destroyed))
            {
                behaviour.started = true;
                Call(behaviour, "Start");
            }

            foreach (MonoBehaviour behaviour in behaviours.Where(b => !b.destroyed))
            {
                Call(behaviour, "Update");
            }

            foreach (IEnumerator routine in Coroutines.ToList())
            {
                if (routine.Current is WaitForSeconds wait && Time.time < wait.until)
                {
                    continue;
                }

                if (!routine.MoveNext())
                {
                    Coroutines.Remove(routine);
                }
            }

            Input.keysDown.Clear();
            Time.frames++;
        }

        // Finds an engine message such as Awake by name, private ones too.
        internal static void Call(Component component, string message)
        {
            MethodInfo method = component.GetType().GetMethod(
                message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            method?.Invoke(component, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);

        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);

        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
    }

    public enum HideFlags
    {
        None,
        HideAndDontSave,
    }

    public enum KeyCode
    {
        None,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Keypad0, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadEnter,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        Mouse0, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
    }

    public static class Input
    {
        internal static HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

        // True in the frame the key was pressed.
        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
    }

    public static class Time
    {
        internal static int frames;

        // Seconds since the start, on a fixed step of 0.1 s a frame.
        public static float time => frames / 10f;
    }

    public sealed class WaitForSeconds
    {
        internal readonly float until;

        public WaitForSeconds(float seconds)
        {
            until = Time.time + seconds;
        }
    }
}
