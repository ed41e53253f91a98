// Stand-in for the Unity engine (UnityEngine): objects, components and settings that only hold
// values, with Unity's math; nothing is rendered. The host (example/) runs the frames.
using System.Globalization;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    private static int nextId;
    private readonly int id = ++nextId;
    public virtual string name { get; set; } = "";
    public int GetInstanceID() => id;

    public static T[] FindObjectsOfType<T>() where T : Object =>
        GameObject.live.SelectMany(g => g.components).OfType<T>().ToArray();

    /// <summary>
    /// A GameObject leaves the list of found objects at once and a component is not removed at all;
    /// Unity destroys either kind at the end of the frame.
    /// </summary>
    public static void Destroy(Object obj)
    {
        if (obj is GameObject g) GameObject.live.Remove(g);
    }
}

public sealed class GameObject : Object
{
    internal static readonly List<GameObject> live = new();
    internal readonly List<Component> components = new();
    public Transform transform { get; }

    public GameObject(string name)
    {
        this.name = name;
        live.Add(this);
        // Every object gets a RectTransform here; Unity gives a plain Transform, replaced by a
        // RectTransform only when a UI component needs one.
        transform = AddComponent<RectTransform>();
    }

    public T AddComponent<T>() where T : Component, new()
    {
        var component = new T { gameObject = this };
        components.Add(component);
        Send(component, "Awake");
        return component;
    }

    public T? GetComponent<T>() => components.OfType<T>().FirstOrDefault();

    /// <summary>
    /// A method that no component has is skipped silently here, whereas Unity's SendMessage logs an
    /// error when nothing receives it.
    /// </summary>
    public void SendMessage(string methodName)
    {
        foreach (var component in components.ToArray()) Send(component, methodName);
    }

    private static void Send(Component component, string methodName) =>
        component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            ?.Invoke(component, BindingFlags.DoNotWrapExceptions, null, null, null);
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; } = null!;
    public Transform transform => gameObject.transform;
    public override string name { get => gameObject.name; set => gameObject.name = value; }
    public T? GetComponent<T>() => gameObject.GetComponent<T>();
}

public class Behaviour : Component { }

public class MonoBehaviour : Behaviour { }

public class Transform : Component
{
    public Transform? parent;
    public Vector3 position;
    public Vector3 localScale = Vector3.one;
    public Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);
}

public sealed class RectTransform : Transform
{
    public Vector2 anchorMin = new(0.5f, 0.5f), anchorMax = new(0.5f, 0.5f), pivot = new(0.5f, 0.5f);
    public Vector2 sizeDelta, anchoredPosition;

    public Rect rect
    {
        get
        {
            float w = sizeDelta.x, h = sizeDelta.y;
            if (parent is RectTransform p)
            {
                var size = p.rect;
                w += size.width * (anchorMax.x - anchorMin.x);
                h += size.height * (anchorMax.y - anchorMin.y);
            }
            return new Rect(-pivot.x * w, -pivot.y * h, w, h);
        }
    }

    public void GetWorldCorners(Vector3[] fourCornersArray)
    {
        var r = rect;
        var s = lossyScale;
        Vector3 Corner(float x, float y) => position + new Vector3(s.x * x, s.y * y, 0f);
        fourCornersArray[0] = Corner(r.x, r.y);
        fourCornersArray[1] = Corner(r.x, r.y + r.height);
        fourCornersArray[2] = Corner(r.x + r.width, r.y + r.height);
        fourCornersArray[3] = Corner(r.x + r.width, r.y);
    }
}

public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

public sealed class Canvas : Behaviour
{
    public RenderMode renderMode;
    public float scaleFactor = 1f;

    public Canvas rootCanvas
    {
        get
        {
            var root = this;
            for (var t = transform.parent; t != null; t = t.parent)
                if (t.GetComponent<Canvas>() is { } canvas) root = canvas;
            return root;
        }
    }
}

public sealed class Camera : Behaviour
{
    public float aspect = 16f / 9f, fieldOfView = 60f;
    public RenderTexture? targetTexture;
    /// <summary>
    /// Returns any camera here; Unity returns the first enabled camera tagged MainCamera.
    /// </summary>
    public static Camera? main => FindObjectsOfType<Camera>().FirstOrDefault();
}

public class Texture : Object
{
    public static int globalAnisotropicMin = 1, globalAnisotropicMax = 16;

    public static void SetGlobalAnisotropicFilteringLimits(int forcedMin, int globalMax)
    {
        globalAnisotropicMin = forcedMin;
        globalAnisotropicMax = globalMax;
    }
}

public sealed class RenderTexture(int width, int height, int depth) : Texture
{
    public int width = width, height = height, depth = depth, antiAliasing = 1;

    // No GPU memory behind it: nothing to free.
    public void Release() { }
}

public enum AnisotropicFiltering { Disable, Enable, ForceEnable }

public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

public static class QualitySettings
{
    public static AnisotropicFiltering anisotropicFiltering = AnisotropicFiltering.Enable;
    public static int vSyncCount = 1;
}

public static class Application
{
    public static int targetFrameRate = -1;
}

public static class Screen
{
    public static int width, height;
    public static FullScreenMode fullScreenMode;

    /// <summary>
    /// Width and height change at once here; Unity applies a new resolution at the end of the
    /// frame.
    /// </summary>
    public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
    {
        Screen.width = width;
        Screen.height = height;
        fullScreenMode = fullscreenMode;
    }
}

public static class Time
{
    public static float unscaledTime, unscaledDeltaTime;
}

public enum KeyCode
{
    None = 0, Escape = 27,
    F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
}

public static class Input
{
    public static readonly HashSet<KeyCode> keysDown = new();
    public static Vector3 mousePosition;
    public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
}

public static class Mathf
{
    public static bool Approximately(float a, float b) =>
        Math.Abs(b - a) < Math.Max(1e-6f * Math.Max(Math.Abs(a), Math.Abs(b)), float.Epsilon * 8f);

    public static float Clamp01(float value) => Math.Clamp(value, 0f, 1f);
    public static int Clamp(int value, int min, int max) => Math.Clamp(value, min, max);
    public static float Round(float f) => MathF.Round(f);
    public static int RoundToInt(float f) => (int)MathF.Round(f);
    public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
}

public struct Vector2(float x, float y)
{
    public float x = x, y = y;
    public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2})", x, y);
}

public struct Vector3(float x, float y, float z)
{
    public float x = x, y = y, z = z;
    public static Vector3 one => new(1f, 1f, 1f);
    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
    public static Vector3 Scale(Vector3 a, Vector3 b) => new(a.x * b.x, a.y * b.y, a.z * b.z);

    public static float Distance(Vector3 a, Vector3 b)
    {
        var d = a - b;
        return MathF.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z);
    }

    public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
}

public struct Vector4(float x, float y, float z, float w)
{
    public float x = x, y = y, z = z, w = w;
    public float sqrMagnitude => x * x + y * y + z * z + w * w;
    public static Vector4 operator -(Vector4 a, Vector4 b) => new(a.x - b.x, a.y - b.y, a.z - b.z, a.w - b.w);

    public static Vector4 Lerp(Vector4 a, Vector4 b, float t)
    {
        t = Mathf.Clamp01(t);
        return new(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t, a.w + (b.w - a.w) * t);
    }

    public override string ToString() =>
        string.Format(CultureInfo.InvariantCulture, "({0:F3}, {1:F3}, {2:F3}, {3:F3})", x, y, z, w);
}

public struct Color(float r, float g, float b, float a = 1f)
{
    public float r = r, g = g, b = b, a = a;
    public static Color black => new(0f, 0f, 0f);
}

public struct Rect(float x, float y, float width, float height)
{
    public float x = x, y = y, width = width, height = height;
    public Vector2 size => new(width, height);
}

public struct Matrix4x4
{
    public Vector3 scale;
    public static Matrix4x4 Scale(Vector3 vector) => new() { scale = vector };
}
