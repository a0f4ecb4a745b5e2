/*
 * Converts the native timer, watchdog and counter capability records. The timer and watchdog types
 * copy their fixed four-entry minimum and maximum reload arrays into new arrays. The counter type
 * has a single maximum reload value.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SelviVik;

public sealed class TimerInformations
{
    public byte NumberTimers { get; init; }
    public IReadOnlyList<ushort> MaxReloadValue { get; init; } = Array.Empty<ushort>();
    public uint ValidOptions { get; init; }
    public IReadOnlyList<ushort> MinReloadValue { get; init; } = Array.Empty<ushort>();

    internal static TimerInformations FromNative(in Native.TimerInformations n)
    {
        // Exactly four entries are always read for each array, whatever NumberTimers is. A device
        // with fewer timers still yields four-entry lists.
        ReadOnlySpan<ushort> max = MemoryMarshal.CreateReadOnlySpan(ref Unsafe.AsRef(in n.max_reload_value.e0), 4);
        ReadOnlySpan<ushort> min = MemoryMarshal.CreateReadOnlySpan(ref Unsafe.AsRef(in n.min_reload_value.e0), 4);
        return new TimerInformations
        {
            NumberTimers = n.number_timers,
            MaxReloadValue = NativeConvert.ToArray(max),
            ValidOptions = n.valid_options,
            MinReloadValue = NativeConvert.ToArray(min),
        };
    }
}

/// <summary>
/// Mirrors TimerInformations field for field, with a watchdog count in place of the timer count.
/// </summary>
public sealed class WatchdogInformations
{
    public byte NumberWatchdogs { get; init; }
    public IReadOnlyList<ushort> MaxReloadValue { get; init; } = Array.Empty<ushort>();
    public uint ValidOptions { get; init; }
    public IReadOnlyList<ushort> MinReloadValue { get; init; } = Array.Empty<ushort>();

    internal static WatchdogInformations FromNative(in Native.WatchdogInformations n)
    {
        // As with the timers, exactly four entries are read and copied regardless of
        // NumberWatchdogs.
        ReadOnlySpan<ushort> max = MemoryMarshal.CreateReadOnlySpan(ref Unsafe.AsRef(in n.max_reload_value.e0), 4);
        ReadOnlySpan<ushort> min = MemoryMarshal.CreateReadOnlySpan(ref Unsafe.AsRef(in n.min_reload_value.e0), 4);
        return new WatchdogInformations
        {
            NumberWatchdogs = n.number_watchdogs,
            MaxReloadValue = NativeConvert.ToArray(max),
            ValidOptions = n.valid_options,
            MinReloadValue = NativeConvert.ToArray(min),
        };
    }
}

/// <summary>
/// Unlike the timer and watchdog types, this holds one 32-bit maximum reload value and no minimum,
/// all copied directly.
/// </summary>
public sealed class CounterInformations
{
    public byte NumberCounters { get; init; }
    public uint MaxReloadValue { get; init; }
    public uint ValidOptions { get; init; }

    internal static CounterInformations FromNative(in Native.CounterInformations n) => new()
    {
        NumberCounters = n.number_counters,
        MaxReloadValue = n.max_reload_value,
        ValidOptions = n.valid_options,
    };
}
