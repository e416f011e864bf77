// The Console class in DotGnu/.NET has a serious deficit
// such that it's virtually impossible to do any kind of
// interesting Console app.  We really need to improve this
// easily.
//
using System;
using System.IO;
using System.Text;
using System.Security;
using System.Runtime.InteropServices;

namespace Quabeto.Fortran
{
    /// <summary>
    /// SALFLIBC Extension Library: Console Routines
    /// </summary>
	public sealed class ColourConsole : TextWriter
	{

		/////////////////////////
		// Native Declarations //
		/////////////////////////

        [DllImport("SALFLIBC.dll",CharSet=CharSet.Ansi,PreserveSig=true,CallingConvention=CallingConvention.Cdecl)]
        [SuppressUnmanagedCodeSecurity()]
        static private extern int SetConsoleColour(int col);

        /// <summary>
        /// Only these two Write overrides and the static members below reach the native library;
        /// every static member first checks GetAllowSalflibc, and the overrides do not.
        /// </summary>
        [DllImport("SALFLIBC.dll",CallingConvention=CallingConvention.Cdecl)]
        [SuppressUnmanagedCodeSecurity()]
        static private extern void ConsoleWrite(string s);

        [DllImport("SALFLIBC.dll",CallingConvention=CallingConvention.Cdecl)]
        [SuppressUnmanagedCodeSecurity()]
        static private extern void ConsoleWriteChar(Char s);

        [DllImport("SALFLIBC.dll",CharSet=CharSet.Ansi,CallingConvention=CallingConvention.Cdecl)]
        [SuppressUnmanagedCodeSecurity()]
        static private extern bool ConsoleRedirected();

		[DllImport("SALFLIBC.dll",CharSet=CharSet.Ansi,CallingConvention=CallingConvention.Cdecl)]
		[SuppressUnmanagedCodeSecurity()]
		static private extern int ScreenWidth(); 

        [DllImport("SALFLIBC.dll",CharSet=CharSet.Ansi,PreserveSig=true,CallingConvention=CallingConvention.Cdecl)]
        [SuppressUnmanagedCodeSecurity()]
        static private extern void ConsolePauseMode(int i);

        [DllImport("SALFLIBC.dll",CharSet=CharSet.Ansi,CallingConvention=CallingConvention.Cdecl)]
        [SuppressUnmanagedCodeSecurity()]
        static private extern void SetConsoleCursorPos(int x,int y);

        [DllImport("SALFLIBC.dll",CharSet=CharSet.Ansi,CallingConvention=CallingConvention.Cdecl)]
        [SuppressUnmanagedCodeSecurity()]
        static private extern void GetConsoleCursorPos(ref int x,ref int y);

        [DllImport("SALFLIBC.dll",CharSet=CharSet.Ansi,CallingConvention=CallingConvention.Cdecl)]
        [SuppressUnmanagedCodeSecurity()]
        static private extern int SetConsoleBackground(int c);

        [DllImport("SALFLIBC.dll",CharSet=CharSet.Ansi,CallingConvention=CallingConvention.Cdecl)]
        [SuppressUnmanagedCodeSecurity()]
        static private extern int ConsoleBufferMode(int c);

		////////////////////////
		// System.IO.Console  //
		////////////////////////

		public override void Write(Char chr)
		{
            // TextWriter's other char and char-array overloads reach the console through this
            // override.
            ConsoleWriteChar(chr);
		}

        /// <summary>
        /// Overriding this sends a whole string to the native side in one call instead of one call
        /// per character.
        /// </summary>
        public override void Write(string str)
        {
        	ConsoleWrite(str);
		}

		/// <summary>
		/// Reports the process default encoding, the ANSI code page on the .NET Framework, as the
		/// writer's encoding.
		/// </summary>
		public override Encoding Encoding {
			get {
				return Encoding.Default;
			}
		}

		public ColourConsole()
		{
			// Initialises the runtime library before GetAllowSalflibc is queried, because that
			// flag is read from it.
			RTLibrary.InitLibrary();
            // The buffer mode is changed only when the native library is allowed. Otherwise
            // construction succeeds without any native call.
            if (RTLibrary.GetAllowSalflibc()) ConsoleBufferMode(0); 
        }

		//////////////////////
		// SECLib functions //
		//////////////////////

		public static TextColour SetColour(TextColour colour)
		{
            // With the native library disallowed, nothing changes and LtGrey is returned as the
            // colour result. Otherwise the native int result is cast straight to TextColour.
            if (!RTLibrary.GetAllowSalflibc()) return TextColour.LtGrey;
			return (TextColour)SetConsoleColour((int)colour);
		}

		public static TextColour SetBackground(TextColour colour)
		{
            // The disallowed path returns Black without any native call, just as SetColour returns
            // LtGrey.
            if (!RTLibrary.GetAllowSalflibc()) return TextColour.Black;
			return (TextColour)SetConsoleBackground((int)colour);
		}

		public static void SetCursorPos(int x, int y)
		{
            if (RTLibrary.GetAllowSalflibc()) SetConsoleCursorPos(x, y);
		}

		public static void GetCursorPos(ref int x, ref int y)
		{
            // When disallowed, x and y keep whatever values the caller passed in.
            if (RTLibrary.GetAllowSalflibc()) GetConsoleCursorPos(ref x, ref y);
		}

		public static bool IsRedirected 
		{
			get {
                // Reports not redirected when the native library is disallowed.
                if (!RTLibrary.GetAllowSalflibc()) return false;
				return ConsoleRedirected();
			}
		}

		public static int Width
		{
			get {
                // A width of 0 means the native library is disallowed, so callers that divide or
                // lay out by width must handle 0.
                if (!RTLibrary.GetAllowSalflibc()) return 0;
                return ScreenWidth();
			}
		}

        /// <summary>
        /// Write-only property. When the native library is disallowed, the assignment is silently
        /// ignored.
        /// </summary>
        public static int PauseMode
        {
        	set {
                if (RTLibrary.GetAllowSalflibc()) ConsolePauseMode(value);
			}
        }

	}

}
