namespace SelviVik;

/// <summary>Null-terminated UTF-8 encoding for passing char* to DHAPI.</summary>
internal static class Utf8
{
    public static byte[] Bytes(string s)
    {
        // The explicit NUL is appended so native code sees a terminated char*. A string that
        // already contains a NUL is cut short at that point on the native side.
        return System.Text.Encoding.UTF8.GetBytes(s + "\0");
    }
}
