using System.Runtime.CompilerServices;

namespace SelviVik.Native;

/// <summary>Identity information about an open device.</summary>
internal struct CallaLorGeneralInformations
{
    /// <summary>
    /// Each text buffer is 256 bytes and is read as a null-terminated C string; the struct holds
    /// the bytes, not a managed string.
    /// </summary>
    public _serial_number_e__FixedBuffer serial_number;
    public _product_name_e__FixedBuffer product_name;
    public _firmware_version_e__FixedBuffer firmware_version;
    public _library_version_e__FixedBuffer library_version;
    public _driver_version_e__FixedBuffer driver_version;
    public _device_path_e__FixedBuffer device_path;
    /// <summary>
    /// Unlike the text fields, this buffer holds 256 16-bit values, so it takes 512 bytes.
    /// </summary>
    public _custom_id_e__FixedBuffer custom_id;
    /// <summary>
    /// This struct has no StructLayout attribute, but a C# struct still defaults to sequential
    /// layout, so this field sits after the seven buffers.
    /// </summary>
    public CALLALOR_DEVICE_TYPE device_type;

    /// <summary>A fixed inline array of 256 characters.</summary>
    [InlineArray(256)]
    public struct _serial_number_e__FixedBuffer
    {
        /// <summary>
        /// InlineArray repeats this single element 256 times, so the whole buffer is indexed
        /// through e0's span.
        /// </summary>
        public sbyte e0;
    }

    /// <summary>A fixed inline array of 256 characters.</summary>
    [InlineArray(256)]
    public struct _product_name_e__FixedBuffer
    {
        public sbyte e0;
    }

    /// <summary>A fixed inline array of 256 characters.</summary>
    [InlineArray(256)]
    public struct _firmware_version_e__FixedBuffer
    {
        public sbyte e0;
    }

    /// <summary>A fixed inline array of 256 characters.</summary>
    [InlineArray(256)]
    public struct _library_version_e__FixedBuffer
    {
        public sbyte e0;
    }

    /// <summary>A fixed inline array of 256 characters.</summary>
    [InlineArray(256)]
    public struct _driver_version_e__FixedBuffer
    {
        public sbyte e0;
    }

    /// <summary>A fixed inline array of 256 characters.</summary>
    [InlineArray(256)]
    public struct _device_path_e__FixedBuffer
    {
        public sbyte e0;
    }

    /// <summary>A fixed inline array of 256 16-bit values.</summary>
    [InlineArray(256)]
    public struct _custom_id_e__FixedBuffer
    {
        /// <summary>
        /// Each element is a ushort, so index i lies at byte offset 2*i in the buffer.
        /// </summary>
        public ushort e0;
    }
}
