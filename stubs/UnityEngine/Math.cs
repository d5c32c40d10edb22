// Stand-in for the Unity engine's value types and maths (vectors, colours, Mathf, Random), as
// Unity defines them, with only the members that the game's scripts and the host call.
using System;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static float Distance(Vector2 a, Vector2 b) { return ((Vector3)a - b).magnitude; }

        public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
        public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0f); }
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

        public Vector3(float x, float y) : this(x, y, 0f) { }

        public static Vector3 one { get { return new Vector3(1f, 1f, 1f); } }
        public float magnitude { get { return MathF.Sqrt(x * x + y * y + z * z); } }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }

        /// <summary>Lands exactly on target once it is within maxDistanceDelta.</summary>
        public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
        {
            Vector3 delta = target - current;
            float distance = delta.magnitude;
            if (distance <= maxDistanceDelta || distance == 0f) return target;
            return current + delta * (maxDistanceDelta / distance);
        }
    }

    public struct Quaternion
    {
        public static Quaternion identity { get { return new Quaternion(); } }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public Color(float r, float g, float b) : this(r, g, b, 1f) { }

        public static Color white { get { return new Color(1f, 1f, 1f); } }
        public static Color red { get { return new Color(1f, 0f, 0f); } }

        public static Color operator *(Color p, Color q) { return new Color(p.r * q.r, p.g * q.g, p.b * q.b, p.a * q.a); }
        public static Color operator *(Color p, float d) { return new Color(p.r * d, p.g * d, p.b * d, p.a * d); }

        public static Color Lerp(Color p, Color q, float t)
        {
            t = Mathf.Clamp(t, 0f, 1f);
            return new Color(p.r + (q.r - p.r) * t, p.g + (q.g - p.g) * t, p.b + (q.b - p.b) * t, p.a + (q.a - p.a) * t);
        }
    }

    public static class Mathf
    {
        public static int CeilToInt(float f) { return (int)MathF.Ceiling(f); }
        public static int FloorToInt(float f) { return (int)MathF.Floor(f); }
        public static int RoundToInt(float f) { return (int)MathF.Round(f); }
        public static float Log(float f, float p) { return MathF.Log(f, p); }
        public static float Abs(float f) { return MathF.Abs(f); }
        public static float Max(float a, float b) { return MathF.Max(a, b); }
        public static float Clamp(float value, float min, float max) { return MathF.Min(MathF.Max(value, min), max); }
    }

    public static class Random
    {
        static System.Random random = new System.Random();

        /// <summary>From 0 to 1.</summary>
        public static float value { get { return (float)random.NextDouble(); } }

        /// <summary>The upper bound is left out.</summary>
        public static int Range(int minInclusive, int maxExclusive) { return random.Next(minInclusive, maxExclusive); }
    }
}
