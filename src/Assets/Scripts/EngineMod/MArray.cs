/*
 * NodeHandle and PropHandle wrap a SlabHandle in distinct types, with equality and hashing taken
 * from the wrapped handle. UnManagedArray<T> keeps a block of T in native memory and reports its
 * byte size to the GC as memory pressure. Allocating, resizing and freeing the block each update
 * that pressure. The block is released by Dispose or, failing that, by the finalizer.
 */
using System;
using System.Runtime.CompilerServices;

public struct NodeHandle : IEquatable<NodeHandle>
{
	public SlabHandle real;

	/// <summary>
	/// Wraps SlabHandle.Null, so a Null node handle compares equal only to another handle wrapping
	/// that same null slab handle.
	/// </summary>
	public static NodeHandle Null
	{
		get
		{
			return new NodeHandle{real = SlabHandle.Null};
		}
	}

	public bool Equals(NodeHandle other)
	{
		return real.Equals(other.real);
	}

	public override bool Equals(object obj)
	{
		if(obj is NodeHandle a)
			return Equals(a);
		return false;
	}

	public static bool operator==(NodeHandle a, NodeHandle b)
	{
		return a.Equals(b);
	}
	public static bool operator!=(NodeHandle a, NodeHandle b)
	{
		return !(a == b);
	}
	public override int GetHashCode()
	{
		return real.GetHashCode();
	}
}
public struct PropHandle : IEquatable<PropHandle>
{
	public SlabHandle real;

	public static PropHandle Null
	{
		get
		{
			return new PropHandle{real = SlabHandle.Null};
		}
	}

	public bool Equals(PropHandle other)
	{
		return real.Equals(other.real);
	}

	public override bool Equals(object obj)
	{
		if(obj is PropHandle a)
			return Equals(a);
		return false;
	}

	public static bool operator==(PropHandle a, PropHandle b)
	{
		return a.Equals(b);
	}
	public static bool operator!=(PropHandle a, PropHandle b)
	{
		return !(a == b);
	}
	public override int GetHashCode()
	{
		return real.GetHashCode();
	}
}
public class UnManagedArray<T> : UnmanagedArray2D, IDisposable, ICloneable where T : unmanaged
{
	public unsafe T* data {get; private set;}
	public int size {get; private set;}

	/// <summary>
	/// The block comes from native malloc and is not zeroed; call zeroMemory if cleared contents
	/// are needed.
	/// </summary>
	public unsafe UnManagedArray(int size)
	{
		this.size = size;
		data = (T*)NativeFuncs.malloc(size * sizeof(T));
		GC.AddMemoryPressure(size * sizeof(T));
	}
	public unsafe int sizeInBytes => size * sizeof(T);
	public unsafe void* bytes => data;
	/// <summary>
	/// Called with true from Dispose and false from the finalizer. Clearing data afterwards makes a
	/// second call skip the free and leaves size at 0.
	/// </summary>
	unsafe void Dispose(bool disposing)
	{
		if(disposing)
			GC.SuppressFinalize(this);
		if(data != null)
		{
			NativeFuncs.free((IntPtr)data);
			GC.RemoveMemoryPressure(size * sizeof(T));
			data = null;
			size = 0;
		}
		
	}
	public void Dispose()
	{
		Dispose(true);
	}
	~UnManagedArray()
	{
		Dispose(false);
	}
	/// <summary>
	/// Returns the address of element i inside the native block, computed from data with no check
	/// against size.
	/// </summary>
	public unsafe T* get(int i)
	{
		return &data[i];
	}
	public unsafe void zeroMemory()
	{
		NativeFuncs.memset((IntPtr)data, 0, (UIntPtr)(size * sizeof(T)));
	}
	/// <summary>
	/// After the resize, the pressure registered for the old size is removed and the new size is
	/// added. With zeroNew, only the grown tail is cleared: for int and 4 to 6 elements, 8 bytes
	/// from data+4 are set to zero.
	/// </summary>
	public unsafe void realloc(int newSize, bool zeroNew = false)
	{
		var oldSize = size;
		size = newSize;
		data = (T*)NativeFuncs.realloc((IntPtr)data, size * sizeof(T));
		SUtil.ReleaseAssert(data != null);
		GC.RemoveMemoryPressure(oldSize * sizeof(T));
		GC.AddMemoryPressure(size * sizeof(T));
		if(size > oldSize && zeroNew)
		{
			var start = (IntPtr)(data + oldSize);
			var len = (ulong)(size - oldSize) * (ulong)sizeof(T);
			NativeFuncs.memset(start, 0, (UIntPtr)len);
		}
	}
	/// <summary>
	/// The byte count must divide evenly by sizeof(T); for int, 12 bytes becomes 3 elements.
	/// </summary>
	public unsafe void reallocInBytes(int newByteSize, bool zeroNew = false)
	{
		SUtil.ReleaseAssert(newByteSize % sizeof(T) == 0);
		realloc(newByteSize / sizeof(T), zeroNew);
	}
	/// <summary>
	/// Copies all size elements byte for byte into a newly allocated array of the same length.
	/// </summary>
	public virtual unsafe object Clone()
	{
		var a = new UnManagedArray<T>(size);
		NativeFuncs.memcpy((IntPtr)a.data, (IntPtr)data, size * sizeof(T));
		return a;
	}
}
