/*
 * Copies the native PCI bus record into an immutable object. Scalar fields are assigned directly,
 * the six base address registers are snapshotted into a new array, and the native PCIe flag byte
 * becomes a bool.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SelviVik;

public sealed class CallaLorPciBusInformations
{
    public ushort VendorId { get; init; }
    public ushort DeviceId { get; init; }
    public uint Number { get; init; }
    public uint DeviceNumber { get; init; }
    public uint BusNumber { get; init; }
    public IReadOnlyList<ulong> BaseAddressRegister { get; init; } = Array.Empty<ulong>();
    public byte InterruptNumber { get; init; }
    public bool IsPcie { get; init; }

    internal static CallaLorPciBusInformations FromNative(in Native.CallaLorPCIBusInformations n)
    {
        // Reads a fixed six entries from the inline register array. The copy made by ToArray means
        // the list does not alias the native struct.
        ReadOnlySpan<ulong> bar = MemoryMarshal.CreateReadOnlySpan(ref Unsafe.AsRef(in n.base_address_register.e0),
            6);
        return new CallaLorPciBusInformations
        {
            VendorId = n.vendor_id,
            DeviceId = n.device_id,
            Number = n.number,
            DeviceNumber = n.device_number,
            BusNumber = n.bus_number,
            BaseAddressRegister = NativeConvert.ToArray(bar),
            InterruptNumber = n.interrupt_number,
            IsPcie = n.is_pcie != 0,
        };
    }
}
