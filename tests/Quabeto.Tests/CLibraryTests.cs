using System.Text;
using Quabeto.Fortran;
using Xunit;

namespace Quabeto.Tests
{
    public unsafe class CLibraryTests
    {
        static string Sprintf(string format, params object[] args)
        {
            sbyte* buffer = stackalloc sbyte[256];
            fixed (byte* f = Encoding.ASCII.GetBytes(format + "\0"))
            {
                int n = RTLibrary1.sprintf(buffer, (sbyte*)f, args);
                string s = new string(buffer);
                Assert.Equal(s.Length, n);
                return s;
            }
        }

        [Fact]
        public void SprintfFormatsAMixOfConversions()
        {
            Assert.Equal("n=-42|ab   | 3.14|1.500000e+03|ff|100%",
                Sprintf("n=%d|%-5s|%5.2f|%e|%x|100%%", -42, "ab", 3.14159, 1500.0, 255));
        }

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
                if (radix == 10)
                    Assert.Equal(expected, RTLibrary1.atoi((sbyte*)p));
            }
        }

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
    }
}
