using System.Runtime.InteropServices;
using System.Text;

namespace SelviVik;

/// <summary>
/// Shared UTF-8 / UTF-16 decoding helpers for the <c>sbyte</c> / <c>ushort</c> arrays returned
/// by the DHAPI C library.
/// </summary>
internal static class NativeConvert
{
    /// <summary>
    /// Decode UTF-8 from a sbyte span, stopping at the first NUL byte (or the end of the buffer
    /// if no NUL is found). Empty spans and spans consisting solely of NUL produce empty string.
    /// </summary>
    internal static string DecodeUtf8(ReadOnlySpan<sbyte> buffer)
    {
        int length = 0;
        while (length < buffer.Length && buffer[length] != 0) length++;
        if (length == 0) return string.Empty;
        // The bytes are reinterpreted without copying, and invalid UTF-8 becomes replacement
        // characters.
        ReadOnlySpan<byte> bytes = MemoryMarshal.Cast<sbyte, byte>(buffer[..length]);
        return Encoding.UTF8.GetString(bytes);
    }

    /// <summary>Decode UTF-16 (ushort) from a NUL-terminated buffer.</summary>
    internal static string DecodeUtf16(ReadOnlySpan<ushort> buffer)
    {
        int length = 0;
        while (length < buffer.Length && buffer[length] != 0) length++;
        if (length == 0) return string.Empty;
        ReadOnlySpan<char> chars = MemoryMarshal.Cast<ushort, char>(buffer[..length]);
        return new string(chars);
    }

    /// <summary>
    /// Allocating snapshot of a span, exposed as <c>IReadOnlyList&lt;T&gt;</c> by the callers.
    /// </summary>
    internal static T[] ToArray<T>(ReadOnlySpan<T> span) => span.ToArray();
}
