/*
 * A three-float vector that converts implicitly to and from Vector3, with subtraction, exact
 * component equality and a hash built from the three floats.
 */
using System;
using UnityEngine;

public struct Vec3f : IEquatable<Vec3f>
{
    public float x;
    public float y;
    public float z;

    public Vec3f(float x, float y, float z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    public float sqrMagnitude => x * x + y * y + z * z;

    public static implicit operator Vector3(Vec3f v) => new Vector3(v.x, v.y, v.z);
    public static implicit operator Vec3f(Vector3 v) => new Vec3f(v.x, v.y, v.z);

    public static Vec3f operator -(Vec3f a, Vec3f b) => new Vec3f(a.x - b.x, a.y - b.y, a.z - b.z);
    public static bool operator ==(Vec3f a, Vec3f b) => a.Equals(b);
    public static bool operator !=(Vec3f a, Vec3f b) => !a.Equals(b);

    // mixed with Vector3 (both convert implicitly, so these pick the operator); equality as Vector3 has it
    public static Vec3f operator -(Vec3f a, Vector3 b) => a - (Vec3f) b;
    public static Vec3f operator -(Vector3 a, Vec3f b) => (Vec3f) a - b;
    public static bool operator ==(Vec3f a, Vector3 b) => (Vector3) a == b;
    public static bool operator !=(Vec3f a, Vector3 b) => (Vector3) a != b;

    public bool Equals(Vec3f other)
    {
        // Exact float comparison: values differing only by rounding, such as 0.1f + 0.2f against
        // 0.3f, are unequal.
        return x == other.x && y == other.y && z == other.z;
    }

    public override bool Equals(object obj)
    {
        // Only a boxed Vec3f can match here; a boxed Vector3 is unequal even when == against it
        // would be true.
        return obj is Vec3f other && Equals(other);
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(x, y, z);
    }
}
