namespace SelviVik.Native;

/// <summary>Why a driver call failed.</summary>
internal enum CallaLorReason
{
    /// <summary>No failure.</summary>
    CALLALOR_REASON_NONE,
    /// <summary>The device or function has not been initialised.</summary>
    CALLALOR_REASON_NOT_INITIALIZED,
    /// <summary>The device or function has already been initialised.</summary>
    CALLALOR_REASON_ALREADY_INITIALIZED,
    /// <summary>The entry point was called with invalid data.</summary>
    CALLALOR_REASON_INVALID_PARAMETER,
    /// <summary>The requested item is out of the available range.</summary>
    CALLALOR_REASON_OUT_OF_BOUNDS,
    /// <summary>The command is not supported by the device.</summary>
    CALLALOR_REASON_NOT_SUPPORTED,
    /// <summary>An overflow has occurred.</summary>
    CALLALOR_REASON_OVERFLOW,
    /// <summary>An underflow has occurred.</summary>
    CALLALOR_REASON_UNDERFLOW,
    /// <summary>A hardware access failed.</summary>
    CALLALOR_REASON_HARDWARE_FAILURE,
    /// <summary>The module is not in the correct state for the operation.</summary>
    CALLALOR_REASON_INVALID_STATE,
    /// <summary>The device is not configured for the operation.</summary>
    CALLALOR_REASON_CONFIG_ERROR,
    /// <summary>An internal error.</summary>
    CALLALOR_REASON_INTERNAL_ERROR,
    /// <summary>The failure was unknown.</summary>
    CALLALOR_REASON_UNKNOWN,
    /// <summary>The requested information is not available on the device.</summary>
    CALLALOR_REASON_INFO_UNAVAILABLE,
    /// <summary>An initialisation failed.</summary>
    CALLALOR_REASON_INIT_FAILURE,
    /// <summary>A driver call returned an unexpected value.</summary>
    CALLALOR_REASON_INVALID_RETURN_VAL,
    /// <summary>An id was invalid.</summary>
    CALLALOR_REASON_INVALID_ID,
    /// <summary>An option was missing or invalid.</summary>
    CALLALOR_REASON_INVALID_OPTION,
    /// <summary>A timebase was missing or invalid.</summary>
    CALLALOR_REASON_INVALID_TIMEBASE,
    /// <summary>A device handle was missing or invalid.</summary>
    CALLALOR_REASON_HANDLE_ERROR,
}
