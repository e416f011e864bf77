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
        const int Last = unchecked((int)0x80000000), ErrorSpecifier = 0x20000000, Int4 = 2 << 8;
        const int FMT = 1, IOSTAT = 11, UNIT = 22;
        static readonly string NL = Environment.NewLine;

        readonly TextWriter console = Console.Out;
        readonly StringWriter output = new StringWriter();

        public WriteTests() { Console.SetOut(output); }

        public void Dispose() { Console.SetOut(console); }

        static void Format(string format)
        {
            byte[] text = Encoding.ASCII.GetBytes(format);
            fixed (byte* f = text)
            RTLibrary1._IniWrSeqFrmC(Last | FMT, (sbyte*)f, text.Length);
        }

        static void Text(string s)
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
            Assert.Equal("          42      2.50000     -0.125000000000000 T Hello! (1.00000,-2.00000)" + NL, output.ToString());
        }
    }
}
