/*
 * Opaque 8-byte native value; C# code can hold it but read no fields.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct KotlinMultiplatformAll_kref_com_valvonix_task_TTCalendar
{
    private long data;
}
