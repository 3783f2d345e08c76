/*
 * Holds one prop's prototype-specific data as overlapping views: each begins at offset 0, so the
 * struct takes the size of its largest view, and reading a view other than the one last written
 * reinterprets its bytes.
 */
using System.Runtime.InteropServices;

/**
 * Per prototype data of a prop, the views overlap
 */
[StructLayout(LayoutKind.Explicit)]
public struct PropExtraData
{
    [FieldOffset(0)] public JunkExtraData junk;
    [FieldOffset(0)] public RefreshableExtraData refreshable;
    [FieldOffset(0)] public ItemMakerExtraData itemMaker;
    [FieldOffset(0)] public MachineMakerExtraData machineMaker;
    [FieldOffset(0)] public CollectableExtraData collectable;
    [FieldOffset(0)] public TelepadExtraData telepad;
    [FieldOffset(0)] public PlatformExtraData platform;
}

public struct JunkExtraData
{
    public byte givenItem;
    public byte neededItem;
    /// <summary>
    /// With default sequential layout meshIndex sits at offset 4, after the two bytes and two of
    /// padding, inside the eight bytes of refreshable.nextRefreshTick.
    /// </summary>
    public int meshIndex;
}

public struct RefreshableExtraData
{
    public ulong nextRefreshTick;
    public int storedAmount;
    public int maxAmount;
    public ulong refreshTicks;
    public byte givenItem;
    public int amountPerPull;
}

public struct ItemMakerExtraData
{
    public InventoryItemPrototypeId recipe;
    public int storedCount;
    public int maxStored;
    public int inputCount;
    public int maxInput;
    public ulong nextMakeTick;
}

public struct MachineMakerExtraData
{
    public InventoryItemPrototypeId recipe;
    public int inputCount;
    public int maxInput;
    public ulong nextMakeTick;
    public PropHandle lastMachineCreated;
}

public struct CollectableExtraData
{
    public byte givenItem;
    public int amount;
}

public struct TelepadExtraData
{
    public int group;
}
