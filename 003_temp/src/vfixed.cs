/*
 * Declares many small value types. In all but one of them, both fields start at offset 0, so each
 * pair names one storage location and a write through one name is read back through the other.
 * Most pairs are ints named ARRAYTEMPSTRIDE and ARRAYOFFSET, MASKTEMPSTRIDE and MASKOFFSET, or
 * MASKSIZE and RESULTSIZE. A few pair shorts, and four lay an int or long over a float or double
 * so that its raw bits can be read. One type holds an object array beside a count. None of the
 * types has methods, and none refers to another.
 */
using System.Runtime.InteropServices;
/// <summary>
/// Size=28 reserves 28 bytes although only the first 4 are named. The other 24 bytes have no field,
/// are zero in a default instance, and are carried along whenever the struct is copied or stored in
/// an array, so ten of these in a contiguous buffer take 280 bytes. The two names cover offsets 0
/// to 3 only, so reaching the rest needs a pointer to the struct.
/// </summary>
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq35
{
[FieldOffset(0x0)] public int ARRAYTEMPSTRIDE;
/// <summary>
/// Occupies the same four bytes as ARRAYTEMPSTRIDE. After x.ARRAYTEMPSTRIDE = 12, x.ARRAYOFFSET
/// reads 12, and assigning either one overwrites the other, so the two can never hold different
/// values at once.
/// </summary>
[FieldOffset(0x0)] public int ARRAYOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq47
{
[FieldOffset(0x0)] public int ARRAYTEMPSTRIDE;
[FieldOffset(0x0)] public int ARRAYOFFSET;
}
/// <summary>
/// Size=4 matches the single int exactly, so unlike the 28-byte types there is no trailing space.
/// MASKSIZE and RESULTSIZE are one value under two names, and a default instance reads 0 through
/// both.
/// </summary>
[StructLayout(LayoutKind.Explicit,Size=4)] public struct _eq36
{
[FieldOffset(0x0)] public int MASKSIZE;
[FieldOffset(0x0)] public int RESULTSIZE;
}
[StructLayout(LayoutKind.Explicit,Size=4)] public struct _eq48
{
[FieldOffset(0x0)] public int MASKSIZE;
[FieldOffset(0x0)] public int RESULTSIZE;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq23
{
[FieldOffset(0x0)] public int ARRAYTEMPSTRIDE;
[FieldOffset(0x0)] public int ARRAYOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq26
{
[FieldOffset(0x0)] public int ARRAYTEMPSTRIDE;
[FieldOffset(0x0)] public int ARRAYOFFSET;
}
/// <summary>
/// Laid out like _eq35 but with mask-prefixed names instead of array-prefixed ones. Because the
/// names differ, code written against one type does not compile against the other, even though
/// their bytes match.
/// </summary>
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq37
{
[FieldOffset(0x0)] public int MASKTEMPSTRIDE;
[FieldOffset(0x0)] public int MASKOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=4)] public struct _eq45
{
[FieldOffset(0x0)] public int MASKSIZE;
[FieldOffset(0x0)] public int RESULTSIZE;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq29
{
[FieldOffset(0x0)] public int ARRAYTEMPSTRIDE;
[FieldOffset(0x0)] public int ARRAYOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=4)] public struct _eq27
{
[FieldOffset(0x0)] public int MASKSIZE;
[FieldOffset(0x0)] public int RESULTSIZE;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq38
{
[FieldOffset(0x0)] public int ARRAYTEMPSTRIDE;
[FieldOffset(0x0)] public int ARRAYOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=4)] public struct _eq24
{
[FieldOffset(0x0)] public int MASKSIZE;
[FieldOffset(0x0)] public int RESULTSIZE;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq43
{
[FieldOffset(0x0)] public int MASKTEMPSTRIDE;
[FieldOffset(0x0)] public int MASKOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=4)] public struct _eq21
{
[FieldOffset(0x0)] public int MASKSIZE;
[FieldOffset(0x0)] public int RESULTSIZE;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq32
{
[FieldOffset(0x0)] public int ARRAYTEMPSTRIDE;
[FieldOffset(0x0)] public int ARRAYOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq25
{
[FieldOffset(0x0)] public int MASKTEMPSTRIDE;
[FieldOffset(0x0)] public int MASKOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=4)] public struct _eq39
{
[FieldOffset(0x0)] public int MASKSIZE;
[FieldOffset(0x0)] public int RESULTSIZE;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq28
{
[FieldOffset(0x0)] public int MASKTEMPSTRIDE;
[FieldOffset(0x0)] public int MASKOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=4)] public struct _eq15
{
[FieldOffset(0x0)] public int MASKSIZE;
[FieldOffset(0x0)] public int RESULTSIZE;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq13
{
[FieldOffset(0x0)] public int MASKTEMPSTRIDE;
[FieldOffset(0x0)] public int MASKOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq16
{
[FieldOffset(0x0)] public int MASKTEMPSTRIDE;
[FieldOffset(0x0)] public int MASKOFFSET;
}
/// <summary>
/// A 2-byte pair of shorts, so the shared value ranges from -32768 to 32767. Storing tj = -1 makes
/// tk read -1, and an int narrowed into either field with an unchecked cast keeps only its low 16
/// bits; for example, 70000 becomes 4464.
/// </summary>
[StructLayout(LayoutKind.Explicit,Size=2)] public struct _eq1
{
[FieldOffset(0x0)] public short tj;
[FieldOffset(0x0)] public short tk;
}
[StructLayout(LayoutKind.Explicit,Size=4)] public struct _eq30
{
[FieldOffset(0x0)] public int MASKSIZE;
[FieldOffset(0x0)] public int RESULTSIZE;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq22
{
[FieldOffset(0x0)] public int MASKTEMPSTRIDE;
[FieldOffset(0x0)] public int MASKOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq44
{
[FieldOffset(0x0)] public int ARRAYTEMPSTRIDE;
[FieldOffset(0x0)] public int ARRAYOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=2)] public struct _eq3
{
[FieldOffset(0x0)] public short tn;
[FieldOffset(0x0)] public short to;
}
/// <summary>
/// A 4-byte counterpart of _eq1. Here tr and ts are one int, so any value from int.MinValue to
/// int.MaxValue written through one is read back unchanged through the other.
/// </summary>
[StructLayout(LayoutKind.Explicit,Size=4)] public struct _eq5
{
[FieldOffset(0x0)] public int tr;
[FieldOffset(0x0)] public int ts;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq19
{
[FieldOffset(0x0)] public int MASKTEMPSTRIDE;
[FieldOffset(0x0)] public int MASKOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq31
{
[FieldOffset(0x0)] public int MASKTEMPSTRIDE;
[FieldOffset(0x0)] public int MASKOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq20
{
[FieldOffset(0x0)] public int ARRAYTEMPSTRIDE;
[FieldOffset(0x0)] public int ARRAYOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq41
{
[FieldOffset(0x0)] public int ARRAYTEMPSTRIDE;
[FieldOffset(0x0)] public int ARRAYOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq17
{
[FieldOffset(0x0)] public int ARRAYTEMPSTRIDE;
[FieldOffset(0x0)] public int ARRAYOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=4)] public struct _eq12
{
[FieldOffset(0x0)] public int MASKSIZE;
[FieldOffset(0x0)] public int RESULTSIZE;
}
[StructLayout(LayoutKind.Explicit,Size=4)] public struct _eq6
{
[FieldOffset(0x0)] public int tu;
[FieldOffset(0x0)] public int tv;
}
/// <summary>
/// X1 and K1 overlay the same 4 bytes, so K1 reads the raw IEEE 754 single-precision bits of X1,
/// and writing K1 sets those bits directly. For example, X1 = 1.0f gives K1 = 0x3F800000
/// (1065353216) and X1 = 0.0f gives 0. X1 = -1.0f gives a negative K1 because the float sign bit
/// lands in the int sign bit, and X1 = -0.0f gives int.MinValue.
/// </summary>
[StructLayout(LayoutKind.Explicit,Size=4)] public struct _eq133
{
[FieldOffset(0x0)] public float X1;
[FieldOffset(0x0)] public int K1;
}
/// <summary>
/// With Pack=8 and Size=12, the count na sits at offset 8, after the space held for the args
/// reference at offset 0, so the reference and the int never overlap. The runtime requires this of
/// any explicit layout that holds an object reference. In a 32-bit process the reference uses only
/// 4 of those 8 bytes.
/// </summary>
[StructLayout(LayoutKind.Explicit,Pack=8,Size=12)] public struct __varargs
{
/// <summary>
/// A count stored beside args. Nothing in this struct ties it to args.Length, so code that reads
/// both must keep them in step itself. A default instance has na = 0 and args null.
/// </summary>
[FieldOffset(0x8)] public int na;
[FieldOffset(0x0)] public object[] args;
}
/// <summary>
/// KK overlays only the first 4 of the 8 bytes of X1. On little-endian hardware such as x86 and
/// x64, those are the low 32 bits of the double's IEEE 754 fraction. So X1 = 1.0 (bits
/// 0x3FF0000000000000) gives KK = 0, and the next double above 1.0 gives KK = 1. Writing KK changes
/// only those low bits and leaves the sign, exponent and high fraction bits as they were.
/// </summary>
[StructLayout(LayoutKind.Explicit,Size=8)] public struct _eq136
{
[FieldOffset(0x0)] public double X1;
[FieldOffset(0x0)] public int KK;
}
[StructLayout(LayoutKind.Explicit,Size=4)] public struct _eq117
{
[FieldOffset(0x0)] public int MASKSIZE;
[FieldOffset(0x0)] public int RESULTSIZE;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq104
{
[FieldOffset(0x0)] public int ARRAYTEMPSTRIDE;
[FieldOffset(0x0)] public int ARRAYOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq101
{
[FieldOffset(0x0)] public int ARRAYTEMPSTRIDE;
[FieldOffset(0x0)] public int ARRAYOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq112
{
[FieldOffset(0x0)] public int MASKTEMPSTRIDE;
[FieldOffset(0x0)] public int MASKOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=4)] public struct _eq2
{
/// <summary>
/// Here tl and tm share one int, just as tr and ts do in _eq5 and _eq7. Instances of these distinct
/// types never alias one another; only the two names inside one instance do.
/// </summary>
[FieldOffset(0x0)] public int tl;
[FieldOffset(0x0)] public int tm;
}
[StructLayout(LayoutKind.Explicit,Size=4)] public struct _eq4
{
[FieldOffset(0x0)] public int tp;
[FieldOffset(0x0)] public int tq;
}
[StructLayout(LayoutKind.Explicit,Size=4)] public struct _eq33
{
[FieldOffset(0x0)] public int MASKSIZE;
[FieldOffset(0x0)] public int RESULTSIZE;
}
[StructLayout(LayoutKind.Explicit,Size=4)] public struct _eq18
{
[FieldOffset(0x0)] public int MASKSIZE;
[FieldOffset(0x0)] public int RESULTSIZE;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq34
{
[FieldOffset(0x0)] public int MASKTEMPSTRIDE;
[FieldOffset(0x0)] public int MASKOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq46
{
[FieldOffset(0x0)] public int MASKTEMPSTRIDE;
[FieldOffset(0x0)] public int MASKOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq40
{
[FieldOffset(0x0)] public int MASKTEMPSTRIDE;
[FieldOffset(0x0)] public int MASKOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=4)] public struct _eq42
{
[FieldOffset(0x0)] public int MASKSIZE;
[FieldOffset(0x0)] public int RESULTSIZE;
}
[StructLayout(LayoutKind.Explicit,Size=4)] public struct _eq111
{
[FieldOffset(0x0)] public int MASKSIZE;
[FieldOffset(0x0)] public int RESULTSIZE;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq14
{
[FieldOffset(0x0)] public int ARRAYTEMPSTRIDE;
[FieldOffset(0x0)] public int ARRAYOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq51
{
[FieldOffset(0x0)] public int ARRAYTEMPSTRIDE;
[FieldOffset(0x0)] public int ARRAYOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq49
{
[FieldOffset(0x0)] public int MASKTEMPSTRIDE;
[FieldOffset(0x0)] public int MASKOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq99
{
[FieldOffset(0x0)] public int ARRAYTEMPSTRIDE;
[FieldOffset(0x0)] public int ARRAYOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=4)] public struct _eq98
{
[FieldOffset(0x0)] public int MASKSIZE;
[FieldOffset(0x0)] public int RESULTSIZE;
}
/// <summary>
/// Because this is a value type, copying an instance copies the shared int once. Changing
/// MASKOFFSET on the copy leaves MASKTEMPSTRIDE on the original unchanged, since the aliasing holds
/// only within a single instance.
/// </summary>
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq95
{
[FieldOffset(0x0)] public int MASKTEMPSTRIDE;
[FieldOffset(0x0)] public int MASKOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq107
{
[FieldOffset(0x0)] public int ARRAYTEMPSTRIDE;
[FieldOffset(0x0)] public int ARRAYOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq92
{
[FieldOffset(0x0)] public int ARRAYTEMPSTRIDE;
[FieldOffset(0x0)] public int ARRAYOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq59
{
[FieldOffset(0x0)] public int ARRAYTEMPSTRIDE;
[FieldOffset(0x0)] public int ARRAYOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq65
{
[FieldOffset(0x0)] public int MASKTEMPSTRIDE;
[FieldOffset(0x0)] public int MASKOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq68
{
[FieldOffset(0x0)] public int MASKTEMPSTRIDE;
[FieldOffset(0x0)] public int MASKOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=4)] public struct _eq79
{
[FieldOffset(0x0)] public int MASKSIZE;
[FieldOffset(0x0)] public int RESULTSIZE;
}
[StructLayout(LayoutKind.Explicit,Size=4)] public struct _eq87
{
[FieldOffset(0x0)] public int MASKSIZE;
[FieldOffset(0x0)] public int RESULTSIZE;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq71
{
[FieldOffset(0x0)] public int MASKTEMPSTRIDE;
[FieldOffset(0x0)] public int MASKOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq63
{
[FieldOffset(0x0)] public int ARRAYTEMPSTRIDE;
[FieldOffset(0x0)] public int ARRAYOFFSET;
}
/// <summary>
/// Has the same 4-byte shape as the MASKSIZE types, but the first name is ELEMSIZE. ELEMSIZE and
/// RESULTSIZE are one int, so setting either one sets the other.
/// </summary>
[StructLayout(LayoutKind.Explicit,Size=4)] public struct _eq74
{
[FieldOffset(0x0)] public int ELEMSIZE;
[FieldOffset(0x0)] public int RESULTSIZE;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq60
{
[FieldOffset(0x0)] public int MASKTEMPSTRIDE;
[FieldOffset(0x0)] public int MASKOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=4)] public struct _eq81
{
[FieldOffset(0x0)] public int MASKSIZE;
[FieldOffset(0x0)] public int RESULTSIZE;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq67
{
[FieldOffset(0x0)] public int ARRAYTEMPSTRIDE;
[FieldOffset(0x0)] public int ARRAYOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq56
{
[FieldOffset(0x0)] public int MASKTEMPSTRIDE;
[FieldOffset(0x0)] public int MASKOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=4)] public struct _eq102
{
[FieldOffset(0x0)] public int MASKSIZE;
[FieldOffset(0x0)] public int RESULTSIZE;
}
[StructLayout(LayoutKind.Explicit,Size=4)] public struct _eq97
{
[FieldOffset(0x0)] public int MASKSIZE;
[FieldOffset(0x0)] public int RESULTSIZE;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq94
{
[FieldOffset(0x0)] public int MASKTEMPSTRIDE;
[FieldOffset(0x0)] public int MASKOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq100
{
[FieldOffset(0x0)] public int MASKTEMPSTRIDE;
[FieldOffset(0x0)] public int MASKOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq64
{
[FieldOffset(0x0)] public int MASKTEMPSTRIDE;
[FieldOffset(0x0)] public int MASKOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq91
{
[FieldOffset(0x0)] public int ARRAYTEMPSTRIDE;
[FieldOffset(0x0)] public int ARRAYOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq58
{
[FieldOffset(0x0)] public int MASKTEMPSTRIDE;
[FieldOffset(0x0)] public int MASKOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq66
{
[FieldOffset(0x0)] public int ARRAYTEMPSTRIDE;
[FieldOffset(0x0)] public int ARRAYOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq69
{
[FieldOffset(0x0)] public int ARRAYTEMPSTRIDE;
[FieldOffset(0x0)] public int ARRAYOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq72
{
[FieldOffset(0x0)] public int MASKTEMPSTRIDE;
[FieldOffset(0x0)] public int MASKOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq57
{
[FieldOffset(0x0)] public int ARRAYTEMPSTRIDE;
[FieldOffset(0x0)] public int ARRAYOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq52
{
[FieldOffset(0x0)] public int ARRAYTEMPSTRIDE;
[FieldOffset(0x0)] public int ARRAYOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=4)] public struct _eq93
{
[FieldOffset(0x0)] public int MASKSIZE;
[FieldOffset(0x0)] public int RESULTSIZE;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq96
{
[FieldOffset(0x0)] public int MASKTEMPSTRIDE;
[FieldOffset(0x0)] public int MASKOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq55
{
[FieldOffset(0x0)] public int MASKTEMPSTRIDE;
[FieldOffset(0x0)] public int MASKOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq82
{
[FieldOffset(0x0)] public int MASKTEMPSTRIDE;
[FieldOffset(0x0)] public int MASKOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq73
{
[FieldOffset(0x0)] public int ARRAYTEMPSTRIDE;
[FieldOffset(0x0)] public int ARRAYOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq103
{
[FieldOffset(0x0)] public int MASKTEMPSTRIDE;
[FieldOffset(0x0)] public int MASKOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=4)] public struct _eq105
{
[FieldOffset(0x0)] public int MASKSIZE;
[FieldOffset(0x0)] public int RESULTSIZE;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq61
{
[FieldOffset(0x0)] public int ARRAYTEMPSTRIDE;
[FieldOffset(0x0)] public int ARRAYOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=4)] public struct _eq84
{
[FieldOffset(0x0)] public int MASKSIZE;
[FieldOffset(0x0)] public int RESULTSIZE;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq109
{
[FieldOffset(0x0)] public int MASKTEMPSTRIDE;
[FieldOffset(0x0)] public int MASKOFFSET;
}
/// <summary>
/// Same layout and field names as _eq1, yet a distinct type. An _eq1 value cannot be assigned to an
/// _eq9 without copying the field across, and instances of the two never share storage.
/// </summary>
[StructLayout(LayoutKind.Explicit,Size=2)] public struct _eq9
{
[FieldOffset(0x0)] public short tj;
[FieldOffset(0x0)] public short tk;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq118
{
[FieldOffset(0x0)] public int MASKTEMPSTRIDE;
[FieldOffset(0x0)] public int MASKOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=4)] public struct _eq53
{
[FieldOffset(0x0)] public int MASKSIZE;
[FieldOffset(0x0)] public int RESULTSIZE;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq76
{
[FieldOffset(0x0)] public int MASKTEMPSTRIDE;
[FieldOffset(0x0)] public int MASKOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq83
{
[FieldOffset(0x0)] public int ARRAYTEMPSTRIDE;
[FieldOffset(0x0)] public int ARRAYOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq113
{
[FieldOffset(0x0)] public int ARRAYTEMPSTRIDE;
[FieldOffset(0x0)] public int ARRAYOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=4)] public struct _eq7
{
[FieldOffset(0x0)] public int tr;
[FieldOffset(0x0)] public int ts;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq115
{
[FieldOffset(0x0)] public int MASKTEMPSTRIDE;
[FieldOffset(0x0)] public int MASKOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq80
{
[FieldOffset(0x0)] public int ARRAYTEMPSTRIDE;
[FieldOffset(0x0)] public int ARRAYOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq75
{
[FieldOffset(0x0)] public int ARRAYTEMPSTRIDE;
[FieldOffset(0x0)] public int ARRAYOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq77
{
[FieldOffset(0x0)] public int ARRAYTEMPSTRIDE;
[FieldOffset(0x0)] public int ARRAYOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq54
{
[FieldOffset(0x0)] public int ARRAYTEMPSTRIDE;
[FieldOffset(0x0)] public int ARRAYOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=4)] public struct _eq120
{
[FieldOffset(0x0)] public int MASKSIZE;
[FieldOffset(0x0)] public int RESULTSIZE;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq116
{
[FieldOffset(0x0)] public int ARRAYTEMPSTRIDE;
[FieldOffset(0x0)] public int ARRAYOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq106
{
[FieldOffset(0x0)] public int MASKTEMPSTRIDE;
[FieldOffset(0x0)] public int MASKOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=4)] public struct _eq123
{
[FieldOffset(0x0)] public int MASKSIZE;
[FieldOffset(0x0)] public int RESULTSIZE;
}
[StructLayout(LayoutKind.Explicit,Size=4)] public struct _eq10
{
[FieldOffset(0x0)] public int MASKSIZE;
[FieldOffset(0x0)] public int RESULTSIZE;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq110
{
[FieldOffset(0x0)] public int ARRAYTEMPSTRIDE;
[FieldOffset(0x0)] public int ARRAYOFFSET;
}
/// <summary>
/// In unsafe code sizeof(_eq70) is 28, so stepping a pointer to it by one advances 28 bytes, not 4.
/// Code that treats a block of these as a plain int array would land in the unnamed padding.
/// </summary>
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq70
{
[FieldOffset(0x0)] public int ARRAYTEMPSTRIDE;
[FieldOffset(0x0)] public int ARRAYOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=4)] public struct _eq89
{
[FieldOffset(0x0)] public int MASKSIZE;
[FieldOffset(0x0)] public int RESULTSIZE;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq125
{
[FieldOffset(0x0)] public int ARRAYTEMPSTRIDE;
[FieldOffset(0x0)] public int ARRAYOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq122
{
[FieldOffset(0x0)] public int ARRAYTEMPSTRIDE;
[FieldOffset(0x0)] public int ARRAYOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq121
{
[FieldOffset(0x0)] public int MASKTEMPSTRIDE;
[FieldOffset(0x0)] public int MASKOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=4)] public struct _eq114
{
[FieldOffset(0x0)] public int MASKSIZE;
[FieldOffset(0x0)] public int RESULTSIZE;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq119
{
[FieldOffset(0x0)] public int ARRAYTEMPSTRIDE;
[FieldOffset(0x0)] public int ARRAYOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=4)] public struct _eq108
{
[FieldOffset(0x0)] public int MASKSIZE;
[FieldOffset(0x0)] public int RESULTSIZE;
}
/// <summary>
/// Unlike the other 28-byte types, its pair is named TEMPSTRIDE and OFFSET with no ARRAY or MASK
/// prefix. The layout is the same: one int at offset 0 followed by 24 unnamed bytes.
/// </summary>
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq11
{
[FieldOffset(0x0)] public int TEMPSTRIDE;
[FieldOffset(0x0)] public int OFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq124
{
[FieldOffset(0x0)] public int MASKTEMPSTRIDE;
[FieldOffset(0x0)] public int MASKOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=4)] public struct _eq126
{
[FieldOffset(0x0)] public int MASKSIZE;
[FieldOffset(0x0)] public int RESULTSIZE;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq86
{
[FieldOffset(0x0)] public int ARRAYTEMPSTRIDE;
[FieldOffset(0x0)] public int ARRAYOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq127
{
[FieldOffset(0x0)] public int MASKTEMPSTRIDE;
[FieldOffset(0x0)] public int MASKOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq90
{
[FieldOffset(0x0)] public int MASKTEMPSTRIDE;
[FieldOffset(0x0)] public int MASKOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq85
{
[FieldOffset(0x0)] public int MASKTEMPSTRIDE;
[FieldOffset(0x0)] public int MASKOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq62
{
[FieldOffset(0x0)] public int MASKTEMPSTRIDE;
[FieldOffset(0x0)] public int MASKOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=4)] public struct _eq78
{
[FieldOffset(0x0)] public int MASKSIZE;
[FieldOffset(0x0)] public int RESULTSIZE;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq88
{
[FieldOffset(0x0)] public int MASKTEMPSTRIDE;
[FieldOffset(0x0)] public int MASKOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=4)] public struct _eq50
{
[FieldOffset(0x0)] public int MASKSIZE;
[FieldOffset(0x0)] public int RESULTSIZE;
}
/// <summary>
/// Follows the same MASKSIZE and RESULTSIZE pattern. Since the int fills all 4 bytes, there is no
/// padding, and both sizeof and Marshal.SizeOf give 4.
/// </summary>
[StructLayout(LayoutKind.Explicit,Size=4)] public struct _eq8
{
[FieldOffset(0x0)] public int MASKSIZE;
[FieldOffset(0x0)] public int RESULTSIZE;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq130
{
[FieldOffset(0x0)] public int MASKTEMPSTRIDE;
[FieldOffset(0x0)] public int MASKOFFSET;
}
/// <summary>
/// X1 and K1 cover all 8 bytes, so K1 is the full IEEE 754 double-precision bit pattern of X1, and
/// converting in either direction loses nothing. For example, X1 = 1.0 gives K1 =
/// 0x3FF0000000000000 (4607182418800017408), and X1 = 2.0 gives 0x4000000000000000. For
/// non-negative values K1 rises as X1 rises, while negative doubles give negative longs whose order
/// runs the other way: -2.0 reads larger than -1.0.
/// </summary>
[StructLayout(LayoutKind.Explicit,Size=8)] public struct _eq134
{
[FieldOffset(0x0)] public double X1;
[FieldOffset(0x0)] public long K1;
}
[StructLayout(LayoutKind.Explicit,Size=4)] public struct _eq129
{
[FieldOffset(0x0)] public int MASKSIZE;
[FieldOffset(0x0)] public int RESULTSIZE;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq128
{
[FieldOffset(0x0)] public int ARRAYTEMPSTRIDE;
[FieldOffset(0x0)] public int ARRAYOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=28)] public struct _eq131
{
[FieldOffset(0x0)] public int ARRAYTEMPSTRIDE;
[FieldOffset(0x0)] public int ARRAYOFFSET;
}
[StructLayout(LayoutKind.Explicit,Size=4)] public struct _eq132
{
[FieldOffset(0x0)] public int MASKSIZE;
[FieldOffset(0x0)] public int RESULTSIZE;
}
/// <summary>
/// The same float-over-int overlay as _eq133, with the int named KK, so X1 = 1.0f reads as KK =
/// 1065353216. Unlike _eq136, here the int covers every byte of the float, so no bits of X1 lie
/// outside KK.
/// </summary>
[StructLayout(LayoutKind.Explicit,Size=4)] public struct _eq135
{
[FieldOffset(0x0)] public float X1;
[FieldOffset(0x0)] public int KK;
}
