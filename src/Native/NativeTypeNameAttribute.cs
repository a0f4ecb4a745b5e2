using System.Diagnostics;

namespace SelviVik.Native;

/// <summary>
/// Records the C type name a managed declaration was generated from.
/// </summary>
[AttributeUsage(AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.ReturnValue, AllowMultiple = false, Inherited = true)]
[Conditional("DEBUG")]
internal sealed class NativeTypeNameAttribute : Attribute {
    private readonly string _name;

    public NativeTypeNameAttribute(string name) {
        _name = name;
    }

    public string Name => _name;
}
