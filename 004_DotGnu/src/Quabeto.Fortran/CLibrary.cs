/*
 * Builds C-style argument blocks and null-terminated byte strings from managed strings, and
 * exposes two ArrayList helpers. __build_main_args packs the executable path and every argument
 * into one unmanaged block, then fills a separate null-terminated pointer array, so `av[0]` is
 * also the start of that block. Neither block is freed here.
 */
namespace Quabeto.Fortran
{
    using System;
    using System.Security;
    using System.Collections;
    using System.Runtime.InteropServices;

    /// <summary>
    /// includes routing to help link with CLibrary
    /// </summary>
	public sealed class CLibrary
	{
        /// <summary>
        /// Example: an executable path of 10 chars with args {"ab","c"} gives size 11+3+2 = 16
        /// bytes, an av array of 4 pointers (path, "ab", "c", null) and ac = 3.
        /// </summary>
        public static unsafe void __build_main_args(string[] args, ref int ac, ref byte** av)
        {
            unsafe
            {
                // Allocate space for the arguments and for the array of pointers to them
                int size = System.Windows.Forms.Application.ExecutablePath.Length + 1;
                // Each string gets one byte per char plus one terminator byte, so the block is
                // only large enough if StringToCharacter writes n bytes for n chars.
                foreach (string s in args) size += s.Length + 1;
                byte* block = (byte*)Marshal.AllocHGlobal(size);
                byte* blockx = block;

                // Two slots more than args: one for the executable path and one for the
                // terminating null pointer written after the loop.
                av = (byte**)Marshal.AllocHGlobal((args.Length + 2) * IntPtr.Size);
                *(av + 0) = block;
                ac = 1;
                string executable_path = System.Windows.Forms.Application.ExecutablePath;
                int n = executable_path.Length;
                RTLibrary.StringToCharacter(executable_path, block, n);
                block += n;
                *block = 0x00;
                block++;

                foreach (string arg in args)
                {
                    n = arg.Length;
                    *(av + ac) = block;
                    ac++;
                    RTLibrary.StringToCharacter(arg, block, n);
                    block += n;
                    *block = 0x00;
                    block++;
                };

                *(av + ac) = (byte*)0x00;
            }
        }

        /// <summary>
        /// Copies at most charArrayLen-1 chars and then writes a terminator, so "hello" with
        /// charArrayLen 4 becomes "hel\0". Each char is narrowed by an sbyte cast.
        /// </summary>
        public static unsafe void StringToCharArray(string str,sbyte* charArray, int charArrayLen)
        {
            int strLen;
            int i;

            strLen = str.Length;
            for (i = 0; i < strLen && i < charArrayLen - 1; i++)
                *charArray++ = (sbyte)str[i];
            *charArray = (sbyte)'\0';
        }

        public static int IndexOfNullInArrayList(ArrayList arrayList)
        {
            return arrayList.IndexOf(null);
        }

        /// <summary>
        /// Sets the slot to null instead of removing it, so the other items keep their indices and
        /// IndexOfNullInArrayList can find the slot again.
        /// </summary>
        public static void NullArrayListItem(ArrayList arrayList,int index)
        {
            arrayList[index] = null;
        }

	}
}
