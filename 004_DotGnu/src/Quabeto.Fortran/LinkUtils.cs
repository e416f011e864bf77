using System;
using System.Reflection;
using System.IO;
using System.Security;

namespace Quabeto.Fortran
{
    /// <summary>
    /// utility routines used by the linker
    /// </summary>
	public sealed class LinkUtils
	{
		private static char[] sepChar;

		///
		/// Loads an assembly from the paths given in the PATH.
		/// 
		/// Used to work around a bug in Microsoft's .NET loader in 
		/// which LoadWithPartialName does not read the PATH.
		///
		private static Assembly LoadAssemblyFromPath(string name, ref bool found_file)
		{
			// PATH directories are tried in order.
			string path = System.Environment.GetEnvironmentVariable("PATH");
			string[] paths = LinkUtils.SplitPaths(path);

			Assembly a = null;
			found_file = false;

			int i = 0;
			int n = paths.Length;
			// Stops at the first directory that yields an assembly. A file found on disk is loaded
			// with LoadFrom; otherwise Assembly.Load is tried with the combined path, and any
			// failure there is ignored.
			while ( a == null && i < n )
			{
				string f = paths[i]+Path.DirectorySeparatorChar+name;
				if ( File.Exists(f) )
				{
					found_file = true;
					a = System.Reflection.Assembly.LoadFrom(f);
				}
				else
				{
					try
					{
						a = System.Reflection.Assembly.Load(f);
					}
					catch { a = null; }
				}
				i++;
			}
			return a;
		}

		///
		/// Loads the given assembly. 
		/// 
		public static Assembly LoadAssembly( string name )
		{
			bool found_file = false;
			return LoadAssembly(name,ref found_file);
		}

		///
		/// Loads the given assembly. 
		/// 
		public static Assembly LoadAssembly( string name, ref bool found_file )
		{
			// The order is: load by identity, then as a file path, then a PATH search for bare
			// names, and finally LoadWithPartialName. Returns null when all of them fail.
			Assembly a = null;

			try
			{
				a = System.Reflection.Assembly.Load(name);
			}
			catch
			{ 
				try
				{
					if ( File.Exists(name) ) 
					{
						found_file = true;
						a = System.Reflection.Assembly.LoadFrom(name);
					}
					else
					{
						// A name containing a backslash is taken as a path, so it is not searched
						// for on PATH.
						if ( name.IndexOf('\\') == -1 ) 
						{
							a = LoadAssemblyFromPath(name,ref found_file);
						}
					}
				} 
				catch { a = null; }
			}

			if ( a == null ) 
			{
				try
				{
					a = System.Reflection.Assembly.LoadWithPartialName(name);
				}
				catch { a = null; }
			}

			return a;
		}

        public static unsafe void strcpy(sbyte *p,sbyte *q)
        {
            unsafe
            {
                while ( *q != 0 ) *p++ = *q++;
                *p = 0;
            }
        }

        /// <summary>
        /// Each char is stored as its low byte, and the result is NUL-terminated.
        /// </summary>
        public static unsafe void strcpy(sbyte *p,string q)
        {
            unsafe
            {
                int n = q.Length;
                int i = 0;
                while ( i < n ) 
                {
                    *p++ = (sbyte)q[i];
                    i++;
                }
                *p = 0;
            }
        }

        /// <summary>
        /// Returns a pointer to the terminating NUL it wrote, so the next copy can continue from
        /// there.
        /// </summary>
        public static unsafe sbyte* stpcpy(sbyte *p,sbyte *q)
        {
            unsafe
            {
                while ( *q != 0 ) *p++ = *q++;
                *p = 0;
                return p;
            }
        }

        public static unsafe sbyte* stpcpy(sbyte *p,string q)
        {
            unsafe
            {
                int n = q.Length;
                int i = 0;
                while ( i < n ) 
                {
                    *p++ = (sbyte)q[i];
                    i++;
                }
                *p = 0;
                return p;
            }
        }

        /// <summary>
        /// Returns a pointer to the NUL at the end of the string.
        /// </summary>
        public static unsafe sbyte* strend(sbyte *p)
        {
            unsafe
            {
                while ( *p != 0 ) p = p + 1;
                return p;
            }
        }

		// Mono doesn't split paths into an array unless you either
		//     (a) add the file or (b) give a string separator as argument
		public static string[] SplitPaths(string s)
		{
		   if ( s != null ) // null breaks our runtime
		   {
			  // Empty entries are kept, so "a;;b" yields three paths, one of them empty.
			  return s.Split(sepChar);
		   }
           else
           {
              return null;
           }
		}

		static LinkUtils() 
		{
			// Makes sure the runtime library is initialised before any linker routine runs.
			RTLibrary.InitLibrary();
			sepChar=new char[1];
			sepChar[0]=Path.PathSeparator;
		}
	}

}
