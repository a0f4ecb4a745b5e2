/*
 * Counter methods pass the counter index through to the native call unchecked. Values come back
 * through native out-parameters in stack locals. ReadCounterStatus folds its three flag bytes into
 * one CounterStatus record.
 */
using SelviVik.Native;

namespace SelviVik;

/// <summary>
/// The current counter value plus three flags. Each flag is set when the matching native byte is
/// non-zero, so any non-zero byte, not only 1, reads as true.
/// </summary>
public sealed record CounterStatus(uint Value, bool IsStarted, bool SoftwareTrigger, bool HasExpired);

/// <summary>
/// Counter operations for one device. Each call pins the cached id bytes and throws
/// SelviVikException on a non-zero return.
/// </summary>
public sealed class Counter
{
    private readonly Device _device;
    internal Counter(Device device) => _device = device;

    /// <summary>
    /// The reload value and options word are forwarded unchanged. No range check is made against
    /// the device's reported counter limits.
    /// </summary>
    public void InitCounter(byte counterId, uint reloadValue, uint options)
    { unsafe { fixed (byte* p = _device.IdUtf8) SelviVikException.ThrowIfError(PInvoke.CallaLorInitCounter((sbyte*)p, counterId, reloadValue, options)); } }
    public void StartCounter(byte counterId) { unsafe { fixed (byte* p = _device.IdUtf8) SelviVikException.ThrowIfError(PInvoke.CallaLorStartCounter((sbyte*)p, counterId)); } }
    public void StopCounter(byte counterId) { unsafe { fixed (byte* p = _device.IdUtf8) SelviVikException.ThrowIfError(PInvoke.CallaLorStopCounter((sbyte*)p, counterId)); } }
    /// <summary>
    /// If the native call fails, ThrowIfError throws before the local is returned, so a caller
    /// never sees a value from a failed read.
    /// </summary>
    public uint ReadCounterValue(byte counterId) { unsafe { fixed (byte* p = _device.IdUtf8) { uint v; SelviVikException.ThrowIfError(PInvoke.CallaLorReadCounterValue((sbyte*)p, counterId, &v)); return v; } } }
    public CounterStatus ReadCounterStatus(byte counterId)
    { unsafe { fixed (byte* p = _device.IdUtf8) { uint v; byte s, t, e;
                SelviVikException.ThrowIfError(PInvoke.CallaLorReadCounterStatus((sbyte*)p, counterId, &v, &s, &t, &e));
                return new CounterStatus(v, s != 0, t != 0, e != 0); } } }
    public void EnableCounterInterrupt(byte counterId) { unsafe { fixed (byte* p = _device.IdUtf8) SelviVikException.ThrowIfError(PInvoke.CallaLorEnableCounterInterrupt((sbyte*)p, counterId)); } }
    public void DisableCounterInterrupt(byte counterId) { unsafe { fixed (byte* p = _device.IdUtf8) SelviVikException.ThrowIfError(PInvoke.CallaLorDisableCounterInterrupt((sbyte*)p, counterId)); } }
}
