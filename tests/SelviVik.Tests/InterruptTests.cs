/*
 * Registers one callback in the constructor that puts each (device, data) pair into _received and
 * then blocks on _release. Tests read deliveries in order with Next and can hold the delivery
 * thread inside the callback. The tests cover the test interrupt, timer, watchdog and counter
 * expiries, and digital input events, each matched by source, mask and arguments. Dispose sets
 * _release first, then turns off card interrupts, clears the FIFO and resets the digital event
 * setup, so the next test starts with no pending delivery.
 */
using System.Collections.Concurrent;
using Xunit;

namespace SelviVik.Tests;

/// <summary>
/// Interrupts of sv-pcie-0 reach a handler on the stand-in's delivery thread. A test interrupt
/// queued after a step, and found next in line, shows that the step queued nothing.
/// </summary>
public class InterruptTests : CardTest
{
    /// <summary>
    /// The callback thread fills this queue and Next drains it.
    /// </summary>
    private readonly BlockingCollection<(CallaLorDeviceStruct Device, InterruptData Data)> _received = new();
    /// <summary>
    /// The event starts set, so the callback returns at once. Resetting it keeps the delivery
    /// thread blocked in the callback after its Add, so later interrupts stay undelivered where
    /// ClearInterruptFifo can drop them.
    /// </summary>
    private readonly ManualResetEventSlim _release = new(true);

    public InterruptTests()
    {
        // Registering in the constructor gives every test a callback, which EnableCardInterrupts
        // requires.
        Card.Interrupt.SetInterruptCallback((device, data) =>
        {
            _received.Add((device, data));
            _release.Wait();
        });
    }

    private InterruptData Next()
    {
        // The test fails if no interrupt arrives within 5000 ms.
        Assert.True(_received.TryTake(out var interrupt, 5000), "no interrupt arrived");
        return interrupt.Data;
    }

    private void AssertNothingQueued()
    {
        // TestDeviceInterrupts fails with InvalidState while card interrupts are off, so callers
        // must have enabled them first.
        Card.Interrupt.TestDeviceInterrupts();
        Assert.Equal((uint)CallaLorDomain.Interrupts, Next().InterruptSource);
    }

    private static void AssertInterrupt(CallaLorDomain source, uint mask, uint[] args, InterruptData data)
    {
        // The source enum is compared as uint, the form in which InterruptData carries it.
        Assert.Equal(((uint)source, mask), (data.InterruptSource, data.InterruptMask));
        Assert.Equal(args, data.Args);
    }

    public override void Dispose()
    {
        // _release is set before the disable and clear, so a callback blocked in Wait can return.
        // Inputs 0–15 go back to Unused and port 1 goes back to Or before the base class resets
        // the outputs.
        _release.Set();
        Card.Interrupt.DisableCardInterrupts();
        Card.Interrupt.ClearInterruptFifo();
        Card.DigitalIo.DisableDigitalInterrupt();
        Card.DigitalIo.SetInterruptEventForInputs(0xFFFF, DigitalEventType.Unused);
        Card.DigitalIo.SetInterruptLogicForPort(1, DigitalEventLogic.Or);
        base.Dispose();
    }

    [Fact]
    public void TestInterrupt_ReachesTheRegisteredHandler_WithTheCardAndItsData()
    {
        Card.Interrupt.EnableCardInterrupts();
        Card.Interrupt.TestDeviceInterrupts();

        Assert.True(_received.TryTake(out var interrupt, 5000));
        Assert.Equal("sv-pcie-0", interrupt.Device.Id);
        Assert.Equal("SelviVik PCIe-1616 Zeitgeber", interrupt.Device.General.ProductName);
        Assert.Equal(3, interrupt.Device.Functions.Counter.NumberCounters);
        // A test interrupt carries mask 0 and no arguments.
        AssertInterrupt(CallaLorDomain.Interrupts, 0, [], interrupt.Data);
    }

    [Fact]
    public void CardInterrupts_NeedAHandlerToEnable_AndTestFailsWhileDisabled()
    {
        // sv-pci-1 never got a callback, because the constructor registers one only on Card.
        var e = Assert.Throws<SelviVikException>(() => DeviceDiscovery.GetDeviceFromId("sv-pci-1").Interrupt.EnableCardInterrupts());
        Assert.Equal((CallaLorDomain.Interrupts, CallaLorReason.NotInitialized), (e.Domain, e.Reason));
        Assert.Equal("CallaLorEnableDeviceInterrupts: card sv-pci-1 has no interrupt callback", e.Message);

        // Card has a callback, but its interrupts are not enabled yet.
        e = Assert.Throws<SelviVikException>(Card.Interrupt.TestDeviceInterrupts);
        Assert.Equal(CallaLorReason.InvalidState, e.Reason);
    }

    [Fact]
    public void AfterDisable_NothingIsQueued_AndClearDropsWhatIsNotDelivered()
    {
        var timer = Card.Timer;
        timer.InitTimer(0, TimebaseUnits.Millisecond, 5, (uint)CallaLorTcwOptions.SingleCycle);
        timer.EnableTimerInterrupt(0);
        Card.Interrupt.EnableCardInterrupts();
        // Interrupts are off when the timer expires, so after they are enabled again nothing from
        // that expiry may be waiting.
        Card.Interrupt.DisableCardInterrupts();
        timer.StartTimer(0);
        Assert.True(Eventually(() => timer.ReadTimerStatus(0).HasExpired));
        Card.Interrupt.EnableCardInterrupts();
        AssertNothingQueued();

        // With the event reset, the test interrupt is delivered and its callback then blocks. The
        // second expiry therefore stays in the FIFO, Clear drops it, and after the release only
        // the next test interrupt arrives.
        _release.Reset();
        Card.Interrupt.TestDeviceInterrupts();
        Next();
        timer.StartTimer(0);
        Assert.True(Eventually(() => timer.ReadTimerStatus(0).HasExpired));
        Card.Interrupt.ClearInterruptFifo();
        _release.Set();
        AssertNothingQueued();
    }

    [Fact]
    public void TimerCounterAndWatchdogExpiries_ReachTheHandlerWithTheirSourceMaskAndIndex()
    {
        Card.Interrupt.EnableCardInterrupts();
        Card.Timer.InitTimer(1, TimebaseUnits.Millisecond, 5, (uint)CallaLorTcwOptions.SingleCycle);
        Card.Timer.EnableTimerInterrupt(1);
        Card.Timer.StartTimer(1);
        // The mask bit is 1 << index and the first argument is the index: timer 1 gives 0x2,
        // watchdog 0 gives 0x1, and counter 2 gives 0x4.
        AssertInterrupt(CallaLorDomain.Timer, 0x2, [1, 0], Next());

        Card.Watchdog.InitWatchdog(0, TimebaseUnits.Millisecond, 5, 0);
        Card.Watchdog.EnableWatchdogInterrupt(0);
        Card.Watchdog.StartWatchdog(0);
        AssertInterrupt(CallaLorDomain.Watchdog, 0x1, [0, 0], Next());

        // Counter 2 counts up from reload 1 for a single cycle. The rising edge that output 2
        // gives its input ends the count.
        Card.Counter.InitCounter(2, 1, (uint)(CallaLorTcwOptions.CountDirectionUp | CallaLorTcwOptions.SingleCycle));
        Card.Counter.EnableCounterInterrupt(2);
        Card.Counter.StartCounter(2);
        Card.DigitalIo.WriteSingleDigitalOutput(2, true);
        AssertInterrupt(CallaLorDomain.Counter, 0x4, [2, 1], Next());
    }

    [Fact]
    public void Expiry_WithItsInterruptDisabled_RaisesNone()
    {
        Card.Interrupt.EnableCardInterrupts();
        var timer = Card.Timer;
        timer.InitTimer(1, TimebaseUnits.Millisecond, 5, (uint)CallaLorTcwOptions.SingleCycle);
        timer.EnableTimerInterrupt(1);
        // Enabling and then disabling the timer's interrupt leaves it off for the expiry.
        timer.DisableTimerInterrupt(1);
        timer.StartTimer(1);
        Assert.True(Eventually(() => timer.ReadTimerStatus(1).HasExpired));
        AssertNothingQueued();
    }

    [Fact]
    public void DigitalEvents_FireAPortByItsLogic_WhenAnOutputWriteChangesAnInput()
    {
        var io = Card.DigitalIo;
        io.SetOutputMemoryOn();
        // Inputs 0 and 1 fire on a rising edge, input 8 fires while it is 1, and input 9 fires on
        // a rising edge. With And, port 1 fires only when inputs 8 and 9 both meet their
        // condition.
        io.SetInterruptEventForInputs(0x3, DigitalEventType.RisingEdge);
        io.SetInterruptEventForOneInput(8, DigitalEventType.OnOne);
        io.SetInterruptEventForOneInput(9, DigitalEventType.RisingEdge);
        io.SetInterruptLogicForPort(1, DigitalEventLogic.And);
        Card.Interrupt.EnableCardInterrupts();
        io.EnableDigitalInterrupt();

        io.WriteSingleDigitalOutput(1, true);
        // Port 0 fires for input 1. The second argument, 0x2, equals the inputs set at that
        // moment.
        AssertInterrupt(CallaLorDomain.Digio, 0x2, [0, 0x2], Next());
        io.WriteSingleDigitalOutput(8, true);
        // Input 8 alone does not satisfy the And logic of port 1.
        AssertNothingQueued();
        io.WriteSingleDigitalOutput(9, true);
        // Inputs 8 and 9 give mask 0x300. The second argument, 0x302, equals inputs 1, 8 and 9
        // set.
        AssertInterrupt(CallaLorDomain.Digio, 0x300, [1, 0x302], Next());

        // After the disable, a rising edge on input 0 raises nothing.
        io.DisableDigitalInterrupt();
        io.WriteSingleDigitalOutput(0, true);
        AssertNothingQueued();
    }

    [Fact]
    public void DigitalEvents_OutsideTheInterruptMask_Fail()
    {
        // Input 16 lies outside the card's 0xFFFF interrupt mask.
        var e = Assert.Throws<SelviVikException>(() => Card.DigitalIo.SetInterruptEventForOneInput(16, DigitalEventType.AnyEdge));
        Assert.Equal((CallaLorDomain.DigEvent, CallaLorReason.OutOfBounds), (e.Domain, e.Reason));
    }
}
