/*
 * Pieces of the world state: a NetUid kept as 16 raw bytes and read as a Guid, per-item inventory
 * counts, a bit set of unlocked research, a fixed list of 32 player records, and WorldData joining
 * them with tick counters and a dirty flag.
 */
using System;
using System.Runtime.CompilerServices;

public unsafe partial struct NetUid
{
    public NetUid(Guid guid)
    {
        fixed (byte* ptr = data)
        {
            // TryWriteBytes and the span constructor in toGuid use the same byte order, so a
            // stored Guid reads back unchanged.
            guid.TryWriteBytes(new Span<byte>(ptr, 16));
        }
    }

    public Guid toGuid()
    {
        fixed (byte* ptr = data)
        {
            return new Guid(new ReadOnlySpan<byte>(ptr, 16));
        }
    }

    public bool Equals(NetUid other)
    {
        return toGuid() == other.toGuid();
    }

    public override bool Equals(object obj)
    {
        return obj is NetUid other && Equals(other);
    }

    public override int GetHashCode()
    {
        return toGuid().GetHashCode();
    }

    public override string ToString()
    {
        return toGuid().ToString();
    }
}

public unsafe partial struct Inventory
{
    public int getCount(InventoryItemPrototypeId id)
    {
        return _count[(byte) id];
    }

    public void setCount(InventoryItemPrototypeId id, int value)
    {
        _count[(byte) id] = value;
    }
}

public struct ResearchData
{
    private int _unlocked;

    public bool getUnlocked(ResearchId id) => Bit.get(_unlocked, (int) id);
    public void setUnlocked(ResearchId id, bool value) => Bit.set(ref _unlocked, (int) id, value);
}

/// <summary>
/// Holds 32 PlayerData inline in the struct; get and set accept indices 0 to 31.
/// </summary>
[InlineArray(32)]
public struct PlayerDataList
{
    private PlayerData _player;

    public PlayerData get(int i) => this[i];
    public void set(int i, PlayerData player) => this[i] = player;
}

public struct WorldData
{
    public bool dirty;
    public ulong currentTick;
    public ulong lastBucketUpdateTick;
    public ResearchData researchData;
    public Inventory inventory;
    public PlayerDataList players;
}
