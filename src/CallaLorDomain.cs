namespace SelviVik;

/// <summary>
/// Mirrors <c>CALLALOR_DEVICE_TYPE</c>.
/// </summary>
public enum CallaLorDeviceType
{
    /// <summary>PCI device.</summary>
    Pci = (int)Native.CALLALOR_DEVICE_TYPE.PCI,
    /// <summary>PCI Express device.</summary>
    Pcie = (int)Native.CALLALOR_DEVICE_TYPE.PCIE,
    /// <summary>MSX-Box device.</summary>
    Msxe = (int)Native.CALLALOR_DEVICE_TYPE.MSXE,
}

/// <summary>
/// Mirrors <c>CALLALOR_DOMAIN</c>.
/// </summary>
public enum CallaLorDomain
{
    /// <summary>Generic domain.</summary>
    Generic = (int)Native.CallaLorDomain.CALLALOR_DOMAIN_GENERIC,
    /// <summary>Counter domain.</summary>
    Counter = (int)Native.CallaLorDomain.CALLALOR_DOMAIN_COUNTER,
    /// <summary>Digital I/O domain.</summary>
    Digio = (int)Native.CallaLorDomain.CALLALOR_DOMAIN_DIGIO,
    /// <summary>Timer domain.</summary>
    Timer = (int)Native.CallaLorDomain.CALLALOR_DOMAIN_TIMER,
    /// <summary>Watchdog domain.</summary>
    Watchdog = (int)Native.CallaLorDomain.CALLALOR_DOMAIN_WATCHDOG,
    /// <summary>Interrupts domain.</summary>
    Interrupts = (int)Native.CallaLorDomain.CALLALOR_DOMAIN_INTERRUPTS,
    /// <summary>Linux ioctl domain.</summary>
    LinuxIoctl = (int)Native.CallaLorDomain.CALLALOR_DOMAIN_LINUX_IOCTL,
    /// <summary>Windows ioctl domain.</summary>
    WinIoctl = (int)Native.CallaLorDomain.CALLALOR_DOMAIN_WIN_IOCTL,
    /// <summary>Digital-event domain.</summary>
    DigEvent = (int)Native.CallaLorDomain.CALLALOR_DOMAIN_DIG_EVENT,
    /// <summary>Plugin domain.</summary>
    Plugin = (int)Native.CallaLorDomain.CALLALOR_DOMAIN_PLUGIN,
}

/// <summary>
/// Mirrors <c>CALLALOR_FUNCTION</c>.
/// </summary>
public enum CallaLorFunction
{
    /// <summary>No function identified.</summary>
    None = 0,
    /// <summary>Identifies the read function.</summary>
    Read = 1,
    /// <summary>Interrupt callback function.</summary>
    InterruptCallback = 2,
    /// <summary>Ioctl call function.</summary>
    IoctlCall = 3,
    /// <summary>Ioctl init function.</summary>
    IoctlInit = 4,
    /// <summary>Enable interrupt function.</summary>
    EnableInterrupt = 5,
    /// <summary>Create interrupt function.</summary>
    CreateInterrupt = 6,
    /// <summary>Kill interrupt function.</summary>
    KillInterrupt = 7,
    /// <summary>Event FD function.</summary>
    EventFd = 8,
    /// <summary>Wait-for-interrupt function.</summary>
    WaitInterrupt = 9,
    /// <summary>Select event FD function.</summary>
    SelectEvent = 10,
    /// <summary>Check-reload-value function.</summary>
    CheckReloadValue = 11,
    /// <summary>Check-timebase function.</summary>
    CheckTimebase = 12,
    /// <summary>Set device handle function.</summary>
    SetDeviceHandle = 13,
    /// <summary>Call function.</summary>
    Call = 14,
    /// <summary>Handle-return function.</summary>
    HandleReturn = 15,
    /// <summary>Channel-range function.</summary>
    ChannelRange = 16,
    /// <summary>Info function.</summary>
    Info = 17,
    /// <summary>Init function.</summary>
    Init = 18,
    /// <summary>Start function.</summary>
    Start = 19,
    /// <summary>Trigger function.</summary>
    Trigger = 20,
    /// <summary>Frequency-conversion function.</summary>
    ConvertFreq = 21,
    /// <summary>Stop function.</summary>
    Stop = 22,
    /// <summary>Read-value function.</summary>
    ReadValue = 23,
    /// <summary>Read-status function.</summary>
    ReadStatus = 24,
    /// <summary>Write-digital-output function.</summary>
    WriteDigout = 25,
    /// <summary>Interrupt-event function.</summary>
    InterruptEvent = 26,
    /// <summary>Interrupt-logic function.</summary>
    InterruptLogic = 27,
    /// <summary>Update-digital-interrupt function.</summary>
    UpdateDigitalInterrupt = 28,
    /// <summary>Get-digital-output-status function.</summary>
    GetDigoutStatus = 29,
    /// <summary>Ensure-id function.</summary>
    EnsureId = 30,
    /// <summary>Test function.</summary>
    Test = 31,
    /// <summary>Zilog init-event function.</summary>
    ZilogInitEvent = 32,
    /// <summary>Init-digit-interrupt function.</summary>
    InitDigitInterrupt = 33,
    /// <summary>Start/stop TCW function.</summary>
    StartStopTcw = 34,
    /// <summary>Set-output-memory function.</summary>
    SetOutputMemory = 35,
    /// <summary>Init-event-logic function.</summary>
    InitEventLogic = 36,
    /// <summary>Init-TCW-compatibility function.</summary>
    InitTcwCompatibility = 37,
    /// <summary>API get-last-error function.</summary>
    ApiGetLastError = 38,
    /// <summary>Disable interrupt function.</summary>
    DisableInterrupt = 39,
    /// <summary>Get-devices function.</summary>
    GetDevices = 40,
    /// <summary>Get-string function.</summary>
    GetString = 41,
    /// <summary>Get-instance function.</summary>
    GetInstance = 42,
    /// <summary>Direct-access function.</summary>
    DirectAccess = 43,
    /// <summary>Output-interrupt function.</summary>
    OutputInterrupt = 44,
    /// <summary>Get-port-direction function.</summary>
    GetPortDirection = 45,
    /// <summary>Port-range function.</summary>
    PortRange = 46,
}

/// <summary>
/// Mirrors <c>CALLALOR_REASON</c>.
/// </summary>
public enum CallaLorReason
{
    /// <summary>No reason.</summary>
    None = 0,
    /// <summary>Not initialized.</summary>
    NotInitialized = 1,
    /// <summary>Already initialized.</summary>
    AlreadyInitialized = 2,
    /// <summary>Invalid parameter.</summary>
    InvalidParameter = 3,
    /// <summary>Out of bounds.</summary>
    OutOfBounds = 4,
    /// <summary>Function not supported or not configured.</summary>
    NotSupported = 5,
    /// <summary>Overflow condition.</summary>
    Overflow = 6,
    /// <summary>Underflow condition.</summary>
    Underflow = 7,
    /// <summary>Hardware failure.</summary>
    HardwareFailure = 8,
    /// <summary>Device is in an invalid state.</summary>
    InvalidState = 9,
    /// <summary>Configuration error.</summary>
    ConfigError = 10,
    /// <summary>Internal driver error.</summary>
    InternalError = 11,
    /// <summary>Unknown error.</summary>
    Unknown = 12,
    /// <summary>Information not available.</summary>
    InfoUnavailable = 13,
    /// <summary>Initialization failure.</summary>
    InitFailure = 14,
    /// <summary>Invalid return value.</summary>
    InvalidReturnVal = 15,
    /// <summary>Invalid memory ID.</summary>
    InvalidId = 16,
    /// <summary>Invalid option flag.</summary>
    InvalidOption = 17,
    /// <summary>Invalid timebase.</summary>
    InvalidTimebase = 18,
    /// <summary>Handle error.</summary>
    HandleError = 19,
}

/// <summary>
/// Mirrors <c>CALLALOR_SOURCE</c>.
/// </summary>
public enum CallaLorSource
{
    /// <summary>The error originated from the driver.</summary>
    Driver = 0,
    /// <summary>The error originated from the API.</summary>
    Api = 1,
}

/// <summary>
/// Mirrors <c>CALLALOR_TCW_OPTIONS</c>.
/// </summary>
[Flags]
public enum CallaLorTcwOptions : uint
{
    /// <summary>Count direction down.</summary>
    CountDirectionDown = (uint)Native.CALLALOR_TCW_OPTIONS.COUNT_DIRECTION_DOWN,
    /// <summary>Count direction up.</summary>
    CountDirectionUp = (uint)Native.CALLALOR_TCW_OPTIONS.COUNT_DIRECTION_UP,
    /// <summary>Counter outputs 1 cut of the number of pulses.</summary>
    SingleCycle = (uint)Native.CALLALOR_TCW_OPTIONS.SINGLE_CYCLE,
    /// <summary>Counting start on synchronous hardware trigger.</summary>
    ExternalTrigger = (uint)Native.CALLALOR_TCW_OPTIONS.EXTERNAL_TRIGGER,
    /// <summary>Using a hardware gate input.</summary>
    HardwareGate = (uint)Native.CALLALOR_TCW_OPTIONS.HARDWARE_GATE,
    /// <summary>Counts on falling edge.</summary>
    CounterFallingEdgeCount = (uint)Native.CALLALOR_TCW_OPTIONS.COUNTER_FALLING_EDGE_COUNT,
    /// <summary>Counts on rising edge.</summary>
    CounterRisingEdgeCount = (uint)Native.CALLALOR_TCW_OPTIONS.COUNTER_RISING_EDGE_COUNT,
    /// <summary>Counts on both edges.</summary>
    CounterBothEdgeCount = (uint)Native.CALLALOR_TCW_OPTIONS.COUNTER_BOTH_EDGE_COUNT,
}

/// <summary>
/// Counter/timer clock source for digital I/O.
/// </summary>
public enum DigioCounterTimerSource
{
    /// <summary>Signal input.</summary>
    SignalInput,
    /// <summary>Trigger input.</summary>
    TriggerInput,
    /// <summary>Gate input.</summary>
    GateInput,
}

/// <summary>
/// Mirrors <c>CALLALOR_DIGITAL_EVENT_LOGIC</c>.
/// </summary>
public enum DigitalEventLogic
{
    /// <summary>OR logic.</summary>
    Or = 0,
    /// <summary>AND logic.</summary>
    And = 1,
}

/// <summary>
/// Mirrors <c>CALLALOR_DIGITAL_EVENT_TYPE</c>.
/// </summary>
public enum DigitalEventType
{
    /// <summary>Unused.</summary>
    Unused = 0,
    /// <summary>Triggers on zero.</summary>
    OnZero = 1,
    /// <summary>Triggers on one.</summary>
    OnOne = 2,
    /// <summary>Triggers on falling edge.</summary>
    FallingEdge = 3,
    /// <summary>Triggers on rising edge.</summary>
    RisingEdge = 4,
    /// <summary>Triggers on any edge.</summary>
    AnyEdge = 5,
}

/// <summary>
/// Callback invoked when a device interrupt fires.
/// </summary>
/// <param name="interruptedDevice">The device that raised the interrupt.</param>
/// <param name="data">Marshalled callback data.</param>
public delegate void InterruptHandler(CallaLorDeviceStruct interruptedDevice, InterruptData data);
/// <summary>
/// Port direction.
/// </summary>
public enum PortDirection
{
    /// <summary>Port is an input.</summary>
    PortInput = 0,
    /// <summary>Port is an output.</summary>
    PortOutput = 1,
}
/// <summary>
/// Timer/watchdog timebase unit.
/// </summary>
public enum TimebaseUnits
{
    /// <summary>Timebase of 1 µs.</summary>
    Microsecond = 0,
    /// <summary>Timebase of 1 ms.</summary>
    Millisecond = 1,
    /// <summary>Timebase of 1 s.</summary>
    Second = 2,
    /// <summary>User-defined timebase.</summary>
    Custom = 3,
}
