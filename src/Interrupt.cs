using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using static SelviVik.Native.PInvoke;


namespace SelviVik;

/// <summary>
/// Thin wrapper over the card-wide interrupt calls for one device; each method passes the device's
/// UTF-8 id to the native layer and turns a nonzero-style error code into an exception via
/// ThrowIfError.
/// </summary>
public sealed class Interrupt {
    private readonly Device _device;
    private readonly string _deviceId;

    internal Interrupt(Device device, string deviceId) {
        _device = device;
        _deviceId = deviceId;
    }

    public unsafe void EnableCardInterrupts() {
        uint raw;
        // The id bytes are pinned only for the duration of the native call, so the native side
        // must not keep the pointer after it returns.
        fixed (byte* pId = _device.IdUtf8)
            raw = CallaLorEnableDeviceInterrupts((sbyte*)pId);
        // The native result is checked after the pinned block ends; any error status surfaces here
        // as a SelviVikException.
        SelviVikException.ThrowIfError(raw);
    }

    public unsafe void DisableCardInterrupts() {
        uint raw;
        fixed (byte* pId = _device.IdUtf8)
            raw = CallaLorDisableDeviceInterrupts((sbyte*)pId);
        SelviVikException.ThrowIfError(raw);
    }

    /// <summary>
    /// Tests the device's interrupt handling.
    /// </summary>
    public unsafe void TestDeviceInterrupts() {
        uint raw;
        fixed (byte* pId = _device.IdUtf8)
            raw = CallaLorTestDeviceInterrupts((sbyte*)pId);
        SelviVikException.ThrowIfError(raw);
    }

    /// <summary>
    /// Clears the card's interrupt FIFO buffer.
    /// </summary>
    public unsafe void ClearInterruptFifo() {
        uint raw;
        // Clearing the FIFO discards queued interrupt records, so events not yet delivered to a
        // handler are lost.
        fixed (byte* pId = _device.IdUtf8)
            raw = CallaLorClearInterruptFifo((sbyte*)pId);
        SelviVikException.ThrowIfError(raw);
    }

    #region Callback Registration

    // Maps device id (string) to its registered managed callback.
    private static readonly ConcurrentDictionary<string, InterruptHandler> Handlers = new();

    /// <summary>
    /// Registers <paramref name="handler"/> for this device's interrupts, replacing any earlier one.
    /// It runs on the native interrupt thread.
    /// </summary>
    public unsafe void SetInterruptCallback(InterruptHandler handler) {
        Handlers[_deviceId] = handler;
        uint raw;
        fixed (byte* pId = _device.IdUtf8)
            raw = CallaLorSetDeviceInterruptCallback((sbyte*)pId, &NativeBridge);
        SelviVikException.ThrowIfError(raw);
    }

    /// <summary>
    /// Static trampoline invoked by the C interrupt callback. Resolves the
    /// interrupted device, converts the marshalled data into the public
    /// <see cref="InterruptHandler"/> signature and dispatches it. Faults
    /// are swallowed: an exception escaping a native callback would crash
    /// the process.
    /// </summary>
    [UnmanagedCallersOnly(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    private static void NativeBridge(
        [Native.NativeTypeName("CALLALOR_DEVICE")] Native.CallaLorDeviceStruct interruptedDevice,
        Native.InterruptData data
    )
    {
        // Both the conversion of the native structs and the user handler run inside this try, so a
        // fault in either is dropped rather than reaching native code.
        try
        {
            var device = CallaLorDeviceStruct.FromNative(interruptedDevice);

            // Handlers are keyed by the converted device id; an interrupt for a device with no
            // registered entry is silently ignored.
            if (Handlers.TryGetValue(device.Id, out var handler))
                handler(device, InterruptData.FromNative(data));
        }
        catch
        {
            // Never let an exception propagate across the native boundary.
        }
    }

    #endregion
}
