// Stand-in for the Unity engine (UnityEngine): a plain replacement with only what src/ and the other stand-ins call.
// Objects, a transform hierarchy, components, coroutines and a frame loop; Quaternion keeps Euler angles,
// and world positions compose parents' scale and z rotation (the UI's plane).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public enum KeyCode { None = 0, Backspace = 8, Delete = 127, Insert = 277, Home = 278, End = 279 }

public struct Vector2(float x, float y)
{
    public float x = x, y = y;
    public static Vector2 one => new(1, 1);
    public float magnitude => MathF.Sqrt(x * x + y * y);
    public static Vector2 operator *(Vector2 a, float d) => new(a.x * d, a.y * d);
    public static implicit operator Vector3(Vector2 v) => new(v.x, v.y, 0);
    public static implicit operator Vector2(Vector3 v) => new(v.x, v.y);
}

public struct Vector3(float x, float y, float z)
{
    public float x = x, y = y, z = z;
    public static Vector3 zero => new(0, 0, 0);
    public static Vector3 one => new(1, 1, 1);
    public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
    public static Vector3 operator /(Vector3 a, float d) => new(a.x / d, a.y / d, a.z / d);
    public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";

    // A critically damped spring over this frame's deltaTime
    public static Vector3 SmoothDamp(Vector3 current, Vector3 target, ref Vector3 currentVelocity, float smoothTime)
    {
        // Unity's SmoothDamp also clamps smoothTime to a small minimum, caps the speed and stops
        // at the target instead of overshooting; this stub does none of these, so a zero
        // smoothTime is not guarded.
        float omega = 2f / smoothTime, t = omega * Time.deltaTime;
        float exp = 1f / (1f + t + 0.48f * t * t + 0.235f * t * t * t);
        var change = current - target;
        var temp = (currentVelocity + change * omega) * Time.deltaTime;
        currentVelocity = (currentVelocity - temp * omega) * exp;
        return target + (change + temp) * exp;
    }
}

public struct Quaternion
{
    public Vector3 eulerAngles;
    public static Quaternion identity => default;
}

public struct Color(float r, float g, float b, float a = 1f)
{
    public float r = r, g = g, b = b, a = a;
    public static Color white => new(1f, 1f, 1f);
}

public struct Color32(byte r, byte g, byte b, byte a)
{
    public byte r = r, g = g, b = b, a = a;
    public static implicit operator Color(Color32 c) => new(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
}

public static class Mathf
{
    public static float Sin(float f) => MathF.Sin(f);
}

public static class Time
{
    public static double timeAsDouble { get; internal set; }
    public static float deltaTime { get; internal set; }
}

public class Object
{
    internal bool destroyed;
    public virtual string name { get; set; }

    public static implicit operator bool(Object o) => o is not null && !o.destroyed;

    public static T[] FindObjectsOfType<T>() where T : Object =>
        GameObject.All.Where(go => go.activeInHierarchy).SelectMany(go => go.components.OfType<T>()).ToArray();

    public static GameObject Instantiate(GameObject original, Transform parent = null)
    {
        var copy = Copy(original);
        copy.name = original.name + "(Clone)";
        copy.transform.SetParent(parent, false);
        return copy;
    }

    private static GameObject Copy(GameObject original)
    {
        var copy = new GameObject(original.name);
        copy.SetActive(original.activeSelf);
        copy.transform.localPosition = original.transform.localPosition;
        copy.transform.localScale = original.transform.localScale;
        copy.transform.localEulerAngles = original.transform.localEulerAngles;
        foreach (var component in original.components)
        {
            // Components are shallow copies. Unlike Unity, references that a component holds to
            // objects inside the copied hierarchy still point at the originals, and Awake is not
            // sent to the copies.
            var clone = component.Clone();
            clone.gameObject = copy;
            copy.components.Add(clone);
        }
        foreach (Transform child in original.transform) Copy(child.gameObject).transform.SetParent(copy.transform, false);
        return copy;
    }

    /// <summary>
    /// Destruction happens at once here, while Unity defers it to the end of the frame.
    /// </summary>
    public static void Destroy(Object obj)
    {
        if (obj is Component component)
        {
            component.gameObject.components.Remove(component);
            component.destroyed = true;
            (component as MonoBehaviour)?.Send("OnDestroy");
            return;
        }

        var go = (GameObject)obj;
        foreach (Transform child in go.transform) Destroy(child.gameObject);
        go.transform.SetParent(null, false);
        GameObject.All.Remove(go);
        go.destroyed = go.transform.destroyed = true;
        foreach (var c in go.components.ToArray()) Destroy(c);
    }
}

public class GameObject : Object
{
    internal static readonly List<GameObject> All = [];
    internal readonly List<Component> components = [];

    public GameObject(string name, params Type[] components)
    {
        this.name = name;
        transform = new RectTransform { gameObject = this };
        All.Add(this);
        foreach (var type in components) AddComponent(type);
    }

    public Transform transform { get; }
    public GameObject gameObject => this;
    public bool activeSelf { get; private set; } = true;
    public bool activeInHierarchy => activeSelf && (transform.parent?.gameObject.activeInHierarchy ?? true);
    /// <summary>
    /// Unlike Unity, no OnEnable or OnDisable message is sent.
    /// </summary>
    public void SetActive(bool value) => activeSelf = value;

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    public Component AddComponent(Type type)
    {
        var component = (Component)Activator.CreateInstance(type)!;
        component.gameObject = this;
        components.Add(component);
        (component as MonoBehaviour)?.Send("Awake");
        return component;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

    /// <summary>
    /// Inactive children are searched too, whereas Unity's default skips them.
    /// </summary>
    public T GetComponentInChildren<T>() => components.OfType<T>().Concat(transform.Cast<Transform>()
        .Select(child => child.gameObject.GetComponentInChildren<T>())).FirstOrDefault(c => c != null);
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public override string name { get => gameObject.name; set => gameObject.name = value; }
    public T GetComponent<T>() => gameObject.GetComponent<T>();
    internal virtual Component Clone() => (Component)MemberwiseClone();
}

public class Transform : Component, IEnumerable
{
    private readonly List<Transform> _children = [];
    private Transform _parent;
    public Vector3 localPosition;
    public Vector3 localScale = Vector3.one;
    private Vector3 _localEuler;

    public Transform parent => _parent;
    public Transform GetChild(int index) => _children[index];
    /// <summary>
    /// Only a direct child with exactly this name matches; Unity's Find also accepts a
    /// slash-separated path.
    /// </summary>
    public Transform Find(string n) => _children.FirstOrDefault(c => c.name == n);
    public IEnumerator GetEnumerator() => _children.ToArray().GetEnumerator();
    public void SetAsFirstSibling() => Move(0);
    public void SetAsLastSibling() => Move(_parent?._children.Count - 1 ?? 0);

    private void Move(int index)
    {
        if (_parent == null) return;
        _parent._children.Remove(this);
        _parent._children.Insert(index, this);
    }

    public void SetParent(Transform p, bool worldPositionStays = true)
    {
        Vector3 pos = position, euler = WorldEuler, scale = lossyScale;
        _parent?._children.Remove(this);
        _parent = p;
        p?._children.Add(this);
        if (!worldPositionStays) return;
        position = pos;
        eulerAngles = euler;
        var ps = p?.lossyScale ?? Vector3.one;
        localScale = new Vector3(scale.x / ps.x, scale.y / ps.y, scale.z / ps.z);
    }

    public Vector3 lossyScale
    {
        get
        {
            var ps = _parent?.lossyScale ?? Vector3.one;
            return new Vector3(ps.x * localScale.x, ps.y * localScale.y, ps.z * localScale.z);
        }
    }

    private Vector3 WorldEuler => (_parent?.WorldEuler ?? Vector3.zero) + _localEuler;
    public Vector3 localEulerAngles { get => Normalized(_localEuler); set => _localEuler = value; }
    public Vector3 eulerAngles { get => Normalized(WorldEuler); set => _localEuler = value - (_parent?.WorldEuler ?? Vector3.zero); }
    public Quaternion rotation { get => new() { eulerAngles = eulerAngles }; set => eulerAngles = value.eulerAngles; }

    public Vector3 position
    {
        get => _parent == null ? localPosition : _parent.position + _parent.Rotate(Scale(_parent.lossyScale, localPosition), 1);
        set
        {
            if (_parent == null) { localPosition = value; return; }
            var s = _parent.lossyScale;
            localPosition = Scale(new Vector3(1 / s.x, 1 / s.y, 1 / s.z), _parent.Rotate(value - _parent.position, -1));
        }
    }

    private static Vector3 Scale(Vector3 a, Vector3 b) => new(a.x * b.x, a.y * b.y, a.z * b.z);

    private Vector3 Rotate(Vector3 v, int sign)
    {
        var a = sign * WorldEuler.z * MathF.PI / 180;
        return new Vector3(v.x * MathF.Cos(a) - v.y * MathF.Sin(a), v.x * MathF.Sin(a) + v.y * MathF.Cos(a), v.z);
    }

    private static Vector3 Normalized(Vector3 e) => new(Degrees(e.x), Degrees(e.y), Degrees(e.z));
    private static float Degrees(float a) => (a % 360 + 360) % 360;
}

public class RectTransform : Transform;

public class Behaviour : Component
{
    public bool enabled { get; set; } = true;
}

public class Coroutine
{
    internal IEnumerator routine;
    internal MonoBehaviour owner;
    internal double resumeAt;
}

public class WaitForSeconds(float seconds)
{
    internal readonly float seconds = seconds;
}

public class MonoBehaviour : Behaviour
{
    internal static readonly List<Coroutine> Running = [];

    public Coroutine StartCoroutine(IEnumerator routine)
    {
        var coroutine = new Coroutine { routine = routine, owner = this };
        Running.Add(coroutine);
        Resume(coroutine);
        return coroutine;
    }

    internal static void Resume(Coroutine c)
    {
        // A coroutine started during an Update gets a resume time equal to the current time, so
        // Engine.Frame resumes it in that same frame, where Unity waits for the next one. Any
        // other yielded value, such as a nested coroutine, counts as no wait.
        if (!c.routine.MoveNext()) Running.Remove(c);
        else c.resumeAt = Time.timeAsDouble + (c.routine.Current is WaitForSeconds w ? w.seconds : 0);
    }

    // Calls a Unity message (Awake, Update, OnDestroy) by name; an exception is logged, as Unity does
    internal void Send(string message)
    {
        try
        {
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(this, null);
        }
        catch (TargetInvocationException e)
        {
            Console.Error.WriteLine(e.InnerException);
        }
    }
}

public class Camera : Behaviour
{
    /// <summary>
    /// Unity's Camera.current is the camera that is rendering at the moment; here it is the camera
    /// constructed last.
    /// </summary>
    public Camera() => current = this;
    public static Camera current { get; private set; }
}

public class Texture2D : Object;

public class Sprite : Object
{
    public Texture2D texture { get; set; }
}

public class Material
{
    public Texture2D mainTexture;
    public Vector2 mainTextureScale, mainTextureOffset;
}

public class MeshRenderer : Component
{
    public Material material = new();
}

// Stand-in only: the engine's player loop, which stubs/Game runs once a frame
public static class Engine
{
    public static void Frame(float deltaTime)
    {
        Time.deltaTime = deltaTime;
        Time.timeAsDouble += deltaTime;

        // Start is never sent, unlike Unity, which calls it before a behaviour's first Update.
        foreach (var behaviour in GameObject.All.Where(go => go.activeInHierarchy).SelectMany(go => go.components.OfType<MonoBehaviour>()).ToList())
            if (behaviour && behaviour.enabled) behaviour.Send("Update");

        // Only a destroyed owner ends a coroutine here; Unity also stops them when the owner's
        // GameObject is deactivated.
        foreach (var c in MonoBehaviour.Running.ToList())
            if (!c.owner) MonoBehaviour.Running.Remove(c);
            else if (Time.timeAsDouble >= c.resumeAt) MonoBehaviour.Resume(c);
    }
}
