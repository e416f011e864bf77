using System.Runtime.InteropServices;

// The C library's FILE: __flag bits 1 read, 2 write, 4 keep open, 8 binary, 16 error, 32 eof;
// __magic = 0x46494C46 ("FILF") while open; fd = the slot in RTLibrary1.all_fs.
[StructLayout(LayoutKind.Sequential, Pack=8)] public struct _file
{
public int __flag;
public int __magic;
public int fd;
}

// Types that GENERATED.cs (IO_type.tg, NamelistEntry.th, StructureComponent.ti) names and nothing reads.
public struct e { }
public struct g { }
public struct h { }

namespace FTN95
{
    // The type of RTLibrary1.shortArray5, which nothing reads: five INTEGER*2.
    public unsafe struct Int16Array5
    {
        /// <summary>
        /// A fixed buffer: the five values lie inline, 10 bytes, with no array object.
        /// </summary>
        public fixed short data[5];
    }
}
