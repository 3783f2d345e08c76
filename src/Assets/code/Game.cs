/*
 * Declares parts of three data types: NetUid, a 16-byte identifier built from a Guid or its string
 * form and compared with == through Equals; Inventory, holding a count per item id plus a packed
 * seen bit per id; and PlayerData, a player's id, position and camera angles.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;
using Random = System.Random;

public unsafe partial struct NetUid : IEquatable<NetUid>
{
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
    public fixed byte data[16];

    public static readonly NetUid Empty = new NetUid(Guid.Empty);

    public NetUid(string guid) : this(Guid.Parse(guid))
    {
    }

    public static bool operator ==(NetUid a, NetUid b)
    {
        return a.Equals(b);
    }

    public static bool operator !=(NetUid a, NetUid b)
    {
        return !a.Equals(b);
    }
}

public unsafe partial struct Inventory
{
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 19)]
    fixed int _count[19];

    /// <summary>
    /// One bit per item, rounded up to whole bytes: (19 + 7) / 8 = 3 bytes, 24 bits for 19 flags.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = (19 + 7) / 8)]
    fixed byte _seen[(19 + 7) / 8];

    public void adjustCount(InventoryItemPrototypeId id, int value)
    {
        // Reads the current count and writes back the sum, so a negative value lowers it.
        setCount(id, getCount(id) + value);
    }
}

public struct PlayerData
{
    public NetUid id;
    public Vec3f position;
    public Vec3f rotation;

    public PlayerData(NetUid id, FirstPersonController player)
    {
        this.id = id;
        position = player.transform.position;
        // Takes the camera's rotation as Euler angles, not the player body's.
        rotation = player.characterCamera.transform.rotation.eulerAngles;
    }

    /// <summary>
    /// 16 bytes of id plus 24 for the two vectors.
    /// </summary>
    public const int SizeOf = 16 + 24;
}
