using System;
using System.IO;
using System.Threading;
using System.Collections;
using System.Globalization;
using System.Runtime.InteropServices;
using FTN95;

namespace Quabeto.Fortran
{
	public sealed partial class RTLibrary1
	{
		public delegate int ClearwinCallback();

		/// <summary>
		/// Runs once. c_init is set first, so any later call returns at once and keeps the tables
		/// and streams already made.
		/// </summary>
		unsafe public static void __init_c_io()
		{
			if (c_init != 0)
				return;
			c_init = 1;
			if (criticalSection == null)
				criticalSection = new Object();
			__lcase_table = (byte *)__New(256);
			__ucase_table = (byte *)__New(256);
			for (int i = 0; i < 256; i++)
			{
				// ASCII only: bytes outside A-Z and a-z map to themselves, so 0xC0 stays 0xC0.
				__lcase_table[i] = (byte)((i >= 'A' && i <= 'Z') ? i + 32 : i);
				__ucase_table[i] = (byte)((i >= 'a' && i <= 'z') ? i - 32 : i);
			}
			commonNamesFlag = (byte *)__New(4);
			*((int *)commonNamesFlag) = 0;
			all_fs = new FileStream[256];
			stdin = (_file **)__New((uint)sizeof(_file *));
			stdout = (_file **)__New((uint)sizeof(_file *));
			*stdin = NewFile();
			(*stdin)->__flag = 1 | 4;
			// Mono (the runtime this library runs on here) hands the standard streams on as FileStreams.
			(*stdin)->fd = OpenFileSlot((FileStream)Console.OpenStandardInput(1));
			*stdout = NewFile();
			(*stdout)->__flag = 2 | 4;
			(*stdout)->fd = OpenFileSlot((FileStream)Console.OpenStandardOutput(1));
		}

		unsafe public static int CALL_CALLBACK(int *n)
		{
			// *n is the address of a ClearWin+ callback, an INTEGER function without arguments, as the
			// window code (here the SALFLIBC stand-in, which has no windows) hands it on: call it.
			return ((ClearwinCallback)Marshal.GetDelegateForFunctionPointer((IntPtr)(*n), typeof(ClearwinCallback)))();
		}

		// The vsprintf engine: %[-+ #0][width|*][.precision|*][h|l|L|I64]c with c one of d i u o x X c s
		// f e E g G %. The arguments come boxed in va->args, taken from va->na on; an integer argument
		// is 64-bit when it is boxed as a long, else 32-bit.
		unsafe public static int FormatPrintf(sbyte *buffer, sbyte *format, __varargs *va)
		{
			// The caller must size buffer for the whole result plus the 0. The return value counts
			// the bytes written without that 0.
			sbyte *dest = buffer;
			while (*format != 0)
			{
				if (*format != '%')
				{
					*dest++ = *format++;
					continue;
				}
				format++;
				int left = 0, zero = 0, alt = 0, width = 0, prec = -1;
				char sign = '\0';
				for (; ; format++)
				{
					if (*format == '-') left = 1;
					else if (*format == '0') zero = 1;
					else if (*format == '+') sign = '+';
					else if (*format == ' ') sign = sign == '\0' ? ' ' : sign;
					else if (*format == '#') alt = 1;
					else break;
				}
				if (*format == '*')
				{
					width = Convert.ToInt32(va->args[va->na++]);
					format++;
					// A negative width from '*' means left-justify, as in C.
					if (width < 0)
					{
						left = 1;
						width = -width;
					}
				}
				else
					for (; *format >= '0' && *format <= '9'; format++)
						width = width * 10 + (*format - '0');
				if (*format == '.')
				{
					prec = 0;
					if (*++format == '*')
					{
						// A negative precision from '*' ends up like an omitted one, because every
						// later test checks prec < 0.
						prec = Convert.ToInt32(va->args[va->na++]);
						format++;
					}
					else
						for (; *format >= '0' && *format <= '9'; format++)
							prec = prec * 10 + (*format - '0');
				}
				// Length modifiers are skipped. The width of an integer comes from its boxed type.
				if (format[0] == 'I' && format[1] == '6' && format[2] == '4')
					format += 3;
				while (*format == 'h' || *format == 'l' || *format == 'L')
					format++;
				char conv = (char)*format;
				if (conv == '\0')
					break;
				format++;
				if ("diouxXcsfeEgG".IndexOf(conv) < 0)
				{
					// %% and what is no conversion are written as they stand
					if (conv != '%')
						*dest++ = (sbyte)'%';
					*dest++ = (sbyte)conv;
					continue;
				}
				object arg = va->args[va->na++];
				string text;
				switch (conv)
				{
					case 'd':
					case 'i':
					case 'u':
					case 'o':
					case 'x':
					case 'X':
						// Unboxing a ulong directly avoids Convert.ToInt64, which throws above
						// long.MaxValue.
						long v = arg is ulong ? (long)(ulong)arg : Convert.ToInt64(arg);
						// A 32-bit argument keeps only its low 32 bits, so -1 prints as 4294967295
						// with %u and as ffffffff with %x.
						ulong u = (arg is long || arg is ulong) ? (ulong)v : (uint)v;
						// As in C, precision 0 with value 0 prints no digits, only the field's
						// padding.
						if (prec == 0 && v == 0)
						{
							dest = PadSignField(dest, width, left, sign == '+' ? 1 : 0);
							continue;
						}
						if (conv == 'd' || conv == 'i')
							text = (arg is long ? v : (int)v).ToString(CultureInfo.InvariantCulture);
						else if (conv == 'u')
							text = u.ToString(CultureInfo.InvariantCulture);
						else
						{
							text = Convert.ToString((long)u, conv == 'o' ? 8 : 16);
							if (conv == 'X')
								text = text.ToUpper();
							if (alt != 0 && u != 0)
								text = (conv == 'o' ? "0" : conv == 'x' ? "0x" : "0X") + text;
							// '+' and ' ' do not apply to unsigned octal or hex.
							sign = '\0';
						}
						// With a precision, the 0 flag is dropped for integers, as in C.
						if (prec >= 0)
							zero = 0;
						break;
					case 's':
						if (arg is string)
							text = (string)arg;
						else
						{
							sbyte *p = arg is IntPtr ? (sbyte *)(IntPtr)arg : (sbyte *)System.Reflection.Pointer.Unbox(arg);
							dest = PadTextField(p, dest, width, left, 0, prec < 0 ? int.MaxValue : prec);
							continue;
						}
						break;
					case 'f':
					case 'e':
					case 'E':
					case 'g':
					case 'G':
						double value = Convert.ToDouble(arg);
						if (prec < 0)
							prec = 6;
						// %f of 1.8e308 has 309 digits before the point. The 330 extra bytes cover
						// those digits, sign, point and 0, on top of prec.
						fixed (sbyte *d = new sbyte[prec + 330])
						{
							if (conv == 'f')
								__fcvt(value, d, prec, 1, width, 1);
							else if (conv == 'e' || conv == 'E')
								__ecvt(value, d, prec + 1, 1, conv == 'E' ? 1 : 0);
							else
								__gcvt(value, d, prec == 0 ? 1 : prec, conv == 'G' ? 1 : 0, width);
							text = new string(d);
						}
						// The float text already holds its digits, so the padding must not apply
						// precision again.
						prec = -1;
						break;
					default: // 'c'
						text = ((char)Convert.ToInt32(arg)).ToString();
						break;
				}
				if (conv == 'c' || conv == 's')
					fixed (sbyte *p = new sbyte[text.Length + 1])
					{
						CopyStringToCharArray(text, p, int.MaxValue);
						// Precision cuts %s text; %c ignores it.
						dest = PadTextField(p, dest, width, left, 0, prec < 0 || conv == 'c' ? int.MaxValue : prec);
					}
				else
				{
					// The sign flag is added only to non-negative text; negatives already start
					// with '-'.
					if (sign != '\0' && text[0] != '-')
						text = sign + text;
					int signed = (text[0] == '-' || text[0] == '+' || text[0] == ' ') ? 1 : 0;
					fixed (sbyte *p = new sbyte[text.Length + 1])
					{
						CopyStringToCharArray(text, p, int.MaxValue);
						// PadNumberField counts the sign among the digits that precision asks for
						dest = PadNumberField(p, dest, width, left, zero, signed, prec < 0 ? 0 : prec + signed);
					}
				}
			}
			*dest = 0;
			return (int)(dest - buffer);
		}

		unsafe public static _file *NewFile()
		{
			_file *fp = (_file *)__New((uint)sizeof(_file));
			fp->__flag = 0;
			fp->__magic = 1179208774;
			fp->fd = -1;
			return fp;
		}

		unsafe public static sbyte *strchr(sbyte *s, int c)
		{
			for (; ; s++)
			{
				// c is compared as sbyte, so c == 0 finds the terminator, as C's strchr does.
				if (*s == (sbyte)c)
					return s;
				if (*s == 0)
					return null;
			}
		}

		// The value of the digit or letter c in radixes up to 36; 36 for any other character.
		public static int DigitValue(int c)
		{
			if (c >= '0' && c <= '9')
				return c - '0';
			if (c >= 'a' && c <= 'z')
				return c - 'a' + 10;
			if (c >= 'A' && c <= 'Z')
				return c - 'A' + 10;
			return 36;
		}

		unsafe public static int strtol(sbyte *nptr, sbyte **endptr, int radix)
		{
			sbyte *s = nptr;
			while (*s == ' ' || (*s >= 9 && *s <= 13))
				s++;
			sbyte sign = *s;
			if (sign == '-' || sign == '+')
				s++;
			// "0x" counts only when a hex digit follows. So "0xg" with radix 0 reads as octal 0,
			// and the end is left at 'x'.
			if ((radix == 0 || radix == 16) && s[0] == '0' && (s[1] == 'x' || s[1] == 'X') && DigitValue(s[2]) < 16)
			{
				s += 2;
				radix = 16;
			}
			else if (radix == 0)
				radix = *s == '0' ? 8 : 10;
			sbyte *digits = s;
			long acc = 0;
			for (; DigitValue(*s) < radix; s++)
				if (acc <= int.MaxValue + 1L)
					acc = acc * radix + DigitValue(*s);
			if (endptr != null)
				*endptr = s == digits ? nptr : s;
			if (sign == '-')
				acc = -acc;
			// out of range: the nearest of LONG_MIN and LONG_MAX (C's long, 32-bit here)
			return acc > int.MaxValue ? int.MaxValue : acc < int.MinValue ? int.MinValue : (int)acc;
		}

		unsafe public static double strtod(sbyte *nptr, sbyte **endptr)
		{
			sbyte *s = nptr;
			while (*s == ' ' || (*s >= 9 && *s <= 13))
				s++;
			sbyte *start = s;
			if (*s == '-' || *s == '+')
				s++;
			int ndigits = 0;
			for (; *s >= '0' && *s <= '9'; s++)
				ndigits++;
			if (*s == '.')
				for (s++; *s >= '0' && *s <= '9'; s++)
					ndigits++;
			// A lone "." or sign has no digits: the result is 0 and the end is nptr.
			if (ndigits == 0)
			{
				if (endptr != null)
					*endptr = nptr;
				return 0;
			}
			if (*s == 'e' || *s == 'E')
			{
				sbyte *e = s + 1;
				if (*e == '-' || *e == '+')
					e++;
				// An exponent counts only if a digit follows, so "1e+" parses as 1 and ends at
				// 'e'.
				if (*e >= '0' && *e <= '9')
				{
					for (; *e >= '0' && *e <= '9'; e++)
					{
					}
					s = e;
				}
			}
			if (endptr != null)
				*endptr = s;
			string text = new string(start, 0, (int)(s - start));
			try
			{
				return double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
			}
			catch (OverflowException)
			{
				// HUGE_VAL with the sign
				return *start == '-' ? double.NegativeInfinity : double.PositiveInfinity;
			}
		}

		unsafe public static uint fwrite(sbyte *ptr, uint size, uint n, _file *fp)
		{
			if (fp == null || fp->__magic != 1179208774)
			{
				RTLibrary.RuntimeError(343);
			}
			byte[] data = new byte[size * n];
			Marshal.Copy((IntPtr)ptr, data, 0, data.Length);
			try
			{
				FileStream fs = FindFileStream(fp->fd);
				fs.Write(data, 0, data.Length);
				fs.Flush();
			}
			catch (Exception)
			{
				// Bit 16 is the error flag. A failed write reports 0 items, not a partial count.
				fp->__flag |= 16;
				return 0;
			}
			return n;
		}

		// Writes value into d in exponent form, [-]d.ddde+xx, with prec significant digits (e or E as
		// upper_e). flag 0 (as __gcvt, for %g, passes it) drops trailing zeros of the fraction, and
		// the point if none is left; otherwise they stay (%e).
		unsafe public static void __ecvt(double value, sbyte *d, int prec, int flag, int upper_e)
		{
			if (double.IsNaN(value) || double.IsInfinity(value))
			{
				string t = double.IsNaN(value) ? "nan" : value < 0 ? "-inf" : "inf";
				CopyStringToCharArray(upper_e != 0 ? t.ToUpper() : t, d, int.MaxValue);
				return;
			}
			// prec significant digits means prec - 1 after the point. For example 1234.5 with prec
			// 3 gives "1.23E+003", which is rewritten as "1.23e+03" with a two-digit exponent.
			string s = value.ToString("E" + (prec - 1), CultureInfo.InvariantCulture);
			int k = s.IndexOf('E');
			string mantissa = s.Substring(0, k);
			int exponent = int.Parse(s.Substring(k + 1), CultureInfo.InvariantCulture);
			if (flag == 0 && mantissa.IndexOf('.') >= 0)
				mantissa = mantissa.TrimEnd('0').TrimEnd('.');
			CopyStringToCharArray(mantissa + (upper_e != 0 ? "E" : "e") + (exponent < 0 ? "-" : "+") + Math.Abs(exponent).ToString("00"), d, int.MaxValue);
		}

		// Writes value into d in fixed form, [-]ddd.ddd. pt nonzero (%f): prec digits after the point;
		// pt zero (__gcvt, %g): prec significant digits. flag as for __ecvt.
		// GUESS: width (the field width of %g) is not needed here: FormatPrintf lays the field out (PadNumberField).
		unsafe public static void __fcvt(double value, sbyte *d, int prec, int flag, int width, short pt)
		{
			if (double.IsNaN(value) || double.IsInfinity(value))
			{
				// NaN and infinity take the text of __ecvt, always lower case here.
				__ecvt(value, d, prec, flag, 0);
				return;
			}
			if (pt == 0)
			{
				// Converts significant digits to digits after the point. For example 1234.5 with
				// prec 6 gives 6 - 1 - 3 = 2, so "1234.50", which flag 0 trims to "1234.5".
				prec -= 1 + (value == 0 ? 0 : (int)Math.Floor(log10(Math.Abs(value))));
				if (prec < 0)
					prec = 0;
			}
			string s = value.ToString("F" + prec, CultureInfo.InvariantCulture);
			if (flag == 0 && s.IndexOf('.') >= 0)
				s = s.TrimEnd('0').TrimEnd('.');
			CopyStringToCharArray(s, d, int.MaxValue);
		}

		// h_it_query_ (action 2) hands on the first length characters of its buffer.
		// GUESS: they are shown as a line on the console.
		unsafe public static void ShowQueryBuffer(Character *buffer, int length)
		{
			WriteConsoleLineN((sbyte *)buffer, length);
		}
	}
}
