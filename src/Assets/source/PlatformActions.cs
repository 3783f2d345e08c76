/*
 * Wraps platform placing and deleting as input actions whose apply hands the work to
 * PlatformLogic; DeletePlatformData passes null when its prop is gone, which tryDelete ignores.
 */
using System.Runtime.InteropServices;

// platform mode's actions (PlatformInteraction), the rules are in PlatformLogic
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct PlacePlatformData
{
    public PlatformPointNetworkIdentifier start;
    public PlatformPointNetworkIdentifier end;

    public void apply(World world)
    {
        PlatformLogic.tryPlace(world, start, end);
    }
}

public struct DeletePlatformData
{
    public PropNetworkIdentifier platform;

    public unsafe void apply(World world)
    {
        PlatformLogic.tryDelete(world, platform.tryGet(world));
    }
}
