/*
 * Implements the C memory calls and process exit on NativeMemory and Environment, keeping C's
 * argument order with sizes given as long or UIntPtr.
 */
using System;
using System.Runtime.InteropServices;

// C memory functions and process exit, written with portable .NET
public static unsafe class NativeFuncs
{
    public static IntPtr malloc(long size) => (IntPtr) NativeMemory.Alloc((nuint) size);
    public static IntPtr realloc(IntPtr ptr, long size) => (IntPtr) NativeMemory.Realloc((void*) ptr, (nuint) size);
    public static void free(IntPtr ptr) => NativeMemory.Free((void*) ptr);
    public static void memset(IntPtr ptr, int value, UIntPtr count) => NativeMemory.Fill((void*) ptr, count, (byte) value);
    /// <summary>
    /// NativeMemory.Copy takes the source first, so the arguments are swapped to keep memcpy's
    /// (dest, src) order.
    /// </summary>
    public static void memcpy(IntPtr dest, IntPtr src, long count) => NativeMemory.Copy((void*) src, (void*) dest, (nuint) count);

    public static IntPtr GetCurrentProcess() => (IntPtr) Environment.ProcessId;

    public static bool TerminateProcess(IntPtr process, uint exitCode)
    {
        Console.Out.Flush();
        Console.Error.Flush();
        Environment.Exit((int) exitCode);
        return true;
    }
}
