/*
 * Wraps the per-port digital calls. Each one pins the device's cached UTF-8 id and throws
 * SelviVikException on a non-zero return. Port-wide values use a 32-bit word, while values for a
 * single port use one byte.
 */
using SelviVik.Native;

namespace SelviVik;

public sealed class DigitalIoPort
{
    private readonly Device _device;
    internal DigitalIoPort(Device device) => _device = device;

    /// <summary>
    /// All port directions are set from one mask in a single call; nothing here validates the mask.
    /// </summary>
    public void SetAllDigitalPortsDirections(uint directionMask)
    { unsafe { fixed (byte* p = _device.IdUtf8) SelviVikException.ThrowIfError(PInvoke.CallaLorSetAllDigitalPortsDirection((sbyte*)p, directionMask)); } }
    public uint GetAllDigitalPortDirections()
    { unsafe { fixed (byte* p = _device.IdUtf8) { uint v; SelviVikException.ThrowIfError(PInvoke.CallaLorGetAllDigitalPortDirections((sbyte*)p, &v)); return v; } } }
    /// <summary>
    /// One port's inputs fit in a single byte, so the result is a byte rather than the uint used
    /// for all inputs at once.
    /// </summary>
    public byte ReadAllDigitalInputsFromPort(byte portNumber)
    { unsafe { fixed (byte* p = _device.IdUtf8) { byte v; SelviVikException.ThrowIfError(PInvoke.CallaLorReadAllDigitalInputsFromPort((sbyte*)p, portNumber, &v)); return v; } } }
    /// <summary>
    /// The port number is the last parameter, matching the native argument order. The bool is sent
    /// as 1 or 0.
    /// </summary>
    public void WriteSingleDigitalOutputOnPort(byte channel, bool value, byte portNumber)
    { unsafe { fixed (byte* p = _device.IdUtf8) SelviVikException.ThrowIfError(PInvoke.CallaLorWriteSingleDigitalOutputOnPort((sbyte*)p, channel, (byte)(value ? 1 : 0), portNumber)); } }
    /// <summary>
    /// Only a byte mask is taken because it addresses the channels of one port.
    /// </summary>
    public void WriteAllDigitalOutputsOnPort(byte channelsMask, bool value, byte portNumber)
    { unsafe { fixed (byte* p = _device.IdUtf8) SelviVikException.ThrowIfError(PInvoke.CallaLorWriteAllDigitalOutputsOnPort((sbyte*)p, channelsMask, (byte)(value ? 1 : 0), portNumber)); } }
    public byte GetDigitalOutputsStatusFromPort(byte portNumber)
    { unsafe { fixed (byte* p = _device.IdUtf8) { byte v; SelviVikException.ThrowIfError(PInvoke.CallaLorGetDigitalOutputsStatusOnPort((sbyte*)p, portNumber, &v)); return v; } } }
}
