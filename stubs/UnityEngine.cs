// Plain stand-in for Unity's UnityEngine: only the members that Hunting and the stand-in game call,
// plus what a host needs to run frames. There is no engine, no rendering and no physics here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    // Every object that is alive, as Resources.FindObjectsOfTypeAll sees them.
    internal static readonly List<Object> s_loaded = new();
    internal bool m_destroyed;

    public string name { get; set; } = "";

    public Object() => s_loaded.Add(this);

    /// <summary>False for null and for a destroyed object, as in Unity.</summary>
    public static implicit operator bool(Object? obj) => obj != null && !obj.m_destroyed;

    /// <summary>
    /// Copies the whole GameObject of the original (a GameObject or one of its components) with all
    /// its components, wakes the copy and returns the copy's counterpart of the original.
    /// </summary>
    public static T Instantiate<T>(T original, Transform? parent = null) where T : Object
    {
        GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
        GameObject copy = new(source.name + "(Clone)");
        copy.SetActive(false);
        copy.transform.position = source.transform.position;
        copy.transform.parent = parent;
        foreach (Component component in source.m_components)
            copy.Attach(component.Clone());
        copy.SetActive(true);
        return original is GameObject ? (T)(Object)copy : (T)(Object)copy.m_components[source.m_components.IndexOf((Component)(Object)original)];
    }

    /// <summary>Destroys at once; a GameObject takes its components with it, each told OnDestroy.</summary>
    public static void Destroy(Object obj)
    {
        if (obj is GameObject gameObject)
            foreach (Component component in gameObject.m_components.ToList())
                Destroy(component);
        if (obj is Component { m_destroyed: false } destroyed)
        {
            destroyed.gameObject.m_components.Remove(destroyed);
            if (destroyed is MonoBehaviour { m_awake: true } behaviour)
                behaviour.Send("OnDestroy");
        }
        obj.m_destroyed = true;
        s_loaded.Remove(obj);
    }
}

public class GameObject : Object
{
    internal readonly List<Component> m_components = new();

    public GameObject(string name = "") => this.name = name;

    public Transform transform { get; } = new();

    /// <summary>An inactive GameObject, such as a prefab, wakes its components only when activated.</summary>
    public bool activeSelf { get; private set; } = true;

    public void SetActive(bool value)
    {
        activeSelf = value;
        if (value)
            foreach (Component component in m_components.ToList())
                component.Wake();
    }

    public Component AddComponent(Type type)
    {
        Component component = (Component)Activator.CreateInstance(type)!;
        Attach(component);
        return component;
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    /// <summary>The first component of this type, or one that implements this interface.</summary>
    public T? GetComponent<T>() => m_components.OfType<T>().FirstOrDefault();

    internal void Attach(Component component)
    {
        component.gameObject = this;
        m_components.Add(component);
        if (activeSelf)
            component.Wake();
    }
}

public class Component : Object
{
    internal bool m_awake;

    public GameObject gameObject { get; internal set; } = null!;

    public Transform transform => gameObject.transform;

    public T? GetComponent<T>() => gameObject.GetComponent<T>();

    internal virtual Component Clone()
    {
        Component copy = (Component)MemberwiseClone();
        copy.m_awake = false;
        s_loaded.Add(copy);
        return copy;
    }

    internal void Wake()
    {
        if (m_awake) return;
        m_awake = true;
        (this as MonoBehaviour)?.Send("Awake");
    }
}

/// <summary>
/// Unity calls Awake, Update and OnDestroy by name, private ones too. Here Awake runs when the
/// behaviour wakes, OnDestroy when it is destroyed, and Update on each RunFrame.
/// </summary>
public class MonoBehaviour : Component
{
    internal void Send(string message)
    {
        for (Type? type = GetType(); type != null; type = type.BaseType)
        {
            MethodInfo? method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
            if (method == null) continue;
            method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
            return;
        }
    }

    /// <summary>The host's call: one frame, Update on every awake behaviour that is still alive.</summary>
    public static void RunFrame()
    {
        foreach (MonoBehaviour behaviour in s_loaded.OfType<MonoBehaviour>().Where(behaviour => behaviour.m_awake).ToList())
            if (behaviour)
                behaviour.Send("Update");
    }
}

public class Transform
{
    public Vector3 position;
    public Transform? parent;
}

public class RectTransform : Transform
{
    public Vector2 anchoredPosition;
}

public class Sprite : Object;

public class Collider : Component;

public struct Vector2(float x, float y)
{
    public float x = x;
    public float y = y;
}

public struct Vector3(float x, float y, float z)
{
    public float x = x;
    public float y = y;
    public float z = z;

    public float magnitude => MathF.Sqrt(x * x + y * y + z * z);

    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);

    public override string ToString() => $"({x:0.#}, {y:0.#}, {z:0.#})";
}

public struct Color(float r, float g, float b, float a)
{
    public float r = r, g = g, b = b, a = a;

    public static Color white => new(1f, 1f, 1f, 1f);
}

public static class Mathf
{
    public static int Abs(int value) => Math.Abs(value);
    public static int Max(int a, int b) => Math.Max(a, b);
    public static float Pow(float f, float p) => MathF.Pow(f, p);
    public static int FloorToInt(float f) => (int)MathF.Floor(f);
}

public static class Random
{
    private static readonly System.Random s_random = new();

    public static float value => (float)s_random.NextDouble();

    /// <summary>As in Unity, the int maximum is exclusive, unless it is not above the minimum.</summary>
    public static int Range(int minInclusive, int maxExclusive) => maxExclusive <= minInclusive ? minInclusive : s_random.Next(minInclusive, maxExclusive);

    public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;
}

public static class Resources
{
    public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.s_loaded.OfType<T>().ToArray();
}

public class GUILayoutOption;

/// <summary>No window is drawn; a host plays the user by setting what is typed next.</summary>
public static class GUILayout
{
    public static string? typedText;

    public static string TextArea(string text, params GUILayoutOption[] options)
    {
        string result = typedText ?? text;
        typedText = null;
        return result;
    }

    public static GUILayoutOption ExpandWidth(bool expand) => new();
    public static GUILayoutOption ExpandHeight(bool expand) => new();
}
