// Stand-in for the Unity engine (namespace UnityEngine): a plain replacement, not the engine, with
// only the members that the plug-in, the other stand-ins and the start call. Objects, components,
// transforms and the script life cycle do their real work; nothing is rendered.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Num = System.Numerics;

[assembly: InternalsVisibleTo("UnityEngine.ImageConversionModule")]
[assembly: InternalsVisibleTo("Watchtowers.Tests")]

namespace UnityEngine
{
    /// <summary>What the engine holds. A destroyed object compares equal to null, as in Unity.</summary>
    public class Object
    {
        public string name;
        internal bool destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed;
            bool bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => this == other as Object;

        public override int GetHashCode() => base.GetHashCode();

        /// <summary>A deep copy under the parent, keeping the original's local position, rotation and scale.</summary>
        public static GameObject Instantiate(GameObject original, Transform parent) =>
            Place(original, parent, original.transform.localPosition, original.transform.localRotation);

        /// <summary>A deep copy at the top of the world, at the given position and rotation.</summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation) =>
            Place(original, null, position, rotation);

        /// <summary>A component leaves its object; an object leaves its parent, with all it holds.</summary>
        public static void DestroyImmediate(Object obj)
        {
            // Destroying here only marks objects and unhooks them; no OnDisable or OnDestroy runs
            // on any script, unlike Unity, which calls OnDestroy on each script it destroys that
            // has woken.
            if (obj is Component component)
            {
                component.gameObject.components.Remove(component);
                component.destroyed = true;
            }
            else if (obj is GameObject gameObject)
            {
                gameObject.transform.Attach(null);
                foreach (Transform each in gameObject.GetComponentsInChildren<Transform>(true))
                {
                    each.gameObject.destroyed = true;
                    each.gameObject.components.ForEach(held => held.destroyed = true);
                }
            }
        }

        private static GameObject Place(GameObject original, Transform parent, Vector3 position, Quaternion rotation)
        {
            var copies = new Dictionary<Object, Object>();
            GameObject copy = Copy(original, parent, copies);
            copy.transform.localPosition = position;
            copy.transform.localRotation = rotation;

            // References to objects inside the copied hierarchy point at their copies, as in Unity.
            foreach (Component component in copies.Values.OfType<Component>())
            {
                for (Type type = component.GetType(); type != typeof(Component); type = type.BaseType)
                {
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public |
                                                               BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        // Only fields that hold a single engine object are pointed at the copies;
                        // objects inside arrays or lists keep pointing at the originals, unlike
                        // Unity, which also remaps references in serialized arrays and lists.
                        if (field.GetValue(component) is Object value && copies.TryGetValue(value, out Object replaced))
                            field.SetValue(component, replaced);
                    }
                }
            }

            // Awake runs only once the whole copy is put together.
            copy.Wake();
            return copy;
        }

        private static GameObject Copy(GameObject original, Transform parent, Dictionary<Object, Object> copies)
        {
            // The copy keeps the original's name in this stub, unlike Unity, which appends
            // "(Clone)" to an instantiated object's name.
            var copy = new GameObject(original.name) { layer = original.layer, activeSelf = original.activeSelf };
            copies[original] = copy;
            copies[original.transform] = copy.transform;
            copy.transform.Attach(parent);
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localRotation = original.transform.localRotation;
            copy.transform.localScale = original.transform.localScale;

            foreach (Component component in original.components.Where(held => !(held is Transform)))
            {
                // Every field, private and public, is copied here, and lists or arrays are shared
                // with the original rather than copied, unlike Unity, which copies only serialized
                // fields and gives other fields their defaults.
                var clone = (Component)component.MemberwiseClone();
                clone.gameObject = copy;
                clone.woken = false;
                copy.components.Add(clone);
                copies[component] = clone;
            }

            foreach (Transform child in original.transform.children)
                Copy(child.gameObject, copy.transform, copies);

            return copy;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelf = true;
        public int layer;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
        }

        public Transform transform { get; }

        /// <summary>Active itself and under active parents.</summary>
        internal bool ActiveInHierarchy =>
            activeSelf && (transform.parent == null || transform.parent.gameObject.ActiveInHierarchy);

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        internal Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            components.Add(component);
            if (ActiveInHierarchy)
                component.Wake();

            return component;
        }

        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>(bool includeInactive) where T : Component =>
            GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        /// <summary>The object's own components first, then its children's, depth first.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component
        {
            var found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        public void SetActive(bool value)
        {
            activeSelf = value;
            Wake();
        }

        /// <summary>Runs Awake on every script that has come alive in an active hierarchy.</summary>
        internal void Wake()
        {
            if (!ActiveInHierarchy)
                return;

            foreach (Component component in components.ToArray())
                component.Wake();

            foreach (Transform child in transform.children.ToArray())
                child.gameObject.Wake();
        }

        private void Collect<T>(List<T> found, bool includeInactive) where T : Component
        {
            if (!includeInactive && !ActiveInHierarchy)
                return;

            found.AddRange(components.OfType<T>());
            foreach (Transform child in transform.children)
                child.gameObject.Collect(found, includeInactive);
        }
    }

    public class Component : Object
    {
        internal bool woken;

        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();

        internal virtual void Wake()
        {
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field in this stub: setting it runs no OnEnable or OnDisable, and nothing here
        /// reads it, unlike Unity, where a disabled script gets no Start or Update.
        /// </summary>
        public bool enabled = true;
    }

    /// <summary>
    ///   A script. Its private Awake runs when it comes alive in an active hierarchy; its Start runs
    ///   once on a later frame, as a coroutine when it returns IEnumerator.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        internal override void Wake()
        {
            if (woken)
                return;

            woken = true;
            Call("Awake");
            GameLoop.starting.Add(this);
        }

        internal object Call(string method) =>
            GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                                null, Type.EmptyTypes, null)?.Invoke(this, null);
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    /// <summary>
    ///   The host's side of the engine: the game clock, advanced frame by frame, which starts new
    ///   scripts and resumes their coroutines.
    /// </summary>
    public static class GameLoop
    {
        private const float FrameSeconds = 0.02f;
        internal static readonly List<MonoBehaviour> starting = new List<MonoBehaviour>();
        private static readonly List<Routine> running = new List<Routine>();
        private static float time;

        public static void Advance(float seconds)
        {
            int frames = Math.Max(1, (int)Math.Round(seconds / FrameSeconds));
            for (int frame = 0; frame < frames; frame++)
            {
                time += FrameSeconds;
                Routine[] due = running.Where(routine => routine.wake <= time).ToArray();

                MonoBehaviour[] scripts = starting.ToArray();
                starting.Clear();
                foreach (MonoBehaviour script in scripts.Where(script => script != null))
                {
                    // Start runs even when the script's enabled field is false, unlike Unity,
                    // which holds back Start until the script is enabled.
                    if (script.Call("Start") is IEnumerator steps)
                        Resume(new Routine { owner = script, steps = steps });
                }

                foreach (Routine routine in due)
                    Resume(routine);
            }
        }

        internal static void Reset()
        {
            starting.Clear();
            running.Clear();
            time = 0;
        }

        /// <summary>Runs the coroutine to its next yield; it ends with its script.</summary>
        private static void Resume(Routine routine)
        {
            running.Remove(routine);
            // A coroutine stops here only when its script is destroyed; deactivating the script's
            // object leaves it running, unlike Unity, which stops the coroutines of a deactivated
            // object.
            if (routine.owner == null || !routine.steps.MoveNext())
                return;

            routine.wake = time + (routine.steps.Current is WaitForSeconds wait ? wait.seconds : 0);
            running.Add(routine);
        }

        private class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator steps;
            public float wake;
        }
    }

    /// <summary>A place in the hierarchy, computed through the parent chain.</summary>
    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        internal Transform parent;
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        internal Transform()
        {
        }

        public Vector3 position => localToWorldMatrix.MultiplyPoint3x4(Vector3.zero);

        public Quaternion rotation => parent == null ? localRotation : parent.rotation * localRotation;

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                var local = new Matrix4x4(Num.Matrix4x4.CreateScale(localScale.ToNumerics()) *
                                          Num.Matrix4x4.CreateFromQuaternion(localRotation.value) *
                                          Num.Matrix4x4.CreateTranslation(localPosition.ToNumerics()));
                return parent == null ? local : parent.localToWorldMatrix * local;
            }
        }

        public Matrix4x4 worldToLocalMatrix
        {
            get
            {
                Num.Matrix4x4.Invert(localToWorldMatrix.value, out Num.Matrix4x4 inverse);
                return new Matrix4x4(inverse);
            }
        }

        public Vector3 InverseTransformPoint(Vector3 point) => worldToLocalMatrix.MultiplyPoint3x4(point);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Attach(parent);
            if (worldPositionStays)
            {
                // The scale stays local.
                localPosition = parent.InverseTransformPoint(worldPosition);
                localRotation = Quaternion.Inverse(parent.rotation) * worldRotation;
            }

            gameObject.Wake();
        }

        internal void Attach(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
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

        internal Vector3(Num.Vector3 value) : this(value.X, value.Y, value.Z)
        {
        }

        public static Vector3 zero => new Vector3(0, 0, 0);

        public static Vector3 one => new Vector3(1, 1, 1);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);

        public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);

        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);

        internal Num.Vector3 ToNumerics() => new Num.Vector3(x, y, z);
    }

    /// <summary>A rotation; a * b applies b first, and Euler(0, 90, 0) turns +z onto +x.</summary>
    public struct Quaternion
    {
        internal readonly Num.Quaternion value;

        private Quaternion(Num.Quaternion value)
        {
            this.value = value;
        }

        public static Quaternion identity => new Quaternion(Num.Quaternion.Identity);

        /// <summary>Turns about z, then x, then y, in degrees.</summary>
        public static Quaternion Euler(float x, float y, float z) =>
            new Quaternion(Turn(Num.Vector3.UnitY, y) * Turn(Num.Vector3.UnitX, x) * Turn(Num.Vector3.UnitZ, z));

        public static Quaternion Inverse(Quaternion rotation) => new Quaternion(Num.Quaternion.Inverse(rotation.value));

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(a.value * b.value);

        public static Vector3 operator *(Quaternion rotation, Vector3 point) =>
            new Vector3(Num.Vector3.Transform(point.ToNumerics(), rotation.value));

        private static Num.Quaternion Turn(Num.Vector3 axis, float degrees) =>
            Num.Quaternion.CreateFromAxisAngle(axis, degrees * (float)Math.PI / 180);
    }

    /// <summary>A transform matrix; a * b applies b first.</summary>
    public struct Matrix4x4
    {
        // System.Numerics keeps the transpose: it multiplies row vectors from the left.
        internal readonly Num.Matrix4x4 value;

        internal Matrix4x4(Num.Matrix4x4 value)
        {
            this.value = value;
        }

        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b) => new Matrix4x4(b.value * a.value);

        public Vector3 MultiplyPoint3x4(Vector3 point) => new Vector3(Num.Vector3.Transform(point.ToNumerics(), value));
    }

    public struct Bounds
    {
        public Vector3 center;
        public Vector3 size;

        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            this.size = size;
        }

        public Vector3 extents => new Vector3(size.ToNumerics() / 2);

        public Vector3 min => center - extents;

        /// <summary>Grows the box until it holds the point.</summary>
        public void Encapsulate(Vector3 point)
        {
            Num.Vector3 low = Num.Vector3.Min(min.ToNumerics(), point.ToNumerics());
            Num.Vector3 high = Num.Vector3.Max((center + extents).ToNumerics(), point.ToNumerics());
            center = new Vector3((low + high) / 2);
            size = new Vector3(high - low);
        }
    }

    public static class Mathf
    {
        public static int RoundToInt(float value) => (int)Math.Round(value);
    }

    public struct Color
    {
        public float r, g, b;

        public Color(float r, float g, float b)
        {
            this.r = r;
            this.g = g;
            this.b = b;
        }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    /// <summary>A texture's size; its pixels are not kept.</summary>
    public class Texture2D : Object
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public int width { get; internal set; }

        public int height { get; internal set; }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        /// <summary>
        /// The rect and pivot are dropped, and the sprite keeps only its texture, unlike Unity,
        /// which keeps both as the sprite's rect and pivot.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture };
    }

    public class Mesh : Object
    {
        public Bounds bounds;
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
    }

    public class MeshRenderer : Renderer
    {
    }

    public class Collider : Component
    {
    }

    public class BoxCollider : Collider
    {
        public Vector3 size;
    }

    public class LODGroup : Component
    {
    }

    public enum LightType
    {
        Point
    }

    public enum LightShadows
    {
        None
    }

    public class Light : Behaviour
    {
        public LightType type;
        public Color color;
        public float range;
        public float intensity;
        public LightShadows shadows;
    }
}
