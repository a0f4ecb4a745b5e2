/*
 * Wraps the watchdogs of one device in the same pattern as the timers. Each method pins the
 * device's UTF-8 id, calls the matching native watchdog function with the watchdog index, and
 * throws through SelviVikException.ThrowIfError when the returned status signals an error. The
 * class holds only its owning device. Status reads come back as a WatchdogStatus record built from
 * the current value and three flag bytes.
 */
using static SelviVik.Native.PInvoke;

namespace SelviVik;

/// <summary>Watchdog status snapshot.</summary>
public sealed record WatchdogStatus(
    uint Value,
    bool IsStarted,
    bool SoftwareTrigger,
    bool HasExpired
);


/// <summary>Watchdog timers.</summary>
public sealed class Watchdog {
    private readonly Device _device;
    /// <summary>
    /// The device reference is the only state; each call reads its IdUtf8 bytes again.
    /// </summary>
    internal Watchdog(Device device) => _device = device;

    /// <summary>Initializes watchdog <paramref name="watchdogId"/>.</summary>
    public unsafe void InitWatchdog(byte watchdogId, TimebaseUnits timebase, ushort reloadValue, uint options) {
        uint raw;
        // The fixed block pins the id array for the length of the native call, so the garbage
        // collector cannot move it while native code reads it.
        fixed (byte* pId = _device.IdUtf8) {
            // The timebase is passed by numeric value, so TimebaseUnits.Second arrives as 2;
            // reloadValue and options go through unchanged.
            raw = CallaLorInitWatchdog(
                (sbyte*)pId,
                watchdogId,
                (Native.TIMEBASE_UNITS)timebase,
                reloadValue,
                options
            );
        }
        SelviVikException.ThrowIfError(raw);
    }
    /// <summary>Starts watchdog <paramref name="watchdogId"/>.</summary>
    public unsafe void StartWatchdog(byte watchdogId) {
        uint raw;
        fixed (byte* pId = _device.IdUtf8) {
            raw = CallaLorStartWatchdog((sbyte*)pId, watchdogId);
        }
        SelviVikException.ThrowIfError(raw);
    }
    /// <summary>Stops watchdog <paramref name="watchdogId"/>.</summary>
    public unsafe void StopWatchdog(byte watchdogId) {
        uint raw;
        fixed (byte* pId = _device.IdUtf8) {
            raw = CallaLorStopWatchdog((sbyte*)pId, watchdogId);
        }
        SelviVikException.ThrowIfError(raw);
    }
    /// <summary>Reads watchdog <paramref name="watchdogId"/>'s current value.</summary>
    public unsafe uint ReadWatchdogValue(byte watchdogId) {
        uint value;
        uint raw;
        fixed (byte* pId = _device.IdUtf8) {
            raw = CallaLorReadWatchdogValue(
                (sbyte*)pId, watchdogId, &value
            );
        }
        // Throws before returning, so a caller never sees a value from a call whose status was an
        // error.
        SelviVikException.ThrowIfError(raw);
        return value;
    }
    /// <summary>Reads watchdog <paramref name="watchdogId"/>'s run/expired status.</summary>
    public unsafe WatchdogStatus ReadWatchdogStatus(byte watchdogId) {
        uint value;
        byte started, trigger, expired;
        uint raw;
        fixed (byte* pId = _device.IdUtf8) {
            raw = CallaLorReadWatchdogStatus(
                (sbyte*)pId, watchdogId, &value, &started, &trigger, &expired
            );
        }
        SelviVikException.ThrowIfError(raw);
        // Any non-zero byte reads as true; a started byte of 2, for instance, still yields
        // IsStarted true.
        return new WatchdogStatus(
            value,
            started != 0,
            trigger != 0,
            expired != 0
        );
    }
    /// <summary>Triggers watchdog <paramref name="watchdogId"/> in software.</summary>
    public unsafe void TriggerWatchdog(byte watchdogId) {
        uint raw;
        fixed (byte* pId = _device.IdUtf8) {
            raw = CallaLorTriggerWatchdog((sbyte*)pId, watchdogId);
        }
        SelviVikException.ThrowIfError(raw);
    }
    /// <summary>Enables the interrupt for watchdog <paramref name="watchdogId"/>.</summary>
    public unsafe void EnableWatchdogInterrupt(byte watchdogId) {
        uint raw;
        fixed (byte* pId = _device.IdUtf8) {
            raw = CallaLorEnableWatchdogInterrupt(
                (sbyte*)pId, watchdogId
            );
        }
        SelviVikException.ThrowIfError(raw);
    }
    /// <summary>Disables the interrupt for watchdog <paramref name="watchdogId"/>.</summary>
    public unsafe void DisableWatchdogInterrupt(byte watchdogId) {
        uint raw;
        fixed (byte* pId = _device.IdUtf8) {
            raw = CallaLorDisableWatchdogInterrupt(
                (sbyte*)pId, watchdogId
            );
        }
        SelviVikException.ThrowIfError(raw);
    }
}
