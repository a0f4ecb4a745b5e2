/*
 * Tests whole-card digital I/O on sv-pcie-0: the output status, the loopback that shows the
 * outputs on the inputs, how output memory changes write behaviour, and the bounds check on the
 * channel index.
 */
using Xunit;

namespace SelviVik.Tests;

public class DigitalIoTests : CardTest
{
    [Fact]
    public void Outputs_AreReadBackFromStatusAndThroughTheLoopback()
    {
        var io = Card.DigitalIo;
        io.SetOutputMemoryOn();
        io.WriteSingleDigitalOutput(2, true);
        // With memory on, 0x8100 adds channels 8 and 15 to channel 2, giving 0x8104.
        io.WriteAllDigitalOutput(0x8100, true);

        Assert.Equal(0x8104u, io.GetDigitalOutputStatus());
        Assert.Equal(0x8104u, io.ReadAllDigitalInput());
        Assert.True(io.ReadSingleDigitalInput(15));
        Assert.False(io.ReadSingleDigitalInput(3));
        // This call has no assertion, so it only shows the call does not throw.
        io.SetOutputInterrupt(true, true);
    }

    [Fact]
    public void OutputMemory_OffReplacesTheOutputs_OnChangesOnlyTheNamedChannels()
    {
        var io = Card.DigitalIo;
        // With memory off, each write replaces all outputs, so the single write on channel 1
        // leaves only 0x0002.
        io.WriteAllDigitalOutput(0x00F0, true);
        io.WriteSingleDigitalOutput(1, true);
        Assert.Equal(0x0002u, io.GetDigitalOutputStatus());
        io.WriteSingleDigitalOutput(1, false);
        Assert.Equal(0u, io.GetDigitalOutputStatus());

        io.SetOutputMemoryOn();
        io.WriteAllDigitalOutput(0x00F0, true);
        io.WriteSingleDigitalOutput(1, true);
        // With memory on, 0xF0 plus channel 1 gives 0xF2, and clearing the 0x30 bits leaves 0xC2.
        io.WriteAllDigitalOutput(0x0030, false);
        Assert.Equal(0x00C2u, io.GetDigitalOutputStatus());
    }

    [Fact]
    public void AChannelPastTheCard_FailsOutOfBounds()
    {
        var io = Card.DigitalIo;
        var e = Assert.Throws<SelviVikException>(() => io.WriteSingleDigitalOutput(16, true));
        Assert.Equal((CallaLorDomain.Digio, CallaLorReason.OutOfBounds), (e.Domain, e.Reason));
        Assert.Equal("CallaLorWriteSingleDigitalOutput: channel 16 out of bounds, card sv-pcie-0 has 16 outputs", e.Message);
        // The failed write left the outputs unchanged.
        Assert.Equal(0u, io.GetDigitalOutputStatus());
    }
}
