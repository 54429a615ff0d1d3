/*
 * Opaque 8-byte native value; C# code holds and passes it but reads no fields.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct KotlinMultiplatformAll_kref_com_valvonix_recurrence_RecurrenceGenerator
{
    private long data;
}
