namespace SelviVik;

/// <summary>
/// A DHAPI device handle. Holds the registered subsystem APIs
/// (Timer / Counter / DigitalIo / Watchdog / Interrupt) and the cached UTF-8 device-id
/// bytes for marshaling.
/// </summary>
public sealed class Device
{
    private readonly CallaLorDeviceStruct _information;
    /// <summary>
    /// The id is encoded once with its terminating NUL and reused by every subsystem call, instead
    /// of being allocated per call.
    /// </summary>
    internal byte[] IdUtf8 { get; }

    public Timer Timer { get; }
    public Counter Counter { get; }
    public DigitalIo DigitalIo { get; }
    public DigitalIoPort DigitalIoPort { get; }
    public Watchdog Watchdog { get; }
    public Interrupt Interrupt { get; }

    /// <summary>
    /// Every subsystem shares this instance and its IdUtf8, so IdUtf8 must be set before any of
    /// them is used.
    /// </summary>
    internal Device(CallaLorDeviceStruct information)
    {
        _information = information;
        IdUtf8 = Utf8.Bytes(information.Id);
        Timer        = new Timer(this);
        Counter      = new Counter(this);
        DigitalIo    = new DigitalIo(this);
        DigitalIoPort = new DigitalIoPort(this);
        Watchdog     = new Watchdog(this);
        // Interrupt is the only subsystem that also receives the id as a string.
        Interrupt    = new Interrupt(this, information.Id);
    }

    /// <summary>The device descriptor with UTF-8 strings decoded.</summary>
    public CallaLorDeviceStruct GetCardInformation() => _information;
}
