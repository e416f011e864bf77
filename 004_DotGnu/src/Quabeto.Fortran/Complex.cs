/*
 * Defines single and double precision complex value types. Their explicit layout puts the real
 * part first and the imaginary part right after it, 8 and 16 bytes in all. Each type formats
 * itself by passing the real and imaginary parts as arguments 0 and 1 to String.Format. Each also
 * converts implicitly to and from its real scalar type.
 */
using System;
using System.Runtime.InteropServices;

namespace Quabeto.Fortran {
    [StructLayout(LayoutKind.Explicit)]
    public struct Complex8 {
        [FieldOffset(0)]
        public float Real;

        [FieldOffset(4)]
        public float Imaginary;

        public override string ToString() {
            return String.Format("({0}, {1})", Real, Imaginary);
        }

        /// <summary>
        /// The caller's format string receives Real as {0} and Imaginary as {1}, so "{0}+{1}i"
        /// gives "1+2i" for (1, 2).
        /// </summary>
        public string ToString(string s) {
            return String.Format(s, Real, Imaginary);
        }

        public string ToString(IFormatProvider fmt) {
            return String.Format(fmt, "({0}, {1})", Real, Imaginary);
        }

        public string ToString(string s, IFormatProvider fmt) {
            return String.Format(fmt, s, Real, Imaginary);
        }

        public static implicit operator Complex8(float r) {
            return new Complex8(r, 0);
        }
        /// <summary>
        /// Silently drops the imaginary part, so (3, 4) becomes 3.
        /// </summary>
        public static implicit operator float(Complex8 r) {
            return r.Real;
        }

        public Complex8(float real, float imaginary) {
            Real = real;
            Imaginary = imaginary;
        }
    }

    [StructLayout(LayoutKind.Explicit)]
    public struct Complex16 {
        [FieldOffset(0)]
        public double Real;

        [FieldOffset(8)]
        public double Imaginary;

        public override string ToString() {
            return String.Format("({0}, {1})", Real, Imaginary);
        }

        public string ToString(string s) {
            return String.Format(s, Real, Imaginary);
        }

        public string ToString(IFormatProvider fmt) {
            return String.Format(fmt, "({0}, {1})", Real, Imaginary);
        }

        public string ToString(string s, IFormatProvider fmt) {
            return String.Format(fmt, s, Real, Imaginary);
        }

        public static implicit operator Complex16(double r) {
            return new Complex16(r, 0);
        }
        /// <summary>
        /// Drops the imaginary part in the same way as the single-precision conversion.
        /// </summary>
        public static implicit operator double(Complex16 r) {
            return r.Real;
        }

        public Complex16(double real, double imaginary) {
            Real = real;
            Imaginary = imaginary;
        }
    }
}
