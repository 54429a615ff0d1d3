/*
 * Opaque 44-byte native block; the declared Size, not the int field, sets its length.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[UnsafeValueType]
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 44)]
internal struct NativeConvertVector44
{
    private int data;
}
