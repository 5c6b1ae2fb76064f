/*
 * Array helpers that fill an existing array in place and copy a sub-range out into a new array.
 */
using System;

namespace Kit_Studio_2018
{
    public static class ArrayExtensions
    {
        public static void Init<T>(this T[] array, T defaultVaue)
        {
            if (array == null) { return; }
            for (int i = 0 ; i < array.Length ; i++) { array[i] = defaultVaue; }
        }

        public static T[] Slice<T>(this T[] aBytes, int aStart, int aLength)
        {
            if (aBytes == null) { return null; }
            T[] a = new T[aLength];

            // Array.Copy throws when aStart plus aLength runs past the source length.
            Array.Copy(aBytes, aStart, a, 0, aLength);
            return a;
        }
    }
}
