namespace SelviVik.Native;

/// <summary>The Zilog counter or timer measurement source.</summary>
internal enum DIGIO_COUNTER_TIMER_SOURCE
{
    /// <summary>The value measured at the signal input.</summary>
    SIGNAL_INPUT,
    /// <summary>The value measured at the trigger input.</summary>
    TRIGGER_INPUT,
    /// <summary>The value measured at the gate input.</summary>
    GATE_INPUT,
}
