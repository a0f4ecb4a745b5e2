/*
 * Decodes the native general-information record into managed strings plus a device type. Six fixed
 * 256-element byte buffers are decoded as UTF-8 and one 256-element buffer as UTF-16. All are read
 * into spans first and then decoded in one object initializer.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SelviVik;

public sealed class CallaLorGeneralInformations
{
    public string SerialNumber { get; init; } = string.Empty;
    public string ProductName { get; init; } = string.Empty;
    public string FirmwareVersion { get; init; } = string.Empty;
    public string LibraryVersion { get; init; } = string.Empty;
    public string DriverVersion { get; init; } = string.Empty;
    public string DevicePath { get; init; } = string.Empty;
    public string CustomId { get; init; } = string.Empty;
    public CallaLorDeviceType DeviceType { get; init; }

    internal static CallaLorGeneralInformations FromNative(in Native.CallaLorGeneralInformations n)
    {
        // Each span starts at the buffer's first inline element and is 256 elements long. Decoding
        // stops at the first NUL, so a buffer of all zero bytes yields an empty string.
        ReadOnlySpan<sbyte> serial = MemoryMarshal.CreateReadOnlySpan(ref Unsafe.AsRef(in n.serial_number.e0),
            256);
        ReadOnlySpan<sbyte> product = MemoryMarshal.CreateReadOnlySpan(ref Unsafe.AsRef(in n.product_name.e0),
            256);
        ReadOnlySpan<sbyte> firmware = MemoryMarshal.CreateReadOnlySpan(ref Unsafe.AsRef(in n.firmware_version.e0),
            256);
        ReadOnlySpan<sbyte> library = MemoryMarshal.CreateReadOnlySpan(ref Unsafe.AsRef(in n.library_version.e0),
            256);
        ReadOnlySpan<sbyte> driver = MemoryMarshal.CreateReadOnlySpan(ref Unsafe.AsRef(in n.driver_version.e0),
            256);
        ReadOnlySpan<sbyte> path = MemoryMarshal.CreateReadOnlySpan(ref Unsafe.AsRef(in n.device_path.e0),
            256);
        // The custom id is stored as 16-bit units rather than bytes, so it is viewed as ushort and
        // decoded as UTF-16.
        ReadOnlySpan<ushort> custom = MemoryMarshal.CreateReadOnlySpan(ref Unsafe.AsRef(in n.custom_id.e0),
            256);

        return new CallaLorGeneralInformations
        {
            SerialNumber = NativeConvert.DecodeUtf8(serial),
            ProductName = NativeConvert.DecodeUtf8(product),
            FirmwareVersion = NativeConvert.DecodeUtf8(firmware),
            LibraryVersion = NativeConvert.DecodeUtf8(library),
            DriverVersion = NativeConvert.DecodeUtf8(driver),
            DevicePath = NativeConvert.DecodeUtf8(path),
            CustomId = NativeConvert.DecodeUtf16(custom),
            DeviceType = (CallaLorDeviceType)n.device_type,
        };
    }
}
