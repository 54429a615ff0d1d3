/*
 * Opaque 8-byte native value; C# code can hold it but read no fields.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct KotlinMultiplatformAll_kref_com_valvonix_task_HolidayCheckableWin
{
    private long data;
}
