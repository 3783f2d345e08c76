/*
 * Names a platform end either by a PropNetworkIdentifier or by a position, both kept in one
 * overlapping Union with isPlatform telling which to read; valid is false in a default value, so
 * INVALID and any unset point report isInvalid.
 */
using System.Runtime.InteropServices;
using UnityEngine;

// a platform end inside an action: an existing platform, or a point where a new one goes
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public unsafe struct PlatformPointNetworkIdentifier
{
    [StructLayout(LayoutKind.Explicit)]
    public struct Union
    {
        [FieldOffset(0)] public PropNetworkIdentifier platform;
        [FieldOffset(0)] public Vec3f position;
    }

    public static readonly PlatformPointNetworkIdentifier INVALID = default;

    public Union u;
    public bool isPlatform;
    public bool grounded;
    private bool valid;

    public PlatformPointNetworkIdentifier(Prop* platform)
    {
        // Zeroing u first leaves no byte of the union undefined and makes it fully assigned before
        // one of its views is written.
        u = default;
        u.platform = new PropNetworkIdentifier(platform);
        isPlatform = true;
        grounded = platform->data.platform.grounded;
        valid = true;
    }

    public PlatformPointNetworkIdentifier(Vec3f position, bool grounded)
    {
        u = default;
        u.position = position;
        isPlatform = false;
        this.grounded = grounded;
        valid = true;
    }

    public bool isInvalid()
    {
        return !valid;
    }

    public Vector3 getPosition(World world)
    {
        // Invalid points and platforms the world no longer has both give Utils.INVALID_VECTOR3.
        if (!valid) return Utils.INVALID_VECTOR3;
        if (!isPlatform) return u.position;

        var platform = u.platform.tryGet(world);
        return platform != null ? platform->position : Utils.INVALID_VECTOR3;
    }
}
