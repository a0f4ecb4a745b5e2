using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SelviVik.Native;

/// <summary>Timer resources and restrictions defined by the device.</summary>
/// <remarks>
/// <c>max_reload_value</c> and <c>min_reload_value</c> are arrays of four 16-bit values.
/// </remarks>
[StructLayout(LayoutKind.Sequential)]
internal struct TimerInformations
{
    public byte number_timers;
    /// <summary>
    /// Four ushort entries, likely one per timebase unit, as in TIMEBASE_UNITS.
    /// </summary>
    public _max_reload_value_e__FixedBuffer max_reload_value;
    /// <summary>The supported timer options.</summary>
    public uint valid_options;
    /// <summary>
    /// Same four-entry shape as max_reload_value; keep the two arrays in step.
    /// </summary>
    public _min_reload_value_e__FixedBuffer min_reload_value;

    [InlineArray(4)]
    public struct _max_reload_value_e__FixedBuffer
    {
        public ushort e0;
    }

    [InlineArray(4)]
    public struct _min_reload_value_e__FixedBuffer
    {
        public ushort e0;
    }
}
