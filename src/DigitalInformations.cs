/*
 * Copies the native digital I/O capability record field by field: input, output and port counts
 * and the interrupt mask. No value is checked on the way.
 */
namespace SelviVik;

public sealed class DigitalInformations
{
    public byte NumberInputs { get; init; }
    public byte NumberOutputs { get; init; }
    public byte NumberOfPorts { get; init; }
    public uint InterruptMask { get; init; }

    internal static DigitalInformations FromNative(in Native.DigitalInformations n) => new()
    {
        NumberInputs = n.number_inputs,
        NumberOutputs = n.number_outputs,
        NumberOfPorts = n.number_of_ports,
        InterruptMask = n.interrupt_mask,
    };
}
