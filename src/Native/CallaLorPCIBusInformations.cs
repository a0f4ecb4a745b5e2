/*
 * Describes a device's PCI identity, location, interrupt line and base addresses; sequential
 * layout keeps the field order fixed for native interop.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SelviVik.Native;

/// <summary>PCI bus information for a device.</summary>
[StructLayout(LayoutKind.Sequential)]
internal struct CallaLorPCIBusInformations
{
    public ushort vendor_id;
    public ushort device_id;
    public uint number;
    public uint device_number;
    public uint bus_number;
    public _base_address_register_e__FixedBuffer base_address_register;
    public byte interrupt_number;
    public byte is_pcie;

    /// <summary>
    /// Holds six 64-bit base address registers inline within the struct, with no separate array
    /// reference.
    /// </summary>
    [InlineArray(6)]
    public struct _base_address_register_e__FixedBuffer
    {
        public ulong e0;
    }
}
