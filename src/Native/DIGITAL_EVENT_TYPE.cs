namespace SelviVik.Native;

/// <summary>The digital interrupt event type for an input.</summary>
internal enum DIGITAL_EVENT_TYPE
{
    /// <summary>The interrupt is not used.</summary>
    UNUSED,
    /// <summary>The interrupt fires while the input is zero.</summary>
    ON_ZERO,
    /// <summary>The interrupt fires while the input is one.</summary>
    ON_ONE,
    /// <summary>The interrupt fires when the input goes from one to zero.</summary>
    FALLING_EDGE,
    /// <summary>The interrupt fires when the input goes from zero to one.</summary>
    RISING_EDGE,
    /// <summary>The interrupt fires when the input changes in any way.</summary>
    ANY_EDGE,
}
