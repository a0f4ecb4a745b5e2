using System.Runtime.CompilerServices;
#pragma warning disable CA1028, SYSLIB1054

namespace SelviVik.Native;

/// <summary>
/// Mirrors <c>CALLALOR_DEVICE_TYPE</c>.
/// </summary>
internal enum CALLALOR_DEVICE_TYPE {
    /// <summary>
    /// Order gives PCI=0, PCIE=1, MSXE=2; the public CallaLorDeviceType casts these, so reordering
    /// changes both.
    /// </summary>
    PCI,
    PCIE,
    MSXE,
}

/// <summary>
/// Mirrors <c>CALLALOR_TCW_OPTIONS</c>.
/// </summary>
internal enum CALLALOR_TCW_OPTIONS {
    COUNT_DIRECTION_DOWN = 0x0,
    COUNT_DIRECTION_UP = 0x1 << 0,
    SINGLE_CYCLE = 0x1 << 1,
    EXTERNAL_TRIGGER = 0x1 << 2,
    HARDWARE_GATE = 0x1 << 3,
    COUNTER_FALLING_EDGE_COUNT = 0x1 << 4,
    COUNTER_RISING_EDGE_COUNT = 0x1 << 5,
    /// <summary>
    /// Both-edges is the union of the falling (0x10) and rising (0x20) bits, giving 0x30.
    /// </summary>
    COUNTER_BOTH_EDGE_COUNT = 0x3 << 4,
}

/// <summary>
/// Layout of <c>CALLALOR_DEVICE</c>.
/// </summary>
internal struct CallaLorDeviceStruct{
    /// <summary>
    /// Field order and sizes must match the native CALLALOR_DEVICE layout, since the struct is
    /// received by value from native code.
    /// </summary>
    public _id_e__FixedBuffer id;
    public CallaLorGeneralInformations general;
    public CallaLorFunctionInformations functions;
    public CallaLorPCIBusInformations bus;


    /// <summary>
    /// A 256-byte inline buffer holding the device id as native chars.
    /// </summary>
    [InlineArray(256)]
    public struct _id_e__FixedBuffer{
        public sbyte e0;
    }
}

/// <summary>
/// Mirrors <c>CALLALOR_DOMAIN</c>.
/// </summary>
internal enum CallaLorDomain {
    /// <summary>
    /// Generic functions platform domain.
    /// </summary>
    CALLALOR_DOMAIN_GENERIC,
    /// <summary>
    /// Counter subsystem domain.
    /// </summary>
    CALLALOR_DOMAIN_COUNTER,
    /// <summary>
    /// Digital I/O subsystem domain.
    /// </summary>
    CALLALOR_DOMAIN_DIGIO,
    /// <summary>
    /// Timer subsystem domain.
    /// </summary>
    CALLALOR_DOMAIN_TIMER,
    /// <summary>
    /// Watchdog subsystem domain.
    /// </summary>
    CALLALOR_DOMAIN_WATCHDOG,
    /// <summary>
    /// Interrupt handling domain.
    /// </summary>
    CALLALOR_DOMAIN_INTERRUPTS,
    /// <summary>
    /// Linux ioctl backend domain.
    /// </summary>
    CALLALOR_DOMAIN_LINUX_IOCTL,
    /// <summary>
    /// Windows ioctl backend domain.
    /// </summary>
    CALLALOR_DOMAIN_WIN_IOCTL,
    /// <summary>
    /// Digital-event subsystem domain.
    /// </summary>
    CALLALOR_DOMAIN_DIG_EVENT,
    /// <summary>
    /// Plugin subsystem domain.
    /// </summary>
    CALLALOR_DOMAIN_PLUGIN,
}
