/*
 * Tests timer 0 counting down in milliseconds, the bounds check on the timer index, the custom
 * timebase and the NotInitialized errors from calls on a timer that was never initialized.
 */
using Xunit;

namespace SelviVik.Tests;

/// <summary>Timer 2 of the card is left uninitialized by every test.</summary>
public class TimerTests : CardTest
{
    /// <summary>
    /// Option flags are passed to InitTimer as uint.
    /// </summary>
    private const uint Up = (uint)CallaLorTcwOptions.CountDirectionUp;

    [Fact]
    public void Timer_CountsDownWithTime_TriggerRestarts_StopFreezes()
    {
        var timer = Card.Timer;
        timer.InitTimer(0, TimebaseUnits.Millisecond, 1000, 0);
        // Straight after init, the value equals the reload (1000) and every flag is false.
        Assert.Equal(new TimerStatus(1000, false, false, false), timer.ReadTimerStatus(0));

        timer.StartTimer(0);
        Thread.Sleep(100);
        uint moved = timer.ReadTimerValue(0);
        // After about 100 ms of counting down from 1000 the value is near 900, and the range
        // allows for timing slack.
        Assert.InRange(moved, 1u, 900u);
        // The trigger restarts the count from the reload, so the value rises above the one read
        // before.
        timer.TriggerTimer(0);
        var triggered = timer.ReadTimerStatus(0);
        Assert.True(triggered.IsStarted && triggered.SoftwareTrigger && !triggered.HasExpired);
        Assert.InRange(triggered.Value, moved + 1, 1000u);

        // After the stop the value stays fixed through 20 ms, and the status shows the frozen
        // value.
        timer.StopTimer(0);
        uint frozen = timer.ReadTimerValue(0);
        Thread.Sleep(20);
        Assert.Equal(new TimerStatus(frozen, false, true, false), timer.ReadTimerStatus(0));
    }

    [Fact]
    public void InitTimer_WithATimerPastTheCard_FailsOutOfBounds()
    {
        var timer = Card.Timer;
        var e = Assert.Throws<SelviVikException>(() => timer.InitTimer(3, TimebaseUnits.Millisecond, 10, 0));
        Assert.Equal((CallaLorDomain.Timer, CallaLorReason.OutOfBounds), (e.Domain, e.Reason));
        Assert.Equal("CallaLorInitTimer: timer 3 out of bounds, card sv-pcie-0 has 3 timers", e.Message);
    }

    [Fact]
    public void CustomTimebase_NeedsANonZeroFrequencyFirst()
    {
        var timer = Card.Timer;
        // The custom timebase fails with InvalidTimebase until a frequency is set, and a frequency
        // of 0 is rejected.
        Assert.Equal(CallaLorReason.InvalidTimebase,
            Assert.Throws<SelviVikException>(() => timer.InitTimer(1, TimebaseUnits.Custom, 100, 0)).Reason);
        Assert.Equal(CallaLorReason.InvalidParameter,
            Assert.Throws<SelviVikException>(() => timer.SetCustomTimerFrequency(0)).Reason);

        timer.SetCustomTimerFrequency(1000);
        // Timer 1 counts up from 0 on the custom timebase and must reach at least 5 within
        // Eventually's 5 s.
        timer.InitTimer(1, TimebaseUnits.Custom, 1000, Up);
        timer.StartTimer(1);
        Assert.True(Eventually(() => timer.ReadTimerValue(1) >= 5));
        timer.StopTimer(1);
    }

    [Fact]
    public void TimerCalls_BeforeInit_FailNotInitialized()
    {
        var timer = Card.Timer;
        // Each call on timer 2 fails with NotInitialized, starting with StartTimer, whose message
        // is checked in full.
        var e = Assert.Throws<SelviVikException>(() => timer.StartTimer(2));
        Assert.Equal((CallaLorFunction.Start, CallaLorReason.NotInitialized), (e.Function, e.Reason));
        Assert.Equal("CallaLorStartTimer: timer 2 of card sv-pcie-0 is not initialized", e.Message);
        foreach (Action call in new Action[] { () => timer.StopTimer(2), () => timer.ReadTimerValue(2),
                     () => timer.ReadTimerStatus(2), () => timer.TriggerTimer(2), () => timer.EnableTimerInterrupt(2) })
            Assert.Equal(CallaLorReason.NotInitialized, Assert.Throws<SelviVikException>(call).Reason);
    }
}
