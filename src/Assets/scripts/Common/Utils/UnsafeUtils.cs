/*
 * Both fields share offset zero, so writing f and reading i reinterprets the float's bits as an
 * int.
 */
using System.Runtime.InteropServices;

namespace Common
{
    [StructLayout(LayoutKind.Explicit)]
    internal struct FloatIntUnion
    {
        [FieldOffset(0)] public float f;
        [FieldOffset(0)] public int i;
    }
}
