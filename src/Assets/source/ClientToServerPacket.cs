using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

// 200 bytes (SystemHolder.doAsserts): playerData (40) + actionsSentCount (4) + 156 bytes of action slots.
// 15 whole InputActions don't fit in 156 bytes (PlacePropWithCostData alone holds two Vec3f), so each slot is
// stored as a length byte then the action's bytes without its trailing zeros; length 0 ends the list and reads
// back as an action whose type is default. Works for any unmanaged InputAction of at most 155 bytes.
[StructLayout(LayoutKind.Sequential)]
public unsafe struct ClientToServerPacket
{
    private const int actionBytes = 156;

    public PlayerData playerData;
    public int actionsSentCount;
    private fixed byte actions[actionBytes];

    /// <summary>
    /// Walks the length-prefixed slots up to index; past the end or at a zero length byte it
    /// returns default.
    /// </summary>
    public InputAction this[int index]
    {
        get
        {
            var action = default(InputAction);
            fixed (byte* bytes = actions)
            {
                var offset = 0;
                for (var i = 0; i <= index && offset < actionBytes && bytes[offset] != 0; i++)
                {
                    // Copies only the stored bytes; the rest of action stays zero, which restores
                    // the trimmed trailing zeros.
                    if (i == index) Buffer.MemoryCopy(bytes + offset + 1, &action, sizeof(InputAction), bytes[offset]);
                    offset += 1 + bytes[offset];
                }
            }

            return action;
        }
    }

    /// <summary>
    /// Size without trailing zero bytes; e.g. a 40-byte action whose last 12 bytes are zero packs
    /// to 28.
    /// </summary>
    private static int packedLength(InputAction action)
    {
        var bytes = (byte*)&action;
        var length = sizeof(InputAction);
        while (length > 0 && bytes[length - 1] == 0) length--;
        return length;
    }

    // fills the slots, oldest first, with the newest of these actions that fit
    public void setActions(List<InputAction> lastActions)
    {
        // Counts back from the newest while the next older one still fits with its length byte;
        // first ends at the oldest that fits.
        var first = lastActions.Count;
        var used = 0;
        while (first > 0 && used + 1 + packedLength(lastActions[first - 1]) <= actionBytes)
        {
            first--;
            used += 1 + packedLength(lastActions[first]);
        }

        fixed (byte* bytes = actions)
        {
            // Clearing leaves a zero length byte after the last slot, which ends the list when
            // read back.
            new Span<byte>(bytes, actionBytes).Clear();
            var offset = 0;
            for (var i = first; i < lastActions.Count; i++)
            {
                var action = lastActions[i];
                var length = packedLength(action);
                bytes[offset] = (byte)length;
                Buffer.MemoryCopy(&action, bytes + offset + 1, length, length);
                offset += 1 + length;
            }
        }
    }
}
