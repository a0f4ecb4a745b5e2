using SelviVik.Native;

namespace SelviVik;

/// <summary>
/// Static helpers for enumerating devices and creating <see cref="Device"/> handles.
/// </summary>
public static class DeviceDiscovery
{
    public static unsafe IReadOnlyList<Device> GetDevices()
    {
        byte count;
        SelviVikException.ThrowIfError(PInvoke.CallaLorGetNumberOfDevices(&count));
        // Returning early avoids asking the native list for zero entries.
        if (count == 0) return Array.Empty<Device>();

        // The native call fills exactly count entries. If the device count changes between the two
        // calls, the array may be too small.
        var infos = new Native.CallaLorDeviceStruct[count];
        fixed (Native.CallaLorDeviceStruct* p = infos) SelviVikException.ThrowIfError(PInvoke.CallaLorGetDeviceList(p));

        var result = new Device[count];
        // Each entry is copied into managed objects, so result does not keep referencing the
        // native buffer.
        for (int i = 0; i < count; i++) result[i] = new Device(CallaLorDeviceStruct.FromNative(in infos[i]));
        return result;
    }

    public static unsafe Device GetDeviceFromId(string deviceId)
    {
        Native.CallaLorDeviceStruct info;
        // The name is passed as NUL-terminated UTF-8, and an unknown name surfaces as a
        // SelviVikException.
        fixed (byte* p = Utf8.Bytes(deviceId)) SelviVikException.ThrowIfError(PInvoke.CallaLorGetDeviceStructFromDeviceName((sbyte*)p, &info));
        return new Device(CallaLorDeviceStruct.FromNative(in info));
    }
}
