/*
 * Gathers a device's digital, timer, watchdog and counter capability records into one object.
 * FromNative converts each native sub-record through its own type's FromNative, so every nested
 * value is copied out of the native struct.
 */
namespace SelviVik;

public sealed class CallaLorFunctionInformations
{
    public DigitalInformations Digital { get; init; } = new();
    public TimerInformations Timer { get; init; } = new();
    public WatchdogInformations Watchdog { get; init; } = new();
    public CounterInformations Counter { get; init; } = new();

    internal static CallaLorFunctionInformations FromNative(in Native.CallaLorFunctionInformations n) => new()
    {
        Digital = DigitalInformations.FromNative(in n.digital),
        Timer = TimerInformations.FromNative(in n.timer),
        Watchdog = WatchdogInformations.FromNative(in n.watchdog),
        Counter = CounterInformations.FromNative(in n.counter),
    };
}
