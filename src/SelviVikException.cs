using SelviVik.Native;

namespace SelviVik;

/// <summary>
/// DHAPI exception. The <see cref="Exception.Message"/> carries the thread-local
/// error string from <c>CallaLorGetLastError</c>, captured at throw time.
/// </summary>
public class SelviVikException : Exception
{
    /// <summary>Raw error code returned by the native function.</summary>
    public uint Code { get; }

    /// <summary>
    /// Bit 31 of the code selects the source. For example, 0x81020304 gives source 1, domain 1,
    /// function 3, reason 4.
    /// </summary>
    public CallaLorSource Source =>
        (CallaLorSource)((Code >> 31) & 1u);
    /// <summary>
    /// Bits 24 to 30 hold the domain. The mask 127 leaves the source bit out.
    /// </summary>
    public CallaLorDomain Domain =>
        (CallaLorDomain)((Code >> 24) & 127u);
    /// <summary>
    /// Bits 8 to 15 hold the function. Bits 16 to 23 are not decoded by any property here.
    /// </summary>
    public CallaLorFunction Function =>
        (CallaLorFunction)((Code >> 8) & 255u);
    /// <summary>
    /// The low byte holds the reason.
    /// </summary>
    public CallaLorReason Reason =>
        (CallaLorReason)(Code & 255u);

    public SelviVikException(string message, uint code) : base(message) => Code = code;

    // ---- thread-local error inspection ----------------

    /// <summary>Thread-local last error string.</summary>
    public static unsafe string GetCallaLorLastError()
    {
        // The buffer holds 1024 bytes, and the same size is passed to the native call so it cannot
        // write past the stack buffer.
        Span<byte> buf = stackalloc byte[1024];
        int n;
        fixed (byte* p = buf)
            n = (int)PInvoke.CallaLorGetLastError((sbyte*)p, 1024);
        // The returned count is used directly as the slice length. A value above 1024 or below
        // zero makes the range throw.
        return System.Text.Encoding.UTF8.GetString(buf[..n]);
    }

    /// <summary>Print the thread-local error.</summary>
    public static void PrintLastError() => PInvoke.CallaLorPrintLastError();

    /// <summary>Set an artificial error. Test use.</summary>
    public static unsafe void TestError(string deviceId)
    {
        uint rc;
        // The array stays pinned only for the duration of this one call.
        fixed (byte* p = Utf8.Bytes(deviceId)) rc = PInvoke.CallaLorTestError((sbyte*)p);
        ThrowIfError(rc);
    }

    /// <summary>
    /// If <paramref name="rc"/> is non-zero,
    /// throw an <see cref="SelviVikException"/> with the thread-local message.
    /// </summary>
    internal static void ThrowIfError(uint rc)
    {
        // Zero means success, and every other value becomes an exception.
        if (rc == 0u) return;
        // The error text is read immediately on the same thread, before another native call can
        // replace it.
        throw new SelviVikException(GetCallaLorLastError(), rc);
    }

    /// <summary>
    /// Variant that throws a fixed "test" exception without reading the thread-local error.
    /// Prefer <see cref="ThrowIfError"/> in production code.
    /// </summary>
    public static void ThrowIfErrorForTest(uint rc)
    {
        // This does not touch the native error state, so the message is always "test".
        if (rc != 0u) throw new SelviVikException("test", rc);
    }
}
