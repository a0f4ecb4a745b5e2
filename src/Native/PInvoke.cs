using System.Runtime.InteropServices;

namespace SelviVik.Native;

/// <summary>
/// The externally visible interface to the user library of the devices.
///
/// In the case of an error the detail is fetched with <c>CallaLorGetLastError</c> or printed with
/// <c>CallaLorPrintLastError</c>.
/// </summary>
internal static class PInvoke
{
    // --- Identification — PCI / global information ---------------------------------------

    /// <summary>Returns the number of devices found in the system.</summary>
    [DllImport("SelviVik", EntryPoint = "CallaLorGetNumberOfDevices", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe uint CallaLorGetNumberOfDevices(byte* number_of_devices);

    /// <summary>
    /// Fills a pre-allocated list with all discovered devices.
    /// </summary>
    /// <remarks>
    /// Call <c>CallaLorGetNumberOfDevices</c> first to determine the required array size.
    /// </remarks>
    [DllImport("SelviVik", EntryPoint = "CallaLorGetDeviceList", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe uint CallaLorGetDeviceList(CallaLorDeviceStruct* device_list);

    /// <summary>Returns the <c>CallaLorDeviceStruct</c> for a device given its name.</summary>
    [DllImport("SelviVik", EntryPoint = "CallaLorGetDeviceStructFromDeviceName", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe uint CallaLorGetDeviceStructFromDeviceName(sbyte* device_id, CallaLorDeviceStruct* device);

    // --- Digital functions ---------------------------------------------------------------

    /// <summary>Writes a single digital output.</summary>
    [DllImport("SelviVik", EntryPoint = "CallaLorWriteSingleDigitalOutput", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe uint CallaLorWriteSingleDigitalOutput(sbyte* device_id, byte channel, byte value);

    /// <summary>Writes all digital outputs selected in <paramref name="channels"/>.</summary>
    [DllImport("SelviVik", EntryPoint = "CallaLorWriteAllDigitalOutputs", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe uint CallaLorWriteAllDigitalOutputs(sbyte* device_id, uint channels, byte value);

    /// <summary>Reads back the digital output status into <paramref name="output_status"/>.</summary>
    [DllImport("SelviVik", EntryPoint = "CallaLorGetDigitalOutputsStatus", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe uint CallaLorGetDigitalOutputsStatus(sbyte* device_id, uint* output_status);

    /// <summary>Reads a single digital input.</summary>
    [DllImport("SelviVik", EntryPoint = "CallaLorReadSingleDigitalInput", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe uint CallaLorReadSingleDigitalInput(sbyte* device_id, byte channel, byte* value);

    /// <summary>Reads all digital inputs.</summary>
    [DllImport("SelviVik", EntryPoint = "CallaLorReadAllDigitalInputs", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe uint CallaLorReadAllDigitalInputs(sbyte* device_id, uint* channel_values);

    /// <summary>Sets an interrupt event type for the channels set in the mask.</summary>
    [DllImport("SelviVik", EntryPoint = "CallaLorSetInterruptEventForInputs", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe uint CallaLorSetInterruptEventForInputs(sbyte* device_id, uint channels, DIGITAL_EVENT_TYPE event_type);

    /// <summary>Sets the interrupt event for a single channel.</summary>
    [DllImport("SelviVik", EntryPoint = "CallaLorSetInterruptEventForOneInput", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe uint CallaLorSetInterruptEventForOneInput(sbyte* device_id, byte channel, DIGITAL_EVENT_TYPE event_type);

    /// <summary>Sets the interrupt logic for a port.</summary>
    [DllImport("SelviVik", EntryPoint = "CallaLorSetInterruptLogicForPort", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe uint CallaLorSetInterruptLogicForPort(sbyte* device_id, byte port_number, DIGITAL_EVENT_LOGIC event_logic);

    /// <summary>Enables or disables the output memory.</summary>
    [DllImport("SelviVik", EntryPoint = "CallaLorSetOutputMemory", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe uint CallaLorSetOutputMemory(sbyte* device_id, byte enable);

    /// <summary>Enables the digital input interrupt.</summary>
    [DllImport("SelviVik", EntryPoint = "CallaLorEnableDigitalInterrupt", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe uint CallaLorEnableDigitalInterrupt(sbyte* device_id);

    /// <summary>Disables the digital input interrupt.</summary>
    [DllImport("SelviVik", EntryPoint = "CallaLorDisableDigitalInterrupt", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe uint CallaLorDisableDigitalInterrupt(sbyte* device_id);

    /// <summary>Sets the digital output interrupt.</summary>
    [DllImport("SelviVik", EntryPoint = "CallaLorSetDigitalOutputInterrupt", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe uint CallaLorSetDigitalOutputInterrupt(sbyte* device_id, byte enable_vcc, byte enable_cc);

    /// <summary>Configures I/O direction for all digital ports using a 32-bit mask.</summary>
    [DllImport("SelviVik", EntryPoint = "CallaLorSetAllDigitalPortsDirection", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe uint CallaLorSetAllDigitalPortsDirection(sbyte* device_id, uint direction_mask);

    /// <summary>Reads current I/O direction configuration for all digital ports.</summary>
    [DllImport("SelviVik", EntryPoint = "CallaLorGetAllDigitalPortDirections", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe uint CallaLorGetAllDigitalPortDirections(sbyte* device_id, uint* configuration);

    /// <summary>Reads all digital inputs from a specific port.</summary>
    [DllImport("SelviVik", EntryPoint = "CallaLorReadAllDigitalInputsFromPort", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe uint CallaLorReadAllDigitalInputsFromPort(sbyte* device_id, byte port_number, byte* value);

    /// <summary>Writes a single digital output on a specific port.</summary>
    [DllImport("SelviVik", EntryPoint = "CallaLorWriteSingleDigitalOutputOnPort", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe uint CallaLorWriteSingleDigitalOutputOnPort(sbyte* device_id, byte channel, byte value, byte port_number);

    /// <summary>Writes all digital outputs on a specific port.</summary>
    [DllImport("SelviVik", EntryPoint = "CallaLorWriteAllDigitalOutputsOnPort", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe uint CallaLorWriteAllDigitalOutputsOnPort(sbyte* device_id, byte channels_mask, byte value, byte port_number);

    /// <summary>Reads back the output status for a specific port.</summary>
    [DllImport("SelviVik", EntryPoint = "CallaLorGetDigitalOutputsStatusOnPort", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe uint CallaLorGetDigitalOutputsStatusOnPort(sbyte* device_id, byte port_number, byte* output_status);

    // --- Counter / interval-timer / watchdog functions -----------------------------------

    /// <summary>Initializes the counter with reload value and options, but does not start it.</summary>
    [DllImport("SelviVik", EntryPoint = "CallaLorInitCounter", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe uint CallaLorInitCounter(sbyte* device_id, byte counter_id, uint reload_value, uint options);

    /// <summary>Starts the counter previously initialized.</summary>
    [DllImport("SelviVik", EntryPoint = "CallaLorStartCounter", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe uint CallaLorStartCounter(sbyte* device_id, byte counter_id);

    /// <summary>Stops the counter.</summary>
    [DllImport("SelviVik", EntryPoint = "CallaLorStopCounter", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe uint CallaLorStopCounter(sbyte* device_id, byte counter_id);

    /// <summary>Reads the counter value.</summary>
    [DllImport("SelviVik", EntryPoint = "CallaLorReadCounterValue", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe uint CallaLorReadCounterValue(sbyte* device_id, byte counter_id, uint* read_value);

    /// <summary>Reads the counter status: value, <c>is_started</c>, <c>software_trigger</c>, <c>has_expired</c>.</summary>
    [DllImport("SelviVik", EntryPoint = "CallaLorReadCounterStatus", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe uint CallaLorReadCounterStatus(sbyte* device_id, byte counter_id, uint* read_value, byte* is_started, byte* software_trigger, byte* has_expired);

    /// <summary>Enables the counter to raise interrupts.</summary>
    [DllImport("SelviVik", EntryPoint = "CallaLorEnableCounterInterrupt", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe uint CallaLorEnableCounterInterrupt(sbyte* device_id, byte counter_id);

    /// <summary>Disables the counter from raising interrupts.</summary>
    [DllImport("SelviVik", EntryPoint = "CallaLorDisableCounterInterrupt", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe uint CallaLorDisableCounterInterrupt(sbyte* device_id, byte counter_id);

    /// <summary>Initializes a timer with reload value and timebase, but does not start it.</summary>
    [DllImport("SelviVik", EntryPoint = "CallaLorInitTimer", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe uint CallaLorInitTimer(sbyte* device_id, byte timer_id, TIMEBASE_UNITS timebase, ushort reload_value, uint options);

    /// <summary>Sets a user-defined frequency for timers that use the custom timebase.</summary>
    [DllImport("SelviVik", EntryPoint = "CallaLorSetCustomTimerFrequency", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe uint CallaLorSetCustomTimerFrequency(sbyte* device_id, uint frequency);

    /// <summary>Starts the timer at the reload value and timebase previously initialized.</summary>
    [DllImport("SelviVik", EntryPoint = "CallaLorStartTimer", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe uint CallaLorStartTimer(sbyte* device_id, byte timer_id);

    /// <summary>Stops the timer.</summary>
    [DllImport("SelviVik", EntryPoint = "CallaLorStopTimer", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe uint CallaLorStopTimer(sbyte* device_id, byte timer_id);

    /// <summary>Reads the timer value.</summary>
    [DllImport("SelviVik", EntryPoint = "CallaLorReadTimerValue", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe uint CallaLorReadTimerValue(sbyte* device_id, byte timer_id, uint* read_value);

    /// <summary>Reads the timer status: value, <c>is_started</c>, <c>software_trigger</c>, <c>has_expired</c>.</summary>
    [DllImport("SelviVik", EntryPoint = "CallaLorReadTimerStatus", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe uint CallaLorReadTimerStatus(sbyte* device_id, byte timer_id, uint* read_value, byte* is_started, byte* software_trigger, byte* has_expired);

    /// <summary>Triggers the timer.</summary>
    [DllImport("SelviVik", EntryPoint = "CallaLorTriggerTimer", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe uint CallaLorTriggerTimer(sbyte* device_id, byte timer_id);

    /// <summary>Enables the timer to raise interrupts.</summary>
    [DllImport("SelviVik", EntryPoint = "CallaLorEnableTimerInterrupt", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe uint CallaLorEnableTimerInterrupt(sbyte* device_id, byte timer_id);

    /// <summary>Disables the timer from raising interrupts.</summary>
    [DllImport("SelviVik", EntryPoint = "CallaLorDisableTimerInterrupt", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe uint CallaLorDisableTimerInterrupt(sbyte* device_id, byte timer_id);

    /// <summary>Initializes the watchdog with reload value and timebase, but does not start it.</summary>
    [DllImport("SelviVik", EntryPoint = "CallaLorInitWatchdog", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe uint CallaLorInitWatchdog(sbyte* device_id, byte watchdog_id, TIMEBASE_UNITS timebase, ushort reload_value, uint options);

    /// <summary>Starts the watchdog at the reload value and timebase previously initialized.</summary>
    [DllImport("SelviVik", EntryPoint = "CallaLorStartWatchdog", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe uint CallaLorStartWatchdog(sbyte* device_id, byte watchdog_id);

    /// <summary>Stops the watchdog.</summary>
    [DllImport("SelviVik", EntryPoint = "CallaLorStopWatchdog", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe uint CallaLorStopWatchdog(sbyte* device_id, byte watchdog_id);

    /// <summary>Reads the watchdog value.</summary>
    [DllImport("SelviVik", EntryPoint = "CallaLorReadWatchdogValue", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe uint CallaLorReadWatchdogValue(sbyte* device_id, byte watchdog_id, uint* value);

    /// <summary>Reads the watchdog status: value, <c>is_started</c>, <c>software_trigger</c>, <c>has_expired</c>.</summary>
    [DllImport("SelviVik", EntryPoint = "CallaLorReadWatchdogStatus", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe uint CallaLorReadWatchdogStatus(sbyte* device_id, byte watchdog_id, uint* read_value, byte* is_started, byte* software_trigger, byte* has_expired);

    /// <summary>Triggers the watchdog.</summary>
    [DllImport("SelviVik", EntryPoint = "CallaLorTriggerWatchdog", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe uint CallaLorTriggerWatchdog(sbyte* device_id, byte watchdog_id);

    /// <summary>Enables the watchdog to raise interrupts.</summary>
    [DllImport("SelviVik", EntryPoint = "CallaLorEnableWatchdogInterrupt", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe uint CallaLorEnableWatchdogInterrupt(sbyte* device_id, byte watchdog_id);

    /// <summary>Disables the watchdog from raising interrupts.</summary>
    [DllImport("SelviVik", EntryPoint = "CallaLorDisableWatchdogInterrupt", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe uint CallaLorDisableWatchdogInterrupt(sbyte* device_id, byte watchdog_id);

    // --- Interrupt functions -------------------------------------------------------------

    /// <summary>Sets the device's interrupt callback.</summary>
    [DllImport("SelviVik", EntryPoint = "CallaLorSetDeviceInterruptCallback", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe uint CallaLorSetDeviceInterruptCallback(
        sbyte* device_id,
        delegate* unmanaged[Cdecl]<CallaLorDeviceStruct, InterruptData, void> interrupt_callback);

    /// <summary>Enables the device interrupts.</summary>
    [DllImport("SelviVik", EntryPoint = "CallaLorEnableDeviceInterrupts", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe uint CallaLorEnableDeviceInterrupts(sbyte* device_id);

    /// <summary>Disables the device interrupts.</summary>
    [DllImport("SelviVik", EntryPoint = "CallaLorDisableDeviceInterrupts", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe uint CallaLorDisableDeviceInterrupts(sbyte* device_id);

    /// <summary>Tests the device interrupts.</summary>
    [DllImport("SelviVik", EntryPoint = "CallaLorTestDeviceInterrupts", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe uint CallaLorTestDeviceInterrupts(sbyte* device_id);

    /// <summary>Clears all interrupts currently in the interrupt fifo.</summary>
    [DllImport("SelviVik", EntryPoint = "CallaLorClearInterruptFifo", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe uint CallaLorClearInterruptFifo(sbyte* device_id);

    // --- Error handling ------------------------------------------------------------------

    /// <summary>
    /// Copies the last error into a caller-provided buffer of <paramref name="max_len"/> bytes.
    /// </summary>
    [DllImport("SelviVik", EntryPoint = "CallaLorGetLastError", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe nuint CallaLorGetLastError(sbyte* error_message, nuint max_len);

    /// <summary>Prints the last error.</summary>
    [DllImport("SelviVik", EntryPoint = "CallaLorPrintLastError", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern uint CallaLorPrintLastError();

    /// <summary>Triggers a test error in the user library.</summary>
    [DllImport("SelviVik", EntryPoint = "CallaLorTestError", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe uint CallaLorTestError(sbyte* device_id);
}
