/*
 * Opaque 28-byte native block; the declared Size, not the int field, sets its length.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 28)]
[NativeCppClass]
internal struct NativeIntBlock28B
{
    private int data;
}
