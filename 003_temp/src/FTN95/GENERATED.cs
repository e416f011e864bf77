/*
 * Declares calls into native entry points of SALFLIBC.DLL, plus explicit-layout structs whose
 * bytes native routines and managed callers share through raw pointers. No struct content is
 * marshalled: pointers, buffers and lengths cross the Cdecl boundary as they are, so each struct's
 * offsets decide which native bytes each field reads. The structs connect by embedding and by
 * typed pointers. IO_type embeds an InitialOptions and links to another IO_type; NamelistEntry and
 * StructureComponent embed a TYPEinfo and a NamelistSubscript; TAG_EDIT_INFO pointers go to the
 * edit routines. Several structs overlay many fields at one offset, so writing one name changes
 * what the others read.
 */
using System;
using System.Security;
using System.Runtime.InteropServices;
using Quabeto.Fortran;
using static ftn95lib.intrinsics;

namespace FTN95
{
    internal sealed class @_
    {
    }

    /// <summary>
    /// Each import binds by its EntryPoint string, not by the C# method name, so renaming a method
    /// changes nothing native but editing EntryPoint selects a different export. Cdecl matches the
    /// native convention where the caller clears the arguments. SuppressUnmanagedCodeSecurity drops
    /// the runtime security stack walk on every call. CharSet.Ansi has no effect on these sbyte*
    /// parameters because no string is marshalled. Any managed buffer passed in must stay pinned,
    /// for example inside a fixed block, for the whole call. The print routines get an explicit
    /// byte count, while __insert_edit_stringv9 gets none.
    /// </summary>
    internal sealed class Clib
    {
        // ROUTINE __fortran_print_string
        [DllImport("SALFLIBC.DLL", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "__fortran_print_string")]
        [System.Security.SuppressUnmanagedCodeSecurity()]
        internal extern static unsafe void __fortran_print_stringv0(Int32 _unit_number, sbyte* _buffer_addr, Int32 _buffer_length);

        // ROUTINE __pr_close
        [DllImport("SALFLIBC.DLL", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "__pr_close")]
        [System.Security.SuppressUnmanagedCodeSecurity()]
        internal extern static unsafe void __pr_closev1(Int32 p1);

        // ROUTINE __fortran_print_html_string
        [DllImport("SALFLIBC.DLL", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "__fortran_print_html_string")]
        [System.Security.SuppressUnmanagedCodeSecurity()]
        internal extern static unsafe void __fortran_print_html_stringv2(Int32 _unit_number, sbyte* _buffer_addr, Int32 _buffer_length);

        // ROUTINE __html_pr_close
        [DllImport("SALFLIBC.DLL", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "__html_pr_close")]
        [System.Security.SuppressUnmanagedCodeSecurity()]
        internal extern static unsafe void __html_pr_closev3(Int32 p1);

        // ROUTINE GetNtWindowsMode
        [DllImport("SALFLIBC.DLL", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetNtWindowsMode")]
        [System.Security.SuppressUnmanagedCodeSecurity()]
        internal extern static Int32 GetNtWindowsModev4();

        // ROUTINE __clear_window
        [DllImport("SALFLIBC.DLL", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "__clear_window")]
        [System.Security.SuppressUnmanagedCodeSecurity()]
        internal extern static unsafe void __clear_windowv5(void* _edit_area);

        // ROUTINE __win_coua_f
        [DllImport("SALFLIBC.DLL", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "__win_coua_f")]
        [System.Security.SuppressUnmanagedCodeSecurity()]
        internal extern static void __win_coua_fv6();

        // ROUTINE __win_coua
        [DllImport("SALFLIBC.DLL", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "__win_coua")]
        [System.Security.SuppressUnmanagedCodeSecurity()]
        internal extern static unsafe void __win_couav7(void* _edit_area, sbyte* _text, Int32 _text_length);

        // ROUTINE __edit_move_bof
        // Move the window to the beginning of the file
        [DllImport("SALFLIBC.DLL", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "__edit_move_bof")]
        [System.Security.SuppressUnmanagedCodeSecurity()]
        internal extern static unsafe void __edit_move_bofv8(TAG_EDIT_INFO* _edit_area);

        // ROUTINE __insert_edit_string
        [DllImport("SALFLIBC.DLL", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "__insert_edit_string")]
        [System.Security.SuppressUnmanagedCodeSecurity()]
        internal extern static unsafe void __insert_edit_stringv9(TAG_EDIT_INFO* _edit_area, sbyte* _string);

        // ROUTINE _defkeyread
        [DllImport("SALFLIBC.DLL", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "_defkeyread")]
        [System.Security.SuppressUnmanagedCodeSecurity()]
        internal extern static unsafe Int32 _defkeyreadv10(sbyte* _key);

        // ROUTINE c_coua_at
        [DllImport("SALFLIBC.DLL", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "c_coua_at")]
        [System.Security.SuppressUnmanagedCodeSecurity()]
        internal extern static unsafe void c_coua_atv11(sbyte* _text, Int32 _buffer_length);
    }
} // FTN95

/// <summary>
/// Lays out three pointers in 8-byte slots at 0, 8 and 16, then an Int32 at 24, so 24 + 4 = 28 with
/// no tail padding; source order is the reverse of memory order, and only FieldOffset decides
/// placement.
/// </summary>
[System.Runtime.InteropServices.StructLayout(LayoutKind.Explicit, Size=28, Pack=8)]
unsafe public struct BufferHeader
{
    [FieldOffset(24)] public Int32 size;
    [FieldOffset(16)] public sbyte* blen;
    [FieldOffset(8)] public sbyte* buffer_upto;
    /// <summary>
    /// At offset 0, so a BufferHeader* and the address of this field are the same address.
    /// </summary>
    [FieldOffset(0)] public sbyte* buffer_pointer;
} // BufferHeader

/// <summary>
/// Holds 23 Int32 values at consecutive 4-byte offsets from 0 to 88, so Size 92 = 23 × 4 with no
/// gaps; unlike IO_type, no two fields here overlap.
/// </summary>
[System.Runtime.InteropServices.StructLayout(LayoutKind.Explicit, Size=92, Pack=8)]
unsafe public struct IOStatus
{
    [FieldOffset(88)] public Int32 clearwin_sub_type;
    [FieldOffset(84)] public Int32 no_trailing_spaces;
    [FieldOffset(80)] public Int32 write_allowed;
    [FieldOffset(76)] public Int32 read_allowed;
    [FieldOffset(72)] public Int32 apostrophe_delimit;
    [FieldOffset(68)] public Int32 quote_delimit;
    [FieldOffset(64)] public Int32 no_pad;
    [FieldOffset(60)] public Int32 read_only;
    [FieldOffset(56)] public Int32 recl;
    [FieldOffset(52)] public Int32 read;
    [FieldOffset(48)] public Int32 lf_pending;
    [FieldOffset(44)] public Int32 backspace;
    [FieldOffset(40)] public Int32 rewind;
    [FieldOffset(36)] public Int32 transparent;
    [FieldOffset(32)] public Int32 writing;
    [FieldOffset(28)] public Int32 reading;
    [FieldOffset(24)] public Int32 append;
    [FieldOffset(20)] public Int32 scratch;
    [FieldOffset(16)] public Int32 eof;
    [FieldOffset(12)] public Int32 open;
    [FieldOffset(8)] public Int32 direct_access;
    [FieldOffset(4)] public Int32 formatted;
    /// <summary>
    /// The @ prefix lets the keyword null serve as a field name; native code sees only offset 0,
    /// never the name.
    /// </summary>
    [FieldOffset(0)] public Int32 @null;
} // IOStatus

/// <summary>
/// The six Int16 names start at multiples of 34 (0, 34, 68, 102, 136, 170), and Size 204 = 6 × 34.
/// Each name therefore opens a 34-byte slot of which only the first 2 bytes are declared. The other
/// 32 bytes of each slot have no field and can be reached only by offsetting from that name's
/// address.
/// </summary>
[System.Runtime.InteropServices.StructLayout(LayoutKind.Explicit, Size=204, Pack=8)]
unsafe public struct IOTABLES_type
{
    [FieldOffset(170)] public Int16 sequential;
    [FieldOffset(136)] public Int16 direct_access;
    [FieldOffset(102)] public Int16 formatted_da;
    [FieldOffset(68)] public Int16 formatted_sequential;
    [FieldOffset(34)] public Int16 writing;
    [FieldOffset(0)] public Int16 reading;
} // IOTABLES_type

/// <summary>
/// Spans 2016 bytes, and the embedded 408-byte InitialOptions at 1608 ends exactly there (1608 +
/// 408 = 2016). Below it many fields share offsets and act as unions, so a read is meaningful only
/// for the name that was last written.
/// </summary>
[System.Runtime.InteropServices.StructLayout(LayoutKind.Explicit, Size=2016, Pack=8)]
unsafe public struct IO_type
{
    [FieldOffset(1608)] public InitialOptions initialOptions;
    /// <summary>
    /// Declared as one sbyte starting right after logical_number (580 + 2 = 582), but 1026 bytes
    /// (1608 − 582) lie before initialOptions. Only this first byte is named, so the rest of that
    /// region is reached by offsetting from its address.
    /// </summary>
    [FieldOffset(582)] public sbyte lastErrorMessage;
    [FieldOffset(580)] public Int16 logical_number;
    /// <summary>
    /// Shares offset 572 with integer_number: this Int64 covers bytes 572–579, and integer_number
    /// reads the first four, which are the low 32 bits on a little-endian machine. logical_number
    /// begins at 580, right after.
    /// </summary>
    [FieldOffset(572)] public Int64 integer_8_number;
    [FieldOffset(572)] public Int32 integer_number;
    [FieldOffset(0)] public e tg;
    /// <summary>
    /// Offsets fall from 568 so real, double, complex and long-double slots sit back to back
    /// without overlap, as long as each complex type fits its gap: 8 bytes for complex, 16 for
    /// double_complex and 20 for long_double_complex.
    /// </summary>
    [FieldOffset(568)] public float real_number;
    [FieldOffset(560)] public double double_number;
    [FieldOffset(552)] public complex complex_number;
    [FieldOffset(536)] public double_complex double_complex_number;
    [FieldOffset(528)] public double long_double_number;
    [FieldOffset(508)] public long_double_complex long_double_complex_number;
    [FieldOffset(504)] public Int32 eof;
    [FieldOffset(500)] public Int32 in_complex_number;
    [FieldOffset(496)] public Int32 ld_input_to_character;
    [FieldOffset(492)] public Int32 internal_file;
    [FieldOffset(488)] public Int32 ignore_blanks;
    [FieldOffset(484)] public Int32 zbuffat;
    [FieldOffset(480)] public Int32 non_advancing;
    [FieldOffset(476)] public Int32 close_destroys_unit;
    [FieldOffset(472)] public Int32 ignore_assertions;
    [FieldOffset(468)] public Int32 dynamic_buffers_allocated;
    [FieldOffset(460)] public void* return_address;
    /// <summary>
    /// Pointers here sit at offsets such as 452 and 460 that are not multiples of 8, because
    /// FieldOffset fixes native byte positions rather than natural alignment.
    /// </summary>
    [FieldOffset(452)] public sbyte* buffer;
    [FieldOffset(448)] public Int32 max_buffer_length;
    [FieldOffset(440)] public void* stack_pointer;
    [FieldOffset(436)] public Int32 namelist_io;
    [FieldOffset(428)] public sbyte* buffer_pointer_begin;
    [FieldOffset(424)] public Int32 blen_orig;
    [FieldOffset(416)] public sbyte* iobuf_start;
    /// <summary>
    /// These two positions are 64-bit, so values beyond Int32 range fit, while record_length and
    /// bytes_transfered beside them stay 32-bit.
    /// </summary>
    [FieldOffset(408)] public Int64 current_position_in_record;
    [FieldOffset(400)] public Int64 position_after_record;
    [FieldOffset(396)] public Int32 very_long_record;
    [FieldOffset(392)] public Int32 internal_file_nrecs;
    [FieldOffset(388)] public Int32 internal_file_length;
    [FieldOffset(380)] public sbyte* internal_file_end_address;
    [FieldOffset(372)] public sbyte* internal_file_address;
    [FieldOffset(368)] public Int32 run_time_format;
    [FieldOffset(364)] public Int32 tab_position;
    [FieldOffset(360)] public Int32 da_record_number;
    [FieldOffset(356)] public Int16 format_string;
    [FieldOffset(354)] public Int16 state;
    [FieldOffset(352)] public Int16 value_type;
    [FieldOffset(344)] public void* callers_stack;
    [FieldOffset(340)] public Int16 list_directed_type;
    [FieldOffset(336)] public Int32 size_count;
    [FieldOffset(328)] public Int32* size_addr;
    [FieldOffset(324)] public Int16 size_type;
    [FieldOffset(316)] public Int32* newio_error_flag_addr;
    [FieldOffset(308)] public Int32* iostat_addr;
    [FieldOffset(304)] public Int16 iostat_type;
    [FieldOffset(300)] public Int32 complex_flag;
    [FieldOffset(296)] public Int32 skip;
    [FieldOffset(288)] public Int16* format_address_end;
    /// <summary>
    /// Both format pointers are Int16*, so advancing either by one element moves two bytes.
    /// </summary>
    [FieldOffset(280)] public Int16* format_address;
    [FieldOffset(276)] public Int32 field_length;
    [FieldOffset(268)] public void* address;
    [FieldOffset(260)] public sbyte* buffer_upto;
    [FieldOffset(252)] public sbyte* bin;
    [FieldOffset(244)] public sbyte* blen;
    [FieldOffset(236)] public sbyte* buffer_end_pointer;
    [FieldOffset(228)] public sbyte* buffer_start_pointer;
    /// <summary>
    /// The run from buffer_pointer at 220 up to address at 268 uses one 8-byte slot per pointer
    /// with no overlap. Arithmetic on the sbyte* fields steps one byte at a time.
    /// </summary>
    [FieldOffset(220)] public sbyte* buffer_pointer;
    [FieldOffset(216)] public Int32 repeatable_edit_descriptor;
    [FieldOffset(212)] public Int32 xmit;
    [FieldOffset(208)] public Int16 repeat_count;
    [FieldOffset(206)] public Int16 format_type;
    [FieldOffset(204)] public Int16 sed;
    [FieldOffset(202)] public Int16 kp;
    [FieldOffset(200)] public Int16 exponent_digits;
    [FieldOffset(198)] public Int16 maximum_digits;
    [FieldOffset(196)] public Int16 decimal_digits;
    [FieldOffset(192)] public Int32 field_width;
    [FieldOffset(184)] public void* EOR_label;
    [FieldOffset(176)] public void* END_label;
    [FieldOffset(168)] public void* ERR_label;
    [FieldOffset(160)] public Unit* unit_file_handle;
    [FieldOffset(156)] public Int32 buffer_length;
    [FieldOffset(152)] public Int32 run_time_format_length;
    [FieldOffset(144)] public sbyte* run_time_format_address;
    [FieldOffset(104)] public Int32 ra_lf_set;
    [FieldOffset(100)] public Int32 lf_specs;
    [FieldOffset(96)] public Int32 mem_not_used_yet;
    [FieldOffset(92)] public Int32 pad;
    [FieldOffset(88)] public Int32 col;
    [FieldOffset(80)] public sbyte* format;
    [FieldOffset(72)] public Int32 recursive_io;
    [FieldOffset(68)] public Int32 vartype;
    [FieldOffset(64)] public Int32 bracket_level;
    [FieldOffset(60)] public Int32 action;
    [FieldOffset(52)] public Namelist* namelist;
    [FieldOffset(48)] public Int32 bytes_transfered;
    [FieldOffset(44)] public Int32 record_length;
    [FieldOffset(40)] public Int32 firstOptionChange;
    [FieldOffset(36)] public Int32 inIOStatement;
    /// <summary>
    /// Points to another IO_type, so records can form a chain. Dereferencing it when it is null
    /// faults.
    /// </summary>
    [FieldOffset(28)] public IO_type* previousIO;
    [FieldOffset(20)] public Unit* current_unit;
    [FieldOffset(16)] public Int32 unit_number;
    /// <summary>
    /// From here to the end, eleven more fields start at offset 0, sharing those bytes with the
    /// first field declared at 0. The widest are the 8-byte pointers run_time_format_buffer,
    /// format_array and unit. Writing any of them overwrites every Int32 and Int16 view here, and
    /// writing a narrower view changes part of each pointer.
    /// </summary>
    [FieldOffset(0)] public Int32 skipIOAction;
    [FieldOffset(0)] public Int32 last_io_error_num;
    [FieldOffset(0)] public Int32 ansi;
    [FieldOffset(0)] public Int16 rtf_lastr;
    [FieldOffset(0)] public Int32 run_time_format_buffer_length;
    [FieldOffset(0)] public sbyte* run_time_format_buffer;
    [FieldOffset(0)] public Int32 format_array_size;
    [FieldOffset(0)] public Int16* format_array;
    [FieldOffset(0)] public UnitList* unit;
    [FieldOffset(0)] public Int32 totalIOcount;
    [FieldOffset(0)] public Int32 return_label;
} // IO_type

/// <summary>
/// Occupies 408 bytes in bands. Int16/Int32 input values run from 0 to 75, 8-byte pointers from 76
/// to 315 and Int32 lengths from 316 to 403, followed by one sbyte at 404.
/// </summary>
[System.Runtime.InteropServices.StructLayout(LayoutKind.Explicit, Size=408, Pack=8)]
unsafe public struct InitialOptions
{
    /// <summary>
    /// Only one byte at 404 is named, leaving bytes 405–407 inside Size without a field.
    /// </summary>
    [FieldOffset(404)] public sbyte junk;
    [FieldOffset(400)] public Int32 advanceLen;
    [FieldOffset(396)] public Int32 writeeqlLen;
    [FieldOffset(392)] public Int32 readeqlLen;
    [FieldOffset(388)] public Int32 readwriteLen;
    [FieldOffset(384)] public Int32 padLen;
    [FieldOffset(380)] public Int32 delimLen;
    [FieldOffset(376)] public Int32 actionLen;
    [FieldOffset(372)] public Int32 positionLen;
    [FieldOffset(368)] public Int32 shareLen;
    [FieldOffset(364)] public Int32 transparentLen;
    [FieldOffset(360)] public Int32 sequentialLen;
    [FieldOffset(356)] public Int32 nameLen;
    [FieldOffset(352)] public Int32 unformattedLen;
    [FieldOffset(348)] public Int32 formattedLen;
    [FieldOffset(344)] public Int32 directLen;
    [FieldOffset(340)] public Int32 filetypeLen;
    [FieldOffset(336)] public Int32 treenameLen;
    [FieldOffset(332)] public Int32 formLen;
    [FieldOffset(328)] public Int32 blankLen;
    [FieldOffset(324)] public Int32 accessLen;
    [FieldOffset(320)] public Int32 renameLen;
    [FieldOffset(316)] public Int32 statusLen;
    [FieldOffset(308)] public FunctionType* devAd;
    [FieldOffset(300)] public Int16* funitAd;
    [FieldOffset(292)] public Int16* reclAd;
    [FieldOffset(284)] public Int16* numberAd;
    [FieldOffset(276)] public Int16* nextrecAd;
    [FieldOffset(268)] public sbyte* advanceAd;
    [FieldOffset(260)] public sbyte* writeeqlAd;
    [FieldOffset(252)] public sbyte* readeqlAd;
    [FieldOffset(244)] public sbyte* readwriteAd;
    [FieldOffset(236)] public sbyte* padAd;
    [FieldOffset(228)] public sbyte* delimAd;
    [FieldOffset(220)] public sbyte* actionAd;
    [FieldOffset(212)] public sbyte* positionAd;
    [FieldOffset(204)] public sbyte* namedAd;
    [FieldOffset(196)] public sbyte* openedAd;
    [FieldOffset(188)] public sbyte* shareAd;
    [FieldOffset(180)] public sbyte* transparentAd;
    [FieldOffset(172)] public sbyte* sequentialAd;
    [FieldOffset(164)] public sbyte* existAd;
    [FieldOffset(156)] public sbyte* formAd;
    [FieldOffset(148)] public sbyte* nameAd;
    [FieldOffset(140)] public sbyte* formattedAd;
    [FieldOffset(132)] public sbyte* unformattedAd;
    [FieldOffset(124)] public sbyte* directAd;
    [FieldOffset(116)] public sbyte* filetypeAd;
    [FieldOffset(108)] public sbyte* treenameAd;
    [FieldOffset(100)] public sbyte* blankAd;
    [FieldOffset(92)] public sbyte* accessAd;
    [FieldOffset(84)] public sbyte* renameAd;
    /// <summary>
    /// Of the 25 sbyte* address fields, 22 pair with an Int32 length of the same stem, such as
    /// statusAd with statusLen; only existAd, openedAd and namedAd have no length field.
    /// </summary>
    [FieldOffset(76)] public sbyte* statusAd;
    [FieldOffset(72)] public Int32 advanceIn;
    [FieldOffset(68)] public Int32 unitIn;
    [FieldOffset(64)] public Int32 padIn;
    [FieldOffset(60)] public Int32 delimIn;
    [FieldOffset(56)] public Int32 actionIn;
    [FieldOffset(52)] public Int32 positionIn;
    [FieldOffset(48)] public Int32 devIn;
    [FieldOffset(44)] public Int32 filetypeIn;
    [FieldOffset(40)] public Int32 treenameIn;
    [FieldOffset(36)] public Int32 formIn;
    [FieldOffset(32)] public Int32 blankIn;
    [FieldOffset(28)] public Int32 accessIn;
    [FieldOffset(24)] public Int32 statusIn;
    [FieldOffset(20)] public Int32 shareIn;
    [FieldOffset(16)] public Int32 renameIn;
    [FieldOffset(12)] public Int32 nameIn;
    /// <summary>
    /// An Int16 at 8 followed by nameIn at 12 leaves bytes 10–11 unnamed.
    /// </summary>
    [FieldOffset(8)] public Int16 numberIn;
    [FieldOffset(4)] public Int32 recLen;
    [FieldOffset(2)] public Int16 nextrecType;
    [FieldOffset(0)] public Int16 reclType;
} // InitialOptions

/// <summary>
/// Puts an Int32 at 0, a byte at 4 and one sbyte at 5, for Size 6. id is declared as a single byte,
/// so any longer data that follows it lies beyond Size and is not covered by sizeof(Namelist).
/// </summary>
[System.Runtime.InteropServices.StructLayout(LayoutKind.Explicit, Size=6, Pack=8)]
unsafe public struct Namelist
{
    [FieldOffset(5)] public sbyte id;
    [FieldOffset(4)] public byte id_length;
    [FieldOffset(0)] public Int32 entries;
} // Namelist

/// <summary>
/// The one-byte type at 0 pushes later fields to odd offsets: value_pointer takes bytes 1–8, size
/// 9–12, dimensions 13 and subscript 14–21, giving Size 22 with no padding.
/// </summary>
[System.Runtime.InteropServices.StructLayout(LayoutKind.Explicit, Size=22, Pack=8)]
unsafe public struct NamelistEntry
{
    [FieldOffset(14)] public NamelistSubscript subscript;
    [FieldOffset(13)] public sbyte dimensions;
    [FieldOffset(9)] public Int32 size;
    /// <summary>
    /// typeinfo, TYPEinfo and value_pointer all start at 1. The two 4-byte TYPEinfo views name
    /// identical bytes and overlay the low half of the pointer on a little-endian machine.
    /// </summary>
    [FieldOffset(1)] public TYPEinfo typeinfo;
    [FieldOffset(1)] public TYPEinfo TYPEinfo;
    [FieldOffset(1)] public void* value_pointer;
    [FieldOffset(0)] public g th;
    [FieldOffset(0)] public sbyte type;
} // NamelistEntry

/// <summary>
/// Three single-byte fields: total_size at 0, id_length at 1 and the first byte of id at 2. The two
/// byte fields range 0–255, while id is signed.
/// </summary>
[System.Runtime.InteropServices.StructLayout(LayoutKind.Explicit, Size=3, Pack=8)]
unsafe public struct NamelistEntryID
{
    [FieldOffset(2)] public sbyte id;
    [FieldOffset(1)] public byte id_length;
    [FieldOffset(0)] public byte total_size;
} // NamelistEntryID

/// <summary>
/// Two Int32 bounds, lower at 0 and upper at 4; the layout itself does not keep lower ≤ upper.
/// </summary>
[System.Runtime.InteropServices.StructLayout(LayoutKind.Explicit, Size=8, Pack=8)]
unsafe public struct NamelistSubscript
{
    [FieldOffset(4)] public Int32 upper_bound;
    [FieldOffset(0)] public Int32 lower_bound;
} // NamelistSubscript

/// <summary>
/// Shares its first 14 bytes with NamelistEntry: type at 0, the overlaid pointer and TYPEinfo views
/// at 1, size at 9 and dimensions at 13. The extra Int16 total_size at 14 then moves subscript to
/// 16, so Size is 24 instead of 22. Code that reads one struct as the other agrees only on those
/// first 14 bytes.
/// </summary>
[System.Runtime.InteropServices.StructLayout(LayoutKind.Explicit, Size=24, Pack=8)]
unsafe public struct StructureComponent
{
    [FieldOffset(16)] public NamelistSubscript subscript;
    [FieldOffset(14)] public Int16 total_size;
    [FieldOffset(13)] public sbyte dimensions;
    [FieldOffset(9)] public Int32 size;
    [FieldOffset(1)] public TYPEinfo typeinfo;
    [FieldOffset(1)] public TYPEinfo TYPEinfo;
    [FieldOffset(1)] public void* value_pointer;
    [FieldOffset(0)] public h ti;
    [FieldOffset(0)] public sbyte type;
} // StructureComponent

/// <summary>
/// Passed by pointer to __edit_move_bofv8 and __insert_edit_stringv9, so native code reads and
/// writes these fields in place. Of its 120 bytes, the last named one is the sbyte at 104, leaving
/// 15 unnamed bytes after it.
/// </summary>
[System.Runtime.InteropServices.StructLayout(LayoutKind.Explicit, Size=120, Pack=8)]
unsafe public struct TAG_EDIT_INFO
{
    [FieldOffset(104)] public sbyte reserved;
    [FieldOffset(100)] public Int32 plato_modification_flag;
    [FieldOffset(96)] public Int32 modification_count;
    [FieldOffset(88)] public UInt32* background_colours;
    [FieldOffset(80)] public UInt32* text_colours;
    [FieldOffset(72)] public sbyte* text_to_colour;
    [FieldOffset(68)] public Int32 n_chars_to_colour;
    [FieldOffset(64)] public Int32 closing;
    [FieldOffset(60)] public Int32 modified;
    [FieldOffset(56)] public Int32 active;
    [FieldOffset(52)] public Int32 vk_shift;
    [FieldOffset(48)] public Int32 vk_key;
    [FieldOffset(44)] public Int32 n_selected;
    [FieldOffset(36)] public sbyte* selection;
    [FieldOffset(28)] public sbyte* current_position;
    [FieldOffset(24)] public Int32 max_buffer_size;
    [FieldOffset(20)] public Int32 buffer_size;
    /// <summary>
    /// buffer is a raw sbyte*, with buffer_size and max_buffer_size held as separate Int32 counts;
    /// nothing in the struct keeps buffer_size within max_buffer_size.
    /// </summary>
    [FieldOffset(12)] public sbyte* buffer;
    [FieldOffset(8)] public Int32 last_line;
    [FieldOffset(4)] public Int32 v_position;
    [FieldOffset(0)] public Int32 h_position;
} // TAG_EDIT_INFO

/// <summary>
/// Packs two Int16 values into 4 bytes. Inside NamelistEntry and StructureComponent it starts at
/// offset 1 and overlays bytes 1–4 of value_pointer.
/// </summary>
[System.Runtime.InteropServices.StructLayout(LayoutKind.Explicit, Size=4, Pack=8)]
unsafe public struct TYPEinfo
{
    [FieldOffset(2)] public Int16 NamelistEntryID_size;
    [FieldOffset(0)] public Int16 no_struct_component;
} // TYPEinfo
