/*
 * Runs the runtime's unformatted sequential and direct-access transfers, formatted direct access
 * and unit queries against real files. The constructor creates a fresh temporary folder, makes it
 * the current directory and points Console.Out at a StringWriter. Dispose restores both and
 * deletes the folder, so relative file names used by a test land only in its own folder. Each
 * statement follows the order described in WriteTests: one Ini call per specifier with Last on the
 * final one, the item calls, then an End call.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Quabeto.Fortran;
using Xunit;
using static Quabeto.Tests.WriteTests;

namespace Quabeto.Tests
{
    // Unformatted sequential and direct access I/O, formatted direct access, and the routines that name the
    // unit in use, as compiled code calls them (specifier codes as in RTLibrary1.SetSpecifier), on files in a
    // temporary folder.
    public unsafe class UnformattedIOTests : IDisposable
    {
        /// <summary>
        /// Specifier codes, combined with the Last, ErrorSpecifier and Int4 flags imported from
        /// WriteTests.
        /// </summary>
        internal const int REC = 2, FILE = 30, STATUS = 31, ACCESS = 32, FORM = 33, RECL = 34;
        /// <summary>
        /// A new GUID for each test instance keeps every test's folder separate.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "quabeto-unf-" + Guid.NewGuid().ToString("N"));
        readonly string cwd = Directory.GetCurrentDirectory();
        readonly TextWriter console = Console.Out;

        public UnformattedIOTests()
        {
            Directory.CreateDirectory(dir);
            Directory.SetCurrentDirectory(dir);
            Console.SetOut(new StringWriter());
        }

        public void Dispose()
        {
            Console.SetOut(console);
            Directory.SetCurrentDirectory(cwd);
            Directory.Delete(dir, true);
        }

        delegate void Specifier(int code, sbyte* value, int length);

        /// <summary>
        /// Pins the ASCII bytes only for the duration of the call and passes them as a pointer and
        /// a byte length.
        /// </summary>
        static void C(Specifier f, int code, string text)
        {
            byte[] b = Encoding.ASCII.GetBytes(text);
            fixed (byte* p = b)
            f(code, (sbyte*)p, b.Length);
        }

        /// <summary>
        /// Opens with STATUS UNKNOWN and requires the call to return 0.
        /// </summary>
        internal static void Open(int unit, string file, string access, string form, int recl) =>
            Assert.Equal(0, FileIOTests.Open(unit, file, "UNKNOWN", access, form, recl));

        /// <summary>
        /// UNIT is the only specifier here, so it carries Last.
        /// </summary>
        internal static void Close(int unit) => RTLibrary1._Close(Last | Int4 | UNIT, &unit);

        [Fact]
        public void SequentialRecordsReadBackAfterRewindAndBackspaceAndThenTheEnd()
        {
            int three = 3, one = 1, unit = 10, iostat = 0;
            int* a = stackalloc int[3];
            a[0] = 1; a[1] = -2; a[2] = 300;
            double d = 2.5, d2 = 0;
            long n = 1L << 40, n2 = 0;
            byte[] s = Encoding.ASCII.GetBytes("hello");
            // Writes two records: three integers, a double and five characters in the first, and
            // one 8-byte integer in the second.
            Open(unit, "seq.bin", "SEQUENTIAL", "UNFORMATTED", 0);
            RTLibrary1._IniWrSeqUnf(Last | Int4 | UNIT, &unit);
            RTLibrary1._WrSeqUnfI4(a, &three);
            RTLibrary1._WrSeqUnfD8(&d, &one);
            fixed (byte* p = s)
            RTLibrary1._WrSeqUnfCH(p, &one, 5);
            RTLibrary1._EndWrSeqUnf();
            RTLibrary1._IniWrSeqUnf(Last | Int4 | UNIT, &unit);
            RTLibrary1._WrSeqUnfI8(&n, &one);
            RTLibrary1._EndWrSeqUnf();
            // After the rewind, each Ini/End pair reads one record, starting from the first.
            RTLibrary1._Rewind(Last | Int4 | UNIT, &unit);
            // The buffers are cleared first, so the later asserts can only pass with values read
            // back from the file.
            for (int k = 0; k < 3; k++) a[k] = 0;
            byte[] s2 = new byte[5];
            RTLibrary1._IniRdSeqUnf(Last | Int4 | UNIT, &unit);
            RTLibrary1._RdSeqUnfI4(a, &three);
            RTLibrary1._RdSeqUnfD8(&d2, &one);
            fixed (byte* p = s2)
            RTLibrary1._RdSeqUnfCH(p, &one, 5);
            RTLibrary1._EndRdSeqUnf();
            RTLibrary1._IniRdSeqUnf(Last | Int4 | UNIT, &unit);
            RTLibrary1._RdSeqUnfI8(&n2, &one);
            RTLibrary1._EndRdSeqUnf();
            Assert.Equal(new[] { 1, -2, 300 }, new[] { a[0], a[1], a[2] });
            Assert.Equal(2.5, d2);
            Assert.Equal("hello", Encoding.ASCII.GetString(s2));
            Assert.Equal(1L << 40, n2);
            // Both records have been read, so one BackSpace steps back to the second record and
            // the next read returns the 8-byte integer again.
            RTLibrary1._BackSpace(Last | Int4 | UNIT, &unit);
            n2 = 0;
            RTLibrary1._IniRdSeqUnf(Last | Int4 | UNIT, &unit);
            RTLibrary1._RdSeqUnfI8(&n2, &one);
            RTLibrary1._EndRdSeqUnf();
            Assert.Equal(1L << 40, n2);
            // IOSTAT= is registered first, so reading past the last record sets a negative iostat
            // instead of throwing, and n2 keeps its old value.
            RTLibrary1._IniRdSeqUnf(ErrorSpecifier | Int4 | IOSTAT, &iostat);
            RTLibrary1._IniRdSeqUnf(Last | Int4 | UNIT, &unit);
            RTLibrary1._RdSeqUnfI8(&n2, &one);
            RTLibrary1._EndRdSeqUnf();
            Close(unit);
            Assert.True(iostat < 0);
            Assert.Equal(1L << 40, n2);
        }

        [Fact]
        public void AShortRecordWithoutIostatIsARuntimeErrorThatLeavesTheLibraryFreeForOtherThreads()
        {
            // The values live in stackalloc memory because a lambda cannot capture a local whose
            // address is taken. v[0] is the item, v[1] and v[2] are the counts 1 and 2, and v[3]
            // is the unit.
            int* v = stackalloc int[4];
            v[0] = 5; v[1] = 1; v[2] = 2; v[3] = 17;
            Open(v[3], "short.bin", "SEQUENTIAL", "UNFORMATTED", 0);
            RTLibrary1._IniWrSeqUnf(Last | Int4 | UNIT, v + 3);
            RTLibrary1._WrSeqUnfI4(v, v + 1);
            RTLibrary1._EndWrSeqUnf();
            RTLibrary1._Rewind(Last | Int4 | UNIT, v + 3);
            RTLibrary1._IniRdSeqUnf(Last | Int4 | UNIT, v + 3);
            // The record holds one integer but two are requested. Without IOSTAT= this throws
            // error 158.
            RuntimeException e = Assert.Throws<RuntimeException>(() => RTLibrary1._RdSeqUnfI4(v, v + 2));
            Assert.Equal("158: Unformatted record is too short for input list", e.Message);
            // Close runs on a pool thread and must finish within 10 seconds, so the failed read
            // must not have left the unit held.
            Assert.True(System.Threading.Tasks.Task.Run(() => Close(v[3])).Wait(10000));
        }

        [Fact]
        public void DirectAccessRecordsAreReadByNumberAndOneBeyondTheFileIsAnError()
        {
            int one = 1, two = 2, unit = 11, rec, iostat = 0;
            int* v = stackalloc int[2];
            // A record length of 8 holds two 4-byte integers.
            Open(unit, "direct.bin", "DIRECT", "UNFORMATTED", 8);
            // Record 3 is written before record 1, so the file already spans three records and
            // record 2 is never written.
            foreach (int r in new[] { 3, 1 })
            {
                rec = r;
                v[0] = 10 * r; v[1] = r;
                RTLibrary1._IniWrDirUnf(Int4 | UNIT, &unit);
                RTLibrary1._IniWrDirUnf(Last | Int4 | REC, &rec);
                RTLibrary1._WrDirUnfI4(v, &two);
                RTLibrary1._EndWrDirUnf();
            }
            foreach (int r in new[] { 3, 1 })
            {
                rec = r;
                RTLibrary1._IniRdDirUnf(Int4 | UNIT, &unit);
                RTLibrary1._IniRdDirUnf(Last | Int4 | REC, &rec);
                RTLibrary1._RdDirUnfI4(v, &two);
                RTLibrary1._EndRdDirUnf();
                Assert.Equal(new[] { 10 * r, r }, new[] { v[0], v[1] });
            }
            // Record 4 lies past the end; with IOSTAT= the read sets 95 instead of throwing.
            rec = 4;
            RTLibrary1._IniRdDirUnf(ErrorSpecifier | Int4 | IOSTAT, &iostat);
            RTLibrary1._IniRdDirUnf(Int4 | UNIT, &unit);
            RTLibrary1._IniRdDirUnf(Last | Int4 | REC, &rec);
            RTLibrary1._RdDirUnfI4(v, &one);
            RTLibrary1._EndRdDirUnf();
            Close(unit);
            Assert.Equal(95, iostat);
            // The file stays at 3 × 8 = 24 bytes, so the failed read did not extend it.
            Assert.Equal(24, new FileInfo(Path.Combine(dir, "direct.bin")).Length);
        }

        [Fact]
        public void FormattedDirectAccessWritesAndReadsARecordByItsNumber()
        {
            int* v = stackalloc int[5];    // 1, the unit, REC=, the value written, the value read
            v[0] = 1; v[1] = 12; v[2] = 2; v[3] = 42;
            // Record length 6 takes the five characters of I5 plus a padding blank. Only record 2
            // is written.
            Open(v[1], "direct.txt", "DIRECT", "FORMATTED", 6);
            RTLibrary1._IniWrDirFrm(Int4 | UNIT, v + 1);
            RTLibrary1._IniWrDirFrm(Int4 | REC, v + 2);
            // FMT= is passed as text through C and marked Last.
            C((c, t, n) => RTLibrary1._IniWrDirFrmC(c, t, n), Last | FMT, "(I5)");
            RTLibrary1._WrDirFrmI4(v + 3, v);
            RTLibrary1._EndWrDirFrm();
            // Both passes read record 2. The second pass pairs a REAL item with I5, which fails
            // with error 51, and v[4] keeps the 42 from the first pass. _EndRdDirFrm is still
            // called after the throw.
            for (int k = 0; k < 2; k++)
            {
                RTLibrary1._IniRdDirFrm(Int4 | UNIT, v + 1);
                RTLibrary1._IniRdDirFrm(Int4 | REC, v + 2);
                C((c, t, n) => RTLibrary1._IniRdDirFrmC(c, t, n), Last | FMT, "(I5)");
                if (k == 0)
                    RTLibrary1._RdDirFrmI4(v + 4, v);
                else
                {
                    // a REAL item for I5 is a run-time error that leaves the library free for other threads
                    RuntimeException e = Assert.Throws<RuntimeException>(() => RTLibrary1._RdDirFrmR4((float*)(v + 4), v));
                    Assert.StartsWith("51: ", e.Message);
                }
                RTLibrary1._EndRdDirFrm();
                Assert.Equal(42, v[4]);
            }
            Assert.True(System.Threading.Tasks.Task.Run(() => Close(v[1])).Wait(10000));
            // The Substring skips record 1, which is 6 characters and a newline, and then expects
            // record 2 as "   42" padded to 6.
            Assert.Equal("   42 " + Environment.NewLine, File.ReadAllText(Path.Combine(dir, "direct.txt")).Substring(6 + Environment.NewLine.Length));
        }

        [Fact]
        public void CurrentFortranIONamesTheStatementInProgress()
        {
            int one = 1, unit = 13, rec = 2, i = 7, recn, recl, nchs;
            short u, status;
            Open(unit, "current.bin", "DIRECT", "UNFORMATTED", 16);
            RTLibrary1._IniWrDirUnf(Int4 | UNIT, &unit);
            RTLibrary1._IniWrDirUnf(Last | Int4 | REC, &rec);
            RTLibrary1._WrDirUnfI4(&i, &one);
            // Called while the write statement is still open and after one 4-byte integer. The
            // test expects unit 13, record 2, record length 16, status 14 and a count of 4.
            RTLibrary1.CurrentFortranIO(&u, &recn, &recl, &status, &nchs);
            RTLibrary1._EndWrDirUnf();
            Close(unit);
            Assert.Equal(new[] { 13, 2, 16, 14, 4 }, new[] { u, recn, recl, status, nchs });
            // Even after the unit is closed, this still reports 13.
            RTLibrary1.CurrentFortranUnit(&u);
            Assert.Equal(13, u);
        }

        [Theory]
        [InlineData(false, "printer14.txt", "          42  <&>|")]
        [InlineData(true, "printer14.html", "<html><body><pre>|          42  &lt;&amp;&gt;|</pre></body></html>|")]
        public void APrinterUnitLeavesItsRecordsInTheStandInFile(bool html, string file, string text)
        {
            // After Close the records are expected in printer14.txt or printer14.html in the
            // temporary folder. The HTML form escapes <, & and > and wraps the lines in pre.
            int unit = 14, i = 42, one = 1;
            if (html)
                RTLibrary1.OpenUnitToHtmlPrinter(&unit);
            else
                RTLibrary1.OpenUnitToPrinter(&unit);
            // UNIT is the only specifier, so the statement is list-directed.
            RTLibrary1._IniWrSeqFrm(Last | Int4 | UNIT, &unit);
            RTLibrary1._WrSeqFrmI4(&i, &one);
            // Text comes from WriteTests through the using static import.
            Text(" <&>");
            RTLibrary1._EndWrSeqFrm();
            Close(unit);
            Assert.Equal(text.Replace("|", Environment.NewLine), File.ReadAllText(Path.Combine(dir, file)));
        }

        [Theory]
        [InlineData(false, "a       b ")]
        [InlineData(true, "a\tb       ")]
        public void ATabIsReadAsBlanksUnlessReadTabsAsksForIt(bool tabs, string text)
        {
            int one = 1, unit = 16;
            byte[] f = Encoding.ASCII.GetBytes("(A10)"), s = new byte[10];
            // The line is "a", a tab, "b". A10 reads 10 characters and pads the rest with blanks.
            File.WriteAllText(Path.Combine(dir, "tabs.txt"), "a\tb\n");
            Open(unit, "tabs.txt", "SEQUENTIAL", "FORMATTED", 0);
            // Without ReadTabs, the tab is read as blanks and b lands in column 9. With ReadTabs,
            // the tab character itself is kept.
            if (tabs)
                RTLibrary1.ReadTabs(&unit);
            RTLibrary1._IniRdSeqFrm(Int4 | UNIT, &unit);
            fixed (byte* p = f)
            RTLibrary1._IniRdSeqFrmC(Last | FMT, (sbyte*)p, f.Length);
            fixed (byte* p = s)
            RTLibrary1._RdSeqFrmCH(p, &one, 10);
            RTLibrary1._EndRdSeqFrm();
            Close(unit);
            Assert.Equal(text, Encoding.ASCII.GetString(s));
        }

        [Fact]
        public void AnEditBoxCannotBeOpenedHere()
        {
            // A stackalloc block supplies both pointer arguments, which a lambda can capture,
            // unlike the address of a local.
            int* unit = stackalloc int[2];
            *unit = 15;
            RuntimeException e = Assert.Throws<RuntimeException>(() => RTLibrary1.OpenUnitToEditBox(unit, unit + 1));
            // Error 132 is the expected result in this environment, so an edit-box unit is never
            // opened.
            Assert.Equal("132: Device type not known on this installation", e.Message);
        }
    }
}
