using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SelviVik.Native;

/// <summary>Watchdog resources and restrictions defined by the device.</summary>
/// <remarks>See <see cref="TimerInformations"/> — the same four-element reload arrays, on a watchdog.</remarks>
[StructLayout(LayoutKind.Sequential)]
internal struct WatchdogInformations
{
    public byte number_watchdogs;
    /// <summary>
    /// Matches the TimerInformations layout, with the same padding after the count.
    /// </summary>
    public _max_reload_value_e__FixedBuffer max_reload_value;
    public uint valid_options;
    /// <summary>
    /// Four minimum values, paired index by index with max_reload_value.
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
