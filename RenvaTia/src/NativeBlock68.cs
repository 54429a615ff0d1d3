/*
 * Opaque 68-byte native block; the declared Size, not the field, sets its length.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 68)]
[UnsafeValueType]
[NativeCppClass]
internal struct NativeBlock68
{
    private long data;
}
