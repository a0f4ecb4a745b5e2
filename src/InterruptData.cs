/*
 * Converts a native interrupt record into a managed object. The source and mask are copied
 * directly, and only the used part of the fixed argument buffer is copied into a new array.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SelviVik;

public sealed class InterruptData
{
    public uint InterruptSource { get; init; }
    public uint InterruptMask { get; init; }
    public IReadOnlyList<uint> Args { get; init; } = Array.Empty<uint>();

    internal static InterruptData FromNative(in Native.InterruptData n)
    {
        // The count is capped at 32 so the span never reads past 32 elements. For example,
        // arg_count 40 yields 32 args, and 5 yields 5.
        int count = (int)Math.Min(n.arg_count, 32u);
        ReadOnlySpan<uint> args = MemoryMarshal.CreateReadOnlySpan(ref Unsafe.AsRef(in n.args.e0), count);
        return new InterruptData
        {
            InterruptSource = n.interrupt_source,
            InterruptMask = n.interrupt_mask,
            Args = NativeConvert.ToArray(args),
        };
    }
}
