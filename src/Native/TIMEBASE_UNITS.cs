namespace SelviVik.Native;

/// <summary>The timebase a timer or watchdog is initialised in.</summary>
internal enum TIMEBASE_UNITS
{
    /// <summary>
    /// The values run from zero in this order and are passed to the driver as is, so do not reorder
    /// them.
    /// </summary>
    MICROSECOND,
    MILLISECOND,
    SECOND,
    CUSTOM,
}
