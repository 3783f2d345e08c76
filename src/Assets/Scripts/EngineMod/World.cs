/*
 * World advances the simulation one tick per update, holds three slab pools of props, nodes and
 * connection points, and turns all of it into one byte array and back. save writes the WorldData
 * struct, then each pool's raw bytes after an int length, in the order parts() yields them. load
 * reads the same layout, resizes each pool to the stored length, then rebuilds
 * directedConnections, which is never saved.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

public class World
{
	public const ulong TICKS_PER_SECOND = 60;
	public WorldData data;
	public readonly PropAllocator props = new ();
	public readonly NodeAllocator nodes = new ();
	public readonly ConnectionPointAllocator connectionPoints = new ();

	public HashSet<ConnectionPair> directedConnections = new ();
	/// <summary>
	/// Bucket refresh runs at most once per TICKS_PER_SECOND ticks: if the last refresh was at tick
	/// 120, the next comes when currentTick reaches 180. Refresh happens before node and prop
	/// logic, and the tick counter is advanced last.
	/// </summary>
	public void update()
	{
		if(data.currentTick >= data.lastBucketUpdateTick + TICKS_PER_SECOND)
		{
			NodeLogic.updateBuckets(this);
			data.lastBucketUpdateTick = data.currentTick;
		}	
		NodeLogic.updateIfNeeded(this);
		PropLogic.update(this);
		data.currentTick += 1;
	}
	/// <summary>
	/// save and load both walk this sequence, so its order fixes the order of the pools in the
	/// saved bytes.
	/// </summary>
	IEnumerable<UnmanagedArray2D> parts()
	{
		yield return props.slabs;
		yield return nodes.slabs;
		yield return connectionPoints.slabs;
	}
	public unsafe byte[] save()
	{
		// Total length is the struct plus a 4-byte length and the payload per pool; pools of 1024,
		// 0 and 512 bytes add 1548.
		var size = sizeof(WorldData);
		foreach(var part in parts())
			size += sizeof(int) + part.sizeInBytes;

		var bytes = new byte[size];
		var offset = 0;
		fixed(byte* ptr = bytes)
		{
			*(WorldData*)(ptr + offset) = data;
			offset += sizeof(WorldData);
		}
		foreach(var part in parts())
		{
			var len = part.sizeInBytes;
			// The length is written in the machine's native byte order by BitConverter.
			BitConverter.TryWriteBytes(new Span<byte>(bytes, offset, sizeof(int)), len);
			offset += sizeof(int);

			Marshal.Copy((IntPtr)part.bytes, bytes, offset, len);
			offset += len;
		}
		return bytes;
	}
	/// <summary>
	/// Each step asserts there are enough bytes left, and the final assert rejects trailing data.
	/// </summary>
	public unsafe void load(byte[] bytes)
	{
		var offset = 0;
		SUtil.ReleaseAssert(bytes.Length >= sizeof(WorldData));
		fixed(byte* ptr = bytes)
		{
			data = *(WorldData*)(ptr + offset);
			offset += sizeof(WorldData);
		}
		foreach(var part in parts())
		{
			SUtil.ReleaseAssert(bytes.Length - offset >= sizeof(int));
			var len = BitConverter.ToInt32(bytes, offset);
			offset += sizeof(int);
			SUtil.ReleaseAssert(len >= 0 && len <= bytes.Length - offset);
			// Replaces each pool's contents wholesale; its existing memory is resized, not
			// reallocated from scratch.
			part.reallocInBytes(len);

			Marshal.Copy(bytes, offset, (IntPtr)part.bytes, len);
			offset += len;
		}
		SUtil.ReleaseAssert(offset == bytes.Length);
		NodeLogic.recalculateDirectedConnectionList(this);
	}


	#region Manage memory pool
	public unsafe Node* tryGet(NodeHandle handle) => nodes.tryGet(handle);
	public unsafe Node* get(NodeHandle handle) => nodes.get(handle);
	public void free(NodeHandle handle) => nodes.free(handle);
	public unsafe ConnectionPoint* tryGet(ConnectionPointHandle handle) => connectionPoints.tryGet(handle);
	public unsafe ConnectionPoint* get(ConnectionPointHandle handle) => connectionPoints.get(handle);
	public void free(ConnectionPointHandle handle) => connectionPoints.free(handle);
	public unsafe Prop* get(PropHandle handle) => props.get(handle);
	public unsafe Prop* tryGet(PropHandle handle) => props.tryGet(handle);
	/// <summary>
	/// Returns null both for a missing prop and for one whose prototype differs from prototypeId.
	/// </summary>
	public unsafe Prop* tryGet(PropHandle handle, PropPrototypeId prototypeId)
    {
        var a = props.tryGet(handle);
        if(a == null || a->prototypeId != prototypeId) return null;
        return a;
    }
	public void free(PropHandle handle) => props.free(handle);
	#endregion
}

/// <summary>
/// Each allocator exposes its own handle type, so a node handle cannot be passed to the prop or
/// connection point pool by mistake.
/// </summary>
public class ConnectionPointAllocator : SlabAllocator<ConnectionPoint>
{
	public static SlabHandle convertHandle(ConnectionPointHandle handle) => handle.real;
	public static ConnectionPointHandle convertHandle(SlabHandle handle) => new ConnectionPointHandle(){real=handle};
	public unsafe ConnectionPoint* get(ConnectionPointHandle handle) => get(convertHandle(handle));
	public unsafe ConnectionPoint* tryGet(ConnectionPointHandle handle) => tryGet(convertHandle(handle));
	public ConnectionPointHandle allocate() => convertHandle(base.allocate());
	public void free(ConnectionPointHandle handle) => free(convertHandle(handle));
	public ConnectionPointAllocator() : base(256) {}
}
public class NodeAllocator : SlabAllocator<Node>
{
	public static SlabHandle convertHandle(NodeHandle handle) => handle.real;
	public static NodeHandle convertHandle(SlabHandle handle) => new NodeHandle(){real=handle};
	public unsafe Node* get(NodeHandle handle) => get(convertHandle(handle));
	public unsafe Node* tryGet(NodeHandle handle) => tryGet(convertHandle(handle));
	public NodeHandle allocate() => convertHandle(base.allocate());
	public void free(NodeHandle handle) => free(convertHandle(handle));
	public NodeAllocator() : base(256) {}
}
public class PropAllocator : SlabAllocator<Prop>
{
	public static SlabHandle convertHandle(PropHandle handle) => handle.real;
	public static PropHandle convertHandle(SlabHandle handle) => new PropHandle(){real=handle};
	public unsafe Prop* get(PropHandle handle) => get(convertHandle(handle));
	public unsafe Prop* tryGet(PropHandle handle) => tryGet(convertHandle(handle));
	public PropHandle allocate() => convertHandle(base.allocate());
	public void free(PropHandle handle) => free(convertHandle(handle));
	public PropAllocator() : base(256) {}
}
