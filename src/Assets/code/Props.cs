/*
 * Defines the unmanaged records kept in slab arrays for the prop graph: a Prop holds up to five
 * node handles and a Node up to ten connection point handles, each stored as an index and
 * generation pair of uints in a fixed array. Prop, Node and ConnectionPoint each declare a
 * SlabHeader as their first field, which lets getHandleToSelf rebuild the record's own handle from
 * that header and lets body() look up the matching body object through the prop syncer. Boolean
 * state is packed into bytes through Bit, and small counts and indices are kept in sbytes.
 */
using System.Runtime.InteropServices;
using UnityEngine;

#pragma warning disable 0649

public unsafe struct ConnectionPoint
{
    private SlabHeader slabHeader;
    public ConnectionPointPrototype PointPrototype;
    public NodeHandle owner;
    public short distanceFromProducer;
    private byte flags;
    public sbyte _indexInOwner;
    /// <summary>
    /// Stored in an sbyte, so only values from -128 to 127 survive the cast.
    /// </summary>
    public int indexInOwner
    {
        get => _indexInOwner;
        set => _indexInOwner = (sbyte) value;
    }
	
    /// <summary>
    /// Bit 0 of flags; consuming uses bit 1.
    /// </summary>
    public bool satisfied
    {
        get => Bit.get(flags, 0);
        set => Bit.set(ref flags, 0, value);
    }
	
    public bool consuming
    {
        get => Bit.get(flags, 1);
        set => Bit.set(ref flags, 1, value);
    }
	
    public int color;
    public ConnectionPointHandle connectedTo;
    public FluidPrototypeId currentItemType;

    public ConnectionPointHandle getHandleToSelf()
    {
        // Rebuilds this point's own handle from its header, so a pointer to the slab is enough to
        // get a handle.
        return ConnectionPointAllocator.convertHandle(SlabAllocator<ConnectionPoint>.fabricateHandleFromHeader(slabHeader));
    }

    public ConnectionPointBody body()
    {
        return SystemHolder.instance.syncer.propSyncer.tryGet(getHandleToSelf());
    }
};

public unsafe partial struct Node
{
    public SlabHeader slabHeader;	
    public PropHandle owner;
    private sbyte _indexInOwner;
    public int indexInOwner
    {
        get => _indexInOwner;
        set => _indexInOwner = (sbyte) value;
    }
	
    private sbyte _connectionPointCount;
    public int connectionPointCount
    {
        get => _connectionPointCount;
        private set => _connectionPointCount = (sbyte) value;
    }
	
    const int MAX_CONNECTION_POINT_COUNT = 10;

    /// <summary>
    /// Two uints per connection point, its slab index and generation, for up to
    /// MAX_CONNECTION_POINT_COUNT points.
    /// </summary>
    fixed uint _connectionPoints[MAX_CONNECTION_POINT_COUNT * 2];
    
    public FluidPrototypeId bucketItem;
    public int bucketAmount;
    public bool bucketFilling;
    public bool bucketDraining;
	
    public bool satisfied;

    /// <summary>
    /// Decided only by the type of connection point 0.
    /// </summary>
    public bool isIntermediateNode(World world)
    {
        return world.tryGet(getConnectionPoint(0))->PointPrototype.connectionType == ConnectionPointType.IntermediateConnection;
    }

    public bool isBucket(World world)
    {
        var type = world.tryGet(getConnectionPoint(0))->PointPrototype.connectionType;
        return type == ConnectionPointType.BucketInput || type == ConnectionPointType.BucketOutput;
    }
	
    public NodeHandle getHandleToSelf()
    {
        return NodeAllocator.convertHandle(SlabAllocator<ConnectionPoint>.fabricateHandleFromHeader(slabHeader));
    }
    
    public NodeBody body()
    {
        return SystemHolder.instance.syncer.propSyncer.tryGet(getHandleToSelf());
    }
}

/**
 * Slab for both buildings & placed items
 */
public unsafe struct Prop
{
    public SlabHeader slabHeader;
    public PropPrototypeId prototypeId;
    public const int MAX_NODE_COUNT = 5;

    private byte _upgradeFlags;
    public bool getUpgraded(int i) => Bit.get(_upgradeFlags, i);
    public void setUpgraded(int i, bool val) => Bit.set(ref _upgradeFlags, i, val);

    private byte _lockedFlags;
    public bool getLocked(int i) => Bit.get(_lockedFlags, i);
    public void setLocked(int i, bool val) => Bit.set(ref _lockedFlags, i, val);

    private sbyte _nodeCount;
    public int nodeCount
    {
        get => _nodeCount;
        set => _nodeCount = (sbyte) value;
    }

    public Vec3f position;
    public Vec3f eulerRotation;

    private fixed uint _nodeIds[MAX_NODE_COUNT * 2]; // allocate space to max size, in case we upgrade in place

    public NodeHandle getNode(int i)
    {
        // Reads the pair written by addNode: slot i*2 holds the index and i*2+1 the generation.
        return new NodeHandle {real = new SlabHandle {v = (int) _nodeIds[i * 2], generation = _nodeIds[i * 2 + 1]}};
    }

    public void addNode(NodeHandle handle)
    {
        // Appends after the current nodes; e.g. with nodeCount 2 it writes slots 4 and 5 and
        // nodeCount becomes 3.
        _nodeIds[nodeCount * 2] = (uint) handle.real.v;
        _nodeIds[nodeCount * 2 + 1] = handle.real.generation;
        nodeCount++;
    }

    public PropExtraData data;

    public PropHandle getHandleToSelf()
    {
        return PropAllocator.convertHandle(SlabAllocator<ConnectionPoint>.fabricateHandleFromHeader(slabHeader));
    }
}

public struct PlatformExtraData
{
    // null for last platform
    public PropHandle next;
    public PropHandle previous;
    /// <summary>
    /// Bit 0 holds grounded and bit 1 nextInMiddle.
    /// </summary>
    private byte _flags;
    public bool grounded
    {
        get => Bit.get(_flags, 0);
        set => Bit.set(ref _flags, 0, value);
    }
    /**
     * True if next platform is positioned between us and previous platform
     */
    public bool nextInMiddle
    {
        get => Bit.get(_flags, 1);
        set => Bit.set(ref _flags, 1, value);
    }
}
