// Stand-in for Unity's values, clocks and screen (UnityEngine): only the members the plug-in and the other stand-ins
// use. The host sets the screen's size and picture; Engine.Frame moves the clocks.
using System;

namespace UnityEngine;

public struct Vector2(float x, float y)
{
    public float x = x, y = y;
    public static Vector2 zero => default;
    public static implicit operator Vector3(Vector2 v) => new(v.x, v.y, 0f);
    public static implicit operator Vector2(Vector3 v) => new(v.x, v.y);
}

public struct Vector3(float x, float y, float z)
{
    public float x = x, y = y, z = z;
    public static Vector3 one => new(1f, 1f, 1f);
    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
}

/// <summary>Transforms here never turn, so a rotation holds nothing.</summary>
public struct Quaternion
{
    public static Quaternion identity => default;
}

public struct Color(float r, float g, float b, float a = 1f)
{
    public float r = r, g = g, b = b, a = a;
    public static Color white => new(1f, 1f, 1f);
}

public struct Rect(float x, float y, float width, float height)
{
    public float x = x, y = y, width = width, height = height;
    public Vector2 center => new(x + width / 2f, y + height / 2f);
    public float yMin => y;
    public float yMax => y + height;
}

public static class Mathf
{
    public static int Min(int a, int b) => Math.Min(a, b);
    public static float Min(float a, float b) => Math.Min(a, b);
    public static int Max(int a, int b) => Math.Max(a, b);
    public static float Max(float a, float b) => Math.Max(a, b);
    public static int FloorToInt(float f) => (int)Math.Floor(f);
    public static int CeilToInt(float f) => (int)Math.Ceiling(f);
}

public static class Time
{
    public static float time { get; internal set; }
    public static float unscaledTime { get; internal set; }
}

public static class Screen
{
    public static int width { get; set; } = 1920;
    public static int height { get; set; } = 1080;
    /// <summary>What the screen shows, as the host gives it (row 0 at the bottom); black without one.</summary>
    public static Texture2D? picture { get; set; }
}

public static class SystemInfo
{
    /// <summary>As on Direct3D: a captured screen comes out upside-down.</summary>
    public static bool graphicsUVStartsAtTop => true;
}

public sealed class WaitForSecondsRealtime(float time)
{
    internal readonly float seconds = time;
}

public sealed class WaitForEndOfFrame { }

/// <summary>Named by the plug-in in a using alias only.</summary>
public class Logger { }
