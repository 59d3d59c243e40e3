// Part of the stand-in's JNI layer (no counterpart in Mono.Android): reads JNI method signatures such as
// "(Ljava/lang/String;I[B)Lcom/tortevio/countrypicker/Country;".
using System;
using System.Collections.Generic;

namespace Android.Runtime
{
    internal static class JavaSignature
    {
        /// <summary>
        /// One letter per parameter: the primitive type letter (Z, B, C, S, I, J, F, D), or 'L' for any
        /// reference (objects and arrays).
        /// </summary>
        public static List<char> ParameterKinds(string signature)
        {
            List<char> kinds = new List<char>();
            int close = signature.IndexOf(')');
            if (!signature.StartsWith("(", StringComparison.Ordinal) || close < 0)
            {
                throw new ArgumentException("Not a method signature: " + signature, nameof(signature));
            }
            int i = 1;
            while (i < close)
            {
                kinds.Add(ReadType(signature, ref i));
            }
            return kinds;
        }

        public static bool ReturnsReference(string signature)
        {
            int close = signature.IndexOf(')');
            char kind = signature[close + 1];
            return kind == 'L' || kind == '[';
        }

        static char ReadType(string signature, ref int i)
        {
            char c = signature[i];
            if (c == '[')
            {
                i++;
                ReadType(signature, ref i);
                return 'L';
            }
            if (c == 'L')
            {
                i = signature.IndexOf(';', i) + 1;
                return 'L';
            }
            i++;
            return c;
        }
    }
}
