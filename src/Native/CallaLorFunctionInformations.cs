/*
 * Bundles the digital, timer, watchdog and counter capability records; sequential layout fixes
 * their field order for native interop.
 */
using System.Runtime.InteropServices;

namespace SelviVik.Native;

/// <summary>The functionality available on a device.</summary>
[StructLayout(LayoutKind.Sequential)]
internal struct CallaLorFunctionInformations
{
    public DigitalInformations digital;
    public TimerInformations timer;
    public WatchdogInformations watchdog;
    public CounterInformations counter;
}
