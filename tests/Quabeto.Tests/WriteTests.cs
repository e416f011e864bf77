/*
 * Exercises formatted sequential WRITE and PRINT through RTLibrary1 and compares the exact text
 * produced. Each instance points Console.Out at its own StringWriter and Dispose restores the
 * previous writer, so a test sees only what it wrote. Format and Text are internal so that
 * UnformattedIOTests can build statements the same way.
 */
using System;
using System.IO;
using System.Text;
using Quabeto.Fortran;
using Xunit;

namespace Quabeto.Tests
{
    // Fortran WRITE/PRINT as compiled code does it: one _IniWrSeqFrm(C) per control specifier (the last with
    // 0x80000000), one _WrSeqFrm* per item, then _EndWrSeqFrm. The console output goes through Console.Out
    // (WriteConsoleLine/WriteConsoleText outside ClearWin mode), so the tests read it there.
    public unsafe class WriteTests : IDisposable
    {
        /// <summary>
        /// Last marks a statement's final specifier. ErrorSpecifier marks IOSTAT=, which these
        /// tests show gets filled in place of a thrown error. Int4 is used wherever the value is a
        /// pointer to an int.
        /// </summary>
        internal const int Last = unchecked((int)0x80000000), ErrorSpecifier = 0x20000000, Int4 = 2 << 8;
        /// <summary>
        /// Specifier codes, combined with the flags above by bitwise or.
        /// </summary>
        internal const int FMT = 1, IOSTAT = 11, UNIT = 22;
        static readonly string NL = Environment.NewLine;

        readonly TextWriter console = Console.Out;
        readonly StringWriter output = new StringWriter();

        public WriteTests() { Console.SetOut(output); }

        public void Dispose() { Console.SetOut(console); }

        /// <summary>
        /// FMT= goes in with Last, so Format must follow every other specifier of the statement.
        /// </summary>
        internal static void Format(string format)
        {
            byte[] text = Encoding.ASCII.GetBytes(format);
            fixed (byte* f = text)
            RTLibrary1._IniWrSeqFrmC(Last | FMT, (sbyte*)f, text.Length);
        }

        /// <summary>
        /// Writes the string as one CHARACTER item whose length is its byte count.
        /// </summary>
        internal static void Text(string s)
        {
            byte[] text = Encoding.ASCII.GetBytes(s);
            int one = 1;
            fixed (byte* p = text)
            RTLibrary1._WrSeqFrmCH(p, &one, text.Length);
        }

        [Fact]
        public void ListDirectedPrintWritesOneRecordOfAllItemTypes()
        {
            int one = 1, i = 42, l = 1;
            float r = 2.5f;
            double d = -0.125;
            float* c = stackalloc float[2];
            c[0] = 1; c[1] = -2;
            // Both specifiers carry null values, which gives a list-directed statement whose
            // output reaches Console.Out.
            RTLibrary1._IniWrSeqFrm(UNIT, null);
            RTLibrary1._IniWrSeqFrm(Last | FMT, null);
            RTLibrary1._WrSeqFrmI4(&i, &one);
            RTLibrary1._WrSeqFrmR4(&r, &one);
            RTLibrary1._WrSeqFrmD8(&d, &one);
            RTLibrary1._WrSeqFrmL4(&l, &one);
            Text("Hello");
            Text("!");
            RTLibrary1._WrSeqFrmC8(c, &one);
            RTLibrary1._EndWrSeqFrm();
            // Adjacent character items are written with no separator ("Hello!"), each number has
            // leading blanks, and logical 1 is written as T.
            Assert.Equal("          42      2.50000     -0.125000000000000 T Hello! (1.00000,-2.00000)" + NL, output.ToString());
        }

        [Fact]
        public void FormattedWriteToUnit6EditsEachItemByItsDescriptor()
        {
            int one = 1, six = 6, i = 42, l = 1;
            float r = 3.14159f;
            double d = 12345.678;
            RTLibrary1._IniWrSeqFrm(Int4 | UNIT, &six);
            // E12.4 turns 12345.678 into 0.1235E+05. The doubled quote in the literal writes a
            // single quote.
            Format("(I5, F8.3, E12.4, 1X, A, L3, ' end''s')");
            RTLibrary1._WrSeqFrmI4(&i, &one);
            RTLibrary1._WrSeqFrmR4(&r, &one);
            RTLibrary1._WrSeqFrmD8(&d, &one);
            Text("abc");
            RTLibrary1._WrSeqFrmL4(&l, &one);
            RTLibrary1._EndWrSeqFrm();
            Assert.Equal("   42   3.142  0.1235E+05 abc  T end's" + NL, output.ToString());
        }

        [Theory]
        [InlineData("(1X, 2(I2, ':'))", "  1: 2:| 3: 4:| 5:|")]
        [InlineData("(I3 / 2I3)", "  1|  2  3|  4|  5|")]
        public void SlashAndFormatReversionStartNewRecords(string format, string records)
        {
            int five = 5;
            int* items = stackalloc int[5];
            for (int k = 0; k < 5; k++)
                items[k] = k + 1;
            Format(format);
            RTLibrary1._WrSeqFrmI4(items, &five);
            RTLibrary1._EndWrSeqFrm();
            Assert.Equal(records.Replace("|", NL), output.ToString());
        }

        [Fact]
        public void ArrayItemWritesEachValueAndTooWideValuesGiveAsterisks()
        {
            int three = 3, one = 1;
            int* items = stackalloc int[3];
            items[0] = 1; items[1] = 1000; items[2] = -5;
            float r = 12345.6f;
            Format("(3I3, F5.1)");
            RTLibrary1._WrSeqFrmI4(items, &three);
            RTLibrary1._WrSeqFrmR4(&r, &one);
            RTLibrary1._EndWrSeqFrm();
            // I3 cannot hold 1000 and F5.1 cannot hold 12345.6 (7 characters), so each field is
            // filled with asterisks of its own width.
            Assert.Equal("  1*** -5*****" + NL, output.ToString());
        }

        [Fact]
        public void TabsMoveInTheRecordAndItKeepsItsLength()
        {
            int one = 1, i = 1234;
            // I4 gives "1234". T2 goes back to column 2 and 'ab' gives "1ab4". TR2 skips to column
            // 6 for 'c'. TL4 goes back to column 3 for 'X', giving "1aX4 c": the record keeps its
            // length 6.
            Format("(I4, T2, 'ab', TR2, 'c', TL4, 'X')");
            RTLibrary1._WrSeqFrmI4(&i, &one);
            RTLibrary1._EndWrSeqFrm();
            Assert.Equal("1aX4 c" + NL, output.ToString());
        }

        [Theory]
        [InlineData("(F4.3)", 0.5, ".500")]
        [InlineData("(1PE10.3)", 1234.56, " 1.235E+03")]
        [InlineData("(D10.3)", -0.0123, "-0.123D-01")]
        [InlineData("(G10.3)", 12.345, "  12.3    ")]
        [InlineData("(G10.3)", 12345.0, " 0.123E+05")]
        public void RealEditDescriptors(string format, double value, string field)
        {
            int one = 1;
            Format(format);
            RTLibrary1._WrSeqFrmD8(&value, &one);
            RTLibrary1._EndWrSeqFrm();
            Assert.Equal(field + NL, output.ToString());
        }

        [Fact]
        public void ZeroWidthIAndFWriteTheValueInTheFewestCharacters()
        {
            int one = 1, i = 42, k = -7;
            double d = 3.14159;
            Format("(I0, 1X, F0.2, 1X, I0)");
            RTLibrary1._WrSeqFrmI4(&i, &one);
            RTLibrary1._WrSeqFrmD8(&d, &one);
            RTLibrary1._WrSeqFrmI4(&k, &one);
            RTLibrary1._EndWrSeqFrm();
            // Zero widths give "42", "3.14" and "-7" with no padding; the blanks come only from
            // 1X.
            Assert.Equal("42 3.14 -7" + NL, output.ToString());
        }

        [Fact]
        public void WriteToAnInternalFileFillsTheVariableBlankPadded()
        {
            int one = 1, i = 7;
            byte[] variable = Encoding.ASCII.GetBytes("xxxxxxxxxx");
            fixed (byte* v = variable)
            {
                // UNIT with a pointer and a length names an internal file, which is the 10-byte
                // variable itself.
                RTLibrary1._IniWrSeqFrmC(UNIT, (sbyte*)v, variable.Length);
                Format("(I3, A)");
                RTLibrary1._WrSeqFrmI4(&i, &one);
                Text("ab");
                RTLibrary1._EndWrSeqFrm();
            }
            // "  7ab" fills the start of the variable, the rest is blanked, and nothing reaches
            // the console.
            Assert.Equal("  7ab     ", Encoding.ASCII.GetString(variable));
            Assert.Equal("", output.ToString());
        }

        [Theory]
        [InlineData("I5)", 73)]
        [InlineData("(I5", 154)]
        [InlineData("(I5, Q)", 74)]
        [InlineData("(F8)", 78)]
        [InlineData("(0I5)", 75)]
        [InlineData("('abc)", 176)]
        [InlineData("(F8.2)", 51)]
        [InlineData("('x')", 59)]
        public void AnIOErrorWithIostatSkipsTheStatementAndSetsIostat(string format, int error)
        {
            int one = 1, i = 42, iostat = -1;
            // IOSTAT= comes before FMT=, so a format error goes to iostat and to GetLastIOError.
            // The item and End calls then add no output, as the later check of the whole output
            // shows.
            RTLibrary1._IniWrSeqFrm(ErrorSpecifier | Int4 | IOSTAT, &iostat);
            Format(format);
            RTLibrary1._WrSeqFrmI4(&i, &one);
            RTLibrary1._EndWrSeqFrm();
            Assert.Equal(error, iostat);
            Assert.Equal(error, RTLibrary1.GetLastIOError());
            // A following list-directed statement must write normally, so the failed statement is
            // not left open.
            RTLibrary1._IniWrSeqFrm(Last | FMT, null);
            RTLibrary1._WrSeqFrmI4(&i, &one);
            RTLibrary1._EndWrSeqFrm();
            Assert.Equal("          42" + NL, output.ToString());
        }

        [Fact]
        public void AnIOErrorWithoutIostatIsARuntimeErrorNamingIt()
        {
            int* item = stackalloc int[2];
            item[0] = 1; item[1] = 42;
            byte[] variable = new byte[4];
            // Without IOSTAT=, the bad format throws straight from the specifier call.
            RuntimeException e = Assert.Throws<RuntimeException>(() => Format("I5)"));
            Assert.Equal("73: Missing opening parenthesis in run-time format", e.Message);
            fixed (byte* v = variable)
            {
                RTLibrary1._IniWrSeqFrmC(UNIT, (sbyte*)v, variable.Length);
                Format("(I3)");
                // item[0] is the count 1 and item[1] the value. The 4-byte variable holds one I3
                // record, so the second write in the same statement fails with error 89.
                RTLibrary1._WrSeqFrmI4(item + 1, item);
                e = Assert.Throws<RuntimeException>(() => RTLibrary1._WrSeqFrmI4(item + 1, item));
            }
            Assert.Equal("89: Attempt to write past end of internal file", e.Message);
        }
    }
}
