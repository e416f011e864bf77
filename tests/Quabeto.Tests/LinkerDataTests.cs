using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Quabeto.Fortran;
using Xunit;
using static Quabeto.Tests.LinkerTests;

namespace Quabeto.Tests
{
    // Fortran data through the real dbk_link.exe: COMMON, arrays, globals, EQUIVALENCE, derived types,
    // address fix-ups and debug info (DBK version 0: sizes are int32).
    public class LinkerDataTests
    {
        /// <summary>
        /// ldloca is the two-byte opcode FE 0D, so it is written as 256 plus its second byte to
        /// tell it apart from one-byte opcodes.
        /// </summary>
        const short ldind_i = 0x4D, stind_i4 = 0x54, add = 0x58, ldfld = 0x7B, stfld = 0x7D, ldloca = 256 + 13, whole_block = -1;
        const int SHORT = 2, INTPTR = 17;

        static byte[] Common(int id) => R(25, id, "BLK", 4);
        static byte[] Print(short load, int id) => Cat(R(5, load, id), WriteLine("System.Int32"));
        // element at offset of a block whose address load gives: store a value, or print it
        static byte[] Store(short load, int id, int offset, int value) =>
            Cat(R(5, load, id), R(4, ldc_i4, offset), R(6, add), R(4, ldc_i4, value), R(6, stind_i4));
        static byte[] Show(short load, int id, int offset) =>
            Cat(R(5, load, id), R(4, ldc_i4, offset), R(6, add), R(6, ldind_i4), WriteLine("System.Int32"));

        [Fact]
        public void CommonBlockInTwoFilesIsOneStorageThatStartsWithItsData()
        {
            // The first read prints 5 before SUB2 ever runs, so SUB2's data record for the block
            // must already be in the shared storage at start-up. The 7 printed by SUB2 shows both
            // files write one storage.
            byte[] main = Main(Common(300), R(26, 300), R(6, ldind_i4), WriteLine("System.Int32"),
                R(26, 300), R(4, ldc_i4, 7), R(6, stind_i4), Call("SUB2", 100));
            byte[] sub = Cat(Routine("SUB2", 1, VOID), Common(301), R(64, 301, 5), R(26, 301), R(6, ldind_i4), WriteLine("System.Int32"), End);
            Assert.Equal("5\n7\n", LinkAndRun(new[] { main, sub }, "f0.dbk f1.dbk", 0).Item1);
        }

        [Fact]
        public void LocalAndStaticArraysHoldSeveralElements()
        {
            // Offsets 0 and 8 are the first and last of three 4-byte elements. Reading them back
            // after all stores shows the elements do not overlap.
            byte[] main = Main(R(77, 400, "LOC"), R(17, 400, INT, 3), R(77, 401, "STA"), R(19, 401, INT, 3),
                Store(ldloca, 400, 0, 1), Store(ldloca, 400, 8, 3), Store(ldsflda, 401, 0, 4), Store(ldsflda, 401, 8, 6),
                Show(ldloca, 400, 0), Show(ldloca, 400, 8), Show(ldsflda, 401, 0), Show(ldsflda, 401, 8));
            Assert.Equal("1\n3\n4\n6\n", LinkAndRun(new[] { main }, "f0.dbk", 0).Item1);
        }

        [Fact]
        public void GlobalsStartWithTheirValueKeepItAndAreSharedByName()
        {
            // G (record 30) starts as 42; N (16) counts across two calls of COUNT; SHOW (another file) reaches N by record 77.
            byte[] main = Cat(Main(R(77, 500, "G"), R(24, "", 501, 4, BitConverter.GetBytes(42)), R(30, 500, 0, INT, 501), Print(ldsfld, 500),
                    Call("COUNT", 100), Call("COUNT", 100), Call("SHOW", 101)),
                Routine("COUNT", 1, VOID), R(77, 510, "N"), R(16, 510, INT),
                R(5, ldsfld, 510), R(4, ldc_i4, 1), R(6, add), R(5, stsfld, 510), Print(ldsfld, 510), End);
            // The top bit makes this record 77 refer to the global N declared in COUNT, not
            // declare a new one. The error test shows the link fails when no such name exists.
            byte[] show = Cat(Routine("SHOW", 1, VOID), R(77, unchecked((int)0x80000000) | 520, "N"), Print(ldsfld, 520), End);
            // N starts at 0, so the two COUNT calls print 1 and 2. SHOW then prints 2, which
            // proves it reads the same N.
            Assert.Equal("42\n1\n2\n2\n", LinkAndRun(new[] { main, show }, "f0.dbk f1.dbk", 0).Item1);
        }

        [Theory]
        [InlineData(4)]
        [InlineData(0)]
        public void EquivalencedVariablesShareStorage(int is_static)
        {
            // INTEGER A; INTEGER*2 B(2) EQUIVALENCE (A, B): B(2) is A's upper half
            int declare = is_static != 0 ? 16 : 1;
            // A gets 0x70005, so its low half is 5 and its upper half 7. B's second element, 2
            // bytes on, therefore reads 7.
            byte[] main = Main(R(77, 600, "A"), R(77, 601, "B"),
                R(62, (byte)(1 | is_static), INT, 4, 0, 600), R(62, (byte)is_static, SHORT, 2, 2, 601),
                R(declare, 600, INT), R(declare, 601, SHORT), R(62, (byte)2),
                R(5, whole_block, 600), R(4, ldc_i4, 0x70005), R(5, stfld, 600),
                R(5, whole_block, 601), R(5, ldfld, 601), WriteLine("System.Int32"));
            Assert.Equal("7\n", LinkAndRun(new[] { main }, "f0.dbk", 0).Item1);
        }

        [Fact]
        public void DerivedTypeComponentIsWrittenAndReadByName()
        {
            // TYPE POINT; INTEGER X, Y; END TYPE (record 48 with its components); a local P and a static array Q(2):
            // P%Y = 9; Q(2)%X = 5 (Q(2) 8 bytes on); PRINT *, P%Y, Q(2)%X
            byte[] main = Cat(R(48, "POINT", 40, 2, "X", INT, "Y", INT), Main(R(77, 700, "P"), R(1, 700, 40), R(77, 701, "Q"), R(19, 701, 40, 2),
                R(5, ldloca, 700), R(4, ldc_i4, 9), R(73, (byte)1, 40, "Y"),
                R(5, ldsflda, 701), R(4, ldc_i4, 8), R(6, add), R(4, ldc_i4, 5), R(73, (byte)1, 40, "X"),
                R(5, ldloca, 700), R(73, (byte)0, 40, "Y"), WriteLine("System.Int32"),
                R(5, ldsflda, 701), R(4, ldc_i4, 8), R(6, add), R(73, (byte)0, 40, "X"), WriteLine("System.Int32")));
            // Each POINT is two 4-byte INTs, so Q(2) starts 8 bytes into Q.
            Assert.Equal("9\n5\n", LinkAndRun(new[] { main }, "f0.dbk", 0).Item1);
        }

        [Fact]
        public void AddressFixupMakesAGlobalPointIntoAnother()
        {
            // INTEGER A(3) = (/10, 20, 30/) (record 30, a block); P holds the address of A(2)
            byte[] data = new[] { 10, 20, 30 }.SelectMany(BitConverter.GetBytes).ToArray();
            // P is fixed up to A's address plus 4, which is A(2). Loading through it prints 20.
            byte[] main = Main(R(77, 800, "P"), R(16, 800, INTPTR), R(77, 801, "A"), R(24, "", 802, 12, data),
                R(30, 801, 1, INT, 3, 802), R(80, 800, 0L, 801, 4L), R(5, ldsfld, 800), R(6, ldind_i4), WriteLine("System.Int32"));
            Assert.Equal("20\n", LinkAndRun(new[] { main }, "f0.dbk", 0).Item1);
        }

        [Fact]
        public void PointerArraysTakeThePointerSize()
        {
            // INTEGER A = 20; static arrays P(2) of IntPtr, P(2) -> A (record 80), and Q(2) of INTEGER pointers (record 21)
            byte[] main = Cat(R(21, INT, INT_PTR), Main(R(77, 800, "A"), R(24, "", 801, 4, BitConverter.GetBytes(20)), R(30, 800, 0, INT, 801),
                R(77, 802, "P"), R(19, 802, INTPTR, 2), R(77, 803, "Q"), R(19, 803, INT_PTR, 2), R(80, 802, (long)IntPtr.Size, 800, 0L),
                R(5, ldsflda, 802), R(4, ldc_i4, IntPtr.Size), R(6, add), R(6, ldind_i), R(6, ldind_i4), WriteLine("System.Int32")));
            // P's second element, at offset IntPtr.Size, is fixed up to A. The element size is the
            // platform's pointer size, not 4.
            var (output, dir) = LinkAndRun(new[] { main }, "f0.dbk", 0);
            Assert.Equal("20\n", output);
            Type p = Assembly.LoadFile(Path.Combine(dir, "p.exe")).GetType("p");
            // Both arrays must take pointer-sized elements, whether declared as IntPtr or as
            // INTEGER pointers.
            Assert.Equal(2 * IntPtr.Size, Marshal.SizeOf(p.GetField("P").FieldType));
            Assert.Equal(2 * IntPtr.Size, Marshal.SizeOf(p.GetField("Q").FieldType));
        }

        [Fact]
        public void DebugInfoOfCommonBlockAndModuleVariableIsAttached()
        {
            // MAIN (record 50): local K's description, then COMMON /BLK/ (record 52: layout 0, its 5 bytes on the
            // block's field); SUB2 sees /BLK/ in another layout (crc 78): field /BLK/1; module variable MV (record 51)
            byte[] main = Main(Common(300), R(50, 901, "K", 0, 1, 2, 0), R(52, 1, "BLK", 1, 77, 5, new byte[] { 1, 2, 3, 4, 5 }), R(50, -1),
                R(77, 900, "MV"), R(16, 900, INT), R(51, 900, "MV", 0, 1, 2, 0));
            byte[] sub = Cat(Routine("SUB2", 1, VOID), Common(300), R(52, 1, "BLK", 2, 78, 5, new byte[] { 6, 7, 8, 9, 10 }), R(50, -1), End);
            var (_, dir) = LinkAndRun(new[] { main, sub }, "f0.dbk f1.dbk", 0);
            Type p = Assembly.LoadFile(Path.Combine(dir, "p.exe")).GetType("p");
            byte[] Info(MemberInfo m) => m.GetCustomAttribute<DebugInfoAttribute>().Info;
            // Encodes the parts as R does without its first two bytes, followed by a closing zero
            // byte.
            byte[] Blob(params object[] parts) => R(0, parts).Skip(2).Concat(new byte[] { 0 }).ToArray();
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, Info(p.GetField("/BLK/")));
            // SUB2 lays out /BLK/ differently, so its debug bytes go on a separate field named
            // /BLK/1.
            Assert.Equal(new byte[] { 6, 7, 8, 9, 10 }, Info(p.GetField("/BLK/1")));
            // The block's own bytes go on the field. The method's blob only lists K and the block
            // entry.
            Assert.Equal(Blob("K", 0, 1, 2, 0, "BLK", 24, 0, 1, 0), Info(p.GetMethod("MAIN")));
            Assert.Equal(Blob("BLK", 24, 1, 2, 0), Info(p.GetMethod("SUB2")));
            Assert.Equal(Blob("MV", 0, 1, 2, 0), Info(p.GetField("MV")));
        }

        [Theory]
        [InlineData("COMMON block /BLK/ has been initialised more than once")]
        [InlineData("Bad DBK - reference to COMMON block id 301")]
        [InlineData("Unexpected debug common name - NONE")]
        [InlineData("Bad DBK - msil_handle 520 is not defined")]
        public void DataErrorsStopTheLinkWithTheirMessage(string message)
        {
            // the second file gives /BLK/ data again, data to an unknown block, debug info of an unknown block,
            // or reaches a global (record 77) that no routine declared
            byte[] main = Main(Common(300), R(64, 300, 1));
            byte[] bad = message.Contains("more than once") ? R(64, 300, 2)
                : message.Contains("COMMON block id") ? R(64, 301, 2)
                : message.Contains("debug") ? R(52, 1, "NONE", 1, 77, 0)
                : Cat(R(77, unchecked((int)0x80000000) | 520, "NOSUCH"), R(5, ldsfld, 520));
            // Each bad record sits in the second file after main has already given /BLK/ its data.
            var (rc, output, dir) = Link(new[] { main, Cat(Routine("SUB2", 1, VOID), Common(300), bad, End) }, "f0.dbk f1.dbk /OUT p.exe");
            Assert.NotEqual(0, rc);
            Assert.Contains(message, output);
            // A failed link must leave no output file behind.
            Assert.False(File.Exists(Path.Combine(dir, "p.exe")));
        }
    }
}
