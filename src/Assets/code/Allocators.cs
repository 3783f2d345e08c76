/*
 * Hands out fixed-size unmanaged structs from one growable array and names them by SlabHandle,
 * which is a 1-based slot index plus a generation. allocate takes the first free slot or doubles
 * the array, then marks the slot allocated, stores its index and bumps its generation. get and
 * tryGet turn a handle back into a pointer only when the slot is allocated and its generation
 * still matches. free zeroes the slot but keeps the generation, so handles to a reused slot stop
 * resolving.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

public struct SlabHeader
{
    // high bit of _indexAndAllocated is used to track allocated state
    uint _indexAndAllocated;

    public uint generation;

    public bool allocated
    {
        get => (_indexAndAllocated & 0x8000_0000) != 0;
        set
        {
            // Keeps the low 31 index bits and replaces only bit 31; e.g. 0x8000_0005 set to false
            // becomes 0x0000_0005.
            var index = _indexAndAllocated & 0x7fff_ffff;
            var allocatedBit = value ? 0x8000_0000 : 0;
            _indexAndAllocated = index | allocatedBit;
        }
    }

    // Save index as 1-based so that we can zero memory when allocating UnManagedArray
    public int index
    {
        get => (int) (_indexAndAllocated & 0x7fff_ffff);
        set
        {
            SUtil.DebugAssert(value >= 0, "");
            // A non-negative int fits in the low 31 bits, so the allocated bit kept here is not
            // disturbed.
            var allocatedBits = _indexAndAllocated & 0x8000_0000;
            _indexAndAllocated = allocatedBits | (uint) value;
        }
    }
}

public struct SlabHandle : IEquatable<SlabHandle>
{
    /** 1-based index, value of 0 indicates a null handle */
    public int v;

    public uint generation;

    public static SlabHandle Null => new SlabHandle {v = 0, generation = 0};

    public bool Equals(SlabHandle other)
    {
        return v == other.v && generation == other.generation;
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(v, generation);
    }
}

public unsafe abstract class SlabAllocator<T> where T : unmanaged
{
    public UnManagedArray<T> slabs;

    protected SlabAllocator(int initialSize = 256)
    {
        // Verify that header is in the right position
        var field = typeof(T).GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)[0];
        SUtil.DebugAssert(field.FieldType == typeof(SlabHeader), "");
        SUtil.DebugAssert(Marshal.OffsetOf(typeof(T), field.Name) == IntPtr.Zero, "");

        slabs = new UnManagedArray<T>(initialSize);
        slabs.zeroMemory();
    }

    protected T* get(SlabHandle handle)
    {
        // Handles are 1-based, so a null handle (v = 0) gives -1 and fails the range check.
        var index = handle.v - 1;
        SUtil.ReleaseAssert(index >= 0 && index < slabs.size, "");

        var slab = (SlabHeader*) slabs.get(index);
        SUtil.ReleaseAssert(slab->allocated, "");
        SUtil.ReleaseAssert(slab->generation == handle.generation, "");
        return (T*) slab;
    }

    protected T* tryGet(SlabHandle handle)
    {
        var index = handle.v - 1;
        if (index < 0 || index >= slabs.size)
        {
            return null;
        }

        var slab = (SlabHeader*) slabs.get(index);
        if (!slab->allocated)
        {
            return null;
        }

        if (slab->generation != handle.generation)
        {
            return null;
        }

        return (T*) slab;
    }

    protected SlabHandle allocate()
    {
        // Linear scan: the first unallocated slot is reused, so the cost grows with the array
        // size.
        var indexToAllocate = -1;
        for (var i = 0; i < slabs.size; ++i)
        {
            var slab = (SlabHeader*) slabs.get(i);
            if (!slab->allocated)
            {
                indexToAllocate = i;
                break;
            }
        }

        // no free slabs, realloc
        if (indexToAllocate == -1)
        {
            var initialSize = slabs.size;
            // Doubling from 0 would stay 0, hence the Max; e.g. a full array of 4 grows to 8 and
            // slot 4 is used.
            slabs.realloc(Math.Max(1, initialSize * 2), true);
            indexToAllocate = initialSize;
        }

        var item = (SlabHeader*) slabs.get(indexToAllocate);
        item->allocated = true;
        // Stored 1-based: slot 4 gets index 5, which becomes the handle's v.
        item->index = indexToAllocate + 1;

        // increase generation so that we invalidate dangling handles
        item->generation += 1;

        return fabricateHandleFromPointer((T*) item);
    }

    public static SlabHandle fabricateHandleFromHeader(SlabHeader header)
    {
        return new SlabHandle
        {
            v = header.index,
            generation = header.generation
        };
    }

    protected static SlabHandle fabricateHandleFromPointer(T* item)
    {
        return fabricateHandleFromHeader(*(SlabHeader*) item);
    }

    protected void free(SlabHandle handle)
    {
        var slab = (SlabHeader*) get(handle);
        SUtil.ReleaseAssert(slab->allocated, "");
        var generation = slab->generation;
        // Zeroing clears the allocated bit and index; restoring the generation makes the next
        // allocate of this slot move it one higher, so handles made before this free fail the
        // generation check in get.
        NativeFuncs.memset((IntPtr) slab, 0, (UIntPtr) sizeof(T));
        slab->generation = generation;
    }
}
