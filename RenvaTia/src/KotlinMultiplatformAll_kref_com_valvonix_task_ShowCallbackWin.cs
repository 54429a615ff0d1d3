/*
 * Opaque 8-byte native value; C# code can hold it but read no fields.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct KotlinMultiplatformAll_kref_com_valvonix_task_ShowCallbackWin
{
    private long data;
}
