/*
 * Provides runtime support for compiled Fortran-style code on .NET. On first use it starts the
 * native SALFLIBC library, unless Options turns it off, and registers managed callbacks with it.
 * It then offers character routines over raw byte buffers that are blank-padded, numeric, bit,
 * power and modulo intrinsics, checks that throw exceptions carrying numbered ErrorMessages.Text
 * entries, heap allocation, command-line access, random numbers and clocks. Character results and
 * the Concat cursor live in thread-static or shared fields depending on isMultiThreaded, so
 * IsMultiThreaded must be called before those routines. Check-mode addresses saved by
 * SaveAlternateAddress are read back by the Get/Test methods.
 */
namespace Quabeto.Fortran {
    using System;
    using System.Collections;
    using System.Diagnostics;
    using System.Reflection;
    using System.Security;
    using System.Threading;
    using System.Runtime.InteropServices;
    using Microsoft.Win32;


	public sealed partial class RTLibrary
	{

// Delegate callback procedures:

    public unsafe delegate void runtime_error_callback(int x, sbyte* ei);
    /// <summary>
    /// Signatures of the callbacks the native library calls into. InitLibrary binds them to the
    /// private RuntimeError(int, sbyte*), open_to_window and handle_clearwin_callback.
    /// </summary>
    public unsafe delegate void open_to_window_handler(short* lu, int* window);
    public delegate int clearwin_callback(int fptr);
    // the delegates handed to SALFLIBC, kept alive for as long as native code may call them
    private static runtime_error_callback error_callback;
    private static open_to_window_handler window_handler;
    private static clearwin_callback clearwin_handler;

    /// <summary>
    /// Set to true at the very start of InitLibrary, before any native call. A second call, or the
    /// static constructor after an explicit call, therefore skips native start-up, and a failed
    /// start-up is not retried.
    /// </summary>
    public static bool libInitialised = false;
    /// <summary>
    /// Set only when SALFENVAR holds the token traceback. It makes Stop throw StopException instead
    /// of printing and exiting.
    /// </summary>
    private static bool traceback_option = false;

    public static MethodInfo MathematicaNotebookAbortHook;
    public static MethodInfo MathematicaNotebookExecuteHook;
    public static MethodInfo MathematicaNotebookPrintHook;

    [ThreadStatic] public static int mtAlternateReturn;
    public static int AlternateReturn;

    /// <summary>
    /// Per-thread slot for a character function result, used when isMultiThreaded is true.
    /// CharRetVal and CharRetLen below are the single shared slot used otherwise.
    /// </summary>
    [ThreadStatic] private unsafe static byte* mtCharRetVal;
    [ThreadStatic] private static long mtCharRetLen;
    /// <summary>
    /// When true, the alternate-address methods write trace lines to the console.
    /// </summary>
    private static bool debugging_check_mode = false;
    private unsafe static byte* CharRetVal;
    private static long CharRetLen;

// Standard methods  
        [SuppressUnmanagedCodeSecurity]
	    [DllImport("SALFLIBC.dll", CallingConvention = CallingConvention.Cdecl)]
	    private static extern void __com_plus_initialise(IntPtr hin);

        /// <summary>
        /// Native entry points in SALFLIBC.dll, all using cdecl. SuppressUnmanagedCodeSecurity
        /// skips the per-call security stack walk. Every call site checks Options.allowSalflibc
        /// first, so none of these run when the native library is disabled.
        /// </summary>
        [SuppressUnmanagedCodeSecurity]
	    [DllImport("SALFLIBC.dll", CallingConvention = CallingConvention.Cdecl)]
	    private static extern void __FTN95INIT2_();

        [SuppressUnmanagedCodeSecurity]
	    [DllImport("SALFLIBC.dll", CallingConvention = CallingConvention.Cdecl)]
	    private static extern
		void quabeto_error_report(string s1, string s2, string s3);

        [SuppressUnmanagedCodeSecurity]
	    [DllImport("SALFLIBC.dll", CallingConvention = CallingConvention.Cdecl)]
            private static extern
            void __dotnetexit();

        [SuppressUnmanagedCodeSecurity]
	    [DllImport("SALFLIBC.dll", CallingConvention = CallingConvention.Cdecl)]
            private static extern
            void msil_break_to_debugger();

        [SuppressUnmanagedCodeSecurity]
	    [DllImport("SALFLIBC.dll", CallingConvention = CallingConvention.Cdecl)]
            private static extern
            void __setup_error_handler(runtime_error_callback c);

        [SuppressUnmanagedCodeSecurity]
	    [DllImport("SALFLIBC.dll", CallingConvention = CallingConvention.Cdecl)]
            private static extern
            void __setup_open_to_window_handler(open_to_window_handler c);

        [SuppressUnmanagedCodeSecurity]
	    [DllImport("SALFLIBC.dll", CallingConvention = CallingConvention.Cdecl)]
            private static extern
            void __setup_clearwin_callback_handler(clearwin_callback c);

        [SuppressUnmanagedCodeSecurity]
	    [DllImport("SALFLIBC.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern
		void __display_personal_banner();

        /// <summary>
        /// Holds the switch that gates all native calls: start-up in InitLibrary, __dotnetexit in
        /// ExitCleanup and the native error dialog in ReportUnhandledException.
        /// </summary>
        public class Options
        {
            /// <summary>
            /// Makes the setting write-once: the first SetAllowSalflibc call wins and later calls
            /// are ignored.
            /// </summary>
            static private bool allowSalflibcSet = false;

            public static bool allowSalflibc = true;


            /// <summary>
            /// Nonzero allows the native library and zero disables it; for example, calls with 0
            /// and then 1 leave it false. Touching this nested class's statics does not run
            /// RTLibrary's static constructor, so the call takes effect only if made before
            /// RTLibrary is first used.
            /// </summary>
            public static void SetAllowSalflibc(int val)
            {
                if (!allowSalflibcSet)
                {
                    allowSalflibc = val != 0;
                    allowSalflibcSet = true;
                }
            }


        }

	    /// <summary>
	    /// Explicit layout puts both fields at offset 0. Writing i and reading x therefore
	    /// reinterprets the same 4 bytes as a float, and Object64 does the same with 8 bytes.
	    /// </summary>
	    [StructLayout(LayoutKind.Explicit)]
	    private struct Object32
	    {
		    [FieldOffset(0)]
		    public int i;
		    [FieldOffset(0)]
		    public float x;
	    }

	    [StructLayout(LayoutKind.Explicit)]
	    private struct Object64
	    {
		    [FieldOffset(0)]
		    public long i;
		    [FieldOffset(0)]
		    public double x;
	    }


	    /// <summary>
	    /// Runs InitLibrary when the class is first touched, so any member access starts the
	    /// runtime and the native library.
	    /// </summary>
	    static RTLibrary()
	    {
		    InitLibrary();
	    }

        /// <summary>
        /// Order matters here. The command lines and locks are built first, then SALFENVAR is read.
        /// The native library is started before its callbacks are registered. __init_c_io runs on
        /// every call, even when the library is already initialised.
        /// </summary>
        public unsafe static void InitLibrary()
	    {
            if (!libInitialised) 
            {
                libInitialised = true;

		        // The false pass builds WholeCommandLine from argument 0, the program path; the
		        // true pass builds ShortCommandLine from argument 1 on. Both passes also refresh
		        // CommandLine.
		        FixCommandLine(false);
                FixCommandLine(true);

    		    system_lock = new Object();
                system_lock_count = 0;

			    user_lock = new Object();

			    // Wrapping in semicolons lets the token match at the start, middle or end of a
			    // semicolon-separated list. For example, "traceback;x" becomes ";traceback;x;". An
			    // unset variable concatenates as empty and gives ";;", which does not match.
			    string salfenvar = ";" + Environment.GetEnvironmentVariable("SALFENVAR") + ";";

			    if (salfenvar!=null && salfenvar.IndexOf(";traceback;") >= 0)
			    {
				    traceback_option = true;
			    }
    		
                if (RTLibrary.Options.allowSalflibc == true)
                {
			        // The instance handle stays IntPtr.Zero when there is no entry assembly;
			        // otherwise it comes from the entry assembly's first module.
			        IntPtr hinstance = IntPtr.Zero;
			        Assembly me = Assembly.GetEntryAssembly();
			        if (me != null)
			        {
				        Module m = me.GetModules()[0];
				        if (m != null)
				        {
                            hinstance = Marshal.GetHINSTANCE(m);
				        }
			        }
    			
			        __com_plus_initialise(hinstance);
                    __FTN95INIT2_();
    			
    			    // RuntimeError here binds to the private (int, sbyte*) overload, which builds
    			    // the message from text supplied by the native side.
    			    __setup_error_handler(error_callback = new runtime_error_callback(RuntimeError));
    			    __setup_open_to_window_handler(window_handler = new open_to_window_handler(open_to_window));
                    __setup_clearwin_callback_handler(clearwin_handler = new clearwin_callback(handle_clearwin_callback));
                }
            }

            // Runs even when libInitialised was already true and even when the native library is
            // disabled.
            RTLibrary1.__init_c_io();
	    }

        /// <summary>
        /// Returns the pair as a boxed Complex16 so code typed as object can hold it.
        /// unbox_complex16 reverses this into a two-element {real, imaginary} array.
        /// </summary>
        public static object boxed_complex16(double d1, double d2)
        {
            Complex16 c16;
            c16.Real = d1;
            c16.Imaginary = d2;
            return c16;
        }


        public static double[] unbox_complex16(object boxed)
        {
            Complex16 c16 = (Complex16)boxed;
            return new double[2] { c16.Real, c16.Imaginary };

        }


        /// <summary>
        /// xdata is a 32-bit address of n interleaved real/imaginary doubles, so 2n doubles are
        /// read. For example, n = 2 reads r0, i0, r1, i1 into two elements.
        /// </summary>
        public unsafe static object box_complex16_array1(int xdata, int n)
        {
            double* xdouble = (double*)xdata;
            Complex16[] res = new Complex16[n];
            int i;
            for (i = 0; i < n; i++)
            {
                res[i].Real = *xdouble++;
                res[i].Imaginary = *xdouble++;
            }
            return res;
        }


        /// <summary>
        /// The last index varies fastest, so the buffer fills res[0,0], res[0,1], … and holds n1*n2
        /// pairs.
        /// </summary>
        public unsafe static object box_complex16_array2(int xdata, int n1, int n2)
        {
            double* xdouble = (double*)xdata;
            Complex16[,] res = new Complex16[n1, n2];
            int i, j;
            for (i = 0; i < n1; i++)
            {
                for (j = 0; j < n2; j++)
                {
                    res[i, j].Real = *xdouble++;
                    res[i, j].Imaginary = *xdouble++;
                }
            }
            return res;
        }

        /// <summary>
        /// Same as the two-dimensional case with k varying fastest; it reads n1*n2*n3 pairs.
        /// </summary>
        public unsafe static object box_complex16_array3(int xdata, int n1, int n2, int n3)
        {
            double* xdouble = (double*)xdata;
            Complex16[,,] res = new Complex16[n1, n2, n3];
            int i, j, k;
            for (i = 0; i < n1; i++)
            {
                for (j = 0; j < n2; j++)
                {
                    for (k = 0; k < n3; k++)
                    {
                        res[i, j, k].Real = *xdouble++;
                        res[i, j, k].Imaginary = *xdouble++;
                    }
                }
            }
            return res;
        }


        /// <summary>
        /// Inverse of the box_complex16_array methods. It flattens in the same last-index-fastest
        /// order, writing real then imaginary for each element. Ranks other than 1 to 3 return
        /// null.
        /// </summary>
        public static double[] unbox_complex16_array(object boxed)
        {
           double[] ret=null;
           System.Array x = (System.Array)boxed;
           switch (x.Rank)
           {
   	       case 1:
             {
                Complex16[] y = (Complex16[])boxed;
                int i1;
                int n1 = y.Length;
                // Two doubles per element; for example, 3 elements give 6 doubles.
                ret = new double[n1 * 2];
                int pos = 0;
                for (i1 = 0; i1 < n1; i1++)
                {
                    ret[pos++] = y[i1].Real;
                    ret[pos++] = y[i1].Imaginary;
                }
                break;
             }
   	    	case 2:
    		{
                Complex16[,] y = (Complex16[,])boxed;
                int i1, i2;
                // GetUpperBound + 1 counts elements only when the lower bound is 0, as it is for
                // arrays made by the box methods.
                int n1 = y.GetUpperBound(0) + 1;
                int n2 = y.GetUpperBound(1) + 1;
                ret = new double[n1 * n2 * 2];
                int pos = 0;
                for (i1 = 0; i1 < n1; i1++)
                {
                    for (i2 = 0; i2 < n2; i2++)
                    {
                        ret[pos++] = y[i1, i2].Real;
                        ret[pos++] = y[i1, i2].Imaginary;
                    }
                }
                break;
    		}
    	    case 3:
    		{
                Complex16[,,] y = (Complex16[,,])boxed;
                int i1, i2, i3;
                int n1 = y.GetUpperBound(0) + 1;
                int n2 = y.GetUpperBound(1) + 1;
                int n3 = y.GetUpperBound(2) + 1;
                ret = new double[n1 * n2 * n3 * 2];
                int pos = 0;
                for (i1 = 0; i1 < n1; i1++)
                {
                    for (i2 = 0; i2 < n2; i2++)
                    {
                        for (i3 = 0; i3 < n3; i3++)
                        {
                            ret[pos++] = y[i1, i2, i3].Real;
                            ret[pos++] = y[i1, i2, i3].Imaginary;
                        }
                    }
                }
                break;
    		}
    	   }
           return ret;
        }

		/// <summary>
		/// Closes all units through RTLibrary1 before shutting down the native side. Stop and Pause
		/// call it before ending the process.
		/// </summary>
		public static void ExitCleanup()
		{ 
			RTLibrary1.CloseAllUnits();   
			if (RTLibrary.Options.allowSalflibc)
			    __dotnetexit(); 
		}


    	/// <summary>
    	/// Monitor for system-wide work. system_lock_count records how many EnterSystemLock calls
    	/// are outstanding, so CleanupSystemLock can release a held level.
    	/// </summary>
    	public static object system_lock;
	    private static int system_lock_count;
	    public static object user_lock;

	    /// <summary>
	    /// The count is changed only while the monitor is held, so it is never updated
	    /// concurrently.
	    /// </summary>
	    public static void EnterSystemLock()
	    {
		    Monitor.Enter(system_lock);
		    ++system_lock_count;
	    }

	    public static void ExitSystemLock()
	    {
		    --system_lock_count;
		    Monitor.Exit(system_lock);
	    }

        public static void SetAllowSalflibc(int val)
        {
        }

        public static bool GetAllowSalflibc()
        {
            return RTLibrary.Options.allowSalflibc;
        }

        /// <summary>
        /// Takes the monitor itself, releases one extra level when the count is positive, zeroes
        /// the count, then drops its own hold. Traced for a thread that entered once (count 1): the
        /// recursion depth goes 2, then 1, then 0, and the monitor ends fully released.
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
        /// Target of the window handler registered in InitLibrary; it forwards the unit pointer and
        /// window pointer to RTLibrary1.OpenToWindow.
        /// </summary>
        public unsafe static void open_to_window(short* lu, int*window)
        {
           RTLibrary1.OpenToWindow(lu, window);
        }

        /// <summary>
        /// Reports only when DbgJITDebugLaunchSetting is absent or equal to 1 under the
        /// local-machine .NETFramework key. The value is read as an int. The report goes to the
        /// native dialog when SALFLIBC is allowed, otherwise to Dialogs.DisplayErrorReport.
        /// </summary>
        public static void ReportUnhandledException(System.Exception e)
	    {
		    RegistryKey  key = Registry.LocalMachine.OpenSubKey("software\\microsoft\\.NETFramework");
            object launch_setting;

		    launch_setting = key.GetValue("DbgJITDebugLaunchSetting");
            if (launch_setting == null || (int)launch_setting == 1)
            {
                if (RTLibrary.Options.allowSalflibc)
                {
                    quabeto_error_report(e.GetType().ToString(), e.Message, e.StackTrace);
                }
                else
                {
                    Dialogs.DisplayErrorReport(e.GetType().ToString(), e.Message, e.StackTrace);
                }
            }
	    }

	    /// <summary>
	    /// The n bytes at q become the exception message through CharacterToString, with trailing
	    /// blanks kept.
	    /// </summary>
	    public unsafe static void RaiseUserException(byte* q, int n)
	    {
		    throw new UserException(CharacterToString(q, n));
	    }

	    /// <summary>
	    /// Valid for 0 to 99. Numbers up to 19 come straight from singles; tens[0] is "twenty",
	    /// hence the -2. For example, 47 gives tens[2] "forty" + " " + singles[7], which is "forty
	    /// seven".
	    /// </summary>
	    private static string SayintUnder100(int n)
	    {
		    string[] singles = {"zero", "one", "two", "three", "four",
					    "five", "six", "seven", "eight", "nine",
					    "ten", "eleven", "twelve", "thirteen", "fourteen",
					    "fifteen", "sixteen", "seventeen", "eighteen", "nineteen"};
		    string[] tens = {"twenty", "thirty", "forty", "fifty", "sixty", "seventy",
				    "eighty", "ninety"};
		    if (n <= 19) 
			    return singles[n];
		    int q = n % 10;
		    if (q == 0) 
			    return tens[n/10-2];
		    return tens[n/10-2] + " " + singles[q];
	    }
    
	    /// <summary>
	    /// For example, 305 gives "three hundred and five", while 300 gives just "three hundred".
	    /// </summary>
	    private static string SayintUnder1000(int n)
	    {
		    if (n >= 100)
		    {
			    string ans = SayintUnder100(n/100) + " hundred";
			    int q = n % 100;
			    if (q != 0) 
				    ans += " and " + SayintUnder100(n % 100);
			    return ans;
		    }
		    return SayintUnder100(n);
	    }

    	/// <summary>
    	/// For example, 12045 gives "twelve thousand", and because the remainder 45 is below 100 it
    	/// adds " and forty five". 2300 gives "two thousand three hundred" with no "and".
    	/// </summary>
    	private static string SayintUnder1000000(int n)
	    {
		    if (n >= 1000)
		    {
			    string ans = SayintUnder1000(n/1000) + " thousand";
			    int q = n % 1000;
			    if (q>0)
			    {
				    ans+=" ";
				    if (q<100) ans+="and ";
				    ans+=SayintUnder1000(q);
			    }
			    return ans;
		    }
		    return SayintUnder1000(n);
	    }

	    /// <summary>
	    /// Spells a whole number in words, splitting off billions and then millions. For example,
	    /// 1000000007 gives "one billion", leaves n = 7, adds " and " and ends as "one billion and
	    /// seven". TestArrayAlternateAddress uses it to name an argument position.
	    /// </summary>
	    public static string Sayint(int n)
	    {
		    string ans="";
		    if (n<0) 
		    {
			    n=-n;
			    ans="minus ";
		    }
		    if (n >= 1000000000)
		    {
			    ans = ans + SayintUnder1000000(n/1000000000) + " billion";
			    n %= 1000000000;
			    if (n == 0)
				    return ans;
			    ans += " ";
			    if (n<100) ans += "and ";
		    }
		    if (n >= 1000000)
		    {
			    ans = ans + SayintUnder1000000(n/1000000) + " million";
			    int q = n % 1000000;
			    if (q>0)
			    {
				    ans+=" ";
				    if (q<100) ans+="and ";
				    ans+=SayintUnder1000000(q);
				    return ans;
			    }
			    return ans;
		    }
		    return ans + SayintUnder1000000(n);
	    }

	    /// <summary>
	    /// The original number n stays in the text even when it is out of range for the table and
	    /// entry 0 is used instead. For example, an unknown 9999 gives "9999: " followed by
	    /// Text[0].
	    /// </summary>
	    private static RuntimeException NewRuntimeException(int n)
	    {
		    int i=ErrorMessages.Text.Length, m = n;
		    if (n < 0 || n >= i)
			    m = 0;
		    string s = String.Format("{0}: {1}", n, ErrorMessages.Text[m]);
		    return new RuntimeException(s);
	    }
	    
	    /// <summary>
	    /// Throws a RuntimeException whose text is "n: message", with the message taken from
	    /// ErrorMessages.Text.
	    /// </summary>
	    public static void RuntimeError(int n)
	    {
		    throw NewRuntimeException(n);
	    }

        public static void RuntimeError(String message)
        {
            throw new RuntimeException(message);
        }

	    /// <summary>
	    /// Builds the same "n: message" text as NewRuntimeException but wraps it in a
	    /// CheckException.
	    /// </summary>
	    private static CheckException NewCheckException(int n)
	    {
		    int i=ErrorMessages.Text.Length, m = n;
		    if (n < 0 || n >= i)
			    m = 0;
		    string s = String.Format("{0}: {1}", n, ErrorMessages.Text[m]);
		    return new CheckException(s);
	    }

        /// <summary>
        /// Message 29 with every %1 replaced by the routine name.
        /// </summary>
        public static void ReportMissingRoutine(string name)
        {
            throw NewRuntimeException(29,name);
        }

	    /// <summary>
	    /// Callback target for the native library. The message is n followed by the zero-terminated
	    /// text from native memory; ErrorMessages is not consulted.
	    /// </summary>
	    private unsafe static void RuntimeError(int n, sbyte *extra_info)
	    {

		    string s = String.Format("{0}: {1}", n, new string(extra_info));
		    throw new RuntimeException(s);
	    } 


	    /// <summary>
	    /// Replaces every %1 in the template with o.ToString(), with null treated as empty. If the
	    /// template has no %1, o does not appear in the message.
	    /// </summary>
	    private static RuntimeException NewRuntimeException(int n, object o)
	    {
		    int i=ErrorMessages.Text.Length, m = n;
		    if (n < 0 || n >= i)
			    m = 0;
		    if (o == null)
			    o = "";
		    string mess = ErrorMessages.Text[m];
		    mess = mess.Replace("%1", o.ToString());
		    string s = String.Format("{0}: {1}", n, mess);
		    return new RuntimeException(s);
	    }

	    /// <summary>
	    /// Unlike the RuntimeException variant, o is appended straight after the template with no
	    /// %1 substitution. CheckConformance relies on this to add its size details.
	    /// </summary>
	    private static CheckException NewCheckException(int n, Object o)
	    {
		    int i=ErrorMessages.Text.Length, m = n;
		    if (n < 0 || n >= i)
			    m = 0;
		    if (o == null)
			    o = "";
		    string s = String.Format("{0}: {1}{2}", n, ErrorMessages.Text[m], o);
		    return new CheckException(s);
	    }
	
    
    	/// <summary>
    	/// Holds saved addresses indexed by argument position, with 1000 slots created on first
    	/// save. alt_ptr is the last position saved, and -1 means no saved information, so the
    	/// lookups return the caller's own address.
    	/// </summary>
    	private static int[] alt_addresses=null;
	    private static int alt_ptr=-1;

	    /// <summary>
	    /// Turns saved information off without clearing the table; later lookups fall back to the
	    /// passed address until the next save.
	    /// </summary>
	    public static void CancelCheckModeInfo()
        {
            alt_ptr =-1;
        }

	    /// <summary>
	    /// pos must lie in 0 to 999 or the array store throws. Each save makes pos the new alt_ptr.
	    /// </summary>
	    public static void SaveAlternateAddress(int a, int pos)
	    {
		    if (alt_addresses == null)
			    alt_addresses = new int[1000];
		    alt_addresses[pos] = a;
		    alt_ptr = pos;
		    if (debugging_check_mode)
			    Console.WriteLine("Saving " + a.ToString("X") + "   " + alt_ptr);
	    }

	    /// <summary>
	    /// Reading the position equal to alt_ptr also turns saved information off. For example,
	    /// after saves at 0 and 1, reading 1 returns the saved value and sets alt_ptr to -1, and a
	    /// second read of 0 then returns the address argument.
	    /// </summary>
	    public static int GetScalarAlternateAddress(int pos, int address)
	    {
		    if (alt_addresses == null || alt_ptr == -1)
			    return address;
		    if (pos == alt_ptr)
			    alt_ptr = -1;
		    int res = alt_addresses[pos];
		    if (debugging_check_mode)
			    Console.WriteLine("Getting " + res.ToString("X") + "  pos=" + pos + 
					    " alt_ptr=" + alt_ptr);
		    return res;
	    }

	    /// <summary>
	    /// Returns the end address, address + size. The low 31 bits of the saved value are the
	    /// limit; an end beyond it throws runtime error 19 naming the one-based position in words,
	    /// so pos 0 becomes "one". The saved value's top bit is copied into the result.
	    /// </summary>
	    public static int TestArrayAlternateAddress(int pos, int address, int size)
	    {
		    if (debugging_check_mode)
			    Console.WriteLine("TestArrayAlternateAddress(pos=" + pos + 
					      ", address=" + address.ToString("X") +
					      ", size=" + size + ")");

		    if (alt_addresses == null || alt_ptr == -1)
			    return address + size;
		    if (pos == alt_ptr)
			    alt_ptr = -1;
		    int p, b;
		    p = alt_addresses[pos];
            b = address + size;
		    if (debugging_check_mode)
			    Console.WriteLine("address=" + address.ToString("X") +
					      " Size = " + size + " " + (p - address));
            if (b > (p&int.MaxValue))
			    throw NewRuntimeException(19, Sayint(pos + 1));
		    if (p < 0)
			    b |= int.MinValue;
                return b;
	    }

	    public static int TestArrayAlternateAddress1(int pos, int address, 
									    ref int final_bound, int size)
	    {
		    if (debugging_check_mode)
			    Console.WriteLine("TestArrayAlternateAddress1(pos=" + pos + 
					      ", address=" + address.ToString("X") +
					      ", size=" + size + ")");
            // Returns an end address and sets final_bound to the last zero-based element index
            // that fits. With no saved information, address 1000 and size 4 give
            // ((int.MaxValue-15)-1000)/4-1 = 536870657. A non-positive address such as -100 gives
            // (-1+100)/4-1 = 23 and returns -16.
            final_bound = int.MaxValue-15;
            

		    if (alt_addresses == null || alt_ptr == -1)
            {
                if (address > 0)
                {
                    final_bound = ((int.MaxValue-15) - address)/size-1;
                    return int.MaxValue - 15;
                }
                else
                {
                    final_bound = (-1-address)/size-1;
                    return -16;

                }

            }
		    if (pos == alt_ptr)
			    alt_ptr = -1;
		    int k = alt_addresses[pos];
            // A saved value of 0 returns the address with its top bit set, and final_bound keeps
            // its default.
            if ( k == 0)
            {
                return address | int.MinValue;
            }
            else
            {
                // The bound comes from the low 31 bits of the saved value. For example, k =
                // 0x1100, address 0x1000 and size 8 give 0x100/8-1 = 31.
                final_bound = ((k&int.MaxValue) - address)/size-1;
                if (debugging_check_mode)
                    Console.WriteLine("POS=" + pos + " BND=" + final_bound + " SIZE=" + size+ " k=" + k.ToString("X"));
                return k;  
            }
	    }

    	/// <summary>
    	/// Throws a CheckException with the same "n: message" text and out-of-range fallback used
    	/// by NewCheckException.
    	/// </summary>
    	public static void RuntimeCheckError(int n)
	    {
		    int i=ErrorMessages.Text.Length, m = n;
		    if (n < 0 || n >= i)
			    m = 0;
		    string s = String.Format("{0}: {1}", n, ErrorMessages.Text[m]);
		    throw new CheckException(s);
	    }


        // Debugging methods

        public static void PrintStackTop(object k)
        {
            Console.WriteLine("Stack top = " + k);
        }

        /// <summary>
        /// Walks any array through reflection. Each flat index is split into indices with the first
        /// dimension varying fastest, and the indices are treated as zero-based. For example, with
        /// dims [2,3], ind 3 gives 3%2 = 1, then j = 1, so the element printed is [1,1].
        /// </summary>
        public static void PrintArray(object obj, bool show_indices)
        {
            Type t = obj.GetType();
            MethodInfo getLength = t.GetMethod("GetLength");
            MethodInfo getTotalLength = t.GetMethod("get_Length");
            MethodInfo getRank = t.GetMethod("get_Rank");
            int rank = (int)getRank.Invoke(obj, null);
            int length = (int)getTotalLength.Invoke(obj, null);
            int[] dims = new int[rank];
            object[] dim_arg = new object[1];
            Type[] index_types = new Type[rank];
            int ind;
            for (ind=0; ind<rank; ind++)
            {
                 dim_arg[0] = ind;
                 dims[ind] =(int)getLength.Invoke(obj, dim_arg);
                 index_types[ind] = typeof(Int32);
            }

            MethodInfo getValue = t.GetMethod("GetValue",  index_types);
            object [] indarr = new object[rank];

            for (ind=0; ind < length; ind++)
            {
                int j = ind;
              // compute indices
                int p;
                for (p=0; p < rank; p++)
                {
                       if (p < rank-1)
                       {
                         indarr[p] = j%dims[p];
                         j = j/dims[p];
                       }
                       else
                         indarr[p] = j;
                }
                // print the value
                if (show_indices)
                {
                    Console.Write("[");
                    for (p=0; p<rank; p++)
                    {
                        Console.Write(indarr[p]);
                        if (p < rank-1)
                            Console.Write(",");
                    }
                    Console.Write("] = ");
                }
                Console.WriteLine("Value=" + getValue.Invoke(obj,indarr));
             }
        }
    
	    /// <summary>
	    /// A pointer counts as absent when it is null or when its low 32 bits, kept by the uint
	    /// cast, equal the constant 4042322160. Optional arguments may arrive in either form.
	    /// </summary>
	    private unsafe static bool arg_present(void *p)
        {
            unchecked
            {
               return ((uint)p != 4042322160u) &&  ((long)p != 0L);
            }
        }

// Miscellaneous runtime library routines


	    public unsafe static void Stop(byte* mess, int len)
	    {
                    // Units are closed and the native side shut down before every exit path,
                    // including the traceback path that throws instead of exiting.
                    RTLibrary.ExitCleanup();

		    // An empty or single-blank message ends the process silently with code 0. Any other
		    // text is printed with a "**** STOP: " prefix before exit 0, or carried in
		    // StopException when traceback is on.
		    if (len == 0 || (len == 1 && mess[0] == ' '))
		    {
			   System.Environment.Exit(0);
		       return;
		    }
		    string s = new string((sbyte *)mess, 0, len);
            if (!RTLibrary.traceback_option)
            {
                Console.WriteLine("**** STOP: " + s);
                System.Environment.Exit(0);
                return;
            }
            else
                throw new Quabeto.StopException(s);
	    }



	    public unsafe static void Pause(byte* mess, int len)
	    {
        // With an interactive console a message box is shown and Cancel exits with code 1 after
        // cleanup; with redirected output the text is printed and the call waits for Enter.
        if (!ColourConsole.IsRedirected)
        {
		    string s = new string((sbyte *)mess, 0, len);
		    string exepath = String.Copy(System.Windows.Forms.Application.ExecutablePath);

		    int pos;
		    // Cuts the title down to the file name without directory or extension; for example,
		    // C:\app\run.exe becomes "run". Without a backslash or a dot after it, the full path
		    // is kept.
		    pos = exepath.LastIndexOf("\\");

		    int dotpos=exepath.LastIndexOf(".");
		    if (dotpos != -1 && pos != -1 && dotpos > pos)
			    exepath = exepath.Substring(pos + 1, dotpos - pos - 1);

		    // A non-positive length gets the default prompt; this applies only to the message-box
		    // path.
		    if (len <= 0)
			    s = "Program Paused.  Continue?";
		    if (System.Windows.Forms.MessageBox.Show(s, "Paused: " + exepath,
			    System.Windows.Forms.MessageBoxButtons.OKCancel, 
			    System.Windows.Forms.MessageBoxIcon.Question) != System.Windows.Forms.DialogResult.OK)
		    {
			    RTLibrary.ExitCleanup();
			    System.Environment.Exit(1);
		    }
        } else 
        {
            System.Console.WriteLine("***Pause: {0}", new string((sbyte *)mess,0,len));
            System.Console.Write("Press ENTER to continue: ");
            System.Console.ReadLine();
        }
	    }


            /// <summary>
            /// Stores a character result's pointer and length in the per-thread or shared slot for
            /// ExtractCharResult to pick up, and returns the first byte, so val must point to at
            /// least one byte. In single-thread mode the slot is shared, and any other store before
            /// the extract replaces it.
            /// </summary>
            public static unsafe byte ReturnCharResult(byte *val, int len)
	        {
                 if (isMultiThreaded)
                 {
                   mtCharRetVal=val;
                   mtCharRetLen = len;
                 }
                 else
                 {
                   CharRetVal=val;
                   CharRetLen = len;
                 }

	          return *val;
	   }

    public static unsafe byte ReturnCharResult(byte *val, long len)
	{
         if (isMultiThreaded)
         {
           mtCharRetVal=val;
           mtCharRetLen = len;
         }
         else
         {
           CharRetVal=val;
           CharRetLen = len;
         }

	  return *val;
	}


    /// <summary>
    /// Reads back the pointer and length last stored by ReturnCharResult on the same slot. In
    /// multi-thread mode the store and the read must happen on the same thread.
    /// </summary>
    public static unsafe void ExtractCharResult(ref byte *val, ref int len)
	{
         if (isMultiThreaded)
         {
           val = mtCharRetVal;
           len = (int)mtCharRetLen;
         }
         else
         {
            val = CharRetVal;
            len = (int)CharRetLen;
         }
	}
    /// <summary>
    /// Same as the int version but returns the stored length at full width instead of casting it to
    /// int.
    /// </summary>
    public static unsafe void ExtractCharResult(ref byte *val, ref long len)
	{
         if (isMultiThreaded)
         {
           val = mtCharRetVal;
           len = mtCharRetLen;
         }
         else
         {
            val = CharRetVal;
            len = CharRetLen;
         }
	}

    /// <summary>
    /// Joins the ToString text of every custom attribute on method fun of type fclass in the entry
    /// assembly, separated by ";". Any lookup that fails leaves the result as "".
    /// </summary>
    public static string GetAttributes(string fclass, string fun)
    {
       string s = "";
       Assembly me = Assembly.GetEntryAssembly();
       if (me != null)
       {
           Type mytype = me.GetType(fclass);
           if (mytype != null)
           {
             MethodInfo minfo = mytype.GetMethod(fun);
             if (minfo != null)
             {
                   object[] attr = minfo.GetCustomAttributes(true);
                   bool after_first = false;
                   foreach (object v in attr)
                   {
                      string s1 = v.ToString();
                      // Matches by the default ToString, which is the full type name. The
                      // attribute's Info is then shown as (value), or as ([a,b,…]) over dimension
                      // 0 when it is an array.
                      if (s1 == "Quabeto.Fortran.QuabetoUserInfoAttribute")
                      {
                         object info = ((QuabetoUserInfoAttribute)v).Info;
                         Array aa = info as Array;
                         if (aa != null)
                         {
                             s1+="([";
                             int x = aa.GetLength(0);
                             int i;
                             for (i=0;i<x;i++)
                             {
                                 if (i>0) s1+=",";
                                 s1+=aa.GetValue(i);
                             }
                             s1 += "])";
                         } else 
                         {
                         s1 = s1 + "(" + info + ")";
                         }
                      }
                      if (after_first)
                        s = s + ";" +s1;
                      else
                          s+=s1;
                      after_first = true;
                   }
             }
          }
       }
       return s;
     }


     /// <summary>
     /// Searches the entry assembly first, writing the lookup result to the console, then loads
     /// each referenced assembly in turn. It returns null when none has the type.
     /// </summary>
     public static Type GetType(string name)
     {
      Type res;
      Assembly me = Assembly.GetEntryAssembly();
      res = me.GetType(name);
      Console.WriteLine(res);
      if (res != null)
         return res;
      foreach (AssemblyName N in me.GetReferencedAssemblies())
      {
        res = Assembly.Load(N).GetType(name);
        if (res != null) return res;
      }
      return null;
     }

      /// <summary>
      /// Selects thread-static or shared storage for character results and the Concat cursor, and
      /// whether the random routines take the RandomNumber lock.
      /// </summary>
      private static bool isMultiThreaded = false;

      public static void IsMultiThreaded(int val)
      {
          isMultiThreaded = val != 0;
      }


      /// <summary>
      /// Throws runtime error 433 unless IsMultiThreaded was last given a nonzero value.
      /// </summary>
      public static void FailIfSingleThreaded()
      {
        if (!isMultiThreaded)
           throw NewRuntimeException(433);
      }

      /// <summary>
      /// Returns the address unchanged when it is nonzero with the top bit clear. Otherwise
      /// specific fill patterns map to check errors 420, 419, 431 and 427, and any other top-bit
      /// address gives 14. For example, 0x7fff0000 passes and 0x90000000 throws 14.
      /// </summary>
      public unsafe static uint PointerCheck(uint address)
      {
      if (address==0 || (address&0x80000000) != 0)
	  switch (address)
	  {
	  case 0:		throw NewCheckException(420);
	  case 0x80808080:	throw NewCheckException(419);
	  case 0xa0a0a0a0:	throw NewCheckException(431);
	  case (uint)0xf0f0f0f0:	throw NewCheckException(427);
	  default:		throw NewCheckException(14);
	  }

      return address;
      }

      /// <summary>
      /// The 64-bit form of the same mapping, testing bit 63 and using eight-byte fill patterns.
      /// </summary>
      public unsafe static ulong PointerCheck(ulong address)
      {
      if (address==0 || (address&0x8000000000000000) != 0)
	  switch (address)
	  {
	  case 0:		throw NewCheckException(420);
	  case 0x8080808080808080:	throw NewCheckException(419);
	  case 0xa0a0a0a0a0a0a0a0:	throw NewCheckException(431);
	  case 0xf0f0f0f0f0f0f0f0:	throw NewCheckException(427);
	  default:		throw NewCheckException(14);
	  }

      return address;
      }

      /// <summary>
      /// Each IndexCheck overload throws check error 431 when the two values differ.
      /// </summary>
      public static void IndexCheck(byte i, byte j)
      {
          if (i!=j) 
            throw NewCheckException(431);
      }

      public static void IndexCheck(short i, short j)
      {
          if (i!=j) 
            throw NewCheckException(431);
      }

      public static void IndexCheck(int i, int j)
      {
          if (i!=j) 
            throw NewCheckException(431);
      }

      public static void IndexCheck(long i, long j)
      {
          if (i!=j) 
            throw NewCheckException(431);
      }


      /// <summary>
      /// Throws check error 112 when the object still holds its fill pattern. Lengths 1, 2, 4, 8
      /// and 16 are compared with an all-0x80 value, and a mismatch clears p_len so the final test
      /// passes. Any exception raised while reading becomes check error 429.
      /// </summary>
      public unsafe static void UndefCheck(byte* p, long p_len)
      {
	  try
	  {
	  switch(p_len)
	  {
	  case 1: if (*p != 0x80) p_len = 0; break;
	  case 2: if (*(UInt16*)p!= 0x8080) p_len = 0; break;
	  case 4: if (*(UInt32*)p!=0x80808080) p_len = 0; break;
	  case 8: if (*(UInt64*)p != 0x8080808080808080) p_len = 0; break;
	  case 16: {
		   UInt64 *p1 = (UInt64*)p;
		   if (*p1!=0x8080808080808080 || *(p1+1)!=0x8080808080808080)
                          p_len = 0;
                   break;
           }
	  default: break;
	  }
	  }
	  catch
	  {
	   throw NewCheckException(429);
	  }
	 if (p_len != 0)
		 throw NewCheckException(112);
      }

      /// <summary>
      /// Widens the length and uses the long version.
      /// </summary>
      public unsafe static void UndefCheck(byte* p, int p_len)
      {
        UndefCheck(p, (long) p_len);
      }

      /// <summary>
      /// Scans for the first byte equal to 128 (0x80); stopping early leaves p_len nonzero, which
      /// throws check error 405. For example, bytes 'A','B',0x80 stop with p_len 1. A zero length
      /// does not throw.
      /// </summary>
      public unsafe static void FullUndefCheck(byte* p, long p_len)
       {
          for(; p_len > 0 && *p != 128; ++p, --p_len);
          if (p_len != 0)
	    throw NewCheckException(405); 
       }

      public unsafe static void FullUndefCheck(byte* p, int p_len)
       {
          for(; p_len > 0 && *p != 128; ++p, --p_len);
          if (p_len != 0)
	    throw NewCheckException(405); 
       }

      /// <summary>
      /// Cursor for chained Concat calls: where the last copy stopped and how many bytes remain. A
      /// later call with a null dest continues from here; the mt_ fields below keep one such cursor
      /// per thread.
      /// </summary>
      unsafe static byte* concat_ptr = null; 
      static long concat_length;

      [ThreadStatic] unsafe static byte *mt_concat_ptr = null;
      [ThreadStatic] static long mt_concat_length;

      /// <summary>
      /// Copies a and then b, each cut to the room left, optionally fills the rest with blanks, and
      /// saves the cursor. For example, a 10-byte dest with "ABC" and "DE" and pad 0 leaves the
      /// cursor at dest+5 with 5 remaining. A follow-up with a null dest, "XYZ", a null b and pad 1
      /// writes XYZ and two blanks.
      /// </summary>
      public unsafe static void Concat(byte* dest, long d_len, byte* a, long a_len, 
				    byte* b, long b_len, int pad)
      {
	 long n;
    
	 if (dest == null)
         {
           if (isMultiThreaded)
           {
		    dest = mt_concat_ptr;
		    d_len = mt_concat_length;
           }
           else
           {
		    dest = concat_ptr;
		    d_len = concat_length;
           }
         }
	 // When a_len exceeds d_len only d_len bytes of a are copied and b gets no room.
	 n = d_len;
	 if (n > a_len) n = a_len;
	 d_len -= n;
	 while (n > 0)
	 {
	     *dest++ = *a++;
	     --n;
	 }
	 if (b != null)
	 {
	    n = d_len;
	    if (n > b_len) n = b_len;
	    d_len -= n;
	    while (n > 0)
	    {
	       *dest++ = *b++;
	       --n;
	    }
	 }
	 if (pad != 0)
	 {
	     while (d_len > 0)
	     {
		*dest++ = (byte)' ';
		--d_len;
	     }
	 }
         if (isMultiThreaded)
         {
	        mt_concat_ptr = dest;
	        mt_concat_length = d_len;
         }
         else
         {
   	        concat_ptr = dest;
	        concat_length = d_len;
         }
       }


      /// <summary>
      /// Same steps as the long version; the saved long remaining length is cast back to int when
      /// resumed.
      /// </summary>
      public unsafe static void Concat(byte* dest, int d_len, byte* a, int a_len, 
				    byte* b, int b_len, int pad)
      {
	 int n;
    
	 if (dest == null)
         {
           if (isMultiThreaded)
           {
		    dest = mt_concat_ptr;
		    d_len = (int)mt_concat_length;
           }
           else
           {
		    dest = concat_ptr;
		    d_len = (int)concat_length;
           }
         }
	 n = d_len;
	 if (n > a_len) n = a_len;
	 d_len -= n;
	 while (n > 0)
	 {
	     *dest++ = *a++;
	     --n;
	 }
	 if (b != null)
	 {
	    n = d_len;
	    if (n > b_len) n = b_len;
	    d_len -= n;
	    while (n > 0)
	    {
	       *dest++ = *b++;
	       --n;
	    }
	 }
	 if (pad != 0)
	 {
	     while (d_len > 0)
	     {
		*dest++ = (byte)' ';
		--d_len;
	     }
	 }
         if (isMultiThreaded)
         {
	        mt_concat_ptr = dest;
	        mt_concat_length = d_len;
         }
         else
         {
   	        concat_ptr = dest;
	        concat_length = d_len;
         }
       }


       /// <summary>
       /// Rejects sources that contain a 0x80 byte (check error 405) before concatenating.
       /// </summary>
       public unsafe static void ConcatUndef(byte* dest, int d_len, byte* a, int a_len, 
				      byte* b, int b_len, int pad)
      {
	  FullUndefCheck(a, a_len);
	  FullUndefCheck(b, b_len);
	 Concat(dest, d_len, a, a_len, b, b_len, pad);
      }

       public unsafe static void ConcatUndef(byte* dest, long d_len, byte* a, long a_len, 
				      byte* b, long b_len, int pad)
      {
	  FullUndefCheck(a, a_len);
	  FullUndefCheck(b, b_len);
	 Concat(dest, d_len, a, a_len, b, b_len, pad);
      }

      /// <summary>
      /// Builds ncopies repeats in a managed buffer, then copies them into res, truncated or
      /// blank-padded to res_len. For example, "ab" three times into 4 bytes gives "abab". A
      /// non-positive count or length returns 0 and leaves res untouched; otherwise it returns the
      /// first byte of the repeat.
      /// </summary>
      public unsafe static byte Repeat(byte* res, long res_len, byte* str, int* ncopies, long len_of_str)
      {
	 int j;
    
	 if (*ncopies <= 0 || len_of_str <= 0)
	     return 0;

	 // Copy result to a temporary and then to old dest just in case res and str overlap.

	 long k;
	 long n = * ncopies;
	 long tmp_len = n*len_of_str;
	 byte[] dest = new byte[tmp_len];
	 long q = 0;

	 if (len_of_str == 1)
	 {
	    for (k = 0; k < n; k++) dest[q++] = * str;
	 }
	 else
	 {
	    for (k = 0; k < n; k++) 
               for (j = 0; j < len_of_str; j++) dest[q++] = str[j];
	 }
	 fixed (byte *q1 = &dest[0])
	    CopyCharacter(q1, res, tmp_len, res_len);
	 return dest[0];

      }

    /// <summary>
    /// Same as the long version, with the temporary length cast to int.
    /// </summary>
    public unsafe static byte Repeat(byte* res, int res_len, byte* str, int* ncopies, int len_of_str)
      {
	 int j;
    
	 if (*ncopies <= 0 || len_of_str <= 0)
	     return 0;

	 // Copy result to a temporary and then to old dest just in case res and str overlap.

	 long k;
	 long n = * ncopies;
	 int tmp_len = (int)(n*len_of_str);
	 byte[] dest = new byte[tmp_len];
	 long q = 0;

	 if (len_of_str == 1)
	 {
	    for (k = 0; k < n; k++) dest[q++] = * str;
	 }
	 else
	 {
	    for (k = 0; k < n; k++) 
               for (j = 0; j < len_of_str; j++) dest[q++] = str[j];
	 }
	 fixed (byte *q1 = &dest[0])
	    CopyCharacter(q1, res, tmp_len, res_len);
	 return dest[0];

      }


      /// <summary>
      /// Skips leading blanks and copies the rest to dest, blank-padded to dest_len. For example, "
      /// ab" becomes "ab  ", and an all-blank source gives an all-blank dest. Always returns 0.
      /// </summary>
      public unsafe static byte AdjustL(Character *dest, long dest_len, Character *src, long src_len)
      {
	 byte *ptr = (byte *)src;
	 long dest_part;
    
	 while (ptr < (byte *)src + src_len && *ptr == ' ') ++ptr;

	 dest_part = (long)ptr - (long)src;
	 src_len -= dest_part;
	 CopyCharacter(ptr, (byte*)dest, src_len, dest_len);
	 return 0;
      }


      /// <summary>
      /// Same steps as the long version, measuring the skipped prefix with int pointer arithmetic.
      /// </summary>
      public unsafe static byte AdjustL(Character *dest, int dest_len, Character *src, int src_len)
      {
	 byte *ptr = (byte *)src;
	 int dest_part;
    
	 while (ptr < (byte *)src + src_len && *ptr == ' ') ++ptr;

	 dest_part = (int)ptr - (int)src;
	 src_len -= dest_part;
	 CopyCharacter(ptr, (byte*)dest, src_len, dest_len);
	 return 0;
      }

      /// <summary>
      /// Trims trailing blanks and zero bytes, writes the remainder shifted right by the trimmed
      /// count, then blanks the front. For example, "ab  " becomes "  ab". The shift uses src_len,
      /// so dest is taken to be as long as src. The copy runs before the blanking so that dest ==
      /// src still reads the text before the head is overwritten.
      /// </summary>
      public unsafe static byte AdjustR(Character *dest, long dest_len, Character *src, long src_len)
      {
	 byte *ptr = (byte *)src + src_len - 1;
	 long no_of_blanks;

	 while (ptr >= (byte *)src && (*ptr == ' ' || *ptr == 0)) --ptr;

	 long new_dest_len = (long)ptr - (long)src + 1;

	 no_of_blanks = src_len - new_dest_len;
              CopyCharacter((byte *)src, (byte*)dest + no_of_blanks, new_dest_len, new_dest_len);
              BlankStrArray((byte *)dest, no_of_blanks);
	 return 0;
      }

      public unsafe static byte AdjustR(Character *dest, int dest_len, Character *src, int src_len)
      {
	 byte *ptr = (byte *)src + src_len - 1;
	 int no_of_blanks;

	 while (ptr >= (byte *)src && (*ptr == ' ' || *ptr == 0)) --ptr;

	 int new_dest_len = (int)ptr - (int)src + 1;

	 no_of_blanks = src_len - new_dest_len;
                  CopyCharacter((byte *)src, (byte*)dest + no_of_blanks, new_dest_len, new_dest_len);
                  BlankStrArray((byte *)dest, no_of_blanks);
	 return 0;
      }


  
      /// <summary>
      /// Returns the one-based position of the first byte found in set, from the left, or from the
      /// right when *back is nonzero; 0 means none found. For example, "hello" with set "lo" gives
      /// 3 forward and 5 backward. An empty string or set gives 0.
      /// </summary>
      public unsafe static long Scan(byte* str, byte* set, int* back, 
					    long str_len, long set_len)
      {
	 byte *p1, p3;
	 byte *p2;
	int incr;

	 if (*back == 0)        // Scan forward
	 {
	    p1 = str;
	    p3 = str + str_len;
	    incr = 1;
	 }
	 else			// Scan backward
	 {
	    p1 = str + str_len - 1;
	    p3 = str - 1;
	    incr = -1;
	 }

	 p2 = set + set_len;

	 while (p1 != p3)
	 {
	    byte* q1;
	    for (q1 = set; q1 < p2; q1++)
	       if (*p1 == *q1) 
		  return p1 - str + 1;
	    p1 += incr;
	 }
	 return 0;
      }


  
    /// <summary>
    /// Same search as the long version with an int result.
    /// </summary>
    public unsafe static int Scan(byte* str, byte* set, int* back, 
					    int str_len, int set_len)
      {
	 byte *p1, p3;
	 byte *p2;
	 int incr;

	 if (*back == 0)        // Scan forward
	 {
	    p1 = str;
	    p3 = str + str_len;
	    incr = 1;
	 }
	 else			// Scan backward
	 {
	    p1 = str + str_len - 1;
	    p3 = str - 1;
	    incr = -1;
	 }

	 p2 = set + set_len;

	 while (p1 != p3)
	 {
	    byte* q1;
	    for (q1 = set; q1 < p2; q1++)
	       if (*p1 == *q1) 
		  return (int)(p1 - str + 1);
	    p1 += incr;
	 }
	 return 0;
      }


  

      /// <summary>
      /// Like Scan but returns the first byte not in set. For example, "aab" with set "a" gives 3
      /// forward and "baa" gives 1 backward. An empty set returns the first position examined, and
      /// an empty string returns 0.
      /// </summary>
      public unsafe static long Verify(byte* str, byte* set, int* back, 
					 long str_len, long set_len)
      {
	 byte *p1, p3;
	 byte *p2;
	 int incr;

	 if (*back == 0)        // Scan forward
	 {
	    p1 = str;
	    p3 = str + str_len;
	    incr = 1;
	 }
	 else			// Scan backward
	 {
	    p1 = str + str_len - 1;
	    p3 = str - 1;
	    incr = -1;
	 }

	 p2 = set + set_len;

	 while (p1 != p3)
	 {
	    byte* q1;
	    bool found = false;
	    for (q1 = set; q1 < p2; q1++)
	       if (*p1 == *q1) { found = true; break; }

	    if (!found)
	       return p1 - str + 1;

	    p1 += incr;

	 }
	 return 0;
      }


  

      /// <summary>
      /// Same search as the long version with an int result.
      /// </summary>
      public unsafe static int Verify(byte* str, byte* set, int* back, 
					 int str_len, int set_len)
      {
	 byte *p1, p3;
	 byte *p2;
	 int incr;

	 if (*back == 0)        // Scan forward
	 {
	    p1 = str;
	    p3 = str + str_len;
	    incr = 1;
	 }
	 else			// Scan backward
	 {
	    p1 = str + str_len - 1;
	    p3 = str - 1;
	    incr = -1;
	 }

	 p2 = set + set_len;

	 while (p1 != p3)
	 {
	    byte* q1;
	    bool found = false;
	    for (q1 = set; q1 < p2; q1++)
	       if (*p1 == *q1) { found = true; break; }

	    if (!found)
	       return (int)(p1 - str + 1);

	    p1 += incr;

	 }
	 return 0;
      }



      /// <summary>
      /// var is the pointer variable's current value; anything other than 0 or the 0x80808080 fill
      /// counts as already allocated. That case sets *stat to 1 and returns var, or throws error
      /// 432. A failed allocation sets *stat to 1 and returns null, or throws error 408. On success
      /// *stat is left unchanged.
      /// </summary>
      public unsafe static void *Allocate(int size, int *stat, uint var)
      {
	 void *res = null;
	 if (size < 4) size = 4; // should not happen
	 if (var != 0 && var != 0x80808080) 
	 {
	    if (stat != null) 
	    {
	       (*stat) = 1;
	       return (void *)var;
	    }
	    else
	       throw NewRuntimeException(432); 
	 }	       
	 try
	 {
	    res = (void *)Marshal.AllocHGlobal(size); 
	 }
	 catch
	 {
	    if (stat != null) 
	       (*stat) = 1;
	    else
	       throw NewRuntimeException(408); 
	 }
	 return res;
      }


      /// <summary>
      /// The 64-bit form with an eight-byte fill pattern and an IntPtr-sized request.
      /// </summary>
      public unsafe static void *Allocate(long size, int *stat, ulong var)
      {
	 void *res = null;
	 if (size < 4) size = 4; // should not happen
	 if (var != 0 && var != 0x8080808080808080) 
	 {
	    if (stat != null) 
	    {
	       (*stat) = 1;
	       return (void *)var;
	    }
	    else
	       throw NewRuntimeException(432); 
	 }	       
	 try
	 {
	    res = (void *)Marshal.AllocHGlobal((IntPtr) size); 
	 }
	 catch
	 {
	    if (stat != null) 
	       (*stat) = 1;
	    else
	       throw NewRuntimeException(408); 
	 }
	 return res;
      }


      /// <summary>
      /// The pointer must come from AllocHGlobal, as Allocate, TempAlloc and PseudoStackAlloc use.
      /// A failure sets *stat to 1, or throws error 407 when stat is null.
      /// </summary>
      public unsafe static void DeAllocate(void *ptr, int *stat)
      {
	 try
	 {
	    Marshal.FreeHGlobal((IntPtr)ptr); 
	 }
	 catch
	 {
	    if (stat != null) 
	       (*stat) = 1;
	    else
	       throw NewRuntimeException(407); 
	 }
      }

      public unsafe static void *PtrFromIntPtr(IntPtr p)
      {
         return (void *)p;
      }

      // Convert C# string to Fortran character data block.

      public unsafe static string CharacterToString(byte *ptr, int len)
      {
	 // Reads exactly len bytes, trailing blanks included.
	 return new String((sbyte *) ptr, 0, len);
      }

      public unsafe static void StringToCharacter(string str, byte *res, int len)
      {
	 
	 // Encodes with Encoding.Default, then truncates or blank-pads to len. The empty case is
	 // handled separately because taking &conv[0] of an empty array would throw.
	 byte[] conv = System.Text.Encoding.Default.GetBytes(str);
	 if (conv.Length == 0)
	 {
	    BlankStrArray(res, len);
	    return;
	 }
	 fixed(byte *q1 = &conv[0])
	    CopyCharacter(q1, res, conv.Length, len);
      }

      public unsafe static void Str2Chr(byte *res, string s)
      { 
         // The target is assumed to hold s.Length bytes.
         StringToCharacter(s, res, s.Length);
      }

 


      /// <summary>
      /// Computes (a+bi)(c+di) = (ac-bd) + (ad+bc)i; for example, (1+2i)(3+4i) = -5+10i.
      /// </summary>
      public static Complex8 cmpy(ref Complex8 A, ref Complex8 B)
      {
         Complex8 res;
         res.Real = A.Real*B.Real - A.Imaginary*B.Imaginary;
         res.Imaginary = A.Real*B.Imaginary + A.Imaginary*B.Real;
         return res;
      }

      public static Complex16 dcmpy(ref Complex16 A, ref Complex16 B)
      {
         Complex16 res;
         res.Real = A.Real*B.Real - A.Imaginary*B.Imaginary;
         res.Imaginary = A.Real*B.Imaginary + A.Imaginary*B.Real;
         return res;
      }

      /// <summary>
      /// The real part goes into t before ans.Imaginary is written, so ans may be the same variable
      /// as A or B without corrupting the inputs still needed.
      /// </summary>
      public static void cmpy1(ref Complex8 A, ref Complex8 B, ref Complex8 ans)
      {
         float t;
         t = A.Real*B.Real - A.Imaginary*B.Imaginary;
         ans.Imaginary = A.Real*B.Imaginary + A.Imaginary*B.Real;
         ans.Real = t;
      }

      public static void dcmpy1(ref Complex16 A, ref Complex16 B, ref Complex16 ans)
      {
         double t;
         t = A.Real*B.Real - A.Imaginary*B.Imaginary;
         ans.Imaginary = A.Real*B.Imaginary + A.Imaginary*B.Real;
         ans.Real = t;
      }

      /// <summary>
      /// Divides by c²+d², computed in double even for single precision. For example, (1+2i)/(3+4i)
      /// gives d = 25, real 11/25 = 0.44 and imaginary 2/25 = 0.08. A zero divisor gives NaN or
      /// infinity rather than an exception.
      /// </summary>
      public static Complex8 cdiv(ref Complex8 A, ref Complex8 B)
      {
        Complex8 r;
        double d = B.Real * B.Real + B.Imaginary * B.Imaginary;
        r.Real = (float)((A.Real*B.Real + A.Imaginary*B.Imaginary)/d);
        r.Imaginary = (float)((-A.Real * B.Imaginary + A.Imaginary*B.Real)/d);
        return r;
      }

      public static Complex16 dcdiv(ref Complex16 A, ref Complex16 B)
      {
        Complex16 r;
        double d = B.Real * B.Real + B.Imaginary * B.Imaginary;
        r.Real = (A.Real*B.Real + A.Imaginary*B.Imaginary)/d;
        r.Imaginary = (-A.Real * B.Imaginary + A.Imaginary*B.Real)/d;
        return r;
      }

	  /// <summary>
	  /// A positive amt shifts left and a negative amt shifts right with zero fill through uint.
	  /// The |amt| &gt;= 32 test is needed because C# masks shift counts to 5 bits. For example,
	  /// Ishft(-8, -1) gives 0x7FFFFFFC.
	  /// </summary>
	  public static int Ishft(int val, int amt)
	  {	          
	    if (Math.Abs(amt) >= 32)
	       return 0;
	     if (amt < 0)
	       return (int)((uint)val >> -amt);
	     return val << amt;
	  }

	  /// <summary>
	  /// The 64-bit form; the limit is 64 because C# masks 64-bit shift counts to 6 bits.
	  /// </summary>
	  public static long Ishft(long val, long amt)
	  {	          
	    if (Math.Abs(amt) >= 64)
	       return 0;
	     if (amt < 0)
	       return (long)((ulong)val >> (int)-amt);
	     return val << (int)amt;
	  }

      /// <summary>
      /// Rotates only the rightmost k bits by j, left for positive j, and keeps the higher bits; k
      /// is capped at 32. For example, i = 11 (1011b), j = 1, k = 4 gives tmp = 0111b and result 7.
      /// </summary>
      public static int IshftC(int i, int j, int k)
      {
        uint alllbits;
	    uint onebits;
        uint tmp;
        int res;

       
        if (k <= 0 || j == 0)
          res = i;
        else
        {
          if (k > 32) k = 32;

          if (k == 32)
            onebits = 0xffffffff;
          else
            onebits = (uint)(1<<k) - 1;

          alllbits = ~onebits;
      
          tmp = (uint)i&onebits; // remove the high bits bits
      
          if (j < 0)
          {
            j = -j;
            tmp = (tmp >> j) | (tmp << (k-j));
          }
          else
          {
            tmp = (tmp << j) | (tmp >> (k-j));
          }
          res = i & (int)alllbits | (int)(tmp&onebits);
        }
        return res;
      }

      /// <summary>
      /// The 64-bit form of the same rotation, with k capped at 64.
      /// </summary>
      public static long IshftC(long i, long j, long k)
      {
        ulong alllbits;
	    ulong onebits;
        ulong tmp;
        long res;

       
        if (k <= 0 || j == 0)
          res = i;
        else
        {
          if (k > 64) k = 64;

          if (k == 64)
            onebits = 0xffffffffffffffff;
          else
            onebits = (1UL<<(int)k)-1;

          alllbits = ~onebits;
      
          tmp = (ulong)i&onebits; // remove the high bits bits
      
          if (j < 0)
          {
            j = -j;
            tmp = (tmp >> (int)j) | (tmp << (int)(k-j));
          }
          else
          {
            tmp = (tmp << (int)j) | (tmp >> (int)(k-j));
          }
          res = i & (long)alllbits | (long)(tmp&onebits);
        }
        return res;
      }

      /// <summary>
      /// Gives |ii| with the sign of jj, where jj = 0 counts as positive. For example, isign(-3, 5)
      /// = 3 and isign(3, -1) = -3.
      /// </summary>
      public static int isign(int ii, int jj)
      {
        if (ii < 0)
	       ii = -ii;
	    if (jj < 0)
	       ii = -ii;
        return ii;
      }

      
      public static long isign(long ii, long jj)
      {
        if (ii < 0)
	       ii = -ii;
	    if (jj < 0)
	       ii = -ii;
        return ii;
      }


        /// <summary>
        /// Returns 1 when every element equals exactly 1 and stops at the first other value; a size
        /// of 0 returns 1. A fault while reading becomes error 216.
        /// </summary>
        public unsafe static int All(int *mask, int size)
        {
          int res = 1;
	      try
          {   
	        for(; res == 1 && size > 0; --size)
	        {
	          if (*mask != 1)
		        res = 0;
	          ++mask;
	        }
	      }
	      catch 
	      {  
	        throw NewRuntimeException(216, " with ALL"); 
	      }
	      return res;
        }


        public unsafe static int All(int *mask, long size)
        {
          int res = 1;
	      try
          {   
	        for(; res == 1 && size > 0; --size)
	        {
	          if (*mask != 1)
		        res = 0;
	          ++mask;
	        }
	      }
	      catch 
	      {  
	        throw NewRuntimeException(216, " with ALL"); 
	      }
	      return res;
        }

        /// <summary>
        /// Returns 1 at the first element equal to exactly 1, so a 2 counts as false. A size of 0
        /// returns 0.
        /// </summary>
        public unsafe static int Any(int *mask, int size)
        {
          int res = 0;
	      try
          {   
	        for(; res == 0 && size > 0; --size)
	        {
	          if (*mask == 1)
		        res = 1;
	          ++mask;
	        }
	      }
	      catch 
	      {  
	        throw NewRuntimeException(216, " with ANY"); 
	      }
	      return res;
        }

        public unsafe static int Any(int *mask, long size)
        {
          int res = 0;
	      try
          {   
	        for(; res == 0 && size > 0; --size)
	        {
	          if (*mask == 1)
		        res = 1;
	          ++mask;
	        }
	      }
	      catch 
	      {  
	        throw NewRuntimeException(216, " with ANY"); 
	      }
	      return res;
        }


        /// <summary>
        /// Counts elements equal to exactly 1 across the whole block.
        /// </summary>
        public unsafe static int Count(int *mask, int size)
        {
          int res = 0;
	      try
          {   
	        for(; size > 0; --size)
	        {
	          if (*mask == 1)
		        ++res;
	          ++mask;
	        }
	      }
	      catch 
	      {  
	        throw NewRuntimeException(216, " with COUNT"); 
	      }
	      return res;
        }


        public unsafe static int Count(int *mask, long size)
        {
          int res = 0;
	      try
          {   
	        for(; size > 0; --size)
	        {
	          if (*mask == 1)
		        ++res;
	          ++mask;
	        }
	      }
	      catch 
	      {  
	        throw NewRuntimeException(216, " with COUNT"); 
	      }
	      return res;
        }



      /// <summary>
      /// The byte version of Modulo32; the checked casts report an out-of-range result as error
      /// 217.
      /// </summary>
      public static short Modulo8(byte a, byte p)
      {
	 try
	 {
	     byte t= checked((byte)(a % p));
	     if ((p > 0 && a > 0) || t == 0)
	         return t;
	     if (p < 0 && a < 0)
	         return t;
	     return checked((byte)(t+p));
	 }
	 catch
	 {
	     throw NewRuntimeException(217, " with MODULO");
	 }
      }

      public static short Modulo16(short a, short p)
      {
	 try
	 {
	     short t= checked((short)(a % p));
	     if ((p > 0 && a > 0) || t == 0)
	         return t;
	     if (p < 0 && a < 0)
	         return t;
	     return checked((short)(t+p));
	 }
	 catch
	 {
	     throw NewRuntimeException(217, " with MODULO");
	 }
      }

      /// <summary>
      /// The % result takes the sign of a, so p is added when a and p differ in sign and the result
      /// is nonzero; the result then takes the sign of p. For example, (-7,3) gives -1+3 = 2,
      /// (7,-3) gives -2, and (-7,-3) keeps -1. Division by zero or overflow becomes error 217.
      /// </summary>
      public static int Modulo32(int a, int p)
      {
	 try
	 {
	     int t= a % p;
	     if ((p > 0 && a > 0) || t == 0)
	         return t;
	     if (p < 0 && a < 0)
	         return t;
	     return checked(t+p);
	 }
	 catch
	 {
	     throw NewRuntimeException(217, " with MODULO");
	 }
      }

      public static long Modulo64(long a, long p)
      {
	 try
	 {
	     long t= a % p;
	     if ((p > 0 && a > 0) || t == 0)
	         return t;
	     if (p < 0 && a < 0)
	         return t;
	     return checked(t+p);
	 }
	 catch
	 {
	     throw NewRuntimeException(217, " with MODULO");
	 }
      }


      /// <summary>
      /// Same sign rule in floating point; for example, (-7.5, 2) gives -1.5+2 = 0.5. A zero p
      /// gives NaN rather than an exception.
      /// </summary>
      public static double ModuloD(double a, double p)
      {
	 try
	 {
	     double t= a % p;
	     if ((p > 0 && a > 0) || t == 0)
	         return t;
	     if (p < 0 && a < 0)
	         return t;
	     return t+p;
	 }
	 catch
	 {
	     throw NewRuntimeException(22, " with MODULO");
	 }
      }


      public static float ModuloF(float a, float p)
      {
	 try
	 {
	     float t= a % p;
	     if ((p > 0f && a > 0f) || t == 0)
	         return t;
	     if (p < 0f && a < 0f)
	         return t;
	     return t+p;
	 }
	 catch
	 {
	     throw NewRuntimeException(22, " with MODULO");
	 }
      }

      /// <summary>
      /// Square-and-multiply. For 3^5, j = 101b: z = 3 and x = 9; then x = 81; then z = 243. For j
      /// &lt;= 0, a base of 0 throws error 21, 1 gives 1, -1 gives ±1 by parity, and other bases
      /// give 0. Overflow wraps.
      /// </summary>
      public static int i_to_the_power_i(int i, int j)
      {
	 int x = i;
	 int z = 1;
    
	 if (j <= 0)
	 {
	    if (i == 0)
	        throw NewRuntimeException(21);
	    if (j == 0)
	        return 1;
	    if (i == 1)
                return 1;
	    if (i == -1)
                return 1-2*(j&1);
	    return 0;
	 }
	 while(true)
	 {
	     if ((j&1) != 0) z *= x;
	     if ((j >>= 1) == 0) break;
	     x *= x;
	 }
	 return z;
      }
      
      /// <summary>
      /// Same as i_to_the_power_i but overflow throws error 2. Breaking before the final squaring
      /// avoids an overflow from a square that would not be used.
      /// </summary>
      public static int i_to_the_power_i_CHECK(int i, int j)
      {
	 int x = i;
	 int z = 1;
    
	 if (j <= 0)
	 {
	    if (i == 0)
	        throw NewRuntimeException(21);
	    if (j == 0)
	        return 1;
	    if (i == 1)
                return 1;
	    if (i == -1)
                return 1-2*(j&1);
	    return 0;
	 }
	 try
	 {
            while(true)
	    {
	        if ((j&1) != 0) z = checked(z*x);
	        if ((j >>= 1) == 0) break;
	        x = checked(x*x);
	    }
	 }
	 catch
	 {
	    throw NewRuntimeException(2);
	 }
	 return z;
      }

      /// <summary>
      /// The 64-bit form of the unchecked power.
      /// </summary>
      public static long l_to_the_power_l(long i, long j)
      {
	 long x = i;
	 long z = 1;
    
	 if (j <= 0)
	 {
	    if (i == 0)
	        throw NewRuntimeException(21);
	    if (j == 0)
	        return 1;
	    if (i == 1)
                return 1;
	    if (i == -1)
                return 1-2*(j&1);
	    return 0;
	 }
	 while(true)
	 {
	     if ((j&1) != 0) z *= x;
	     if ((j >>= 1) == 0) break;
	     x *= x;
	 }
	 return z;
      }
      
      public static long l_to_the_power_l_CHECK(long i, long j)
      {
	 long x = i;
	 long z = 1;
    
	 if (j <= 0)
	 {
	    if (i == 0)
	        throw NewRuntimeException(21);
	    if (j == 0)
	        return 1;
	    if (i == 1)
                return 1;
	    if (i == -1)
                return 1-2*(j&1);
	    return 0;
	 }
	 try
	 {
            while(true)
	    {
	        if ((j&1) != 0) z = checked(z*x);
	        if ((j >>= 1) == 0) break;
	        x = checked(x*x);
	    }
	 }
	 catch
	 {
	    throw NewRuntimeException(2);
	 }
	 return z;
      }


      /// <summary>
      /// A negative exponent inverts the base and negates j; for example, 2.0^-3 runs with a = 0.5
      /// and j = 3, giving 0.125. A zero base with j &lt;= 0 throws error 21.
      /// </summary>
      public static double d_to_the_power_i(double d, int j)
      {
	 double a = d;
	 double z = 1;
	 if (j <= 0)
	 {
	    if (d == 0)
	        throw NewRuntimeException(21);
	    if (j == 0)
	        return 1;
	    a = 1/a; 
	    j = -j;
	 }
	 while(true)
	 {
	     if ((j&1) != 0) z *= a;
	     if ((j >>= 1) == 0) break;
	     a *= a;
	 }
	 return z;
      }


      public static double d_to_the_power_l(double d, long j)
      {
	 double a = d;
	 double z = 1;
	 if (j <= 0)
	 {
	    if (d == 0)
	        throw NewRuntimeException(21);
	    if (j == 0)
	        return 1;
	    a = 1/a; 
	    j = -j;
	 }
	 while(true)
	 {
	     if ((j&1) != 0) z *= a;
	     if ((j >>= 1) == 0) break;
	     a *= a;
	 }
	 return z;
      }

      // 	return an integer result to indicate how the two character strings compare.
      // a "blank" is less than any "visible" character

      public unsafe static int c_comp(byte *str1, byte *str2, int len1, int len2)
      {
	 int i;
	 // The shorter string acts as if blank-padded, so leftover bytes are compared with a blank.
	 // For example, "AB" and "AB  " compare equal, and "AB" against "AB" plus a tab returns 1
	 // because a tab sorts below a blank.
	 int min_len = len1;
	 if (len2 < min_len)
	    min_len = len2;

	 for (i = 0; i < min_len; ++i)
	 {
	    if (str1[i] != str2[i])
	    {
	       if (str1[i] < str2[i]) return -1;
	       return 1;
	    }
	 }

	 for (; i < len1; ++i)
	 {
	    if (str1[i] != ' ')
	    {
	       if (str1[i] < ' ') return -1;
	       return 1;
	    }
	 }

	 for (; i < len2; ++i)
	 {
	    if (str2[i] != ' ')
	    {
	       if (str2[i] < ' ') return 1;
	       return -1;
	    }
	 }
	 return 0;
      }


      public unsafe static int c_comp(byte *str1, byte *str2, long len1, long len2)
      {
	 long i;
	 long min_len = len1;
	 if (len2 < min_len)
	    min_len = len2;

	 for (i = 0; i < min_len; ++i)
	 {
	    if (str1[i] != str2[i])
	    {
	       if (str1[i] < str2[i]) return -1;
	       return 1;
	    }
	 }

	 for (; i < len1; ++i)
	 {
	    if (str1[i] != ' ')
	    {
	       if (str1[i] < ' ') return -1;
	       return 1;
	    }
	 }

	 for (; i < len2; ++i)
	 {
	    if (str2[i] != ' ')
	    {
	       if (str2[i] < ' ') return 1;
	       return -1;
	    }
	 }
	 return 0;
      }


      // Character array assigns 
      private unsafe static void BlankStrArray(byte* dest, int len)
      {
	 // A non-positive len writes nothing.
	 for (; len > 0; --len)  *dest++ = (byte)' ';
      }

      private unsafe static void BlankStrArray(byte* dest, long len)
      {
	 for (; len > 0; --len)  *dest++ = (byte)' ';
      }


  public static int ftn95lib_build_version()
  {
   // Returns that assembly's informational version as an integer, or 0 when it has none;
   // non-numeric text makes Convert.ToInt32 throw.
   Assembly runtime = Assembly.Load("ftn95lib, Version=1.1.0.0, Culture=neutral, PublicKeyToken=626494245e82c014");
   foreach (Attribute my_attribute in
       runtime.GetCustomAttributes(true))
   {
       AssemblyInformationalVersionAttribute aa = my_attribute as AssemblyInformationalVersionAttribute;
       if (aa != null)
       {
           return Convert.ToInt32(aa.InformationalVersion);
       }
   }
   return 0;
  }

     // Get the entire command string unedited.

    private static string[] CommandLine;
    /// <summary>
    /// Both strings are rebuilt from the parsed arguments, so the original quoting is not
    /// preserved.
    /// </summary>
    private static string WholeCommandLine = null;
    private static string ShortCommandLine = null;

    /// <summary>
    /// Quotes only arguments that contain a space. For example, prog.exe, "a b", c gives: prog.exe
    /// "a b" c for the whole line and "a b" c for the short one.
    /// </summary>
    private static void FixCommandLine(bool shorter)
    {
       CommandLine = Environment.GetCommandLineArgs();
       int      Current_Index = shorter ? 1 : 0;
       int      Last_Index    = CommandLine.Length;

       System.Text.StringBuilder Temp_String = new System.Text.StringBuilder();

       while (Current_Index < Last_Index)
	   {
            string arg = CommandLine[Current_Index];
            bool need_quote = !(arg.IndexOf(' ')==-1);
	        if (need_quote)
	        {
               Temp_String.AppendFormat("\"{0}\"", arg);
            }
      	    else    
      	        Temp_String.Append(arg);

	        if (Current_Index < (Last_Index - 1)) 
               Temp_String.Append(' ');

            ++Current_Index;
	   }
       if (shorter)
           ShortCommandLine = Temp_String.ToString();
       else
  	       WholeCommandLine = Temp_String.ToString();
    }

 	 public static int COMMAND_ARGUMENT_COUNT()
	 {
	    // Excludes the program path at index 0.
	    return CommandLine.Length-1;
	 }

     /// <summary>
     /// Copies characters cut to their low byte, then blank-pads. *length receives the full line
     /// length even when the copy was truncated, and *status is always 0.
     /// </summary>
     public unsafe static void GET_COMMAND(byte *command, int *length, int *status, int _length_of_command)
     {
	    if (arg_present(command) && command!=null)
	    {
	       for (int i = 0, n = WholeCommandLine.Length; i < n && _length_of_command > 0;
		    ++i, --_length_of_command)
	          *command++ = (byte)WholeCommandLine[i];
 		   BlankStrArray(command, _length_of_command);
	    }

	    if (arg_present(length))
	       *length = WholeCommandLine.Length;
	    if (arg_present(status))
	       *status = 0;
     }


     /// <summary>
     /// Argument 0 is the program path. *length is the character count. An out-of-range number sets
     /// only *status = 1 and leaves value and length untouched.
     /// </summary>
     public unsafe static void GET_COMMAND_ARGUMENT(ref int number,
		 byte *value, int *length, int *status, int _length_of_value)
     {
	    if (number >= 0 && number < CommandLine.Length)
	    {
            int l = CommandLine[number].Length;
	    	if (arg_present(value))
	    	{
		        fixed (byte *q1 = System.Text.Encoding.Default.GetBytes(CommandLine[number]))
		            CopyCharacter(q1, value, l, _length_of_value); 
	    	}

	    	if (arg_present(length)) *length = l;
	    	if (arg_present(status)) { *status = 0; return; }
         }
	 else
		if (arg_present(status)) *status = 1;
     }

     /// <summary>
     /// Like GET_COMMAND but with the program path left out.
     /// </summary>
     public unsafe static void COMMAND_LINE(byte *command, int _length_of_command)
     {

	    if (arg_present(command) && command != null)
        {
	       for (int i = 0, n = ShortCommandLine.Length; i < n && _length_of_command > 0;
		        ++i, --_length_of_command)
	          *command++ = (byte)ShortCommandLine[i];
 		   BlankStrArray(command, _length_of_command);
        }

     }


     public static int IARGC()
     {
        return COMMAND_ARGUMENT_COUNT();
     }

    /// <summary>
    /// Length without trailing blanks; an all-blank string gives 0.
    /// </summary>
    public unsafe static int Leng(byte* s, int len)
    {
       while (len > 0 && *(s + len - 1) == ' ')
          --len;
       return len;
    }

    public unsafe static long Leng(byte* s, long len)
    {
       while (len > 0 && *(s + len - 1) == ' ')
          --len;
       return len;
    }

    // Make a copy of a character string in case the target area partially overlaps the source area.

   public unsafe static void CopyCharacter(byte *src, byte *dest, int src_len, int dest_len)
   {
        int i;
        // Copies forward when dest starts before src or past the source end. When dest lies inside
        // the source range, the source is first copied to a managed array so no byte is read after
        // being overwritten. The result is truncated to dest_len or blank-padded.
        if (dest < src||(dest >= src + src_len)) 
        {
           while (src_len > 0 && dest_len > 0)
           {
            *dest++ = *src++;
            --dest_len;
            --src_len;
           }
        } 
        else
        {
          byte[] copy = new byte[src_len];
          for (i=0; i < src_len; i++)
             copy[i] = src[i];
            for (i=0;i<src_len;i++)
            {
               if (dest_len <= 0) break;
               *dest++ = copy[i];
               --dest_len;
            }
        }

        BlankStrArray(dest, dest_len);
    }


   public unsafe static void CopyCharacter(byte *src, byte *dest, long src_len, long dest_len)
   {
        long i;
        // Same overlap rule as the int version.
        if (dest < src||(dest >= src + src_len)) 
        {
           while (src_len > 0 && dest_len > 0)
           {
            *dest++ = *src++;
            --dest_len;
            --src_len;
           }
        } 
        else
        {
          byte[] copy = new byte[src_len];
          for (i=0; i < src_len; i++)
             copy[i] = src[i];
            for (i=0;i<src_len && dest_len > 0;i++)
            {
               *dest++ = copy[i];
               --dest_len;
            }
        }
        BlankStrArray(dest, dest_len);
    }

    /// <summary>
    /// Rejects a source holding a 0x80 byte (check error 405) before copying.
    /// </summary>
    public unsafe static void CopyCharacterUndef(byte *src, byte *dest, int src_len, int dest_len)
    {
       FullUndefCheck(src, src_len);
       CopyCharacter(src, dest, src_len, dest_len);
    }

    public unsafe static void CopyCharacterUndef(byte *src, byte *dest, long src_len, long dest_len)
    {
       FullUndefCheck(src, src_len);
       CopyCharacter(src, dest, src_len, dest_len);
    }

    public unsafe static void get_program_name_AT(byte *src, int len)
    {
	// Copies the executable path characters cut to their low byte, then blank-pads the rest.
	for (int i = 0, n = System.Windows.Forms.Application.ExecutablePath.Length; 
	    i < n && len > 0; ++i, --len)
	  *src++ = (byte) System.Windows.Forms.Application.ExecutablePath[i];
 	BlankStrArray(src, len);
    }



    public unsafe static int Match(byte* p1, byte *p2, int len)
    {
	// Returns 1 when the first len bytes are equal, including when len <= 0, and 0 at the first
	// difference.
	for (; len > 0; --len)
	{
	   if (*p1 != *p2) return 0;
	   ++p1; ++p2;
	}
	return 1;
    }

    //------------- SelectedIntKind Implementation -------------

    public static int SelectedIntKind(int precision)
    {
       // Maps decimal digits to kind codes 1 to 4; for example, precision 5 gives 3 and anything
       // above 18 gives -1.
       if (precision <= 2)
	  return 1;
       if (precision <= 4)
	  return 2;
       if (precision <= 9)
	  return 3;
       if (precision <= 18)
	  return 4;
       return -1;
    }

    public static int SelectedIntKindA(int precision)
    {
       // Same thresholds, but returns sizes in bytes: 1, 2, 4 or 8.
       if (precision <= 2)
	  return 1;
       if (precision <= 4)
	  return 2;
       if (precision <= 9)
	  return 4;
       if (precision <= 18)
	  return 8;
       return -1;
    }


    // Precision returns the number of significant digits in the fractional part.
    //
    // NOTE: The default float has 7 digits of precision and double has 16.
    // NOTE: C# allows the exponent to be from -45 to 38 for float and
    //       -324 to 308 for double. 
    //
    // SelectedRealKind(high digits, exponent)
    //
    // So, from the above statistics, a good choice should return:
    //  1 if           0 <= precision <= 6   and 0 <= exponent <= 37  (-37  exponent 37   are okay  37-37 = 0)
    //  2 if           7 <= precision <= 15  and 0 <= exponent <= 307  (-307 exponent 307 are okay 307-307 = 0)
    
    public static int SelectedRealKind(int precision, int range)
    {
      // The larger of the precision kind and range kind wins. For example, (10, 20) gives 2.
      // Failure codes: (20, 10) gives -1, (5, 400) gives -2 and (20, 400) gives -3.
      int precision_kind = 0, range_kind = 0;

      if (precision <= 6) 
      {
         precision_kind = 1;
      }
      else 
         if (precision <= 15) 
            precision_kind = 2;

      if (range <= 37)
         range_kind = 1;
      else if (range <= 307)
             range_kind = 2;

      if (precision_kind == 0)
      {
        if (range_kind == 0) return -3;  
        return -1; // could not resolve precision
      }
      if (range_kind == 0) return -2;  // could not resolve exponent range

      if (precision_kind > range_kind)
         return precision_kind;

      return range_kind;
    }


// Find kind in hardware bytes instead
    public static int SelectedRealKindA(int precision, int range)
    {
      // Maps codes 1, 2 and 3 to byte sizes 4, 8 and 10; negative failure codes pass through
      // unchanged.
      int s= SelectedRealKind(precision, range);
      if (s == 1)
         s = 4;
      else if (s == 2) 
              s=8;
      else if (s == 3) 
              s=10;      
      return s;
    }


    /// <summary>
    /// Each BlockSet variant repeats the single element at src num times into dest. BlockSet16
    /// copies a two-long pair, and BlockSet copies elem_len bytes per element.
    /// </summary>
    public unsafe static void BlockSet2(short *dest, short *src, int num)
    {
       int i;
       for (i = 0; i < num; ++i)
	  *dest++ = *src;
    }

    public unsafe static void BlockSet4(int *dest, int *src, int num)
    {
       int i;
       for (i = 0; i < num; ++i)
	  *dest++ = *src;
    }

    public unsafe static void BlockSet4(int *dest, int *src, long num)
    {
       long i;
       for (i = 0; i < num; ++i)
	  *dest++ = *src;
    }

    public unsafe static void BlockSet8(long *dest, long *src, int num)
    {
       int i;
       for (i = 0; i < num; ++i)
	  *dest++ = *src;
    }

    public unsafe static void BlockSet16(long *dest, long *src, int num)
    {
       int i;
       for (i = 0; i < num; ++i)
       {
	  *dest++ = *src;
	  *dest++ = *(src + 1);
       }
    }

    public unsafe static void BlockSet(Byte *dest, Byte *src, int num, int elem_len)
    {
       int i;
       for (i = 0; i < num; ++i)
       {
	  int j;
	  Byte *q = src;
	  for (j = 0; j < elem_len; ++j)
	     *dest++ = *q++;
       }
    }

    public unsafe static void BlockSet(Byte *dest, Byte *src, long num, int elem_len)
    {
       long i;
       for (i = 0; i < num; ++i)
       {
	  int j;
	  Byte *q = src;
	  for (j = 0; j < elem_len; ++j)
	     *dest++ = *q++;
       }
    }

    public static int BitSet(int val, int num)
    {
       // The bit number is masked to its low 5 bits, so num 33 acts as 1; for example, BitSet(0,
       // 33) = 2. BitReset and BitComp mask the same way.
       return val | 1 << (num & 31);
    }

    public static long BitSet64(long val, long num)
    {
       return val | 1L << (int)(num & 63);
    }

    public static int BitReset(int val, int num)
    {
       return val & ~(1 << (num & 31));
    }

    public static long BitReset64(long val, long num)
    {
       return val & ~(1L << (int)(num & 63));
    }

    public static int BitComp(int val, int num)
    {
       return val ^ 1 << (num & 31);
    }

    public static long BitComp64(long val, long num)
    {
       return val ^ 1L << (int)(num & 63);
    }

    /// <summary>
    /// A failed allocation throws error 199, and a failed TempFree throws error 30. The PseudoStack
    /// methods below are plain aliases for this pair.
    /// </summary>
    public unsafe static void *TempAlloc(int size)
    {
        try
        {
            return (void *)Marshal.AllocHGlobal(size); 
        }   
        catch
        {
            throw NewRuntimeException(199);
        }
    }

    public unsafe static void TempFree(void *ptr)   
    {
        try
        {
            Marshal.FreeHGlobal((IntPtr)ptr);
        }
        catch
        {
        	throw NewRuntimeException(30);
        }
   	
    }

    public unsafe static void *PseudoStackAlloc(int size)
    {
        return TempAlloc(size);
    }

    public unsafe static void PseudoStackFree(void *addr)
    {
        TempFree(addr);
    }


    public static string regenv(string name)
    {
      // A value under the current user's Software\Quabeto\Common key takes priority over the
      // environment variable. A value that is not a string returns null through the as cast.
      RegistryKey quabeto_root =
	       Registry.CurrentUser.OpenSubKey(
               "Software\\Quabeto\\Common");
      object value = null;
      if (quabeto_root != null)
      {
	 value = quabeto_root.GetValue(name);
	 quabeto_root.Close();
      }
      if (value == null)
      {
	 return Environment.GetEnvironmentVariable(name);
      }
      return value as String;
    }


    public static int CheckArrayBounds(int i, int size)
    {
	 // Accepts 0 up to and including size; for example, size 9 allows 0 to 9.
	 if (i < 0) throw new BoundsException("11: Array subscript < lower bound");
	 if (i > size) throw new BoundsException("11: Array subscript > upper bound");
	 return i;
    }


    public static int CheckArrayBounds1(int i, int size, int offset)
    {
	 // Checks the index relative to offset, then returns the original index.
	 i = i - offset;
	 if (i < 0) throw new BoundsException("11: Array subscript < lower bound");
	 if (i > size) throw new BoundsException("11: Array subscript > upper bound");
	 return (i+offset);
    }

    public static int CheckStrBounds(int i, int ubound, int len)
    {
	 bool bad_start = false;
	 bool bad_end = false;
	 // A negative len skips all checks. Otherwise the start must lie in 1 to ubound and i + len
	 // must not exceed ubound. For example, i = 3, len = 5 and ubound = 6 report the ending point
	 // 8 as error 17.
	 if (len > -1)
	 {
	    if (i > ubound || i < 1)
	       bad_start = true;
	    else
	       if (i + len > ubound)
	          bad_end = true;
	    if (bad_start || bad_end)
	    {
		int error_number;
		string fault = "too high";
		string point;
		if (bad_end)
		{
		    i = i + len;
		    error_number = 17;
		    point = "ending point";
		}
		else
		{
		    error_number = 12;
		    point = "starting point";
		    if (i < 1)
			fault = "too low";
		}
		throw new BoundsException(string.Format(
		   "{2}: Substring {3}, {0}, is {4} (valid range is 1..{1})", i, ubound, error_number, point, fault));
	    }
	 }
	 return i;
    }


    // This subroutine checks that two array sizes conform.  The arguments are each array
    // sizes.  If either s1 or s2 is negative, then it's size will be omitted from the
    // size check.  This function will throw an exception if the two sizes do not conform
    // otherwise, the function will return.

    public static void CheckConformance(int s1, int s2, int rank)
    {
	if (s1 < 0) s1 = -1;
	if (s2 < 0) s2 = -1;
	// For example, sizes 3 and 4 with rank 1 add " (rank 2 sizes are 3 and 4)" after message 389.
	if (s1 >= 0 && s2 >= 0 && s1 != s2)
	throw NewCheckException(389, 
		string.Format(" (rank {2} sizes are {0} and {1})", s1, s2, rank+1));
    }


    public static void TestWritability(uint addr)
    {
        // Unlike PointerCheck, zero gives 14 and the 0x80 pattern gives 15. Any other address at
        // or above 0x80000000 also gives 14.
        switch(addr)
	  {
	  case 0:		throw NewCheckException(14);
	  case 0x80808080:	throw NewCheckException(15);
	  case 0xa0a0a0a0:	throw NewCheckException(431);
	  case (uint)0xf0f0f0f0:	throw NewCheckException(427);
	  }

	if (addr >= 0x80000000) throw NewCheckException(14);
    }

    /// <summary>
    /// Limits the native banner to one display per process; the flag is cleared only after the call
    /// returns.
    /// </summary>
    private static bool isFirstPersonalBanner = true;
    public static void DisplayPersonalBanner()
    {
	if (isFirstPersonalBanner)
	{
        __display_personal_banner();
        isFirstPersonalBanner = false;
    }
    }

  private static void EnterRandomLock()
  {
    // Locks on the RandomNumber type object, and only in multi-threaded mode. Every Random* and
    // seed method uses this pair around generator access.
    if (isMultiThreaded)
       Monitor.Enter(typeof(RandomNumber));
  }

  private static void ExitRandomLock()
  {
    if (isMultiThreaded)
       Monitor.Exit(typeof(RandomNumber));
  }


  public unsafe static void RandomR8(double *harvest)
   { 
     EnterRandomLock();
     *harvest = RandomNumber.NextDouble;
     ExitRandomLock();
   }

  public unsafe static void RandomQ8(double *harvest)
   { 
     EnterRandomLock();
          *harvest=RandomNumber.NextDoubleQ;
     ExitRandomLock();
   }


  public unsafe static void RandomR4(float *harvest)
   { 
     EnterRandomLock();
     *harvest = RandomNumber.NextSingle;
     ExitRandomLock();
   }

  public unsafe static void RandomR8Array(double *harvest, int size)
   { 
     // The lock is held for the whole array, so the values form one unbroken run of the sequence.
     EnterRandomLock();
       for (int i = 0; i < size; ++i) 
          *harvest++ = RandomNumber.NextDouble;
     ExitRandomLock();
   }

  public unsafe static void RandomQ8Array(double *harvest, int size)
   { 
     EnterRandomLock();
      for (int i = 0; i < size; ++i) 
          *harvest++ = RandomNumber.NextDoubleQ;
     ExitRandomLock();
   }


  public unsafe static void RandomR4Array(float *harvest, int size)
   { 
     EnterRandomLock();
       for (int i = 0; i < size; ++i) 
          *harvest++ = RandomNumber.NextSingle;
     ExitRandomLock();
   }

  public unsafe static void RandomI2(short* harvest)
   {
     EnterRandomLock();
     *harvest = RandomNumber.NextInt16;
     ExitRandomLock();
   }


  public unsafe static void RandomI2Array(short *harvest, int size)
   {
     EnterRandomLock();
     for (int i = 0; i < size; ++i) 
        *harvest++ = (RandomNumber.NextInt16);
     ExitRandomLock();
   }

  public unsafe static void RandomI4(int *harvest)
   {
     EnterRandomLock();
     *harvest = RandomNumber.NextInt32;
     ExitRandomLock();
   }

  public unsafe static void RandomI4Array(int *harvest, int size)
   {
     EnterRandomLock();
     for (int i = 0; i < size; ++i) 
        *harvest++ = RandomNumber.NextInt32;
     ExitRandomLock();
   }

  public unsafe static void RandomI8(long *harvest)
   {
     EnterRandomLock();
     *harvest = RandomNumber.NextInt64;
     ExitRandomLock();
   }

public unsafe static void RandomI8Array(long *harvest, int size)
   {
     EnterRandomLock();
     for (int i = 0; i < size; ++i) 
        *harvest++ = RandomNumber.NextInt64;
     ExitRandomLock();
   }

    public static void SetDateTimeSeed()
    {
	DateTime t = System.DateTime.Now;
	// Packs the millisecond, hour, minute and second into one word, then mixes it with its own
	// shifted copy, its complement and the tick count.
	uint seed = (uint)(t.Millisecond<<12 | t.Hour<<10 | t.Minute<<5 |
                   t.Second);
	seed = seed << 16 ^ ~seed ^ (uint)t.Ticks;
     EnterRandomLock();
    RandomNumber.Seed = seed;
     ExitRandomLock();
    }

    public static void SetRandomSeed(int seed)
    {
     EnterRandomLock();
        RandomNumber.Seed = (uint)seed;
     ExitRandomLock();
    }


  /// <summary>
  /// put_data widens the short with sign extension, so -1 becomes 0xFFFFFFFF; get_data returns the
  /// seed's low 16 bits. An unknown action throws error 406.
  /// </summary>
  public unsafe static void RandomSeed16(int *action, short *arg)
   {
     switch(*action)
     {
     case Random.get_size:
         *arg = 4;
         break;
     case Random.get_default_put:
         *arg = 4;
         break;
     case Random.put_data:
        EnterRandomLock();
        RandomNumber.Seed = (uint)*arg;
         ExitRandomLock();
         break;
     case Random.get_data:
        *arg = (short)RandomNumber.Seed;
         break;
     default:
      throw NewRuntimeException(406);
     }
   }

   /// <summary>
   /// The same action codes, but get_default_put reports 1 here where the 16-bit version reports 4.
   /// </summary>
   public unsafe static void RandomSeed32(int *action, int *arg)
   {
     switch(*action)
     {
     case Random.get_size:
         *arg = 4;
         break;
     case Random.get_default_put:
         *arg = 1;
         break;
     case Random.put_data:
       EnterRandomLock();
      RandomNumber.Seed = (uint)*arg;
         ExitRandomLock();
         break;
     case Random.get_data:
         *arg = (int)RandomNumber.Seed;
         break;
     default:
         throw NewRuntimeException(406);
     }
   }


   /// <summary>
   /// put_data keeps only the low 32 bits of the argument; get_data writes the seed back as an
   /// unsigned 64-bit value.
   /// </summary>
   public unsafe static void RandomSeed64(long *action, long *arg)
   {
     switch(*action)
     {
     case Random.get_size:
         *arg = 4;
         break;
     case Random.get_default_put:
         *arg = 1;
         break;
     case Random.put_data:
       EnterRandomLock();
     RandomNumber.Seed = (uint)*arg;
         ExitRandomLock();
         break;
     case Random.get_data:
        *(ulong*)arg = RandomNumber.Seed;
         break;
     default:
      throw NewRuntimeException(406);
     }
   }

   //----------------- System and date methods ------------------


   public static string Concat3(string s1, string s2, string s3)
   {
     return s1+s2+s3;
   }


   public static string Concat4(string s1, string s2, string s3, string s4)
   {
     return s1+s2+s3+s4;
   }

   /// <summary>
   /// Reports elapsed seconds since system start from Environment.TickCount, an int millisecond
   /// counter.
   /// </summary>
   public unsafe static void CpuTime(float *r)
   {
     *r = Environment.TickCount/1000.0F;
   }

   public unsafe static void CpuTime(double *r)
   {
     *r = Environment.TickCount/1000.0;
   }

   public unsafe static void SystemClock(byte *count, byte *count_rate, byte *count_max)
   {
     // Ticks are 100 ns, so Ticks/1000000 counts tenths of a second, matching the rate of 10. The
     // short, int and long versions below use hundredths, milliseconds and raw ticks at rates of
     // 100, 1000 and 10000000.
     if (arg_present(count))
        *count = (byte)((System.DateTime.Now.Ticks/1000000) % 255); 
     if (arg_present(count_rate))
        *count_rate = 10; 
     if (arg_present(count_max))
        *count_max = 255; 
   }

   public unsafe static void SystemClock(short *count, short *count_rate, short *count_max)
   {
     if (arg_present(count))
        *count = (short)((System.DateTime.Now.Ticks/100000) % 32767); 
     if (arg_present(count_rate))
        *count_rate = 100; 
     if (arg_present(count_max))
        *count_max = 32767; 
   }

   public unsafe static void SystemClock(int *count, int *count_rate, int *count_max)
   {
     if (arg_present(count))
        *count = (int)((System.DateTime.Now.Ticks/10000) % 0x7fffffff); 
     if (arg_present(count_rate))
        *count_rate = 1000; 
     if (arg_present(count_max))
        *count_max = 0x7fffffff; 
   }

   public unsafe static void SystemClock(long *count, long *count_rate, long *count_max)
   {
     if (arg_present(count))
        *count = System.DateTime.Now.Ticks; 
     if (arg_present(count_rate))
        *count_rate = 10000000; 
     if (arg_present(count_max))
        *count_max = System.DateTime.MaxValue.Ticks;
   }

   /// <summary>
   /// There are 600000000 ticks in a minute; for example, a +05:30 offset gives 330.
   /// </summary>
   private static int getTimeZone(DateTime now)
   {
      TimeSpan tz = System.TimeZone.CurrentTimeZone.GetUtcOffset(now);

      // return offset from GMT in minutes 
          
      return (int)(tz.Ticks/ 600000000L);
   }

   /// <summary>
   /// Formats the date as yyyyMMdd, the time as HHmmss.fff (for example, 140509.123) and the zone
   /// as ±hhmm with the colon removed. Each field is truncated or blank-padded to its length, and
   /// absent fields are skipped.
   /// </summary>
   private unsafe static void dateAndTimeC(byte *date, byte *ctime, byte *zone, int ldate, int ltime, int lzone, 
     System.DateTime now)
   { 
      if (arg_present(date))
      {
	     StringToCharacter(now.ToString("yyyyMMdd"), date, ldate);
	  }
      if (arg_present(ctime))
      {
          StringToCharacter(now.ToString("HHmmss.fff"),ctime, ltime);
      }
      if (arg_present(zone))
      {
	     StringToCharacter(now.ToString("zzz").Replace(":", ""), zone, lzone);
      }
   }

   public unsafe static void DateAndTime(byte *date, byte *time, byte *zone, 
			  short *values, int ldate, int ltime, int lzone)
   { 
	System.DateTime now = DateTime.Now;
	// The eight slots are year, month, day, UTC offset in minutes, hour, minute, second and
	// millisecond. All are taken from one DateTime.Now so the parts agree with each other and with
	// the strings.
	if (arg_present(values))
	{
		*values = (short)now.Year;
		*(values+1) = (short)now.Month;
		*(values+2) = (short)now.Day;
		*(values+3) = (short)getTimeZone(now);
		*(values+4) = (short)now.Hour;
		*(values+5) = (short)now.Minute;
		*(values+6) = (short)now.Second;
		*(values+7) = (short)now.Millisecond;
	}
	dateAndTimeC(date,time,zone,ldate,ltime,lzone,now);
   }

   public unsafe static void DateAndTime(byte *date, byte *time, byte *zone, 
			  int *values, int ldate, int ltime, int lzone)
   { 
	System.DateTime now = DateTime.Now;
	if (arg_present(values))
	{
		*values = now.Year;
		*(values+1) = now.Month;
		*(values+2) = now.Day;
		*(values+3) = getTimeZone(now);
		*(values+4) = now.Hour;
		*(values+5) = now.Minute;
		*(values+6) = now.Second;
		*(values+7) = now.Millisecond;
	}
	dateAndTimeC(date,time,zone,ldate,ltime,lzone,now);
   }

   public unsafe static void DateAndTime(byte *date, byte *time, byte *zone, 
			  long *values, int ldate, int ltime, int lzone)
   { 
	System.DateTime now = DateTime.Now;
	if (arg_present(values))
	{
		*values = now.Year;
		*(values+1) = now.Month;
		*(values+2) = now.Day;
		*(values+3) = getTimeZone(now);
		*(values+4) = now.Hour;
		*(values+5) = now.Minute;
		*(values+6) = now.Second;
		*(values+7) = now.Millisecond;
	}
	dateAndTimeC(date,time,zone,ldate,ltime,lzone,now);
   }

    public static int ArrayGetLength(object array, int dim)
    {
            Type t = array.GetType();
            // A non-array value counts as length 1.
            if (!t.IsArray)
            {
                return 1;
            }
            Array x = (Array)array;
            // dim equal to unchecked((int)0xf0f0f0f0) asks for the total element count. Otherwise
            // dim is one-based; for example, dim 2 of an int[3,4] gives 4.
            if (dim==unchecked((int)0xf0f0f0f0))  
                return x.Length;
            else 
                return x.GetLength(dim-1);
     }

    public static int ArrayGetLowerBound(object array, int dim)
    {

           Array t = (Array)array; 
           // dim is one-based, so it is shifted down for Array.GetLowerBound; ArrayGetUpperBound
           // below does the same.
           return t.GetLowerBound(dim-1);
    }

    public static int ArrayGetUpperBound(object array, int dim)
    {
           Array t = (Array)array; 
           return t.GetUpperBound(dim-1);
    }

	}

}
