/*
 * Holds assertion helpers and a list shuffle: ReleaseAssert and ReleaseAssertEqual throw an
 * Exception on failure, while DebugAssert has an empty body and does nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = System.Random;

// General Util
public class SUtil
{
    public static void ReleaseAssert(bool val, string message = "")
    {
        if (!val)
        {
            throw new Exception("assertion failed" + (message.Length == 0 ? "" : ": " + message));
        }
    }

    public static void ReleaseAssertEqual(int expected, int actual)
    {
        if (expected != actual) throw new Exception($"assertion failed, expected: {expected}, actual: {actual}");
    }

    public static void DebugAssert(bool val, string message = "")
    {
    }

    /// <summary>
    /// Fisher–Yates from the back: each step swaps position n with a random k in 0..n, so every
    /// ordering is equally likely; lists of 0 or 1 items are left unchanged.
    /// </summary>
    public static void shuffle<T>(IList<T> list, Random random)
    {
        var n = list.Count;
        while (n > 1)
        {
            n--;
            var k = random.Next(n + 1);
            var value = list[k];
            list[k] = list[n];
            list[n] = value;
        }
    }
}
