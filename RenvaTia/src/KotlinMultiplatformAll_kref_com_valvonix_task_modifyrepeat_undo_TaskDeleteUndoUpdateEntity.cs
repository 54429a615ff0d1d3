/*
 * Opaque 8-byte native value; C# code holds and passes it around but never reads its fields.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct KotlinMultiplatformAll_kref_com_valvonix_task_modifyrepeat_undo_TaskDeleteUndoUpdateEntity
{
    private long data;
}
