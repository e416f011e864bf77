using System;
using System.IO;
using System.Threading;
using System.Collections;
using System.Runtime.InteropServices;
using FTN95;

namespace Quabeto.Fortran
{
	public sealed partial class RTLibrary1
	{
		public delegate int ClearwinCallback();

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
				__lcase_table[i] = (byte)((i >= 'A' && i <= 'Z') ? i + 32 : i);
				__ucase_table[i] = (byte)((i >= 'a' && i <= 'z') ? i - 32 : i);
			}
			commonNamesFlag = (byte *)__New(4);
			*((int *)commonNamesFlag) = 0;
			all_fs = new FileStream[256];
			stdin = (_file **)__New((uint)sizeof(_file *));
			stdout = (_file **)__New((uint)sizeof(_file *));
			*stdin = mj();
			(*stdin)->__flag = 1 | 4;
			// Mono (the runtime this library runs on here) hands the standard streams on as FileStreams.
			(*stdin)->fd = OpenFileSlot((FileStream)Console.OpenStandardInput(1));
			*stdout = mj();
			(*stdout)->__flag = 2 | 4;
			(*stdout)->fd = OpenFileSlot((FileStream)Console.OpenStandardOutput(1));
		}

		unsafe public static int CALL_CALLBACK(int *n)
		{
			// *n is the address of a ClearWin+ callback, an INTEGER function without arguments, as the
			// window code (here the SALFLIBC stand-in, which has no windows) hands it on: call it.
			return ((ClearwinCallback)Marshal.GetDelegateForFunctionPointer((IntPtr)(*n), typeof(ClearwinCallback)))();
		}

		unsafe public static int mi(sbyte *buffer, sbyte *format, __varargs *va)
		{
			throw new NotImplementedException("RTLibrary1.mi");
		}

		unsafe public static _file *mj()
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
				if (*s == (sbyte)c)
					return s;
				if (*s == 0)
					return null;
			}
		}

		unsafe public static int strtol(sbyte *nptr, sbyte **endptr, int radix)
		{
			throw new NotImplementedException("RTLibrary1.strtol");
		}

		unsafe public static double strtod(sbyte *nptr, sbyte **endptr)
		{
			throw new NotImplementedException("RTLibrary1.strtod");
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
				fp->__flag |= 16;
				return 0;
			}
			return n;
		}

		unsafe public static void __ecvt(double value, sbyte *d, int prec, int flag, int upper_e)
		{
			throw new NotImplementedException("RTLibrary1.__ecvt");
		}

		unsafe public static void __fcvt(double value, sbyte *d, int prec, int flag, int width, short pt)
		{
			throw new NotImplementedException("RTLibrary1.__fcvt");
		}

		unsafe public static void hr(Character *buffer, int length)
		{
			throw new NotImplementedException("RTLibrary1.hr");
		}
	}
}
