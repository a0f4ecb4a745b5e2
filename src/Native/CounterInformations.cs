using System.Runtime.InteropServices;

namespace SelviVik.Native;

/// <summary>Counter resources and restrictions defined by the device.</summary>
[StructLayout(LayoutKind.Sequential)]
internal struct CounterInformations
{
    public byte number_counters;
    /// <summary>
    /// Sequential layout puts padding before this uint, so the byte count and this field cannot be
    /// reordered freely.
    /// </summary>
    public uint max_reload_value;
    /// <summary>The supported counter options.</summary>
    public uint valid_options;
}
