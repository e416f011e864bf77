/*
 * Provides the runtime support that compiled Fortran code on .NET calls into: numeric and string
 * intrinsics, character copying with blank padding, heap allocation, command-line and clock
 * queries, random numbers, and check-mode tests that raise CheckException or RuntimeException with
 * numbered messages. The static constructor runs InitLibrary once. InitLibrary snapshots the
 * command line, creates the locks, reads the traceback option, and, when Options.allowSalflibc is
 * true, starts the native SALFLIBC library and registers managed callbacks with it.
 * Character-function results and the concatenation cursor live in either thread-static or shared
 * static fields, chosen on each call by isMultiThreaded. A value stored in one mode is therefore
 * only visible to a later call made in the same mode. Check mode relies on the 0x80 byte pattern
 * that AllocateC and UndefArrayInit write and that UndefCheck and FullUndefCheck look for.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using System.Threading;
using System.Collections;
using System.Reflection;
using System.Security;
using Microsoft.Win32;

namespace Quabeto.Fortran {
public sealed class RTLibrary {

   /// <summary>
   /// The native entry points are bound by exported name in SALFLIBC.dll with the cdecl convention.
   /// InitLibrary, ExitCleanup and ReportUnhandledException call them only when
   /// Options.allowSalflibc is true.
   /// </summary>
   [DllImport("SALFLIBC.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="__com_plus_initialise"),
    SuppressUnmanagedCodeSecurity]
   private static extern void __com_plus_initialise(IntPtr hin);

   [DllImport("SALFLIBC.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="__FTN95INIT2_"),
    SuppressUnmanagedCodeSecurity]
   private static extern void __FTN95INIT2_();

   [DllImport("SALFLIBC.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="quabeto_error_report"),
    SuppressUnmanagedCodeSecurity]
   private static extern void quabeto_error_report(string s1, string s2, string s3);

   [DllImport("SALFLIBC.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="__dotnetexit"),
    SuppressUnmanagedCodeSecurity]
   private static extern void __dotnetexit();

   [DllImport("SALFLIBC.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="msil_break_to_debugger"),
    SuppressUnmanagedCodeSecurity]
   private static extern void msil_break_to_debugger();

   /// <summary>
   /// Native code keeps the function pointer made from this delegate, so InitLibrary also stores
   /// the delegate in a static field for the life of the class.
   /// </summary>
   [DllImport("SALFLIBC.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="__setup_error_handler"),
    SuppressUnmanagedCodeSecurity]
   unsafe private static extern void __setup_error_handler(runtime_error_callback c);

   [DllImport("SALFLIBC.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="__setup_open_to_window_handler"),
    SuppressUnmanagedCodeSecurity]
   unsafe private static extern void __setup_open_to_window_handler(open_to_window_handler c);

   [DllImport("SALFLIBC.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="__setup_clearwin_callback_handler"),
    SuppressUnmanagedCodeSecurity]
   unsafe private static extern void __setup_clearwin_callback_handler(clearwin_callback c);

   [DllImport("SALFLIBC.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="__display_personal_banner"),
    SuppressUnmanagedCodeSecurity]
   private static extern void __display_personal_banner();

   /// <summary>
   /// Runs before the first use of any RTLibrary member, so every entry point sees an initialised
   /// library. The libInitialised flag turns any later explicit InitLibrary call into a no-op.
   /// </summary>
   static RTLibrary() {
      RTLibrary.InitLibrary();
   }

   /// <summary>
   /// Reading or setting Options does not run RTLibrary's static constructor, so a host can choose
   /// the setting before InitLibrary reads it.
   /// </summary>
   public class Options
   {
      /// <summary>
      /// Latch that makes SetAllowSalflibc take effect only on its first call; every later call is
      /// ignored.
      /// </summary>
      private static bool allowSalflibcSet = false;

      public static bool allowSalflibc = true;

      /// <summary>
      /// Example: SetAllowSalflibc(0) followed by SetAllowSalflibc(1) leaves allowSalflibc false,
      /// because the first call set the latch.
      /// </summary>
      public static void SetAllowSalflibc(int val)
      {
         if (allowSalflibcSet == false)
         {
            // Any nonzero value counts as true.
            allowSalflibc = val != 0;
            allowSalflibcSet = true;
         }
      }
   }
   
   /// <summary>
   /// Set at the very start of InitLibrary, before any work, so a nested or repeated call returns
   /// at once instead of initialising twice.
   /// </summary>
   public static bool libInitialised = false;
   /// <summary>
   /// When true, Stop throws StopException instead of printing the message and exiting.
   /// </summary>
   private static bool traceback_option = false;

   public static MethodInfo MathematicaNotebookAbortHook;
   public static MethodInfo MathematicaNotebookExecuteHook;
   public static MethodInfo MathematicaNotebookPrintHook;

   /// <summary>
   /// ThreadStatic gives each thread its own copy of mtAlternateReturn, while AlternateReturn is a
   /// single value shared by all threads.
   /// </summary>
   [ThreadStatic] public static int mtAlternateReturn;
   public static int AlternateReturn;

   /// <summary>
   /// Order matters here: the command-line strings and locks must exist before anything else runs.
   /// The native library is initialised next, and only when allowed. C I/O is initialised last and
   /// unconditionally.
   /// </summary>
   public static unsafe void InitLibrary() {
      if (libInitialised) return;
      // Setting the flag first means that a re-entrant call made during the steps below returns
      // instead of repeating them.
      libInitialised = true;

      // The first call builds WholeCommandLine from every argument, including the program path.
      // The second builds ShortCommandLine from argument 1 onward. Both calls refresh the
      // CommandLine array.
      FixCommandLine(false);
      FixCommandLine(true);

      string s;
      // The lock objects exist only after this point, so EnterSystemLock and the Monitor calls on
      // user_lock depend on InitLibrary having run.
      system_lock = new object();
      system_lock_count = 0;
      user_lock = new object();
      // Wrapping the variable in semicolons lets ";traceback;" match a whole item at any position.
      // Example: "debug;traceback" becomes ";debug;traceback;", which matches. An unset variable
      // yields ";;", which does not match.
      s = ";" + Environment.GetEnvironmentVariable("SALFENVAR") + ";";
      if (s != null) if (s.IndexOf(";traceback;") >= 0) 
         traceback_option = true;

      // This whole native block is skipped when allowSalflibc is false; only the C I/O
      // initialisation below still runs.
      if (Options.allowSalflibc)
      {
         IntPtr hi = IntPtr.Zero;
         Assembly a;
         // When there is no managed entry assembly, or no module handle is found, hi stays
         // IntPtr.Zero and is passed to native code as is.
         a = Assembly.GetEntryAssembly();
         if (a != null) {
            Module m;
            m = a.GetModules()[0];
            if (m != null)
               hi = Marshal.GetHINSTANCE(m);
         }

         // The two native initialisation calls run before any managed handlers are registered.
         __com_plus_initialise(hi);
         __FTN95INIT2_();
         // The assignment inside each argument stores the delegate in its static field before
         // native code receives it. The error handler binds to the private RuntimeError(int,
         // sbyte*) overload, the only one whose signature matches runtime_error_callback.
         __setup_error_handler(
            error_callback = new runtime_error_callback(RuntimeError));
         __setup_open_to_window_handler(
            window_handler = new open_to_window_handler(open_to_window));
         __setup_clearwin_callback_handler(
            clearwin_handler = new clearwin_callback(handle_clearwin_callback));
      }
      // Runs whether or not the native library is allowed.
      Quabeto.Fortran.RTLibrary1.__init_c_io();
   }

   /// <summary>
   /// EnterSystemLock, ExitSystemLock and CleanupSystemLock use this as their monitor. The field is
   /// public, so callers can also lock on it directly.
   /// </summary>
   public static object system_lock;
   /// <summary>
   /// Counts Enter calls minus Exit calls. EnterSystemLock and ExitSystemLock change it only while
   /// the monitor is held. CleanupSystemLock uses it to decide whether to release an outstanding
   /// hold.
   /// </summary>
   private static int system_lock_count = 0;

   public static object user_lock;

   /// <summary>
   /// Returns the Complex16 as a boxed object, for callers that pass complex values as object.
   /// </summary>
   public static object boxed_complex16(double d1, double d2) {
      Complex16 z;
      z.Real = d1;
      z.Imaginary = d2;
      return z;
   }

   /// <summary>
   /// Reverse of boxed_complex16. The cast throws InvalidCastException unless the object is a boxed
   /// Complex16. The result is always two doubles: real part, then imaginary part.
   /// </summary>
   public static double[] unbox_complex16(object boxed) {
      Complex16 c = (Complex16)boxed;
      return new double[] {c.Real, c.Imaginary};
   }

   // GUESS: compiled code hands over the array's address as a 64-bit integer (an int loses its high half here).
   public static unsafe object box_complex16_array1(long xdata, int n) {
      // Reads 2*n consecutive doubles, interleaved as real and imaginary parts. Example: n=2 reads
      // p[0..3] into (p[0],p[1]) and (p[2],p[3]).
      double* p = (double*)xdata;
      Complex16[] res = new Complex16[n];
      int i;
      for (i=0; i<n; i++) {
         res[i].Real = *p++;
         res[i].Imaginary = *p++;
      }
      return res;
   }

   /// <summary>
   /// Row-major order, with the last index varying fastest. Example: for n1=2 and n2=3, element
   /// [1,0] takes doubles 6 and 7 (0-based).
   /// </summary>
   public static unsafe object box_complex16_array2(long xdata, int n1, int n2) {
      double* p = (double*) xdata;
      Complex16[,] res = new Complex16[n1,n2];
      int i1, i2;
      for (i1=0; i1<n1; i1++)
         for (i2=0; i2<n2; i2++) {
            res[i1,i2].Real = *p++;
            res[i1,i2].Imaginary = *p++;
         }
      return res;
   }

   /// <summary>
   /// Same layout with three indices; reads n1*n2*n3*2 doubles in total.
   /// </summary>
   public static unsafe object box_complex16_array3(long xdata, int n1, int n2, int n3) {
      double* p = (double*) xdata;
      Complex16[,,] res = new Complex16[n1,n2,n3];
      int i1, i2, i3;
      for (i1=0; i1<n1; i1++)
         for (i2=0; i2<n2; i2++)
            for (i3=0; i3<n3; i3++) {
               res[i1,i2,i3].Real = *p++;
               res[i1,i2,i3].Imaginary = *p++;
            }
      return res;
   }

   // If I knew how to cast array to a Complex16[], then this function and the
   // two above along with the rank would not be necessary.
   public static double[] unbox_complex16_array(object boxed) {
      // Stays null when the array's rank is not 1, 2 or 3, so the caller receives null.
      double[] res = null;
      Array temp = (Array)boxed;
      // Just to check only that boxed is an array. 
      switch (temp.Rank) {
         // Each case casts to the exact Complex16 array type for its rank. The cast throws
         // InvalidCastException if the elements are of any other type.
         case 1: {
            Complex16[] x1 = (Complex16[])boxed;
            int n1 = x1.Length;
            res = new double[n1*2];
            int i1;
            int k=0;
            for (i1=0; i1<n1; i1++) {
               res[k++]=x1[i1].Real;
               res[k++]=x1[i1].Imaginary;
            }
            break; }
         case 2: {
            Complex16[,] x2 = (Complex16[,])boxed;
            // GetUpperBound+1 equals the length because arrays made by the box_complex16_array
            // methods have zero lower bounds.
            int n1 = x2.GetUpperBound(0)+1;
            int n2 = x2.GetUpperBound(1)+1;
            // Writes real then imaginary, last index fastest, which is the same order the box
            // methods read. A box/unbox round trip therefore restores the original layout.
            res = new double[n1*n2*2];
            int i1, i2;
            int k=0;
            for (i1=0; i1<n1; i1++)
               for (i2=0; i2<n2; i2++) {
                  res[k++]=x2[i1,i2].Real;
                  res[k++]=x2[i1,i2].Imaginary;
               }
            break; }
         case 3: {
            Complex16[,,] x3 = (Complex16[,,])boxed;
            int n1 = x3.GetUpperBound(0)+1;
            int n2 = x3.GetUpperBound(1)+1;
            int n3 = x3.GetUpperBound(2)+1;
            // Two doubles per element. Example: a 2x3x4 array yields 48 doubles.
            res = new double[n1*n2*n3*2];
            int i1, i2, i3;
            int k=0;
            for (i1=0; i1<n1; i1++)
               for (i2=0; i2<n2; i2++)
                  for (i3=0; i3<n3; i3++) {
                     res[k++]=x3[i1,i2,i3].Real;
                     res[k++]=x3[i1,i2,i3].Imaginary;
                  }
            break; }
      }
      return res;
   }

   /// <summary>
   /// Closes all Fortran units first, so buffered output is written before the native library's
   /// exit routine runs. Stop, and Pause when Cancel is chosen, call this before ending the
   /// process.
   /// </summary>
   public static void ExitCleanup()
   {
      Quabeto.Fortran.RTLibrary1.CloseAllUnits();
      if (Options.allowSalflibc) __dotnetexit();
   }

   /// <summary>
   /// The count is incremented only after the monitor is acquired. ExitSystemLock decrements it
   /// before releasing, so the count never changes without the lock held.
   /// </summary>
   public static void EnterSystemLock()
   {
      Monitor.Enter(system_lock);
      system_lock_count++;
   }
   public static void ExitSystemLock()
   {
      system_lock_count--;
      Monitor.Exit(system_lock);
   }

   public static void SetAllowSalflibc(int val)
   {
   }

   public static bool GetAllowSalflibc()
   {
     return Options.allowSalflibc;
   }

   /// <summary>
   /// Enter is re-entrant, so a thread already holding the lock gets one extra hold here. Trace
   /// with a count of 1: Enter raises the hold depth to 2, the count&gt;0 branch releases one hold,
   /// the count is zeroed, and the final Exit frees the lock completely.
   /// </summary>
   public static void CleanupSystemLock()
   {
      Monitor.Enter(system_lock);
      if (system_lock_count > 0)
         Monitor.Exit(system_lock);
      system_lock_count = 0;
      Monitor.Exit(system_lock);
   }

   /// <summary>
   /// These delegate signatures are the callback shapes handed to SALFLIBC in InitLibrary.
   /// </summary>
   public delegate int clearwin_callback(int fptr);
   public unsafe delegate void open_to_window_handler(short* lu, int* window);
   public unsafe delegate void runtime_error_callback(int x, sbyte* ei);
   // the delegates handed to SALFLIBC, kept alive for as long as native code may call them
   private static runtime_error_callback error_callback;
   private static open_to_window_handler window_handler;
   private static clearwin_callback clearwin_handler;
   
   /// <summary>
   /// Passes the address of its own parameter; that pointer is valid only until this call returns.
   /// </summary>
   public unsafe static int handle_clearwin_callback(int n) {
      return Quabeto.Fortran.RTLibrary1.CALL_CALLBACK(&n);
   }

   /// <summary>
   /// Forwards the native open-to-window request to RTLibrary1 with the same pointers.
   /// </summary>
   public unsafe static void open_to_window(short* lu, int* window) {
      Quabeto.Fortran.RTLibrary1.OpenToWindow(lu, window);
   }

   /// <summary>
   /// Reports an unhandled exception's type, message and stack trace, either through the native
   /// reporter or a managed dialog, depending on allowSalflibc.
   /// </summary>
   public static void ReportUnhandledException(Exception e)
   {
      Microsoft.Win32.RegistryKey key;
      object launch_setting;
      // The registry key may not exist. In that case launch_setting stays null, which counts as
      // permission to report.
      key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"software\microsoft\.NETFramework");
      launch_setting = key == null ? null : key.GetValue("DbgJITDebugLaunchSetting");
      if (key != null) key.Close();
      // The else pairs with the inner if, so allowSalflibc only selects the reporter. When the
      // registry value exists and is not 1, nothing is reported at all. The (int) cast expects a
      // DWORD value.
      if (launch_setting==null || ((int) launch_setting)==1)
         if (Options.allowSalflibc)
            quabeto_error_report(e.GetType().ToString(), e.Message, e.StackTrace);
         else
            Dialogs.DisplayErrorReport(e.GetType().ToString(), e.Message, e.StackTrace);
   }

   //
   //----------------------- GENERATE EXCEPTION -----------------------
   //
   public unsafe static void RaiseUserException(byte* q, int n) {
      // Converts the n bytes at q into a string and throws, so this method never returns normally.
      throw new UserException(CharacterToString(q, n));
   }

   //
   //--------------------------- SAY INTRINSIC ---------------------------
   //
   
   private static string SayintUnder100(int n) {
      // Covers 0 through 19, so any n up to 19 indexes the table directly.
      string[] ones = 
      {
         "zero", "one", "two", "three", "four", "five", "six", "seven", "eight", "nine",
         "ten", "eleven", "twelve", "thirteen", "fourteen", "fifteen", "sixteen",
         "seventeen", "eighteen", "nineteen"
      };
      string[] tens = 
      {
         "twenty", "thirty", "forty", "fifty", "sixty",
         "seventy", "eighty", "ninety"
      };
      // Example: 47 gives tens[4-2] = "forty" and ones[7], producing "forty seven". 40 returns
      // "forty" alone.
      if (n <= 19) return ones[n];
      int r = n%10;
      if (r==0) return tens[n/10-2];
      return tens[n/10-2]+ " " + ones[r];
   }

   /// <summary>
   /// Example: 305 gives "three hundred and five", while 300 gives just "three hundred".
   /// </summary>
   private static string SayintUnder1000(int n) {
      if (n >= 100) {
         string s = SayintUnder100(n/100) + " hundred";
         int r = n%100;
         if (r != 0) s = s + " and " + SayintUnder100(n%100);
         return s;
      }
      return SayintUnder100(n);
   }
   
   /// <summary>
   /// "and" is added only when the remainder is below 100. Example: 2005 gives "two thousand and
   /// five", while 2105 gives "two thousand one hundred and five".
   /// </summary>
   private static string SayintUnder1000000(int n) {
      if (n >= 1000) {
         string s = SayintUnder1000(n/1000) + " thousand";
         int r = n%1000;
         if (r > 0) {
            s = s + " ";
            if (r < 100) s = s + "and ";
            s = s + SayintUnder1000(r);
         }
         return s;
      }
      return SayintUnder1000(n);
   }
   
   /// <summary>
   /// Spells an int in English words, working down through billions, millions, then thousands and
   /// below. Example: 1000000005 gives "one billion", the remainder 5 is below 100 so "and " is
   /// added, giving "one billion and five".
   /// </summary>
   public static string Sayint(int n) {
      string s = "";
      if (n < 0) {
         n = -n;
         s = "minus ";
      }
      // Adds the billions part, then falls through with the remainder so the millions and lower
      // tiers can append to it.
      if (n >= 1000000000) {
         s = s + SayintUnder1000000(n/1000000000) + " billion";
         n=n%1000000000;
         if (n == 0) return s;
         s = s + " ";
         if (n < 100) s = s + "and ";
      }
      // The millions branch returns directly and finishes the remainder with SayintUnder1000000,
      // so the final line only handles values below one million.
      if (n >= 1000000) {
         s = s + SayintUnder1000000(n/1000000) + " million";
         int r = n%1000000;
         if (r > 0) {
            s = s + " ";
            if (r < 100) s = s + "and ";
            s = s + SayintUnder1000000(r);
            return s;
         }
         return s;
      }
      return s + SayintUnder1000000(n);
}

   //
   //-------------------------- RUNTIME ERRORS ---------------------------
   //

   private static RuntimeException NewRuntimeException(int n) {
      int n1=n;
      if (n < 0 || n >= ErrorMessages.Text.Length) n1=0;
      string s = String.Format("{0}: {1}", n, ErrorMessages.Text[n1]);
      return new RuntimeException(s);
   }
   
   /// <summary>
   /// Always throws. This overload is for numbered messages; the string overload below uses the
   /// message as given.
   /// </summary>
   public static void RuntimeError(int n) {
      throw NewRuntimeException(n);
   }

   public static void RuntimeError(string message)
   {
      throw new RuntimeException(message);
   }

   //
   //---------------------------- CHECK MODE ----------------------------
   //

   private static CheckException NewCheckException(int n) {
      int n1=n;
      if (n < 0 || n >= ErrorMessages.Text.Length) n1=0;
      string s = String.Format("{0}: {1}", n, ErrorMessages.Text[n1]);
      return new CheckException(s);
   }
   
   /// <summary>
   /// Error 29 with the routine name substituted for its %1 placeholder by the two-argument
   /// NewRuntimeException.
   /// </summary>
   public static void ReportMissingRoutine(string name) {
      throw NewRuntimeException(29, name);
   }   
   
   /// <summary>
   /// Bound in InitLibrary as the native error callback. extra_info is read as a null-terminated
   /// byte string and placed after the error number.
   /// </summary>
   unsafe private static void RuntimeError(int n, sbyte* extra_info) {
      string s = String.Format("{0}: {1}", n, new string(extra_info));
      throw new RuntimeException(s);
   }
   
   /// <summary>
   /// When true, the alternate-address methods write trace lines to the console.
   /// </summary>
   private static bool debugging_check_mode = false;
   /// <summary>
   /// Replaces the %1 placeholder in the message with o's text; a null o becomes an empty string.
   /// </summary>
   private static RuntimeException NewRuntimeException(int n, object o) {
      int n1=n;
      if (n >= ErrorMessages.Text.Length || n < 0) n1=0;
      if (o == null) o = "";
      string s = String.Format("{0}: {1}",
         n, ErrorMessages.Text[n1].Replace("%1", o.ToString()));
      return new RuntimeException(s);
   }

   /// <summary>
   /// Unlike the runtime variant, o is appended after the message text rather than substituted into
   /// it. Example: CheckConformance passes " (rank 1 sizes are 3 and 4)".
   /// </summary>
   private static CheckException NewCheckException(int n, object o) {
      int n1=n;
      if (n >= ErrorMessages.Text.Length || n < 0) n1=0;
      if (o == null) o = "";
      string s = String.Format("{0}: {1}{2}",
         n, ErrorMessages.Text[n1], o);
      return new CheckException(s);
   }

   /// <summary>
   /// Table of saved addresses indexed by argument position. It is created on first save with room
   /// for 1000 entries.
   /// </summary>
   private static int[] alt_addresses=null;
   /// <summary>
   /// Position of the most recent save. -1 means nothing is pending, and the Get and Test methods
   /// then fall back to their defaults.
   /// </summary>
   private static int alt_ptr=-1;

   /// <summary>
   /// Only clears the pending marker; the saved table entries stay in place but are ignored until
   /// the next save.
   /// </summary>
   public static void CancelCheckModeInfo() {
      alt_ptr=-1;
   }
   
   /// <summary>
   /// A pos outside 0..999 throws IndexOutOfRangeException. Each save makes pos the pending
   /// position, replacing any earlier one.
   /// </summary>
   public static void SaveAlternateAddress(int a, int pos) {
      if (alt_addresses == null) alt_addresses = new int[1000];
      alt_addresses[pos] = a;
      alt_ptr = pos;
      if (debugging_check_mode)
         Console.WriteLine("Saving " + a.ToString("X") + "   " + alt_ptr);
   }

   /// <summary>
   /// Returns the saved value for pos while a save is pending. Fetching the pending position clears
   /// it. Example: saves at 0 and 1 leave alt_ptr=1; getting pos 0 returns table[0] and keeps it;
   /// getting pos 1 returns table[1] and sets alt_ptr to -1.
   /// </summary>
   public static int GetScalarAlternateAddress(int pos, int address) {
      int va;
      if (alt_addresses == null || alt_ptr == -1) return address;
      // Once the last-saved position has been read, later lookups for any position return the
      // caller's own address.
      if (pos == alt_ptr) alt_ptr = -1;
      va = alt_addresses[pos];
      if (debugging_check_mode)
         Console.WriteLine("Getting " + va.ToString("X") + "  pos=" + pos + " alt_ptr=" + alt_ptr);
      return va;
   }
   
   /// <summary>
   /// Computes the end address address+size and checks it against the saved limit for pos. With
   /// nothing pending it simply returns the end address.
   /// </summary>
   public static int TestArrayAlternateAddress(int pos, int address, int size) {
      int bnd;
      if (debugging_check_mode)
         Console.WriteLine("TestArrayAlternateAddress(pos=" + pos + ", address=" + address.ToString("X") +
            ", size=" + size + ")");
      if (alt_addresses == null || alt_ptr == -1) return address + size;
      if (pos == alt_ptr) alt_ptr = -1;
      int va = alt_addresses[pos];
      bnd = address+size;
      if (debugging_check_mode)
         Console.WriteLine("address=" + address.ToString("X") + " Size = " + size + " " + (va-address));
      // The top bit of va is ignored in the comparison. Example: address 0x1000, size 0x20 and va
      // 0x1010 give an end of 0x1020, which is above 0x1010, so error 19 is thrown naming argument
      // "one" for pos 0.
      if (bnd>(va&0x7fffffff)) throw NewRuntimeException(19, Sayint(pos+1));
      // The top bit of the saved value is carried into the result. Example: va 0x80002000 passes
      // the test for end 0x1020 and returns 0x80001020.
      if (va<0) bnd |= unchecked((int) 0x80000000);
      return bnd;
   }
      
   /// <summary>
   /// Returns an end address and writes to final_bound the last valid element index, counting
   /// elements of the given size from address.
   /// </summary>
   public static int TestArrayAlternateAddress1(int pos, int address, ref int final_bound, int size) {
      int bnd;
      int va;

      if (debugging_check_mode)
         Console.WriteLine("TestArrayAlternateAddress1(pos=" + pos + ", address=" + address.ToString("X") +
            ", size=" + size + ")");
      // Value left in place on the path where the saved entry is zero.
      final_bound = 0x7FFFFFF0;
      if (alt_addresses == null || alt_ptr == -1) {
         if (address > 0) {
            // Example: address 0x7fffff00 and size 16 give 240/16-1 = 14 as the last index.
            final_bound = (0x7ffffff0-address)/size-1;
            return 0x7ffffff0;
         }
         final_bound = (-1-address)/size-1;
         return -16;
      }
      if (pos == alt_ptr) alt_ptr = -1;
      va = alt_addresses[pos];
      // A saved zero returns the caller's address with the top bit set; final_bound keeps the
      // value set above.
      if (va==0) return address | unchecked((int) 0x80000000);
      // Example: va 0x1040, address 0x1000 and size 8 give 64/8-1 = 7.
      final_bound = ((va & 0x7fffffff)-address)/size-1;
      if (debugging_check_mode) Console.WriteLine("POS=" + pos + " BND=" + final_bound +
         " SIZE=" + size + " k=" + va.ToString("X"));
      return va;
   }

   /// <summary>
   /// Same code fallback as the other builders: an unknown n prints Text[0] after the original
   /// number.
   /// </summary>
   public static void RuntimeCheckError(int n) {
      int i = n;
      if (i<0 || i>=ErrorMessages.Text.Length) i=0;
      string s = String.Format("{0}: {1}", n, ErrorMessages.Text[i]);
      throw new CheckException(s);
   }

   /// <summary>
   /// Debug aid that prints a value to standard output.
   /// </summary>
   public static void PrintStackTop(Object k) {
      System.Console.WriteLine("Stack top = "+k);
   }
   
   /// <summary>
   /// Prints every element of any array through reflection, optionally with its indices, without
   /// needing the element type or rank at compile time.
   /// </summary>
   public static void PrintArray(object obj, bool show_indices) {
      Type t = obj.GetType();
      MethodInfo mGetLength = t.GetMethod("GetLength");
      MethodInfo mGetTotalLength = t.GetMethod("get_Length");
      MethodInfo mGetRank = t.GetMethod("get_Rank");
      int rank = (int) mGetRank.Invoke(obj, null);
      int size = (int) mGetTotalLength.Invoke(obj, null);
      int[] lengths = new int[rank];
      object[] dim_arg = new object[1];
      Type[] index_types = new Type[rank];
      int i = 0;
      while (i<rank) {
         dim_arg[0] = i;
         lengths[i] = (int) mGetLength.Invoke(obj, dim_arg);
         index_types[i] = typeof(int);
         i++;
      }
      MethodInfo mGetValue=t.GetMethod("GetValue", index_types);
      object[] subscripts = new object[rank];
      i = 0;
      while (i<size) {
         int j, k;
         k = i;
         // Splits the flat counter i into subscripts with the first dimension varying fastest. The
         // last dimension takes whatever is left. Example: lengths [2,3] and i=5 give [5%2, 5/2] =
         // [1,2].
         for (j=0; j<rank; j++) {
            if (j<rank-1) {
               subscripts[j] = k % lengths[j];
               k = k / lengths[j];
            } else
               subscripts[j] = k;
         }
         if (show_indices) {
            Console.Write("[");
            for (j=0; j<rank; j++) {
               Console.Write(subscripts[j]);
               if (j < rank-1) Console.Write(",");
            }
            Console.Write("] = ");
         }
         Console.WriteLine("Value=" + mGetValue.Invoke(obj, subscripts));
         i++;
      }
   }

   /// <summary>
   /// An optional argument counts as absent when its address is null or exactly 0xF0F0F0F0.
   /// </summary>
   unsafe private static bool arg_present(void* p) {
      return (p != (void*) 0xF0F0F0F0u) && (p != (void*)0);
   }

   /// <summary>
   /// ExitCleanup runs first on every path, including the traceback path that throws, so units are
   /// closed before the message is shown.
   /// </summary>
   unsafe public static void Stop(byte* mess, int len) {
      ExitCleanup();
      // An empty message, or a single blank, ends the program with exit code 0 and prints nothing.
      if (len==0 || (len==1 && *mess==' ')) Environment.Exit(0);
      string s = new string((sbyte*) mess, 0, len);
      // Without the traceback option the message is printed and the process exits with code 0.
      // With it, a StopException carries the message to the caller instead.
      if (!traceback_option) {
         Console.WriteLine("**** STOP: " + s);
         Environment.Exit(0);
      }
      else
         throw new StopException(s);
   }

   /// <summary>
   /// When the console is interactive, shows the message in an OK/Cancel box. OK continues; Cancel
   /// cleans up and exits with code 1. When output is redirected, the message is printed and the
   /// method waits for ENTER instead.
   /// </summary>
   unsafe public static void Pause(byte* mess, int len) {
      string s = new string((sbyte*) mess, 0, len);
      if (!ColourConsole.IsRedirected) {
         string title = String.Copy(
            System.Windows.Forms.Application.ExecutablePath);
         // The title keeps only the file name without its extension, for example "prog" from a
         // path ending in "prog.exe". Requiring j>i stops a dot in a directory name from being
         // used.
         int i = title.LastIndexOf(System.IO.Path.DirectorySeparatorChar);
         int j = title.LastIndexOf(".");
         if (j != -1 && i != -1 && j > i) 
            title = title.Substring(i+1, j-i-1);
         // A zero or negative length replaces the message with a default prompt.
         if (len <= 0) {
            s =
               "Program Paused.  Continue?";
         }
		 // Any result other than OK, including closing the box, takes the exit branch.
		 if (System.Windows.Forms.MessageBox.Show(s,
		   "Paused: " + title,
		   System.Windows.Forms.MessageBoxButtons.OKCancel,
		   System.Windows.Forms.MessageBoxIcon.Question)
		   == System.Windows.Forms.DialogResult.OK) {
		   // they pressed ok..continue doing what we are doing
		  }
		  else {
		    // anything else, we exit the program
            ExitCleanup();
		    System.Environment.Exit(1);
		  }
      } else {
         System.Console.WriteLine("***Pause: {0}", s);
         System.Console.Write("Press ENTER to continue: ");
         System.Console.ReadLine();
      }
   }

   /// <summary>
   /// Stores where a character function's result lives so ExtractCharResult can fetch it later. The
   /// thread-static slot is used in multithreaded mode, the shared slot otherwise. Returns the
   /// first byte of the value.
   /// </summary>
   public static unsafe byte ReturnCharResult(byte* val, int len) {
      if (isMultiThreaded) {
         mtCharRetVal = val;
         mtCharRetLen = len;
      } else {
         CharRetVal = val;
         CharRetLen = len;
      }
      return *val;
   }

   /// <summary>
   /// Both overloads write the same long-typed fields, so a value stored by either can be read back
   /// by either ExtractCharResult overload.
   /// </summary>
   public static unsafe byte ReturnCharResult(byte* val, long len) {
      if (isMultiThreaded) {
         mtCharRetVal = val;
         mtCharRetLen = len;
      } else {
         CharRetVal = val;
         CharRetLen = len;
      }
      return *val;
   }


   /// <summary>
   /// Per-thread result slot used only when isMultiThreaded is true.
   /// </summary>
   [ThreadStatic] private static unsafe byte* mtCharRetVal;
   [ThreadStatic] private static long mtCharRetLen;
   private static unsafe byte* CharRetVal;
   private static long CharRetLen;
   /// <summary>
   /// Set through IsMultiThreaded. The store and the later extract must run in the same mode, or
   /// the extract reads the other slot.
   /// </summary>
   private static bool isMultiThreaded = false;
   private static bool isFirstPersonalBanner = true;

   /// <summary>
   /// The stored long length is cast to int here.
   /// </summary>
   public static unsafe void ExtractCharResult(ref byte* val, ref int len) {
      if (isMultiThreaded) {
         val = mtCharRetVal;
         len = (int)mtCharRetLen;
      } else {
         val = CharRetVal;
         len = (int)CharRetLen;
      }
   }
   
   public static unsafe void ExtractCharResult(ref byte* val, ref long len) {
      if (isMultiThreaded) {
         val = mtCharRetVal;
         len = mtCharRetLen;
      } else {
         val = CharRetVal;
         len = CharRetLen;
      }
   }
   
   //
   //------------------------ COMPILER SYSTEM ROUTINES ---------------------
   //

   public static string GetAttributes(string fclass, string fun) {
      // Builds a semicolon-separated list of the custom attributes on method fun of type fclass in
      // the entry assembly. An empty string results if the assembly, type or method is not found.
      string res = "";
      Assembly a = Assembly.GetEntryAssembly();
      if (a != null) {
         Type c=a.GetType(fclass);
         if (c != null) {
            MethodInfo m=c.GetMethod(fun);
            if (m != null) {
               object[] os = m.GetCustomAttributes(true);
               bool after_first = false;
               foreach (object o in os) {
                  string name=o.ToString();
                  // Attributes that do not override ToString produce their full type name, which
                  // is what this comparison relies on.
                  if (name=="Quabeto.Fortran.QuabetoUserInfoAttribute") {
                     object oi=((QuabetoUserInfoAttribute) o).Info;
                     // Example: an Info of int[]{1,2} appends "([1,2])", while a scalar 5 appends
                     // "(5)".
                     Array arr = oi as Array;   // returns null if it's not an array
                     if (arr != null) {   // we have an array
                        name+="([";
                        int ubnd=arr.GetLength(0);
                        for (int j=0; j<ubnd; j++) {
                           if (j>0) name+=",";
                           name+=arr.GetValue(j);
                        }
                        name+="])";
                     } else {
                        name += "(" + oi + ")";   // can't have multidim arrays here so treat as non-array
                     }
                  }
                  if (after_first)
                     res = res + ";" + name;
                  else
                     res = res + name;
                  after_first = true;
               }
            }
         }
      }
      return res;
   }
   
   /// <summary>
   /// Looks in the entry assembly first, then loads each directly referenced assembly in turn.
   /// Returns the first match, or null.
   /// </summary>
   public static Type GetType(string name) {
      Type t;
      Assembly a = Assembly.GetEntryAssembly();
      t = a.GetType(name);
      System.Diagnostics.Debug.WriteLine(t);
      if (t!=null) return t;
      AssemblyName[] names=a.GetReferencedAssemblies();
      foreach (AssemblyName n in names) {
         t=Assembly.Load(n).GetType(name);
         if (t != null) return t;
      }
      return null;
   }

   /// <summary>
   /// Any nonzero value switches character results, concatenation and random-number locking to
   /// multithreaded mode.
   /// </summary>
   public static void IsMultiThreaded(int val) {
      isMultiThreaded = val != 0;
   }

   /// <summary>
   /// Guards thread procedures: throws runtime error 433 unless multithreaded mode was switched on.
   /// </summary>
   public static void FailIfSingleThreaded() {
      if (!isMultiThreaded) {
         throw NewRuntimeException(433);     // Thread procedure called in single thread
      }
   }

   /// <summary>
   /// A nonzero address with the top bit clear is returned unchanged. Zero and top-bit-set values
   /// always throw. Three exact fill patterns map to their own check codes; zero gives 420; any
   /// other high address gives 14, for example 0x90000000.
   /// </summary>
   public unsafe static uint PointerCheck(uint address) {
   // check for cases of 0, poison, uninitialised, and no memory
      if (address == 0 || (address & 0x80000000) != 0) {
         switch (address) {
         case 0xa0a0a0a0:  throw NewCheckException(431);
         case 0x80808080:  throw NewCheckException(419);
         case 0xf0f0f0f0:  throw NewCheckException(427);
         case 0: throw NewCheckException(420);
         default: throw NewCheckException(14);
         }    
      }
      return address;
   }
   
   /// <summary>
   /// Same classification for 64-bit addresses, testing bit 63 and the 8-byte versions of the fill
   /// patterns.
   /// </summary>
   public unsafe static ulong PointerCheck(ulong address) {
   // check for cases of 0, poison, uninitialised, and no memory
      if (address == 0 || (address & 0x8000000000000000) != 0) {
         switch (address) {
         case 0xa0a0a0a0a0a0a0a0:  throw NewCheckException(431);
         case 0x8080808080808080:  throw NewCheckException(419);
         case 0xf0f0f0f0f0f0f0f0:  throw NewCheckException(427);
         case 0: throw NewCheckException(420);
         default: throw NewCheckException(14);
         }    
      }
      return address;
   }
   
   /// <summary>
   /// Uses its own code assignments for some of the same values: zero gives 14 and 0x80808080 gives
   /// 15. Any other value with the top bit set also gives 14.
   /// </summary>
   public static void TestWritability(uint addr) {
   // check for cases of 0, poison, uninitialised, and no memory
      switch (addr) {
      case 0: throw NewCheckException(14);
      case 0x80808080: throw NewCheckException(15);
      case 0xa0a0a0a0: throw NewCheckException(431);
      case 0xf0f0f0f0: throw NewCheckException(427);
      default:
         if (addr>=0x80000000)
            throw NewCheckException(14);
         else
            return;
      }
   }
   
   /// <summary>
   /// The two values must be equal, or check error 431 is thrown; the overloads differ only in
   /// integer width.
   /// </summary>
   public static void IndexCheck(byte i, byte j) {
      if (i!=j) throw NewCheckException(431);
   }
   public static void IndexCheck(short i, short j) {
      if (i!=j) throw NewCheckException(431);
   }
   public static void IndexCheck(int i, int j) {
      if (i!=j) throw NewCheckException(431);
   }
   public static void IndexCheck(long i, long j) {
      if (i!=j) throw NewCheckException(431);
   }

   /// <summary>
   /// Accepts sizes 1, 2, 4, 8 and 16 bytes and tests whether the value still holds the all-0x80
   /// pattern.
   /// </summary>
   public unsafe static void UndefCheck(byte* p, long p_len) {
      bool ok=true;
      try {
         switch (p_len) {
         case 1: ok = (*p == 0x80); break;
         case 2: ok = (*(ushort*) p == 0x8080); break;
         case 4: ok = (*(uint*) p == 0x80808080); break;
         case 8: ok = (*(long*) p == unchecked((long) 0x8080808080808080L)); break;
         case 16:
            ulong* p1 = (ulong*) p;
            ok = (*p1 == 0x8080808080808080) && *(long*)(p1+1) == unchecked((long) 0x8080808080808080L);
            break;
         }
         // p_len doubles as the result flag. It is zeroed when the bytes differ from the pattern,
         // so only a still-matching value reaches error 112. A size the switch does not list
         // leaves ok true and also reaches it, while a zero length always passes.
         if (!ok) p_len=0;
      } catch {
         // Any exception raised while reading the bytes is reported as check error 429.
         throw NewCheckException(429);    //show CheckError "Undefined being used with INTENT(OUT)"
      }
      // Reached only when p_len is still nonzero, which means the bytes matched the pattern or the
      // size was not one of those tested.
      if (p_len != 0) throw NewCheckException(112);
   }

   public unsafe static void UndefCheck(byte* p, int p_len) {
      UndefCheck(p, (long) p_len);
   }
   
   /// <summary>
   /// Scans forward for the first 0x80 byte; finding one anywhere fails the check. Example: bytes
   /// 41 42 80 43 with length 4 stop at index 2 with 2 bytes left, so error 405 is thrown. A zero
   /// length passes.
   /// </summary>
   public unsafe static void FullUndefCheck(byte* p, long p_len) {
      while (p_len>0 && *p!=0x80) {
         p++;
         p_len--;
      }
      if (p_len != 0) throw NewCheckException(405);   // show CheckError "Undefined being used (memory touched)"
   }

   /// <summary>
   /// Same scan for int lengths.
   /// </summary>
   public unsafe static void FullUndefCheck(byte* p, int p_len) {
      while (p_len>0 && *p!=0x80) {
         p++;
         p_len--;
      }
      if (p_len != 0) throw NewCheckException(405);   // show CheckError "Undefined being used (memory touched)"
   }

   /// <summary>
   /// Cursor left by the previous Concat. A call with a null dest resumes here, so an expression
   /// with more than two operands can be built into one buffer over several calls.
   /// </summary>
   [ThreadStatic] private static unsafe byte* mt_concat_ptr = null;
   private static unsafe byte* concat_ptr = null;
   [ThreadStatic] private static long mt_concat_length;
   private static long concat_length;
   /// <summary>
   /// Copies a, then b, into dest, up to d_len bytes in total, optionally blank-pads the rest, and
   /// saves where it stopped. Example: d_len 10 with "AB" and "CDE" copies 5 bytes and leaves 5. A
   /// follow-up call with a null dest and "FG" continues at offset 5 and leaves 3, which pad then
   /// blanks.
   /// </summary>
   public unsafe static void Concat(byte* dest, long d_len, byte* a, long a_len,
         byte* b, long b_len, int pad) {
      long copy_len;
      if (dest == null) {
         if (isMultiThreaded) {
            dest = mt_concat_ptr;
            d_len = mt_concat_length;
         } else {
            dest = concat_ptr;
            d_len = concat_length;
         }
      }
      
      // Source text longer than the space left is cut off. Example: d_len 3 with "AB" and "CDE"
      // stores "ABC".
      copy_len = d_len;
      if(copy_len > a_len) copy_len = a_len;
      d_len -= copy_len;
      while (copy_len>0) {
         *dest++ = *a++;
         copy_len--;
      }
      // A null b allows a call that appends a single operand.
      if (b != null) {
         copy_len = d_len;
         if(copy_len > b_len) copy_len = b_len;
         d_len -= copy_len;
         while (copy_len>0) {
            *dest++ = *b++;
            copy_len--;
         }
      }
      // Padding sets the remaining length to zero, so a chained call after a padded one has no
      // room left and writes nothing.
      if (pad != 0)
         while (d_len > 0) {
            *dest++=32;
            d_len--;
         }
      // The saved length is the space still free after this call, not the total buffer size.
      if (isMultiThreaded) {
         mt_concat_ptr = dest;
         mt_concat_length = d_len;
      } else {
         concat_ptr = dest;
         concat_length = d_len;
      }
   }
   
   /// <summary>
   /// Same algorithm with int lengths. It shares the long-typed cursor fields, casting the stored
   /// length back to int on resume.
   /// </summary>
   public unsafe static void Concat(byte* dest, int d_len, byte* a, int a_len,
         byte* b, int b_len, int pad) {
      int copy_len;
      if (dest == null) {
         if (isMultiThreaded) {
            dest = mt_concat_ptr;
            d_len = (int) mt_concat_length;
         } else {
            dest = concat_ptr;
            d_len = (int) concat_length;
         }
      }
      
      copy_len = d_len;
      if(copy_len > a_len) copy_len = a_len;
      d_len -= copy_len;
      while (copy_len>0) {
         *dest++ = *a++;
         copy_len--;
      }
      if (b != null) {
         copy_len = d_len;
         if(copy_len > b_len) copy_len = b_len;
         d_len -= copy_len;
         while (copy_len>0) {
            *dest++ = *b++;
            copy_len--;
         }
      }
      if (pad != 0)
         while (d_len > 0) {
            *dest++= 32;
            d_len--;
         }
      if (isMultiThreaded) {
         mt_concat_ptr = dest;
         mt_concat_length = d_len;
      } else {
         concat_ptr = dest;
         concat_length = d_len;
      }
   }
   
   /// <summary>
   /// Both operands are scanned for undefined bytes before anything is copied, so a failing check
   /// leaves dest unchanged.
   /// </summary>
   public unsafe static void ConcatUndef(byte* dest, int d_len, byte* a, int a_len,
         byte* b, int b_len, int pad) {
      FullUndefCheck(a, a_len);
      FullUndefCheck(b, b_len);
      Concat(dest, d_len, a, a_len, b, b_len, pad);
   }

   public unsafe static void ConcatUndef(byte* dest, long d_len, byte* a, long a_len,
         byte* b, long b_len, int pad) {
      FullUndefCheck(a, a_len);
      FullUndefCheck(b, b_len);
      Concat(dest, d_len, a, a_len, b, b_len, pad);
   }

   /// <summary>
   /// Builds ncopies repetitions of str in a managed buffer, then copies it into res with
   /// truncation or blank padding. Example: "ab", 3 copies and res_len 4 give "abab". Zero or
   /// negative counts or lengths return 0 and leave res untouched.
   /// </summary>
   public unsafe static byte Repeat(byte* res, long res_len, byte* str, int* ncopies, long len_of_str) {
      int i;
      long repeated_str_len;
      byte[] repeated_str;
      long r;
      int n;
      
      if (*ncopies <= 0 || len_of_str <= 0) return 0;
      i = *ncopies;
      // An int times a long is computed as a long here.
      repeated_str_len = i * len_of_str;
      repeated_str = new byte[repeated_str_len];
      r = 0;
      for (n=0; n<i; n++) {
         if (len_of_str == 1) {
            repeated_str[r++] = *str;
         } else {
            int k;
            for (k=0; k<len_of_str; k++) {
               repeated_str[r++] = str[k];
            }
         }
      }
      // Pins the managed buffer so CopyCharacter can read it through a pointer while the garbage
      // collector cannot move it.
      fixed (byte* repeated_str_ptr = repeated_str) {
         CopyCharacter(repeated_str_ptr, res, repeated_str_len, res_len);
      }
      return repeated_str[0];
   }
   
   /// <summary>
   /// Same as the long overload, but with int lengths.
   /// </summary>
   public unsafe static byte Repeat(byte* res, int res_len, byte* str, int* ncopies, int len_of_str) {
      int i;
      int repeated_str_len;
      byte[] repeated_str;
      long r;
      int n;
      
      if (*ncopies <= 0 || len_of_str <= 0) return 0;
      i = *ncopies;
      repeated_str_len = i * len_of_str;
      repeated_str = new byte[repeated_str_len];
      r = 0;
      for (n=0; n<i; n++) {
         if (len_of_str == 1) {
            repeated_str[r++] = *str;
         } else {
            int k;
            for (k=0; k<len_of_str; k++) {
               repeated_str[r++] = str[k];
            }
         }
      }
      fixed (byte* repeated_str_ptr = repeated_str) {
         CopyCharacter(repeated_str_ptr, res, repeated_str_len, res_len);
      }
      return repeated_str[0];
   }
   
   /// <summary>
   /// Drops leading blanks and copies the rest to dest, blank-padding the tail. Example: "  ab"
   /// with length 4 gives "ab  ". Always returns 0.
   /// </summary>
   public unsafe static byte AdjustL(Character* dest, long dest_len, Character* src, long src_len) {
      byte* b = (byte*) src;
      while (b < (byte*) src + src_len && *b == ' ') b++;
      // Number of leading blanks skipped; the copied length is what remains of src.
      long offset = ((long) b) - (long) src;
      long a_len = src_len - offset;
      CopyCharacter(b, (byte*) dest, a_len, dest_len);
      return 0;
   }

   public unsafe static byte AdjustL(Character* dest, int dest_len, Character* src, int src_len) {
      byte* b = (byte*) src;
      while (b < (byte*) src + src_len && *b == ' ') b++;
      int offset = (int) (b-(byte*)src);
      int a_len = src_len - offset;
      CopyCharacter(b, (byte*) dest, a_len, dest_len);
      return 0;
   }

   /// <summary>
   /// Drops trailing blanks and NUL bytes, then right-aligns the text. Example: "ab  " gives "
   /// ab". The destination is taken to be src_len bytes long. All-blank input gives offset equal to
   /// src_len, so dest becomes all blanks.
   /// </summary>
   public unsafe static byte AdjustR(Character* dest, long dest_len, Character* src, long src_len) {
      byte* a = ((byte*) src)+src_len-1;
      while (a >= (byte*) src && (*a == ' ' || *a == 0)) a--;
      // Length of the kept text: one past the last character that is neither blank nor NUL.
      long a_len = (a-(byte*)src)+1;
      long offset = src_len-a_len;
      // Copying before blanking matters when dest and src are the same buffer. Blanking first
      // would wipe characters that still need to move, and CopyCharacter handles the forward
      // overlap of a right shift.
      CopyCharacter((byte*) src, offset+(byte*) dest, a_len, a_len);
      BlankStrArray((byte*) dest, offset);
      return 0;
   }

   public unsafe static byte AdjustR(Character* dest, int dest_len, Character* src, int src_len) {
      byte* a = ((byte*) src)+src_len-1;
      while (a >= (byte*) src && (*a == ' ' || *a == 0)) a--;
      int a_len = (int) (a-(byte*)src)+1;
      int offset = src_len-a_len;
      CopyCharacter((byte*) src, offset+(byte*) dest, a_len, a_len);
      BlankStrArray((byte*) dest, offset);
      return 0;
   }

   /// <summary>
   /// Returns the 1-based position of the first character of str found in set, or the last one when
   /// *back is nonzero; 0 if there is none. Example: "hello" with set "lo" gives 3 forward and 5
   /// backward.
   /// </summary>
   public unsafe static long Scan(byte* str, byte* set, int* back, long str_len, long set_len) {
      byte* a, ae, b;
      int incr;

      // ae is one step past the far end in the chosen direction, so the loop stops without reading
      // outside str.
      if (*back == 0) {
         a = str;
         ae = str+str_len;
         incr = 1;
      } else {
         a = str+str_len-1;
         ae = str-1;
         incr = -1;
      }
      // An empty str makes a equal ae immediately, so the result is 0.
      for (; a != ae; a=a+incr) {
         for (b=set;b!=set+set_len;b++)
            if (*a==*b)
               return a-str+1;
      }
      return 0;
   }   
   
   /// <summary>
   /// Same scan with int lengths.
   /// </summary>
   public unsafe static int Scan(byte* str, byte* set, int* back, int str_len, int set_len) {
      byte* a, ae, b;
      int incr;

      if (*back == 0) {
         a = str;
         ae = str+str_len;
         incr = 1;
      } else {
         a = str+str_len-1;
         ae = str-1;
         incr = -1;
      }
      for (; a != ae; a=a+incr) {
         for (b=set;b!=set+set_len;b++)
            if (*a==*b)
               return (int) (a-str+1);
      }
      return 0;
   }   
   
   /// <summary>
   /// Returns the 1-based position of the first character not in set, or the last one when *back is
   /// nonzero; 0 if every character is in set. Example: "abca" with set "a" gives 2 forward and 3
   /// backward.
   /// </summary>
   public unsafe static long Verify(byte* str, byte* set, int* back, long str_len, long set_len) {
      byte* a, ae, b;
      int incr;

      if (*back == 0) {
         a = str;
         ae = str+str_len;
         incr = 1;
      } else {
         a = str+str_len-1;
         ae = str-1;
         incr = -1;
      }
      for (; a != ae; a=a+incr) {
         for (b=set;b!=set+set_len;b++)
            if (*a==*b)
               break;
         // b reaches the end of set only when the inner loop found no match, which marks this
         // character as the answer. An empty set therefore returns the first position scanned.
         if (b==set+set_len)
            return a-str+1;
      }
      return 0;
   }   
   
   /// <summary>
   /// Same scan with int lengths.
   /// </summary>
   public unsafe static int Verify(byte* str, byte* set, int* back, int str_len, int set_len) {
      byte* a, ae, b;
      int incr;

      if (*back == 0) {
         a = str;
         ae = str+str_len;
         incr = 1;
      } else {
         a = str+str_len-1;
         ae = str-1;
         incr = -1;
      }
      for (; a != ae; a=a+incr) {
         for (b=set;b!=set+set_len;b++)
            if (*a==*b)
               break;
         if (b==set+set_len)
            return (int) (a-str+1);
      }
      return 0;
   }   
   
   /// <summary>
   /// Allocates size bytes on the unmanaged heap for an allocatable variable. var is the variable's
   /// current pointer value. A successful allocation does not write stat.
   /// </summary>
   unsafe public static void* Allocate(int size, int* stat, uint var) {
      void* addr = null;
      // Requests of 0 to 3 bytes are raised to 4.
      if (size<4) size=4;
      // Any pointer other than zero or the 0x80808080 pattern counts as already allocated. With
      // stat present, stat is set to 1 and the existing block returned; without it, error 432 is
      // thrown.
      if (var!=0 && var!=0x80808080) {
         if (stat != null) {
            *stat=1;
            return (void*) var;   // the variable keeps the block it has
         } else {
            throw NewRuntimeException(432);    // show RuntimeError "Illegal storage allocation attempt (memory already allocated)";
         }
      }
      // An allocation failure sets stat to 1 and returns null when stat is present, otherwise it
      // throws error 408.
      try {
         addr = (void*) Marshal.AllocHGlobal(size);
      } catch {
         if (stat != null) *stat = 1;
         else {
            throw NewRuntimeException(408);    //show RuntimeError "Memory Allocation count exceeded";
         }
      }
      return addr;
   }
   
   /// <summary>
   /// Same rules as Allocate, but the new block is filled with 0x80 bytes, the pattern the
   /// undefined-value checks look for.
   /// </summary>
   unsafe public static void* AllocateC(int size, int* stat, uint var) {
      void* addr = null;
      int l;
      byte b;
      if (size<4) size=4;
      if (var!=0 && var!=0x80808080) {
         if (stat != null) {
            *stat=1;
            return (void*) var;   // the variable keeps the block it has
         } else {
            throw NewRuntimeException(432);   // show RuntimeError "Illegal storage allocation attempt (memory already allocated)"
         }
      }
      try {
         addr = (void*) Marshal.AllocHGlobal(size);
         // A size divisible by 4 is filled a word at a time. Any other size is filled byte by
         // byte, for example six single 0x80 bytes for size 6.
         if (size % 4 == 0) {
            l = unchecked((int) 0x80808080u);
            // Word count: for example, 12 bytes give 3 words.
            BlockSet4((int*) addr, &l, (size>>2));
         } else {
            b = 0x80;
            BlockSet((byte*) addr, &b, size, 1);
         }
      } catch {
         if (stat != null) *stat = 1;
         else {
            throw NewRuntimeException(408);    //show RuntimeError "Memory Allocation count exceeded";
         }
      }
      return addr;
   }
   
   /// <summary>
   /// 64-bit size and pointer version; the already-allocated test uses the 8-byte 0x80 pattern.
   /// </summary>
   unsafe public static void* Allocate(long size, int* stat, ulong var) {
      void* addr = null;
      if (size<4) size=4;
      if (var!=0 && var!=0x8080808080808080) {
         if (stat != null) {
            *stat=1;
            return (void*) var;   // the variable keeps the block it has
         } else {
            throw NewRuntimeException(432);   // show RuntimeError "Illegal storage allocation attempt (memory already allocated)"
         }
      }
      try {
         addr = (void*) Marshal.AllocHGlobal((IntPtr) size);
      } catch {
         if (stat != null) *stat = 1;
         else {
            throw NewRuntimeException(408);    //show RuntimeError "Memory Allocation count exceeded";
         }
      }
      return addr;
   }
   
   /// <summary>
   /// 64-bit version of AllocateC, with the same fill rules.
   /// </summary>
   unsafe public static void* AllocateC(long size, int* stat, ulong var) {
      void* addr = null;
      int l;
      byte b;
      if (size<4) size=4;
      if (var!=0 && var!=0x8080808080808080) {
         if (stat != null) {
            *stat=1;
            return (void*) var;   // the variable keeps the block it has
         } else {
            throw NewRuntimeException(432);   // show RuntimeError "Illegal storage allocation attempt (memory already allocated)"
         }
      }
      try {
         addr = (void*) Marshal.AllocHGlobal((IntPtr) size);
         if (size % 4 == 0) {
            l = unchecked((int) 0x80808080u);
            BlockSet4((int*) addr, &l, (size>>2));
         } else {
            b = 0x80;
            BlockSet((byte*) addr, &b, size, 1);
         }
      } catch {
         if (stat != null) *stat = 1;
         else {
            throw NewRuntimeException(408);    //show RuntimeError "Memory Allocation count exceeded";
         }
      }
      return addr;
   }
   
   /// <summary>
   /// Releases a block obtained from Allocate or AllocateC. A failure sets stat to 1 when it is
   /// present, otherwise it throws error 407.
   /// </summary>
   unsafe public static void DeAllocate(void* ptr, int* stat) {
      try {
         Marshal.FreeHGlobal((IntPtr) ptr);
      } catch {
         if (stat != null) *stat = 1;
         else {
            throw NewRuntimeException(407);
         }
      }
   }
   
   /// <summary>
   /// Converts an IntPtr to a raw pointer for generated code.
   /// </summary>
   unsafe public static void* PtrFromIntPtr(IntPtr p)
   {
      return (void*) p;
   }
   
   /// <summary>
   /// Decodes exactly len bytes, so embedded NUL bytes and trailing blanks are kept.
   /// </summary>
   unsafe public static string CharacterToString(byte* ptr, int len) {
      return new string((sbyte*) ptr, 0, len);
   }
   
   /// <summary>
   /// Encodes with Encoding.Default and copies the bytes into len bytes at res, truncating or
   /// blank-padding to fit.
   /// </summary>
   unsafe public static void StringToCharacter(string str, byte* res, int len) {
      byte[] buffer = System.Text.Encoding.Default.GetBytes(str);
      fixed (byte*xcs=buffer) {
         CopyCharacter(xcs, res, buffer.Length, len);
      }
   }

   /// <summary>
   /// Uses the string's character count as the destination length.
   /// </summary>
   unsafe public static void Str2Chr(byte* res, string s) {
      StringToCharacter(s, res, s.Length);
   }

   /// <summary>
   /// Computes (a+bi)(c+di) = (ac-bd) + (ad+bc)i. Example: (1+2i)(3+4i) gives -5+10i.
   /// </summary>
   public static Complex8 cmpy(ref Complex8 A, ref Complex8 B) {
      Complex8 ans;
      ans.Real = A.Real * B.Real - A.Imaginary * B.Imaginary;
      ans.Imaginary = A.Real * B.Imaginary + A.Imaginary * B.Real;
      return ans;
   }

   public static Complex16 dcmpy(ref Complex16 A, ref Complex16 B) {
      Complex16 ans;
      ans.Real = A.Real * B.Real - A.Imaginary * B.Imaginary;
      ans.Imaginary = A.Real * B.Imaginary + A.Imaginary * B.Real;
      return ans;
   }

   /// <summary>
   /// Writes the product through ans instead of returning it.
   /// </summary>
   public static void cmpy1(ref Complex8 A, ref Complex8 B, ref Complex8 ans) {
      Single temp;
      // The real part is held in temp because ans may be the same variable as A or B. Writing
      // ans.Real first would change an input before the imaginary part had used it.
      temp = A.Real * B.Real - A.Imaginary * B.Imaginary;
      ans.Imaginary = A.Real * B.Imaginary + A.Imaginary * B.Real;
      ans.Real = temp;
   }

   public static void dcmpy1(ref Complex16 A, ref Complex16 B, ref Complex16 ans) {
      double temp;
      temp = A.Real * B.Real - A.Imaginary * B.Imaginary;
      ans.Imaginary = A.Real * B.Imaginary + A.Imaginary * B.Real;
      ans.Real = temp;
   }

   /// <summary>
   /// Multiplies A by the conjugate of B and divides by |B|², working in double and narrowing to
   /// float. Example: (1+2i)/(1+i) gives dr 2, real 3/2 = 1.5 and imaginary 1/2 = 0.5.
   /// </summary>
   public static Complex8 cdiv(ref Complex8 A, ref Complex8 B) {
      Complex8 ans;
      // A zero B makes dr zero, so the division produces infinities or NaN and no exception is
      // raised.
      double dr=B.Real * B.Real + B.Imaginary * B.Imaginary;
      ans.Real =  (float) ((A.Real * B.Real + A.Imaginary * B.Imaginary)/dr);
      ans.Imaginary = (float) ((-A.Real * B.Imaginary + A.Imaginary * B.Real)/dr);
      return ans;
   }

   /// <summary>
   /// Double-precision version of cdiv with the same formula, without narrowing.
   /// </summary>
   public static Complex16 dcdiv(ref Complex16 A, ref Complex16 B) {
      Complex16 ans;
      double dr=B.Real * B.Real + B.Imaginary * B.Imaginary;
      ans.Real =  (A.Real * B.Real + A.Imaginary * B.Imaginary)/dr;
      ans.Imaginary = (-A.Real * B.Imaginary + A.Imaginary * B.Real)/dr;
      return ans;
   }


   /// <summary>
   /// Fortran ISHFT: a positive amt shifts left, a negative one shifts right with zero fill.
   /// </summary>
   public static int Ishft(int val, int amt) {
      // C# masks shift counts to 5 bits, so without this guard Ishft(1,32) would return 1 instead
      // of 0.
      if (Math.Abs(amt)>31) {
         return 0;
      }
      if (amt<0) {
         // The uint cast makes the right shift fill with zeros. Example: Ishft(-8,-1) turns
         // 0xFFFFFFF8 into 0x7FFFFFFC.
         return ((int) (((uint)val) >> -amt));
      } else {
         return val << amt;
      }
   }

   /// <summary>
   /// 64-bit version. The guard is 63 because long shift counts are masked to 6 bits.
   /// </summary>
   public static long Ishft(long val, long amt) {
      if (Math.Abs(amt)>63) {
         return 0;
      }
      if (amt<0) {
         return ((long) (((ulong)val) >> (int) (-amt)));
      } else {
         return val << (int) amt;
      }
   }

   /// <summary>
   /// Fortran ISHFTC: rotates the rightmost k bits of i by j places (left when j is positive) and
   /// keeps the bits above them. Example: i=6 (110), j=1 and k=3 rotate to 101 and return 5.
   /// </summary>
   public static int IshftC(int i, int j, int k) {
      uint m, n, q, r;
      int ibits;
      if (k<=0 || j==0) return i;
      // Sizes above 32 are capped at 32.
      if (k>32) k=32;
      // 1<<32 in C# equals 1, since the count is masked, so a full-width mask needs its own
      // branch.
      if (k==32)
         n = 0xffffffffu;
      else
         n = (((uint)1)<<k)-1;
      m = ~n;
      r = (uint)i;
      r = r & n;
      // A negative j rotates right by its magnitude.
      if (j<0) {
         j=-j;
         q = (r >> j) | (r << (k-j));
      } else {
         q = (r << j) | (r >> (k-j));
      }
      // Bits above the rotated field are taken unchanged from i.
      ibits = i & (int) m;
      ibits = ibits | (((int) q) & (int) n);
      return ibits;
   }

   /// <summary>
   /// 64-bit version, with the same full-width special case for k = 64.
   /// </summary>
   public static long IshftC(long i, long j, long k) {
      ulong m, n, q, r;
      long ibits;
      if (k<=0 || j==0) return i;
      if (k>64) k=64;
      if (k==64)
         n = 0xffffffffffffffffUL;
      else
         n = (((ulong)1)<<(int)k)-1;
      m = ~n;
      r = (ulong)i;
      r = r & n;
      if (j<0) {
         j=-j;
         q = (r >> (int) j) | (r << (int) (k-j));
      } else {
         q = (r << (int) j) | (r >> (int) (k-j));
      }
      ibits = i &(long)m;
      ibits = ibits | (((long) q) & (long) n);
      return ibits;
   }

   /// <summary>
   /// Returns |ii| carrying the sign of jj; a zero jj counts as positive. Example: isign(-3,5)
   /// gives 3 and isign(3,-5) gives -3.
   /// </summary>
   public static int isign(int ii, int jj) {
      if (ii<0) ii=-ii;
      if (jj<0) ii=-ii;
      return ii;
   }
   
   public static long isign(long ii, long jj) {
      if (ii<0) ii=-ii;
      if (jj<0) ii=-ii;
      return ii;
   }
   
   /// <summary>
   /// MASK elements are ints where exactly 1 means true. The loop stops at the first element that
   /// is not 1. A zero size returns 1 (true).
   /// </summary>
   unsafe public static int All(int* mask, int size) {
      int res=1;
      try {
         while (res==1 && size>0) {
            if (*mask!=1) res=0;
            mask++;
            size--;
         }
      } catch {
         throw NewRuntimeException(216, " with ALL");   // show CheckError "Programming error: MASK array in %1 never ends";
      }
      return res;
   }
   
   /// <summary>
   /// Same as the int-size All, with a long size.
   /// </summary>
   unsafe public static int All(int* mask, long size) {
      int res=1;
      try {
         while (res==1 && size>0) {
            if (*mask!=1) res=0;
            mask++;
            size--;
         }
      } catch {
         throw NewRuntimeException(216, " with ALL");   // show CheckError "Programming error: MASK array in %1 never ends";
      }
      return res;
   }
   
   /// <summary>
   /// Stops at the first element equal to 1. A zero size returns 0 (false).
   /// </summary>
   unsafe public static int Any(int* mask, int size) {
      int res=0;
      try {
         while (res==0 && size>0) {
            if (*mask==1) res=1;
            mask++;
            size--;
         }
      } catch {
         throw NewRuntimeException(216, " with ANY");   // show CheckError "Programming error: MASK array in %1 never ends";
      }
      return res;
   }

   unsafe public static int Any(int* mask, long size) {
      int res=0;
      try {
         while (res==0 && size>0) {
            if (*mask==1) res=1;
            mask++;
            size--;
         }
      } catch {
         throw NewRuntimeException(216, " with ANY");   // show CheckError "Programming error: MASK array in %1 never ends";
      }
      return res;
   }

   /// <summary>
   /// Counts elements exactly equal to 1; any other value counts as false.
   /// </summary>
   unsafe public static int Count(int* mask, int size) {
      int res=0;
      try {
         while (size>0) {
            if (*mask==1) res++;
            mask++;
            size--;
         }
      } catch {
         throw NewRuntimeException(216, " with COUNT");   // show CheckError "Programming error: MASK array in %1 never ends";
      }
      return res;
   }

   unsafe public static int Count(int* mask, long size) {
      int res=0;
      try {
         while (size>0) {
            if (*mask==1) res++;
            mask++;
            size--;
         }
      } catch {
         throw NewRuntimeException(216, " with COUNT");   // show CheckError "Programming error: MASK array in %1 never ends";
      }
      return res;
   }

   /// <summary>
   /// Same sign adjustment as Modulo32; a zero p throws and is reported as error 217.
   /// </summary>
   public static short Modulo8(byte a, byte p) {
      try {
         byte res=checked((byte)(a % p));
         if ((p>0 && a>0) || res==0) return res;
         if (p<0 && a<0) return res;
         return checked((byte)(res+p));
      } catch {
         throw NewRuntimeException(217, " with MODULO");   // show CheckError "Invalid parameter passed to %1";
      }
   }
   
   /// <summary>
   /// Same as Modulo32 for 16-bit values; the checked casts turn an out-of-range result into error
   /// 217.
   /// </summary>
   public static short Modulo16(short a, short p) {
      try {
         short res=checked((short)(a % p));
         if ((p>0 && a>0) || res==0) return res;
         if (p<0 && a<0) return res;
         return checked((short)(res+p));
      } catch {
         throw NewRuntimeException(217, " with MODULO");   // show CheckError "Invalid parameter passed to %1";
      }
   }
   
   /// <summary>
   /// Fortran MODULO: the result takes the sign of p, while C# % follows the sign of a. Example: -7
   /// % 3 is -1, and adding 3 gives 2. For 7 and -3, 1 + (-3) gives -2.
   /// </summary>
   public static int Modulo32(int a, int p) {
      try {
         // A zero p, or int.MinValue % -1, throws, and the catch reports error 217.
         int res=a % p;
         if ((p>0 && a>0) || res==0) return res;
         if (p<0 && a<0) return res;
         return checked(res+p);
      } catch {
         throw NewRuntimeException(217, " with MODULO");   // show CheckError "Invalid parameter passed to %1";
      }
   }

   public static long Modulo64(long a, long p) {
      try {
         long res=a % p;
         if ((p>0 && a>0) || res==0) return res;
         if (p<0 && a<0) return res;
         return checked(res+p);
      } catch {
         throw NewRuntimeException(217, " with MODULO");   // show CheckError "Invalid parameter passed to %1";
      }
   }

   /// <summary>
   /// Floating % does not throw, so a zero p gives NaN rather than an error.
   /// </summary>
   public static double ModuloD(double a, double p) {
      try {
         double res=a % p;
         if ((p>0 && a>0) || res==0) return res;
         if (p<0 && a<0) return res;
         return res+p;
      } catch {
         throw NewRuntimeException(22, " with MODULO");   // show CheckError "Invalid parameter passed to %1";
      }
   }
   
   /// <summary>
   /// The remainder is computed in double and narrowed to float.
   /// </summary>
   public static float ModuloF(float a, float p) {
      try {
         // Same sign adjustment as the other Modulo variants.
         float res=(float)(((double)a) % ((double)p));
         if ((p>0 && a>0) || res==0) return res;
         if (p<0 && a<0) return res;
         return res+p;
      } catch {
         throw NewRuntimeException(22, " with MODULO");   // show CheckError "Invalid parameter passed to %1";
      }
   }

   /// <summary>
   /// Integer power by repeated squaring. Example: 3**5 (binary 101) sets b=3, squares a to 9 and
   /// then 81, and finishes with b = 3*81 = 243.
   /// </summary>
   public static int i_to_the_power_i(int i, int j) {
      int a=i, b=1;
      // Non-positive exponents: a zero base gives error 21, a zero exponent gives 1, base 1 gives
      // 1, base -1 gives ±1 by parity, and any other base truncates to 0. Example: (-1)**-3 gives
      // 1-2 = -1.
      if (j <= 0) {
         if (i == 0) throw NewRuntimeException(21);
         if (j==0) return 1;
         if (i==1) return 1;
         if (i==-1) return 1-2*(j&1);
         return 0;
      }
      // The loop breaks before the last squaring, so a is never squared more than the exponent
      // needs.
      for (;;) {
         if ((j&1)!=0) b=b*a;
         j>>=1;
         if (j==0) break;
         a=a*a;
      }
      return b;
   }

   /// <summary>
   /// Same as i_to_the_power_i, but with checked multiplications, so an overflow is reported as
   /// error 2. Breaking before the final squaring avoids reporting an overflow from a square the
   /// result never uses.
   /// </summary>
   public static int i_to_the_power_i_CHECK(int i, int j) {
      int a=i, b=1;
      if (j <= 0) {
         if (i == 0) throw NewRuntimeException(21);
         if (j==0) return 1;
         if (i==1) return 1;
         if (i==-1) return 1-2*(j&1);
         return 0;
      }
      // Only the multiplication loop is checked; the special cases above cannot overflow.
      try {
         for (;;) {
            if ((j&1)!=0) b=checked(b*a);
            j>>=1;
            if (j==0) break;
            a=checked(a*a);
         }
      } catch {
         throw NewRuntimeException(2);    // show RuntimeError "Integer overflow (result of calculation too large for int type)";
      }
      return b;
   }

   /// <summary>
   /// 64-bit version of i_to_the_power_i, with the same special cases.
   /// </summary>
   public static long l_to_the_power_l(long i, long j) {
      long a=i, b=1;
      if (j <= 0) {
         if (i == 0) throw NewRuntimeException(21);
         if (j==0) return 1;
         if (i==1) return 1;
         if (i==-1) return 1-2*(j&1);
         return 0;
      }
      for (;;) {
         if ((j&1)!=0) b=b*a;
         j>>=1;
         if (j==0) break;
         a=a*a;
      }
      return b;
   }

   /// <summary>
   /// 64-bit checked version; an overflow gives error 2.
   /// </summary>
   public static long l_to_the_power_l_CHECK(long i, long j) {
      long a=i, b=1;
      if (j <= 0) {
         if (i == 0) throw NewRuntimeException(21);
         if (j==0) return 1;
         if (i==1) return 1;
         if (i==-1) return 1-2*(j&1);
         return 0;
      }
      try {
         for (;;) {
            if ((j&1)!=0) b=checked(b*a);
            j>>=1;
            if (j==0) break;
            a=checked(a*a);
         }
      } catch {
         throw NewRuntimeException(2);    // show RuntimeError "Integer overflow (result of calculation too large for int type)";
      }
      return b;
   }

   /// <summary>
   /// Real base to an integer power by repeated squaring. A negative exponent inverts the base
   /// first. Example: 2.0**-3 uses a=0.5 and j=3, giving 0.125.
   /// </summary>
   public static double d_to_the_power_i(double d, int j) {
      double a=d, b=1;
      if (j <= 0) {
         if (d == 0.0) throw NewRuntimeException(21);
         if (j==0) return 1.0;
         // Inverting once and then squaring keeps the loop the same for negative exponents.
         a = 1/a;
         j=-j;
      }
      for (;;) {
         if ((j&1)!=0) b=b*a;
         j>>=1;
         if (j==0) break;
         a=a*a;
      }
      return b;
   }

   /// <summary>
   /// Same as d_to_the_power_i, with a long exponent.
   /// </summary>
   public static double d_to_the_power_l(double d, long j) {
      double a=d, b=1;
      if (j <= 0) {
         if (d == 0.0) throw NewRuntimeException(21);
         if (j==0) return 1.0;
         a = 1/a;
         j=-j;
      }
      for (;;) {
         if ((j&1)!=0) b=b*a;
         j>>=1;
         if (j==0) break;
         a=a*a;
      }
      return b;
   }

   /// <summary>
   /// Writes len ASCII blanks (32); a zero or negative len writes nothing.
   /// </summary>
   unsafe private static void BlankStrArray(byte* dest, int len) {
      while (len>0) {
         *dest++=32;
         len--;
      }
   }
   
   unsafe private static void BlankStrArray(byte* dest, long len) {
      while (len>0) {
         *dest++=32;
         len--;
      }
   }
   
   /// <summary>
   /// Fortran character comparison: the shorter string is treated as if padded with blanks. Returns
   /// -1, 0 or 1. Example: "AB" and "AB  " are equal.
   /// </summary>
   unsafe public static int c_comp(byte* str1, byte* str2, int len1, int len2) {
      int lt = len1;
      if (lt>len2) lt = len2;
      int k;
      for (k=0; k<lt; k++) {
         if (str1[k] != str2[k]) {
            if (str1[k] < str2[k])
               return -1;
            return 1;
         }
      }
      // The extra bytes of the longer string are compared with a blank. Example: a tab (9) sorts
      // below blank, so "AB\t" against "AB" returns -1.
      for (k=lt; k<len1; k++)
         if (str1[k] != 32) {
            if (str1[k] < 32)
               return -1;
            return 1;
         }
      // Mirror of the loop above, with the signs reversed because the extra bytes belong to str2.
      for (k=lt; k<len2; k++)
         if (str2[k] != 32) {
            if (str2[k] < 32)
               return 1;
            return -1;
         }
      return 0;
   }

   /// <summary>
   /// Same comparison with long lengths.
   /// </summary>
   unsafe public static int c_comp(byte* str1, byte* str2, long len1, long len2) {
      long lt = len1;
      if (lt>len2) lt = len2;
      long k;
      for (k=0; k<lt; k++) {
         if (str1[k] != str2[k]) {
            if (str1[k] < str2[k])
               return -1;
            return 1;
         }
      }
      for (k=lt; k<len1; k++)
         if (str1[k] != 32) {
            if (str1[k] < 32)
               return -1;
            return 1;
         }
      for (k=lt; k<len2; k++)
         if (str2[k] != 32) {
            if (str2[k] < 32)
               return 1;
            return -1;
         }
      return 0;
   }
   
   /// <summary>
   /// Loads the library assembly and returns its informational version parsed as an int, or 0 when
   /// that attribute is absent.
   /// </summary>
   public static int ftn95lib_build_version() {
      Assembly a=Assembly.Load("ftn95lib, Version=1.1.0.0, Culture=neutral, PublicKeyToken=626494245e82c014");
      object[] attrs = a.GetCustomAttributes(true);
      foreach (Attribute attr in attrs) {
         AssemblyInformationalVersionAttribute a1=attr as AssemblyInformationalVersionAttribute;
         if (a1 != null) {
            return Convert.ToInt32(a1.InformationalVersion);
         }
      }
      return 0;
   }

   /// <summary>
   /// Argument array and joined command-line strings, filled during InitLibrary and read by the
   /// command-line intrinsics.
   /// </summary>
   private static string[] CommandLine=null;
   private static string WholeCommandLine=null;
   private static string ShortCommandLine=null;

   /// <summary>
   /// Joins arguments with single spaces, quoting any argument that contains a space. Example:
   /// {"prog.exe","a b","c"} gives prog.exe "a b" c for the whole line and "a b" c for the short
   /// form.
   /// </summary>
   private static void FixCommandLine(bool shorter)
   {
      CommandLine = Environment.GetCommandLineArgs();
      StringBuilder sb = new StringBuilder();
      int i, n;
      if(shorter)
      { 
         i = 1;
      } else {
         i = 0;
      }
      n = CommandLine.Length;
      while(i < n)
      {
            bool needsQuotes;
            string arg=CommandLine[i];
            // Only a space triggers quoting; other characters are copied as they are.
            needsQuotes = arg.IndexOf(' ') != -1;
            if (needsQuotes)
               sb.AppendFormat("\"{0}\"", arg);
            else
               sb.Append(arg);
            if (i < n-1) sb.Append(' ');
            i++;
      }
      if(shorter)
      {
         ShortCommandLine = sb.ToString();
      } else {
         WholeCommandLine = sb.ToString();
      }
   }

   /// <summary>
   /// The argument count excludes the program name at index 0.
   /// </summary>
   public static int COMMAND_ARGUMENT_COUNT() {
      return CommandLine.Length-1;
   }

   /// <summary>
   /// Copies the whole command line into the caller's buffer, truncating or blank-padding it.
   /// length always gets the full length, even after truncation, and status is always set to 0.
   /// </summary>
   unsafe public static void GET_COMMAND(byte* command, int* length, int* status, int _length_of_command) {
      if (arg_present(command))
         if (command!=null) {
            int i, n;
            // Each char is narrowed to a byte, so only the low 8 bits of each character are
            // stored.
            for (i=0, n=WholeCommandLine.Length; i<n && _length_of_command>0; i++, _length_of_command--)
               *command++ = (byte) WholeCommandLine[i];
            BlankStrArray(command, _length_of_command);
         }
      // Each optional output is written only when arg_present accepts its address.
      if (arg_present(length)) {
         *length = WholeCommandLine.Length;
      }
      if (arg_present(status)) {
         *status = 0;
      }
   }

   /// <summary>
   /// Index 0 is the program name. An out-of-range number sets only status to 1 and leaves value
   /// and length unchanged.
   /// </summary>
   unsafe public static void GET_COMMAND_ARGUMENT(ref int number, byte* value,
      int* length, int* status, int _length_of_value) {
      // Valid numbers run from 0 to the argument count inclusive.
      if (number >= 0 && number < CommandLine.Length) {
         int l;
         l = CommandLine[number].Length;
         if (arg_present(value)) {
            byte[] bytes = System.Text.Encoding.Default.GetBytes(CommandLine[number]);
            fixed (byte* x=bytes) {
               CopyCharacter(x, value, l, _length_of_value);
            }
         }
         if (arg_present(length))
            *length = l;
         if (arg_present(status))
            *status = 0;
      } else {
         if (arg_present(status))
            *status = 1;
      }
   }

   /// <summary>
   /// Like GET_COMMAND, but copies the command line without the program name.
   /// </summary>
   unsafe public static void COMMAND_LINE(byte* command, int _length_of_command) {
      if (arg_present(command))
         if (command != null) {
            int i, n;
            for (i=0, n=ShortCommandLine.Length; i<n && _length_of_command>0; i++, _length_of_command--)
               *command++ = (byte) ShortCommandLine[i];
            BlankStrArray(command, _length_of_command);
         }
   }

   /// <summary>
   /// Same count as COMMAND_ARGUMENT_COUNT.
   /// </summary>
   public static int IARGC() {
      return COMMAND_ARGUMENT_COUNT();
   }

   /// <summary>
   /// Length without trailing blanks; only byte 32 is trimmed. Example: "ab  " gives 2, and an
   /// all-blank string gives 0.
   /// </summary>
   unsafe public static int Leng(byte* s, int len) {
      while (len>0 && s[len-1]==32) len--;
      return len;
   }

   unsafe public static long Leng(byte* s, long len) {
      while (len>0 && s[len-1]==32) len--;
      return len;
   }

   /// <summary>
   /// Copies up to min(src_len, dest_len) bytes, then blank-pads the rest of dest. Example: copying
   /// "abc" into 5 bytes gives "abc  ".
   /// </summary>
   unsafe public static void CopyCharacter(byte* src, byte* dest, int src_len, int dest_len) {
      byte[] copy;
      int k;
      // When src starts before dest and runs into it, a forward byte copy would overwrite source
      // bytes before reading them. Example: src at 100 with 5 bytes and dest at 102 would put
      // src[0] over src[2]. That case goes through a managed copy; the address comparison uses the
      // low 32 bits.
      if ((uint) src < (uint) dest && ((uint)src+src_len) > (uint) dest) {
         // Make a copy of the source array that does not alias the
         // destination
         copy = new byte[src_len];
         for (k=0; k<src_len; k++) 
            copy[k]=src[k];
         for (k=0; k<src_len && dest_len>0; k++, dest_len--) 
            *dest++ = copy[k];
      } else
         while (src_len>0 && dest_len>0) {
            *dest++ = *src++;
            dest_len--;
            src_len--;
         }
      // dest_len is whatever room is left after copying, so the padding call writes nothing when
      // the source filled dest.
      BlankStrArray(dest, dest_len);
   }

   /// <summary>
   /// Same copy with long lengths and the same overlap test.
   /// </summary>
   unsafe public static void CopyCharacter(byte* src, byte* dest, long src_len, long dest_len) {
      byte[] copy;
      long k;
      if ((uint) src < (uint) dest && ((uint)src+src_len) > (uint) dest) {
         // Make a copy of the source array that does not alias the
         // destination
         copy = new byte[src_len];
         for (k=0; k<src_len; k++) 
            copy[k]=src[k];
         for (k=0; k<src_len && dest_len>0; k++, dest_len--) 
            *dest++ = copy[k];
      } else
         while (src_len>0 && dest_len>0) {
            *dest++ = *src++;
            dest_len--;
            src_len--;
         }
      BlankStrArray(dest, dest_len);
   }
   
   /// <summary>
   /// Scans the source for undefined 0x80 bytes before copying.
   /// </summary>
   unsafe public static void CopyCharacterUndef(byte* src, byte* dest, int src_len, int dest_len) {
      FullUndefCheck(src, src_len);
      CopyCharacter(src, dest, src_len, dest_len);
   }

   unsafe public static void CopyCharacterUndef(byte* src, byte* dest, long src_len, long dest_len) {
      FullUndefCheck(src, src_len);
      CopyCharacter(src, dest, src_len, dest_len);
   }

   /// <summary>
   /// Copies the executable path into the buffer, narrowing each char to a byte, and blank-pads or
   /// truncates it to len.
   /// </summary>
   unsafe public static void get_program_name_AT(byte* src, int len)
   {
      int i=0;
      int it=System.Windows.Forms.Application.ExecutablePath.Length;
      while (i < it && len > 0)
      {
         *src++=(byte)System.Windows.Forms.Application.ExecutablePath[i];
         i++;
         len--;
      }
      BlankStrArray(src, len);
   }

   /// <summary>
   /// Returns 1 when the first len bytes are equal, otherwise 0. A zero or negative len returns 1.
   /// </summary>
   unsafe public static int Match(byte* p1, byte* p2, int len) {
      while (len>0) {
         if (*p1 != *p2) return 0;
         p1++;
         p2++;
         len--;
      }
      return 1;
   }

   /// <summary>
   /// Maps a decimal precision to kind numbers 1 to 4 for 2, 4, 9 and 18 digits, or -1 beyond that.
   /// Example: precision 5 gives kind 3.
   /// </summary>
   public static int SelectedIntKind(int precision) {
      if (precision<=2) return 1;
      if (precision<=4) return 2;
      if (precision<=9) return 3;
      if (precision<=18) return 4;
      return -1;
   }

   /// <summary>
   /// Same thresholds, but the kinds are byte counts 1, 2, 4 and 8. Example: precision 5 gives 4.
   /// </summary>
   public static int SelectedIntKindA(int precision) {
      if (precision<=2) return 1;
      if (precision<=4) return 2;
      if (precision<=9) return 4;
      if (precision<=18) return 8;
      return -1;
   }

   /// <summary>
   /// Precision up to 6 needs kind 1 and up to 15 kind 2; range up to 37 needs kind 1 and up to 307
   /// kind 2. The larger need wins. Example: (6, 100) gives 2.
   /// </summary>
   public static int SelectedRealKind(int precision, int range) {
      int sglOK=0, dblOK=0;
      if (precision<=6) sglOK=1;
      else if (precision<=15) sglOK=2;
      if (range<=37) dblOK=1;
      else if (range<=307) dblOK=2;
      // Unsupported precision only gives -1, unsupported range only -2, and both -3. Example: (20,
      // 10) gives -1.
      if (sglOK==0) {
         if (dblOK==0) return -3;
         else return -1;
      } else if (dblOK==0) return -2;
      else if (sglOK>dblOK) return sglOK;
      else return dblOK;
   }

   /// <summary>
   /// Converts kind 1, 2 or 3 to the byte-size numbering 4, 8 or 10; negative error codes pass
   /// through unchanged.
   /// </summary>
   public static int SelectedRealKindA(int precision, int range) {
      int res = SelectedRealKind(precision, range);
      if (res==1) res=4;
      else if (res==2) res=8;
      else if (res==3) res=10;
      return res;
   }

   /// <summary>
   /// The BlockSet family fills num elements with the single value at src.
   /// </summary>
   unsafe public static void BlockSet2(short* dest, short* src, int num) {
      int i;
      for (i=0; i<num; i++) 
         *dest++ = *src;
   }

   unsafe public static void BlockSet4(int* dest, int* src, int num) {
      int i;
      for (i=0; i<num; i++) 
         *dest++ = *src;
   }

   unsafe public static void BlockSet4(int* dest, int* src, long num) {
      long i;
      for (i=0; i<num; i++) 
         *dest++ = *src;
   }
   
   unsafe public static void BlockSet8(long* dest, long* src, int num) {
      int i;
      for (i=0; i<num; i++) 
         *dest++ = *src;
   }

   /// <summary>
   /// Each element is 16 bytes, copied as two longs taken from src[0] and src[1].
   /// </summary>
   unsafe public static void BlockSet16(long* dest, long* src, int num) {
      int i;
      for (i=0; i<num; i++) {
         *dest++ = *src;
         *dest++ = src[1];
      }
   }
   
   /// <summary>
   /// Repeats an elem_len-byte element num times. Example: src "ab", elem_len 2 and num 3 give
   /// "ababab".
   /// </summary>
   unsafe public static void BlockSet(byte* dest, byte* src, int num, int elem_len) {
      int i;
      int j;
      byte* p;
      for (i=0; i<num; i++) {
         p=src;
         for (j=0; j<elem_len; j++)
            *dest++ = *p++;
      }
   }

   unsafe public static void BlockSet(byte* dest, byte* src, long num, int elem_len) {
      long i;
      int j;
      byte* p;
      for (i=0; i<num; i++) {
         p=src;
         for (j=0; j<elem_len; j++)
            *dest++ = *p++;
      }
   }
   
   /// <summary>
   /// The bit number is masked to 0..31, so larger numbers wrap around. Example: BitSet(0,33) sets
   /// bit 1 and returns 2. BitReset and BitComp mask the same way.
   /// </summary>
   public static int BitSet(int val, int num) {
      num=num&31;
      return val | (1 << num);
   }

   /// <summary>
   /// 64-bit variants mask the bit number to 0..63.
   /// </summary>
   public static long BitSet64(long val, long num) {
      num=num&63;
      return val | (((long) 1) << (int) num);
   }

   public static int BitReset(int val, int num) {
      num=num&31;
      return val & ~(1 << num);
   }

   public static long BitReset64(long val, long num) {
      num=num&63;
      return val & ~(((long) 1) << (int) num);
   }

   public static int BitComp(int val, int num) {
      num=num&31;
      return val ^ (1 << num);
   }

   public static long BitComp64(long val, long num) {
      num=num&63;
      return val ^ (((long) 1) << (int) num);
   }

   /// <summary>
   /// Unmanaged scratch memory; a failure is always thrown as error 199, since there is no stat
   /// argument. Each block must be released with TempFree.
   /// </summary>
   unsafe public static void *TempAlloc(int size) {
      try {
         return (void*) Marshal.AllocHGlobal(size);
      } catch {
         throw NewRuntimeException(199);   // show RuntimeError "Failed to allocate temporary memory";
      }
   }

   unsafe public static void TempFree(void* ptr) {
      try {
         Marshal.FreeHGlobal((IntPtr) ptr);
      } catch {
         throw NewRuntimeException(30);   // show RuntimeError "Error in deallocation";
      }
   }
   
   /// <summary>
   /// The pseudo-stack pair uses the same heap calls as TempAlloc and TempFree.
   /// </summary>
   unsafe public static void *PseudoStackAlloc(int size) {
      return TempAlloc(size);
   }
   
   unsafe public static void PseudoStackFree(void* addr) {
      TempFree(addr);
   }

   /// <summary>
   /// Looks first for a value under the per-user registry key and falls back to the environment
   /// variable of the same name.
   /// </summary>
   public static string regenv(string name) {
      Object res=null;
      RegistryKey k=Registry.CurrentUser.OpenSubKey(@"Software\Quabeto\Common");
      if (k!=null) {
         res = k.GetValue(name);
         k.Close();
      }
      // A value that exists but is not a string comes back as null, without the environment
      // fallback.
      if (res==null) {
         return System.Environment.GetEnvironmentVariable(name);
      } else
         return res as string;
   }

   /// <summary>
   /// i is zero-based and valid from 0 to size inclusive, so size is the highest index rather than
   /// a count. Example: size 9 accepts 9 and rejects 10.
   /// </summary>
   public static int CheckArrayBounds(int i, int size) {
      if (i<0) throw new BoundsException("11: Array subscript < lower bound");
      if (i>size) throw new BoundsException("11: Array subscript > upper bound");
      return i;
   }
   
   /// <summary>
   /// The offset is removed before the test and restored after it. Example: offset 1 and size 9
   /// accept 10 (9 internally) and reject 0 (-1 internally).
   /// </summary>
   public static int CheckArrayBounds1(int i, int size, int offset) {
      i-=offset;
      if (i<0) throw new BoundsException("11: Array subscript < lower bound");
      if (i>size) throw new BoundsException("11: Array subscript > upper bound");
      return i+offset;
   }
   
   /// <summary>
   /// Checks a substring that starts at i (1-based) and ends at i+len, within 1..ubound, and
   /// returns i unchanged when it fits.
   /// </summary>
   public static int CheckStrBounds(int i, int ubound, int len) {
      bool low=false, high=false;
      string fault, point;
      int error_number;
      // A negative len skips every check.
      if (len>-1) {
         // A start outside 1..ubound is error 12. Otherwise an end past ubound is error 17.
         // Example: ubound 10, i=8 and len 5 give the message "Substring ending point, 13, is too
         // high", and i=0 gives a starting point that "is too low".
         if (i>ubound || i<1)
            high=true;
         else if (i+len>ubound) low=true;
         if (high || low) {
            fault = "too high";
            if (low) {
               i=i+len;
               error_number = 17;
               point = "ending point";
            } else {
               error_number = 12;
               point = "starting point";
               if (i<1) fault = "too low";
            }
            throw
               new BoundsException (
                     String.Format("{2}: Substring {3}, {0}, is {4} (valid range is 1..{1})",
                     i, ubound, error_number, point, fault));
         }
      }
      return i;
   }

   /// <summary>
   /// A negative size on either side counts as unknown and skips the comparison. Two known,
   /// differing sizes give error 389 with a 1-based rank. Example: 3, 4 and rank 0 give " (rank 1
   /// sizes are 3 and 4)".
   /// </summary>
   public static void CheckConformance(int s1, int s2, int rank) {
      if (s1<0 || s2<0)
         if (s1<0) s1=-1;
         if (s2<0) s2=-1;
      if (s1>=0 && s2>=0)
         if (s1!=s2)
            throw NewCheckException(389, String.Format(" (rank {2} sizes are {0} and {1})",
               s1, s2, rank+1));
   }

   /// <summary>
   /// Shows the native banner at most once per process; this call does not check allowSalflibc.
   /// </summary>
   public static void DisplayPersonalBanner() {
      if (isFirstPersonalBanner) {
         __display_personal_banner();
         isFirstPersonalBanner = false;
      }
   }
   
   /// <summary>
   /// Locks on the RandomNumber type object only in multithreaded mode; single-threaded calls take
   /// no lock.
   /// </summary>
   private static void EnterRandomLock() {
      if (isMultiThreaded) Monitor.Enter(typeof(RandomNumber));
   }

   private static void ExitRandomLock() {
      if (isMultiThreaded) Monitor.Exit(typeof(RandomNumber));
   }
     
   /// <summary>
   /// Writes one value into harvest while holding the random lock in multithreaded mode. The other
   /// scalar Random methods follow the same pattern for their types.
   /// </summary>
   unsafe public static void RandomR8(double* harvest) {
      EnterRandomLock();
      *harvest = Quabeto.Fortran.RandomNumber.NextDouble;
      ExitRandomLock();
   }

   unsafe public static void RandomQ8(double* harvest) {
      EnterRandomLock();
      *harvest = Quabeto.Fortran.RandomNumber.NextDoubleQ;
      ExitRandomLock();
   }

   unsafe public static void RandomR4(float* harvest) {
      EnterRandomLock();
      *harvest = Quabeto.Fortran.RandomNumber.NextSingle;
      ExitRandomLock();
   }

   /// <summary>
   /// The lock is held for the whole fill, so another thread's draws cannot interleave with this
   /// array's values.
   /// </summary>
   unsafe public static void RandomR8Array(double* harvest, int size) {
      EnterRandomLock();
      for (int i=0; i<size; i++)
         *harvest++ = Quabeto.Fortran.RandomNumber.NextDouble;
      ExitRandomLock();
   }

   unsafe public static void RandomQ8Array(double* harvest, int size) {
      EnterRandomLock();
      for (int i=0; i<size; i++)
         *harvest++ = Quabeto.Fortran.RandomNumber.NextDoubleQ;
      ExitRandomLock();
   }

   unsafe public static void RandomR4Array(float* harvest, int size) {
      EnterRandomLock();
      for (int i=0; i<size; i++)
         *harvest++ = Quabeto.Fortran.RandomNumber.NextSingle;
      ExitRandomLock();
   }
   
   unsafe public static void RandomI2(short* harvest) {
      EnterRandomLock();
      *harvest = Quabeto.Fortran.RandomNumber.NextInt16;
      ExitRandomLock();
   }
   
   unsafe public static void RandomI2Array(short* harvest, int size) {
      EnterRandomLock();
      for (int i=0; i<size; i++)
         *harvest++ = Quabeto.Fortran.RandomNumber.NextInt16;
      ExitRandomLock();
   }
   
   unsafe public static void RandomI4(int* harvest) {
      EnterRandomLock();
      *harvest = Quabeto.Fortran.RandomNumber.NextInt32;
      ExitRandomLock();
   }
   
   unsafe public static void RandomI4Array(int* harvest, int size) {
      EnterRandomLock();
      for (int i=0; i<size; i++)
         *harvest++ = Quabeto.Fortran.RandomNumber.NextInt32;
      ExitRandomLock();
   }
   
   unsafe public static void RandomI8(long* harvest) {
      EnterRandomLock();
      *harvest = Quabeto.Fortran.RandomNumber.NextInt64;
      ExitRandomLock();
   }
   
   unsafe public static void RandomI8Array(long* harvest, int size) {
      EnterRandomLock();
      for (int i=0; i<size; i++)
         *harvest++ = Quabeto.Fortran.RandomNumber.NextInt64;
      ExitRandomLock();
   }

   /// <summary>
   /// Builds a seed from the current time and applies it under the random lock.
   /// </summary>
   public static void SetDateTimeSeed() {
      DateTime time = DateTime.Now;
      // Packs milliseconds, hour, minute and second into one value. The fields overlap, so they
      // combine by OR rather than sitting side by side.
      uint seed = (uint) (time.Millisecond<<12|time.Hour<<10|
         time.Minute<<5|time.Second);
      // Mixes the packed value with a shifted copy of itself, its complement and the tick count.
      seed = seed<<16 ^ ~seed ^ (uint) time.Ticks;
      EnterRandomLock();
      Quabeto.Fortran.RandomNumber.Seed = seed;
      ExitRandomLock();
   }
   
   /// <summary>
   /// Sets the seed directly, without taking the random lock.
   /// </summary>
   public static void SetRandomSeed(int seed) {
      Quabeto.Fortran.RandomNumber.Seed = (uint) seed;
   }
 
   /// <summary>
   /// Action 1 reports the PUT size, 2 the GET size, 3 stores the seed and 4 reads it; any other
   /// action gives error 406. Both sizes are reported as 4 here. PUT sign-extends, so -1 is stored
   /// as 0xFFFFFFFF, and GET returns the low 16 bits.
   /// </summary>
   unsafe public static void RandomSeed16(int* action, short* arg) {
      switch (*action) {
      case 1:        // return PUT_size
         // return put_size
         *arg = 4;
         break;
      case 2:
         // return GET_size
         *arg = 4;
         break;
      case 3:
         // Only the PUT action takes the random lock; the reads and size reports do not.
         EnterRandomLock();
         // PUT
         Quabeto.Fortran.RandomNumber.Seed = (uint) *arg;
         ExitRandomLock();
         break;
      case 4:
         *arg = (short) Quabeto.Fortran.RandomNumber.Seed;
         break;
      default:
         throw NewRuntimeException(406);
      }
   }

   /// <summary>
   /// Reports a PUT size of 4 and a GET size of 1, and stores and reads all 32 bits of the seed.
   /// </summary>
   unsafe public static void RandomSeed32(int* action, int* arg) {
      switch (*action) {
      case 1:
         // return size
         *arg = 4;
         break;
      case 2:
         // return GET size
         *arg = 1;
         break;
      case 3:
         EnterRandomLock();
         // PUT
         Quabeto.Fortran.RandomNumber.Seed = (uint) *arg;
         ExitRandomLock();
         break;
      case 4:
         *arg = (int) Quabeto.Fortran.RandomNumber.Seed;
         break;
      default:
         throw NewRuntimeException(406);
      }
   }
   
   /// <summary>
   /// PUT keeps the low 32 bits of the long. GET writes the 32-bit seed zero-extended through a
   /// ulong pointer.
   /// </summary>
   unsafe public static void RandomSeed64(long* action, long* arg) {
      switch (*action) {
      case 1:
         // return put size
         *arg = 4;
         break;
      case 2:
         // return get size
         *arg = 1;
         break;
      case 3:
         EnterRandomLock();
         // PUT
         Quabeto.Fortran.RandomNumber.Seed = (uint) *arg;
         ExitRandomLock();
         break;
      // Writing through a ulong pointer fills all 8 bytes of arg, so none of the caller's old
      // value remains.
      case 4:
         *((ulong*) arg) = Quabeto.Fortran.RandomNumber.Seed;
         break;
      default:
         throw NewRuntimeException(406);
      }
   }

   /// <summary>
   /// Joins .NET strings; a null argument is treated as empty by the + operator.
   /// </summary>
   public static string Concat3(string s1, string s2, string s3)
   {
      return s1+s2+s3;
   }

   public static string Concat4(string s1, string s2, string s3, string s4)
   {
      return s1+s2+s3+s4;
   }
   
   //////////////////// CPU TIME

    unsafe public static void CpuTime(float* r) {
       *(r) = Environment.TickCount/1000f;
    }

    /// <summary>
    /// Both overloads report Environment.TickCount in seconds, that is, time since the system
    /// started.
    /// </summary>
    unsafe public static void CpuTime(double* r) {
       *(r) = (Environment.TickCount/1000.0);
    }
    
    ///////////////////// SYSTEM CLOCK

    unsafe public static void SystemClock(byte* count, byte* count_rate, byte* count_max) {
       // Ticks are 100 ns units, so dividing by 1,000,000 gives tenths of a second, which matches
       // count_rate 10. The count wraps modulo 255.
       if (arg_present(count)) {
          *count = (byte) ((DateTime.Now.Ticks/1000000) % 255);
       }
       if (arg_present(count_rate)) {
          *count_rate = 10;
       }
       if (arg_present(count_max)) {
          *count_max = 255;
       }
       return;
    }

    /// <summary>
    /// Hundredths of a second, wrapping modulo 32767.
    /// </summary>
    unsafe public static void SystemClock(short* count, short* count_rate, short* count_max) {
       if (arg_present(count)) {
          *count = (short) ((DateTime.Now.Ticks/100000) % 32767);
       }
       if (arg_present(count_rate)) {
          *count_rate = 100;
       }
       if (arg_present(count_max)) {
          *count_max = 32767;
       }
       return;
    }

    /// <summary>
    /// Milliseconds, wrapping modulo 0x7fffffff.
    /// </summary>
    unsafe public static void SystemClock(int* count, int* count_rate, int* count_max) {
       if (arg_present(count)) {
          *count = (int) ((DateTime.Now.Ticks/10000) % 0x7fffffffL);
       }
       if (arg_present(count_rate)) {
          *count_rate = 1000;
       }
       if (arg_present(count_max)) {
          *count_max = 0x7fffffff;
       }
       return;
    }

    /// <summary>
    /// Raw DateTime ticks of 100 ns, so the rate is 10,000,000 per second.
    /// </summary>
    unsafe public static void SystemClock(long* count, long* count_rate, long* count_max) {
       if (arg_present(count)) {
          *count = DateTime.Now.Ticks;
       }
       if (arg_present(count_rate)) {
          *count_rate = 10000000;
       }
       if (arg_present(count_max)) {
          *count_max = DateTime.MaxValue.Ticks;
       }
       return;
    }

    /// <summary>
    /// 600,000,000 ticks make one minute, so this is the UTC offset in minutes. Example: +5:30
    /// gives 330.
    /// </summary>
    private static int getTimeZone(DateTime now) {
       return (int) (TimeZone.CurrentTimeZone.GetUtcOffset(now).Ticks/600000000L);
    }
    
    /// <summary>
    /// Writes the date as yyyyMMdd, the time as HHmmss.fff and the zone as zzz without its colon
    /// (for example "+0530"). Each is truncated or blank-padded to its length.
    /// </summary>
    unsafe private static void dateAndTimeC(byte* date, byte* ctime, byte* zone,
    int ldate, int ltime, int lzone, DateTime now) {
       if (arg_present(date)) {
          StringToCharacter(now.ToString("yyyyMMdd"), date, ldate);
       }
       if (arg_present(ctime)) {
          StringToCharacter(now.ToString("HHmmss.fff"), ctime, ltime);
       }
       if (arg_present(zone)) {
          StringToCharacter(now.ToString("zzz").Replace(":", ""), zone, lzone);
       }
    }

    /// <summary>
    /// Reads the clock once, so the numeric values and the strings describe the same instant.
    /// </summary>
    unsafe public static void DateAndTime(byte* date, byte* time, byte* zone,
        short* values, int ldate, int ltime, int lzone) {
       // values gets 8 elements in order: year, month, day, zone offset in minutes, hour, minute,
       // second and millisecond.
       DateTime now=DateTime.Now;

       if (arg_present(values)) {
          *values = (short) now.Year;
          *(values+1) = (short) now.Month;
          *(values+2) = (short) now.Day;
          *(values+3) = (short) getTimeZone(now);
          *(values+4) = (short) now.Hour;
          *(values+5) = (short) now.Minute;
          *(values+6) = (short) now.Second;
          *(values+7) = (short) now.Millisecond;
       }
       dateAndTimeC(date, time, zone, ldate, ltime, lzone, now);
    }

    unsafe public static void DateAndTime(byte* date, byte* time, byte* zone,
       int* values, int ldate, int ltime, int lzone) {
       DateTime now=DateTime.Now;

       if (arg_present(values)) {
          *(values) = now.Year;
          *(values+1) = now.Month;
          *(values+2) = now.Day;
          *(values+3) = getTimeZone(now);
          *(values+4) = now.Hour;
          *(values+5) = now.Minute;
          *(values+6) = now.Second;
          *(values+7) = now.Millisecond;
       }
       dateAndTimeC(date, time, zone, ldate, ltime, lzone, now);
    }

    unsafe public static void DateAndTime(byte* date, byte* time, byte* zone,
       long* values, int ldate, int ltime, int lzone) {
       DateTime now=DateTime.Now;

       if (arg_present(values)) {
          *(values) = now.Year;
          *(values+1) = now.Month;
          *(values+2) = now.Day;
          *(values+3) = getTimeZone(now);
          *(values+4) = now.Hour;
          *(values+5) = now.Minute;
          *(values+6) = now.Second;
          *(values+7) = now.Millisecond;
       }
       dateAndTimeC(date, time, zone, ldate, ltime, lzone, now);
    }

   /// <summary>
   /// Overlays a long and a double on the same 8 bytes, so setting i gives a double with exactly
   /// the same bit pattern.
   /// </summary>
   [StructLayout(LayoutKind.Explicit)]
   private struct Object64 {
      [FieldOffset(0)]
      public long i;
      [FieldOffset(0)]
      public double x;
   }

   /// <summary>
   /// Four-byte version of the same overlay, for int and float.
   /// </summary>
   [StructLayout(LayoutKind.Explicit)]
   private struct Object32 {
      [FieldOffset(0)]
      public int i;
      [FieldOffset(0)]
      public float x;
   }
      
   /// <summary>
   /// Fills arrays of long, double, int, float or short so that every byte is 0x80, the pattern the
   /// undefined-value checks detect. Any other array, or a non-array, is returned unchanged.
   /// </summary>
   public static Object UndefArrayInit(Object array) {
      Type t = array.GetType();
      // Arrays of reference types, and values that are not arrays, are left untouched.
      if (!t.IsArray || !t.GetElementType().IsValueType) 
         return array;   // Not a suitable case
      string s = t.GetElementType().ToString();
      Object64 o64 = new Object64();
      // The overlays give the double and float fill values the same bytes as the integer patterns.
      o64.i = unchecked((long) 0x8080808080808080L);
      Object32 o32 = new Object32();
      o32.i = unchecked((int) 0x80808080);
      Object[] p;
      p = new Object[2];
      if (s == "System.Int64")
         p[0] = o64.i;
      else if (s == "System.Double")
         p[0] = o64.x;
      else if (s == "System.Int32")
         p[0] = o32.i;
      else if (s == "System.Single")
         p[0] = o32.x;
      else if (s == "System.Int16")
         p[0] = unchecked((short) 0x8080);
      else
         return array;   // Not a suitable case

      // The index counter works like an odometer with the first dimension varying fastest.
      // Example: lengths [2,2] visit [0,0], [1,0], [0,1], [1,1].
      int rank = t.GetArrayRank();
      int[] indices = new int[rank];
      int[] ub = new int[rank];
      Array x = (Array) array;
      for (int i=0; i<rank; i++) {
         ub[i] = x.GetLength(i)-1;
         indices[i] = 0;
      }
      // p[1] is the indices array itself, so each Invoke sees the indices as advanced in place
      // below.
      p[1] = indices;
      int size = x.Length;
      Type[] ta = new Type[2];
      ta[0] = p[0].GetType();
      ta[1] = p[1].GetType();
      MethodInfo mSetValue=t.GetMethod("SetValue", ta);
      // SetValue is called once per element through reflection.
      for (int i=0; i<size; i++) {
         mSetValue.Invoke(array, p);
         // Stops after the last element instead of advancing the counter back to all zeros.
         if (i+1==size) break;
         // Increments the first index that is not at its upper bound and resets the ones before it
         // to zero.
         for (int j=0; j<rank; j++) {
            if (indices[j] < ub[j]) {
               indices[j]++;
               break;
            } else {
               indices[j]=0;
            }
         }
      }
      return array;
   }

   /// <summary>
   /// Returns 1 for a value that is not an array. dim is 1-based.
   /// </summary>
   public static int ArrayGetLength(Object array, int dim) {
      Type t=array.GetType();
      if (!t.IsArray) return 1;
      Array x=(Array) array;
      // This particular dim value returns the total number of elements instead of one dimension's
      // length.
      if (dim == -0x0f0f0f10) return x.Length;
      return x.GetLength(dim-1);
   }
   
   /// <summary>
   /// dim is 1-based and converted to the 0-based form the Array methods use; ArrayGetUpperBound
   /// does the same.
   /// </summary>
   public static int ArrayGetLowerBound(Object array, int dim) {
      Array x=(Array) array;
      return x.GetLowerBound(dim-1);
   }
   
   public static int ArrayGetUpperBound(Object array, int dim) {
      Array x=(Array) array;
      return x.GetUpperBound(dim-1);
   }
}
}
