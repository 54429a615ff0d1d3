/*
 * Opaque 89-byte native block; the declared Size, not the field, sets its length.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 89)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlock89
{
    private long data;
}
