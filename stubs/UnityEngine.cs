// A stand-in for the Unity engine: only what the scripts in src/ call, and Host, the frame step that the start runs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z = 0f)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            t = Math.Clamp(t, 0f, 1f);
            return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
        }
    }

    public struct Quaternion
    {
        public static Quaternion identity;
    }

    public class Object
    {
        public string name;

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            // Copies only the tag, position, scale and a shallow copy of each component. Unlike
            // Unity, the rotation argument is ignored, and neither the children nor the name are
            // copied.
            GameObject copy = new GameObject { tag = original.tag };
            copy.transform.position = position;
            copy.transform.localScale = original.transform.localScale;
            // The first component is the transform, which the copy has already.
            foreach (Component component in original.components.Skip(1))
            {
                Component clone = (Component)component.MemberwiseCopy();
                clone.gameObject = copy;
                copy.components.Add(clone);
            }
            return copy;
        }

        public static void Destroy(Object obj)
        {
            // Casts to GameObject, so passing a component throws, whereas Unity removes just that
            // component. As in Unity, removal waits for the end of the frame.
            Host.destroyed.Add((GameObject)obj);
        }

        internal object MemberwiseCopy() => this.MemberwiseClone();
    }

    public class GameObject : Object
    {
        /// <summary>
        /// Any string is accepted here, whereas Unity throws for a tag that is not defined.
        /// </summary>
        public string tag = "Untagged";
        public Transform transform;
        internal List<Component> components = new List<Component>();

        public GameObject()
        {
            this.transform = this.AddComponent<Transform>();
            Host.scene.Add(this);
        }

        public T GetComponent<T>() where T : Component => this.components.OfType<T>().FirstOrDefault();

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            this.components.Add(component);
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;

        public Transform transform => this.gameObject.transform;

        public T GetComponent<T>() where T : Component => this.gameObject.GetComponent<T>();
    }

    public class Transform : Component, IEnumerable
    {
        public Vector3 localScale = new Vector3(1f, 1f, 1f);
        private Vector3 local;
        private Transform parent;
        private List<Transform> children = new List<Transform>();

        public Vector3 position
        {
            // World position is the parent's position plus the local offset; unlike Unity, the
            // parent's scale and rotation are not applied.
            get { return this.parent == null ? this.local : this.parent.position + this.local; }
            set { this.local = this.parent == null ? value : value - this.parent.position; }
        }

        public void SetParent(Transform parent)
        {
            Vector3 world = this.position;
            this.parent?.children.Remove(this);
            this.parent = parent;
            parent?.children.Add(this);
            this.position = world;
        }

        public IEnumerator GetEnumerator() => this.children.ToList().GetEnumerator();
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;
    }

    // Its box is its transform's position and localScale.
    public class BoxCollider2D : Behaviour
    {
    }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float mass = 1f;
        public float gravityScale = 1f;

        /// <summary>
        /// The mode argument is ignored: force divided by mass is always added to velocity at once.
        /// This matches Unity for Impulse but not for Force.
        /// </summary>
        public void AddForce(Vector2 force, ForceMode2D mode)
        {
            this.velocity = new Vector2(this.velocity.x + force.x / this.mass, this.velocity.y + force.y / this.mass);
        }
    }

    public enum ForceMode2D
    {
        Impulse = 1
    }

    public class Collision2D
    {
        public GameObject gameObject;
    }

    public class AudioClip : Object
    {
    }

    // The speaker's stand-in.
    public class AudioSource : Behaviour
    {
        public void PlayOneShot(AudioClip clip)
        {
            Console.WriteLine("Sound: " + clip.name);
        }
    }

    public class Animator : Behaviour
    {
        private Dictionary<string, bool> bools = new Dictionary<string, bool>();

        public void SetBool(string name, bool value)
        {
            this.bools[name] = value;
        }

        public bool GetBool(string name) => this.bools.TryGetValue(name, out bool value) && value;
    }

    public static class Random
    {
        private static System.Random random = new System.Random();

        public static int Range(int min, int max) => random.Next(min, max);

        public static float Range(float min, float max) => min + (max - min) * (float)random.NextDouble();
    }

    public static class Time
    {
        /// <summary>
        /// Fixed at 0.02 and writable, where Unity's is read-only and measures each frame.
        /// </summary>
        public static float deltaTime = 0.02f;
    }

    // The values are those of ConsoleKey, so that the start can cast a key read from the console.
    public enum KeyCode
    {
        Return = 13,
        Escape = 27,
        Space = 32
    }

    public static class Input
    {
        internal static KeyCode[] keys = new KeyCode[0];

        public static bool anyKeyDown => keys.Length > 0;

        public static bool GetKeyDown(KeyCode key) => keys.Contains(key);
    }

    public static class Application
    {
        public static bool quitCalled;

        public static void Quit()
        {
            quitCalled = true;
        }
    }

    // The engine's player loop: one Step is one frame of Time.deltaTime.
    public static class Host
    {
        public static List<GameObject> scene = new List<GameObject>();
        internal static List<GameObject> destroyed = new List<GameObject>();
        private static HashSet<(GameObject, GameObject)> contacts = new HashSet<(GameObject, GameObject)>();

        public static void NewScene()
        {
            scene.Clear();
            destroyed.Clear();
            contacts.Clear();
            Application.quitCalled = false;
        }

        // Objects made during a frame join the next one.
        public static void Step(params KeyCode[] keys)
        {
            Input.keys = keys;
            List<GameObject> objects = scene.ToList();
            List<MonoBehaviour> behaviours = objects.SelectMany(o => o.components).OfType<MonoBehaviour>().ToList();
            foreach (MonoBehaviour behaviour in behaviours.Where(b => !b.started))
            {
                // A behaviour is marked started even when disabled, and Send skips disabled
                // behaviours, so its Start never runs. Unity would call Start once the script is
                // first enabled.
                behaviour.started = true;
                Send(behaviour, "Start");
            }
            behaviours.ForEach(b => Send(b, "FixedUpdate"));
            Physics(objects);
            behaviours.ForEach(b => Send(b, "Update"));
            behaviours.ForEach(b => Send(b, "LateUpdate"));
            destroyed.ForEach(Remove);
            destroyed.Clear();
        }

        private static void Send(MonoBehaviour behaviour, string message, params object[] args)
        {
            if (behaviour.enabled)
            {
                behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(behaviour, args);
            }
        }

        private static void Physics(List<GameObject> objects)
        {
            HashSet<(GameObject, GameObject)> touching = new HashSet<(GameObject, GameObject)>();
            foreach (Rigidbody2D body in objects.Select(o => o.GetComponent<Rigidbody2D>()).Where(b => b != null))
            {
                Transform box = body.transform;
                Vector3 before = box.position;
                body.velocity.y -= 9.81f * body.gravityScale * Time.deltaTime;
                Vector3 p = before + new Vector3(body.velocity.x * Time.deltaTime, body.velocity.y * Time.deltaTime);
                foreach (GameObject other in objects.Where(o => o != body.gameObject && o.GetComponent<BoxCollider2D>() != null))
                {
                    Vector3 q = other.transform.position;
                    float w = (box.localScale.x + other.transform.localScale.x) / 2f;
                    float h = (box.localScale.y + other.transform.localScale.y) / 2f;
                    if (Math.Abs(p.x - q.x) < w - 1e-4f && Math.Abs(p.y - q.y) < h - 1e-4f)
                    {
                        // Above it before the step: land on top; else pushed back out to the side.
                        if (before.y - q.y >= h - 1e-3f)
                        {
                            p.y = q.y + h;
                            body.velocity.y = 0f;
                        }
                        else
                        {
                            p.x = before.x < q.x ? q.x - w : q.x + w;
                            body.velocity.x = 0f;
                        }
                    }
                    if (Math.Abs(p.x - q.x) <= w + 1e-3f && Math.Abs(p.y - q.y) <= h + 1e-3f)
                    {
                        touching.Add((body.gameObject, other));
                    }
                }
                box.position = p;
            }
            foreach ((GameObject a, GameObject b) in touching.Except(contacts))
            {
                Collide(a, b);
                Collide(b, a);
            }
            contacts = touching;
        }

        private static void Collide(GameObject target, GameObject other)
        {
            foreach (MonoBehaviour behaviour in target.components.OfType<MonoBehaviour>())
            {
                Send(behaviour, "OnCollisionEnter2D", new Collision2D { gameObject = other });
            }
        }

        private static void Remove(GameObject obj)
        {
            foreach (Transform child in obj.transform)
            {
                Remove(child.gameObject);
            }
            obj.transform.SetParent(null);
            scene.Remove(obj);
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text;
    }
}
