/*
 * Exposes the timers of one device as thin wrappers over native calls. Each method pins the
 * device's UTF-8 id bytes and passes them as a pointer to the native function, together with the
 * timer index. It then hands the returned status to SelviVikException.ThrowIfError, which turns an
 * error status into an exception. No state is kept besides the owning device, and results read
 * through out pointers are returned only after the status check has passed.
 */
using static SelviVik.Native.PInvoke;

namespace SelviVik;

/// <summary>Timer status snapshot.</summary>
public sealed record TimerStatus(
    uint Value,
    bool IsStarted,
    bool SoftwareTrigger,
    bool HasExpired
);


/// <summary>Programmable timers.</summary>
public sealed class Timer {
    private readonly Device _device;
    /// <summary>
    /// The owning device supplies the id bytes for every native call; the constructor is internal,
    /// so instances are created from inside the library.
    /// </summary>
    internal Timer(Device device) => _device = device;

    /// <summary>Initializes timer <paramref name="timerId"/>.</summary>
    public unsafe void InitTimer(byte timerId, TimebaseUnits timebase, ushort reloadValue, uint options) {
        uint raw;
        // Pinning keeps the id array from moving during the native call; the pointer is valid only
        // inside this block, which is why the call sits inside it.
        fixed (byte* pId = _device.IdUtf8) {
            // The timebase enum is cast by its numeric value, so Millisecond passes 1, and options
            // are forwarded unchanged as a raw bit mask.
            raw = CallaLorInitTimer(
                (sbyte*)pId,
                timerId,
                (Native.TIMEBASE_UNITS)timebase,
                reloadValue,
                options
            );
        }
        SelviVikException.ThrowIfError(raw);
    }
    /// <summary>Sets the custom timer frequency.</summary>
    public unsafe void SetCustomTimerFrequency(uint frequency) {
        uint raw;
        fixed (byte* pId = _device.IdUtf8) {
            raw = CallaLorSetCustomTimerFrequency((sbyte*)pId, frequency);
        }
        SelviVikException.ThrowIfError(raw);
    }
    /// <summary>Starts timer <paramref name="timerId"/>.</summary>
    public unsafe void StartTimer(byte timerId) {
        uint raw;
        fixed (byte* pId = _device.IdUtf8) {
            raw = CallaLorStartTimer((sbyte*)pId, timerId);
        }
        SelviVikException.ThrowIfError(raw);
    }
    /// <summary>Stops timer <paramref name="timerId"/>.</summary>
    public unsafe void StopTimer(byte timerId) {
        uint raw;
        fixed (byte* pId = _device.IdUtf8) {
            raw = CallaLorStopTimer((sbyte*)pId, timerId);
        }
        SelviVikException.ThrowIfError(raw);
    }
    /// <summary>Reads timer <paramref name="timerId"/>'s current value.</summary>
    public unsafe uint ReadTimerValue(byte timerId) {
        uint value;
        uint raw;
        fixed (byte* pId = _device.IdUtf8) {
            raw = CallaLorReadTimerValue(
                (sbyte*)pId, timerId, &value
            );
        }
        // Checked before returning, so a failed read throws instead of returning whatever the
        // native side left in value.
        SelviVikException.ThrowIfError(raw);
        return value;
    }
    /// <summary>Reads timer <paramref name="timerId"/>'s run/expired status.</summary>
    public unsafe TimerStatus ReadTimerStatus(byte timerId) {
        uint value;
        byte started, trigger, expired;
        uint raw;
        fixed (byte* pId = _device.IdUtf8) {
            raw = CallaLorReadTimerStatus(
                (sbyte*)pId, timerId, &value, &started, &trigger, &expired
            );
        }
        SelviVikException.ThrowIfError(raw);
        // Each flag byte becomes true for any non-zero value, not only 1.
        return new TimerStatus(
            value,
            started != 0,
            trigger != 0,
            expired != 0
        );
    }
    /// <summary>Triggers timer <paramref name="timerId"/> in software.</summary>
    public unsafe void TriggerTimer(byte timerId) {
        uint raw;
        fixed (byte* pId = _device.IdUtf8) {
            raw = CallaLorTriggerTimer((sbyte*)pId, timerId);
        }
        SelviVikException.ThrowIfError(raw);
    }
    /// <summary>Enables the interrupt for timer <paramref name="timerId"/>.</summary>
    public unsafe void EnableTimerInterrupt(byte timerId) {
        uint raw;
        fixed (byte* pId = _device.IdUtf8) {
            raw = CallaLorEnableTimerInterrupt((sbyte*)pId, timerId);
        }
        SelviVikException.ThrowIfError(raw);
    }
    /// <summary>Disables the interrupt for timer <paramref name="timerId"/>.</summary>
    public unsafe void DisableTimerInterrupt(byte timerId) {
        uint raw;
        fixed (byte* pId = _device.IdUtf8) {
            raw = CallaLorDisableTimerInterrupt((sbyte*)pId, timerId);
        }
        SelviVikException.ThrowIfError(raw);
    }
}
