/*
 * Declares three complex-number layouts in the intrinsics class, each a real part followed
 * directly by an imaginary part with no gap: complex holds two floats in 8 bytes, and the other
 * two hold two doubles in 16.
 */
#pragma warning disable 109
#pragma warning disable 466, 649, 1522, 162, 219
using System.Runtime.InteropServices;
using libc = ftn95lib.libc;
using intrinsics = ftn95lib.intrinsics;
using def = ftn95lib.def;
using @internal = ftn95lib.@internal;
using ISO_Fortran_binding = ftn95lib.ISO_Fortran_binding;
using ifcore = ftn95lib.ifcore;
using libgfortran = ftn95lib.libgfortran;
using math_cdecls = ftn95lib.math_cdecls;
namespace ftn95lib
{
public unsafe static partial class intrinsics
{
[StructLayout(LayoutKind.Explicit, Pack = 8, Size = 8)]
public struct complex
{
[FieldOffset(0)]
public float real ;
[FieldOffset(4)]
public float imag ;
}
[StructLayout(LayoutKind.Explicit, Pack = 8, Size = 16)]
public struct double_complex
{
[FieldOffset(0)]
public double real ;
[FieldOffset(8)]
public double imag ;
}
/// <summary>
/// Has the same field types and offsets as double_complex, so the two layouts match byte for byte.
/// </summary>
[StructLayout(LayoutKind.Explicit, Pack = 8, Size = 16)]
public struct long_double_complex
{
[FieldOffset(0)]
public double real ;
[FieldOffset(8)]
public double imag ;
}
}
}
