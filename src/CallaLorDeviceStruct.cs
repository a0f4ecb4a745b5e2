/*
 * Turns one native device record into a managed descriptor. The fixed id buffer is decoded to a
 * string, and the general, function and bus sub-records are each converted by their own
 * FromNative, so the result holds only managed copies.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SelviVik;

public sealed class CallaLorDeviceStruct
{
    public string Id { get; init; } = string.Empty;
    public CallaLorGeneralInformations General { get; init; } = new();
    public CallaLorFunctionInformations Functions { get; init; } = new();
    public CallaLorPciBusInformations Bus { get; init; } = new();

    internal static CallaLorDeviceStruct FromNative(in Native.CallaLorDeviceStruct n)
    {
        // The span covers exactly 256 elements from the first inline element. DecodeUtf8 stops at
        // the first NUL, so it reads the whole buffer only when no NUL is present.
        ReadOnlySpan<sbyte> id = MemoryMarshal.CreateReadOnlySpan(ref Unsafe.AsRef(in n.id.e0), 256);
        return new CallaLorDeviceStruct
        {
            Id = NativeConvert.DecodeUtf8(id),
            General = CallaLorGeneralInformations.FromNative(in n.general),
            Functions = CallaLorFunctionInformations.FromNative(in n.functions),
            Bus = CallaLorPciBusInformations.FromNative(in n.bus),
        };
    }
}
