/*
 * Declares two fixed-layout value types: subscript holds three consecutive ints in 12 bytes, and
 * longlong overlays an int on a long.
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
public unsafe static partial class libgfortran
{
[StructLayout(LayoutKind.Explicit, Pack = 8, Size = 12)]
public struct subscript
{
[FieldOffset(0)]
public int lower_bound ;
[FieldOffset(4)]
public int upper_bound ;
[FieldOffset(8)]
public int offset ;
}
[StructLayout(LayoutKind.Explicit, Pack = 8, Size = 8)]
public struct longlong
{
/// <summary>
/// part shares the first 4 bytes of value, so on a little-endian machine it reads the low 32 bits:
/// value 0x100000005 gives part 5.
/// </summary>
[FieldOffset(0)]
public int part ;
[FieldOffset(0)]
public long value ;
}
}
}
