using System.Runtime.InteropServices;

namespace SelviVik.Native;

/// <summary>Digital I/O resources and restrictions defined by the device.</summary>
[StructLayout(LayoutKind.Sequential)]
internal struct DigitalInformations
{
    public byte number_inputs;
    public byte number_outputs;
    public byte number_of_ports;
    /// <summary>
    /// The three bytes above are followed by padding before this 32-bit mask.
    /// </summary>
    public uint interrupt_mask;
}
