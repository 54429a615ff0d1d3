/*
 * Opaque 16664-byte native block; C# code sees only its total size, not its fields.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

[StructLayout(LayoutKind.Sequential, Size = 16664)]
[NativeCppClass]
internal struct KotlinMultiplatformAll_ExportedSymbols
{
    private long data;
}
