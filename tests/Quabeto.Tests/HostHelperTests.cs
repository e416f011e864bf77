/*
 * Tests the runtime's helpers for host programs by playing the host's part. The LinkUtils tests
 * load assemblies by name, by path and by a bare file name searched on PATH, and copy C strings.
 * The CompilerServer tests pass names as low 32-bit addresses inside the mmap'ed block and read
 * back the NUL-separated entries it writes there. The DebugHelper tests look up static field
 * addresses and error codes. The last test links and runs a program that calls the interop test
 * classes. Each test instance adds its own assembly resolver and removes it on disposal.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using BrasaTro;
using compiler_test;
using ftn95lib;
using Quabeto.Debug;
using Quabeto.Fortran;
using Xunit;
using static Quabeto.Tests.LinkerTests;

namespace Quabeto.Tests
{
    // The runtime's helpers for other programs (LinkUtils, CompilerServer, DebugHelper, the interop test classes);
    // the tests do the part of their hosts.
    public class HostHelperTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a fresh instance for every test, so the resolver is added once per test and
        /// Dispose must remove it, or the handlers would pile up across tests.
        /// </summary>
        public HostHelperTests() { AppDomain.CurrentDomain.AssemblyResolve += Resolve; }
        public void Dispose() { AppDomain.CurrentDomain.AssemblyResolve -= Resolve; }

        /// <summary>
        /// Only the libc mmap entry point is bound, so the tests that use the low block need a
        /// Unix-like host.
        /// </summary>
        [DllImport("libc")]
        static extern IntPtr mmap(IntPtr addr, UIntPtr length, int prot, int flags, int fd, IntPtr offset);

        // The compiler front end is a 32-bit program: its buffers lie below 2 GB, so an int holds their address
        // (CompilerServer sign-extends it). A block mapped at a low hint address (PROT_READ|PROT_WRITE,
        // MAP_PRIVATE|MAP_ANONYMOUS; MAP_32BIT exists only on x86_64).
        static readonly IntPtr low = mmap((IntPtr)0x10000000, (UIntPtr)0x10000, 3, 0x22, -1, IntPtr.Zero);
        /// <summary>
        /// Inputs are written at offsets 0 and 0x100, and output starts at this offset. The two
        /// areas stay apart inside the 0x10000-byte block.
        /// </summary>
        const int BUFFER = 0x8000;

        // a NUL-ended string at low+offset; its address as the host passes it (the cast throws if it does not fit)
        static int At(int offset, string s = null)
        {
            // With no string, only the address is computed. That is how a test reuses a name
            // written earlier, or passes the output buffer at BUFFER.
            if (s != null)
            {
                // The added "\0" gives the host-style terminator the server reads up to.
                byte[] b = Encoding.ASCII.GetBytes(s + "\0");
                Marshal.Copy(b, 0, low + offset, b.Length);
            }
            return (int)(low + offset);
        }

        // the NUL-separated entries written into the buffer, up to the empty one, joined with '|'
        static string Entries()
        {
            var all = new List<string>();
            // The pointer moves past the last entry and its NUL, and the loop stops at a zero
            // byte. For example "v1\0System.Int32 v1\0\0" gives "v1|System.Int32 v1". The buffer
            // must be zeroed first, or old entries would be read as well.
            for (IntPtr p = low + BUFFER; Marshal.ReadByte(p) != 0; p += all[all.Count - 1].Length + 1)
                all.Add(Marshal.PtrToStringAnsi(p));
            return string.Join("|", all);
        }

        [Fact]
        public void LoadAssemblyByNameByPathAndByBareFileNameOnThePath()
        {
            bool found = false;
            // Loading by plain name leaves found false. Loading through an existing file path, as
            // in the next call, sets it.
            Assert.Equal("ftn95lib", LinkUtils.LoadAssembly("ftn95lib", ref found).GetName().Name);
            Assert.False(found);
            Assert.Equal("ProgramLink", LinkUtils.LoadAssembly(Path.Combine(bin, "ProgramLink.exe"), ref found).GetName().Name);
            Assert.True(found);

            // A unique temp directory holds a copy of dbk_link.exe under another file name. The
            // assembly name checked later comes from its metadata, so it reads "dbk_link" and not
            // "OnPath".
            string dir = Path.Combine(Path.GetTempPath(), "onpath_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.Copy(Path.Combine(bin, "dbk_link.exe"), Path.Combine(dir, "OnPath.dll"));
            string path = Environment.GetEnvironmentVariable("PATH");
            try
            {
                // A missing directory comes first on PATH, so the search must skip it and still
                // find the file in the second entry.
                Environment.SetEnvironmentVariable("PATH", "/nonexistent" + Path.PathSeparator + dir + Path.PathSeparator + path);
                found = false;
                Assert.Equal("dbk_link", LinkUtils.LoadAssembly("OnPath.dll", ref found).GetName().Name);
                Assert.True(found);
                found = false;
                // An unknown file gives null and leaves found false, not an exception.
                Assert.Null(LinkUtils.LoadAssembly("NoSuchAssembly.dll", ref found));
                Assert.False(found);
            }
            finally
            {
                // PATH is restored in finally so a failed assertion does not leak the changed
                // search path into other tests.
                Environment.SetEnvironmentVariable("PATH", path);
            }
            Assert.Null(LinkUtils.SplitPaths(null));
        }

        [Fact]
        public unsafe void CStringHelpersCopyAndFindTheEnd()
        {
            sbyte* a = stackalloc sbyte[16], b = stackalloc sbyte[16];
            LinkUtils.strcpy(a, "abc");
            // stpcpy returns the address of the NUL it wrote. "de" copied at a+3 ends at a+5,
            // after "abcde".
            Assert.Equal(5, LinkUtils.stpcpy(a + 3, "de") - a);
            // strend scans to the NUL, the same 5 bytes from the start.
            Assert.Equal(5, LinkUtils.strend(a) - a);
            LinkUtils.strcpy(b, a);
            Assert.Equal("abcde", new string(b));
            // Copying from a C string also returns the end pointer, and the next assertion checks
            // the terminator at b[5].
            Assert.Equal(5, LinkUtils.stpcpy(b, a) - b);
            Assert.Equal(0, b[5]);
        }

        [Fact]
        public void CompilerServerGivesItsVersionAndSearchesTheLibrariesAdded()
        {
            var server = new CompilerServer();
            Assert.Equal(1010, server.GetVersion());
            int flags = -1, len = 0;
            // Before any library is added, the VSHelper type is unknown and flags is set to 0.
            server.ValidateType(At(0, "Quabeto.Fortran.VSHelper.NamespaceInfo"), ref flags, ref len);
            Assert.Equal(0, flags);
            Assert.Equal(1, server.AddLibrary(Path.Combine(bin, "Quabeto.Fortran.VSHelper.dll")));
            // At(0) with no string reuses the name still at offset 0. Once the library is added,
            // the same query finds the type.
            server.ValidateType(At(0), ref flags, ref len);
            Assert.Equal(1, flags);
            // AddLibrary reports 1 for a loaded library and 0 when the file cannot be loaded.
            Assert.Equal(0, server.AddLibrary("NoSuchLibrary.dll"));
        }

        [Theory]
        [InlineData("GetMethod", "compiler_test.TestClass", "tcf1", 0, 0, "-System.Void tcf1(System.String, System.Int32)")]
        [InlineData("GetMethod", "compiler_test.TestClass", "tcf0", 0, 0, "+System.Int32 tcf0()")]
        [InlineData("GetMethod", "compiler_test.TestClass", "MyTestSubroutine", 0, 0,
            "-System.Void MyTestSubroutine(System.Int32)|-System.Void MyTestSubroutine(System.Object)")]
        [InlineData("GetMethod", "compiler_test.TestClass", "nosuch", 0, 0, "")]
        [InlineData("GetMethod", "no.such.Type", "tcf1", 0, 0, "")]
        [InlineData("GetConstructors", "compiler_test.TestClass", "", 0, 0,
            "-Constructor .ctor(System.Int32, System.Int32, System.String)|-Constructor .ctor()")]
        [InlineData("GetMember", "compiler_test.TestClass", "V1", 0, 5, "v1|System.Int32 v1")]
        [InlineData("GetMember", "compiler_test.TestClass", "V1", 1, 0, "")]
        [InlineData("GetMember", "compiler_test.TestClass1", "key_value", 1, 1 | 8 | 32, "key_value|System.Int32 key_value")]
        [InlineData("GetStaticMember", "compiler_test.TestClass", "q1", 0, 1, "System.Int32 q1")]
        [InlineData("GetStaticMember", "System.Environment", "ExitCode", 0, 1 | 8, "System.Int32 ExitCode")]
        [InlineData("GetStaticMember", "System.DateTime", "Now", 0, 1 | 8 | 32, "System.DateTime Now")]
        [InlineData("GetStaticMember", "compiler_test.TestClass", "v1", 0, 0, "")]
        public void CompilerServerWritesWhatItFindsIntoTheHostsBuffer(string call, string type, string member, int flags, int expected_flags, string expected)
        {
            var server = new CompilerServer();
            // The first 256 output bytes are cleared so Entries stops right after what this call
            // wrote.
            Marshal.Copy(new byte[256], 0, low + BUFFER, 256);
            // The type name goes to offset 0 and the member name to 0x100. The buffer address
            // carries no string.
            int t = At(0, type), m = At(0x100, member), buffer = At(BUFFER);
            if (call == "GetMethod") server.GetMethod(t, m, buffer);
            else if (call == "GetConstructors") server.GetConstructors(t, buffer, ref flags);
            else if (call == "GetMember") server.GetMember(t, m, buffer, ref flags);
            else server.GetStaticMember(t, m, buffer, ref flags);
            Assert.Equal(expected, Entries());
            // flags goes in as the case's input and comes back with bits set by the server.
            // GetMethod has no flags argument, so those cases expect the input 0 back.
            Assert.Equal(expected_flags, flags);
        }

        // value -1: left as it was
        [Theory]
        [InlineData("ValidateType", "compiler_test.TestStruct", "", 1 | 8, 16)]
        [InlineData("ValidateType", "compiler_test.TestClass", "", 1, 4)]
        [InlineData("ValidateType", "System.Reflection.FieldAttributes", "", 1 | 2 | 8, 4)]
        [InlineData("ValidateType", "System.ObsoleteAttribute", "", 1 | 4, 4)]
        [InlineData("ValidateType", "no.such.Type", "", 0, -1)]
        [InlineData("ValidateTypeConversion", "compiler_test.TestClass", "System.Object", 1, -1)]
        [InlineData("ValidateTypeConversion", "System.Object", "compiler_test.TestClass", 0, -1)]
        [InlineData("ValidateTypeConversion", "no.such.Type", "System.Object", 0, -1)]
        [InlineData("GetEnum", "System.Reflection.FieldAttributes.Static", "", 1, 16)]
        [InlineData("GetEnum", "System.Reflection.FieldAttributes.Nope", "", 0, -1)]
        [InlineData("GetEnum", "Quabeto.Fortran.Logical1.TRUE", "", 1, 1)]   // enums on byte and long
        [InlineData("GetEnum", "Quabeto.Fortran.Logical4.TRUE", "", 1, 1)]
        [InlineData("GetEnum", "FieldAttributes", "", 0, -1)]
        public void CompilerServerValidatesTypesConversionsAndEnums(string call, string name, string other, int expected_flags, int expected_value)
        {
            var server = new CompilerServer();
            // flags and value start at -1 so a case can tell a field left unwritten from one set
            // to 0.
            int flags = -1, value = -1, n = At(0, name), o = At(0x100, other);
            if (call == "ValidateType") server.ValidateType(n, ref flags, ref value);
            else if (call == "ValidateTypeConversion") server.ValidateTypeConversion(n, o, ref flags);
            else server.GetEnum(n, ref flags, ref value);
            Assert.Equal(expected_flags, flags);
            Assert.Equal(expected_value, value);
        }

        // The debugger's part: it knows the assembly of each class it names (registered for each test).
        static Assembly Resolve(object sender, ResolveEventArgs e) =>
            typeof(TestClass).Assembly.GetType(new AssemblyName(e.Name).Name) != null ? typeof(TestClass).Assembly : null;

        /// <summary>
        /// Counts the loaded assemblies named Ftn95Dbg. It shows whether a lookup generated a new
        /// helper assembly.
        /// </summary>
        static int Helpers => AppDomain.CurrentDomain.GetAssemblies().Count(a => a.GetName().Name == "Ftn95Dbg");

        [Fact]
        public unsafe void DebugHelperGivesTheLow32BitsOfStaticFieldAddresses()
        {
            // GetPid must report this test process's own id.
            Assert.Equal(System.Diagnostics.Process.GetCurrentProcess().Id, DebugHelper.GetPid());
            int address;
            // The address of the static q1 is taken through fixed and cut to its low 32 bits
            // unchecked, the form DebugHelper returns.
            fixed (int* p = &TestClass.q1) address = unchecked((int)(long)p);
            Assert.Equal(address, DebugHelper.LookupStaticAddress("compiler_test.TestClass.q1"));
            int helpers = Helpers;
            Assert.Equal(address, DebugHelper.LookupStaticAddress("compiler_test.TestClass.q1"));
            Assert.Equal(helpers, Helpers);   // from the cache: no new helper assembly
            // A name with the assembly after a comma resolves to the same field.
            Assert.Equal(address, DebugHelper.LookupStaticAddress("compiler_test.TestClass.q1,ftn95lib"));
            // The list reads as the count, a colon, "{name}=" with the address in upper-case hex,
            // and two NULs at the end.
            Assert.Equal("1:{q1}=" + address.ToString("X") + "\0\0", DebugHelper.ReturnStaticAddresses("compiler_test.TestClass"));
            Assert.Equal("0:\0\0", DebugHelper.ReturnStaticAddresses("Quabeto.Fortran.Logical"));   // constants have no address
        }

        [Theory]
        [InlineData("TestClass", -1, null)]
        [InlineData("no.such.Class.x", -2, "-2")]
        [InlineData("compiler_test.TestClass.nosuch", -3, null)]
        [InlineData("FTN95.Clib.x", -4, "-4")]   // an internal class
        public void DebugHelperErrorCodes(string name, int expected, string expected_list)
        {
            // The codes run from -1 for a name with no class part, to -2 for an unknown class, -3
            // for an unknown member and -4 for an internal class.
            Assert.Equal(expected, DebugHelper.LookupStaticAddress(name));
            // The class part of the name is everything before its last dot. For the -2 and -4
            // cases the list form returns the code as text.
            if (expected_list != null) Assert.Equal(expected_list, DebugHelper.ReturnStaticAddresses(name.Substring(0, name.LastIndexOf('.'))));
        }

        [Fact]
        public void LinkedProgramUsesTheInteropTestClasses()
        {
            // 0x25 is the CIL dup opcode. It keeps the new object on the stack for a second use.
            const short dup = 0x25;
            // The program builds TestClass(5, 6, "hi") and calls tcf0 on it. It calls
            // MyTestFunction with 2 and 3, stores 9 into v1 and reads it back, then reads
            // deeper.key_value. It prints each result.
            byte[] main = Main(R(61, 40, "compiler_test.TestClass"), R(61, 41, "compiler_test.TestClass1"),
                R(4, ldc_i4, 5), R(4, ldc_i4, 6), R(38, 2, Encoding.ASCII.GetBytes("hi")),
                R(53, (byte)1, "compiler_test.TestClass", "ctor(System.Int32,System.Int32,System.String)"),
                R(6, dup), R(53, (byte)0, "compiler_test.TestClass", "tcf0()"), WriteLine("System.Int32"),
                R(4, ldc_i4, 2), R(4, ldc_i4, 3), R(81, (byte)0, "compiler_test.TestClass", "MyTestFunction", 0, 2, INT, INT),
                WriteLine("System.Int32"),
                R(6, dup), R(4, ldc_i4, 9), R(73, (byte)MsilFieldAccess.STFLD, 40, "v1"),
                R(6, dup), R(73, (byte)MsilFieldAccess.LDFLD, 40, "v1"), WriteLine("System.Int32"),
                R(73, (byte)MsilFieldAccess.LDFLD, 40, "deeper"), R(73, (byte)MsilFieldAccess.LDFLD, 41, "key_value"),
                WriteLine("System.Int32"));
            // Each output line matches a step in order: the constructor's text, tcf0's text and
            // its result 42, MyTestFunction's text and result 5, then v1 as 9 and key_value as 17.
            Assert.Equal("TestClass constructor (5,6,hi)\nCalled tcf0\n42\nTest function: value is Version 1\n5\n9\n17\n",
                LinkAndRun(new[] { main }, "f0.dbk", 0).Item1);
        }
    }
}
