/*
 * Opaque 85-byte native block; the declared Size, not the field, sets its length.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 85)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlock85
{
    private long data;
}
