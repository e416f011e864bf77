/*
 * Calls the C runtime routines of RTLibrary1 directly from unsafe code. They cover number
 * formatting and parsing, string comparison, copying and searching, case conversion,
 * integer-to-text, stdio streams and the building of C main arguments. Strings go in as
 * NUL-terminated ASCII, either as pinned byte arrays or as 64-byte blocks from RTLibrary1.malloc
 * that each test gives back through Take. StreamErrorsAndPuts temporarily replaces stdout's stream
 * in RTLibrary1.all_fs and restores it in a finally block, so later tests still write to the real
 * console.
 */
using System;
using System.IO;
using System.Text;
using Quabeto.Fortran;
using Xunit;

namespace Quabeto.Tests
{
    public unsafe class CLibraryTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so the C I/O state is set up afresh before
        /// each one.
        /// </summary>
        public CLibraryTests()
        {
            RTLibrary1.__init_c_io();   // the case tables and streams, as InitLibrary sets them up
        }

        // The C string s in memory of its own (freed by the caller with RTLibrary1.free), room for 64 bytes.
        static sbyte* C(string s)
        {
            // 64 bytes is enough for every string used here, including the 11 characters that
            // StringCopies grows its destination to.
            sbyte* p = (sbyte*)RTLibrary1.malloc(64);
            RTLibrary1.CopyStringToCharArray(s, p, 64);
            return p;
        }

        static string Take(sbyte* p)
        {
            // The text is copied out before the block is freed. Some callers discard the result
            // and use Take only to free the block.
            string s = new string(p);
            RTLibrary1.free(p);
            return s;
        }

        static string Sprintf(string format, params object[] args)
        {
            // A 256-byte stack buffer is far more than any format in these tests produces.
            sbyte* buffer = stackalloc sbyte[256];
            // The format gets an explicit NUL because sprintf reads it as a C string. The array is
            // pinned so that the pointer stays valid for the call.
            fixed (byte* f = Encoding.ASCII.GetBytes(format + "\0"))
            {
                int n = RTLibrary1.sprintf(buffer, (sbyte*)f, args);
                string s = new string(buffer);
                // sprintf's return value must equal the number of characters it wrote, not
                // counting the terminator.
                Assert.Equal(s.Length, n);
                return s;
            }
        }

        [Fact]
        public void SprintfFormatsAMixOfConversions()
        {
            // %-5s pads "ab" on the right to 5 columns. %5.2f rounds 3.14159 to " 3.14". %e gives
            // six decimals, so 1500 becomes "1.500000e+03". %x prints 255 as "ff", and %% yields
            // one '%'.
            Assert.Equal("n=-42|ab   | 3.14|1.500000e+03|ff|100%",
                Sprintf("n=%d|%-5s|%5.2f|%e|%x|100%%", -42, "ab", 3.14159, 1500.0, 255));
        }

        /// <summary>
        /// %g uses fixed notation while the exponent lies from -4 up to the precision minus one (6
        /// by default). So 0.0001234567 stays fixed with six significant digits, and 1234567
        /// (exponent 6) switches to e-notation. Trailing zeros are dropped, so 100.0 prints as
        /// "100". For %d the precision sets the minimum number of digits: -7 with %.4d becomes
        /// "-0007". %x shows -1 as its 32-bit pattern.
        /// </summary>
        [Theory]
        [InlineData("%g", 0.0001234567, "0.000123457")]
        [InlineData("%g", 1234567.0, "1.23457e+06")]
        [InlineData("%G", 1e-5, "1E-05")]
        [InlineData("%g", 100.0, "100")]
        [InlineData("%.3e", -0.0123456, "-1.235e-02")]
        [InlineData("%+08.2f", 3.14159, "+0003.14")]
        [InlineData("%05d", -42, "-0042")]
        [InlineData("%.4d", -7, "-0007")]
        [InlineData("%x", -1, "ffffffff")]
        public void SprintfNumberRules(string format, object value, string expected)
        {
            Assert.Equal(expected, Sprintf(format, value));
        }

        /// <summary>
        /// The last value is how many characters strtol consumed, measured from the end pointer.
        /// With radix 0 the prefix picks the base: "0x1F" is hex (31) and "017" is octal (15). In
        /// radix 36, "zz" is 35*36+35 = 1295. An overflowing value is clamped to int.MaxValue yet
        /// still consumes all 11 digits. " +x" has no digits, so the end pointer comes back at the
        /// start (0 consumed).
        /// </summary>
        [Theory]
        [InlineData("  -123xyz", 10, -123, 6)]
        [InlineData("+0x1F", 0, 31, 5)]
        [InlineData("0x1f", 16, 31, 4)]
        [InlineData("017", 0, 15, 3)]
        [InlineData("zz", 36, 1295, 2)]
        [InlineData("99999999999", 10, int.MaxValue, 11)]
        [InlineData(" +x", 10, 0, 0)]
        public void StrtolRules(string text, int radix, int expected, int consumed)
        {
            fixed (byte* p = Encoding.ASCII.GetBytes(text + "\0"))
            {
                sbyte* end;
                Assert.Equal(expected, RTLibrary1.strtol((sbyte*)p, &end, radix));
                Assert.Equal(consumed, (int)(end - (sbyte*)p));
                // atoi is always base 10, so it is compared only in the radix-10 cases. This
                // includes the overflow case, where it must clamp the same way.
                if (radix == 10)
                    Assert.Equal(expected, RTLibrary1.atoi((sbyte*)p));
            }
        }

        /// <summary>
        /// ".25e" consumes only 3 characters because an 'e' without digits is not part of the
        /// number. "1e999" overflows to infinity after consuming all 5. "-." has no digits, so
        /// nothing is consumed and 0 is returned. atof must agree with strtod on every case.
        /// </summary>
        [Theory]
        [InlineData(" -1.5e3x", -1500.0, 7)]
        [InlineData(".25e", 0.25, 3)]
        [InlineData("1e999", double.PositiveInfinity, 5)]
        [InlineData("-.", 0.0, 0)]
        public void StrtodRules(string text, double expected, int consumed)
        {
            fixed (byte* p = Encoding.ASCII.GetBytes(text + "\0"))
            {
                sbyte* end;
                Assert.Equal(expected, RTLibrary1.strtod((sbyte*)p, &end));
                Assert.Equal(consumed, (int)(end - (sbyte*)p));
                Assert.Equal(expected, RTLibrary1.atof((sbyte*)p));
            }
        }
    
        /// <summary>
        /// The expected results are exactly -1, 0 or 1. "ab" against "abc" compares the terminator
        /// with 'c', yet still gives -1. The case-insensitive routines reverse the byte order:
        /// strcmpi("a", "B") is -1 although 'a' (97) &gt; 'B' (66), and strcmpl("Zeta", "alpha") is
        /// 1 although 'Z' (90) &lt; 'a' (97). strncmp with n = 3 ignores the differing fourth
        /// character.
        /// </summary>
        [Theory]
        [InlineData("strcmp", "abc", "abd", 0, -1)]
        [InlineData("strcmp", "abd", "abc", 0, 1)]
        [InlineData("strcmp", "ab", "abc", 0, -1)]
        [InlineData("strcmp", "abc", "abc", 0, 0)]
        [InlineData("strncmp", "abcX", "abcY", 3, 0)]
        [InlineData("strncmp", "abcX", "abcY", 4, -1)]
        [InlineData("stricmp", "HeLLo", "hello", 0, 0)]
        [InlineData("strcmpi", "a", "B", 0, -1)]
        [InlineData("strcmpl", "Zeta", "alpha", 0, 1)]
        public void StringComparisons(string routine, string a, string b, int n, int expected)
        {
            sbyte* s1 = C(a), s2 = C(b);
            int r = routine == "strcmp" ? RTLibrary1.strcmp(s1, s2) : routine == "strncmp" ? RTLibrary1.strncmp(s1, s2, (uint)n)
                : routine == "stricmp" ? RTLibrary1.stricmp(s1, s2) : routine == "strcmpi" ? RTLibrary1.strcmpi(s1, s2) : RTLibrary1.strcmpl(s1, s2);
            // Both strings are freed before the assertion, so a failing case does not leak them.
            Take(s1);
            Take(s2);
            Assert.Equal(expected, r);
        }

        [Fact]
        public void StringCopies()
        {
            // d starts as ten 'x' characters. strcpy gives "abc". stpcpy at d+3 returns the
            // address of the new terminator, d+6. strcat and then strncat with n = 2 grow d to
            // "abcabcabcab".
            sbyte* d = C("xxxxxxxxxx"), s = C("abc");
            Assert.True(RTLibrary1.strcpy(d, s) == d);
            Assert.True(RTLibrary1.stpcpy(d + 3, s) == d + 6);
            Assert.True(RTLibrary1.strcat(d, s) == d);
            Assert.Equal("abcabcabc", new string(d));
            RTLibrary1.strncat(d, s, 2);
            Assert.Equal("abcabcabcab", new string(d));
            d[7] = (sbyte)'#';
            // When n is not more than the source length, strncpy copies exactly n characters and
            // writes no terminator. The rest of d, including the '#' placed at index 7, therefore
            // survives.
            RTLibrary1.strncpy(d, s, 2);
            Assert.Equal("abcabca#cab", new string(d));
            // With n = 6 and a 3-character source, strncpy pads the remainder with NULs up to n.
            // Bytes 3-5 become 0, while indexes 6 and 7 keep 'a' and '#'.
            Assert.True(RTLibrary1.strncpy(d, s, 6) == d);
            Assert.Equal(new sbyte[] { 97, 98, 99, 0, 0, 0, (sbyte)'a', (sbyte)'#' }, new[] { d[0], d[1], d[2], d[3], d[4], d[5], d[6], d[7] });
            Take(s);
            Take(d);
        }

        [Fact]
        public void StringSearches()
        {
            sbyte* s = C("a,b,,c");
            Assert.Equal(6u, RTLibrary1.strlen(s));
            Assert.True(RTLibrary1.strend(s) == s + 6);
            // In "a,b,,c" the commas are at indexes 1, 3 and 4, so strchr finds the first at s+1
            // and strrchr the last at s+4. index and rindex are checked to search the same way.
            Assert.True(RTLibrary1.strchr(s, ',') == s + 1);
            Assert.True(RTLibrary1.index(s, 'c') == s + 5);
            Assert.True(RTLibrary1.strchr(s, 'z') == null);
            Assert.True(RTLibrary1.strrchr(s, ',') == s + 4);
            Assert.True(RTLibrary1.rindex(s, 'a') == s);
            Assert.True(RTLibrary1.strrchr(s, 'z') == null);
            sbyte* set = C("ba,");
            // Every character of "a,b,," belongs to the set "ba,", and 'c' stops the span at 5.
            // set+3 points at the set's terminator, so the accept set is empty and the span is 0.
            Assert.Equal(5u, RTLibrary1.strspn(s, set));
            Assert.Equal(0u, RTLibrary1.strspn(s, set + 2 + 1));
            Take(set);
            Take(s);
        }

        [Fact]
        public void CaseAndDuplicates()
        {
            sbyte* s = C("Mixed Case 1");
            // strlwr and strupr change s in place and return it. So the strdup that follows copies
            // the upper-case text, at a different address.
            Assert.Equal("mixed case 1", new string(RTLibrary1.strlwr(s)));
            Assert.Equal("MIXED CASE 1", new string(RTLibrary1.strupr(s)));
            sbyte* d = RTLibrary1.strdup(s);
            Assert.True(d != s);
            Assert.Equal("MIXED CASE 1", Take(d));
            Take(s);
            Assert.Equal((sbyte)'Q', RTLibrary1.toupper((sbyte)'q'));
            Assert.Equal((sbyte)'7', RTLibrary1.toupper((sbyte)'7'));
            Assert.Equal((sbyte)'q', RTLibrary1.tolower((sbyte)'Q'));
            // '[' (91) comes right after 'Z', so it checks that tolower changes only letters.
            Assert.Equal((sbyte)'[', RTLibrary1.tolower((sbyte)'['));
        }

        /// <summary>
        /// utoa and u64toa write letter digits in upper case. i64toa writes a minus sign in radix
        /// 10, but in radix 16 shows -1 as the 64-bit pattern FFFFFFFFFFFFFFFF. The 80-byte buffer
        /// holds the longest case, 64 binary digits plus a terminator. Each routine must return the
        /// buffer it was given.
        /// </summary>
        [Theory]
        [InlineData("utoa", 4294967295UL, 10, "4294967295")]
        [InlineData("utoa", 4294967295UL, 16, "FFFFFFFF")]
        [InlineData("utoa", 5UL, 2, "101")]
        [InlineData("i64toa", unchecked((ulong)-42L), 10, "-42")]
        [InlineData("i64toa", unchecked((ulong)-1L), 16, "FFFFFFFFFFFFFFFF")]
        [InlineData("u64toa", 18446744073709551615UL, 10, "18446744073709551615")]
        [InlineData("u64toa", 255UL, 8, "377")]
        public void IntegersToText(string routine, ulong value, int radix, string expected)
        {
            sbyte* buffer = stackalloc sbyte[80];
            sbyte* r = routine == "utoa" ? RTLibrary1.utoa((uint)value, buffer, radix)
                : routine == "i64toa" ? RTLibrary1.i64toa((long)value, buffer, radix) : RTLibrary1.u64toa(value, buffer, radix);
            Assert.Equal(expected, new string(buffer));
            Assert.True(r == buffer);
        }

        [Fact]
        public void AtolReadsALong()
        {
            // The leading space is skipped and '!' ends the number. The most negative int must
            // come back without overflow.
            sbyte* s = C(" -2147483648!");
            Assert.Equal(int.MinValue, RTLibrary1.atol(s));
            Take(s);
        }

        /// <summary>
        /// Writes text with fputs and then its first 2 bytes with fwrite, closes the stream, and
        /// reads the file back through .NET. For "abc" this adds "abcab".
        /// </summary>
        static string File(string path, string mode, string text)
        {
            sbyte* name = C(path), m = C(mode), t = C(text);
            _file* f = RTLibrary1.fopen(name, m);
            Assert.True(f != null);
            Assert.Equal(0, RTLibrary1.fputs(t, f));
            Assert.Equal(2u, RTLibrary1.fwrite(t, 1, 2, f));
            Assert.Equal(0, RTLibrary1.fclose(f));
            Take(name);
            Take(m);
            Take(t);
            return System.IO.File.ReadAllText(path);
        }

        [Fact]
        public void FopenModesWriteAndReadBack()
        {
            string path = Path.GetTempFileName();
            try
            {
                // "w" truncates and writes "abcab". "ab" appends "xyxy". "r+" writes from the
                // start, overwriting "abca" with "QRQR". "a+" appends "abab". "w+" truncates
                // again, leaving "zzzz". Opening a missing file with "r" gives null.
                Assert.Equal("abcab", File(path, "w", "abc"));
                Assert.Equal("abcabxyxy", File(path, "ab", "xy"));
                Assert.Equal("QRQRbxyxy", File(path, "r+", "QR"));
                Assert.Equal("QRQRbxyxyabab", File(path, "a+", "ab"));
                Assert.Equal("zzzz", File(path, "w+", "zz"));
                sbyte* name = C(path + ".missing"), r = C("r");
                Assert.True(RTLibrary1.fopen(name, r) == null);
                Take(name);
                Take(r);
            }
            finally
            {
                System.IO.File.Delete(path);
            }
        }

        [Fact]
        public void StreamErrorsAndPuts()
        {
            string path = Path.GetTempFileName();
            sbyte* name = C(path), r = C("r"), s = C("hi");
            // Path.GetTempFileName creates the file empty, so opening it with "r" succeeds.
            _file* f = RTLibrary1.fopen(name, r);
            Assert.Equal(0, RTLibrary1.feof(f));
            Assert.Equal(0, RTLibrary1.ferror(f));
            // The stream is read-only, so fputs fails with -1 and sets the error indicator;
            // clearerr resets it.
            Assert.Equal(-1, RTLibrary1.fputs(s, f));
            Assert.Equal(1, RTLibrary1.ferror(f));
            RTLibrary1.clearerr(f);
            Assert.Equal(0, RTLibrary1.ferror(f));
            Assert.Equal("369: Function unimplemented in /CLR mode", Assert.Throws<RuntimeException>(() => RTLibrary1.ungetc('x', f)).Message);
            RTLibrary1.fclose(f);
            // Each stream routine checks for a null FILE* and raises the same RuntimeException
            // instead of dereferencing it.
            foreach (Action bad in new Action[] { () => RTLibrary1.feof(null), () => RTLibrary1.ferror(null), () => RTLibrary1.clearerr(null), () => RTLibrary1.fclose(null) })
                Assert.Equal("343: Invalid stream pointer (FILE*=NULL)", Assert.Throws<RuntimeException>(bad).Message);

            // puts writes to stdout, whose stream __init_c_io put in slot 1 (stdin's is 0): the file, for the test
            FileStream console = RTLibrary1.all_fs[1];
            // FileMode.Create truncates the temp file, which now takes puts' output in place of
            // the console.
            RTLibrary1.all_fs[1] = new FileStream(path, FileMode.Create);
            try
            {
                Assert.Equal(0, RTLibrary1.puts(s));
            }
            finally
            {
                RTLibrary1.all_fs[1].Close();
                // Restoring the saved stream in finally keeps stdout usable for later tests even
                // if puts throws.
                RTLibrary1.all_fs[1] = console;
            }
            // puts appends a newline to its string.
            Assert.Equal("hi\n", System.IO.File.ReadAllText(path));
            System.IO.File.Delete(path);
            Take(name);
            Take(r);
            Take(s);
        }

        [Fact]
        public void MainArgumentsForACProgram()
        {
            int ac = 0;
            byte** av = null;
            // __build_main_args puts the executable's path in front as av[0], so two arguments
            // give ac = 3. The array ends with a null pointer at av[ac].
            CLibrary.__build_main_args(new[] { "-x", "file.txt" }, ref ac, ref av);
            Assert.Equal(3, ac);
            Assert.Equal(System.Windows.Forms.Application.ExecutablePath, new string((sbyte*)av[0]));
            Assert.Equal("-x", new string((sbyte*)av[1]));
            Assert.Equal("file.txt", new string((sbyte*)av[2]));
            Assert.True(av[3] == null);
            sbyte* buffer = stackalloc sbyte[4];
            // StringToCharArray keeps at most size-1 characters and then terminates. With a 4-byte
            // buffer, "abcdef" becomes "abc".
            CLibrary.StringToCharArray("abcdef", buffer, 4);
            Assert.Equal("abc", new string(buffer));
        }
    }
}
