/*
 * Opaque 32-byte native value with one static helper that hands a move from a source block into a
 * destination block to NativeTreeHelper.MoveNodes.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace NativeCppTypes
{
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 32)]
    [UnsafeValueType]
    internal struct NativeBlock32
    {
        private long data;

        [SpecialName]
        public static unsafe void MoveFrom(NativeBlock32* destination, NativeBlock32* source)
        {
            // A null destination makes the call return without reaching the helper at all.
            if (destination != null)
            {
                NativeTreeHelper.MoveNodes(destination, source);
            }
        }
    }
}
