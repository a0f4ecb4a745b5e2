namespace SelviVik.Native;

/// <summary>The origin of a driver failure.</summary>
/// <seealso cref="CallaLorFunction"/>
/// <seealso cref="CallaLorReason"/>
internal enum CallaLorSource
{
    /// <summary>The driver.</summary>
    CALLALOR_DRIVER,
    /// <summary>The user library.</summary>
    CALLALOR_API,
}
