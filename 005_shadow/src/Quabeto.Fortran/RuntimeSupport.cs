#if __MonoCS__
#else
namespace Quabeto.Fortran
{
	using System;
	using System.Runtime.InteropServices;
	using System.Reflection;
	using System.Windows.Forms;
	using System.Security;
	using System.IO;
	using System.Text;
	using System.Collections;

	public sealed class CLibrary
	{
		public unsafe static void __build_main_args(String [] args, ref Int32 ac, ref Byte **av)
		{
			String exec_path = Application.ExecutablePath;
			int total = exec_path.Length + 1;
			foreach (String s in args)
				total = checked(total + s.Length + 1);
			int ptrBytes = checked((args.Length + 2) * sizeof(Byte *));
			Byte *argptr = (Byte *) Marshal.AllocHGlobal(Math.Max(1024, total)).ToPointer();
			Byte *bptr = argptr;
			av = (Byte **) Marshal.AllocHGlobal(Math.Max(400, ptrBytes)).ToPointer();
			int len = exec_path.Length;
			*av = bptr;
			ac = 1;
			RTLibrary.StringToCharacter(exec_path, bptr, len);
			bptr += len;
			*bptr = 0;
			bptr++;
			foreach (String s in args)
			{
				len = s.Length;
				av[ac] = bptr;
				ac=ac+1;
				RTLibrary.StringToCharacter(s, bptr, len);
				bptr += len;
				*bptr = 0;
				bptr++;
			}
			Byte **lptr = av + ac;
			*(Int32 **) lptr = 0;
		}

		public unsafe static void StringToCharArray(String str, SByte *charArray, Int32 charArrayLen)
		{
			int len = str.Length;
			int i;
			charArrayLen--;
			for (i=0; i<len && i<charArrayLen; i++)
				*charArray++ = (SByte) str[i];
			*charArray = 0;
		}

		public static Int32 IndexOfNullInArrayList(ArrayList arrayList)
		{
			return (arrayList.IndexOf(null));
		}

		public static void NullArrayListItem(ArrayList arrayList, Int32 index)
		{
			arrayList[index] = null;
		}
	}

	public sealed class ColourConsole : TextWriter
	{
		[DllImport("SALFLIBC.dll", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurityAttribute()]
		static extern int SetConsoleColour(int col);

		[DllImport("SALFLIBC.dll", CallingConvention=CallingConvention.Cdecl), SuppressUnmanagedCodeSecurityAttribute()]
		static extern void ConsoleWrite(String s);
		[DllImport("SALFLIBC.dll", CallingConvention=CallingConvention.Cdecl), SuppressUnmanagedCodeSecurityAttribute()]
		static extern void ConsoleWriteChar(Char s);
		[DllImport("SALFLIBC.dll", CallingConvention=CallingConvention.Cdecl), SuppressUnmanagedCodeSecurityAttribute()]
		static extern bool ConsoleRedirected();
		[DllImport("SALFLIBC.dll", CallingConvention=CallingConvention.Cdecl), SuppressUnmanagedCodeSecurityAttribute()]
		static extern int ScreenWidth();
		[DllImport("SALFLIBC.dll", CallingConvention=CallingConvention.Cdecl), SuppressUnmanagedCodeSecurityAttribute()]
		static extern void ConsolePauseMode(int i);
		[DllImport("SALFLIBC.dll", CallingConvention=CallingConvention.Cdecl), SuppressUnmanagedCodeSecurityAttribute()]
		static extern void SetConsoleCursorPos(int x, int y);
		[DllImport("SALFLIBC.dll", CallingConvention=CallingConvention.Cdecl), SuppressUnmanagedCodeSecurityAttribute()]
		static extern void GetConsoleCursorPos(ref int x, ref int y);
		[DllImport("SALFLIBC.dll", CallingConvention=CallingConvention.Cdecl), SuppressUnmanagedCodeSecurityAttribute()]
		static extern int SetConsoleBackground(int c);
		[DllImport("SALFLIBC.dll", CallingConvention=CallingConvention.Cdecl), SuppressUnmanagedCodeSecurityAttribute()]
		static extern int ConsoleBufferMode(int c);

		public override void Write(Char chr)
		{
			ConsoleWriteChar(chr);
		}

		public override void Write(String str)
		{
			ConsoleWrite(str);
		}

		public override Encoding Encoding
		{
			get { return System.Text.Encoding.Default; }
		}

		public static TextColour SetColour(TextColour colour)
		{
			if (!RTLibrary.GetAllowSalflibc())
				return TextColour.LtGrey;

			return (TextColour) SetConsoleColour((Int32) colour);
		}

		public static TextColour SetBackground(TextColour colour)
		{
			if (!RTLibrary.GetAllowSalflibc())
				return TextColour.Black;

			return (TextColour) SetConsoleBackground((Int32) colour);
		}

		public static void SetCursorPos(Int32 x, Int32 y)
		{
			if (!RTLibrary.GetAllowSalflibc())
				return;

			SetConsoleCursorPos(x, y);
		}

		public static void GetCursorPos(ref Int32 x, ref Int32 y)
		{
			if (!RTLibrary.GetAllowSalflibc())
				return;

			GetConsoleCursorPos(ref x, ref y);
		}

		public static Boolean IsRedirected
		{
			get 
			{ 
				if (!RTLibrary.GetAllowSalflibc())
					return false;
				return ConsoleRedirected(); 
			}
		}

		public static Int32 Width
		{
			get 
			{ 
				if (!RTLibrary.GetAllowSalflibc())
					return 0;
				return ScreenWidth(); 
			}
		}

		public static Int32 PauseMode
		{
			set 
			{ 
				if (!RTLibrary.GetAllowSalflibc())
					return;

				ConsolePauseMode(value); 
			}
		}

		public ColourConsole() : base()
		{
			//Make sure SALFLIBC is loaded to load its Interop function pointers
			RTLibrary.InitLibrary();
			if (RTLibrary.GetAllowSalflibc())
				ConsoleBufferMode(0);
		}
	}

	public sealed class LinkUtils
	{
		static char[] sepChar;

		private static Assembly LoadAssemblyFromPath(String name, ref Boolean found_file)
		{
			String envPath = Environment.GetEnvironmentVariable("PATH");
			String[] envPaths = LinkUtils.SplitPaths(envPath);
			Int32 i = 0, len = envPaths.Length;
			Assembly ass = null;
			found_file = false;
			while (ass == null && i < len)
			{
				String path = envPaths[i++] + '\\' + name;
				if (File.Exists(path))
				{
					found_file = true;
					ass = Assembly.LoadFrom(path);
				}
				else
				{
					try
					{
						ass = Assembly.Load(path);
					}
					catch
					{
						ass = null;
					}
				}
			}
			return ass;
		}
		public static Assembly LoadAssembly(String name)
		{
			Boolean found_file = false;
			return LoadAssembly(name, ref found_file);
		}
		public static Assembly LoadAssembly(String name, ref Boolean found_file)
		{
			Assembly ass = null;

			//First attempt to load the supplied name as an assembly name
			try { 
				ass = Assembly.Load(name);
			} catch {
				//Now, by hand, look for a file and load it if it exists
				try
				{
					if (File.Exists(name))
					{
						found_file = true;
						ass = Assembly.LoadFrom(name);
					}
					else if (name.IndexOf('\\') == -1) 
						ass = LoadAssemblyFromPath(name, ref found_file);
				}
				catch
				{
					ass = null;
				}
			}
			if (ass == null)
			{
				try { 
					ass = Assembly.LoadWithPartialName(name);
				} catch {
					ass = null;
				}
			}
			return ass;
		}

		public unsafe static void strcpy(SByte *p, SByte *q)
		{
			while (*q != 0) 
				 *p++ = *q++;
			*p = 0;
		}

		public unsafe static void strcpy(SByte *p, String q)
		{
			int len = q.Length;
			for (int i=0; i<len; ) 
				 *p++ = (SByte) q[i++];
			*p = 0;
		}

		public unsafe static SByte *stpcpy(SByte *p, SByte *q)
		{
			while (*q != 0) 
				 *p++ = *q++;
			*p = 0;
			return p;
		}

		public unsafe static SByte *stpcpy(SByte *p, String q)
		{
			int len=q.Length;
			for (int i =0; i<len;i++) 
				 *p++ = (SByte) q[i];
			*p = 0;
			return p;
		}

		public unsafe static SByte *strend(SByte *p)
		{
			while (*p != 0) p++;
			return p;
		}

		static LinkUtils() 
		{
			//Make sure SALFLIBC is loaded to load its Interop function pointers
			RTLibrary.InitLibrary();
			sepChar = new char[1];
			sepChar[0] = ';';
		}
		public static String[] SplitPaths(String s)
		{
			if (s != null)
				return s.Split(sepChar);
			return null;
		}
	}

	public sealed class VString
	{
		public String val;
		public VString()
		{
			val = "";
		}
		public VString(String s)
		{
			val = s;
		}
		public VString(Char[] c)
		{
			val = new String(c);
		}
		unsafe public VString(SByte *s)
		{
			val = new String(s);
		}
		public VString(Char c, Int32 n)
		{
			val = new String(c, n);
		}

		unsafe public VString(Char *c, Int32 m, Int32 n)
		{
			val = new String(c, m, n);
		}
		public VString(Char []c, Int32 m, Int32 n)
		{
			val = new String(c, m, n);
		}
		unsafe public VString(SByte *s, Int32 m, Int32 n)
		{
			val = new String(s, m, n);
		}
		unsafe public VString(SByte *s, Int32 m, Int32 n, System.Text.Encoding e)
		{
			val = new String(s, m, n, e);
		}
		public Char this[Int32 index]
		{ 
			get { return val[index]; }
		}
		public Char Chars(Int32 index)
		{
			return val[index];
		}
		public Int32 Length
		{
			get { return val.Length; }
		}
		public override String ToString()
		{
			return val;
		}
		public static implicit operator VString (String str)
		{
			return new VString(str);
		}
		public static implicit operator String (VString str)
		{
			return str.val;
		}
	}
}
#endif
