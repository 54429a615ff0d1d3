/*
 * Opaque 8-byte native value; C# code can hold it but read no fields.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct KotlinMultiplatformAll_kref_kotlin_collections_List
{
    private long data;
}
