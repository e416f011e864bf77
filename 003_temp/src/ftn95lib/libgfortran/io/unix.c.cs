/*
 * Declares more libgfortran unions of the same three aliasing shapes, numbered so their names do
 * not clash with those in transfer.c.cs, plus _file, a 524-byte record with an int near each end
 * and a byte region between them.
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
[StructLayout(LayoutKind.Explicit, Size = 28)]
public struct _eq50
{
[FieldOffset(0)]
public int ARRAYOFFSET ;
[FieldOffset(0)]
public int ARRAYTEMPSTRIDE ;
}
[StructLayout(LayoutKind.Explicit, Size = 4)]
public struct _eq51
{
[FieldOffset(0)]
public int RESULTSIZE ;
[FieldOffset(0)]
public int MASKSIZE ;
}
[StructLayout(LayoutKind.Explicit, Size = 28)]
public struct _eq52
{
[FieldOffset(0)]
public int MASKOFFSET ;
[FieldOffset(0)]
public int MASKTEMPSTRIDE ;
}
[StructLayout(LayoutKind.Explicit, Size = 28)]
public struct _eq53
{
[FieldOffset(0)]
public int ARRAYOFFSET ;
[FieldOffset(0)]
public int ARRAYTEMPSTRIDE ;
}
/// <summary>
/// name is a single sbyte at offset 4, but fs starts at 516, so name is the first byte of a
/// 512-byte span that is reachable only through its address, as in &amp;f.name; the 4 bytes after
/// fs, 520 to 523, are unnamed space up to the declared size.
/// </summary>
[StructLayout(LayoutKind.Explicit, Pack = 8, Size = 524)]
public struct _file
{
[FieldOffset(0)]
public int marker ;
[FieldOffset(4)]
public sbyte name ;
[FieldOffset(516)]
public int fs ;
}
[StructLayout(LayoutKind.Explicit, Size = 4)]
public struct _eq54
{
[FieldOffset(0)]
public int RESULTSIZE ;
[FieldOffset(0)]
public int MASKSIZE ;
}
[StructLayout(LayoutKind.Explicit, Size = 28)]
public struct _eq55
{
[FieldOffset(0)]
public int MASKOFFSET ;
[FieldOffset(0)]
public int MASKTEMPSTRIDE ;
}
[StructLayout(LayoutKind.Explicit, Size = 4)]
public struct _eq57
{
[FieldOffset(0)]
public int RESULTSIZE ;
[FieldOffset(0)]
public int MASKSIZE ;
}
}
}
