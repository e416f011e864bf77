/*
 * Drives namelist WRITE and READ through the runtime's _IniWrNml and _IniRdNml entry points, using
 * a group table built here whose entries point into one 64-byte unmanaged block. The constructor
 * redirects standard output, lays out I, X and S in that block and builds the table; Dispose
 * restores the console streams and frees the block. Statement sends the control specifiers in the
 * order UNIT, IOSTAT, then the NML= table marked Last, with which the transfer happens. The tests
 * then compare file or console text and the variables' memory.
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
    // NAMELIST WRITE and READ as compiled code does them: _IniWrNml/_IniRdNml per control specifier, NML= (13)
    // passing the group's table (the layout RTLibrary1.WNML__ describes), and no end call.
    public unsafe class NamelistTests : IDisposable
    {
        internal const int NML = 13;
        static readonly string NL = Environment.NewLine;

        readonly TextWriter console = Console.Out;
        readonly TextReader input = Console.In;
        readonly StringWriter output = new StringWriter();
        readonly IntPtr memory = Marshal.AllocHGlobal(64);
        readonly int* i;
        readonly float* x;
        readonly byte* s;
        readonly byte[] table;

        public NamelistTests()
        {
            Console.SetOut(output);
            // The table stores these addresses, so it can only be built after the pointers are
            // set.
            i = (int*)memory; x = (float*)(memory + 8); s = (byte*)(memory + 32);
            // &VALS I (INTEGER*4), X(0:2) (REAL*4), S (CHARACTER*5)
            table = Group("VALS", Entry("I", 2, i, 4), Entry("X", 7, x, 4, 0, 2), Entry("S", 9, s, 5));
        }

        public void Dispose()
        {
            Console.SetOut(console);
            Console.SetIn(input);
            Marshal.FreeHGlobal(memory);
        }

        /// <summary>
        /// Group layout: the entry count as int32, a name-length byte, the name, then the entries
        /// one after another.
        /// </summary>
        static byte[] Group(string name, params byte[][] entries)
        {
            var t = new MemoryStream();
            t.Write(BitConverter.GetBytes(entries.Length), 0, 4);
            t.WriteByte((byte)name.Length);
            t.Write(Encoding.ASCII.GetBytes(name), 0, name.Length);
            foreach (byte[] e in entries) t.Write(e, 0, e.Length);
            return t.ToArray();
        }

        static byte[] Entry(string name, int type, void* value, int size, params int[] bounds)
        {
            var t = new MemoryStream();
            // The length counts the whole entry: 1 length byte, 1 name-length byte, the name, 1
            // type byte, 8 address bytes, 4 size bytes, 1 rank byte and 4 bytes per bound; X with
            // bounds 0 and 2 gives 2 + 1 + 14 + 8 = 25.
            t.WriteByte((byte)(2 + name.Length + 14 + 4 * bounds.Length));
            t.WriteByte((byte)name.Length);
            t.Write(Encoding.ASCII.GetBytes(name), 0, name.Length);
            t.WriteByte((byte)type);
            t.Write(BitConverter.GetBytes((long)value), 0, 8);
            t.Write(BitConverter.GetBytes(size), 0, 4);
            // Bounds come in lower and upper pairs, so the rank byte is half their count.
            t.WriteByte((byte)(bounds.Length / 2));
            foreach (int b in bounds) t.Write(BitConverter.GetBytes(b), 0, 4);
            return t.ToArray();
        }

        void Statement(int action, int* iostat, int unit = -1)
        {
            // The table stays pinned through the Last call, which receives its address as the NML=
            // value.
            fixed (byte* t = table)
            {
                // With unit -1 no UNIT= specifier is sent, and the console is used; the read tests
                // supply that input through Console.SetIn.
                if (unit >= 0)
                    Begin(action, Int4 | UNIT, &unit);
                if (iostat != null)
                    Begin(action, ErrorSpecifier | Int4 | IOSTAT, iostat);
                Begin(action, Last | NML, (int*)t);
            }
        }

        static void Begin(int action, int code, int* value)
        {
            // Action 16 selects WRITE; any other action, 15 in these tests, selects READ.
            if (action == 16)
                RTLibrary1._IniWrNml(code, value);
            else
                RTLibrary1._IniRdNml(code, value);
        }

        [Fact]
        public void WriteGivesTheGroupAndReadTakesItBack()
        {
            int unit = 20;
            string file = Path.Combine(Path.GetTempPath(), "quabeto-nml-" + Guid.NewGuid().ToString("N") + ".txt");
            *i = 42; x[0] = 1.5f; x[1] = -2; x[2] = 0.25f;
            Marshal.Copy(Encoding.ASCII.GetBytes("it's "), 0, memory + 32, 5);
            UnformattedIOTests.Open(unit, file, "SEQUENTIAL", "FORMATTED", 0);
            Statement(16, null, unit);
            // The first 40 bytes, which cover I, X and S, are cleared so the checks below see only
            // what READ stored.
            for (int k = 0; k < 40; k++) ((byte*)memory)[k] = 0;
            // Rewinding lets the same unit read back the group it has just written.
            RTLibrary1._Rewind(Last | Int4 | UNIT, &unit);
            Statement(15, null, unit);
            UnformattedIOTests.Close(unit);
            string text = File.ReadAllText(file);
            File.Delete(file);
            // Each real keeps its own written width, and the apostrophe in S is doubled inside the
            // quotes.
            Assert.Equal("&VALS" + NL + " I=42," + NL + " X=1.50000,-2.00000,0.250000," + NL + " S='it''s ',"  + NL + " /" + NL, text);
            Assert.Equal(42, *i);
            Assert.Equal(new[] { 1.5f, -2, 0.25f }, new[] { x[0], x[1], x[2] });
            Assert.Equal("it's ", Marshal.PtrToStringAnsi(memory + 32, 5));
        }

        [Fact]
        public void ReadTakesSubscriptsRepeatCountsAndEmptyValues()
        {
            x[0] = 9;
            // The text before the group is skipped, and "&Vals" still matches the group name;
            // x(1)=2*7.5 fills elements 1 and 2, s='ab' is padded with blanks to five characters,
            // and x= with no value leaves X unchanged.
            Console.SetIn(new StringReader("skipped" + NL + " &Vals x(1)=2*7.5 s='ab'," + NL + "i=-3, x=,/"));
            Statement(15, null);
            Assert.Equal(new[] { 9, 7.5f, 7.5f }, new[] { x[0], x[1], x[2] });
            Assert.Equal(-3, *i);
            Assert.Equal("ab   ", Marshal.PtrToStringAnsi(memory + 32, 5));
            // two commas in a row: an empty value, element 1 stays
            Console.SetIn(new StringReader("&VALS X=1,,3 /"));
            Statement(15, null);
            Assert.Equal(new[] { 1, 7.5f, 3 }, new[] { x[0], x[1], x[2] });
        }

        [Theory]
        [InlineData("&VALS J=1 /", 204)]
        [InlineData("&VALS X(3)=1 /", 206)]
        [InlineData("&VALS X=1,2,3,4 /", 203)]
        [InlineData("&VALS I=abc /", 202)]
        [InlineData("&VALS I", 201)]
        [InlineData("&OTHER I=1 /", -1)]
        public void ABadGroupIsAnError(string text, int error)
        {
            int iostat = 0;
            *i = 5;
            Console.SetIn(new StringReader(text));
            Statement(15, &iostat);
            Assert.Equal(error, iostat);
            Assert.Equal(5, *i);
        }
    }
}
