// Stand-in for Unity's math value types (part of the UnityEngine stand-in): Vector2/3/4,
// Quaternion, Mathf, Color, Color32, Rect, Random, AnimationCurve/Keyframe, Gradient, LayerMask.
// Written from Unity's documented behaviour (Unity 5/2017 API): same fields, formulas,
// approximate ==, degrees and the Z-X-Y Euler order. Only the members the project uses.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine
{
    internal static class MathFormat
    {
        // As Unity (Mono) prints: invariant digits, no sign on a value that rounds to zero ("0.0", not "-0.0").
        internal static string Float(float f, string format)
        {
            string s = f.ToString(format, CultureInfo.InvariantCulture);
            return s.Length > 1 && s[0] == '-' && s.Skip(1).All(c => c == '0' || c == '.') ? s.Substring(1) : s;
        }

        internal static string Join(string format, params float[] v) => string.Join(", ", v.Select(f => Float(f, format)));
    }

    [Serializable]
    public struct Vector2
    {
        public const float kEpsilon = 1e-5f;
        public float x, y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }

        public static Vector2 zero => new Vector2(0f, 0f);
        public static Vector2 one => new Vector2(1f, 1f);
        public static Vector2 up => new Vector2(0f, 1f);
        public static Vector2 right => new Vector2(1f, 0f);

        public float sqrMagnitude => x * x + y * y;
        public float magnitude => (float)Math.Sqrt(x * x + y * y);
        public Vector2 normalized { get { Vector2 v = this; v.Normalize(); return v; } }
        public void Normalize() { float mag = magnitude; this = mag > kEpsilon ? this / mag : zero; }

        public static Vector2 Scale(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);
        public static Vector2 ClampMagnitude(Vector2 vector, float maxLength) => vector.sqrMagnitude > maxLength * maxLength ? vector.normalized * maxLength : vector;
        public static float Dot(Vector2 a, Vector2 b) => a.x * b.x + a.y * b.y;
        public static float Distance(Vector2 a, Vector2 b) => (a - b).magnitude;
        public static Vector2 Lerp(Vector2 a, Vector2 b, float t) { t = Mathf.Clamp01(t); return new Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t); }

        public static Vector2 MoveTowards(Vector2 current, Vector2 target, float maxDistanceDelta)
        {
            Vector2 d = target - current;
            float sqr = d.sqrMagnitude;
            if (sqr == 0f || (maxDistanceDelta >= 0f && sqr <= maxDistanceDelta * maxDistanceDelta)) return target;
            return current + d / (float)Math.Sqrt(sqr) * maxDistanceDelta;
        }

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator -(Vector2 a) => new Vector2(-a.x, -a.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        public static Vector2 operator *(float d, Vector2 a) => new Vector2(a.x * d, a.y * d);
        public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);
        // Unity's approximate equality.
        public static bool operator ==(Vector2 lhs, Vector2 rhs) => (lhs - rhs).sqrMagnitude < kEpsilon * kEpsilon;
        public static bool operator !=(Vector2 lhs, Vector2 rhs) => !(lhs == rhs);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0f);

        public override bool Equals(object other) => other is Vector2 v && x.Equals(v.x) && y.Equals(v.y);
        public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 2);
        public override string ToString() => "(" + MathFormat.Join("F1", x, y) + ")";
    }

    [Serializable]
    public struct Vector3
    {
        public const float kEpsilon = 1e-5f;
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public Vector3(float x, float y) { this.x = x; this.y = y; z = 0f; }

        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public static Vector3 right => new Vector3(1f, 0f, 0f);
        public static Vector3 forward => new Vector3(0f, 0f, 1f);

        public float sqrMagnitude => x * x + y * y + z * z;
        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
        public static Vector3 Normalize(Vector3 value) { float mag = value.magnitude; return mag > kEpsilon ? value / mag : zero; }

        public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) { t = Mathf.Clamp01(t); return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t); }

        public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
        {
            Vector3 d = target - current;
            float sqr = d.sqrMagnitude;
            if (sqr == 0f || (maxDistanceDelta >= 0f && sqr <= maxDistanceDelta * maxDistanceDelta)) return target;
            return current + d / (float)Math.Sqrt(sqr) * maxDistanceDelta;
        }

        // Same operator set as Vector2: a missing one would bind silently through the implicit Vector2 conversion.
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
        public static bool operator ==(Vector3 lhs, Vector3 rhs) => (lhs - rhs).sqrMagnitude < kEpsilon * kEpsilon;
        public static bool operator !=(Vector3 lhs, Vector3 rhs) => !(lhs == rhs);

        public override bool Equals(object other) => other is Vector3 v && x.Equals(v.x) && y.Equals(v.y) && z.Equals(v.z);
        public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2);
        public override string ToString() => "(" + MathFormat.Join("F1", x, y, z) + ")";
    }

    [Serializable]
    public struct Vector4
    {
        public const float kEpsilon = 1e-5f;
        public float x, y, z, w;

        public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public float sqrMagnitude => x * x + y * y + z * z + w * w;
        public static Vector4 operator -(Vector4 a, Vector4 b) => new Vector4(a.x - b.x, a.y - b.y, a.z - b.z, a.w - b.w);
        public static bool operator ==(Vector4 lhs, Vector4 rhs) => (lhs - rhs).sqrMagnitude < kEpsilon * kEpsilon;
        public static bool operator !=(Vector4 lhs, Vector4 rhs) => !(lhs == rhs);

        public override bool Equals(object other) => other is Vector4 v && x.Equals(v.x) && y.Equals(v.y) && z.Equals(v.z) && w.Equals(v.w);
        public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1);
        public override string ToString() => "(" + MathFormat.Join("F1", x, y, z, w) + ")";
    }

    [Serializable]
    public struct Quaternion
    {
        public const float kEpsilon = 1e-6f;
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);
        public static float Dot(Quaternion a, Quaternion b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;

        public static Quaternion Normalize(Quaternion q)
        {
            float mag = (float)Math.Sqrt(Dot(q, q));
            return mag < Mathf.Epsilon ? identity : new Quaternion(q.x / mag, q.y / mag, q.z / mag, q.w / mag);
        }

        // Hamilton product: (lhs * rhs) applies rhs first, then lhs.
        public static Quaternion operator *(Quaternion lhs, Quaternion rhs) => new Quaternion(
            lhs.w * rhs.x + lhs.x * rhs.w + lhs.y * rhs.z - lhs.z * rhs.y,
            lhs.w * rhs.y + lhs.y * rhs.w + lhs.z * rhs.x - lhs.x * rhs.z,
            lhs.w * rhs.z + lhs.z * rhs.w + lhs.x * rhs.y - lhs.y * rhs.x,
            lhs.w * rhs.w - lhs.x * rhs.x - lhs.y * rhs.y - lhs.z * rhs.z);

        // Rotates the point: v' = v + 2w(q x v) + 2 q x (q x v).
        public static Vector3 operator *(Quaternion q, Vector3 p)
        {
            float tx = 2f * (q.y * p.z - q.z * p.y), ty = 2f * (q.z * p.x - q.x * p.z), tz = 2f * (q.x * p.y - q.y * p.x);
            return new Vector3(p.x + q.w * tx + (q.y * tz - q.z * ty), p.y + q.w * ty + (q.z * tx - q.x * tz), p.z + q.w * tz + (q.x * ty - q.y * tx));
        }

        // Unity's equality: the rotations are (almost) the same.
        public static bool operator ==(Quaternion lhs, Quaternion rhs) => Dot(lhs, rhs) > 1f - kEpsilon;
        public static bool operator !=(Quaternion lhs, Quaternion rhs) => !(lhs == rhs);

        public static Quaternion Inverse(Quaternion q)
        {
            float n = Dot(q, q);
            if (n < Mathf.Epsilon) return identity;
            float inv = 1f / n;
            return new Quaternion(-q.x * inv, -q.y * inv, -q.z * inv, q.w * inv);
        }

        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            if (axis.sqrMagnitude < 1e-12f) return identity;
            Vector3 n = Vector3.Normalize(axis);
            double half = angle * Mathf.Deg2Rad * 0.5;
            float s = (float)Math.Sin(half);
            return new Quaternion(n.x * s, n.y * s, n.z * s, (float)Math.Cos(half));
        }

        // Z degrees around z, then x around x, then y around y.
        public static Quaternion Euler(float x, float y, float z) => AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);
        public static Quaternion Euler(Vector3 euler) => Euler(euler.x, euler.y, euler.z);

        // Degrees (Z-X-Y order), each in [0, 360).
        public Vector3 eulerAngles { get => ToEulerDegrees(this); set => this = Euler(value); }

        private static Vector3 ToEulerDegrees(Quaternion q)
        {
            double n = Math.Sqrt((double)q.x * q.x + (double)q.y * q.y + (double)q.z * q.z + (double)q.w * q.w);
            if (n < 1e-20) return Vector3.zero;
            double qx = q.x / n, qy = q.y / n, qz = q.z / n, qw = q.w / n;
            // Elements of R = Ry * Rx * Rz.
            double m00 = 1 - 2 * (qy * qy + qz * qz), m02 = 2 * (qx * qz + qw * qy), m10 = 2 * (qx * qy + qw * qz);
            double m11 = 1 - 2 * (qx * qx + qz * qz), m12 = 2 * (qy * qz - qw * qx), m20 = 2 * (qx * qz - qw * qy), m22 = 1 - 2 * (qx * qx + qy * qy);
            double ex, ey, ez, sinX = -m12;
            if (Math.Abs(sinX) >= 0.999999)
            {
                // Gimbal lock: y and z turn about the same axis; all of it goes in y.
                ex = Math.Sign(sinX) * Math.PI * 0.5; ey = Math.Atan2(-m20, m00); ez = 0;
            }
            else { ex = Math.Asin(sinX); ey = Math.Atan2(m02, m22); ez = Math.Atan2(m10, m11); }
            // "+ 0f" turns -0 into 0.
            return new Vector3((float)(MakePositive(ex) * (180.0 / Math.PI)) + 0f, (float)(MakePositive(ey) * (180.0 / Math.PI)) + 0f,
                               (float)(MakePositive(ez) * (180.0 / Math.PI)) + 0f);
        }

        // Into [0, 2pi) as Unity does (tiny negatives are left as they are).
        private static double MakePositive(double a) => a < -0.0001 ? a + Math.PI * 2.0 : a > Math.PI * 2.0 - 0.0001 ? a - Math.PI * 2.0 : a;

        public static Quaternion LookRotation(Vector3 forward) => LookRotation(forward, Vector3.up);

        // Local +z along 'forward', local +y as close to 'upwards' as possible.
        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            // A zero forward vector returns identity here without any message; Unity also returns
            // identity in that case but logs a warning to the console.
            if (forward.sqrMagnitude < 1e-12f) return identity;
            Vector3 zAxis = Vector3.Normalize(forward), xAxis = Vector3.Cross(upwards, zAxis);
            if (xAxis.sqrMagnitude < 1e-12f) return FromToRotation(Vector3.forward, zAxis);
            xAxis = Vector3.Normalize(xAxis);
            return FromAxes(xAxis, Vector3.Cross(zAxis, xAxis), zAxis);
        }

        // From an orthonormal basis (the matrix columns).
        private static Quaternion FromAxes(Vector3 xAxis, Vector3 yAxis, Vector3 zAxis)
        {
            double m00 = xAxis.x, m01 = yAxis.x, m02 = zAxis.x, m10 = xAxis.y, m11 = yAxis.y, m12 = zAxis.y, m20 = xAxis.z, m21 = yAxis.z, m22 = zAxis.z;
            double trace = m00 + m11 + m22, s, qx, qy, qz, qw;
            if (trace > 0) { s = Math.Sqrt(trace + 1.0) * 2.0; qw = 0.25 * s; qx = (m21 - m12) / s; qy = (m02 - m20) / s; qz = (m10 - m01) / s; }
            else if (m00 > m11 && m00 > m22) { s = Math.Sqrt(1.0 + m00 - m11 - m22) * 2.0; qw = (m21 - m12) / s; qx = 0.25 * s; qy = (m01 + m10) / s; qz = (m02 + m20) / s; }
            else if (m11 > m22) { s = Math.Sqrt(1.0 + m11 - m00 - m22) * 2.0; qw = (m02 - m20) / s; qx = (m01 + m10) / s; qy = 0.25 * s; qz = (m12 + m21) / s; }
            else { s = Math.Sqrt(1.0 + m22 - m00 - m11) * 2.0; qw = (m10 - m01) / s; qx = (m02 + m20) / s; qy = (m12 + m21) / s; qz = 0.25 * s; }
            return Normalize(new Quaternion((float)qx, (float)qy, (float)qz, (float)qw));
        }

        // Shortest rotation from one direction to the other.
        public static Quaternion FromToRotation(Vector3 fromDirection, Vector3 toDirection)
        {
            if (fromDirection.sqrMagnitude < 1e-12f || toDirection.sqrMagnitude < 1e-12f) return identity;
            Vector3 f = Vector3.Normalize(fromDirection), t = Vector3.Normalize(toDirection);
            float d = Vector3.Dot(f, t);
            if (d >= 1f - 1e-6f) return identity;
            if (d <= -1f + 1e-6f)
            {
                // Opposite: half turn about an axis from the coordinate axis least aligned with 'from' (up -> down turns about z).
                float ax = Math.Abs(f.x), ay = Math.Abs(f.y), az = Math.Abs(f.z);
                Vector3 pick = ax < ay ? (az < ax ? Vector3.forward : Vector3.right) : (az < ay ? Vector3.forward : Vector3.up);
                return AngleAxis(180f, Vector3.Cross(pick, f));
            }
            Vector3 c = Vector3.Cross(f, t);
            float s = (float)Math.Sqrt((1f + d) * 2f), invs = 1f / s;
            return Normalize(new Quaternion(c.x * invs, c.y * invs, c.z * invs, s * 0.5f));
        }

        public override bool Equals(object other) => other is Quaternion q && x.Equals(q.x) && y.Equals(q.y) && z.Equals(q.z) && w.Equals(q.w);
        public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1);
        public override string ToString() => "(" + MathFormat.Join("F1", x, y, z, w) + ")";
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Deg2Rad = (float)(Math.PI * 2.0 / 360.0);
        public const float Rad2Deg = (float)(360.0 / (Math.PI * 2.0));
        public static readonly float Epsilon = float.Epsilon;

        public static float Abs(float f) => Math.Abs(f);
        public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
        public static float Pow(float f, float p) => (float)Math.Pow(f, p);
        public static float Min(float a, float b) => a < b ? a : b;
        public static int Min(int a, int b) => a < b ? a : b;
        public static float Max(float a, float b) => a > b ? a : b;
        public static int Max(int a, int b) => a > b ? a : b;
        // Halves go to the even number (System.Math.Round), as in Unity.
        public static float Round(float f) => (float)Math.Round(f);
        public static int CeilToInt(float f) => (int)Math.Ceiling(f);
        public static int RoundToInt(float f) => (int)Math.Round(f);
        // 1 for zero and positive numbers.
        public static float Sign(float f) => f >= 0f ? 1f : -1f;
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static float Clamp01(float value) => value < 0f ? 0f : value > 1f ? 1f : value;
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        // 0 when a and b are the same.
        public static float InverseLerp(float a, float b, float value) => a != b ? Clamp01((value - a) / (b - a)) : 0f;

        // Lerp the short way round 360 degrees.
        public static float LerpAngle(float a, float b, float t)
        {
            float delta = Repeat(b - a, 360f);
            if (delta > 180f) delta -= 360f;
            return a + delta * Clamp01(t);
        }

        public static float MoveTowards(float current, float target, float maxDelta) =>
            Math.Abs(target - current) <= maxDelta ? target : current + Sign(target - current) * maxDelta;

        public static float MoveTowardsAngle(float current, float target, float maxDelta)
        {
            float delta = DeltaAngle(current, target);
            if (-maxDelta < delta && delta < maxDelta) return target;
            return MoveTowards(current, current + delta, maxDelta);
        }

        // Shortest difference in degrees, in (-180, 180].
        public static float DeltaAngle(float current, float target)
        {
            float delta = Repeat(target - current, 360f);
            return delta > 180f ? delta - 360f : delta;
        }

        // Wraps t into [0, length].
        public static float Repeat(float t, float length) => Clamp(t - (float)Math.Floor(t / length) * length, 0f, length);
    }

    [Serializable]
    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static Color red => new Color(1f, 0f, 0f, 1f);
        public static Color white => new Color(1f, 1f, 1f, 1f);

        public static Color Lerp(Color a, Color b, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }

        public static Color operator *(Color a, float f) => new Color(a.r * f, a.g * f, a.b * f, a.a * f);
        // Approximate, as Unity (compares as Vector4).
        public static bool operator ==(Color lhs, Color rhs) => (Vector4)lhs == (Vector4)rhs;
        public static bool operator !=(Color lhs, Color rhs) => !(lhs == rhs);
        public static implicit operator Vector4(Color c) => new Vector4(c.r, c.g, c.b, c.a);

        public override bool Equals(object other) => other is Color c && r.Equals(c.r) && g.Equals(c.g) && b.Equals(c.b) && a.Equals(c.a);
        public override int GetHashCode() => ((Vector4)this).GetHashCode();
        public override string ToString() => "RGBA(" + MathFormat.Join("F3", r, g, b, a) + ")";
    }

    [Serializable]
    public struct Color32
    {
        public byte r, g, b, a;

        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "RGBA({0}, {1}, {2}, {3})", r, g, b, a);
    }

    [Serializable]
    public struct Rect
    {
        private float m_XMin, m_YMin, m_Width, m_Height;

        public Rect(float x, float y, float width, float height) { m_XMin = x; m_YMin = y; m_Width = width; m_Height = height; }

        public float x { get => m_XMin; set => m_XMin = value; }
        public float y { get => m_YMin; set => m_YMin = value; }
        public float width { get => m_Width; set => m_Width = value; }
        public float height { get => m_Height; set => m_Height = value; }
        public Vector2 size { get => new Vector2(m_Width, m_Height); set { m_Width = value.x; m_Height = value.y; } }
        // Setting a min or max edge keeps the opposite edge in place.
        public float xMin { get => m_XMin; set { float oldXMax = xMax; m_XMin = value; m_Width = oldXMax - m_XMin; } }
        public float yMin { get => m_YMin; set { float oldYMax = yMax; m_YMin = value; m_Height = oldYMax - m_YMin; } }
        public float xMax { get => m_Width + m_XMin; set => m_Width = value - m_XMin; }
        public float yMax { get => m_Height + m_YMin; set => m_Height = value - m_YMin; }

        public static bool operator ==(Rect lhs, Rect rhs) => lhs.x == rhs.x && lhs.y == rhs.y && lhs.width == rhs.width && lhs.height == rhs.height;
        public static bool operator !=(Rect lhs, Rect rhs) => !(lhs == rhs);

        public override bool Equals(object other) => other is Rect r && this == r;
        public override int GetHashCode() => x.GetHashCode() ^ (width.GetHashCode() << 2) ^ (y.GetHashCode() >> 2) ^ (height.GetHashCode() >> 1);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "(x:{0}, y:{1}, width:{2}, height:{3})",
            MathFormat.Float(x, "F2"), MathFormat.Float(y, "F2"), MathFormat.Float(width, "F2"), MathFormat.Float(height, "F2"));
    }

    // UnityEngine.Random, backed by one shared System.Random (locked).
    public static class Random
    {
        private static readonly System.Random s_Rng = new System.Random(Environment.TickCount);

        // Float in [0, 1], both ends included.
        public static float value { get { int n; lock (s_Rng) n = s_Rng.Next(); return (float)(n / (double)(int.MaxValue - 1)); } }

        // Float in [min, max], both ends included.
        public static float Range(float min, float max) => min + (max - min) * value;

        // Int in [min, max): max is excluded. If min > max the result is in (max, min]; min == max gives min.
        public static int Range(int min, int max)
        {
            if (min == max) return min;
            long span = (long)max - min, offset;
            lock (s_Rng) offset = s_Rng.NextInt64(Math.Abs(span));
            return (int)(span > 0 ? min + offset : min - offset);
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                float radius = (float)Math.Sqrt(value), angle = value * 2f * Mathf.PI;
                return new Vector2(radius * (float)Math.Cos(angle), radius * (float)Math.Sin(angle));
            }
        }
    }

    [Serializable]
    public struct Keyframe
    {
        private float m_Time, m_Value, m_InTangent, m_OutTangent;

        public Keyframe(float time, float value, float inTangent, float outTangent) { m_Time = time; m_Value = value; m_InTangent = inTangent; m_OutTangent = outTangent; }

        public float time { get => m_Time; set => m_Time = value; }
        public float value { get => m_Value; set => m_Value = value; }
        public float inTangent { get => m_InTangent; set => m_InTangent = value; }
        public float outTangent { get => m_OutTangent; set => m_OutTangent = value; }
    }

    // Keys sorted by time. Evaluate: cubic Hermite between neighbouring keys with the left key's
    // outTangent and the right key's inTangent; an infinite tangent holds the left value (stepped);
    // clamped to the first/last value outside the keys.
    [Serializable]
    public class AnimationCurve
    {
        private readonly List<Keyframe> m_Keys = new();

        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { if (keys != null) m_Keys.AddRange(keys.OrderBy(k => k.time)); }

        public int length => m_Keys.Count;
        public Keyframe this[int index] => m_Keys[index];

        public float Evaluate(float time)
        {
            int count = m_Keys.Count;
            if (count == 0) return 0f;
            if (count == 1 || time <= m_Keys[0].time) return m_Keys[0].value;
            if (time >= m_Keys[count - 1].time) return m_Keys[count - 1].value;
            int i = 1;
            while (i < count - 1 && m_Keys[i].time < time) i++;
            Keyframe k0 = m_Keys[i - 1], k1 = m_Keys[i];
            float dt = k1.time - k0.time;
            if (dt <= 0f) return k1.value;
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;
            float s = (time - k0.time) / dt, s2 = s * s, s3 = s2 * s;
            return (2f * s3 - 3f * s2 + 1f) * k0.value + (s3 - 2f * s2 + s) * (k0.outTangent * dt) + (-2f * s3 + 3f * s2) * k1.value + (s3 - s2) * (k1.inTangent * dt);
        }

        // Straight line from (timeStart, valueStart) to (timeEnd, valueEnd).
        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            float tangent = timeEnd != timeStart ? (valueEnd - valueStart) / (timeEnd - timeStart) : 0f;
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
        }
    }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha, time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    // Holds its keys sorted by time; a new Gradient is opaque white.
    [Serializable]
    public class Gradient
    {
        private GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        private GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            m_ColorKeys = (colorKeys ?? new GradientColorKey[0]).OrderBy(k => k.time).ToArray();
            m_AlphaKeys = (alphaKeys ?? new GradientAlphaKey[0]).OrderBy(k => k.time).ToArray();
        }
    }

    [Serializable]
    public struct LayerMask
    {
        private int m_Mask;

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) { LayerMask m; m.m_Mask = intVal; return m; }
    }
}
