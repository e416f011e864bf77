/*
 * Declares a long run of explicit-layout unions in the libgfortran class, each aliasing two int
 * fields at offset 0 so that writing either name changes the other. They come in three recurring
 * shapes: ARRAYOFFSET with ARRAYTEMPSTRIDE and MASKOFFSET with MASKTEMPSTRIDE in 28-byte structs,
 * and RESULTSIZE with MASKSIZE in 4-byte ones. Because libgfortran is a partial class, these
 * nested names share one scope with the _eq structs declared in unix.c.cs, so every _eq number
 * must stay unique across both files or the class will not compile.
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
/// <summary>
/// Only the first 4 of the 28 bytes have a name; the other 24 are still zeroed by default
/// initialization and copied on every assignment or by-value pass.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 28)]
public struct _eq56
{
/// <summary>
/// Setting ARRAYOFFSET to 12 makes ARRAYTEMPSTRIDE read 12 as well, since both fields are the same
/// 4 bytes.
/// </summary>
[FieldOffset(0)]
public int ARRAYOFFSET ;
[FieldOffset(0)]
public int ARRAYTEMPSTRIDE ;
}
/// <summary>
/// Same 28-byte shape as _eq56 but for the MASK pair; Marshal.SizeOf and sizeof both report 28, not
/// 4.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 28)]
public struct _eq58
{
[FieldOffset(0)]
public int MASKOFFSET ;
[FieldOffset(0)]
public int MASKTEMPSTRIDE ;
}
[StructLayout(LayoutKind.Explicit, Size = 28)]
public struct _eq59
{
[FieldOffset(0)]
public int ARRAYOFFSET ;
[FieldOffset(0)]
public int ARRAYTEMPSTRIDE ;
}
/// <summary>
/// At 4 bytes this struct is exactly its two overlapping fields, so an array of N of them takes 4N
/// bytes; for example 10 elements take 40.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 4)]
public struct _eq60
{
/// <summary>
/// Field order inside the declaration does not matter here: both are at offset 0, so RESULTSIZE and
/// MASKSIZE give the same value whichever was written last.
/// </summary>
[FieldOffset(0)]
public int RESULTSIZE ;
[FieldOffset(0)]
public int MASKSIZE ;
}
/// <summary>
/// Changing the Size attribute would change how much memory each instance takes, and moving either
/// field off offset 0 would end the aliasing between the two names.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 28)]
public struct _eq61
{
[FieldOffset(0)]
public int MASKOFFSET ;
[FieldOffset(0)]
public int MASKTEMPSTRIDE ;
}
/// <summary>
/// The ARRAY, size and MASK shapes repeat from here on in numbered sequence, with identical field
/// types and offsets within each shape.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 28)]
public struct _eq62
{
[FieldOffset(0)]
public int ARRAYOFFSET ;
[FieldOffset(0)]
public int ARRAYTEMPSTRIDE ;
}
[StructLayout(LayoutKind.Explicit, Size = 4)]
public struct _eq63
{
[FieldOffset(0)]
public int RESULTSIZE ;
[FieldOffset(0)]
public int MASKSIZE ;
}
[StructLayout(LayoutKind.Explicit, Size = 28)]
public struct _eq64
{
[FieldOffset(0)]
public int MASKOFFSET ;
[FieldOffset(0)]
public int MASKTEMPSTRIDE ;
}
[StructLayout(LayoutKind.Explicit, Size = 28)]
public struct _eq65
{
[FieldOffset(0)]
public int ARRAYOFFSET ;
[FieldOffset(0)]
public int ARRAYTEMPSTRIDE ;
}
[StructLayout(LayoutKind.Explicit, Size = 4)]
public struct _eq66
{
[FieldOffset(0)]
public int RESULTSIZE ;
[FieldOffset(0)]
public int MASKSIZE ;
}
[StructLayout(LayoutKind.Explicit, Size = 28)]
public struct _eq67
{
[FieldOffset(0)]
public int MASKOFFSET ;
[FieldOffset(0)]
public int MASKTEMPSTRIDE ;
}
[StructLayout(LayoutKind.Explicit, Size = 28)]
public struct _eq68
{
[FieldOffset(0)]
public int ARRAYOFFSET ;
[FieldOffset(0)]
public int ARRAYTEMPSTRIDE ;
}
[StructLayout(LayoutKind.Explicit, Size = 4)]
public struct _eq69
{
[FieldOffset(0)]
public int RESULTSIZE ;
[FieldOffset(0)]
public int MASKSIZE ;
}
[StructLayout(LayoutKind.Explicit, Size = 28)]
public struct _eq70
{
[FieldOffset(0)]
public int MASKOFFSET ;
[FieldOffset(0)]
public int MASKTEMPSTRIDE ;
}
[StructLayout(LayoutKind.Explicit, Size = 28)]
public struct _eq71
{
[FieldOffset(0)]
public int ARRAYOFFSET ;
[FieldOffset(0)]
public int ARRAYTEMPSTRIDE ;
}
[StructLayout(LayoutKind.Explicit, Size = 4)]
public struct _eq72
{
[FieldOffset(0)]
public int RESULTSIZE ;
[FieldOffset(0)]
public int MASKSIZE ;
}
[StructLayout(LayoutKind.Explicit, Size = 28)]
public struct _eq73
{
[FieldOffset(0)]
public int MASKOFFSET ;
[FieldOffset(0)]
public int MASKTEMPSTRIDE ;
}
[StructLayout(LayoutKind.Explicit, Size = 28)]
public struct _eq74
{
[FieldOffset(0)]
public int ARRAYOFFSET ;
[FieldOffset(0)]
public int ARRAYTEMPSTRIDE ;
}
[StructLayout(LayoutKind.Explicit, Size = 4)]
public struct _eq75
{
[FieldOffset(0)]
public int RESULTSIZE ;
[FieldOffset(0)]
public int MASKSIZE ;
}
/// <summary>
/// Two of these 28-byte structs placed back to back start 28 bytes apart, so a pointer to the first
/// plus 1 lands on byte 28.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 28)]
public struct _eq76
{
[FieldOffset(0)]
public int MASKOFFSET ;
[FieldOffset(0)]
public int MASKTEMPSTRIDE ;
}
[StructLayout(LayoutKind.Explicit, Size = 28)]
public struct _eq77
{
[FieldOffset(0)]
public int ARRAYOFFSET ;
[FieldOffset(0)]
public int ARRAYTEMPSTRIDE ;
}
[StructLayout(LayoutKind.Explicit, Size = 4)]
public struct _eq78
{
[FieldOffset(0)]
public int RESULTSIZE ;
[FieldOffset(0)]
public int MASKSIZE ;
}
[StructLayout(LayoutKind.Explicit, Size = 28)]
public struct _eq79
{
[FieldOffset(0)]
public int MASKOFFSET ;
[FieldOffset(0)]
public int MASKTEMPSTRIDE ;
}
[StructLayout(LayoutKind.Explicit, Size = 28)]
public struct _eq80
{
[FieldOffset(0)]
public int ARRAYOFFSET ;
[FieldOffset(0)]
public int ARRAYTEMPSTRIDE ;
}
[StructLayout(LayoutKind.Explicit, Size = 4)]
public struct _eq81
{
[FieldOffset(0)]
public int RESULTSIZE ;
[FieldOffset(0)]
public int MASKSIZE ;
}
[StructLayout(LayoutKind.Explicit, Size = 28)]
public struct _eq82
{
[FieldOffset(0)]
public int MASKOFFSET ;
[FieldOffset(0)]
public int MASKTEMPSTRIDE ;
}
[StructLayout(LayoutKind.Explicit, Size = 28)]
public struct _eq83
{
[FieldOffset(0)]
public int ARRAYOFFSET ;
[FieldOffset(0)]
public int ARRAYTEMPSTRIDE ;
}
/// <summary>
/// Because the two names alias, reading MASKSIZE after only RESULTSIZE was assigned is well defined
/// and gives the assigned number, for example 7.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 4)]
public struct _eq84
{
[FieldOffset(0)]
public int RESULTSIZE ;
[FieldOffset(0)]
public int MASKSIZE ;
}
[StructLayout(LayoutKind.Explicit, Size = 28)]
public struct _eq85
{
[FieldOffset(0)]
public int MASKOFFSET ;
[FieldOffset(0)]
public int MASKTEMPSTRIDE ;
}
[StructLayout(LayoutKind.Explicit, Size = 28)]
public struct _eq86
{
[FieldOffset(0)]
public int ARRAYOFFSET ;
[FieldOffset(0)]
public int ARRAYTEMPSTRIDE ;
}
[StructLayout(LayoutKind.Explicit, Size = 4)]
public struct _eq87
{
[FieldOffset(0)]
public int RESULTSIZE ;
[FieldOffset(0)]
public int MASKSIZE ;
}
[StructLayout(LayoutKind.Explicit, Size = 28)]
public struct _eq88
{
[FieldOffset(0)]
public int MASKOFFSET ;
[FieldOffset(0)]
public int MASKTEMPSTRIDE ;
}
[StructLayout(LayoutKind.Explicit, Size = 28)]
public struct _eq89
{
[FieldOffset(0)]
public int ARRAYOFFSET ;
[FieldOffset(0)]
public int ARRAYTEMPSTRIDE ;
}
[StructLayout(LayoutKind.Explicit, Size = 4)]
public struct _eq90
{
[FieldOffset(0)]
public int RESULTSIZE ;
[FieldOffset(0)]
public int MASKSIZE ;
}
[StructLayout(LayoutKind.Explicit, Size = 28)]
public struct _eq91
{
[FieldOffset(0)]
public int MASKOFFSET ;
[FieldOffset(0)]
public int MASKTEMPSTRIDE ;
}
/// <summary>
/// Explicit layout keeps the runtime from reordering or padding the fields, so the offsets shown
/// are the offsets in memory.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 28)]
public struct _eq92
{
[FieldOffset(0)]
public int ARRAYOFFSET ;
[FieldOffset(0)]
public int ARRAYTEMPSTRIDE ;
}
[StructLayout(LayoutKind.Explicit, Size = 4)]
public struct _eq93
{
[FieldOffset(0)]
public int RESULTSIZE ;
[FieldOffset(0)]
public int MASKSIZE ;
}
[StructLayout(LayoutKind.Explicit, Size = 28)]
public struct _eq94
{
[FieldOffset(0)]
public int MASKOFFSET ;
[FieldOffset(0)]
public int MASKTEMPSTRIDE ;
}
[StructLayout(LayoutKind.Explicit, Size = 28)]
public struct _eq95
{
[FieldOffset(0)]
public int ARRAYOFFSET ;
[FieldOffset(0)]
public int ARRAYTEMPSTRIDE ;
}
[StructLayout(LayoutKind.Explicit, Size = 4)]
public struct _eq96
{
[FieldOffset(0)]
public int RESULTSIZE ;
[FieldOffset(0)]
public int MASKSIZE ;
}
[StructLayout(LayoutKind.Explicit, Size = 28)]
public struct _eq97
{
[FieldOffset(0)]
public int MASKOFFSET ;
[FieldOffset(0)]
public int MASKTEMPSTRIDE ;
}
[StructLayout(LayoutKind.Explicit, Size = 28)]
public struct _eq98
{
[FieldOffset(0)]
public int ARRAYOFFSET ;
[FieldOffset(0)]
public int ARRAYTEMPSTRIDE ;
}
/// <summary>
/// Last struct of this run; any new _eq type added to the libgfortran class must take a number not
/// already used here or in unix.c.cs.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 4)]
public struct _eq99
{
[FieldOffset(0)]
public int RESULTSIZE ;
[FieldOffset(0)]
public int MASKSIZE ;
}
}
}
