/*
 * Defines the value types, attributes, exceptions and random number source of the Quabeto.Fortran
 * runtime. Complex8 and Complex16 are fixed-layout pairs of real and imaginary parts that convert
 * implicitly to and from their real component. The attribute classes only carry a string, byte
 * array or boxed value for code that reads them back by reflection. The exceptions form one
 * hierarchy under SystemException, with IOLibraryException set apart under Exception. RandomNumber
 * is a static Mersenne Twister whose table, position and seed are shared by every caller and built
 * lazily on first use.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;

using MethodAttributes = System.Reflection.MethodAttributes;
using MethodImplAttributes = System.Reflection.MethodImplAttributes;

namespace Quabeto.Fortran
{
	//////////////////////////////////////////////////////////////////////////////////

	[StructLayout(LayoutKind.Explicit)]
	public struct Complex8 
	{
		/// <summary>
		/// Explicit offsets 0 and 4 fix the layout at two consecutive floats, 8 bytes in all, with
		/// Real first.
		/// </summary>
		[FieldOffset(0)]
		public float Real;
		[FieldOffset(4)]
		public float Imaginary;

		public override string ToString()
		{
			return string.Format("({0}, {1})", Real, Imaginary);
		}

		/// <summary>
		/// The caller's format string receives Real as {0} and Imaginary as {1}.
		/// </summary>
		public string ToString(string s)
		{
			return string.Format(s, Real, Imaginary);
		}

		public string ToString(IFormatProvider fmt)
		{
			return string.Format(fmt, "({0}, {1})", Real, Imaginary);
		}

		public string ToString(string s, IFormatProvider fmt)
		{
			return string.Format(fmt, s, Real, Imaginary);
		}

		public static implicit operator Complex8(float r)
		{
			return new Complex8(r, 0F);
		}
		
		/// <summary>
		/// Converting to float silently drops the imaginary part, so (3, 4) becomes 3.
		/// </summary>
		public static implicit operator float(Complex8 r)
		{
			return r.Real;
		}
		
		public Complex8(float real, float imaginary)
		{
			Real = real;
			Imaginary = imaginary;
		}
	}


	//////////////////////////////////////////////////////////////////////////////////

	[StructLayout(LayoutKind.Explicit)]
	public struct Complex16 
	{
		/// <summary>
		/// Same layout idea as Complex8, with doubles at offsets 0 and 8 for 16 bytes in all.
		/// </summary>
		[FieldOffset(0)]
		public double Real;
		[FieldOffset(8)]
		public double Imaginary;

		public override string ToString()
		{
			return string.Format("({0}, {1})", Real, Imaginary);
		}

		public string ToString(string s)
		{
			return string.Format(s, Real, Imaginary);
		}

		public string ToString(IFormatProvider fmt)
		{
			return string.Format(fmt, "({0}, {1})", Real, Imaginary);
		}

		public string ToString(string s, IFormatProvider fmt)
		{
			return string.Format(fmt, s, Real, Imaginary);
		}

		public static implicit operator Complex16(double r)
		{
			return new Complex16(r, 0D);
		}
		
		/// <summary>
		/// Converting to double silently drops the imaginary part.
		/// </summary>
		public static implicit operator double(Complex16 r)
		{
			return r.Real;
		}
		
		public Complex16(double real, double imaginary)
		{
			Real = real;
			Imaginary = imaginary;
		}
	}


	//////////////////////////////////////////////////////////////////////////////////

	public class QuabetoFortranAssembly : Attribute
	{
		public QuabetoFortranAssembly() { }
	}

	//////////////////////////////////////////////////////////////////////////////////

	public class DebugInfoAttribute : Attribute
	{
		/// <summary>
		/// Holds the array reference exactly as passed to the constructor.
		/// </summary>
		public byte[] Info;

		public DebugInfoAttribute(byte[] p) { Info = p; }
	}


	//////////////////////////////////////////////////////////////////////////////////

	public class DebugGlobalInfoAttribute : Attribute
	{
		public byte[] Info;

		public DebugGlobalInfoAttribute(byte[] p) { Info = p; }
	}


	//////////////////////////////////////////////////////////////////////////////////

	public class QuabetoArgumentInfoAttribute : Attribute
	{
		public string Info;

		public QuabetoArgumentInfoAttribute(string p) { Info = p; }
	}

	//////////////////////////////////////////////////////////////////////////////////

	public class QuabetoInterfaceMethodAttribute : Attribute
	{
		public string Parent;

		public QuabetoInterfaceMethodAttribute(string p) { Parent = p; }
	}


	//////////////////////////////////////////////////////////////////////////////////

	public class QuabetoArgumentInOutAttribute : Attribute
	{
		public string Info;

		public QuabetoArgumentInOutAttribute(string p) { Info = p; }
	}


	//////////////////////////////////////////////////////////////////////////////////

	public class QuabetoUserInfoAttribute : Attribute
	{
		/// <summary>
		/// One constructor per allowed attribute argument type; the value is boxed into Info, so
		/// readers must type-test it, e.g. an int 5 comes back as a boxed Int32.
		/// </summary>
		public object Info;

		public QuabetoUserInfoAttribute(int val)       { Info = val; }
		public QuabetoUserInfoAttribute(long val)      { Info = val; }
		public QuabetoUserInfoAttribute(float val)     { Info = val; }
		public QuabetoUserInfoAttribute(double val)    { Info = val; }
		public QuabetoUserInfoAttribute(bool val)      { Info = val; }
		public QuabetoUserInfoAttribute(string val)    { Info = val; }
		public QuabetoUserInfoAttribute(int[] val)     { Info = val; }
		public QuabetoUserInfoAttribute(long[] val)    { Info = val; }
		public QuabetoUserInfoAttribute(float[] val)   { Info = val; }
		public QuabetoUserInfoAttribute(double[] val)  { Info = val; }
		public QuabetoUserInfoAttribute(bool[] val)    { Info = val; }
		public QuabetoUserInfoAttribute(string[] val)  { Info = val; }
	}


	//////////////////////////////////////////////////////////////////////////////////

	public class UserException : SystemException
	{
		public UserException()
		{
		}

		public UserException(string message) : base(message)
		{
		}

		public UserException(string message, Exception inner) : base(message, inner)
		{
		}
	}


	//////////////////////////////////////////////////////////////////////////////////

	public class RuntimeException : SystemException
	{
		/// <summary>
		/// Base for CheckException, BoundsException and StopException, so catching RuntimeException
		/// catches all three.
		/// </summary>
		public RuntimeException()
		{
		}

		public RuntimeException(string message) : base(message)
		{
		}

		public RuntimeException(string message, Exception inner) : base(message, inner)
		{
		}
	}


	//////////////////////////////////////////////////////////////////////////////////

	public sealed class StopException : RuntimeException
	{
		public StopException()
		{
		}

		public StopException(string message) : base(message)
		{
		}

		public StopException(string message, Exception inner) : base(message, inner)
		{
		}
	}


	//////////////////////////////////////////////////////////////////////////////////

	public class CheckException : RuntimeException
	{
		public CheckException()
		{
		}

		public CheckException(string message) : base(message)
		{
		}

		public CheckException(string message, Exception inner) : base(message, inner)
		{
		}
	}


	//////////////////////////////////////////////////////////////////////////////////

	public sealed class BoundsException : CheckException
	{
		public BoundsException()
		{
		}

		public BoundsException(string message) : base(message)
		{
		}

		public BoundsException(string message, Exception inner) : base(message, inner)
		{
		}
	}


	//////////////////////////////////////////////////////////////////////////////////

	public class IOLibraryException : Exception
	{
		/// <summary>
		/// Derives from Exception rather than SystemException, so handlers for RuntimeException or
		/// SystemException do not catch it.
		/// </summary>
		public IOLibraryException()
		{
		}
	}


	//////////////////////////////////////////////////////////////////////////////////

	public sealed class RandomNumber
	{
		/// <summary>
		/// Mersenne Twister state size and middle offset; the regeneration loops below depend on
		/// both.
		/// </summary>
		private const int tableSize   = 624;
		private const int tableOffset = 397;
		private const uint initialSeed    = 54678665;

		private const float scale24	 = 1F / 16777216F;      // pow(2, 24)
		private const double scale32 = 1D / 4294967296D;    // pow(2, 32)
		private const double scale53 = 1D / 9007199254740992D;   // pow(2, 53)

		/// <summary>
		/// Joins the top bit of u with the low 31 bits of v, shifts right once, and XORs in the
		/// twist constant when v is odd.
		/// </summary>
		private static uint mergeInt(uint u, uint v)
		{
			return ((((u & 0x80000000) | (v & 0x7FFFFFFF)) >> 1) 
				^ (((v & 0x1) != 0) ? 0x9908B0DF : 0));
		}

		/// <summary>
		/// Index of the next table word to emit; equal to tableSize means the table must be
		/// regenerated before the next draw.
		/// </summary>
		private static int randomPos = 0;

		public static uint NextUInt32
		{
			get
			{
				uint result;

				// Lazy initialization: the first draw with no explicit seed seeds with
				// initialSeed.
				if (randomTable == null)
					Seed = initialSeed;
				if (randomPos == tableSize)
				{
					int i = randomPos = 0;

					// With k starting at 228 and pre-decremented, this runs 227 times, covering i
					// = 0..226 using the word 397 ahead.
					for (int k = tableSize - tableOffset + 1; --k != 0;)
					{
						randomTable[i] = randomTable[i + tableOffset] ^ mergeInt(randomTable[i], randomTable[i + 1]);
						i = i + 1;
					}

					// Runs 396 times for i = 227..622, wrapping the look-ahead index back to the
					// start of the table.
					for (int k = tableOffset; --k != 0;)
					{
						randomTable[i] = randomTable[i + tableOffset - tableSize] ^ mergeInt(randomTable[i], randomTable[i + 1]);
						i = i + 1;
					}

					// The last word, i = 623, pairs with randomTable[0] because there is no i + 1.
					randomTable[i] = randomTable[i + tableOffset - tableSize] ^ mergeInt(randomTable[i], randomTable[0]); 
				}

				result = randomTable[randomPos++];

				// Tempering spreads the state bits across the output; the shifts and masks must
				// stay in this order.
				result ^= result >> 11;            // ^ result >> u; u = 11
				result ^= (result <<  7) & 0x9D2C5680; // ^ result << s & b; s = 7, b = 0x9D2C5680
				result ^= (result << 15) & 0xEFC60000; // ^ result << t & c; t = 15, c = 0xEFC60000
				return result ^ (result >> 18);        // ^ result >> l; l = 18  

				// ^ result >> u; u = 30 is in Seed.
			}
		}

		private static uint[] randomTable = null;
		private static uint theSeed       = initialSeed;

		public static uint Seed
		{
			get
			{
				return theSeed;
			}

			set
			{
				// Setting Seed allocates the table if needed and fully rebuilds it, so reseeding
				// restarts the sequence.
				if (randomTable == null)
					randomTable = new uint[tableSize];
				// A seed of 0 is treated as 1, so seeds 0 and 1 give the same sequence.
				if (value == 0)
					value = 1;
				randomTable[0] = theSeed = value;

				for (int i = 1; i < tableSize; i++)
					randomTable[i] = 1812433253 * (randomTable[i - 1] ^ (randomTable[i - 1] >> 30)) + (uint) i;

				// Forces regeneration on the next draw rather than emitting the raw initialized
				// words.
				randomPos = tableSize;
			}
		}

		public static float NextSingle
		{
			get
			{
				// Keeps the top 24 bits, which fit a float's mantissa exactly, giving a value in
				// [0, 1).
				return (NextUInt32 >> 8) * scale24;
			}
		}

		public static double NextDoubleQ
		{
			get
			{
				// Uses all 32 bits, giving a value in [0, 1) with 32-bit resolution.
				return NextUInt32 * scale32;
			}
		}

		public static double NextDouble
		{
			get
			{
				// Consumes two draws: 26 bits from the first, shifted by 27, joined with 27 bits
				// from the second, form a 53-bit integer scaled into [0, 1).
				return ((((ulong)NextUInt32 >> 6) << 27) | (NextUInt32 >> 5)) * scale53;
			}
		}

		public static Int16 NextInt16
		{
			get
			{
				// Takes the top 16 bits and reinterprets them, so the result may be negative.
				return (Int16)(NextUInt32 >> 16);
			}
		}

		public static Int32 NextInt32
		{
			get
			{
				return (int)NextUInt32;
			}
		}

		public static Int64 NextInt64
		{
			get
			{
				// Left-to-right evaluation makes the first draw the high half and the second the
				// low half.
				return (((long)NextUInt32) << 32) | NextUInt32;
			}
		}
	}
}
