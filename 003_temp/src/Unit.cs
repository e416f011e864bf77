/*
 * Gives unsafe code pointer access to I/O unit records laid out in a fixed 0x1E4-byte native
 * format, with every field pinned to an explicit offset. The Unit pointer at offset 0 of each
 * record chains units together, and UnitList wraps a single Unit pointer at its own offset 0.
 */
using System.Runtime.InteropServices;
using ftn95lib;
using Quabeto.Fortran;
[StructLayout(LayoutKind.Explicit,Pack=8,Size=0x8)] public struct UnitList
{
[FieldOffset(0x0)] public unsafe Unit* list;
};
[StructLayout(LayoutKind.Explicit,Pack=8,Size=0x1E4)] public struct Unit
{
[FieldOffset(0x1E0)] public int position;
[FieldOffset(0x1DC)] public int readTabs;
[FieldOffset(0x1D8)] public int writeShare;
[FieldOffset(0x1D4)] public int isBuffered;
[FieldOffset(0x1D0)] public int writeData;
[FieldOffset(0x1CC)] public int bufferLength;
[FieldOffset(0x1C8)] public int writePos;
[FieldOffset(0x1C4)] public int readPos;
[FieldOffset(0x1BC)] public long fileSize;
[FieldOffset(0x1B4)] public long bufferBase;
[FieldOffset(0x1AC)] public long physFilePointer;
[FieldOffset(0x1A4)] public long logFilePointer;
[FieldOffset(0x19C)] public unsafe sbyte* pBuffer;
[FieldOffset(0x198)] public int desiredAccess;
[FieldOffset(0x194)] public int handle;
/// <summary>
/// Declares just one byte at 0x90, but 260 bytes lie between here and handle at 0x194 with no other
/// field, so those bytes are reached only through this field's address.
/// </summary>
[FieldOffset(0x90)] public sbyte filename;
[FieldOffset(0x8C)] public int funit_number;
[FieldOffset(0x30)] public IOStatus status;
[FieldOffset(0x2C)] public int share_mode;
[FieldOffset(0x28)] public int device;
[FieldOffset(0x20)] public unsafe FunctionType* device_driver;
[FieldOffset(0x18)] public unsafe BufferHeader* saved_buffer;
[FieldOffset(0x14)] public int number_of_records;
[FieldOffset(0x10)] public int block_size;
[FieldOffset(0xC)] public int next_record;
[FieldOffset(0x8)] public int number;
[FieldOffset(0x0)] public unsafe Unit* next;
};
