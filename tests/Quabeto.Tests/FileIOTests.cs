/*
 * Drives the Fortran I/O entry points of RTLibrary1 the way compiled code calls them, one call per
 * specifier. Codes are OR-ed with the Int4, ErrorSpecifier and Last flags, and the Last call both
 * ends the statement and runs it. Helpers build OPEN, CLOSE and READ from these calls, and
 * WriteTests' Format and Text supply a format and CHARACTER items. Each test works in its own
 * temporary folder, created by the constructor and deleted with its contents by Dispose. The last
 * test links a READ/PRINT program from DBK records and runs it with text on standard input.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Quabeto.Fortran;
using Xunit;
using static Quabeto.Tests.WriteTests;
using static Quabeto.Tests.LinkerTests;

namespace Quabeto.Tests
{
    // OPEN/CLOSE/INQUIRE/REWIND/BACKSPACE/ENDFILE, formatted WRITE to files and READ, as compiled code calls
    // them (one entry call per specifier, the last with 0x80000000), on files in a folder of each test's own.
    public unsafe class FileIOTests : IDisposable
    {
        /// <summary>
        /// Specifier codes for the I/O statements, combined with the flags from WriteTests.
        /// </summary>
        internal const int END = 57, FILE = 30, STATUS = 31, NAME = 44, EXIST = 45, OPENED = 46;
        /// <summary>
        /// A new GUID-named folder per test instance keeps parallel tests from sharing files.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "fileio_" + Guid.NewGuid().ToString("N"));
        readonly string data;

        public FileIOTests() { Directory.CreateDirectory(dir); data = Path.Combine(dir, "data.txt"); }

        public void Dispose() { Directory.Delete(dir, true); }

        // a CHARACTER specifier's text, kept for the test's life
        internal static sbyte* S(string s) => (sbyte*)Marshal.StringToHGlobalAnsi(s);

        // OPEN(unit, FILE=file, STATUS=status, IOSTAT=iostat [, ACCESS=, FORM=, RECL=]): gives iostat
        internal static int Open(int unit, string file, string status, string access = null, string form = null, int recl = 0)
        {
            // IOSTAT is passed by address; the library writes it while the statement runs, and it
            // is read after the final FILE call (flagged Last) has run the OPEN. For example, it
            // is 128 for STATUS='OLD' on a missing file.
            int iostat = 0;
            RTLibrary1._Open(Int4 | UNIT, &unit);
            RTLibrary1._Open(ErrorSpecifier | Int4 | IOSTAT, &iostat);
            RTLibrary1._OpenC(STATUS, S(status), status.Length);
            if (access != null)
                RTLibrary1._OpenC(UnformattedIOTests.ACCESS, S(access), access.Length);
            if (form != null)
                RTLibrary1._OpenC(UnformattedIOTests.FORM, S(form), form.Length);
            if (recl > 0)
                RTLibrary1._Open(Int4 | UnformattedIOTests.RECL, &recl);
            RTLibrary1._OpenC(Last | FILE, S(file), file.Length);
            return iostat;
        }

        internal static void Close(int unit, string status)
        {
            RTLibrary1._Close(Int4 | UNIT, &unit);
            RTLibrary1._CloseC(Last | STATUS, S(status), status.Length);
        }

        // READ(unit, fmt, IOSTAT=) (fmt null: list-directed; unit 0: an internal file of text) of INTEGERs
        static int ReadInts(int unit, string fmt, int* items, int n, string text = null)
        {
            // A text argument makes the unit an internal file of CHARACTER. A null format with
            // length 0 asks for list-directed input.
            int iostat = 0;
            if (text != null)
                RTLibrary1._IniRdSeqFrmC(UNIT, S(text), text.Length);
            else
                RTLibrary1._IniRdSeqFrm(Int4 | UNIT, &unit);
            RTLibrary1._IniRdSeqFrm(ErrorSpecifier | Int4 | IOSTAT, &iostat);
            RTLibrary1._IniRdSeqFrmC(Last | FMT, fmt == null ? null : S(fmt), fmt == null ? 0 : fmt.Length);
            // A single call transfers all n INTEGERs into consecutive elements of items.
            RTLibrary1._RdSeqFrmI4(items, &n);
            RTLibrary1._EndRdSeqFrm();
            return iostat;
        }

        [Fact]
        public void OpenNewWriteFormattedAndListDirectedRecordsCloseLeavesTheLines()
        {
            int ten = 10, one = 1, i = 42;
            float r = 2.5f;
            // (I4, F6.2 / 'two') writes "  42  2.50", and the slash starts the record "two". The
            // list-directed WRITE gives 42 in 12 columns followed by " abc".
            Assert.Equal(0, Open(10, data, "NEW"));
            RTLibrary1._IniWrSeqFrm(Int4 | UNIT, &ten);
            Format("(I4, F6.2 / 'two')");
            RTLibrary1._WrSeqFrmI4(&i, &one);
            RTLibrary1._WrSeqFrmR4(&r, &one);
            RTLibrary1._EndWrSeqFrm();
            RTLibrary1._IniWrSeqFrm(Int4 | UNIT, &ten);
            RTLibrary1._IniWrSeqFrm(Last | FMT, null);
            RTLibrary1._WrSeqFrmI4(&i, &one);
            Text("abc");
            RTLibrary1._EndWrSeqFrm();
            Close(10, "KEEP");
            Assert.Equal(new[] { "  42  2.50", "two", "          42 abc" }, File.ReadAllLines(data));
        }

        [Fact]
        public void OpenOldReadsTheRecordsBackFormattedAndListDirected()
        {
            // The first record is read with (I4, F6.2, L2, 1X, A). " T" is true, and A fills the
            // 6-byte variable with "hello" and a trailing blank. The second record is
            // list-directed: 1.5E2 is 150, .FALSE. is 0, and the doubled quote in 'it''s' reads as
            // one. m starts at 1, so a 0 proves the logical was stored.
            File.WriteAllText(data, "  42  2.50 T hello\n7, 1.5E2 .FALSE. 'it''s'\n");
            int ten = 10, one = 1, i = 0, l = 1, j = 0, m = 1;
            float r = 0;
            double d = 0;
            byte[] s = new byte[6], t = new byte[4];
            Assert.Equal(0, Open(10, data, "OLD"));
            fixed (byte* ps = s, pt = t)
            {
                RTLibrary1._IniRdSeqFrm(Int4 | UNIT, &ten);
                RTLibrary1._IniRdSeqFrmC(Last | FMT, S("(I4, F6.2, L2, 1X, A)"), 21);
                RTLibrary1._RdSeqFrmI4(&i, &one);
                RTLibrary1._RdSeqFrmR4(&r, &one);
                RTLibrary1._RdSeqFrmL4(&l, &one);
                RTLibrary1._RdSeqFrmCH(ps, &one, s.Length);
                RTLibrary1._EndRdSeqFrm();
                RTLibrary1._IniRdSeqFrm(Int4 | UNIT, &ten);
                RTLibrary1._IniRdSeqFrm(Last | FMT, null);
                RTLibrary1._RdSeqFrmI4(&j, &one);
                RTLibrary1._RdSeqFrmD8(&d, &one);
                RTLibrary1._RdSeqFrmL4(&m, &one);
                RTLibrary1._RdSeqFrmCH(pt, &one, t.Length);
                RTLibrary1._EndRdSeqFrm();
            }
            Close(10, "KEEP");
            Assert.Equal((42, 2.5f, 1, "hello "), (i, r, l, System.Text.Encoding.ASCII.GetString(s)));
            Assert.Equal((7, 150.0, 0, "it's"), (j, d, m, System.Text.Encoding.ASCII.GetString(t)));
        }

        [Fact]
        public void ReadPastTheLastRecordIsTheEndCondition()
        {
            File.WriteAllText(data, "1\n");
            int* items = stackalloc int[2];
            items[0] = 5;
            Open(10, data, "OLD");
            Assert.Equal(0, ReadInts(10, null, items, 1));
            items[0] = 5;
            // The second READ finds no record. With IOSTAT it returns -1 and leaves the item at 5,
            // untouched.
            Assert.Equal(-1, ReadInts(10, null, items, 1));
            Assert.Equal(5, items[0]);
            int ten = 10, one = 1;
            RTLibrary1._IniRdSeqFrm(Int4 | UNIT, &ten);
            // Without IOSTAT, the end condition is raised when the statement starts, before any
            // item is transferred.
            RuntimeException e = Assert.Throws<RuntimeException>(() => RTLibrary1._IniRdSeqFrm(Last | FMT, null));
            Assert.Equal("57: Attempt to read past end-of-file", e.Message);
            Close(10, "KEEP");
        }

        /// <summary>
        /// "abc" and "12x4" are not valid integers (iostat 52). Under BZ, blanks inside the field
        /// count as zeros, so " 12 " reads as 0120 = 120. By default blanks are ignored and the
        /// value is 12.
        /// </summary>
        [Theory]
        [InlineData(null, "abc", 52, 0)]
        [InlineData("(I4)", "12x4", 52, 0)]
        [InlineData("(BZ, I4)", " 12 ", 0, 120)]
        [InlineData("(I4)", " 12 ", 0, 12)]
        public void FormattedFieldsTakeBlanksAsBNOrBZSaysAndABadValueIsAnError(string fmt, string record, int iostat, int value)
        {
            int* items = stackalloc int[1];
            Assert.Equal(iostat, ReadInts(0, fmt, items, 1, record));
            if (iostat == 0)
                Assert.Equal(value, items[0]);
        }

        [Fact]
        public void ABadValueWithoutIostatIsARuntimeErrorThatLeavesTheLibraryFreeForOtherThreads()
        {
            int* item = stackalloc int[2];
            item[1] = 1;
            RTLibrary1._IniRdSeqFrmC(UNIT, S("abc"), 3);
            RTLibrary1._IniRdSeqFrm(Last | FMT, null);
            // No IOSTAT is given, so the bad field throws error 52.
            RuntimeException e = Assert.Throws<RuntimeException>(() => RTLibrary1._RdSeqFrmI4(item, item + 1));
            Assert.Equal("52: Invalid character in field (READ)", e.Message);
            // The failed statement must not keep the I/O state tied up: a READ on another thread
            // has to finish within 10 s.
            Assert.True(System.Threading.Tasks.Task.Run(() => ReadInts(0, null, item, 1, "7")).Wait(10000));
            Assert.Equal(7, item[0]);
        }

        /// <summary>
        /// Items start at 9, so any left unset show up. Between commas, "1,,3" is a null value and
        /// leaves item 2 at 9. "2*5" repeats 5 twice. "3*" gives nulls for the two items left. A
        /// slash ends the READ, leaving the rest at 9. Blank records are skipped, and a sixth value
        /// on the line is ignored.
        /// </summary>
        [Theory]
        [InlineData("1,,3 4 5", "1 9 3 4 5")]
        [InlineData("2*5 7, 3*", "5 5 7 9 9")]
        [InlineData("1 2 / 3", "1 2 9 9 9")]
        [InlineData("1\n\n  2,\n3 4 5", "1 2 3 4 5")]
        [InlineData("-1 +2 3 4 5 6", "-1 2 3 4 5")]
        public void ListDirectedInputTakesSeparatorsNullsRepeatsSlashAndGoesOnInTheNextRecord(string text, string values)
        {
            File.WriteAllText(data, text + "\n");
            int* items = stackalloc int[5];
            for (int k = 0; k < 5; k++)
                items[k] = 9;
            Open(10, data, "OLD");
            Assert.Equal(0, ReadInts(10, null, items, 5));
            Close(10, "KEEP");
            Assert.Equal(values, string.Join(" ", items[0], items[1], items[2], items[3], items[4]));
        }

        /// <summary>
        /// With no point in the field, F5.2 puts an implied point before the last 2 digits, so "
        /// 123" is 1.23. A point in the data overrides the implied one, so " 1.5E+2" is 150. 1P
        /// divides a value without an exponent by 10, so 25. becomes 2.5. List-directed input
        /// accepts D as an exponent letter.
        /// </summary>
        [Theory]
        [InlineData("(F5.2)", "  123", 1.23)]
        [InlineData("(F8.2)", " 1.5E+2", 150.0)]
        [InlineData("(1P, F6.0)", "   25.", 2.5)]
        [InlineData(null, "1.5D-1", 0.15)]
        public void RealFieldsTakeAnImpliedPointExponentsAndScaleFactor(string fmt, string text, double value)
        {
            int one = 1;
            double d = 0;
            RTLibrary1._IniRdSeqFrmC(UNIT, S(text), text.Length);
            RTLibrary1._IniRdSeqFrmC(Last | FMT, fmt == null ? null : S(fmt), fmt == null ? 0 : fmt.Length);
            RTLibrary1._RdSeqFrmD8(&d, &one);
            RTLibrary1._EndRdSeqFrm();
            Assert.Equal(value, d, 12);
        }

        [Fact]
        public void InquireByFileGivesExistAndByUnitOpenedAndName()
        {
            File.WriteAllText(data, "");
            string missing = Path.Combine(dir, "missing.txt");
            // missingExist and opened start opposite to their expected values, so the assertion
            // only passes if INQUIRE wrote them.
            int exist = 0, missingExist = 1, opened = 0, eleven = 11;
            sbyte* name = S(new string('?', 300));
            RTLibrary1._InquireC(FILE, S(data), data.Length);
            RTLibrary1._Inquire(Last | EXIST, &exist);
            RTLibrary1._InquireC(FILE, S(missing), missing.Length);
            RTLibrary1._Inquire(Last | EXIST, &missingExist);
            Open(11, data, "OLD");
            RTLibrary1._Inquire(Int4 | UNIT, &eleven);
            RTLibrary1._Inquire(OPENED, &opened);
            RTLibrary1._InquireC(Last | NAME, name, 300);
            Close(11, "KEEP");
            Assert.Equal((1, 0, 1), (exist, missingExist, opened));
            // NAME fills all 300 bytes, blank-padded with no terminator, so exactly 300 characters
            // are read back.
            Assert.Equal(data.PadRight(300), new string(name, 0, 300));
        }

        [Fact]
        public void RewindReadsTheFirstRecordAgainBackspaceTheLastAndEndfileTruncates()
        {
            File.WriteAllText(data, "1\n2\n3\n");
            int ten = 10;
            int* items = stackalloc int[1];
            Open(10, data, "OLD");
            // Records 1, 2 and 3: after two reads, REWIND makes the next read give 1 again.
            // BACKSPACE after reading record 2 makes it read 2 again. ENDFILE then cuts the file
            // after record 2, so the next READ is the end condition (-1). Two BACKSPACEs are
            // needed from there to reach record 2 again. The file is left as "1\n2\n".
            ReadInts(10, null, items, 1);
            ReadInts(10, null, items, 1);
            RTLibrary1._Rewind(Last | Int4 | UNIT, &ten);
            ReadInts(10, null, items, 1);
            Assert.Equal(1, items[0]);
            ReadInts(10, null, items, 1);
            RTLibrary1._BackSpace(Last | Int4 | UNIT, &ten);
            ReadInts(10, null, items, 1);
            Assert.Equal(2, items[0]);
            RTLibrary1._EndFile(Last | Int4 | UNIT, &ten);
            Assert.Equal(-1, ReadInts(10, null, items, 1));
            RTLibrary1._BackSpace(Last | Int4 | UNIT, &ten);
            RTLibrary1._BackSpace(Last | Int4 | UNIT, &ten);
            ReadInts(10, null, items, 1);
            Assert.Equal(2, items[0]);
            Close(10, "KEEP");
            Assert.Equal("1\n2\n", File.ReadAllText(data));
        }

        [Fact]
        public void CloseWithDeleteRemovesTheFileAndOpenOldOfAMissingOneIsAnError()
        {
            Assert.Equal(0, Open(12, data, "REPLACE"));
            Close(12, "DELETE");
            Assert.False(File.Exists(data));
            // STATUS='OLD' on the deleted file fails with iostat 128 and does not create it.
            Assert.Equal(128, Open(12, data, "OLD"));
            Assert.False(File.Exists(data));
        }

        [Fact]
        public void OpenwWritesANewFileClosefClosesItAndOpenrOfAMissingFileGivesItsErrorCode()
        {
            short handle = -1, error = -1, missingHandle = 0, missingError = 0;
            // OPENW__ returns a handle and error code through its ref parameters. GetFileStream
            // maps the handle to its stream. CLOSEF__ must flush the byte written to it, since the
            // file is read right after.
            RTLibrary1.OPENW__(S(data), ref handle, ref error, data.Length);
            Assert.Equal(0, error);
            RTLibrary1.GetFileStream(handle).WriteByte((byte)'x');
            RTLibrary1.CLOSEF__(ref handle, ref error);
            Assert.Equal(0, error);
            Assert.Equal("x", File.ReadAllText(data));
            string missing = Path.Combine(dir, "missing.txt");
            RTLibrary1.OPENR__(S(missing), ref missingHandle, ref missingError, missing.Length);
            // A missing file gives the same code, 128, as OPEN with STATUS='OLD'.
            Assert.Equal(128, missingError);
        }

        // READ(*,*) I, J and PRINT *, I + J as compiled code does them (see LinkerTests.PrintProgram)
        public static byte[] ReadProgram => Main(R(21, INT, INT_PTR),
            R(24, "", 200, 4, BitConverter.GetBytes(0)), R(24, "", 201, 4, BitConverter.GetBytes(0)),
            R(24, "", 202, 4, BitConverter.GetBytes(1)), R(24, "", 203, 4, BitConverter.GetBytes(0)),
            R(4, ldc_i4, Last | FMT), R(4, ldc_i4, 0), R(6, conv_u), R(15, "_IniRdSeqFrm", VOID, 2, INT, INT_PTR),
            R(5, ldsflda, 200), R(5, ldsflda, 202), R(15, "_RdSeqFrmI4", VOID, 2, INT_PTR, INT_PTR),
            R(5, ldsflda, 201), R(5, ldsflda, 202), R(15, "_RdSeqFrmI4", VOID, 2, INT_PTR, INT_PTR),
            R(15, "_EndRdSeqFrm", VOID, 0),
            R(5, ldsflda, 203), R(5, ldsflda, 200), R(6, ldind_i4), R(5, ldsflda, 201), R(6, ldind_i4), R(6, (short)0x58), R(6, (short)0x54),
            R(4, ldc_i4, Last | FMT), R(4, ldc_i4, 0), R(6, conv_u), R(15, "_IniWrSeqFrm", VOID, 2, INT, INT_PTR),
            R(5, ldsflda, 203), R(5, ldsflda, 202), R(15, "_WrSeqFrmI4", VOID, 2, INT_PTR, INT_PTR),
            R(15, "_EndWrSeqFrm", VOID, 0));

        [Fact]
        public void LinkedProgramReadsTwoNumbersFromStandardInputAndPrintsTheirSum()
        {
            var (rc, output, linkdir) = Link(new[] { ReadProgram }, "f0.dbk /OUT p.exe");
            Assert.True(rc == 0, output);
            // The input "5,\n 7\n" gives 5 and 7, the second on the next record. PRINT writes
            // their sum, 12, list-directed in 12 columns.
            Assert.Equal((0, "          12\n"), Run(linkdir, "p.exe", "", "5,\n 7\n"));
        }
    }
}
