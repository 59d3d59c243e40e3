// Stands in for Java.Interop.JniArgumentValue: one argument of a JniPeerMembers Invoke…Method call,
// laid out like the C union jvalue.
using System;
using System.Runtime.InteropServices;

namespace Java.Interop
{
    /// <summary>
    /// Packs a bool, int or IntPtr into one shared slot; Java.Interop's struct also takes the other
    /// primitive types.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct JniArgumentValue
    {
        [FieldOffset(0)] internal bool z;
        [FieldOffset(0)] internal sbyte b;
        [FieldOffset(0)] internal char c;
        [FieldOffset(0)] internal short s;
        [FieldOffset(0)] internal int i;
        [FieldOffset(0)] internal long j;
        [FieldOffset(0)] internal float f;
        [FieldOffset(0)] internal double d;
        [FieldOffset(0)] internal IntPtr l;

        public JniArgumentValue(bool value)
            : this()
        {
            z = value;
        }

        public JniArgumentValue(int value)
            : this()
        {
            i = value;
        }

        public JniArgumentValue(IntPtr value)
            : this()
        {
            l = value;
        }
    }
}
