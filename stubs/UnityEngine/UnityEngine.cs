// Stand-in for the Unity engine, which can't run here: only what the game's scripts and the
// example's scene call, plus a player loop that a caller drives frame by frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        bool destroyed;

        public static implicit operator bool(Object obj) => obj != null && !obj.destroyed;

        public static void Destroy(Object obj)
        {
            // Destruction takes effect at once in this stub, whereas Unity waits until after the
            // current Update loop.
            obj.destroyed = true;
            if (obj is GameObject go)
            {
                go.transform.SetParent(null);
                foreach (Component component in go.components) component.destroyed = true;
                foreach (Transform child in go.transform) Destroy(child.gameObject);
            }
        }

        // Copies the whole hierarchy and its component types; each copy starts fresh.
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            // This stub copies only component types, while Unity's Instantiate also copies each
            // component's serialized field values, such as a text's string.
            GameObject copy = new GameObject(original.name);
            copy.transform.SetParent(parent);
            foreach (Component component in original.components)
            {
                if (!(component is Transform)) copy.AddComponent(component.GetType());
            }
            foreach (Transform child in original.transform) Instantiate(child.gameObject, copy.transform);
            return copy;
        }

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
        {
            // Components on inactive objects are returned here, while Unity's FindObjectsByType
            // leaves them out by default.
            return GameObject.all.Where(go => go).SelectMany(go => go.components.OfType<T>()).ToArray();
        }

        /// <summary>
        /// Does nothing in this stub; in Unity the object survives scene loads, but here
        /// PlayerLoop.Unload destroys it anyway.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }
    }

    public enum FindObjectsSortMode { None }

    public class GameObject : Object
    {
        internal static List<GameObject> all = new List<GameObject>();
        internal List<Component> components = new List<Component>();
        bool active = true;

        public string name;
        public Transform transform;

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            all.Add(this);
            transform = (Transform)AddComponent(typeof(Transform));
        }

        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only the flag changes here, while Unity also calls OnEnable or OnDisable on the object's
        /// behaviours.
        /// </summary>
        public void SetActive(bool value) { active = value; }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        internal Component AddComponent(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            (component as MonoBehaviour)?.Call("Awake");
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Transform : Component, IEnumerable
    {
        List<Transform> children = new List<Transform>();

        public Vector3 position;
        public Vector3 localScale = Vector3.one;
        public Transform parent { get; private set; }

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        public Transform GetChild(int index) => children[index];

        // A copy, so children can be destroyed while the caller loops over them.
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public class Behaviour : Component { }

    public class Camera : Behaviour { }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }

        public void Play() { isPlaying = true; }
    }

    public class MonoBehaviour : Behaviour
    {
        class Routine { public IEnumerator body; public float wait; }

        List<Routine> routines = new List<Routine>();
        internal bool started;

        internal void Call(string method)
        {
            GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
        }

        // Runs the routine up to its first yield at once.
        public void StartCoroutine(IEnumerator routine)
        {
            Routine running = new Routine { body = routine };
            if (Step(running)) routines.Add(running);
        }

        bool Step(Routine routine)
        {
            if (!routine.body.MoveNext()) return false;
            routine.wait = (routine.body.Current as WaitForSeconds)?.seconds ?? 0;
            return true;
        }

        internal void StepRoutines(float deltaTime)
        {
            foreach (Routine routine in routines.ToList())
            {
                routine.wait -= deltaTime;
                if (routine.wait <= 0 && !Step(routine)) routines.Remove(routine);
            }
        }
    }

    public class WaitForSeconds
    {
        internal float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    // Unity runs this loop itself; here the caller runs each frame.
    public static class PlayerLoop
    {
        public static void RunFrame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            GameObject.all.RemoveAll(go => !go);
            List<MonoBehaviour> behaviours = GameObject.all.Where(go => go.activeInHierarchy)
                .SelectMany(go => go.components.OfType<MonoBehaviour>()).ToList();
            foreach (MonoBehaviour behaviour in behaviours.Where(b => b && !b.started))
            {
                behaviour.started = true;
                behaviour.Call("Start");
            }
            foreach (MonoBehaviour behaviour in behaviours.Where(b => b)) behaviour.Call("Update");
            foreach (MonoBehaviour behaviour in behaviours.Where(b => b)) behaviour.StepRoutines(deltaTime);
        }

        // Drops every object, as an unloaded scene.
        public static void Unload()
        {
            foreach (GameObject go in GameObject.all.ToList()) Object.Destroy(go);
            GameObject.all.Clear();
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }

    public static class Application
    {
        public static int targetFrameRate = -1;
    }

    public static class Debug
    {
        public static void Log(object message) { Console.Error.WriteLine(message); }
    }

    public static class Mathf
    {
        public static int Max(int a, int b) => Math.Max(a, b);
        public static float Max(float a, float b) => Math.Max(a, b);
    }

    public static class Random
    {
        static System.Random random = new System.Random();

        // The upper bound is left out.
        public static int Range(int min, int max) => random.Next(min, max);
        public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 one => new Vector3(1, 1, 1);

        public static Vector3 operator *(Vector3 v, float d) => new Vector3(v.x * d, v.y * d, v.z * d);

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            t = Math.Clamp(t, 0, 1);
            return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b) { this.r = r; this.g = g; this.b = b; a = 1; }

        public static Color red => new Color(1, 0, 0);
        public static Color green => new Color(0, 1, 0);
        public static Color white => new Color(1, 1, 1);
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }
}

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        Action calls;

        public void AddListener(Action call) { calls += call; }
        public void Invoke() { calls?.Invoke(); }
    }
}

namespace UnityEngine.UI
{
    public class Image : Component
    {
        public Color color = Color.white;
    }

    public class Button : Component
    {
        public Events.UnityEvent onClick = new Events.UnityEvent();
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.Component
    {
        public string text = "";
        public UnityEngine.Color color = UnityEngine.Color.white;
    }

    public class TextMeshProUGUI : TMP_Text { }
}
