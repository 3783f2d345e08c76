/*
 * Tracks key state in its own arrays so key-down edges are read between calls to update, not from
 * Unity's per-frame edge state. Each update copies the current state to previous, then polls every
 * defined KeyCode.
 */
using System.Linq;
using UnityEngine;

public static class InputFixed
{
    static bool[] previous;
    static bool[] current;
    private static int maxValue;
    
    static InputFixed()
    {
        // The arrays hold the largest KeyCode value plus one, so any code indexes directly;
        // undefined values in that range stay false.
        maxValue = System.Enum.GetValues(typeof(KeyCode)).Cast<KeyCode>().Select(x => (int) x).Max() + 1;
        previous = new bool[maxValue];
        current = new bool[maxValue];
    }
 
    public static void update()
    {
        // Copying before polling makes GetKeyDown true for exactly one update after a press.
        System.Array.Copy(current, previous, maxValue);
        for (int i = 0; i < maxValue; i++)
        {
            if(System.Enum.IsDefined(typeof(KeyCode), i))
                current[i] = Input.GetKey((KeyCode) i);
        }
    }
 
    public static bool GetKeyDown(KeyCode key)
    {
        return current[(int) key] && !previous[(int) key];
    }
 
    //button == 0 -> left mouse; button == 1 -> right mouse; button == 2 -> middle; 3,4,5 ...
    public static bool GetMouseButtonDown(int button)
    {
        SUtil.ReleaseAssert(button <= 6, "");
        // Mouse buttons are consecutive KeyCodes from Mouse0, so button 2 maps to Mouse2.
        return GetKeyDown(KeyCode.Mouse0 + button);
    }
}
