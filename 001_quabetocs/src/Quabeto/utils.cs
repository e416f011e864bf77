/*
 * Packs values into byte arrays and unpacks them at a position held by the caller. Each call moves
 * that position past what it wrote or read, so a sequence of calls walks a buffer field by field.
 * Numbers use the machine's byte order and strings use one byte per char. One method probes a file
 * path by creating the file.
 */
using System;

namespace Quabeto {

    internal sealed class utils {
        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "MessageBoxA")]
        [System.Security.SuppressUnmanagedCodeSecurityAttribute]
        extern internal static int MessageBoxA(int h, string m, string c, int type);

        /// <summary>
        /// Each char keeps only its low 8 bits; a zero byte ends the name, and kp ends just past
        /// it.
        /// </summary>
        internal static void string_to_bytes(string name, byte[] buffer, ref int kp) {
            foreach (char c in name) buffer[kp++] = (byte)c;
            buffer[kp++] = 0;
        }

        /// <summary>
        /// kp must leave room for four bytes; the value is stored in machine byte order.
        /// </summary>
        internal static void int32_to_bytes(int x, byte[] buffer, ref int kp) {
            unsafe
            {   fixed (byte* ptr = &buffer[kp]) *(int*)ptr = x;
            }
            kp += 4;
        }

        internal static void int16_to_bytes(int x, byte[] buffer, ref int kp) {
            unsafe
            {
                fixed (byte* ptr = &buffer[kp]) *(short*)ptr = (short)x ;
            }
            kp += 2;
        }

        internal static long bytes_to_int64(byte[] data, ref int k) {
            long i;
            unsafe
            {
                fixed (byte* ptr1 = &data[k]) {
                    i = *(long*)ptr1;
                }
            }
            k += 8;
            return i;
        }

        internal static int bytes_to_int32(byte[] data, ref int k) {
            int i;
            unsafe
            {
                fixed (byte* ptr1 = &data[k]) {
                    i = *(int*)ptr1;
                }
            }
            k += 4;
            return i;
        }

        /// <summary>
        /// True is any nonzero four-byte word, not a single byte.
        /// </summary>
        internal static bool bytes_to_bool(byte[] data, ref int k) {
            int i;
            unsafe
            {
                fixed (byte* ptr1 = &data[k]) {
                    i = *(int*)ptr1;
                }
            }
            k += 4;
            return i != 0;
        }

        /// <summary>
        /// The 16-bit value is sign-extended, e.g. bytes FF FF give -1.
        /// </summary>
        internal static int bytes_to_int16(byte[] data, ref int k) {
            int i;
            unsafe
            {
                fixed (byte* ptr1 = &data[k]) {
                    i = *(short*)ptr1;
                }
            }
            k += 2;
            return i;
        }

        /// <summary>
        /// FileMode.Create makes the file or cuts an existing one to zero length, so probing erases
        /// its contents. Only IO and access errors count as not writable; other exceptions
        /// propagate.
        /// </summary>
        internal static bool file_is_writable(string file) {
            try {
                System.IO.FileStream fs = new System.IO.FileStream(file, System.IO.FileMode.Create);
                fs.Close();
            }
            catch (System.IO.IOException) {
                return false;
            }
            catch (System.UnauthorizedAccessException) {
                return false;
            }
            return true;
        }

        internal static double bytes_to_double(byte[] data, ref int k) {
            double i;
            i = System.BitConverter.ToDouble(data, k);
            k += 8;
            return i;
        }

        internal static float bytes_to_float(byte[] data, ref int k) {
            float i;
            i = System.BitConverter.ToSingle(data, k);
            k += 4;
            return i;
        }

        /// <summary>
        /// Reads up to a zero byte and moves k past it; with no zero byte before the end it throws
        /// IndexOutOfRangeException.
        /// </summary>
        internal static string bytes_to_string(byte[] data, ref int k) {
            System.Text.StringBuilder s = new System.Text.StringBuilder();
            while (data[k] != 0) {
                s.Append((char)data[k]);
                k++;
            }
            k++;
            return s.ToString();
        }

        /// <summary>
        /// Takes exactly size bytes, zeros included, and skips no terminator; a size of 0 or less
        /// gives an empty string.
        /// </summary>
        internal static string bytes_to_string(byte[] data, ref int k, int size) {
            System.Text.StringBuilder s = new System.Text.StringBuilder();
            while (size > 0) {
                s.Append((char)data[k]);
                size--;
                k++;
            }
            return s.ToString();
        }

    }
}
