/*
 * Tests port-level digital I/O on sv-pcie-0: writes and reads per port, port directions, and the
 * bounds check on the port index. Port 0 holds channels 0–7 and port 1 holds channels 8–15, so
 * port values combine into the 16-bit words of the whole-card calls.
 */
using Xunit;

namespace SelviVik.Tests;

public class DigitalIoPortTests : CardTest
{
    [Fact]
    public void PortOutputs_AreWrittenAndReadBackOnTheirPort()
    {
        var port = Card.DigitalIoPort;
        Card.DigitalIo.SetOutputMemoryOn();
        // Mask 0x81 on port 1 sets channels 8 and 15, and channel 3 on port 0 is bit 0x08.
        // Together they form the card-wide status 0x8108.
        port.WriteAllDigitalOutputsOnPort(0x81, true, 1);
        port.WriteSingleDigitalOutputOnPort(3, true, 0);

        Assert.Equal(0x81, port.GetDigitalOutputsStatusFromPort(1));
        Assert.Equal(0x08, port.GetDigitalOutputsStatusFromPort(0));
        Assert.Equal(0x81, port.ReadAllDigitalInputsFromPort(1));
        Assert.Equal(0x8108u, Card.DigitalIo.GetDigitalOutputStatus());
    }

    [Fact]
    public void Directions_AreReadBack_AndAnInputPortRefusesOutputWrites()
    {
        var port = Card.DigitalIoPort;
        // Directions start at 0x3 (both ports are outputs), the value that CardTest.Dispose
        // restores. With 0x2 only port 1 stays an output.
        Assert.Equal(0x3u, port.GetAllDigitalPortDirections());
        port.SetAllDigitalPortsDirections(0x2);
        Assert.Equal(0x2u, port.GetAllDigitalPortDirections());

        Assert.Equal(CallaLorReason.ConfigError, Assert.Throws<SelviVikException>(() => port.WriteSingleDigitalOutputOnPort(0, true, 0)).Reason);
        // Mask 0x0101 also touches channel 0, which lies in input port 0, so the whole write is
        // refused.
        Assert.Equal(CallaLorReason.ConfigError, Assert.Throws<SelviVikException>(() => Card.DigitalIo.WriteAllDigitalOutput(0x0101, true)).Reason);
        port.WriteAllDigitalOutputsOnPort(0x01, true, 1);
        Assert.Equal(0x0100u, Card.DigitalIo.GetDigitalOutputStatus());
    }

    [Fact]
    public void APortPastTheCard_FailsOutOfBounds()
    {
        var port = Card.DigitalIoPort;
        // The card has 2 ports, so port 2 is out of range.
        var e = Assert.Throws<SelviVikException>(() => port.ReadAllDigitalInputsFromPort(2));
        Assert.Equal((CallaLorFunction.PortRange, CallaLorReason.OutOfBounds), (e.Function, e.Reason));
        Assert.Equal("CallaLorReadAllDigitalInputsFromPort: port 2 out of bounds, card sv-pcie-0 has 2 ports", e.Message);
    }
}
