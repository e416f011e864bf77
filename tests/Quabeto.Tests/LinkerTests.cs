/*
 * Builds DBK object files byte by byte, links them with the dbk_link.exe found beside the test
 * assembly, and runs the linked program under mono to check its output, exit code, map file or
 * generated IL. R encodes one record and Cat joins records. Routine, Call, Sub, Main and End
 * combine those records into routine bodies. Link writes the files into a fresh temporary folder
 * with the runtime libraries copied in, Run starts a process there and collects its output, and
 * LinkAndRun chains the two so a test can then inspect the folder it returns. One test calls the
 * linker's DBK_LINK routine in-process through a delegate instead.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using Quabeto.Fortran;
using Xunit;

namespace Quabeto.Tests
{
    // Runs the real dbk_link.exe on DBK files written here, then the linked program under mono.
    public class LinkerTests
    {
        /// <summary>
        /// Folder of the test assembly: the linker, the legacy ProgramLink.exe and the runtime
        /// files that Link copies are all taken from here.
        /// </summary>
        internal static readonly string bin = Path.GetDirectoryName(typeof(LinkerTests).Assembly.Location);
        /// <summary>
        /// CIL opcode values, written into records as int16, so an opcode takes two bytes in a
        /// record; for example, ret becomes 2A 00.
        /// </summary>
        internal const short ldc_i4_s = 0x1F, ldc_i4 = 0x20, ret = 0x2A, ldind_i4 = 0x4A, ldsfld = 0x7E, ldsflda = 0x7F, stsfld = 0x80, conv_u = 0xE0;
        internal const int INT = 3, VOID = 0, BYTE = 15, BYTE_PTR = 30, INT_PTR = 31;   // type ids (the linker's base ids; 30 made by record 21)

        // One DBK record: [len][type][payload]; int = int32, short = int16 (opcode), byte, string (NUL-ended), byte[].
        internal static byte[] R(int type, params object[] parts)
        {
            // The body holds the type byte and then the payload; its length, which counts the type
            // byte but not the length byte, becomes the record's first byte.
            var body = new MemoryStream();
            body.WriteByte((byte)type);
            foreach (object p in parts)
            {
                // Each part is encoded by its runtime type in the machine's byte order: int takes
                // 4 bytes, long 8, short 2, byte 1, and a string its ASCII bytes plus a NUL;
                // anything else must be a byte[] or the cast throws.
                byte[] b = p is int i ? BitConverter.GetBytes(i) : p is long l ? BitConverter.GetBytes(l) : p is short s ? BitConverter.GetBytes(s)
                    : p is byte u ? new[] { u } : p is string t ? Encoding.ASCII.GetBytes(t + "\0") : (byte[])p;
                body.Write(b, 0, b.Length);
            }
            var rec = new MemoryStream();
            // The length is one byte, so a body must stay under 256 bytes; for example, R(6, ret)
            // gives 03 06 2A 00 and R(56) gives 01 38.
            rec.WriteByte((byte)body.Length);
            body.WriteTo(rec);
            return rec.ToArray();
        }

        /// <summary>
        /// Concatenates records in the given order; a DBK file is just this sequence, so already
        /// joined groups can be nested.
        /// </summary>
        internal static byte[] Cat(params byte[][] records)
        {
            var all = new MemoryStream();
            foreach (byte[] r in records) all.Write(r, 0, r.Length);
            return all.ToArray();
        }

        // record 2 with pass 1's extension: return type, argument types, signature (flag 2: main program)
        internal static byte[] Routine(string name, int flags, int ret_type, params int[] args)
        {
            // Layout: a flags byte, the name, the return type, the argument count, one int per
            // argument type, then a signature with one 'v' per argument; Routine("SUB", 1, VOID,
            // INT) gives 1, "SUB", 0, 1, 3, "v".
            var parts = new object[args.Length + 5];
            parts[0] = (byte)flags; parts[1] = name; parts[2] = ret_type; parts[3] = args.Length;
            for (int i = 0; i < args.Length; i++) parts[4 + i] = args[i];
            parts[4 + args.Length] = new string('v', args.Length);
            return R(2, parts);
        }

        internal static byte[] WriteLine(string type) => R(53, (byte)0, "System.Console", "WriteLine(" + type + ")");
        /// <summary>
        /// Record 14 carries the call id, the callee name, a VOID result, the argument count, the
        /// first argument's type bytes and one 'v' per argument; record 13 then repeats the id.
        /// </summary>
        internal static byte[] Call(string name, int id, params int[] args) =>
            Cat(R(14, id, name, (byte)0, VOID, args.Length, args.Length > 0 ? BitConverter.GetBytes(args[0]) : new byte[0], new string('v', args.Length)),
                R(13, id, 0, (byte)0));
        /// <summary>
        /// Appends a ret (record 6) and then record 56; every routine built in these tests finishes
        /// with this pair.
        /// </summary>
        internal static byte[] End => Cat(R(6, ret), R(56));
        /// <summary>
        /// SUB takes one INTEGER argument, loads it with record 58 operand 1 and prints it; the
        /// first test expects 7 from it.
        /// </summary>
        internal static byte[] Sub => Cat(Routine("SUB", 1, VOID, INT), R(58, (short)1), WriteLine("System.Int32"), End);
        /// <summary>
        /// Flag 2 marks the main program; the given body records sit between its header and End.
        /// </summary>
        internal static byte[] Main(params byte[][] body) => Cat(Routine("MAIN", 2, VOID), Cat(body), End);

        internal static (int, string) Run(string dir, string exe, string args, string input = null)
        {
            // The program path is quoted so that a folder path containing spaces still forms one
            // argument.
            var psi = new ProcessStartInfo("mono", "\"" + exe + "\" " + args)
            {
                WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            };
            // Standard input is redirected only when input is given; closing it after the write
            // lets the program reach end of input.
            psi.RedirectStandardInput = input != null;
            using (Process p = Process.Start(psi))
            {
                if (input != null)
                {
                    p.StandardInput.Write(input);
                    p.StandardInput.Close();
                }
                // Standard output is read to the end before standard error, and the two are joined
                // in that order; carriage returns are removed so assertions can use \n.
                string output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
                p.WaitForExit();
                return (p.ExitCode, output.Replace("\r", ""));
            }
        }

        // Writes the DBK files into a fresh folder beside the runtime, links them with the arguments given.
        internal static (int, string, string) Link(byte[][] dbks, string args)
        {
            // A GUID-named folder keeps each link separate from other tests and from earlier runs.
            string dir = Path.Combine(Path.GetTempPath(), "dbk_link_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // The runtime library, its config file and libSALFLIBC.so are copied beside the linked
            // program so it can be run from this folder.
            foreach (string f in new[] { "ftn95lib.dll", "ftn95lib.dll.config", "libSALFLIBC.so" })
                File.Copy(Path.Combine(bin, f), Path.Combine(dir, f));
            // File i is named f{i}.dbk, which is how tests name their inputs in args, for example
            // "f0.dbk f1.dbk".
            for (int i = 0; i < dbks.Length; i++) File.WriteAllBytes(Path.Combine(dir, "f" + i + ".dbk"), dbks[i]);
            // /SILENT always comes first; the exit code and the combined output are returned
            // together with the folder.
            var (rc, output) = Run(dir, Path.Combine(bin, "dbk_link.exe"), "/SILENT " + args);
            return (rc, output, dir);
        }

        // Links into p.exe, runs it, checks its exit code; gives its output and the folder.
        internal static (string, string) LinkAndRun(byte[][] dbks, string args, int expected_exit)
        {
            // The output name is appended so the program is always p.exe in dir; a failed link
            // shows the linker's output as the assertion message.
            var (rc, output, dir) = Link(dbks, args + " /OUT p.exe");
            Assert.True(rc == 0, output);
            // The relative name p.exe resolves in dir, because Run sets dir as the working
            // directory.
            var (prc, poutput) = Run(dir, "p.exe", "");
            Assert.Equal(expected_exit, prc);
            return (poutput, dir);
        }

        [Fact]
        public void MainAndSubroutineInTwoFilesLinkIntoAProgramThatRuns()
        {
            // a constant (record 3: ldc.i4.s), an argument passed to a routine of another file (14/13/58),
            // and RTLibrary.Stop found through the settings' runtime classes (record 15) with a constant (24/5).
            byte[] main = Main(R(3, ldc_i4_s, (byte)42), WriteLine("System.Int32"),
                R(4, ldc_i4, 7), Call("SUB", 100, INT),
                R(21, BYTE, BYTE_PTR), R(24, "", 200, 4, Encoding.ASCII.GetBytes("done")), R(5, ldsflda, 200),
                R(4, ldc_i4, 4), R(15, "Stop", VOID, 2, BYTE_PTR, INT));
            // The expected lines are 42 from the constant, 7 printed by SUB, and then the STOP
            // message built from the 4-byte constant "done".
            Assert.Equal("42\n7\n**** STOP: done\n", LinkAndRun(new[] { main, Sub }, "f0.dbk f1.dbk", 0).Item1);
        }

        [Fact]
        public void FifthArgumentIsStoredAddressedAndLoadedWithTwoByteOperands()
        {
            // SUB5(A, B, C, D, E): E = 9; PRINT E through its address; PRINT E (record 58: starg, ldarga, ldarg 4)
            byte[] sub5 = Cat(Routine("SUB5", 1, VOID, INT, INT, INT, INT, INT), R(4, ldc_i4, 9), R(58, unchecked((short)0x8005)),
                R(58, (short)0x4005), R(6, ldind_i4), WriteLine("System.Int32"), R(58, (short)5), WriteLine("System.Int32"), End);
            // Five constants are pushed as arguments; record 14 is written out by hand here, with
            // all five INT argument types and the signature "vvvvv".
            byte[] main = Main(R(4, ldc_i4, 1), R(4, ldc_i4, 2), R(4, ldc_i4, 3), R(4, ldc_i4, 4), R(4, ldc_i4, 5),
                R(14, 100, "SUB5", (byte)0, VOID, 5, INT, INT, INT, INT, INT, "vvvvv"), R(13, 100, 0, (byte)0));
            var (output, dir) = LinkAndRun(new[] { main, sub5 }, "f0.dbk f1.dbk", 0);
            Assert.Equal("9\n9\n", output);
            // The linked assembly is loaded to read SUB5's IL; its type is named p, after the
            // output file.
            byte[] il = Assembly.LoadFile(Path.Combine(dir, "p.exe")).GetType("p").GetMethod("SUB5").GetMethodBody().GetILAsByteArray();
            // Expected IL: 20 is ldc.i4 9, and FE 0B, FE 0A and FE 09 are starg, ldarga and ldarg,
            // each with the two-byte index 04 00 for record operand 5; 4A is ldind.i4 and each 28
            // is a call followed by a four-byte token.
            Assert.Matches("20-09-00-00-00-FE-0B-04-00-FE-0A-04-00-4A-28(-..){4}-FE-09-04-00-28", BitConverter.ToString(il));
        }

        /// <summary>
        /// Matches DBK_LINK's parameter list so that CreateDelegate can bind to it: Character and
        /// Logical values passed by reference, the routines array, and an Integer result.
        /// </summary>
        delegate Integer DbkLinkRoutine(ref Character version, ref Character layout, ref Character obj, ref Character exe, int[] routines,
            ref Character mode, ref Character c7, ref Character c8, ref Character c9, ref Character c10, ref Character c11, ref Character c12,
            ref Character c13, ref Character c14, ref Character c15, ref Character c16, ref Character c17, ref Character c18, ref Character c19,
            ref Logical trace, ref Logical unique);

        [Fact]
        public unsafe void DbkLinkRoutineLinksTheFileItIsGivenIntoTheProgramItNames_AndReturnsTheLinkStatus()
        {
            // This command-line link only writes f0.dbk and copies the runtime into dir; its
            // result is not checked.
            var (rc, output, dir) = Link(new[] { Main(R(4, ldc_i4, 5), WriteLine("System.Int32")) }, "");   // writes f0.dbk only
            // CreateDelegate with no target binds to the static DBK_LINK of Quabeto.Program in the
            // linker's assembly, so the test calls it in-process.
            var dbk_link = (DbkLinkRoutine)Delegate.CreateDelegate(typeof(DbkLinkRoutine),
                typeof(Linker).Assembly.GetType("Quabeto.Program").GetMethod("DBK_LINK"));
            Logical no = Logical.FALSE;
            Integer LinkWith(string dbk)
            {
                // fixed pins every buffer for the length of the call; each text is NUL-ended
                // ASCII, and each Character reference points at its buffer's first byte.
                fixed (byte* none = new byte[1], obj = Encoding.ASCII.GetBytes(Path.Combine(dir, dbk) + "\0"),
                       exe = Encoding.ASCII.GetBytes(Path.Combine(dir, "p.exe") + "\0"), mode = Encoding.ASCII.GetBytes("/SILENT\0"))
                {
                    // The same one-byte buffer is passed by reference for every Character
                    // parameter other than object, executable and mode.
                    ref Character n = ref *(Character*)none;
                    return dbk_link(ref n, ref n, ref *(Character*)obj, ref *(Character*)exe, null, ref *(Character*)mode,
                        ref n, ref n, ref n, ref n, ref n, ref n, ref n, ref n, ref n, ref n, ref n, ref n, ref n, ref no, ref no);
                }
            }
            // A missing input gives status 1 and a successful link gives 0; the program that the
            // link wrote then prints 5 and exits with 0.
            Assert.Equal(1, (int)LinkWith("missing.dbk"));
            Assert.Equal(0, (int)LinkWith("f0.dbk"));
            Assert.Equal((0, "5\n"), Run(dir, "p.exe", ""));
        }

        [Fact]
        public void MapListsRoutinesAndCommonBlocks_ProgramGetsCommonDataAndStaticProperties()
        {
            // COMMON /BLK/ (4 bytes) holds 5 (record 64, set by the type initialiser); record 70 sets and reads the
            // static property Environment.ExitCode.
            byte[] dbk = Cat(R(79, 1), Routine("MAIN", 2, VOID), R(25, 300, "BLK", 4L), R(64, 300, 5),
                R(26, 300), R(6, ldind_i4), WriteLine("System.Int32"),
                R(4, ldc_i4, 3), R(70, stsfld, "System.Environment.ExitCode"),
                R(70, ldsfld, "System.Environment.ExitCode"), WriteLine("System.Int32"), End,
                Sub, Routine("FUN", 1, INT), R(4, ldc_i4, 1), End);
            // Exit code 3 comes from the program's own store to Environment.ExitCode.
            var (output, dir) = LinkAndRun(new[] { dbk }, "f0.dbk /MAP p.map", 3);
            Assert.Equal("5\n3\n", output);
            string map = File.ReadAllText(Path.Combine(dir, "p.map"));
            Assert.Matches(@"MAIN +Main program", map);
            Assert.Matches(@"SUB +Subroutine", map);
            Assert.Matches(@"FUN +Function", map);
            Assert.Matches(@"/BLK/ +4", map);
        }

        [Fact]
        public void DllLinksALibraryWithoutMainProgram()
        {
            // A library has no main program to run; the test loads it and checks that type lib,
            // named after the output file, has a SUB method.
            var (rc, output, dir) = Link(new[] { Sub }, "f0.dbk /DLL /OUT lib.dll");
            Assert.True(rc == 0, output);
            Assert.NotNull(Assembly.LoadFile(Path.Combine(dir, "lib.dll")).GetType("lib").GetMethod("SUB"));
        }

        [Theory]
        [InlineData("main in dll", "/DLL", "Main program not permitted in DLL")]
        [InlineData("no main", "", "No main program supplied")]
        [InlineData("unknown record", "", "Invalid DBK record type - 99")]
        [InlineData("missing routine", "", "Routine NOSUCH not found")]
        [InlineData("unknown option", "/BOGUS", "Unknown option /BOGUS")]
        [InlineData("no input", "", "No input files")]
        [InlineData("global without value", "", "NULL constant value for G, id 501")]
        public void LinkErrorsEndWithAMessageAndNonZeroExit(string what, string args, string message)
        {
            // Each case builds the smallest input that raises its message; "main in dll", "unknown
            // option" and "no input" use an empty main program and depend on args.
            byte[] dbk = what == "no main" ? Sub : what == "unknown record" ? Main(R(99))
                : what == "missing routine" ? Main(Call("NOSUCH", 100))
                : what == "global without value" ? Main(R(77, 500, "G"), R(30, 500, 0, INT, 501)) : Main();
            // For "no input" no file name is passed, so f0.dbk exists but is never given to the
            // linker.
            var (rc, output, dir) = Link(new[] { dbk }, (what == "no input" ? "" : "f0.dbk ") + args);
            Assert.NotEqual(0, rc);
            // Exactly one output line must be the message with its "*** " prefix.
            Assert.Single(output.Split('\n'), line => line == "*** " + message);
            // Neither f0.exe nor f0.dll may be left in the folder after the failure.
            Assert.False(File.Exists(Path.Combine(dir, "f0.exe")) || File.Exists(Path.Combine(dir, "f0.dll")));
        }

        [Fact]
        public void FrtsupResolvesThroughTheHostAndMakesAWindowsApplication()
        {
            // Record 38 supplies the 5-byte text "after", which is printed once the FRTSUP call
            // returns.
            byte[] main = Main(Call("FRTSUP", 100), R(38, 5, Encoding.ASCII.GetBytes("after")), WriteLine("System.String"));
            var (output, dir) = LinkAndRun(new[] { main }, "f0.dbk", 0);
            Assert.Equal("after\n", output);
            // mark_as_used("WinMain") makes the link a Windows (GUI) application: PE subsystem 2
            byte[] pe = File.ReadAllBytes(Path.Combine(dir, "p.exe"));
            // Offset 0x3C holds the PE header offset; 24 skips the 4-byte signature and the
            // 20-byte COFF header, and 68 more reaches the optional header's Subsystem field,
            // where 2 means Windows GUI.
            Assert.Equal(2, BitConverter.ToInt16(pe, BitConverter.ToInt32(pe, 0x3C) + 24 + 68));
        }

        // PRINT *, 42, 7 as compiled code does it: the runtime's I/O entry points called through ESYSCALL (15).
        public static byte[] PrintProgram => Main(R(21, INT, INT_PTR),
            R(24, "", 200, 4, BitConverter.GetBytes(42)), R(24, "", 201, 4, BitConverter.GetBytes(7)), R(24, "", 202, 4, BitConverter.GetBytes(1)),
            R(4, ldc_i4, unchecked((int)0x80000001)), R(4, ldc_i4, 0), R(6, conv_u), R(15, "_IniWrSeqFrm", VOID, 2, INT, INT_PTR),
            R(5, ldsflda, 200), R(5, ldsflda, 202), R(15, "_WrSeqFrmI4", VOID, 2, INT_PTR, INT_PTR),
            R(5, ldsflda, 201), R(5, ldsflda, 202), R(15, "_WrSeqFrmI4", VOID, 2, INT_PTR, INT_PTR),
            R(15, "_EndWrSeqFrm", VOID, 0));

        [Fact]
        public void LinkedProgramPrintsThroughTheRuntimeIO()
        {
            // Each value is right-aligned in a 12-character field: ten spaces come before 42 and
            // eleven before 7.
            Assert.Equal("          42           7\n", LinkAndRun(new[] { PrintProgram }, "f0.dbk", 0).Item1);
        }

        [Fact]
        public void LegacyProgramSaysDotNet11IsNoLongerSupported()
        {
            // ProgramLink.exe runs from bin with no arguments and still exits with 0 after
            // printing its notice.
            var (rc, output) = Run(bin, Path.Combine(bin, "ProgramLink.exe"), "");
            Assert.Equal(0, rc);
            Assert.Contains("FTN95 no longer supports .NET 1.1", output);
        }
    }
}
