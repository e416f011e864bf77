/*
 * Calls the runtime intrinsics with the argument shapes compiled code uses. CHARACTER operands are
 * raw native bytes with separate int or long lengths, and many numbers are passed by pointer. Most
 * theories run the int-length and long-length overloads on the same inputs and expect the same
 * result. N leaves a '#' byte after each variable so overruns show up in S. Some tests link and
 * run small programs through the linker helpers, and those programs print what the intrinsics
 * return. The random-number tests share the generator's state.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Quabeto.Fortran;
using Xunit;
using static Quabeto.Tests.LinkerTests;

namespace Quabeto.Tests
{
    // The intrinsics as compiled code calls them: CHARACTER data in native memory with hidden lengths,
    // numbers by value or by address.
    public unsafe class IntrinsicTests
    {
        // a CHARACTER variable in native memory (one spare byte after it, '#', to see overruns)
        static byte* N(string s)
        {
            // One extra byte holds the sentinel. No NUL is written, because the routines under
            // test work from explicit lengths.
            byte* p = (byte*)Marshal.AllocHGlobal(s.Length + 1);
            for (int i = 0; i < s.Length; i++) p[i] = (byte)s[i];
            p[s.Length] = (byte)'#';
            return p;
        }

        /// <summary>
        /// Reads exactly len bytes. Asking for one byte more than a variable's length exposes the
        /// '#' sentinel.
        /// </summary>
        static string S(byte* p, int len) => new string((sbyte*)p, 0, len);

        /// <summary>
        /// Runtime errors are identified by the number before the colon at the start of the
        /// exception message.
        /// </summary>
        static void Fails(string number, Action a) => Assert.StartsWith(number + ":", Assert.ThrowsAny<RuntimeException>(a).Message);

        [Theory]
        [InlineData("ab", "cde", 8, 1, "abcde   ")]
        [InlineData("ab", "cde", 8, 0, "abcde...")]
        [InlineData("ab", "cde", 4, 1, "abcd....")]
        [InlineData("ab", null, 8, 1, "ab      ")]
        public void ConcatCopiesAndPads(string a, string b, int d_len, int pad, string expected)
        {
            foreach (bool wide in new[] { false, true })
            {
                // A fresh eight-dot destination for each overload lets pad 0 leave the unwritten
                // dots visible.
                byte* d = N("........");
                // A null second operand with length 0 concatenates one string only. With d_len 4
                // the result is cut to "abcd" and the bytes after it keep their dots.
                if (wide) RTLibrary.Concat(d, (long)d_len, N(a), a.Length, b == null ? null : N(b), b == null ? 0 : b.Length, pad);
                else RTLibrary.Concat(d, d_len, N(a), a.Length, b == null ? null : N(b), b == null ? 0 : b.Length, pad);
                Assert.Equal(expected, S(d, 8));
            }
        }

        [Fact]
        public void ConcatChainsWithANullDestination()
        {
            // a // b // c // d: the first call fills the start, the next ones go on where it stopped
            byte* d = N("..........");
            // Pad 0 writes "abc" and leaves the rest.
            RTLibrary.Concat(d, 10, N("ab"), 2, N("c"), 1, 0);
            // The null destination continues at byte 3 of the same 10-byte variable. Pad 1 then
            // blank-fills to that length, and the sentinel at byte 10 survives.
            RTLibrary.Concat(null, 0, N("de"), 2, N("f"), 1, 1);
            Assert.Equal("abcdef    #", S(d, 11));
        }

        [Theory]
        [InlineData(0, 2, 5, 5, "ababcdeh")]   // overlapping, source first
        [InlineData(2, 0, 5, 5, "cdefgfgh")]   // overlapping, destination first
        [InlineData(0, 4, 2, 4, "abcdab  ")]   // padded with blanks
        public void CopyCharacterCopiesOverlappingAndPads(int from, int to, int src_len, int dest_len, string expected)
        {
            byte* p = N("abcdefgh");
            // These behave like memmove. Copying 0..4 onto 2..6 gives "ab"+"abcde"+"h". Copying
            // 2..6 onto 0..4 gives "cdefg"+"fgh". A 2-byte source into 4 bytes at offset 4 gives
            // "ab  ".
            RTLibrary.CopyCharacter(p + from, p + to, src_len, dest_len);
            Assert.Equal(expected, S(p, 8));
            // The first call changed p, so the long overload gets a new copy.
            p = N("abcdefgh");
            RTLibrary.CopyCharacter(p + from, p + to, (long)src_len, (long)dest_len);
            Assert.Equal(expected, S(p, 8));
        }

        [Theory]
        [InlineData("  ab ", "ab   ", "   ab")]
        [InlineData("ab", "ab", "ab")]
        [InlineData("    ", "    ", "    ")]
        public void AdjustLAndAdjustR(string s, string left, string right)
        {
            // the string sits after other blanks, as in a larger variable: ADJUSTR must not look before it
            byte* src = N("xx  " + s) + 4, d = N(s);
            // d is a separate copy of s with its own sentinel. Both results must keep the length
            // and leave '#' untouched.
            RTLibrary.AdjustL((Character*)d, s.Length, (Character*)src, s.Length);
            Assert.Equal(left + "#", S(d, s.Length + 1));
            RTLibrary.AdjustR((Character*)d, s.Length, (Character*)src, s.Length);
            Assert.Equal(right + "#", S(d, s.Length + 1));
            RTLibrary.AdjustR((Character*)d, (long)s.Length, (Character*)src, (long)s.Length);
            Assert.Equal(right + "#", S(d, s.Length + 1));
        }

        [Theory]
        [InlineData("fortran", "rt", 0, 3, 1)]
        [InlineData("fortran", "rt", 1, 5, 7)]
        [InlineData("aabca", "ab", 0, 1, 4)]
        [InlineData("aabca", "ab", 1, 5, 4)]
        [InlineData("xyz", "ab", 0, 0, 1)]
        [InlineData("aab", "ab", 1, 3, 0)]
        public void ScanAndVerify(string s, string set, int back, int scan, int verify)
        {
            // back 0 searches from the left and 1 from the right, and both give 1-based positions.
            // For "fortran" and "rt", SCAN finds r at 3 from the left and r at 5 from the right.
            Assert.Equal(scan, RTLibrary.Scan(N(s), N(set), &back, s.Length, set.Length));
            Assert.Equal((long)scan, RTLibrary.Scan(N(s), N(set), &back, (long)s.Length, (long)set.Length));
            // VERIFY finds the first character not in the set, or 0 when every character is in it.
            // For "aabca" it finds 'c' at 4 both ways.
            Assert.Equal(verify, RTLibrary.Verify(N(s), N(set), &back, s.Length, set.Length));
            Assert.Equal((long)verify, RTLibrary.Verify(N(s), N(set), &back, (long)s.Length, (long)set.Length));
        }

        [Fact]
        public void LengRepeatMatchAndStringConversions()
        {
            // LENG ignores trailing blanks, so an all-blank variable gives 0.
            Assert.Equal(2, RTLibrary.Leng(N("ab  "), 4));
            Assert.Equal(0L, RTLibrary.Leng(N("   "), 3L));
            byte* d = N("........");
            int n = 3;
            // "ab" is repeated n = 3 times into 8 bytes and blank-padded. The return value is the
            // first byte written, 'a'.
            Assert.Equal((byte)'a', RTLibrary.Repeat(d, 8, N("ab"), &n, 2));
            Assert.Equal("ababab  #", S(d, 9));
            // Only the first n bytes are compared. "abc" and "abd" match on 2 bytes but not on 3.
            Assert.Equal(1, RTLibrary.Match(N("abc"), N("abd"), 2));
            Assert.Equal(0, RTLibrary.Match(N("abc"), N("abd"), 3));
            // "hi" is padded to the 4 given bytes, and bytes 4..7 keep the earlier "ab  ".
            RTLibrary.StringToCharacter("hi", d, 4);
            Assert.Equal("hi  ab  #", S(d, 9));
            RTLibrary.Str2Chr(d, "xyz");
            // CharacterToString takes all 4 bytes as they are, trailing blank included.
            Assert.Equal("xyz ", RTLibrary.CharacterToString(d, 4));
        }

        [Theory]
        [InlineData("abc", "abc  ", 0)]
        [InlineData("abc", "abd", -1)]
        [InlineData("abd", "abc", 1)]
        [InlineData("ab", "ab!", -1)]   // "ab" is "ab " against "ab!"
        [InlineData("ab", "ab\t", 1)]   // a blank is above a control character
        [InlineData("ab\t", "ab", -1)]
        public void CComparesTheShorterStringBlankPadded(string a, string b, int expected)
        {
            // The shorter operand compares as if blank-padded. "ab" against "ab!" compares ' '
            // with '!', so the result is -1. Against a tab, the blank is higher, so the result is
            // 1.
            Assert.Equal(expected, RTLibrary.c_comp(N(a), N(b), a.Length, b.Length));
            Assert.Equal(expected, RTLibrary.c_comp(N(a), N(b), (long)a.Length, (long)b.Length));
        }

        [Theory]
        [InlineData("hello", "l", 3, 4)]
        [InlineData("hello", "lo", 4, 4)]
        [InlineData("abab", "ab", 1, 3)]
        [InlineData("hello", "x", 0, 0)]
        [InlineData("ab", "abc", 0, 0)]
        [InlineData("abc", "", 1, 4)]
        public void IndexForwardsAndBack(string a, string b, int forward, int back)
        {
            Character* pa = (Character*)N(a), pb = (Character*)N(b);
            // A Logical3 of 0 searches forwards and 1 backwards. The result is the 1-based start
            // of the match, or 0.
            Logical3 f = 0, t = (Logical3)1;
            Assert.Equal(forward, RTLibrary1.SearchString(pa, pb, &f, a.Length, b.Length));
            // With an empty pattern the forward search gives 1 and the backward one gives length +
            // 1, 4 for "abc".
            Assert.Equal(back, RTLibrary1.SearchString(pa, pb, &t, a.Length, b.Length));
            // CharIndex, CharIndex2 and RTLIBRARYLEN are only checked with non-empty patterns.
            if (b.Length == 0) return;
            Assert.Equal(forward, RTLibrary1.CharIndex(pa, pb, a.Length, b.Length));
            Assert.Equal(forward, RTLibrary1.CharIndex2(pa, pb, a.Length, b.Length));
            Assert.Equal(a.Length, RTLibrary1.RTLIBRARYLEN(pa, a.Length));
        }

        [Theory]
        [InlineData("ant", 1)]
        [InlineData("cat", 3)]
        [InlineData("eel", 5)]
        [InlineData("bee  ", 2)]
        [InlineData("cow", 0)]
        [InlineData("zzz", 0)]
        public void SearchSortedListFindsTheItem(string item, int expected)
        {
            int n = 5, ires = -1;
            // The list is five 3-byte items in sorted order. ires gets the 1-based position or 0,
            // and starts at -1 to prove it was written. "bee  " matches item 2 despite its
            // trailing blanks.
            RTLibrary1.SearchSortedList((Character*)N(item), (Character*)N("antbeecatdogeel"), &n, &ires, item.Length, 3);
            Assert.Equal(expected, ires);
        }

        [Theory]
        [InlineData(7, 3, 1)]
        [InlineData(-7, 3, 2)]
        [InlineData(7, -3, -2)]
        [InlineData(-7, -3, -1)]
        [InlineData(6, -3, 0)]
        public void ModuloTakesTheSignOfTheDivisor(int a, int p, int expected)
        {
            // The result takes the divisor's sign. -7 modulo 3 is -7 - 3*floor(-7/3) = -7 + 9 = 2,
            // and 7 modulo -3 is 7 - (-3)(-3) = -2.
            Assert.Equal(expected, RTLibrary.Modulo16((short)a, (short)p));
            Assert.Equal(expected, RTLibrary.Modulo32(a, p));
            Assert.Equal(expected, RTLibrary.Modulo64(a, p));
            Assert.Equal(expected, RTLibrary.ModuloD(a, p));
            Assert.Equal(expected, RTLibrary.ModuloF(a, p));
            // The byte form is only checked on positive operands.
            if (a > 0 && p > 0) Assert.Equal(expected, RTLibrary.Modulo8((byte)a, (byte)p));
        }

        [Fact]
        public void ModuloByZeroIsARunTimeError()
        {
            // A zero divisor in the integer forms raises runtime error 217.
            Fails("217", () => RTLibrary.Modulo8(1, 0));
            Fails("217", () => RTLibrary.Modulo16(1, 0));
            Fails("217", () => RTLibrary.Modulo32(1, 0));
            Fails("217", () => RTLibrary.Modulo64(1, 0));
        }

        [Theory]
        [InlineData(2, 10, 1024)]
        [InlineData(-3, 3, -27)]
        [InlineData(-1, -3, -1)]
        [InlineData(1, -5, 1)]
        [InlineData(2, -1, 0)]
        [InlineData(5, 0, 1)]
        public void IntegerPowers(int i, int j, int expected)
        {
            // The integer forms follow integer division for negative powers. 2^-1 gives 0, 1^-5
            // gives 1 and (-1)^-3 gives -1. The real forms are compared with Math.Pow to 12
            // digits.
            Assert.Equal(expected, RTLibrary.i_to_the_power_i(i, j));
            Assert.Equal(expected, RTLibrary.i_to_the_power_i_CHECK(i, j));
            Assert.Equal(expected, RTLibrary.l_to_the_power_l(i, j));
            Assert.Equal(expected, RTLibrary.l_to_the_power_l_CHECK(i, j));
            Assert.Equal(Math.Pow(i, j), RTLibrary.d_to_the_power_i(i, j), 12);
            Assert.Equal(Math.Pow(i, j), RTLibrary.d_to_the_power_l(i, j), 12);
        }

        [Fact]
        public void PowerErrors()
        {
            // Without the check, 2^31 wraps to int.MinValue. The CHECK form reports error 2. 2^62
            // still fits a long, but 3^40, about 1.2e19, does not.
            Assert.Equal(int.MinValue, RTLibrary.i_to_the_power_i(2, 31));
            Assert.Equal(1L << 62, RTLibrary.l_to_the_power_l_CHECK(2, 62));
            Fails("2", () => RTLibrary.i_to_the_power_i_CHECK(2, 31));
            Fails("2", () => RTLibrary.l_to_the_power_l_CHECK(3, 40));
            // Zero to a power of 0 or below is error 21, for 0^0 as well.
            Fails("21", () => RTLibrary.i_to_the_power_i(0, -1));
            Fails("21", () => RTLibrary.l_to_the_power_l(0, 0));
            Fails("21", () => RTLibrary.d_to_the_power_i(0.0, -2));
            Fails("21", () => RTLibrary.d_to_the_power_l(0.0, 0));
        }

        [Theory]
        [InlineData(1L, 4L, 16L, 16L)]
        [InlineData(-16L, -2L, 0x3FFFFFFCL, 0x3FFFFFFFFFFFFFFCL)]
        [InlineData(1L, 32L, 0L, 1L << 32)]
        [InlineData(1L, -40L, 0L, 0L)]
        public void IshftIsALogicalShift(long val, long amt, long e32, long e64)
        {
            // The shift is logical. -16 (0xFFFFFFF0) shifted right 2 gives 0x3FFFFFFC, and a shift
            // of 32 clears an int but not a long.
            Assert.Equal((int)e32, RTLibrary.Ishft((int)val, (int)amt));
            Assert.Equal(e64, RTLibrary.Ishft(val, amt));
        }

        [Theory]
        [InlineData(0x000000F1L, 1, 4, 0x000000F2L)]
        [InlineData(0x000000F1L, -1, 4, 0x000000F8L)]
        [InlineData(0x000000F1L, 0, 4, 0x000000F1L)]
        [InlineData(0x000000F1L, 3, 0, 0x000000F1L)]
        [InlineData(0x80000000L, 1, 32, 0x00000001L)]
        [InlineData(0x00000001L, -1, 32, 0x80000000L)]
        public void IshftCRotatesTheLowBits(long i, int j, int k, long expected)
        {
            // Only the low k bits rotate. In 0xF1 the low nibble 0001 rotates left to 0010, giving
            // 0xF2, or right to 1000, giving 0xF8. The high bits stay, and k = 0 changes nothing.
            Assert.Equal((int)expected, RTLibrary.IshftC((int)i, j, k));
            Assert.Equal(expected, RTLibrary.IshftC(i, j, k));
            // the 64-bit forms, over the whole word
            long wide = k == 32 ? i | i << 32 : i, wide_expected = k == 32 ? expected | expected << 32 : expected;
            // For a width of 32, the pattern is copied into both halves so rotating all 64 bits
            // gives the same result in each half. For example 0x80000000_80000000 becomes
            // 0x00000001_00000001.
            int wide_k = k == 32 ? 64 : k;
            Assert.Equal(wide_expected, RTLibrary.IshftC(wide, j, wide_k));
            long jj = j;
            Assert.Equal(wide_expected, RTLibrary1.CircularShift(&wide, &jj, &wide_k));
            // CircularShift takes its arguments by pointer. With the 32-bit width on a long it
            // must match the narrow result.
            Assert.Equal(expected, RTLibrary1.CircularShift(&i, &jj, &k));
        }

        [Fact]
        public void BitsSignsKindsAndMasks()
        {
            // BitSet(0, 31) sets the sign bit, and BitComp flips bit 0 of 5 to give 4.
            Assert.Equal(int.MinValue, RTLibrary.BitSet(0, 31));
            Assert.Equal(-2, RTLibrary.BitReset(-1, 0));
            Assert.Equal(4, RTLibrary.BitComp(5, 0));
            Assert.Equal(long.MinValue, RTLibrary.BitSet64(0, 63));
            Assert.Equal(~(1L << 40), RTLibrary.BitReset64(-1, 40));
            Assert.Equal(5L | 1L << 33, RTLibrary.BitComp64(5, 33));
            Assert.Equal(-5, RTLibrary.isign(5, -1));
            // A zero second argument counts as positive, so the magnitude 5 comes back.
            Assert.Equal(5, RTLibrary.isign(-5, 0));
            Assert.Equal(-5L, RTLibrary.isign(-5L, -2L));
            int[] mask = { 1, 0, 1, 1 };
            fixed (int* m = mask)
            {
                // Masks are int arrays where nonzero is true. ALL over 1,0,1,1 is 0, the last two
                // alone give 1, and COUNT gives 3.
                Assert.Equal(0, RTLibrary.All(m, 4));
                Assert.Equal(1, RTLibrary.All(m + 2, 2L));
                Assert.Equal(1, RTLibrary.Any(m, 2));
                // m + 1 with length 1 holds only the 0.
                Assert.Equal(0, RTLibrary.Any(m + 1, 1L));
                Assert.Equal(3, RTLibrary.Count(m, 4));
                Assert.Equal(2, RTLibrary.Count(m + 1, 3L));
            }
        }

        [Theory]
        [InlineData(2, 1, 1)]
        [InlineData(4, 2, 2)]
        [InlineData(9, 3, 4)]
        [InlineData(18, 4, 8)]
        [InlineData(19, -1, -1)]
        public void SelectedIntKind(int precision, int kind, int kindA)
        {
            // Precisions 2, 4, 9 and 18 map to kinds 1..4 and to 1, 2, 4, 8 in the A form. A
            // precision of 19 is out of reach and gives -1 in both.
            Assert.Equal(kind, RTLibrary.SelectedIntKind(precision));
            Assert.Equal(kindA, RTLibrary.SelectedIntKindA(precision));
        }

        [Theory]
        [InlineData(6, 37, 1, 4)]
        [InlineData(7, 0, 2, 8)]
        [InlineData(0, 300, 2, 8)]
        [InlineData(16, 0, -1, -1)]
        [InlineData(0, 400, -2, -2)]
        [InlineData(16, 400, -3, -3)]
        public void SelectedRealKind(int precision, int range, int kind, int kindA)
        {
            // As in SELECTED_REAL_KIND, -1 means the precision is unavailable, -2 the range and -3
            // both.
            Assert.Equal(kind, RTLibrary.SelectedRealKind(precision, range));
            Assert.Equal(kindA, RTLibrary.SelectedRealKindA(precision, range));
        }

        [Fact]
        public void ComplexArithmeticAndBoxing()
        {
            Complex8 a = new Complex8(1, 2), b = new Complex8(3, -1), c = default(Complex8);
            Complex16 A = new Complex16(1, 2), B = new Complex16(3, -1), C = default(Complex16);
            // (1+2i)(3-i) = 3 - i + 6i + 2 = 5+5i.
            Assert.Equal("(5, 5)", RTLibrary.cmpy(ref a, ref b).ToString());
            Assert.Equal("(5, 5)", RTLibrary.dcmpy(ref A, ref B).ToString());
            // The product is written through the third reference, here a itself.
            RTLibrary.cmpy1(ref a, ref b, ref a);
            RTLibrary.dcmpy1(ref A, ref B, ref A);
            Assert.Equal("(5, 5)", a.ToString());
            Assert.Equal("[5;5]", A.ToString("[{0};{1}]"));
            // (5+5i)/(3-i) brings back 1+2i.
            Assert.Equal("(1, 2)", RTLibrary.cdiv(ref a, ref b).ToString(System.Globalization.CultureInfo.InvariantCulture));
            Assert.Equal("1 2", RTLibrary.dcdiv(ref A, ref B).ToString("{0} {1}", System.Globalization.CultureInfo.InvariantCulture));
            Assert.Equal(new[] { 1.5, -2.0 }, RTLibrary.unbox_complex16(RTLibrary.boxed_complex16(1.5, -2)));
            // arrays of COMPLEX*16 in native memory (its address, as compiled code holds it)
            double* data = (double*)Marshal.AllocHGlobal(12 * sizeof(double));
            // The 12 doubles are 6 COMPLEX*16 values laid out real, imaginary.
            for (int i = 0; i < 12; i++) data[i] = i;
            double[] all = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11 };
            Assert.Equal(all, RTLibrary.unbox_complex16_array(RTLibrary.box_complex16_array1((long)data, 6)));
            Assert.Equal(all, RTLibrary.unbox_complex16_array(RTLibrary.box_complex16_array2((long)data, 2, 3)));
            object cube = RTLibrary.box_complex16_array3((long)data, 1, 2, 3);
            // The boxed array is filled in row-major order. [0,1,1] in a 1x2x3 array is value
            // 1*3+1 = 4, and its imaginary part is data[9] = 9.
            Assert.Equal(9.0, ((Complex16[,,])cube)[0, 1, 1].Imaginary);
            Assert.Equal(all, RTLibrary.unbox_complex16_array(cube));
        }

        [Fact]
        public void IntrinsicWrappersOfRTLibrary1()
        {
            sbyte s1 = -3, s2 = 1; short h1 = 3, h2 = -1; int i1 = -7, i2 = 2;
            float f1 = 2.5f, f2 = -1f, f3 = -2.5f; double d1 = -2.5, d2 = 4, d3 = 0.5;
            // Each result is the first argument's magnitude with the second's sign. For example
            // i4_sign(-7, 2) gives 7.
            Assert.Equal(3, RTLibrary1.i1_sign(&s1, &s2));
            Assert.Equal(-3, RTLibrary1.i2_sign(&h1, &h2));
            Assert.Equal(7, RTLibrary1.i4_sign(&i1, &i2));
            Assert.Equal(-2.5f, RTLibrary1.r_sign(&f1, &f2));
            Assert.Equal(2.5, RTLibrary1.d_sign(&d1, &d2));
            // MOD keeps the dividend's sign. -7 mod 2 gives -1, and DMOD(-2.5, 4) gives -2.5.
            Assert.Equal(-1, RTLibrary1.i_mod(&i1, &i2));
            Assert.Equal(0.5, RTLibrary1.r_mod(&f1, &f2));
            Assert.Equal(0.5f, RTLibrary1.MOD_(&f1, &f2));
            Assert.Equal(-2.5, RTLibrary1.DMOD_(&d1, &d2));
            // Halves round away from zero, so 2.5 gives 3 and -2.5 gives -3.
            Assert.Equal(3, RTLibrary1.Nint_(&f1));
            Assert.Equal(-3, RTLibrary1.Nint4_(&f3));
            Assert.Equal(-3, RTLibrary1.Dnint_(&d1));
            Assert.Equal(-3, RTLibrary1.Dnint4_(&d1));
            Assert.Equal(-3f, RTLibrary1.R_Nint_(&f3));
            Assert.Equal(1.0, RTLibrary1.D_Nint_(&d3));
            // For these inputs double_ of -2.5 gives -2.0 and float_ of 2.5 gives 2, so both drop
            // the fraction toward zero.
            Assert.Equal(-2.0, RTLibrary1.double_(&d1));
            Assert.Equal(2f, RTLibrary1.float_(&f1));
            Assert.Equal(3, RTLibrary1.i1abs_(&s1));
            Assert.Equal(1, RTLibrary1.i2abs_(&h2));
            Assert.Equal(7, RTLibrary1.iabs_(&i1));
            Assert.Equal(2.5, RTLibrary1.dabs_(&d1));
            Assert.Equal(2.5f, RTLibrary1.abs_(&f3));
        }

        [Theory]
        [InlineData(0.5)]
        [InlineData(2.0)]
        public void RealMathRoutines(double x)
        {
            float f = (float)x, g = 0.25f; double d = x, e = 0.25;
            // Most routines must equal the Math result exactly, converted to float for the
            // single-precision forms. ALOG2_ is allowed to differ after 5 digits.
            Assert.Equal((float)Math.Log(x), RTLibrary1.alog_(&f));
            Assert.Equal(Math.Log(x), RTLibrary1.DLOG__(&d));
            Assert.Equal((float)Math.Log(x, 2), RTLibrary1.ALOG2_(&f), 5);
            Assert.Equal((float)Math.Log10(x), RTLibrary1.dLOG10_(&f));
            Assert.Equal(Math.Log10(x), RTLibrary1.DLOG10__(&d));
            Assert.Equal((float)Math.Exp(x), RTLibrary1.EXP_(&f));
            Assert.Equal(Math.Exp(x), RTLibrary1.Dexp_(&d));
            Assert.Equal((float)Math.Sqrt(x), RTLibrary1.SQRT_(&f));
            Assert.Equal(Math.Sqrt(x), RTLibrary1.Dsqrt_(&d));
            Assert.Equal((float)Math.Sin(x), RTLibrary1.Sin_(&f));
            Assert.Equal(Math.Sin(x), RTLibrary1.Dsin_(&d));
            Assert.Equal((float)Math.Cos(x), RTLibrary1.COS_(&f));
            Assert.Equal(Math.Cos(x), RTLibrary1.Dcos_(&d));
            Assert.Equal((float)Math.Tan(x), RTLibrary1.Dtan_(&f));
            Assert.Equal(Math.Tan(x), RTLibrary1.Dtan__(&d));
            Assert.Equal((float)Math.Atan(x), RTLibrary1.Atan_(&f));
            Assert.Equal(Math.Atan(x), RTLibrary1.Datan_(&d));
            Assert.Equal((float)Math.Atan2(x, 0.25), RTLibrary1.Datan2_(&f, &g));
            Assert.Equal(Math.Atan2(x, 0.25), RTLibrary1.Datan2__(&d, &e));
            Assert.Equal((float)Math.Sinh(x), RTLibrary1.Sinh_(&f));
            Assert.Equal(Math.Sinh(x), RTLibrary1.Dsinh_(&d));
            Assert.Equal((float)Math.Cosh(x), RTLibrary1.Cosh_(&f));
            Assert.Equal(Math.Cosh(x), RTLibrary1.Dcosh_(&d));
            Assert.Equal((float)Math.Tanh(x), RTLibrary1.Tanh_(&f));
            Assert.Equal(Math.Tanh(x), RTLibrary1.Dtanh_(&d));
            // Both arguments are set to 0.25 so asin and acos get an input inside [-1, 1]. The 2.0
            // case would be outside it.
            f = g; d = e;
            Assert.Equal((float)Math.Asin(0.25), RTLibrary1.Asin_(&f));
            Assert.Equal(Math.Asin(0.25), RTLibrary1.Dasin_(&d));
            Assert.Equal((float)Math.Acos(0.25), RTLibrary1.Acos_(&f));
            Assert.Equal(Math.Acos(0.25), RTLibrary1.Dacos_(&d));
        }

        [Fact]
        public void ComplexMathRoutines()
        {
            Complex8 z = new Complex8(3, 4);
            Complex16 w = new Complex16(3, 4), u = new Complex16(0.5, -1);
            // |3+4i| = 5.
            Assert.Equal(5f, RTLibrary1.Cabs_(&z));
            Assert.Equal(5.0, RTLibrary1.CDABS_(&w));
            Assert.Equal(-4f, RTLibrary1.RConst_Conjg_(&z).Imaginary);
            Assert.Equal(-4.0, RTLibrary1.RConst_DConjg_(&w).Imaginary);
            Assert.Equal(4f, RTLibrary1.RConst_Cimag_(&z));
            Assert.Equal(4.0, RTLibrary1.RConst_Dimag_(&w));
            var e = System.Numerics.Complex.Sin(new System.Numerics.Complex(0.5, -1));
            // The double-precision complex routines must agree with System.Numerics to 12 places,
            // and the single-precision ones below to 5.
            Assert.Equal(e.Real, RTLibrary1.Zsin_(&u).Real, 12);
            Assert.Equal(e.Imaginary, RTLibrary1.Zsin_(&u).Imaginary, 12);
            e = System.Numerics.Complex.Cos(new System.Numerics.Complex(0.5, -1));
            Assert.Equal(e.Real, RTLibrary1.Zcos_(&u).Real, 12);
            Assert.Equal(e.Imaginary, RTLibrary1.Zcos_(&u).Imaginary, 12);
            e = System.Numerics.Complex.Exp(new System.Numerics.Complex(0.5, -1));
            Assert.Equal(e.Real, RTLibrary1.Zexp_(&u).Real, 12);
            Assert.Equal(e.Imaginary, RTLibrary1.Zexp_(&u).Imaginary, 12);
            Complex8 v = new Complex8(0.5f, -1);
            Assert.Equal((float)System.Numerics.Complex.Sin(new System.Numerics.Complex(0.5, -1)).Imaginary, RTLibrary1.Csin_(&v).Imaginary, 5);
            Assert.Equal((float)System.Numerics.Complex.Cos(new System.Numerics.Complex(0.5, -1)).Imaginary, RTLibrary1.Ccos_(&v).Imaginary, 5);
            Assert.Equal((float)System.Numerics.Complex.Exp(new System.Numerics.Complex(0.5, -1)).Imaginary, RTLibrary1.Cexp_(&v).Imaginary, 5);
        }

        [Fact]
        public void RandomNumbersAreInTheirRange()
        {
            const int n = 200;
            float* r4 = stackalloc float[n]; double* r8 = stackalloc double[n], q8 = stackalloc double[n];
            short* i2 = stackalloc short[n]; int* i4 = stackalloc int[n]; long* i8 = stackalloc long[n];
            // Each kind gets one value from the scalar routine and the other 199 from the array
            // routine.
            RandomNumbers(r4, r8, q8, i2, i4, i8, n);
            for (int i = 0; i < n; i++)
            {
                // Every real lies in [0, 1). The upper bounds are the largest float and double
                // below 1.
                Assert.InRange(r4[i], 0f, 0.99999994f);
                Assert.InRange(r8[i], 0.0, 0.9999999999999999);
                Assert.InRange(q8[i], 0.0, 0.9999999999999999);
            }
            Assert.NotEqual(r8[0], r8[1]);
            Assert.NotEqual(i2[0], i2[1]);
            Assert.NotEqual(i4[0], i4[1]);
            Assert.NotEqual(i8[0], i8[1]);
        }

        static void RandomNumbers(float* r4, double* r8, double* q8, short* i2, int* i4, long* i8, int n)
        {
            RTLibrary.RandomR4(r4); RTLibrary.RandomR4Array(r4 + 1, n - 1);
            RTLibrary.RandomR8(r8); RTLibrary.RandomR8Array(r8 + 1, n - 1);
            RTLibrary.RandomQ8(q8); RTLibrary.RandomQ8Array(q8 + 1, n - 1);
            RTLibrary.RandomI2(i2); RTLibrary.RandomI2Array(i2 + 1, n - 1);
            RTLibrary.RandomI4(i4); RTLibrary.RandomI4Array(i4 + 1, n - 1);
            RTLibrary.RandomI8(i8); RTLibrary.RandomI8Array(i8 + 1, n - 1);
        }

        [Theory]
        [InlineData(16, 1234)]
        [InlineData(32, -98765)]
        [InlineData(64, 1L << 31)]
        public void RandomSeedPutGetAndRepeat(int kind, long seed)
        {
            // The action code is kept in an int for the 16- and 32-bit forms and in a long for the
            // 64-bit form.
            int* act = stackalloc int[1]; long* lact = stackalloc long[1];
            short* s = stackalloc short[1]; int* i = stackalloc int[1]; long* l = stackalloc long[1];
            void Seed(int action)
            {
                *act = action; *lact = action;
                if (kind == 16) RTLibrary.RandomSeed16(act, s);
                else if (kind == 32) RTLibrary.RandomSeed32(act, i);
                else RTLibrary.RandomSeed64(lact, l);
            }
            double* first = stackalloc double[3]; double* again = stackalloc double[3];
            for (int pass = 0; pass < 2; pass++)
            {
                *s = (short)seed; *i = (int)seed; *l = seed;
                Seed(3);   // PUT=
                *s = 0; *i = 0; *l = 0;
                Seed(4);   // GET=
                Assert.Equal(seed, kind == 16 ? *s : kind == 32 ? *i : *l);
                // After the same PUT, both passes must draw the same three reals.
                RTLibrary.RandomR8Array(pass == 0 ? first : again, 3);
            }
            for (int k = 0; k < 3; k++) Assert.Equal(first[k], again[k]);
            // Action codes other than PUT and GET, such as 5, raise error 406.
            Fails("406", () => Seed(5));
        }

        [Fact]
        public void RandomSeedStartsTheStandardMersenneTwister()
        {
            // MT19937's reference output for the seed 5489 (init_genrand(5489), then genrand_int32 twice)
            int action = 3, seed = 5489;
            int* v = stackalloc int[2];
            RTLibrary.RandomSeed32(&action, &seed);
            RTLibrary.RandomI4Array(v, 2);
            // The values are compared as unsigned so they match the reference output.
            Assert.Equal(new[] { 3499211612u, 581869302u }, new[] { (uint)v[0], (uint)v[1] });
        }

        [Theory]
        [InlineData(2)]
        [InlineData(4)]
        [InlineData(8)]
        public void DateAndTimeAgreesWithTheClock(int kind)
        {
            // The field lengths 8, 10 and 5 match the lengths passed below.
            byte* date = N("........"), time = N(".........."), zone = N(".....");
            long* v = stackalloc long[8];
            if (kind == 2) { short* s = stackalloc short[8]; RTLibrary.DateAndTime(date, time, zone, s, 8, 10, 5); for (int i = 0; i < 8; i++) v[i] = s[i]; }
            if (kind == 4) { int* s = stackalloc int[8]; RTLibrary.DateAndTime(date, time, zone, s, 8, 10, 5); for (int i = 0; i < 8; i++) v[i] = s[i]; }
            if (kind == 8) RTLibrary.DateAndTime(date, time, zone, v, 8, 10, 5);
            // VALUES holds year, month, day, the zone offset in minutes, hour, minute, second and
            // milliseconds. Entry 3 is skipped when building the time.
            DateTime t = new DateTime((int)v[0], (int)v[1], (int)v[2], (int)v[4], (int)v[5], (int)v[6], (int)v[7]);
            Assert.InRange((DateTime.Now - t).TotalSeconds, 0, 5);
            Assert.Equal(t.ToString("yyyyMMdd") + "#", S(date, 9));
            Assert.Equal(t.ToString("HHmmss.fff") + "#", S(time, 11));
            // The offset in minutes becomes hhmm. 330 gives 5*100+30 = 530, and int.Parse("+0530")
            // is 530. A negative offset keeps its sign in both, so -330 gives -530.
            Assert.Equal(v[3] / 60 * 100 + v[3] % 60, int.Parse(S(zone, 5)));   // +hhmm, the minutes in VALUES(4)
        }

        [Fact]
        public void DateAndTimeGivesTheZoneInMinutes()
        {
            // DATE_AND_TIME(DATE, TIME, ZONE, VALUES) in a program run at UTC+05:30 prints VALUES(4) and ZONE
            // (in COMMON /BUF/, id 300: VALUES at 0, ZONE at 32, DATE at 48, TIME at 64)
            byte[] main = Main(R(21, INT, INT_PTR), R(21, BYTE, BYTE_PTR), R(25, 300, "BUF", 256L),
                At(48), At(64), At(32), At(0), R(4, ldc_i4, 8), R(4, ldc_i4, 10), R(4, ldc_i4, 5),
                R(15, "DateAndTime", VOID, 7, BYTE_PTR, BYTE_PTR, BYTE_PTR, INT_PTR, INT, INT, INT), Int(12), Text(5));
            // The program prints VALUES(4) from byte 12 and then ZONE at 32 with trailing blanks
            // trimmed.
            var (rc, output, dir) = Link(new[] { main }, "f0.dbk /OUT p.exe");
            Assert.True(rc == 0, output);
            string tz = Environment.GetEnvironmentVariable("TZ");
            // TZ is changed only around the run and restored in finally. The expected 330 and
            // +0530 therefore depend on the time zone set here.
            Environment.SetEnvironmentVariable("TZ", "Asia/Kolkata");
            try { Assert.Equal((0, "330\n+0530\n"), Run(dir, "p.exe", "")); }
            finally { Environment.SetEnvironmentVariable("TZ", tz); }
        }

        [Theory]
        [InlineData(1, 10, 255)]
        [InlineData(2, 100, 32767)]
        [InlineData(4, 1000, 0x7fffffff)]
        [InlineData(8, 10000000, 0)]
        public void SystemClockCountsAtItsRate(int kind, long rate, long max)
        {
            long[] c = new long[2], r = new long[2], m = new long[2];
            for (int k = 0; k < 2; k++)
            {
                // The two samples are 300 ms apart.
                if (k == 1) Thread.Sleep(300);
                if (kind == 1) { byte a, b, d; RTLibrary.SystemClock(&a, &b, &d); c[k] = a; r[k] = b; m[k] = d; }
                if (kind == 2) { short a, b, d; RTLibrary.SystemClock(&a, &b, &d); c[k] = a; r[k] = b; m[k] = d; }
                if (kind == 4) { int a, b, d; RTLibrary.SystemClock(&a, &b, &d); c[k] = a; r[k] = b; m[k] = d; }
                if (kind == 8) { long a, b, d; RTLibrary.SystemClock(&a, &b, &d); c[k] = a; r[k] = b; m[k] = d; }
            }
            // The 64-bit clock's maximum is checked against DateTime's largest tick count.
            if (kind == 8) max = DateTime.MaxValue.Ticks;
            Assert.Equal(rate, r[0]);
            Assert.Equal(max, m[0]);
            Assert.InRange(c[0], 0, max);
            // The count wraps at max, so the difference is reduced modulo max. With rate 10 and
            // max 255, samples 253 and 1 give (-252 % 255 + 255) % 255 = 3, which is 0.3 s.
            double elapsed = ((c[1] - c[0]) % max + max) % max / (double)rate;
            Assert.InRange(elapsed, 0.2, 0.6);
            float f1, f2; double d1, d2;
            RTLibrary.CpuTime(&f1); RTLibrary.CpuTime(&d1);
            Thread.Sleep(20);
            RTLibrary.CpuTime(&f2); RTLibrary.CpuTime(&d2);
            // The float reading may not advance in 20 ms at its precision, but the double reading
            // must.
            Assert.True(f2 >= f1 && d2 > d1);
        }

        // COMMAND_ARGUMENT_COUNT, GET_COMMAND ... called by a program that dbk_link links; it prints what they give.
        // Its scratch memory: COMMON /BUF/ (id 300); At(k) pushes the address of its byte k.
        // 0 length/argc, 4 status, 8 number, 16 argv, 32.. text
        const short add = 0x58, sub = 0x59, mul = 0x5A, ldind_i = 0x4D, stind_i4 = 0x54;
        /// <summary>
        /// These are the type ids the linked programs declare for their records.
        /// </summary>
        const int STRING = 12, INT_REF = 32, BYTE_PP = 33, BYTE_PP_REF = 34, STRINGS = 35;
        static byte[] At(int k) => Cat(R(26, 300), R(4, ldc_i4, k), R(6, add));
        /// <summary>
        /// Loads the int at byte k of /BUF/ and prints it.
        /// </summary>
        static byte[] Int(int k) => Cat(At(k), R(6, ldind_i4), WriteLine("System.Int32"));
        /// <summary>
        /// Leng drops trailing blanks from the text at byte 32, so the printed string is trimmed.
        /// </summary>
        static byte[] Text(int len) => Cat(At(32), At(32), R(4, ldc_i4, len), R(15, "Leng", INT, 2, BYTE_PTR, INT),
            R(15, "CharacterToString", STRING, 2, BYTE_PTR, INT), WriteLine("System.String"));
        /// <summary>
        /// Dereferences the pointer on the stack and prints the C string it points to.
        /// </summary>
        static byte[] CString() => Cat(R(6, ldind_i), R(53, (byte)0, "System.Runtime.InteropServices.Marshal", "PtrToStringAnsi(System.IntPtr)"),
            WriteLine("System.String"));
        /// <summary>
        /// The argument number goes to byte 8 and the status is preset to 7. The value goes to byte
        /// 32, 12 bytes long, with its length at 0 and status at 4. The program then prints the
        /// value, length and status. For a number out of range only the status changes, so the
        /// value and length of the previous call show again.
        /// </summary>
        static byte[] GetArgument(int number) => Cat(At(8), R(4, ldc_i4, number), R(6, stind_i4), At(4), R(4, ldc_i4, 7), R(6, stind_i4),
            At(8), At(32), At(0), At(4), R(4, ldc_i4, 12), R(15, "GET_COMMAND_ARGUMENT", VOID, 5, INT_REF, BYTE_PTR, INT_PTR, INT_PTR, INT),
            Text(12), Int(0), Int(4));

        [Fact]
        public void LinkedProgramReadsItsCommandLine()
        {
            byte[] main = Main(R(21, INT, INT_PTR), R(21, BYTE, BYTE_PTR), R(22, INT, INT_REF), R(21, BYTE_PTR, BYTE_PP),
                R(22, BYTE_PP, BYTE_PP_REF), R(61, STRINGS, "System.String[]"), R(25, 300, "BUF", 256L),
                R(15, "COMMAND_ARGUMENT_COUNT", INT, 0), WriteLine("System.Int32"),
                R(15, "IARGC", INT, 0), WriteLine("System.Int32"),
                At(32), At(0), At(4), R(4, ldc_i4, 100), R(15, "GET_COMMAND", VOID, 4, BYTE_PTR, INT_PTR, INT_PTR, INT), Text(100), Int(0), Int(4),
                GetArgument(2), GetArgument(3), GetArgument(4),
                At(32), R(4, ldc_i4, 100), R(15, "COMMAND_LINE", VOID, 2, BYTE_PTR, INT), Text(100),
                At(32), R(4, ldc_i4, 100), R(15, "get_program_name_AT", VOID, 2, BYTE_PTR, INT), Text(100),
                R(53, (byte)0, "System.Environment", "GetCommandLineArgs()"), At(0), At(16),
                R(15, "__build_main_args", VOID, 3, STRINGS, INT_REF, BYTE_PP_REF), Int(0),
                At(16), R(6, ldind_i), CString(),
                At(16), R(6, ldind_i), At(0), R(6, ldind_i4), R(4, ldc_i4, 1), R(6, sub), R(4, ldc_i4, 8), R(6, mul), R(6, add), CString());
            var (rc, output, dir) = Link(new[] { main }, "f0.dbk /OUT p.exe");
            Assert.True(rc == 0, output);
            // The command line gives three arguments, one of them quoted with a blank inside.
            var (prc, poutput) = Run(dir, "p.exe", "alpha \"b c\" 7");
            Assert.Equal(0, prc);
            // the count twice; GET_COMMAND, its length and status; arguments 2, 3 and 4 (out of range: status 1, the rest
            // untouched); COMMAND_LINE; the program's name; argc, argv[0] and argv[argc-1] for a C main
            string exe = System.IO.Path.Combine(dir, "p.exe"), command = exe + " alpha \"b c\" 7";
            // After the status 0 of GET_COMMAND, arguments 2 and 3 print as "b c"/3/0 and "7"/1/0.
            // Argument 4 prints 7, 1 and status 1. COMMAND_LINE leaves out the program, argc
            // prints as 5, and argv[0] and the last argv are the exe path and "7".
            Assert.Equal("3\n3\n" + command + "\n" + command.Length + "\n0\nb c\n3\n0\n7\n1\n0\n7\n1\n1\nalpha \"b c\" 7\n"
                + exe + "\n5\n" + exe + "\n7\n", poutput);
        }

        [Fact]
        public void VStringOperations()
        {
            byte[] b = Encoding.ASCII.GetBytes("hello\0");
            fixed (byte* p = b)
            {
                // Reading stops at the NUL. The other constructors take a start offset and a
                // length, as in bytes 1..3 giving "ell".
                Assert.Equal("hello", new VString((sbyte*)p).val);
                Assert.Equal("ell", new VString((sbyte*)p, 1, 3).ToString());
                Assert.Equal("ll", (string)new VString((sbyte*)p, 2, 2, Encoding.ASCII));
            }
            char[] c = "world".ToCharArray();
            // The char* form uses the same offset and length, taking "rl" from "world".
            fixed (char* p = c) Assert.Equal("rl", new VString(p, 2, 2).val);
            // The implicit conversion from string allows indexing, Chars and Length on the value.
            VString v = "abc";
            Assert.Equal('b', v[1]);
            Assert.Equal('c', v.Chars(2));
            Assert.Equal(3, v.Length);
            Assert.Equal("", new VString().val);
            Assert.Equal("world", new VString(c).val);
            Assert.Equal("or", new VString(c, 1, 2).val);
            // The (char, count) form repeats the character count times.
            Assert.Equal("***", new VString('*', 3).val);
        }
    }
}
