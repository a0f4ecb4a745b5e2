/*
 * Runs watchdog 0 on the card through a lifecycle of triggering, expiry, restart and stop,
 * checking its status and counter after each phase.
 */
using Xunit;

namespace SelviVik.Tests;

public class WatchdogTests : CardTest
{
    [Fact]
    public void Watchdog_KeptAliveByTriggers_ExpiresOnceAndStopsWhenNotTriggered()
    {
        var watchdog = Card.Watchdog;
        watchdog.InitWatchdog(0, TimebaseUnits.Millisecond, 300, 0);
        watchdog.StartWatchdog(0);
        // Eight triggers 50 ms apart span about 400 ms, beyond the 300 ms timeout, so no expiry
        // means the triggers reset it.
        for (int i = 0; i < 8; i++)
        {
            Thread.Sleep(50);
            watchdog.TriggerWatchdog(0);
        }
        var alive = watchdog.ReadWatchdogStatus(0);
        Assert.True(alive.IsStarted && alive.SoftwareTrigger && !alive.HasExpired);
        Assert.InRange(alive.Value, 1u, 300u);

        Assert.True(Eventually(() => watchdog.ReadWatchdogStatus(0).HasExpired));
        Assert.Equal(new WatchdogStatus(0, false, true, true), watchdog.ReadWatchdogStatus(0));
        Assert.Equal(0u, watchdog.ReadWatchdogValue(0));

        watchdog.StartWatchdog(0);
        // Stopping straight after starting should freeze the counter, so it must match 20 ms
        // later.
        watchdog.StopWatchdog(0);
        uint frozen = watchdog.ReadWatchdogValue(0);
        Thread.Sleep(20);
        Assert.Equal(new WatchdogStatus(frozen, false, false, false), watchdog.ReadWatchdogStatus(0));
    }
}
