/*
 * Builds small DBK inputs for routines in memory, links them with the real dbk_link.exe through
 * the shared LinkerTests helpers, and checks the result. Each test puts records together with R
 * and Cat and usually wraps them in Main, or in Routine … End. It then hands the files to
 * LinkAndRun, which gives the program's output and directory, or to Link, which gives the exit
 * code, the linker output and the directory. Passing links are checked through the program's
 * console output, or through reflection on the assembly the test loads from that directory.
 * Failing links must give a nonzero exit code, the linker's message and no executable.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Xunit;
using static Quabeto.Tests.LinkerTests;

namespace Quabeto.Tests
{
    // ENTRY, STDCALL, ASSEMBLY_INTERFACE wrappers, argument checks, exceptions, attributes, resources, line numbers
    // and alternate returns, each through the real dbk_link.exe and the linked program.
    public class LinkerRoutineTests
    {
        /// <summary>
        /// Single-byte CIL opcode values in their standard encoding, passed as operands of R(6, …)
        /// records.
        /// </summary>
        const short pop = 0x26, add = 0x58, ldind_u1 = 0x46, stind_i1 = 0x52, stind_i4 = 0x54;
        /// <summary>
        /// Type codes as the records expect them; CLASS also serves as the base id for class
        /// records, so Attribute can use CLASS + target.
        /// </summary>
        const int CHARACTER = 11, STRING = 12, CHAR_PTR = 32, CLASS = 40;

        /// <summary>
        /// Raw ASCII bytes with no terminator or length prefix; a record that needs a length gets
        /// it separately.
        /// </summary>
        static byte[] Text(string s) => Encoding.ASCII.GetBytes(s);
        /// <summary>
        /// Argument numbers start at 1, as the tests use Arg(1) for a routine's first parameter;
        /// the number is narrowed to 16 bits for the record.
        /// </summary>
        static byte[] Arg(int no) => R(58, (short)no);
        /// <summary>
        /// Pushes 15, then raises RuntimeError with one INT argument; the try test expects the
        /// message to start with "15: ", and the line test expects a nonzero exit.
        /// </summary>
        static byte[] Throw15 => Cat(R(4, ldc_i4, 15), R(15, "RuntimeError", VOID, 1, INT));

        [Fact]
        public void RoutineAndItsEntriesRunEachFromItsOwnStartWithItsOwnArgument()
        {
            // SUBROUTINE SUB(A): PRINT A; RETURN; ENTRY ENT(B): PRINT B; RETURN; ENTRY ENT2(C): PRINT C
            byte[] sub = Cat(Routine("SUB", 1, VOID, INT), Arg(1), WriteLine("System.Int32"), R(6, ret),
                R(55, "ENT", (byte)0, 0, 1, 2, VOID, 1, INT), R(57), Arg(2), WriteLine("System.Int32"), R(6, ret),
                R(55, "ENT2", (byte)0, 0, 1, 3, VOID, 1, INT), R(57), Arg(3), WriteLine("System.Int32"), End);
            // Entry arguments are numbered on from the routine's, so ENT reads Arg(2) and ENT2
            // reads Arg(3), yet each prints the single value its own caller pushes.
            byte[] main = Main(R(4, ldc_i4, 1), Call("SUB", 100, INT), R(4, ldc_i4, 2), Call("ENT", 101, INT),
                R(4, ldc_i4, 3), Call("ENT2", 102, INT));
            Assert.Equal("1\n2\n3\n", LinkAndRun(new[] { main, sub }, "f0.dbk f1.dbk", 0).Item1);
        }

        [Fact]
        public void SavedArrayIsSharedByTheRoutineAndItsEntry()
        {
            // SUBROUTINE BUMP: SAVE CNT(1); CNT(1) = CNT(1) + 1; PRINT CNT(1); RETURN; ENTRY PEEK: PRINT CNT(1)
            byte[] show = Cat(R(5, ldsflda, 400), R(6, ldind_i4), WriteLine("System.Int32"));
            // CNT's address is loaded twice: the lower copy stays as the stind_i4 target while the
            // upper one is read, so the increment is stored in place.
            byte[] sub = Cat(Routine("BUMP", 1, VOID), R(77, 400, "CNT"), R(19, 400, INT, 1),
                R(5, ldsflda, 400), R(5, ldsflda, 400), R(6, ldind_i4), R(4, ldc_i4, 1), R(6, add), R(6, stind_i4), show, R(6, ret),
                R(55, "PEEK", (byte)0, 0, 0, VOID, 0), R(57), show, End);
            byte[] main = Main(Call("BUMP", 100), Call("BUMP", 101), Call("PEEK", 102), Call("BUMP", 103));
            // Trace: BUMP gives 0+1=1, then 2; PEEK reads 2 without changing it; the last BUMP
            // makes 3, so all three entry points use one static.
            Assert.Equal("1\n2\n2\n3\n", LinkAndRun(new[] { main, sub }, "f0.dbk f1.dbk", 0).Item1);
        }

        [Fact]
        public void StdcallRoutineOfTheCLibraryReturnsItsResult()
        {
            // Record 14 declares the external abs with one INT argument passed as "v", and record
            // 13 calls it under the same id 100 with the -5 pushed before.
            byte[] main = Main(R(4, ldc_i4, -5), R(14, 100, "abs", (byte)2, INT, 1, INT, "v"), R(13, 100, 0, (byte)0),
                WriteLine("System.Int32"));
            Assert.Equal("5\n", LinkAndRun(new[] { main }, "f0.dbk", 0).Item1);
        }

        [Theory]
        [InlineData("stdcall", "STDCALL function no_such_routine not found")]
        [InlineData("type", "Argument 1 of SUB is System.Byte, the routine expects System.Int32")]
        [InlineData("signature", "SUB called with signature &, the routine expects v")]
        public void CallsThatDoNotMatchEndTheLink(string what, string message)
        {
            // Three mismatches against the shared Sub: a name the C library lacks, a BYTE where
            // Sub takes INT, and a declaration whose signature "&" clashes with Sub's "v".
            byte[] call = what == "stdcall" ? Cat(R(14, 100, "no_such_routine", (byte)2, VOID, 0, ""), R(13, 100, 0, (byte)0))
                : what == "type" ? Call("SUB", 100, BYTE)
                : Cat(R(14, 100, "SUB", (byte)0, VOID, 1, INT, "&"), R(13, 100, 0, (byte)0));
            var (rc, output, dir) = Link(new[] { Main(R(4, ldc_i4, 1), call), Sub }, "f0.dbk f1.dbk");
            Assert.NotEqual(0, rc);
            Assert.Contains(message, output);
            // Without /OUT, the test checks for f0.exe, the name taken from the first input.
            Assert.False(File.Exists(Path.Combine(dir, "f0.exe")));
        }

        /// <summary>
        /// Trace of FSUB: the arguments are 1 S, 2 N, 3 A, 4 LEN(S) and 5 SIZE(A); with ("Hi", 5,
        /// int[3]) this gives N=5+2=7, A(1)=3 and A(2)='H'.
        /// </summary>
        [Fact]
        public void AssemblyInterfaceWrapperPassesStringReferenceAndArray_CharacterFunctionReturnsItsString()
        {
            // FSUB(S, N, A) with hidden lengths: N = N + LEN(S); A(1) = SIZE(A); A(2) = ICHAR(S(1:1))
            byte[] fsub = Cat(R(21, INT, INT_PTR), R(21, CHARACTER, CHAR_PTR),
                R(2, (byte)1, "FSUB", VOID, 5, CHAR_PTR, INT_PTR, INT_PTR, INT, INT, "v&v"),
                R(33, 1, 0, "s", (byte)0, (byte)0, 0), R(33, 2, 0, "n", (byte)0, (byte)0, 0), R(33, 3, 0, "a", (byte)1, (byte)0, 0),
                Arg(2), Arg(2), R(6, ldind_i4), Arg(4), R(6, add), R(6, stind_i4),
                Arg(3), Arg(5), R(6, stind_i4),
                Arg(3), R(4, ldc_i4, 4), R(6, add), Arg(1), R(6, ldind_u1), R(6, stind_i4),
                R(54, "WRAP", "v&v", 0, 0), End,
                // CHARACTER*4 FUNCTION CF(): CF = 'Hi' (result buffer and its length come first)
                R(2, (byte)1, "CF", CHARACTER, 2, CHAR_PTR, INT, ""),
                Arg(1), R(4, ldc_i4, (int)'H'), R(6, stind_i1), Arg(1), R(4, ldc_i4, 1), R(6, add), R(4, ldc_i4, (int)'i'), R(6, stind_i1),
                Arg(1), R(6, ldind_u1), R(54, "CFWRAP", "", 4, 0), End);
            // The test finds its types under the name "lib", matching the /OUT file name.
            var (rc, output, dir) = Link(new[] { fsub }, "f0.dbk /DLL /OUT lib.dll");
            Assert.True(rc == 0, output);
            Type lib = Assembly.LoadFile(Path.Combine(dir, "lib.dll")).GetType("lib");
            MethodInfo wrap = lib.GetMethod("WRAP");
            object[] args = { "Hi", 5, new int[3] };
            wrap.Invoke(null, args);
            // 5 + LEN("Hi") = 7; the new value comes back through the by-reference slot of args.
            Assert.Equal(7, args[1]);
            Assert.Equal(new[] { 3, 'H', 0 }, (int[])args[2]);
            // CF writes only two characters, and the declared length is 4, so the expected result
            // is padded with two blanks.
            Assert.Equal("Hi  ", lib.GetMethod("CFWRAP").Invoke(null, null));
            var attributes = wrap.GetCustomAttributes(false).Select(a => a.GetType().Name).ToArray();
            Assert.Contains("QuabetoInterfaceMethodAttribute", attributes);
            Assert.Contains("QuabetoArgumentInOutAttribute", attributes);
        }

        /// <summary>
        /// Trace: the arguments are 1 the result buffer, 2 its length, 3 S, 4 A, 5 LEN(S) and 6
        /// SIZE(A). CG(1)=S(1)='H' and CG(2)=48+3='3', giving "H3  ". S(1) then becomes 'Z', so
        /// "Zi" is copied back.
        /// </summary>
        [Fact]
        public void AssemblyInterfaceWrapperOfCharacterFunctionPassesArrayAndCopiesStringBack()
        {
            // CHARACTER*4 FUNCTION CG(S, A), S by reference: CG = S(1:1) // CHAR(48 + SIZE(A)); S(1:1) = 'Z'
            byte[] cg = Cat(R(21, INT, INT_PTR), R(21, CHARACTER, CHAR_PTR),
                R(2, (byte)1, "CG", CHARACTER, 6, CHAR_PTR, INT, CHAR_PTR, INT_PTR, INT, INT, "&v"),
                R(33, 3, 0, "s", (byte)0, (byte)0, 0), R(33, 4, 0, "a", (byte)1, (byte)0, 0),
                Arg(1), Arg(3), R(6, ldind_u1), R(6, stind_i1),
                Arg(1), R(4, ldc_i4, 1), R(6, add), Arg(6), R(4, ldc_i4, 48), R(6, add), R(6, stind_i1),
                Arg(3), R(4, ldc_i4, (int)'Z'), R(6, stind_i1), Arg(1), R(6, ldind_u1), R(54, "CGWRAP", "&v", 4, 0), End);
            var (rc, output, dir) = Link(new[] { cg }, "f0.dbk /DLL /OUT lib.dll");
            Assert.True(rc == 0, output);
            object[] args = { "Hi", new int[3] };
            Assert.Equal("H3  ", Assembly.LoadFile(Path.Combine(dir, "lib.dll")).GetType("lib").GetMethod("CGWRAP").Invoke(null, args));
            Assert.Equal("Zi", args[0]);
        }

        /// <summary>
        /// ref parameters let the wrapper receive a reference straight into an array element
        /// (flags[0]), not a copy.
        /// </summary>
        delegate void Integer8AndLogical(ref long n, ref bool l);

        [Fact]
        public void AssemblyInterfaceWrapperCopiesInteger8AndLogicalReferencesInAndOut()
        {
            // LSUB(N, L), INTEGER*8 N and LOGICAL*1 L by reference: N = N + 1; L = .TRUE.
            const int LONG = 4, LOGICAL1 = 7, LONG_PTR = 33, LOGICAL1_PTR = 34;
            const short ldind_i8 = 0x4C, stind_i8 = 0x55, conv_i8 = 0x6A;
            byte[] lsub = Cat(R(21, LONG, LONG_PTR), R(21, LOGICAL1, LOGICAL1_PTR), Routine("LSUB", 1, VOID, LONG_PTR, LOGICAL1_PTR),
                R(33, 1, 0, "n", (byte)0, (byte)0, 0), R(33, 2, 0, "l", (byte)0, (byte)0, 0),
                Arg(1), Arg(1), R(6, ldind_i8), R(4, ldc_i4, 1), R(6, conv_i8), R(6, add), R(6, stind_i8),
                Arg(2), R(4, ldc_i4, 1), R(6, stind_i1), R(54, "LWRAP", "&&", 0, 0), End);
            var (rc, output, dir) = Link(new[] { lsub }, "f0.dbk /DLL /OUT lib.dll");
            Assert.True(rc == 0, output);
            MethodInfo wrap = Assembly.LoadFile(Path.Combine(dir, "lib.dll")).GetType("lib").GetMethod("LWRAP");
            long n = 41;
            // The neighbours are already true, so if the LOGICAL*1 write spilled beyond one
            // element, they would be clobbered and the later check would see it.
            bool[] flags = { false, true, true, true };
            ((Integer8AndLogical)Delegate.CreateDelegate(typeof(Integer8AndLogical), wrap))(ref n, ref flags[0]);
            // 41 + 1, the value copied back from the INTEGER*8 reference.
            Assert.Equal(42, n);
            Assert.Equal(new[] { true, true, true, true }, flags);
            // ldarg 0 (a 2-byte operand), ldind.i8
            Assert.StartsWith("FE-09-00-00-4C-", BitConverter.ToString(wrap.GetMethodBody().GetILAsByteArray()));
        }

        [Fact]
        public void TryBlockCatchesARuntimeExceptionAndRunsFinally()
        {
            // Record 61 binds the CLASS id to RuntimeException for the catch record 68. The
            // handler prints the Message, and record 68 with -1 starts the part that prints
            // "finally".
            byte[] main = Main(R(61, CLASS, "Quabeto.Fortran.RuntimeException"), R(67), Throw15,
                R(68, CLASS), R(53, (byte)0, "System.Exception", "get_Message()"), WriteLine("System.String"),
                R(68, -1), R(38, 7, Text("finally")), WriteLine("System.String"), R(69));
            // Only the "15: " prefix of the message is fixed, hence the regex; "finally" must
            // follow the caught message.
            Assert.Matches("^15: .*\nfinally\n$", LinkAndRun(new[] { main }, "f0.dbk", 0).Item1);
        }

        /// <summary>
        /// Record 78 applies the class declared under CLASS + target, with one STRING argument of
        /// the text's length. The test below checks that targets 0, 1 and 2 land on a method, a
        /// type and an assembly.
        /// </summary>
        static byte[] Attribute(int target, string text) => R(78, CLASS + target, 1, (byte)target, STRING, -1, text.Length, Text(text));

        [Fact]
        public void UserAttributeLandsOnMethodTypeOrAssemblyAsItsTargetSays()
        {
            // SUB2 follows with no attribute record, so the Null check at 312 shows an attribute
            // does not carry over to the next routine.
            byte[] dbk = Cat(R(61, CLASS, "System.ObsoleteAttribute"), R(61, CLASS + 1, "System.ObsoleteAttribute"),
                R(61, CLASS + 2, "System.Reflection.AssemblyDescriptionAttribute"),
                Routine("SUB", 1, VOID), Attribute(0, "method"), Attribute(1, "type"), Attribute(2, "assembly"), End,
                Routine("SUB2", 1, VOID), End);
            var (rc, output, dir) = Link(new[] { dbk }, "f0.dbk /DLL /OUT lib.dll");
            Assert.True(rc == 0, output);
            Assembly a = Assembly.LoadFile(Path.Combine(dir, "lib.dll"));
            Type lib = a.GetType("lib");
            Assert.Equal("method", lib.GetMethod("SUB").GetCustomAttribute<ObsoleteAttribute>().Message);
            Assert.Null(lib.GetMethod("SUB2").GetCustomAttribute<ObsoleteAttribute>());
            Assert.Equal("type", lib.GetCustomAttribute<ObsoleteAttribute>().Message);
            Assert.Equal("assembly", a.GetCustomAttribute<AssemblyDescriptionAttribute>().Description);
        }

        [Fact]
        public void AlternateReturnTakesTheCallerToTheSecondLabel()
        {
            // SUBROUTINE ALT(*, *): RETURN 2.  CALL ALT(*1, *2): the caller switches on the alternate return.
            byte[] alt = Cat(Routine("ALT", 1, VOID), R(4, ldc_i4, 2), R(49, (byte)1), End);
            // ALT leaves 2 for the caller, and R(43) branches among labels 1, 2 and 3. The
            // expected "2" is printed only at label 3, the third target, so a return value of 2
            // picks the third label in the list.
            byte[] main = Main(Call("ALT", 100), R(49, (byte)0), R(10, 1), R(10, 2), R(10, 3), R(43, 1, 2, 3),
                R(12, 1), R(4, ldc_i4, 0), WriteLine("System.Int32"), R(6, ret),
                R(12, 2), R(4, ldc_i4, 1), WriteLine("System.Int32"), R(6, ret),
                R(12, 3), R(4, ldc_i4, 2), WriteLine("System.Int32"));
            Assert.Equal("2\n", LinkAndRun(new[] { main, alt }, "f0.dbk f1.dbk", 0).Item1);
        }

        [Fact]
        public void RoutineAddressCalledIndirectly_TopOfStackPrinted()
        {
            // EGETFN SUB, ECALLVAR (7); then EPRINT_ILTOS leaves the value it prints on the stack.
            byte[] main = Main(R(4, ldc_i4, 7), R(27, "SUB"), R(28, VOID, 1, INT),
                R(4, ldc_i4, 42), R(65, (byte)INT), WriteLine("System.Int32"));
            // Sub, called through the routine address, prints 7. EPRINT_ILTOS then prints "Stack
            // top = 42" and leaves 42 on the stack for the last WriteLine.
            Assert.Equal("7\nStack top = 42\n42\n", LinkAndRun(new[] { main, Sub }, "f0.dbk f1.dbk", 0).Item1);
        }

        // A Win32 .res entry with ordinal type and name (Mono's .res reader loses what follows data of odd length).
        static byte[] Res(int type, int name, byte[] data) =>
            Cat(BitConverter.GetBytes(data.Length), BitConverter.GetBytes(32), BitConverter.GetBytes(0xFFFF | type << 16),
                BitConverter.GetBytes(0xFFFF | name << 16), new byte[8], BitConverter.GetBytes(0), BitConverter.GetBytes(0),
                data, new byte[(4 - data.Length % 4) % 4]);

        [Theory]
        [InlineData("", false)]
        [InlineData("/WINDOWS", true)]
        [InlineData("FRTSUP", true)]
        public void ResourceRecordBecomesTheProgramsResource_WindowsApplicationsGetTheXPManifest(string how, bool manifest)
        {
            // The empty first entry is the null header a .res file starts with; the second carries
            // a marker that the test searches for in the image.
            byte[] main = Main(R(72, Cat(Res(0, 0, new byte[0]), Res(10, 1, Text("QUABETO-DATA")))),
                how == "FRTSUP" ? Call("FRTSUP", 100) : new byte[0]);
            // The FRTSUP case passes no flag, so only the call decides whether that program gets
            // the manifest.
            var (rc, output, dir) = Link(new[] { main }, "f0.dbk /OUT p.exe " + (how == "FRTSUP" ? "" : how));
            Assert.True(rc == 0, output);
            // The whole image is decoded as ASCII so plain markers can be found; bytes above 127
            // only turn into '?'.
            string exe = Encoding.ASCII.GetString(File.ReadAllBytes(Path.Combine(dir, "p.exe")));
            Assert.Contains("QUABETO-DATA", exe);
            // The manifest is detected by the assembly name it references.
            Assert.Equal(manifest, exe.Contains("Microsoft.Windows.Common-Controls"));
        }

        [Fact]
        public void RunTimeErrorNamesTheSourceFileAndLine()
        {
            string source = Path.Combine(Path.GetTempPath(), "src_" + Guid.NewGuid().ToString("N") + ".f90");
            File.WriteAllText(source, "program p\n\n\n\n\n\ncall error\nend\n");
            byte[] main = Cat(R(31, source), Routine("MAIN", 2, VOID), R(32, 7, source), Throw15, End);
            var (rc, output, dir) = Link(new[] { main }, "f0.dbk /OUT p.exe");
            Assert.True(rc == 0, output);
            // Set while the program runs so that Mono loads debug info and the stack trace carries
            // source:line.
            Environment.SetEnvironmentVariable("MONO_ENV_OPTIONS", "--debug");
            try
            {
                var (prc, poutput) = Run(dir, "p.exe", "");
                Assert.NotEqual(0, prc);
                Assert.Contains(source + ":7", poutput);
            }
            finally
            {
                // Cleared in finally, so later tests don't run with debug options even when an
                // assertion fails.
                Environment.SetEnvironmentVariable("MONO_ENV_OPTIONS", null);
            }
        }
    }
}
