/*
 * Sorts two connection point handles so the lesser point comes first, comparing
 * distanceFromProducer, then the owner node's slab index, then indexInOwner. Equals and
 * GetHashCode work on the sorted pair, so a pair built from swapped arguments compares equal
 * whenever those keys differ.
 */
using System;

/**
 * Result of BFSing a source's output network
 */
public readonly struct ConnectionPair : IEquatable<ConnectionPair>
{
    public readonly ConnectionPointHandle a;
    public readonly ConnectionPointHandle b;

    public unsafe ConnectionPair(World world, ConnectionPointHandle aHandle, ConnectionPointHandle bHandle)
    {
        if (compareGreaterThan(world.get(aHandle), world.get(bHandle)))
        {
            a = bHandle;
            b = aHandle;
        }
        else
        {
            a = aHandle;
            b = bHandle;
        }
    }

    /// <summary>
    /// True when a sorts after b; e.g. distances 3 and 1 put the second handle in a.
    /// </summary>
    static unsafe bool compareGreaterThan(ConnectionPoint* a, ConnectionPoint* b)
    {
        if (a->distanceFromProducer != b->distanceFromProducer)
        {
            return a->distanceFromProducer > b->distanceFromProducer;
        }

        if (!a->owner.Equals(b->owner))
        {
            return a->owner.real.v > b->owner.real.v;
        }

        return a->indexInOwner > b->indexInOwner;
    }

    public bool Equals(ConnectionPair other)
    {
        return a.Equals(other.a) && b.Equals(other.b);
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(a, b);
    }
}
