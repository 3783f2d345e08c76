/*
 * Wraps a SlabHandle as a separate handle type for connection points; equality, == and hashing all
 * defer to the wrapped handle's index and generation, and Null wraps the null slab handle.
 */
using System;

public struct ConnectionPointHandle : IEquatable<ConnectionPointHandle>
{
    public SlabHandle real;

    public static ConnectionPointHandle Null => new ConnectionPointHandle {real = SlabHandle.Null};

    public bool Equals(ConnectionPointHandle other)
    {
        return real.Equals(other.real);
    }

    public override bool Equals(object obj)
    {
        // A boxed value of any other type compares unequal.
        if (!(obj is ConnectionPointHandle))
        {
            return false;
        }

        var that = (ConnectionPointHandle) obj;
        return Equals(that);
    }

    public static bool operator ==(ConnectionPointHandle a, ConnectionPointHandle b)
    {
        return a.Equals(b);
    }

    public static bool operator !=(ConnectionPointHandle a, ConnectionPointHandle b)
    {
        return !(a == b);
    }

    public override int GetHashCode()
    {
        return real.GetHashCode();
    }
}
