/*
 * Opaque 66-byte native block; the declared Size, not the field, sets its length.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[UnsafeValueType]
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 66)]
internal struct NativeBlock66
{
    private long data;
}
