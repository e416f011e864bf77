/*
 * Calls RTLibrary's run-time checks and error routines directly and compares each failure with its
 * expected text. Message renders a caught RuntimeException as its runtime type name and message,
 * or returns null when the check passes, so null in the data means no error. Some tests use static
 * state in RTLibrary, namely the saved alternate addresses and the multi-threaded flag. These
 * tests reset that state at the start and end so that values from one test do not carry into
 * another.
 */
using System;
using System.Text;
using Quabeto.Fortran;
using Xunit;

namespace Quabeto.Tests
{
    // The checks that compiled code calls when checking is on, and the messages they carry.
    public unsafe class RuntimeCheckTests
    {
        /// <summary>
        /// The type name comes from GetType, so subclasses show up as CheckException or
        /// BoundsException. Exceptions that are not RuntimeException are not caught, so they fail
        /// the test.
        /// </summary>
        static string Message(Action check)
        {
            try
            {
                check();
            }
            catch (RuntimeException e)
            {
                return e.GetType().Name + " " + e.Message;
            }
            return null;
        }

        [Theory]
        [InlineData(false, 32, "RuntimeException 32: Second argument to MOD is zero")]
        [InlineData(true, 11, "CheckException 11: Array subscript(s) out-of-bounds")]
        [InlineData(false, 9999, "RuntimeException 9999: Undefined error")]
        [InlineData(true, -1, "CheckException -1: Undefined error")]
        public void RuntimeErrorsCarryTheirNumberAndText(bool check, int n, string expected)
        {
            // Numbers without a text, such as 9999 or -1, give "Undefined error".
            // RuntimeCheckError throws CheckException where RuntimeError throws RuntimeException.
            Assert.Equal(expected, Message(() => { if (check) RTLibrary.RuntimeCheckError(n); else RTLibrary.RuntimeError(n); }));
        }

        [Fact]
        public void AMissingRoutineIsNamedInItsMessage()
        {
            Assert.Equal("RuntimeException 29: Call to missing routine - SOLVE",
                Message(() => RTLibrary.ReportMissingRoutine("SOLVE")));
        }

        [Theory]
        [InlineData("P", 0xa0a0a0a0UL, "431: Active DO-loop index altered")]
        [InlineData("P", 0x80808080UL, "419: Reference through unset Fortran POINTER")]
        [InlineData("P", 0xf0f0f0f0UL, "427: Reference through missing OPTIONAL argument")]
        [InlineData("P", 0UL, "420: Reference through NULL Fortran POINTER")]
        [InlineData("P", 0x90000000UL, "14: Attempt to alter an actual argument that is a constant, an expression, an INTENT(IN) argument, or a DO variable")]
        [InlineData("P", 0x1000UL, null)]
        [InlineData("P8", 0xa0a0a0a0a0a0a0a0UL, "431: Active DO-loop index altered")]
        [InlineData("P8", 0x8080808080808080UL, "419: Reference through unset Fortran POINTER")]
        [InlineData("P8", 0xf0f0f0f0f0f0f0f0UL, "427: Reference through missing OPTIONAL argument")]
        [InlineData("P8", 0UL, "420: Reference through NULL Fortran POINTER")]
        [InlineData("P8", 0x9000000000000000UL, "14: Attempt to alter an actual argument that is a constant, an expression, an INTENT(IN) argument, or a DO variable")]
        [InlineData("P8", 0x7f0012345678UL, null)]
        [InlineData("W", 0UL, "14: Attempt to alter an actual argument that is a constant, an expression, an INTENT(IN) argument, or a DO variable")]
        [InlineData("W", 0x80808080UL, "15: Attempt to access undefined argument to routine")]
        [InlineData("W", 0xa0a0a0a0UL, "431: Active DO-loop index altered")]
        [InlineData("W", 0xf0f0f0f0UL, "427: Reference through missing OPTIONAL argument")]
        [InlineData("W", 0x80000004UL, "14: Attempt to alter an actual argument that is a constant, an expression, an INTENT(IN) argument, or a DO variable")]
        [InlineData("W", 0x1000UL, null)]
        public void PointerChecksNameEachPoisonValue(string routine, ulong address, string expected)
        {
            // P casts the address to uint to reach the 32-bit overload, and P8 passes the full
            // ulong. On success each overload must return its argument unchanged. TestWritability
            // returns nothing, so for W only whether it throws is checked.
            string message = Message(() =>
            {
                if (routine == "W")
                    RTLibrary.TestWritability((uint)address);
                else if (routine == "P")
                    Assert.Equal((uint)address, RTLibrary.PointerCheck((uint)address));
                else
                    Assert.Equal(address, RTLibrary.PointerCheck(address));
            });
            // The rows give only the number and the text; the CheckException prefix is added here,
            // and a null row means nothing was thrown.
            Assert.Equal(expected == null ? null : "CheckException " + expected, message);
        }

        [Fact]
        public void IndexCheckFailsWhenTheDoIndexWasAltered()
        {
            // Equal values pass for both the int and long overloads; 3 against 4 is error 431.
            RTLibrary.IndexCheck(3, 3);
            RTLibrary.IndexCheck(3L, 3L);
            Assert.Equal("CheckException 431: Active DO-loop index altered", Message(() => RTLibrary.IndexCheck(3, 4)));
            Assert.Equal("CheckException 431: Active DO-loop index altered", Message(() => RTLibrary.IndexCheck(3L, 4L)));
        }

        [Theory]
        [InlineData(1, 1, true)]
        [InlineData(2, 2, true)]
        [InlineData(4, 4, true)]
        [InlineData(4, 3, false)]
        [InlineData(8, 8, true)]
        [InlineData(16, 16, true)]
        [InlineData(16, 15, false)]
        public void UndefCheckFindsTheUndefinedPattern(int length, int poisonBytes, bool undefined)
        {
            // Fills 16 bytes with poisonBytes copies of 0x80 followed by 1s. UndefCheck over
            // length bytes fails only when every byte it reads is 0x80: length 4 with 3 poison
            // bytes passes, and 16 with 16 fails.
            byte* value = stackalloc byte[16];
            for (int i = 0; i < 16; i++)
                value[i] = (byte)(i < poisonBytes ? 0x80 : 1);
            Assert.Equal(undefined ? "CheckException 112: Reference to undefined variable, array element or function result (/UNDEF)" : null,
                Message(() => RTLibrary.UndefCheck(value, length)));
        }

        [Fact]
        public void UndefCheckOfAnUnreadableAddressIsError429()
        {
            // A null pointer must produce error 429, not a fault that reaches the test runner.
            Assert.Equal("CheckException 429: Internal Error: Stack pointer corrupt", Message(() => RTLibrary.UndefCheck(null, 4L)));
        }

        [Theory]
        [InlineData("abc", null)]
        [InlineData("ab\u0080d", "CheckException 405: Reference to undefined character (/FULL_UNDEF)")]
        public void FullUndefCheckLooksAtEveryCharacter(string text, string expected)
        {
            fixed (byte* p = Encoding.GetEncoding(28591).GetBytes(text))
            {
                // A fixed local cannot be captured by a lambda, so the pointer is copied to an
                // ordinary local first.
                byte* q = p;
                // The int and long length overloads must agree on the same bytes.
                Assert.Equal(expected, Message(() => RTLibrary.FullUndefCheck(q, text.Length)));
                Assert.Equal(expected, Message(() => RTLibrary.FullUndefCheck(q, (long)text.Length)));
            }
        }

        [Theory]
        [InlineData(0, 9, 0, null)]
        [InlineData(9, 9, 0, null)]
        [InlineData(-1, 9, 0, "CheckException 11: Array subscript < lower bound")]
        [InlineData(10, 9, 0, "CheckException 11: Array subscript > upper bound")]
        [InlineData(2, 9, 3, "CheckException 11: Array subscript < lower bound")]
        [InlineData(12, 9, 3, null)]
        [InlineData(13, 9, 3, "CheckException 11: Array subscript > upper bound")]
        public void ArrayBoundsAreChecked(int i, int size, int offset, string expected)
        {
            // Bounds failures are thrown as BoundsException, so the shared expected text is
            // rewritten to that type here.
            Assert.Equal(expected == null ? null : expected.Replace("CheckException", "BoundsException"), Message(() =>
            {
                // The rows accept i from offset through size + offset inclusive. With size 9 and
                // offset 3, 3 to 12 pass, 2 is below and 13 is above. The two-argument form is
                // tried only when offset is 0.
                if (offset == 0)
                    Assert.Equal(i, RTLibrary.CheckArrayBounds(i, size));
                Assert.Equal(i, RTLibrary.CheckArrayBounds1(i, size, offset));
            }));
        }

        [Theory]
        [InlineData(3, 5, 2, null)]
        [InlineData(9, 5, -1, null)]
        [InlineData(0, 5, 2, "12: Substring starting point, 0, is too low (valid range is 1..5)")]
        [InlineData(6, 5, 0, "12: Substring starting point, 6, is too high (valid range is 1..5)")]
        [InlineData(3, 5, 4, "17: Substring ending point, 7, is too high (valid range is 1..5)")]
        public void SubstringBoundsAreChecked(int i, int ubound, int len, string expected)
        {
            // The start must lie in 1..ubound, and the reported end is i + len, so start 3 with
            // len 4 ends at 7 > 5, which is error 17. Start 9 with len -1 passes although 9
            // exceeds 5, while start 6 with len 0 fails as too high.
            Assert.Equal(expected == null ? null : "BoundsException " + expected,
                Message(() => Assert.Equal(i, RTLibrary.CheckStrBounds(i, ubound, len))));
        }

        [Theory]
        [InlineData(3, 3, null)]
        [InlineData(-5, 4, null)]
        [InlineData(3, 4, "CheckException 389: Nonconformant arrays (rank 2 sizes are 3 and 4)")]
        public void ConformanceIsChecked(int s1, int s2, string expected)
        {
            // Equal sizes pass, and so does -5 against 4. For 3 against 4 with a third argument of
            // 1, the message shows rank 2.
            Assert.Equal(expected, Message(() => RTLibrary.CheckConformance(s1, s2, 1)));
        }

        [Fact]
        public void AlternateAddressesBoundArrayArguments()
        {
            // Clears saved alternate addresses, so no slot holds a value left by an earlier test.
            RTLibrary.CancelCheckModeInfo();
            // With slot 0 empty, the scalar routine returns its default of 100 and the array
            // routine returns base plus offset, 0x1000 + 0x10 = 0x1010.
            Assert.Equal(100, RTLibrary.GetScalarAlternateAddress(0, 100));
            Assert.Equal(0x1010, RTLibrary.TestArrayAlternateAddress(0, 0x1000, 0x10));
            RTLibrary.SaveAlternateAddress(0x2000, 1);
            Assert.Equal(0x2000, RTLibrary.GetScalarAlternateAddress(1, 100));
            // A saved address is handed out once: the second read of slot 1 falls back to the
            // default 100.
            Assert.Equal(100, RTLibrary.GetScalarAlternateAddress(1, 100));

            RTLibrary.SaveAlternateAddress(unchecked((int)0x80001010), 0);
            // A saved value with the top bit set is returned exactly as saved.
            Assert.Equal(unchecked((int)0x80001010), RTLibrary.TestArrayAlternateAddress(0, 0x1000, 0x10));
            RTLibrary.SaveAlternateAddress(0x1010, 2);
            // Slot 2 holds 0x1010, which leaves 0x10 bytes after base 0x1000 where 0x20 are
            // needed. This gives error 19, and slot 2 is named as argument three.
            Assert.Equal("RuntimeException 19: Argument three is too small for its declared size",
                Message(() => RTLibrary.TestArrayAlternateAddress(2, 0x1000, 0x20)));
            RTLibrary.CancelCheckModeInfo();
        }

        [Fact]
        public void AlternateAddressesGiveAssumedSizeArraysTheirLastIndex()
        {
            int bound = 0;
            RTLibrary.CancelCheckModeInfo();
            // With no saved address, the routine returns 0x7ffffff0 and sets bound to the number
            // of 4-byte elements from 0x1000 up to that address, minus one.
            Assert.Equal(0x7ffffff0, RTLibrary.TestArrayAlternateAddress1(0, 0x1000, ref bound, 4));
            Assert.Equal((0x7ffffff0 - 0x1000) / 4 - 1, bound);
            RTLibrary.SaveAlternateAddress(0x1010, 0);
            Assert.Equal(0x1010, RTLibrary.TestArrayAlternateAddress1(0, 0x1000, ref bound, 4));
            // A saved 0x1010 gives (0x1010 - 0x1000) / 4 - 1 = 3.
            Assert.Equal(3, bound);
            RTLibrary.SaveAlternateAddress(0, 0);
            // A saved zero comes back as the base with the top bit set.
            Assert.Equal(unchecked((int)0x80001000), RTLibrary.TestArrayAlternateAddress1(0, 0x1000, ref bound, 4));
            RTLibrary.CancelCheckModeInfo();
        }

        [Theory]
        [InlineData(0, "zero")]
        [InlineData(-21, "minus twenty one")]
        [InlineData(105, "one hundred and five")]
        [InlineData(1005, "one thousand and five")]
        [InlineData(2000000, "two million")]
        [InlineData(2000005, "two million and five")]
        [InlineData(1000000007, "one billion and seven")]
        public void SayintSpellsNumbers(int n, string words)
        {
            // The rows cover a minus sign, "and" before a final part below a hundred, and scales
            // up to a billion.
            Assert.Equal(words, RTLibrary.Sayint(n));
        }

        [Fact]
        public void RaiseUserExceptionTakesTheHiddenLength()
        {
            fixed (byte* text = Encoding.ASCII.GetBytes("bad input   "))
            {
                byte* q = text;
                // Only the first 9 bytes are used, so the trailing blanks in the buffer are not
                // part of the message.
                Assert.Equal("bad input", Assert.Throws<UserException>(() => RTLibrary.RaiseUserException(q, 9)).Message);
            }
        }

        [Fact]
        public void AThreadProcedureNeedsMultiThreadedMode()
        {
            Assert.Equal("RuntimeException 433: A function called from within an I/O statement has performed I/O on the same unit",
                Message(RTLibrary.FailIfSingleThreaded));
            // Once the flag is set the same call must return normally. The finally clears the
            // flag, which is shared library state, even if the call throws.
            RTLibrary.IsMultiThreaded(1);
            try
            {
                RTLibrary.FailIfSingleThreaded();
            }
            finally
            {
                RTLibrary.IsMultiThreaded(0);
            }
        }

        [Fact]
        public void UndefArrayInitFillsNumericArraysWithTheUndefinedPattern()
        {
            // Numeric arrays of any rank come back with every byte set to 0x80, as the int, double
            // and short values show. A byte array keeps its contents, and an empty array stays
            // empty.
            var ints = (int[,])RTLibrary.UndefArrayInit(new int[2, 3]);
            foreach (int i in ints)
                Assert.Equal(unchecked((int)0x80808080), i);
            var reals = (double[])RTLibrary.UndefArrayInit(new double[2]);
            Assert.Equal(unchecked((long)0x8080808080808080L), BitConverter.DoubleToInt64Bits(reals[1]));
            var shorts = (short[])RTLibrary.UndefArrayInit(new short[1]);
            Assert.Equal(unchecked((short)0x8080), shorts[0]);
            var bytes = (byte[])RTLibrary.UndefArrayInit(new byte[] { 7 });
            Assert.Equal(7, bytes[0]);
            Assert.Empty((double[,])RTLibrary.UndefArrayInit(new double[2, 0]));
        }
    }
}
