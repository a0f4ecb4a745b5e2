/*
 * Tests counter 0 of sv-pcie-0, whose input is driven by writes to digital output 0, and the
 * bounds check on the counter index. Pulse gives one rising and one falling edge on a chosen
 * output channel.
 */
using Xunit;

namespace SelviVik.Tests;

public class CounterTests : CardTest
{
    /// <summary>
    /// Each call gives one rising edge followed by one falling edge on the channel.
    /// </summary>
    private void Pulse(byte channel)
    {
        Card.DigitalIo.WriteSingleDigitalOutput(channel, true);
        Card.DigitalIo.WriteSingleDigitalOutput(channel, false);
    }

    [Fact]
    public void Counter_CountsRisingEdgesOfItsInputDown_AndReloadsAtTheEnd()
    {
        var counter = Card.Counter;
        // Counter 0 starts with reload 3 and options 0, and it counts down.
        counter.InitCounter(0, 3, 0);
        counter.StartCounter(0);

        // The rising edge takes the value from 3 to 2, and the falling edge leaves it at 2. A
        // pulse on channel 1 does not move counter 0. Two more pulses on channel 0 reach the end,
        // and the status shows the value reloaded to 3 with its last flag set.
        Card.DigitalIo.WriteSingleDigitalOutput(0, true);
        Assert.Equal(2u, counter.ReadCounterValue(0));
        Card.DigitalIo.WriteSingleDigitalOutput(0, false);
        Assert.Equal(2u, counter.ReadCounterValue(0));
        Pulse(1);
        Assert.Equal(new CounterStatus(2, true, false, false), counter.ReadCounterStatus(0));
        Pulse(0);
        Pulse(0);
        Assert.Equal(new CounterStatus(3, true, false, true), counter.ReadCounterStatus(0));

        counter.StopCounter(0);
        // After the stop, the pulse is not counted and only the second status field changes.
        Pulse(0);
        Assert.Equal(new CounterStatus(3, false, false, true), counter.ReadCounterStatus(0));
    }

    [Fact]
    public void InitCounter_WithACounterPastTheCard_FailsOutOfBounds()
    {
        var counter = Card.Counter;
        // With 3 counters, the valid indices are 0..2, so index 3 is out of bounds.
        var e = Assert.Throws<SelviVikException>(() => counter.InitCounter(3, 5, 0));
        Assert.Equal((CallaLorDomain.Counter, CallaLorReason.OutOfBounds), (e.Domain, e.Reason));
        Assert.Equal("CallaLorInitCounter: counter 3 out of bounds, card sv-pcie-0 has 3 counters", e.Message);
    }
}
