/*
 * Wraps the device-wide digital input and output calls. Each method pins the device's cached
 * NUL-terminated UTF-8 id, passes it to the native function and throws SelviVikException on a
 * non-zero return. Bools go in as 1 or 0, and managed event enums are cast to their native
 * counterparts.
 */
using SelviVik.Native;

namespace SelviVik;

public sealed class DigitalIo
{
    private readonly Device _device;
    internal DigitalIo(Device device) => _device = device;

    /// <summary>
    /// The native call writes one byte per input. Any non-zero byte reads as true.
    /// </summary>
    public bool ReadSingleDigitalInput(byte channel)
    { unsafe { fixed (byte* p = _device.IdUtf8) { byte v; SelviVikException.ThrowIfError(PInvoke.CallaLorReadSingleDigitalInput((sbyte*)p, channel, &v)); return v != 0; } } }
    /// <summary>
    /// The inputs come back packed into a single 32-bit word, returned unchanged.
    /// </summary>
    public uint ReadAllDigitalInput()
    { unsafe { fixed (byte* p = _device.IdUtf8) { uint v; SelviVikException.ThrowIfError(PInvoke.CallaLorReadAllDigitalInputs((sbyte*)p, &v)); return v; } } }
    /// <summary>
    /// The bool is sent as 1 for true and 0 for false, which is the same encoding used by every
    /// setter in this class.
    /// </summary>
    public void WriteSingleDigitalOutput(byte channel, bool value)
    { unsafe { fixed (byte* p = _device.IdUtf8) SelviVikException.ThrowIfError(PInvoke.CallaLorWriteSingleDigitalOutput((sbyte*)p, channel, (byte)(value ? 1 : 0))); } }
    /// <summary>
    /// The whole channels word and one value flag go to the native call together. The word is not
    /// checked against the device's output count.
    /// </summary>
    public void WriteAllDigitalOutput(uint channels, bool value)
    { unsafe { fixed (byte* p = _device.IdUtf8) SelviVikException.ThrowIfError(PInvoke.CallaLorWriteAllDigitalOutputs((sbyte*)p, channels, (byte)(value ? 1 : 0))); } }

    /// <summary>
    /// The managed enum is cast to the native enum by its underlying number. The two must keep the
    /// same member values, or the wrong event type reaches the device.
    /// </summary>
    public void SetInterruptEventForInputs(uint channels, DigitalEventType eventType)
    { unsafe { fixed (byte* p = _device.IdUtf8) SelviVikException.ThrowIfError(PInvoke.CallaLorSetInterruptEventForInputs((sbyte*)p, channels, (DIGITAL_EVENT_TYPE)eventType)); } }
    public void SetInterruptEventForOneInput(byte channel, DigitalEventType eventType)
    { unsafe { fixed (byte* p = _device.IdUtf8) SelviVikException.ThrowIfError(PInvoke.CallaLorSetInterruptEventForOneInput((sbyte*)p, channel, (DIGITAL_EVENT_TYPE)eventType)); } }
    public void SetInterruptLogicForPort(byte portNumber, DigitalEventLogic eventLogic)
    { unsafe { fixed (byte* p = _device.IdUtf8) SelviVikException.ThrowIfError(PInvoke.CallaLorSetInterruptLogicForPort((sbyte*)p, portNumber, (DIGITAL_EVENT_LOGIC)eventLogic)); } }

    public uint GetDigitalOutputStatus()
    { unsafe { fixed (byte* p = _device.IdUtf8) { uint v; SelviVikException.ThrowIfError(PInvoke.CallaLorGetDigitalOutputsStatus((sbyte*)p, &v)); return v; } } }
    /// <summary>
    /// The two flags are encoded independently as 1 or 0, so either can be enabled alone.
    /// </summary>
    public void SetOutputInterrupt(bool enableVcc, bool enableCc)
    { unsafe { fixed (byte* p = _device.IdUtf8) SelviVikException.ThrowIfError(PInvoke.CallaLorSetDigitalOutputInterrupt((sbyte*)p, (byte)(enableVcc ? 1 : 0), (byte)(enableCc ? 1 : 0))); } }
    /// <summary>
    /// Both public wrappers share SetOutputMemory, sending 1 to turn it on and 0 to turn it off.
    /// </summary>
    public void SetOutputMemoryOn()  => SetOutputMemory(1);
    public void SetOutputMemoryOff() => SetOutputMemory(0);
    private void SetOutputMemory(byte enable)
    { unsafe { fixed (byte* p = _device.IdUtf8) SelviVikException.ThrowIfError(PInvoke.CallaLorSetOutputMemory((sbyte*)p, enable)); } }
    public void EnableDigitalInterrupt()  { unsafe { fixed (byte* p = _device.IdUtf8) SelviVikException.ThrowIfError(PInvoke.CallaLorEnableDigitalInterrupt((sbyte*)p)); } }
    public void DisableDigitalInterrupt() { unsafe { fixed (byte* p = _device.IdUtf8) SelviVikException.ThrowIfError(PInvoke.CallaLorDisableDigitalInterrupt((sbyte*)p)); } }
}
