/*
 * Declares four explicit-layout unions for the intrinsics class; in each, two int fields sit at
 * offset 0 and so always hold the same value. _eq6 and _eq8 are 4 bytes, while _eq7 and _eq9
 * reserve 28 bytes though only their first 4 are named.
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
[StructLayout(LayoutKind.Explicit, Size = 4)]
public struct _eq6
{
[FieldOffset(0)]
public int tt ;
[FieldOffset(0)]
public int tu ;
}
/// <summary>
/// Writing OFFSET 3 makes TEMPSTRIDE read 3, and sizeof(_eq7) is 28, so pointer arithmetic on an
/// _eq7* steps 28 bytes per element.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 28)]
public struct _eq7
{
[FieldOffset(0)]
public int TEMPSTRIDE ;
[FieldOffset(0)]
public int OFFSET ;
}
[StructLayout(LayoutKind.Explicit, Size = 4)]
public struct _eq8
{
[FieldOffset(0)]
public int MASKSIZE ;
[FieldOffset(0)]
public int RESULTSIZE ;
}
[StructLayout(LayoutKind.Explicit, Size = 28)]
public struct _eq9
{
[FieldOffset(0)]
public int TEMPSTRIDE ;
[FieldOffset(0)]
public int OFFSET ;
}
}
}
