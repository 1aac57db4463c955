// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI, UnityEngine.InputSystem): only what
// the scripts call, plus Engine, the host's frame loop that the example drives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.InputSystem;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 one => new Vector3(1, 1, 1);

        /// <summary>
        /// An index other than 0 or 1 gives z here; Unity throws for indexes outside 0 to 2.
        /// </summary>
        public float this[int i] => i == 0 ? x : i == 1 ? y : z;

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);

        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);

        public override string ToString() => "(" + x + ", " + y + ", " + z + ")";
    }

    /// <summary>
    /// The host's part: the frame loop, the messages Unity sends and the shut-down.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();

        internal static readonly List<IEnumerator> Coroutines = new List<IEnumerator>();

        /// <summary>
        /// set by Application.Quit; the host loop stops on it
        /// </summary>
        public static volatile bool QuitRequested;

        internal static void Send(Component component, string message)
        {
            // An exception thrown in a message propagates to the caller, whereas Unity logs it and
            // goes on with the other scripts.
            component.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)
                ?.Invoke(component, BindingFlags.DoNotWrapExceptions, null, null, null);
        }

        static List<MonoBehaviour> Behaviours()
        {
            return Objects.ToList().SelectMany(o => o.components).OfType<MonoBehaviour>().ToList();
        }

        /// <summary>
        /// One frame: Start and Update on the behaviours active when it began (skipping any disabled
        /// meanwhile), then the coroutines that were waiting.
        /// </summary>
        public static void Frame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            foreach (ButtonControl button in ButtonControl.All)
            {
                button.Latch();
            }
            List<IEnumerator> waiting = Coroutines.ToList();
            List<MonoBehaviour> active = Behaviours().Where(b => b.gameObject.activeSelf).ToList();
            foreach (MonoBehaviour behaviour in active.Where(b => !b.started))
            {
                behaviour.started = true;
                Send(behaviour, "Start");
            }
            foreach (MonoBehaviour behaviour in active.Where(b => b.gameObject.activeSelf))
            {
                Send(behaviour, "Update");
            }
            // A coroutine resumes the next frame whatever it yields, where Unity would wait on a
            // yielded WaitForSeconds or nested routine.
            foreach (IEnumerator coroutine in waiting.Where(c => !c.MoveNext()))
            {
                Coroutines.Remove(coroutine);
            }
        }

        /// <summary>
        /// Sends OnDisable to what is active and OnDestroy to every awoken behaviour, then empties the scene.
        /// </summary>
        public static void Shutdown()
        {
            foreach (GameObject o in Objects.ToList())
            {
                o.SetActive(false);
            }
            foreach (MonoBehaviour behaviour in Behaviours().Where(b => b.awoken))
            {
                Send(behaviour, "OnDestroy");
            }
            Objects.Clear();
            Coroutines.Clear();
            QuitRequested = false;
        }
    }

    public class GameObject
    {
        public string name;

        public readonly Transform transform;

        internal readonly List<Component> components = new List<Component>();

        bool active = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.Objects.Add(this);
        }

        public bool activeSelf => active;

        public bool activeInHierarchy => active;

        /// <summary>
        /// On an active object the component wakes at once, else at the object's activation.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            if (active)
            {
                Wake(component);
            }
            return component;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public void SetActive(bool value)
        {
            if (value == active)
            {
                return;
            }
            active = value;
            foreach (Component component in components.ToList())
            {
                if (value)
                {
                    Wake(component);
                }
                else
                {
                    Engine.Send(component, "OnDisable");
                }
            }
        }

        static void Wake(Component component)
        {
            if (component is MonoBehaviour behaviour && !behaviour.awoken)
            {
                behaviour.awoken = true;
                Engine.Send(behaviour, "Awake");
            }
            Engine.Send(component, "OnEnable");
        }
    }

    public class Component
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;
    }

    public class MonoBehaviour : Component
    {
        internal bool awoken, started;

        /// <summary>
        /// Runs to the first yield now; each later step runs in a later frame.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            // Coroutines here are not tied to their object and keep running when it is
            // deactivated, unlike Unity, which stops them.
            if (routine.MoveNext())
            {
                Engine.Coroutines.Add(routine);
            }
        }
    }

    /// <summary>
    /// Unrotated and unparented: local and world positions are the same.
    /// </summary>
    public class Transform : Component
    {
        public Vector3 position;

        public Vector3 localScale = Vector3.one;

        public Vector3 localPosition
        {
            get { return position; }
            set { position = value; }
        }

        public Vector3 TransformPoint(Vector3 point) => position + new Vector3(point.x * localScale.x, point.y * localScale.y, point.z * localScale.z);

        /// <summary>
        /// Returns the direction unchanged; Unity applies the object's rotation.
        /// </summary>
        public Vector3 TransformDirection(Vector3 direction) => direction;
    }

    public static class Time
    {
        public static float deltaTime;
    }

    public static class Mathf
    {
        public static float Abs(float f) => Math.Abs(f);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public static class Application
    {
        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");

        /// <summary>
        /// Only sets the flag the host loop reads; Unity closes the player.
        /// </summary>
        public static void Quit() => Engine.QuitRequested = true;
    }

    public class Camera : Component
    {
    }

    public class AudioSource : Component
    {
        /// <summary>
        /// Logs a line instead of playing sound.
        /// </summary>
        public void Play() => Debug.Log(gameObject.name + ": audio played");
    }

    public class Sprite
    {
        public string name;
    }

    /// <summary>
    /// A box of size (scaled by the object's localScale) centred on the object's position.
    /// </summary>
    public class BoxCollider : Component
    {
        public Vector3 size = Vector3.one;
    }

    public struct RaycastHit
    {
        public Vector3 point;

        public Transform transform;
    }

    public static class Physics
    {
        /// <summary>
        /// Nearest hit of the ray on the boxes of active objects.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit)
        {
            hit = default;
            float best = float.MaxValue;
            foreach (BoxCollider box in Engine.Objects.Where(o => o.activeSelf).SelectMany(o => o.components).OfType<BoxCollider>())
            {
                Vector3 centre = box.transform.position, scale = box.transform.localScale;
                // near starts at 0, so a ray that starts inside a box hits it at the origin;
                // Unity's Raycast does not report colliders that contain the origin.
                float near = 0, far = float.MaxValue;
                for (int i = 0; i < 3; i++)
                {
                    float half = box.size[i] * scale[i] / 2;
                    if (direction[i] == 0)
                    {
                        far = Math.Abs(origin[i] - centre[i]) > half ? -1 : far;
                        continue;
                    }
                    float t1 = (centre[i] - half - origin[i]) / direction[i], t2 = (centre[i] + half - origin[i]) / direction[i];
                    near = Math.Max(near, Math.Min(t1, t2));
                    far = Math.Min(far, Math.Max(t1, t2));
                }
                if (near <= far && near < best)
                {
                    best = near;
                    hit = new RaycastHit { point = origin + direction * near, transform = box.transform };
                }
            }
            return best < float.MaxValue;
        }
    }
}

namespace UnityEngine.UI
{
    public class Image : Component
    {
        public Sprite sprite;
    }

    public class Text : Component
    {
        public string text;
    }
}

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// A key or button: the host sets held; each frame latches it, and the frame's state is read
    /// against the last frame's.
    /// </summary>
    public class ButtonControl
    {
        internal static readonly List<ButtonControl> All = new List<ButtonControl>();

        bool now, last;

        public bool held;

        public ButtonControl()
        {
            All.Add(this);
        }

        internal void Latch()
        {
            last = now;
            now = held;
        }

        public bool isPressed => now;

        public bool wasPressedThisFrame => now && !last;

        public bool wasReleasedThisFrame => last && !now;
    }

    public class Keyboard
    {
        /// <summary>
        /// null while no keyboard is attached
        /// </summary>
        public static Keyboard current = new Keyboard();

        public readonly ButtonControl enterKey = new ButtonControl(), escapeKey = new ButtonControl(), qKey = new ButtonControl(), ctrlKey = new ButtonControl();
    }

    public class Gamepad
    {
        public static readonly Gamepad current = new Gamepad();

        public readonly ButtonControl aButton = new ButtonControl(), bButton = new ButtonControl();
    }
}
