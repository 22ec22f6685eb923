// Stand-in for the Unity engine, which cannot run here. It holds only the members that the game's
// scripts call, and the few that the example and the tests use to build a scene, under Unity's
// names. It does the engine's part in plain C#: a transform hierarchy (no scale), box colliders
// for ray and line casts, a ground plane at y = 0 for the character controller, and one frame of
// the player loop in Engine.RunFrame. Sound, animation and drawing are not played, only timed or
// recorded.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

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

    public static Vector3 zero => new Vector3(0, 0, 0);
    public static Vector3 forward => new Vector3(0, 0, 1);

    public float magnitude => (float)Math.Sqrt(Dot(this, this));
    public Vector3 normalized => magnitude > 1e-6f ? this / magnitude : zero;

    public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
    public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);

    // The direction turns along the arc from a to b while the length changes linearly.
    public static Vector3 Slerp(Vector3 a, Vector3 b, float t)
    {
        t = Math.Clamp(t, 0, 1);
        float ma = a.magnitude, mb = b.magnitude;
        float angle = ma * mb < 1e-9f ? 0 : (float)Math.Acos(Math.Clamp(Dot(a, b) / (ma * mb), -1, 1));
        if (angle < 1e-4f || angle > Math.PI - 1e-4f)
            return a + (b - a) * t;
        float s = (float)Math.Sin(angle);
        Vector3 direction = a.normalized * ((float)Math.Sin((1 - t) * angle) / s) + b.normalized * ((float)Math.Sin(t * angle) / s);
        return direction * (ma + (mb - ma) * t);
    }

    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);

    public override string ToString() => FormattableString.Invariant($"({x:F2}, {y:F2}, {z:F2})");
}

public struct Quaternion
{
    public float x;
    public float y;
    public float z;
    public float w;

    public Quaternion(float x, float y, float z, float w)
    {
        this.x = x;
        this.y = y;
        this.z = z;
        this.w = w;
    }

    public static Quaternion identity => new Quaternion(0, 0, 0, 1);

    public Quaternion normalized
    {
        get
        {
            float m = (float)Math.Sqrt(x * x + y * y + z * z + w * w);
            return m > 1e-6f ? new Quaternion(x / m, y / m, z / m, w / m) : identity;
        }
    }

    public static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

    public static Quaternion operator *(Quaternion a, Quaternion b)
    {
        return new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
    }

    public static Vector3 operator *(Quaternion q, Vector3 v)
    {
        Vector3 u = new Vector3(q.x, q.y, q.z);
        Vector3 t = Vector3.Cross(u, v) * 2;
        return v + t * q.w + Vector3.Cross(u, t);
    }

    // Turns about y toward the direction, then tilts about x to it: forward follows it, up stays up.
    public static Quaternion LookRotation(Vector3 forward)
    {
        Vector3 f = forward.normalized;
        double yaw = Math.Atan2(f.x, f.z) / 2, pitch = -Math.Asin(Math.Clamp(f.y, -1, 1)) / 2;
        return new Quaternion(0, (float)Math.Sin(yaw), 0, (float)Math.Cos(yaw)) * new Quaternion((float)Math.Sin(pitch), 0, 0, (float)Math.Cos(pitch));
    }

    public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
    {
        t = Math.Clamp(t, 0, 1);
        a = a.normalized;
        b = b.normalized;
        float dot = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
        if (dot < 0)
        {
            b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
            dot = -dot;
        }
        float wa = 1 - t, wb = t;
        if (dot < 0.9995f)
        {
            float angle = (float)Math.Acos(dot), s = (float)Math.Sin(angle);
            wa = (float)Math.Sin((1 - t) * angle) / s;
            wb = (float)Math.Sin(t * angle) / s;
        }
        return new Quaternion(a.x * wa + b.x * wb, a.y * wa + b.y * wb, a.z * wa + b.z * wb, a.w * wa + b.w * wb).normalized;
    }

    public override string ToString() => FormattableString.Invariant($"({x:F2}, {y:F2}, {z:F2}, {w:F2})");
}

public struct Ray
{
    public Vector3 origin;
    public Vector3 direction;

    public Ray(Vector3 origin, Vector3 direction)
    {
        this.origin = origin;
        this.direction = direction.normalized;
    }
}

public struct RaycastHit
{
    public Transform transform;
    public Vector3 point;
    public float distance;
}

public class Object
{
    public string name;
    private bool destroyed;

    public static implicit operator bool(Object o) => o != null && !o.destroyed;

    /// <summary>
    /// Unity defers destruction to the end of the frame; this stub removes the object or component
    /// at once.
    /// </summary>
    public static void Destroy(Object obj)
    {
        if (!obj)
            return;
        obj.destroyed = true;
        if (obj is Component component)
            component.gameObject.components.Remove(component);
        if (obj is not GameObject gameObject)
            return;
        gameObject.transform.parent?.children.Remove(gameObject.transform);
        foreach (GameObject g in gameObject.Tree())
        {
            g.destroyed = true;
            Engine.objects.Remove(g);
            foreach (Component c in g.components)
                c.destroyed = true;
        }
    }

    /// <summary>
    /// Unity also clones a component original and returns the clone's matching component. This stub
    /// only works on a GameObject original.
    /// </summary>
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
    {
        GameObject copy = (original as GameObject).Copy(null);
        copy.transform.position = position;
        copy.transform.rotation = rotation;
        return copy as T;
    }
}

public class GameObject : Object
{
    public string tag = "Untagged";
    internal readonly List<Component> components = new List<Component>();
    private bool activeSelf = true;

    public GameObject(string name)
    {
        this.name = name;
        AddComponent<Transform>();
        Engine.objects.Add(this);
    }

    public Transform transform => (Transform)components[0];

    public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

    /// <summary>
    /// Unity sends OnEnable and OnDisable when the active state changes; this stub only stores the
    /// flag.
    /// </summary>
    public void SetActive(bool value)
    {
        activeSelf = value;
    }

    /// <summary>
    /// Unity runs Awake, and OnEnable when active, as the component is added; this stub calls
    /// nothing.
    /// </summary>
    public T AddComponent<T>() where T : Component, new()
    {
        T component = new T();
        component.gameObject = this;
        components.Add(component);
        return component;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

    public static GameObject Find(string name) => Engine.objects.FirstOrDefault(g => g.name == name && g.activeInHierarchy);

    internal List<GameObject> Tree()
    {
        List<GameObject> tree = new List<GameObject> { this };
        foreach (Transform child in transform.children)
            tree.AddRange(child.gameObject.Tree());
        return tree;
    }

    internal GameObject Copy(Transform parent)
    {
        GameObject copy = new GameObject(parent == null ? name + "(Clone)" : name);
        copy.tag = tag;
        copy.activeSelf = activeSelf;
        copy.transform.parent = parent;
        copy.transform.localPosition = transform.localPosition;
        copy.transform.localRotation = transform.localRotation;
        foreach (Component c in components.Skip(1))
            copy.components.Add(c.CopyTo(copy));
        foreach (Transform child in transform.children)
            child.gameObject.Copy(copy.transform);
        return copy;
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public string tag => gameObject.tag;

    public T GetComponent<T>() => gameObject.GetComponent<T>();

    internal Component CopyTo(GameObject owner)
    {
        // Unity's Instantiate repoints references inside the cloned hierarchy to the clones.
        // MemberwiseClone here leaves them pointing at the original's objects.
        Component copy = (Component)MemberwiseClone();
        copy.gameObject = owner;
        return copy;
    }
}

public class Behaviour : Component
{
    /// <summary>
    /// A plain field here, so switching it sends no OnEnable or OnDisable as Unity's property does.
    /// </summary>
    public bool enabled = true;
}

public class MonoBehaviour : Behaviour
{
    public Coroutine StartCoroutine(IEnumerator routine)
    {
        Coroutine coroutine = new Coroutine { owner = this, routine = routine };
        Engine.coroutines.Add(coroutine);
        coroutine.Step();
        return coroutine;
    }

    public void StopCoroutine(IEnumerator routine)
    {
        Engine.coroutines.RemoveAll(c => c.routine == routine);
    }
}

public sealed class Coroutine
{
    internal MonoBehaviour owner;
    internal IEnumerator routine;
    internal float resumeAt;

    internal void Step()
    {
        // Unity stops a behaviour's coroutines when its object is deactivated. Here only a
        // destroyed owner ends them.
        if (!owner || !routine.MoveNext())
        {
            Engine.coroutines.Remove(this);
            return;
        }
        resumeAt = Time.time + (routine.Current is WaitForSeconds wait ? wait.seconds : 0);
    }
}

public class WaitForSeconds
{
    internal readonly float seconds;

    public WaitForSeconds(float seconds)
    {
        this.seconds = seconds;
    }
}

public class Transform : Component
{
    public Vector3 localPosition;
    private Quaternion localRot = Quaternion.identity;
    private Transform parentTransform;
    internal readonly List<Transform> children = new List<Transform>();

    // Kept normalised, as Unity does with the rotations it is given.
    public Quaternion localRotation
    {
        get { return localRot; }
        set { localRot = value.normalized; }
    }

    // A new parent keeps the world position and rotation.
    public Transform parent
    {
        get { return parentTransform; }
        set
        {
            Vector3 p = position;
            Quaternion r = rotation;
            parentTransform?.children.Remove(this);
            parentTransform = value;
            value?.children.Add(this);
            position = p;
            rotation = r;
        }
    }

    public Transform root => parentTransform == null ? this : parentTransform.root;

    public Vector3 position
    {
        get { return parentTransform == null ? localPosition : parentTransform.position + parentTransform.rotation * localPosition; }
        set { localPosition = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * (value - parentTransform.position); }
    }

    public Quaternion rotation
    {
        get { return parentTransform == null ? localRot : parentTransform.rotation * localRot; }
        set { localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
    }

    public Vector3 forward => rotation * Vector3.forward;

    public Transform GetChild(int index) => children[index];

    /// <summary>
    /// Unity's Find also accepts a slash-separated path; this stub matches a single name among the
    /// direct children only.
    /// </summary>
    public Transform FindChild(string name) => children.FirstOrDefault(c => c.gameObject.name == name);

    public Vector3 TransformDirection(Vector3 direction) => rotation * direction;

    public void LookAt(Vector3 worldPosition)
    {
        rotation = Quaternion.LookRotation(worldPosition - position);
    }
}

public static class Physics
{
    public static bool Raycast(Ray ray, out RaycastHit hitInfo) => Cast(ray.origin, ray.direction, float.PositiveInfinity, out hitInfo);

    public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo) => Raycast(new Ray(origin, direction), out hitInfo);

    public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo) => Cast(start, (end - start).normalized, (end - start).magnitude, out hitInfo);

    // The nearest enabled box that the ray enters within maxDistance; as in Unity, a box that
    // holds the origin is not hit.
    static bool Cast(Vector3 origin, Vector3 direction, float maxDistance, out RaycastHit hitInfo)
    {
        hitInfo = new RaycastHit { distance = maxDistance };
        foreach (GameObject g in Engine.objects)
        {
            BoxCollider box = g.GetComponent<BoxCollider>();
            if (box == null || !box.enabled || !g.activeInHierarchy)
                continue;
            Quaternion inverse = Quaternion.Inverse(g.transform.rotation);
            Vector3 o = inverse * (origin - g.transform.position) - box.center, d = inverse * direction;
            float[] os = { o.x, o.y, o.z }, ds = { d.x, d.y, d.z }, half = { box.size.x / 2, box.size.y / 2, box.size.z / 2 };
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(ds[i]) < 1e-9f)
                {
                    if (Math.Abs(os[i]) > half[i])
                        exit = -1;
                    continue;
                }
                float t1 = (-half[i] - os[i]) / ds[i], t2 = (half[i] - os[i]) / ds[i];
                enter = Math.Max(enter, Math.Min(t1, t2));
                exit = Math.Min(exit, Math.Max(t1, t2));
            }
            if (enter < 0 || enter > exit || enter > hitInfo.distance)
                continue;
            hitInfo.transform = g.transform;
            hitInfo.distance = enter;
            hitInfo.point = origin + direction * enter;
        }
        return hitInfo.transform != null;
    }
}

public static class Random
{
    private static readonly System.Random source = new System.Random();

    public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)source.NextDouble() * (maxInclusive - minInclusive);

    public static Vector3 insideUnitSphere
    {
        get
        {
            Vector3 v;
            do
                v = new Vector3(Range(-1, 1), Range(-1, 1), Range(-1, 1));
            while (v.magnitude > 1);
            return v;
        }
    }
}

public static class Time
{
    public static float deltaTime { get; internal set; }
    public static float time { get; internal set; }
}

public static class Application
{
    /// <summary>
    /// Read-only in Unity; a settable field in this stub, so the host can switch edit mode on and
    /// off.
    /// </summary>
    public static bool isPlaying = true;
}

// Axis and button values as the host sets them; a button is down while its value is not 0.
public static class Input
{
    public static readonly Dictionary<string, float> values = new Dictionary<string, float>();

    /// <summary>
    /// Unity throws for an axis that is not set up and smooths keyboard axes. This stub gives 0 for
    /// an unknown name and returns the set value at once.
    /// </summary>
    public static float GetAxis(string axisName) => values.GetValueOrDefault(axisName);

    public static bool GetButton(string buttonName) => GetAxis(buttonName) != 0;
}

// Moves its transform; the ground is the plane y = 0, where it stops and is grounded.
public class CharacterController : Component
{
    public bool isGrounded { get; private set; }

    public void Move(Vector3 motion)
    {
        Vector3 p = transform.position + motion;
        isGrounded = p.y <= 0;
        p.y = Math.Max(p.y, 0);
        transform.position = p;
    }
}

public class Rigidbody : Component
{
}

public class BoxCollider : Component
{
    public bool enabled = true;
    public Vector3 center;
    public Vector3 size = new Vector3(1, 1, 1);
}

public enum AudioRolloffMode
{
    Logarithmic,
    Linear,
    Custom
}

public class AudioClip : Object
{
    public float length;
}

// Plays nothing: it is playing for the clip's length after PlayOneShot.
public class AudioSource : Behaviour
{
    public float minDistance = 1;
    public float maxDistance = 500;
    public AudioRolloffMode rolloffMode;
    private float playingUntil;

    public bool isPlaying => Time.time < playingUntil;

    public void PlayOneShot(AudioClip clip)
    {
        if (clip)
            playingUntil = Math.Max(playingUntil, Time.time + clip.length);
    }
}

public class AudioLowPassFilter : Behaviour
{
}

// There is no animation system here: playing a state does nothing.
public class Animator : Behaviour
{
    public void Play(string stateName)
    {
    }

    public void Rebind()
    {
    }
}

public class Mesh : Object
{
}

public class MeshFilter : Component
{
    public Mesh sharedMesh;
}

public class Sprite : Object
{
}

// Assets by path, as the host registered them. A GameObject registered here leaves the scene, as a
// prefab is no scene object.
public static class Resources
{
    internal static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

    public static void Add(string path, Object asset)
    {
        assets[path] = asset;
        if (asset is GameObject g)
            Engine.objects.RemoveAll(g.Tree().Contains);
    }

    public static Object Load(string path) => assets.GetValueOrDefault(path);
}

// There is no renderer here: the frame's drawings are recorded.
public static class Gizmos
{
    public static readonly List<(Mesh mesh, Vector3 position, Quaternion rotation)> drawn = new List<(Mesh, Vector3, Quaternion)>();

    public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation)
    {
        drawn.Add((mesh, position, rotation));
    }
}

public sealed class ExecuteInEditMode : Attribute
{
}

public sealed class HideInInspector : Attribute
{
}

public sealed class HeaderAttribute : Attribute
{
    public HeaderAttribute(string header)
    {
    }
}

public sealed class RangeAttribute : Attribute
{
    public RangeAttribute(float min, float max)
    {
    }
}

// The host's side of the engine: the scene, and one frame of the player loop.
public static class Engine
{
    public static readonly List<GameObject> objects = new List<GameObject>();
    internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
    private static readonly HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();

    // Time advances; Start runs once before a behaviour's first update; FixedUpdate and Update run
    // for enabled behaviours on active objects (while not playing, only for ExecuteInEditMode
    // ones); coroutines whose wait is over resume; OnDrawGizmos draws.
    public static void RunFrame(float deltaTime)
    {
        Time.deltaTime = deltaTime;
        Time.time += deltaTime;
        Gizmos.drawn.Clear();
        foreach (MonoBehaviour b in Running())
            if (started.Add(b))
                Send(b, "Start");
        // Unity runs FixedUpdate on its own fixed step, zero or several times in a frame; this
        // stub runs it once per frame.
        foreach (MonoBehaviour b in Running())
            Send(b, "FixedUpdate");
        foreach (MonoBehaviour b in Running())
            Send(b, "Update");
        foreach (Coroutine c in coroutines.ToList())
            if (coroutines.Contains(c) && Time.time + 1e-4f >= c.resumeAt)
                c.Step();
        foreach (MonoBehaviour b in Behaviours())
            Send(b, "OnDrawGizmos");
    }

    // Empties the scene and starts time, input and assets afresh.
    public static void Reset()
    {
        objects.Clear();
        coroutines.Clear();
        started.Clear();
        Resources.assets.Clear();
        Input.values.Clear();
        Time.time = 0;
        Application.isPlaying = true;
    }

    internal static void Send(Component target, string message, params object[] args)
    {
        MethodInfo method = target.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        method?.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
    }

    static List<MonoBehaviour> Behaviours() => objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();

    static IEnumerable<MonoBehaviour> Running() => Behaviours().Where(b => b.enabled && (Application.isPlaying || b.GetType().IsDefined(typeof(ExecuteInEditMode), true)));
}
