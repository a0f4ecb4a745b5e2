namespace SelviVik.Native;

/// <summary>Names the driver function that a fault, message, or exit code refers to.</summary>
/// <seealso cref="CallaLorSource"/>
/// <seealso cref="CallaLorReason"/>
internal enum CallaLorFunction
{
    /// <summary>No function.</summary>
    CALLALOR_FUNCTION_NONE,
    /// <summary>The function that reads the device's value.</summary>
    CALLALOR_FUNCTION_READ,
    /// <summary>The interrupt callback.</summary>
    CALLALOR_FUNCTION_INTERRUPT_CALLBACK,
    /// <summary>The ioctl dispatcher for a command.</summary>
    CALLALOR_FUNCTION_IOCTL_CALL,
    /// <summary>The ioctl that initialises the device.</summary>
    CALLALOR_FUNCTION_IOCTL_INIT,
    /// <summary>The function that enables interrupts.</summary>
    CALLALOR_FUNCTION_ENABLE_INTERRUPT,
    /// <summary>The function that creates an interrupt.</summary>
    CALLALOR_FUNCTION_CREATE_INTERRUPT,
    /// <summary>The function that removes an interrupt.</summary>
    CALLALOR_FUNCTION_KILL_INTERRUPT,
    /// <summary>The event file descriptor.</summary>
    CALLALOR_FUNCTION_EVENT_FD,
    /// <summary>The wait for an interrupt.</summary>
    CALLALOR_FUNCTION_WAIT_INTERRUPT,
    /// <summary>The function that selects an event.</summary>
    CALLALOR_FUNCTION_SELECT_EVENT,
    /// <summary>The function that checks the reload value.</summary>
    CALLALOR_FUNCTION_CHECK_RELOAD_VALUE,
    /// <summary>The function that checks the time base.</summary>
    CALLALOR_FUNCTION_CHECK_TIMEBASE,
    /// <summary>The function that sets the device handle.</summary>
    CALLALOR_FUNCTION_SET_DEVICE_HANDLE,
    /// <summary>The function that calls the device's own entry point.</summary>
    CALLALOR_FUNCTION_CALL,
    /// <summary>The handling of a return value.</summary>
    CALLALOR_FUNCTION_HANDLE_RETURN,
    /// <summary>The range-check function for a channel.</summary>
    CALLALOR_FUNCTION_CHANNEL_RANGE,
    /// <summary>The information query.</summary>
    CALLALOR_FUNCTION_INFO,
    /// <summary>The initialisation.</summary>
    CALLALOR_FUNCTION_INIT,
    /// <summary>The start.</summary>
    CALLALOR_FUNCTION_START,
    /// <summary>The trigger.</summary>
    CALLALOR_FUNCTION_TRIGGER,
    /// <summary>The conversion of a time base into a frequency.</summary>
    CALLALOR_FUNCTION_CONVERT_FREQ,
    /// <summary>The stop.</summary>
    CALLALOR_FUNCTION_STOP,
    /// <summary>The function that reads a value.</summary>
    CALLALOR_FUNCTION_READ_VALUE,
    /// <summary>The function that reads a status.</summary>
    CALLALOR_FUNCTION_READ_STATUS,
    /// <summary>A digital write.</summary>
    CALLALOR_FUNCTION_WRITE_DIGOUT,
    /// <summary>The interrupt event.</summary>
    CALLALOR_FUNCTION_INTERRUPT_EVENT,
    /// <summary>The interrupt logic.</summary>
    CALLALOR_FUNCTION_INTERRUPT_LOGIC,
    /// <summary>The function that updates a digital interrupt.</summary>
    CALLALOR_FUNCTION_UPDATE_DIGITAL_INTERRUPT,
    /// <summary>The function that reads the digital outputs.</summary>
    CALLALOR_FUNCTION_GET_DIGOUT_STATUS,
    /// <summary>The identity check.</summary>
    CALLALOR_FUNCTION_ENSURE_ID,
    /// <summary>The self-test of a device.</summary>
    CALLALOR_FUNCTION_TEST,
    /// <summary>The initialisation of a Zilog event.</summary>
    CALLALOR_FUNCTION_ZILOG_INIT_EVENT,
    /// <summary>The initialisation of a digital interrupt.</summary>
    CALLALOR_FUNCTION_INIT_DIGIT_INTERRUPT,
    /// <summary>The start or stop of a Zilog timer or counter.</summary>
    CALLALOR_FUNCTION_START_STOP_TCW,
    /// <summary>The setting of the output memory.</summary>
    CALLALOR_FUNCTION_SET_OUTPUT_MEMORY,
    /// <summary>The initialisation of the digital event logic.</summary>
    CALLALOR_FUNCTION_INIT_EVENT_LOGIC,
    /// <summary>The initialisation of a Zilog counter or timer, compatibility form.</summary>
    CALLALOR_FUNCTION_INIT_TCW_COMPATIBILITY,
    /// <summary>The retrieval of the last error.</summary>
    CALLALOR_FUNCTION_API_GET_LAST_ERROR,
    /// <summary>The function that disables interrupts.</summary>
    CALLALOR_FUNCTION_DISABLE_INTERRUPT,
    /// <summary>The device enumeration.</summary>
    CALLALOR_FUNCTION_GET_DEVICES,
    /// <summary>The retrieval of a string.</summary>
    CALLALOR_FUNCTION_GET_STRING,
    /// <summary>The retrieval of an instance.</summary>
    CALLALOR_FUNCTION_GET_INSTANCE,
    /// <summary>Direct access to the device.</summary>
    CALLALOR_FUNCTION_DIRECT_ACCESS,
    /// <summary>The function that sets an output interrupt.</summary>
    CALLALOR_FUNCTION_OUTPUT_INTERRUPT,
    /// <summary>The retrieval of a port direction.</summary>
    CALLALOR_FUNCTION_GET_PORT_DIRECTION,
    /// <summary>The range check of a port number.</summary>
    CALLALOR_FUNCTION_PORT_RANGE,
}
