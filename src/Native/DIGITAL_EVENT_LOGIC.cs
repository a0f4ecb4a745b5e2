namespace SelviVik.Native;

/// <summary>The event logic for a port.</summary>
internal enum DIGITAL_EVENT_LOGIC
{
    /// <summary>The interrupt occurs when one of the inputs is true.</summary>
    OR,
    /// <summary>The interrupt occurs when all inputs are true.</summary>
    AND,
}
