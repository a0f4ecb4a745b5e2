namespace SelviVik.Native;

/// <summary>A digital port's direction.</summary>
internal enum PORT_DIRECTION
{
    /// <summary>The port is an input.</summary>
    PORT_INPUT,
    /// <summary>The port is an output.</summary>
    PORT_OUTPUT,
}
