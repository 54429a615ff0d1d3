/*
 * Opaque 16-byte native value; C# code sees its size but no readable fields.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct _EXCEPTION_POINTERS
{
    private long data;
}
