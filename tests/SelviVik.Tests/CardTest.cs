namespace SelviVik.Tests;

/// <summary>
/// Base of the tests on the simulated card sv-pcie-0: puts its digital I/O back as a test found it
/// (output memory off, all ports outputs, all outputs off).
/// </summary>
public abstract class CardTest : IDisposable
{
    protected readonly Device Card = DeviceDiscovery.GetDeviceFromId("sv-pcie-0");

    /// <summary>Polls <paramref name="condition"/> until it holds or 5 s have passed.</summary>
    protected static bool Eventually(Func<bool> condition)
    {
        var deadline = DateTime.UtcNow.AddSeconds(5);
        while (!condition())
        {
            if (DateTime.UtcNow > deadline) return false;
            Thread.Sleep(1);
        }
        return true;
    }

    public virtual void Dispose()
    {
        Card.DigitalIo.SetOutputMemoryOff();
        Card.DigitalIoPort.SetAllDigitalPortsDirections(0x3);
        Card.DigitalIo.WriteAllDigitalOutput(0, false);
    }
}
