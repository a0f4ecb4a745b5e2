using System.Runtime.CompilerServices;

namespace SelviVik.Native;

/// <summary>An interrupt as it arrives from the device.</summary>
internal struct InterruptData
{
    public uint interrupt_source;
    public uint interrupt_mask;
    /// <summary>The number of filled arguments.</summary>
    public uint arg_count;
    /// <summary>
    /// Only the first arg_count of the 32 entries are filled.
    /// </summary>
    public _args_e__FixedBuffer args;
    [InlineArray(32)] public struct _args_e__FixedBuffer
    {
        public uint e0;
    }
}
