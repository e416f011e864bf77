/*
 * Supplies the runtime routines that compiled Fortran code calls through pointer arguments:
 * numeric intrinsics, C-style string and heap helpers, a small fopen-style file layer, and the
 * entry points that carry an I/O statement from its first specifier to its end. A statement runs
 * in order: each specifier goes through an _Ini wrapper to BeginIO, which starts a record on the
 * IO stack, stores the specifier and, on the code flagged as last, calls DO_ERROR_CHECK to choose
 * the unit and dispatch by action code. Typed _Wr/_Rd calls then move the data items, and an _End
 * call finishes the statement. The shared state lives in static fields (IO, unit, the stream
 * tables and flags), and the I/O entry points hold the criticalSection monitor while they work.
 * Units form a singly linked list of unmanaged records whose buffers are flushed through
 * FileStream objects, and heap addresses given to Fortran are 32-bit integers.
 */
using System;
using System.IO;
using System.Threading;
using System.Collections;
using System.Runtime;
using System.Runtime.InteropServices;
using FTN95;

namespace Quabeto.Fortran
{
    using static ftn95lib.intrinsics;
    using subscript = ftn95lib.libgfortran.subscript;
	public sealed partial class RTLibrary1
	{
        /// <summary>
        /// Byte-to-lower-case map indexed by byte value; strcmpl and strlwr read through it, so it
        /// must point at a 256-entry table before either is called.
        /// </summary>
        unsafe public static byte* __lcase_table;
        /// <summary>
        /// Upper-case map used the same way by strupr.
        /// </summary>
        unsafe public static byte* __ucase_table;
        unsafe public static sbyte* strtok_saved_s1;
        public static int __suppress_io_failure;
        /// <summary>
        /// Stream slots for the C-style file layer; a slot's index becomes a _file's fd, and a null
        /// entry marks a free slot.
        /// </summary>
        public static FileStream[] all_fs;
        public static int c_init;
        public static byte[] read_buffer;
        public static byte[] write_buffer;
        public static int errno;
        /// <summary>
        /// Standard output record for puts, which dereferences it twice, so it must hold a live
        /// _file pointer.
        /// </summary>
        unsafe private static _file** stdin;
        unsafe private static _file** stdout;
        /// <summary>
        /// Int table of element sizes indexed by a namelist entry's type code, read by
        /// SetupNamelistSubscripts.
        /// </summary>
        unsafe public static byte* TYPE_SIZE;
        unsafe public static byte* UNSET;
        /// <summary>
        /// Flat table of shorts holding per-action flag rows indexed by IO-&gt;action;
        /// EndFormattedItem, SPEW_OUT_TABS and IOErrorWithRoutineName read different rows.
        /// </summary>
        unsafe public static byte* IOTABLES;
        /// <summary>
        /// Taken from the record's inIOStatement whenever PopIOState makes the enclosing record
        /// current; ClearInIOStatement zeroes it.
        /// </summary>
        public static int __InIOStatement;
        public static int old__InIOStatement;
        /// <summary>
        /// Set by EnableReentrantIO from the caller's flag.
        /// </summary>
        public static int IOReEntrant;
        /// <summary>
        /// Cleared by RestoreSavedIO when the temporary record is given up.
        /// </summary>
        public static int UseTempIO;
        /// <summary>
        /// Zero until static IO setup has run: BeginIO and OpenToWindow call InitStaticIO while it
        /// is zero, and CloseAllFortranUnits does nothing while it is zero.
        /// </summary>
        public static int STATIC_IO_INITIALISED;
        /// <summary>
        /// When nonzero, the WriteConsole routines write through FTN95.Clib instead of
        /// Console.Write.
        /// </summary>
        public static int NT_WINDOWS_MODE;
        /// <summary>
        /// Buffer size that InitIOBuffer gives each new IO record; __SetMaximumIOBufferSize can
        /// only set it to 32768 or more.
        /// </summary>
        public static int DEFAULT_IO_BUFFER_SIZE;
        /// <summary>
        /// Current IO record, the top of a stack linked through previousIO; the transfer calls read
        /// and write its fields and need it non-null.
        /// </summary>
        unsafe public static IO_type* IO;
        /// <summary>
        /// Decremented by PopIOState for each record it pops.
        /// </summary>
        public static int totalIOcount;
        unsafe public static IO_type* tempIO;
        /// <summary>
        /// Record to go back to after a temporary one; RestoreSavedIO makes it current and then
        /// clears it.
        /// </summary>
        unsafe public static IO_type* savedIO;
        /// <summary>
        /// While nonzero, the typed transfer calls and most end calls return at once without taking
        /// the lock or touching IO.
        /// </summary>
        public static int skipIOAction;
        public static int ansi;
        /// <summary>
        /// Holder of the head of the singly linked list of units.
        /// </summary>
        unsafe public static UnitList* unit;
        /// <summary>
        /// Destination array that ParseFormatGroup fills; IO_parse_format_string points it at the
        /// caller's array before each parse.
        /// </summary>
        unsafe public static short* format_array;
        unsafe public static sbyte* run_time_format_buffer;
        public static int run_time_format_buffer_length;
        unsafe public static Unit* tempUnit;
        public static int format_array_size;
        public static short rtf_lastr;
        /// <summary>
        /// Value returned by GetLastIOError.
        /// </summary>
        public static int last_io_error_num;
        /// <summary>
        /// Monitor object serialising the I/O entry points; Monitor is reentrant, so a nested call
        /// on the same thread does not block.
        /// </summary>
        public static Object criticalSection;
        /// <summary>
        /// Streams for units, indexed by the int a unit keeps at byte offset 404.
        /// </summary>
        public static ArrayList fileStreamList;
        /// <summary>
        /// Managed staging buffer that FlushUnitBuffer copies a unit's unmanaged buffer into before
        /// FileStream.Write.
        /// </summary>
        public static byte[] byteArray;

        public static int tempInt;

        unsafe public static byte* staticArea1;
        /// <summary>
        /// Unmanaged int that SetCommonNamesFlag sets to 1.
        /// </summary>
        unsafe public static byte* commonNamesFlag;
        public static Logical3 logicalFlag1;
        public static Logical3 logicalFlag2;
        public static Object auxiliaryObject;
        public static System.Reflection.MethodInfo callbackMethod1;
        public static System.Reflection.MethodInfo callbackMethod2;
        public static System.Reflection.MethodInfo callbackMethod3;
        public static FTN95.Int16Array5 shortArray5;
        unsafe public static byte* staticArea2;
        /// <summary>
        /// Turned on by bit 29 of a BeginIO code; while set, some specifiers also store a companion
        /// specifier.
        /// </summary>
        public static int errorSpecifierFlag;
        public static int intFlag1;
        unsafe public static byte* staticArea3;
        unsafe public static sbyte* text1;
        unsafe public static sbyte* text2;
        unsafe public static sbyte* text3;
        unsafe public static sbyte* text4;
        unsafe public static sbyte* text5;
        unsafe public static sbyte* text6;
        unsafe public static sbyte* text7;
        unsafe public static sbyte* text8;
        unsafe public static sbyte* text9;
        unsafe public static sbyte* text10;
        unsafe public static sbyte* text11;
        unsafe public static sbyte* text12;
        unsafe public static byte* staticArea4;
        unsafe public static byte* staticArea5;
        unsafe public static sbyte* text13;
        unsafe public static sbyte* text14;
        unsafe public static sbyte* text15;
        unsafe public static sbyte* text16;
        unsafe public static sbyte* text17;
        unsafe public static byte* staticArea6;
        unsafe public static byte* staticArea7;
        unsafe public static byte* staticArea8;
        unsafe public static byte* staticArea9;
        unsafe public static byte* staticArea10;
        unsafe public static byte* staticArea11;
        unsafe public static byte* staticArea12;
        unsafe public static byte* staticArea13;
        /// <summary>
        /// Table of 8-byte routine-name pointers that IOErrorWithRoutineName indexes 0 to 3.
        /// </summary>
        unsafe public static byte* routineNameTable;
        unsafe public static sbyte* text18;
        unsafe public static sbyte* text19;
        unsafe public static sbyte* text20;
        unsafe public static sbyte* text21;
        /// <summary>
        /// One-shot override of the distance to the next entry in NextNamelistEntryID.
        /// </summary>
        public static int pendingNamelistOffset;
        unsafe public static byte* staticArea14;
        public static int intFlag2;
        unsafe public static sbyte* text22;
        public static int intFlag3;
        private static int[] intTable;
        private static string cachedText;

        /// <summary>
        /// Binary search of a sorted table of *n fixed-length strings for item, returning the
        /// 1-based index in *ires or 0. It finds the largest power of two j not above *n, probes i
        /// = j, and moves up or down by a step that halves each round. Each probe uses
        /// RTLibrary.c_comp with both lengths, and a negative result means item sorts before the
        /// probed entry. Example, n = 5 and item equal to entry 5: probe 4 is smaller so i = 6 and
        /// step 1; 6 is past the end so i = 5 and step 0; probe 5 matches.
        /// </summary>
        [QuabetoArgumentInfo("AAAAxx")]
        unsafe public static void SearchSortedList(Character* item, Character* list, int* n, int* ires, int _length_of_item_, int _length_of_list_)
        {
            int i, j, step = 0, compare;
            int twice;
            *ires = 0;
            // *ires was cleared just before, so this early exit for an empty or negative count
            // reports "not found".
            if (*n <= 0)
              goto done;
            // Doubling loop: j ends as the largest power of two with j <= *n, e.g. 4 for *n = 5 or
            // 7 and 8 for *n = 8.
            for (j = 1; ; )
            {
              twice = j + j;
              if (*n < twice)
                goto bisect;
              j = twice;
            }
        bisect:
            i = j;
            // The first move is half the starting probe, so for j = 4 the steps 2, 1, 0 can reach
            // every index from 1 to 7 (2j - 1).
            step = i / 2;
            for (; ; )
            {
              // A probe beyond the table is treated like a larger entry, so the search moves down
              // without reading past the list.
              if (*n < i)
                goto stepDown;
              // Entry i starts (i - 1) * _length_of_list_ bytes in, since entries are packed back
              // to back with that fixed width.
              compare = RTLibrary.c_comp((byte*)item, (byte*)list + (i - 1) * _length_of_list_, _length_of_item_, _length_of_list_);
              if (compare == 0)
              {
                *ires = i;
                goto done;
              }
              if (compare < 0)
                goto stepDown;
               // Item sorts after entry i, so the next probe moves up by the current step.
               i = step + i;
              goto halveStep;
        stepDown:
              i -= step;
        // A round that ran with step 0 has already probed its last possible index, so reaching
        // this point with step 0 means nothing matched.
        halveStep:
              if (step == 0)
                goto notFound;
              step /= 2;
            }
        notFound:
            *ires = 0;
        done:
            ;
        }
        /// <summary>
        /// Returns *r1 - *r2 when that difference is positive and 0 otherwise (the Fortran DIM
        /// rule), not the larger argument. The test is written as !(diff &gt;= 0) so a NaN
        /// difference also yields 0. Example: 5.5 and 2.0 give 3.5; 2.0 and 5.5 give 0.
        /// </summary>
        [QuabetoArgumentInfo("AA")]
        unsafe public static float r_max(float* r1, float* r2)
        {
            float diff = *r1 - *r2;
            if (!(diff >= 0f))
             diff = 0f;
            return diff;
        }
        /// <summary>
        /// Positive difference for INTEGER*1: the subtraction is done in int and only the clamped
        /// result is cast back, so a result above 127 wraps, e.g. 100 - (-100) = 200 comes back as
        /// -56.
        /// </summary>
        [QuabetoArgumentInfo("AA")]
        unsafe public static sbyte i_max(sbyte* i1, sbyte* i2)
        {
            int diff = *i1 - *i2;
            if (diff < 0)
             diff = 0;
            return (sbyte)diff;
        }
        /// <summary>
        /// Same positive-difference rule for INTEGER*2; the int subtraction cannot overflow, but
        /// results above 32767 wrap on the cast back to short.
        /// </summary>
        [QuabetoArgumentInfo("AA")]
        unsafe public static short i2_max(short* i1, short* i2)
        {
            int diff = *i1 - *i2;
            if (diff < 0)
             diff = 0;
            return (short)diff;
        }
        /// <summary>
        /// Positive difference for INTEGER*4; the subtraction itself is in int, so operands far
        /// apart follow C# unchecked wrapping.
        /// </summary>
        [QuabetoArgumentInfo("AA")]
        unsafe public static int i4_max(int* i1, int* i2)
        {
            int diff = *i1 - *i2;
            if (diff < 0)
              diff = 0;
            return diff;
        }
        /// <summary>
        /// Double-precision positive difference; as in r_max, a NaN difference falls into the zero
        /// case.
        /// </summary>
        [QuabetoArgumentInfo("AA")]
        unsafe public static double d_max(double* d1, double* d2)
        {
            double diff = *d1 - *d2;
            if (!(diff >= 0))
              diff = 0;
            return diff;
        }
        /// <summary>
        /// C# % truncates toward zero, so the result takes the sign of *i1: 7 % -3 is 1 and -7 % 3
        /// is -1. A zero *i2 throws DivideByZeroException.
        /// </summary>
        [QuabetoArgumentInfo("AA")]
        unsafe public static int i_mod(int* i1, int* i2)
        {
            return *i1 % *i2;
        }
        /// <summary>
        /// Float remainder with the sign of *r1, widened to double only after the float % is done;
        /// a zero divisor gives NaN rather than an exception.
        /// </summary>
        [QuabetoArgumentInfo("AA")]
        unsafe public static double r_mod(float* r1, float* r2)
        {
            return (double)(*r1 % *r2);
        }
        /// <summary>
        /// Fortran SIGN: the magnitude of *ia with the sign of *ib. The value is negated only when
        /// the two signs differ, so (-3, 5) gives 3 and (3, -5) gives -3; a zero *ib counts as
        /// non-negative. The negation is cast back to sbyte, so -128 stays -128.
        /// </summary>
        [QuabetoArgumentInfo("AA")]
        unsafe public static sbyte i1_sign(sbyte* ia, sbyte* ib)
        {
            sbyte value = *ia;
            if ((*ib < 0) != (value < 0))
              value = (sbyte)-value;
            return value;
        }
        /// <summary>
        /// Same rule for INTEGER*2; -32768 stays -32768 after the cast back.
        /// </summary>
        [QuabetoArgumentInfo("AA")]
        unsafe public static short i2_sign(short* ia, short* ib)
        {
            short value = *ia;
            if ((*ib < 0) != (value < 0))
              value = (short)-value;
            return value;
        }
        /// <summary>
        /// Same rule for INTEGER*4; negating int.MinValue wraps back to itself under unchecked
        /// arithmetic.
        /// </summary>
        [QuabetoArgumentInfo("AA")]
        unsafe public static int i4_sign(int* ia, int* ib)
        {
            int value = *ia;
            if ((*ib < 0) != (value < 0))
              value = -value;
            return value;
        }
        /// <summary>
        /// Real sign transfer; because both tests use &lt; 0, a negative zero in either argument
        /// counts as non-negative and is not flipped.
        /// </summary>
        [QuabetoArgumentInfo("AA")]
        unsafe public static double d_sign(double* d1, double* d2)
        {
            double value = *d1;
            if ((*d2 < 0) != (value < 0))
              value = -value;
            return value;
        }
        /// <summary>
        /// Single-precision version of d_sign, with the same handling of negative zero.
        /// </summary>
        [QuabetoArgumentInfo("AA")]
        unsafe public static float r_sign(float* d1, float* d2)
        {
            float value = *d1;
            if ((*d2 < 0) != (value < 0))
              value = -value;
            return value;
        }
        /// <summary>
        /// Natural logarithm computed in double and narrowed to float; zero gives negative infinity
        /// and a negative argument gives NaN, as Math.Log does.
        /// </summary>
        [QuabetoArgumentInfo("A")]
        unsafe public static float alog_(float *x)
        {
            return (float)Math.Log(*x);
        }

        /// <summary>
        /// Single-precision arctangent: the argument is widened, Math.Atan runs in double, and the
        /// result is narrowed back.
        /// </summary>
        [QuabetoArgumentInfo("A")]
        unsafe public static float Atan_(float *x)
        {
            return (float)Math.Atan((double)*x);
        }

        [QuabetoArgumentInfo("A")]
        unsafe public static float COS_(float *x)
        {
            return (float)Math.Cos(*x);
        }

        [QuabetoArgumentInfo("A")]
        unsafe public static double Datan_(double *x)
        {
            return Math.Atan(*(double *)x);
        }

        [QuabetoArgumentInfo("A")]
        unsafe public static double Dexp_(double *x)
        {
            return Math.Exp(((double)*x));
        }
        /// <summary>
        /// Natural logarithm of a double; DLOG_ below gives the base-2 value instead.
        /// </summary>
        [QuabetoArgumentInfo("A")]
        unsafe public static double DLOG__(double *x)
        {
            return Math.Log(*x);
        }
        /// <summary>
        /// Base-2 logarithm despite the name: the natural log is multiplied by 1.4426950408889634,
        /// which is 1/ln 2, so 8.0 gives 3.0.
        /// </summary>
        [QuabetoArgumentInfo("A")]
        unsafe public static double DLOG_(double* x)
        {
            return Math.Log(*x)*1.4426950408889634;
        }

        [QuabetoArgumentInfo("A")]
        unsafe public static double Dsin_(double *x)
        {
            return Math.Sin(*x);
        }

        [QuabetoArgumentInfo("A")]
        unsafe public static double Dcos_(double *x)
        {
            return Math.Cos((*x));
        }

        [QuabetoArgumentInfo("A")]
        unsafe public static double Dsqrt_(double *x)
        {
            return Math.Sqrt(*x);
        }

        [QuabetoArgumentInfo("A")]
        unsafe public static float EXP_(float *x)
        {
            return (float)Math.Exp((double)*x);
        }

        [QuabetoArgumentInfo("A")]
        unsafe public static float Sin_(float *x)
        {
            return (float)Math.Sin((double)*x);
        }

        [QuabetoArgumentInfo("A")]
        unsafe public static float SQRT_(float *x)
        {
            return (float)Math.Sqrt((double)*x);
        }
        /// <summary>
        /// Base-10 logarithm of a float argument, returned as float despite the d prefix; DLOG10__
        /// is the double version.
        /// </summary>
        [QuabetoArgumentInfo("A")]
        unsafe public static float dLOG10_(float *x)
        {
            return (float)Math.Log10((double)*x);
        }

        [QuabetoArgumentInfo("A")]
        unsafe public static double DLOG10__(double *x)
        {
            return Math.Log10((*x));
        }

        /// <summary>
        /// Float tangent computed in double; Dtan__ is the double version.
        /// </summary>
        [QuabetoArgumentInfo("A")]
        unsafe public static float Dtan_(float *x)
        {
            return (float)Math.Tan((double)*x);
        }
        /// <summary>
        /// Modulus of a single-precision complex: the squares are summed in float before the square
        /// root, so a component above about 1.8e19 makes the sum overflow to infinity.
        /// </summary>
        [QuabetoArgumentInfo("A")]
        unsafe public static float Cabs_(Complex8 *x)
        {//moduli
            float re = (*x).Real;
            return (float)Math.Sqrt(re * re + ((*x).Imaginary) * ((*x).Imaginary));
        }
        [QuabetoArgumentInfo("A")]
        unsafe public static double Dasin_(double *x)
        {
            return Math.Asin(*x);
        }
        [QuabetoArgumentInfo("A")]
        unsafe public static double Dacos_(double *x)
        {
            return Math.Acos(*x);
        }

        [QuabetoArgumentInfo("A")]
        unsafe public static double Dtan__(double *x)
        {
            return Math.Tan(*x);
        }

        [QuabetoArgumentInfo("A")]
        unsafe public static double Dsinh_(double *x)
        {
            return Math.Sinh(*x);
        }

        [QuabetoArgumentInfo("A")]
        unsafe public static double Dcosh_(double *x)
        {
            return Math.Cosh(*x);
        }

        [QuabetoArgumentInfo("A")]
        unsafe public static double Dtanh_(double *x)
        {
            return Math.Tanh(*x);
        }

        [QuabetoArgumentInfo("A")]
        unsafe public static float Asin_(float *x)
        {
            return (float)Math.Asin((double)*x);
        }

        [QuabetoArgumentInfo("A")]
        unsafe public static float Acos_(float *x)
        {
            return (float)Math.Acos((double)*x);
        }

        /// <summary>
        /// Float base-2 logarithm using the same 1/ln 2 factor as DLOG_, so 8 gives 3.
        /// </summary>
        [QuabetoArgumentInfo("A")]
        unsafe public static float ALOG2_(float *x)
        {
            return (float)(Math.Log((double)*x) * 1.4426950408889634);
        }

        [QuabetoArgumentInfo("A")]
        unsafe public static float Sinh_(float *x)
        {
            return (float)Math.Sinh((double)*x);
        }

        [QuabetoArgumentInfo("A")]
        unsafe public static float Cosh_(float *x)
        {
            return (float)Math.Cosh((double)*x);
        }

        [QuabetoArgumentInfo("A")]
        unsafe public static float Tanh_(float *x)
        {
            return (float)Math.Tanh((double)*x);
        }

        /// <summary>
        /// Two-argument arctangent of *x1 over *x2, using both signs to place the angle in (-pi,
        /// pi], narrowed to float.
        /// </summary>
        [QuabetoArgumentInfo("AA")]
        unsafe public static float Datan2_(float *x1, float *x2)
        {
            return (float)Math.Atan2((double)*x1,(double)*x2);
        }
        [QuabetoArgumentInfo("AA")]
        unsafe public static double Datan2__(double *x1, double *x2)
        {
            return Math.Atan2(*x1, *x2);
        }
        /// <summary>
        /// Double-precision modulus formed directly as sqrt(re*re + im*im), so components beyond
        /// about 1.3e154 overflow the sum.
        /// </summary>
        [QuabetoArgumentInfo("A")]
        unsafe public static double CDABS_(Complex16* x)
        {//moduli
            double re = (*x).Real;
            return Math.Sqrt(re * re + ((*x).Imaginary) * ((*x).Imaginary));
        }
        /// <summary>
        /// Truncation toward zero (Fortran AINT): Ceiling for negatives and Floor otherwise, so
        /// -2.7 gives -2.0 and 2.7 gives 2.0.
        /// </summary>
        [QuabetoArgumentInfo("A")]
        unsafe public static double double_(double *x)
        {
          double value = *x;
          return (value < 0) ? Math.Ceiling (value) : Math.Floor (value);
        }
        /// <summary>
        /// Float truncation toward zero, done in double and narrowed; -0.5 gives -0 and 3.99 gives
        /// 3.
        /// </summary>
        [QuabetoArgumentInfo("A")]
        unsafe public static float float_(float* a)
        {
            float value = *a;
            float whole = (float)((value < 0) ? Math.Ceiling((double)value) : Math.Floor((double)value));
            return whole;
        }

        /// <summary>
        /// Absolute value for INTEGER*1 computed in int; -128 becomes 128, and the cast back yields
        /// -128 again.
        /// </summary>
        [QuabetoArgumentInfo("A")]
        unsafe public static sbyte i1abs_(sbyte* i)
        {
            int value = *i;
            if (value < 0)
            {
                value = -value;
            }
            return (sbyte)value;
        }

        /// <summary>
        /// INTEGER*2 absolute value; -32768 comes back as -32768 for the same reason.
        /// </summary>
        [QuabetoArgumentInfo("A")]
        unsafe public static short i2abs_(short* i)
        {
            int value = *i;
            if (value < 0)
            {
                value = -value;
            }
            return (short)value;
        }

        /// <summary>
        /// INTEGER*4 absolute value; int.MinValue negates to itself.
        /// </summary>
        [QuabetoArgumentInfo("A")]
        unsafe public static int iabs_(int* i)
        {
            int value = *i;
            if (value < 0)
            {
                value = -value;
            }
            return value;
        }
        [QuabetoArgumentInfo("A")]
        unsafe public static double dabs_(double *d)
        {
            return Math.Abs(*d);
        }
        [QuabetoArgumentInfo("A")]
        unsafe public static float abs_(float* a)
        {
            return (float)Math.Abs((double)(*a));
        }

        /// <summary>
        /// Complex conjugate: a new value with the same real part and the imaginary part negated;
        /// the argument itself is left unchanged.
        /// </summary>
        [QuabetoArgumentInfo("A")]
        unsafe public static Complex8 RConst_Conjg_(Complex8* z)
        {
            Complex8 conj;
            conj.Imaginary = -(*z).Imaginary;
            conj.Real = (*z).Real;
            return conj;
        }

        [QuabetoArgumentInfo("A")]
        unsafe public static Complex16 RConst_DConjg_(Complex16* z)
        {
            Complex16 conj;
            conj.Imaginary = -(*z).Imaginary;
            conj.Real = (*z).Real;
            return conj;
        }

        /// <summary>
        /// Imaginary part of a double complex; RConst_Cimag_ does the same for the single-precision
        /// kind.
        /// </summary>
        [QuabetoArgumentInfo("A")]
        unsafe public static double RConst_Dimag_(Complex16* z)
        {
            return (*(Complex16 *)z).Imaginary;
        }

        [QuabetoArgumentInfo("A")]
        unsafe public static float RConst_Cimag_(Complex8* z)
        {
            return (*(Complex8 *)z).Imaginary;
        }
        /// <summary>
        /// Real remainder with the sign of *a, e.g. 7.5 % -2 is 1.5 and -7.5 % 2 is -1.5; a zero *b
        /// gives NaN.
        /// </summary>
        [QuabetoArgumentInfo("AA")]
        unsafe public static double DMOD_(double *a, double *b)
        {
            return (*a) % (*b);
        }

        [QuabetoArgumentInfo("AA")]
        unsafe public static float MOD_(float *a, float *b)
        {
            return (*a) % (*b);
        }

        /// <summary>
        /// Nearest integer as INTEGER*2, with halves rounded away from zero: 0.5 is added to a
        /// non-negative value or subtracted from a negative one, and the sum is truncated toward
        /// zero. Example: 2.5 gives 3, -2.5 gives -3, 2.4 gives 2. The -0.5 literal is a double, so
        /// the sum is formed in double precision.
        /// </summary>
        [QuabetoArgumentInfo("A")]
        unsafe public static short Nint_(float *r)
        {
            _eq1 result = default(_eq1);
            if (*r < 0)
            {
                double shifted = *r + (-0.5);
                // In this branch shifted is always below -0.5, so Ceiling is the arm taken; Floor
                // only matters for the other sign.
                double rounded = (shifted < 0)?Math.Ceiling(shifted):Math.Floor(shifted);
                result.tk = (short)rounded;
            }
            else
            {
                double shifted = *r + (0.5);
                // Here shifted is at least 0.5, so Floor is taken; 2.5 + 0.5 = 3.0 stays 3.
                double rounded = (shifted < 0)?Math.Ceiling(shifted):Math.Floor(shifted);
                result.tk = (short)rounded;
            }
            return result.tk;
        }
        /// <summary>
        /// Same round-half-away-from-zero steps, applied to a double argument.
        /// </summary>
        [QuabetoArgumentInfo("A")]
        unsafe public static short Dnint_(double *a)
        {
            _eq3 result = default(_eq3);
            if (*a < 0)
            {
                double shifted = *a + (-0.5);
                double rounded = (shifted < 0)?Math.Ceiling(shifted):Math.Floor(shifted);
                result.to = (short)rounded;
            }
            else
            {
                double shifted = *a + (0.5);
                double rounded = (shifted < 0)?Math.Ceiling(shifted):Math.Floor(shifted);
                result.to = (short)rounded;
            }
            return result.tn;
        }
        /// <summary>
        /// Round-half-away-from-zero of a float to INTEGER*4 with the sum in double, e.g. -7.5
        /// gives -8 and 7.49 gives 7.
        /// </summary>
        [QuabetoArgumentInfo("A")]
        unsafe public static int Nint4_(float *r)
        {
            _eq2 result = default(_eq2);
            if (*r < 0)
            {
                double shifted = *r + (-0.5);
                double rounded = (shifted < 0)?Math.Ceiling(shifted):Math.Floor(shifted);
                result.tm = (int)rounded;
            }
            else
            {
                double shifted = *r + (0.5);
                double rounded = (shifted < 0)?Math.Ceiling(shifted):Math.Floor(shifted);
                result.tm = (int)rounded;
            }
            return result.tm;
        }
        /// <summary>
        /// Double argument, INTEGER*4 result, same rounding steps.
        /// </summary>
        [QuabetoArgumentInfo("A")]
        unsafe public static int Dnint4_(double *a)
        {
            _eq4 result = default(_eq4);
            if (*a < 0)
            {
                double shifted = *a + (-0.5);
                double rounded = (shifted < 0)?Math.Ceiling(shifted):Math.Floor(shifted);
                result.tq = (int)rounded;
            }
            else
            {
                double shifted = *a + (0.5);
                double rounded = (shifted < 0)?Math.Ceiling(shifted):Math.Floor(shifted);
                result.tq = (int)rounded;
            }
            return result.tp;
        }

        /// <summary>
        /// Rounds to the nearest whole value but keeps it as a float; unlike Nint_, the 0.5f
        /// literal keeps the sum in float precision. Example: -1.5 gives -2.0.
        /// </summary>
        [QuabetoArgumentInfo("A")]
        unsafe public static float R_Nint_(float *r)
        {
            float rounded;
            if (*r < 0)
            {
                float shifted = *r + (-0.5f);
                rounded = (float)((shifted < 0)?Math.Ceiling(shifted):Math.Floor(shifted));
            }
            else
            {
                float shifted = *r + (0.5f);
                rounded = (float)((shifted < 0)?Math.Ceiling(shifted):Math.Floor(shifted));
            }
            return rounded;
        }

        /// <summary>
        /// Double version of R_Nint_ (ANINT): 2.5 gives 3.0 and -0.4 gives -0.0, since -0.9 is
        /// truncated by Ceiling.
        /// </summary>
        [QuabetoArgumentInfo("A")]
        unsafe public static double D_Nint_(double *d)
        {
            double rounded;
            if (*d < 0)
            {
                double shifted = *d + (-0.5);
                rounded = (shifted < 0)?Math.Ceiling(shifted):Math.Floor(shifted);
            }
            else
            {
                double shifted = *d + (0.5);
                rounded = (shifted < 0)?Math.Ceiling(shifted):Math.Floor(shifted);
            }
            return rounded;
        }
        /// <summary>
        /// Complex sine from sin(x + iy) = sin x cosh y + i cos x sinh y, evaluated in double and
        /// narrowed to float.
        /// </summary>
        [QuabetoArgumentInfo("A")]
        unsafe public static Complex8 Csin_(Complex8 *z)
        {
            float re = (*z).Real;
            float im = (*z).Imaginary;
            Complex8 sin;
            sin.Real = (float)(Math.Cosh(im) * Math.Sin(re));
            sin.Imaginary = (float)(Math.Sinh(im) * Math.Cos(re));
            return sin;
        }

        /// <summary>
        /// Double-precision complex sine with the same formula and no narrowing.
        /// </summary>
        [QuabetoArgumentInfo("A")]
        unsafe public static Complex16 Zsin_(Complex16 *z)
        {
            double re = (*z).Real;
            double im = (*z).Imaginary;
            Complex16 sin;
            sin.Real = Math.Cosh(im) * Math.Sin(re);
            sin.Imaginary = Math.Sinh(im) * Math.Cos(re);
            return sin;
        }

        /// <summary>
        /// Complex cosine from cos(x + iy) = cos x cosh y - i sin x sinh y, evaluated in double and
        /// narrowed to float.
        /// </summary>
        [QuabetoArgumentInfo("A")]
        unsafe public static Complex8 Ccos_(Complex8 *z)
        {
            float re = (*z).Real;
            float im = (*z).Imaginary;
            Complex8 cos;
            cos.Real = (float)(Math.Cosh(im) * Math.Cos(re));
            cos.Imaginary = (float)(-(Math.Sinh(im) * Math.Sin(re)));
            return cos;
        }

        /// <summary>
        /// Double-precision complex cosine with the same formula.
        /// </summary>
        [QuabetoArgumentInfo("A")]
        unsafe public static Complex16 Zcos_(Complex16 *z)
        {
            double re = (*z).Real;
            double im = (*z).Imaginary;
            Complex16 cos;
            cos.Real = Math.Cosh(im) * Math.Cos(re);
            cos.Imaginary = -(Math.Sinh(im) * Math.Sin(re));
            return cos;
        }

        /// <summary>
        /// Complex exponential e^x (cos y + i sin y): the modulus e^x is taken once and scales both
        /// parts. It is narrowed to float first, so a real part above about 88.7 gives infinity.
        /// </summary>
        [QuabetoArgumentInfo("A")]
        unsafe public static Complex8 Cexp_(Complex8 *z)
        {
            float modulus = (float)Math.Exp((*z).Real);
            float im = (*z).Imaginary;
            Complex8 exp;
            exp.Real = (float)(Math.Cos(im) * modulus);
            exp.Imaginary = (float)(Math.Sin(im) * modulus);
            return exp;
        }

        /// <summary>
        /// Double-precision complex exponential; the modulus stays in double, so the overflow point
        /// is near a real part of 709.
        /// </summary>
        [QuabetoArgumentInfo("A")]
        unsafe public static Complex16 Zexp_(Complex16 *z)
        {
            double modulus = Math.Exp((*z).Real);
            Complex16 exp;
            double im = (*z).Imaginary;
            exp.Imaginary = Math.Sin(im) * modulus;
            exp.Real = Math.Cos(im) * modulus;
            return exp;
        }
		/// <summary>
		/// Another name for SetCommonNamesFlag.
		/// </summary>
		[QuabetoArgumentInfo("")]
		unsafe public static void CMNAMR()
		{
            SetCommonNamesFlag();
		}
		/// <summary>
		/// Writes 1 as an int into the block at commonNamesFlag, which must already point at
		/// writable memory.
		/// </summary>
		[QuabetoArgumentInfo("")]
		unsafe public static void SetCommonNamesFlag()
		{
			*((int*)(commonNamesFlag)) = 1;
			return;
		}
		[QuabetoArgumentInfo("")]
		unsafe public static int NUMBER_OF_FTN95LIB_BUILD()
		{
            return RTLibrary.ftn95lib_build_version();
		}
		/// <summary>
		/// Allocates *n bytes from the HGlobal heap and returns the address as an INTEGER*4 in
		/// *addr, or -1 when the allocation fails or the address does not fit in 32 bits. Both
		/// failures run RTLibrary.CleanupSystemLock before storing -1; in the overflow case the
		/// block is freed first so it is not lost. The result is meant for ReturnMemory or
		/// ResizeMemory.
		/// </summary>
		[QuabetoArgumentInfo("AA")]
		unsafe public static void GetMemory(int* addr, int* n)
		{
			IntPtr memory;
            try
            {
            // *n goes straight to AllocHGlobal; a failed allocation throws and lands in the outer
            // catch.
            memory = System.Runtime.InteropServices.Marshal.AllocHGlobal((int)*n);
            try
            {
				*addr = checked((int)memory.ToInt64());   // Mono truncates ToInt32: an address past INTEGER*4 must fail
            }
			catch (Exception)
			{
                RTLibrary.CleanupSystemLock();
                System.Runtime.InteropServices.Marshal.FreeHGlobal(memory); // Added in case setting pointer to unmanaged memory failed
                *addr = -1;
			}
            } catch (Exception)
            {
                RTLibrary.CleanupSystemLock();
                *addr = -1;
            }
			return;
		}
		/// <summary>
		/// Frees a block by the 32-bit address that GetMemory or ResizeMemory stored; the integer
		/// is widened back to IntPtr, so only addresses that passed the checked conversion
		/// round-trip.
		/// </summary>
		[QuabetoArgumentInfo("A")]
		unsafe public static void ReturnMemory(int* addr)
		{
			System.Runtime.InteropServices.Marshal.FreeHGlobal((IntPtr)(*addr));
			return;
		}
		/// <summary>
		/// Resizes the block at *addr to *n bytes with ReAllocHGlobal and stores the new, possibly
		/// moved, address back in *addr. A failure cleans up the system lock and reports runtime
		/// error 30 instead of returning -1.
		/// </summary>
		[QuabetoArgumentInfo("AA")]
		unsafe public static void ResizeMemory(int* addr, int* n)
		{
            try
            {
			IntPtr memory = System.Runtime.InteropServices.Marshal.ReAllocHGlobal(new IntPtr(*addr), new IntPtr(*n));
			*addr = checked((int)memory.ToInt64());   // Mono truncates ToInt32: an address past INTEGER*4 must fail
            }
            catch (Exception)
            {
                RTLibrary.CleanupSystemLock();
                    RTLibrary.RuntimeError(30);
            }
			return;
		}

		/// <summary>
		/// Same allocation contract as GetMemory: *addr receives a 32-bit address or -1.
		/// </summary>
		[QuabetoArgumentInfo("AA")]
		unsafe public static void GetStorage(int* addr, int* n)
		{
			IntPtr memory;
            try
            {
            memory = System.Runtime.InteropServices.Marshal.AllocHGlobal((int)*n);
            try
            {
				*addr = checked((int)memory.ToInt64());   // Mono truncates ToInt32: an address past INTEGER*4 must fail
            }
            catch (Exception)
            {
                RTLibrary.CleanupSystemLock();
                System.Runtime.InteropServices.Marshal.FreeHGlobal(memory); // Added in case setting pointer to unmanaged memory failed
                *addr = -1;
            }
            } catch (Exception)
            {
                RTLibrary.CleanupSystemLock();
                *addr = -1;
            }
			return;
		}
		/// <summary>
		/// Counterpart of GetStorage, freeing by the stored 32-bit address.
		/// </summary>
		[QuabetoArgumentInfo("A")]
		unsafe public static void ReturnStorage(int* addr)
		{
			System.Runtime.InteropServices.Marshal.FreeHGlobal((IntPtr)(*addr));
			return;
		}
		/// <summary>
		/// Same resize contract as ResizeMemory, failing with runtime error 30.
		/// </summary>
		[QuabetoArgumentInfo("AA")]
		unsafe public static void ResizeStorage(int* addr, int* n)
		{
            try
            {
			IntPtr memory = System.Runtime.InteropServices.Marshal.ReAllocHGlobal(new IntPtr(*addr), new IntPtr(*n));
			*addr = checked((int)memory.ToInt64());   // Mono truncates ToInt32: an address past INTEGER*4 must fail
            } catch(Exception){
                RTLibrary.CleanupSystemLock();
                    RTLibrary.RuntimeError(30);
            }
			return;
		}
		/// <summary>
		/// Fortran INDEX: the 1-based position of the first occurrence of b in a, or 0 when b is
		/// longer than a or does not occur. Each start up to la - lb + 1 is tried: the first byte
		/// is checked, then bytes 2 to lb. Example: a = "HELLO" and b = "LL" tries starts 1 to 3
		/// and returns 3.
		/// </summary>
		[QuabetoArgumentInfo("AAxx")]
		unsafe public static int CharIndex(Character* a, Character* b, int _length_of_a_, int _length_of_b_)
		{
			_eq5 result = default(_eq5);
			int la = _length_of_a_;
			int lb = _length_of_b_;
			if (lb > la)
				goto notFound;
			// Last start at which b still fits inside a; with la = 5 and lb = 2 that is 4.
			int last = la - lb + 1;
			int i;
			for (i = 1; i <= last; i += 1)
			{
				if ((*((sbyte*)(((i) + (-1)) + ((sbyte*)a)))) != ((*((sbyte*)((sbyte*)b)))))
					goto nextStart;
				// A one-character pattern is already matched by the first-byte test.
				if (lb == 1)
				{
			result.ts = i;
				goto done;
				}
				int j;
				for (j = 2; j <= lb; j += 1)
				{
					// With k = i + j, a[k - 2] (0-based) lines up with b[j - 1]; for i = 3 and j =
					// 2 that compares a[3] with b[1].
					int k = j + i;
					if ((*((sbyte*)(((k) + (-2)) + ((sbyte*)a)))) != ((*((sbyte*)(((j) + (-1)) + ((sbyte*)b))))))
						goto nextStart;
				}
			result.ts = i;
				goto done;
nextStart:
				;
			}
notFound:
			result.ts = 0;
done:
			return result.ts;
		}
		/// <summary>
		/// Performs the same forward scan as CharIndex, with k and l as the start and inner
		/// indices.
		/// </summary>
		[QuabetoArgumentInfo("AAxx")]
		unsafe public static int CharIndex2(Character* a, Character* b, int _length_of_a_, int _length_of_b_)
		{
			_eq6 result = default(_eq6);
			int la = _length_of_a_;
			int lb = _length_of_b_;
			if (lb > la)
				goto notFound;
			int last = la - lb + 1;
			int k;
			for (k = 1; k <= last; k += 1)
			{
				if ((*((sbyte*)(((k) + (-1)) + ((sbyte*)a)))) != ((*((sbyte*)((sbyte*)b)))))
					goto nextStart;
				if (lb == 1)
				{
			result.tu = k;
				goto done;
				}
				int l;
				for (l = 2; l <= lb; l += 1)
				{
					int n = k + l;
					if ((*((sbyte*)(((n) + (-2)) + ((sbyte*)a)))) != ((*((sbyte*)(((l) + (-1)) + ((sbyte*)b))))))
						goto nextStart;
				}
			result.tu = k;
				goto done;
nextStart:
				;
			}
notFound:
			result.tu = 0;
done:
			return result.tt;
		}

		/// <summary>
		/// Returns the declared length passed with the string, not a trimmed length, so trailing
		/// blanks count (Fortran LEN).
		/// </summary>
		[QuabetoArgumentInfo("Ax")]
		unsafe public static int RTLIBRARYLEN(Character* c, int _length_of_c_)
		{
			int i = _length_of_c_;
			return i;
		}
		/// <summary>
		/// Fortran INDEX with BACK: the 1-based start of the first (back false) or last (back true)
		/// occurrence of b in a, or 0. The Logical3 is read as an int, zero meaning false. Example:
		/// a = "ABAB" and b = "AB" give 1 forward and 3 backward.
		/// </summary>
		[QuabetoArgumentInfo("AAAxx")]
		unsafe public static int SearchString(Character* a, Character* b, Logical3* back, int _length_of_a_, int _length_of_b_)
		{
			int la = _length_of_a_;
			int lb = _length_of_b_;
			int result;
			if (lb > la)
			{
				result = 0;
				goto done;
			}
			// An empty pattern matches at the first position going forward and just past the end
			// going backward, so la = 4 gives 1 or 5.
			if (lb == 0)
			{
				if (*((int *)(back))==(0))
				{
					result = 1;
					goto done;
				}
				else
				{
					result = la + 1;
					goto done;
				}
			}
			int i;
			int j;
			// A one-byte pattern is scanned byte by byte from the chosen end.
			if (lb == 1)
			{
				if (*((int *)(back))==(0))
				{
					i = la;
					j = 1;
					for (; i>=j; j += 1)
					{
						if ((*((sbyte*)(((j) + (-1)) + ((sbyte*)a)))) == ((*((sbyte*)((sbyte*)b)))))
						{
							result = j;
							goto done;
						}
					}
				}
				else
				{
					j = la;
					for (; 1 <= j; j += -1)
					{
						if ((*((sbyte*)(((j) + (-1)) + ((sbyte*)a)))) == ((*((sbyte*)((sbyte*)b)))))
						{
							result = j;
							goto done;
						}
					}
				}
			}
			else
			{
				int k;
				int l;
				int n;
				if (*((int *)(back))==(0))
				{
					// Starts run from 1 to la - lb + 1 so the whole pattern stays inside a.
					k = la - lb + 1;
					for (j = 1; k>=j; j += 1)
					{
						l = lb;
						for (n = 1; l>=n; n += 1)
						{
							// r = n + j makes a[r - 2] the byte under pattern byte n - 1 for start
							// j.
							int r = n + j;
							if ((*((sbyte*)(((r) + (-2)) + ((sbyte*)a)))) != ((*((sbyte*)(((n) + (-1)) + ((sbyte*)b))))))
								goto nextStart;
						}
						result = j;
						goto done;
nextStart:
						;
					}
				}
				else
				{
					// The backward search tries the rightmost possible start first, so the first
					// full match it meets is the last occurrence.
					for (j = la - lb + 1; 1 <= j; j += -1)
					{
						int s = lb;
						for (n = 1; s>=n; n += 1)
						{
							int x = n + j;
							if ((*((sbyte*)(((x) + (-2)) + ((sbyte*)a)))) != ((*((sbyte*)(((n) + (-1)) + ((sbyte*)b))))))
								goto nextStart;
						}
						result = j;
						goto done;
nextStart:
						;
					}
				}
			}
			// Reached only when no start matched in whichever loop ran.
			result = 0;
done:
			return result;
		}
		/// <summary>
		/// Only action 2 has an effect: it hands ShowQueryBuffer the first *blen bytes of buffer,
		/// with a negative length clamped to 0. Every call reports success through *ifail = 0.
		/// </summary>
		[QuabetoArgumentInfo("AAAAAx")]
		unsafe public static void h_it_query_(Character* buffer, short* bsize, short* blen, short* action, short* ifail, int _length_of_buffer_)
		{
			if (*action == 2)
			{
				int length = *blen;
				if (length < 0)
				  length = 0;
				ShowQueryBuffer(buffer, length);
			}
			*ifail = 0;
		}
		/// <summary>
		/// Passes the error number unchanged to RTLibrary.RuntimeError.
		/// </summary>
		[QuabetoArgumentInfo("A")]
		unsafe public static void ErrorOutputRoutine(int* inum)
		{
            RTLibrary.RuntimeError(*inum);
			return;
		}

		/// <summary>
		/// Fortran ISHFTC: rotates the low *k bits of *i by *j places, left for positive *j and
		/// right for negative, leaving bits above the field as they were. A negative size or a zero
		/// shift returns *i unchanged, and sizes above 64 act as 64. Example: i = 11 (1011), j = 1,
		/// k = 4 gives 7 (0111).
		/// </summary>
		[QuabetoArgumentInfo("AAA")]
		unsafe public static long CircularShift(long* i, long* j, int* k)
		{
			long result;
			if ((*k) < 0 || (*j) == 0)
			{
				result = *i;
			}
			else
			{
				// The shift is narrowed to int before use, so *j values outside the int range
				// wrap.
				int l = (int)(*j);
				int size = *k;
				if (size > 64)
				  size = 64;
				long n;
				// C# masks a long shift count to its low six bits, so 1L << 64 would be 1 and give
				// an empty mask; the full-width case is therefore set to all ones directly.
				if (size == 64)
					n = -1;
				else
					n = (1L << size) + (-1);
				// Complement of the field mask, used at the end to keep the bits outside the
				// field.
				long r = n ^ -1;
				long bits = (*i) & n;
				long wrapped;
				long shifted;
				if (l < 0)
				{
					// Right rotation: the field moves down by -l and the bits shifted out return
					// at the top, at position size + l. The unsigned shift keeps sign bits from
					// being pulled in.
					shifted = (long)((ulong)bits >> -l);
					wrapped = bits << size + l;
				}
				else
				{
					// Left rotation: the field moves up by l and its top l bits return at the
					// bottom through an unsigned shift by size - l. For bits = 1011 and l = 1 that
					// gives 10110 and 1.
					shifted = bits << l;
					wrapped = (long)((ulong)bits >> size - l);
				}
				// Masking with n drops bits pushed above the field, then the untouched high bits
				// of *i are merged back; in the example (1 | 22) & 15 = 7.
				result = ((wrapped | shifted) & n) | ((*i) & r);
			}
			return result;
		}
		/// <summary>
		/// The wrappers from here to ReadTabs forward their arguments to the matching upper-case
		/// routines; the Logical3 flag here is reinterpreted as an int pointer, zero meaning false.
		/// </summary>
		[QuabetoArgumentInfo("A")]
		unsafe public static void EnableReentrantIOFlag(Logical3* enabled)
		{
			ENABLE_REENTRANT_IO__((int*)enabled);
			return;
		}
		[QuabetoArgumentInfo("")]
		public static void MarkIOMemoryFree()
		{
			MARK_IO_MEMORY_AS_FREE__();
		}
		[QuabetoArgumentInfo("")]
		unsafe public static int LastIOError()
		{
			return GET_LAST_IO_ERROR__();
		}
		[QuabetoArgumentInfo("A")]
		unsafe public static void CurrentFortranUnit(short* i)
		{
			GET_CURRENT_FORTRAN_UNIT__(i);
			return;
		}
		[QuabetoArgumentInfo("AAAAA")]
		unsafe public static void CurrentFortranIO(short* iunit, int* recn, int* recl, short* status, int* nchs)
		{
			GET_CURRENT_FORTRAN_IO__(iunit, recn, recl, status, nchs);
			return;
		}
		[QuabetoArgumentInfo("")]
		unsafe public static int CurrentFortranIOLF()
		{
			return CURRENT_FORTRAN_IO_LF__();
		}
		[QuabetoArgumentInfo("")]
		unsafe public static int GetCurrentIOLF()
		{
			return GET_CURRENT_FORTRAN_IO_LF__();
		}
		[QuabetoArgumentInfo("AA")]
		unsafe public static void OpenUnitToWindow(short* lu, int* window)
		{
			OPEN_TO_WINDOW__(lu, window);
			return;
		}
		[QuabetoArgumentInfo("AA")]
		unsafe public static void OpenUnitToEditBox(int* lu, int* edit_info)
		{
			OPEN_TO_EDIT_BOX__(lu, edit_info);
			return;
		}
		[QuabetoArgumentInfo("A")]
		unsafe public static void OpenUnitToPrinter(int* lu)
		{
			OPEN_TO_PRINTER__(lu);
			return;
		}
		[QuabetoArgumentInfo("A")]
		unsafe public static void OpenUnitToHtmlPrinter(int* lu)
		{
			OPEN_TO_HTML_PRINTER__(lu);
			return;
		}
		[QuabetoArgumentInfo("")]
		public static void CloseAllUnitsNow()
		{
			CLOSE_ALL_FORTRAN_UNITS__();
		}
		[QuabetoArgumentInfo("A")]
		unsafe public static void ReadTabs(int* stream)
		{
			READ_TABS__(stream);
			return;
		}

		/// <summary>
		/// Allocates size bytes from the HGlobal heap and returns a raw pointer; size is cast to
		/// int, so values above int.MaxValue arrive negative. Blocks go back through __Delete or
		/// free, which use the same heap.
		/// </summary>
		[QuabetoArgumentInfo("A")]
		unsafe public static void *__New(uint size)
		{
			return RTLibrary.PtrFromIntPtr (System.Runtime.InteropServices.Marshal.AllocHGlobal ((int)size));
		}

		/// <summary>
		/// Releases a block obtained from __New, malloc or realloc.
		/// </summary>
		[QuabetoArgumentInfo("A")]
		unsafe public static void __Delete(void *ptr)
		{
			System.Runtime.InteropServices.Marshal.FreeHGlobal ((IntPtr)ptr);
		}
		/// <summary>
		/// Compares two NUL-terminated strings byte by byte as signed values and returns only -1, 0
		/// or 1, not the byte difference. The terminator test comes after the difference test, so a
		/// string that is a prefix of the other compares smaller at its NUL: "ab" against "abc"
		/// gives -1. Bytes 0x80 and above are negative as sbyte and sort before ASCII.
		/// </summary>
		[QuabetoArgumentInfo("AA")]
		unsafe public static int strcmp(sbyte *s1, sbyte *s2)
		{
            for (;;)
            {
                int n = *s1 - *s2;
                if (n < 0) return -1;
                if (n > 0) return  1;
                if (*s1 == 0) return 0;
                s1++;
                s2++;
            }
		}

		/// <summary>
		/// strcmp limited to maxlen bytes; a maxlen of 0 returns 0 without reading either string.
		/// </summary>
		[QuabetoArgumentInfo("AAA")]
		unsafe public static int strncmp(sbyte *s1, sbyte *s2, uint maxlen)
		{
            while (maxlen > 0)
            {
                int n = *s1 - *s2;
                if (n < 0) return -1;
                if (n > 0) return  1;
                if (*s1 == 0) return 0;
                --maxlen;
                ++s1;
                ++s2;
            }
            return(0);
		}
		/// <summary>
		/// Case-insensitive comparison, the same as strcmpl.
		/// </summary>
		[QuabetoArgumentInfo("AA")]
		unsafe public static int stricmp(sbyte *s1, sbyte *s2)
		{
			return (strcmpl(s1, s2));
		}
		[QuabetoArgumentInfo("AA")]
		unsafe public static int strcmpi(sbyte *s1, sbyte *s2)
		{
			return (strcmpl(s1, s2));
		}
		/// <summary>
		/// Compares after mapping each byte through __lcase_table, so "ABC" and "abc" give 0; the
		/// result is -1, 0 or 1 as in strcmp.
		/// </summary>
		[QuabetoArgumentInfo("AA")]
		unsafe public static int strcmpl(sbyte *s1, sbyte *s2)
		{
            for (;;)
            {
                int n = __lcase_table[*s1] - __lcase_table[*s2];
                if (n < 0) return -1;
                if (n > 0) return  1;
                if (*s1 == 0) return 0;
                s1++;
                s2++;
            }
		}
		/// <summary>
		/// Appends string2 at the terminator of string1 and returns string1; string1 needs room for
		/// both texts plus one terminator.
		/// </summary>
		[QuabetoArgumentInfo("AA")]
		unsafe public static sbyte* strcat(sbyte *string1,sbyte *string2)
		{
			sbyte *start;
			start = strend(string1);
			strcpy(start, string2);
			return (string1);
		}
		/// <summary>
		/// Appends at most maxlen bytes of string2 and always writes a terminator, so up to maxlen
		/// + 1 bytes are stored after the old end.
		/// </summary>
		[QuabetoArgumentInfo("AAA")]
		unsafe public static sbyte* strncat(sbyte *string1,sbyte *string2, uint maxlen)
		{
			sbyte *start;
			start = strend(string1);
			while (*string2 != 0 && maxlen > 0)
			{
				*start++ = *string2++;
				--maxlen;
			}
			*start = 0;
			return (string1);
		}
		/// <summary>
		/// index and rindex are alternative names for strchr and strrchr.
		/// </summary>
		[QuabetoArgumentInfo("AA")]
		unsafe public static sbyte *index(sbyte *s, int c)
		{
			return strchr(s, c);
		}
		[QuabetoArgumentInfo("AA")]
		unsafe public static void *rindex(sbyte *s, int c)
		{
			return strrchr(s, c);
		}
		/// <summary>
		/// Returns the last position holding ch, or null. The loop stops before the terminator, so
		/// a search for 0 returns null, and ch is compared with a signed byte, so values above 127
		/// never match.
		/// </summary>
		[QuabetoArgumentInfo("AA")]
		unsafe public static sbyte *strrchr(sbyte *@string, int ch)
		{
			sbyte *start = null;
			while (*@string != 0)
			{
				if (*@string == ch)
				start = @string;
				@string++;
			}
			return start;
		}
		/// <summary>
		/// Copies string2 including its terminator and returns the start of the destination.
		/// </summary>
		[QuabetoArgumentInfo("AA")]
			unsafe public static sbyte* strcpy(sbyte *string1, sbyte *string2)
		{
			sbyte *start;
			start = string1;
			while ((*start = *string2)!=0)
			{
				start++;
				string2++;
			}
			return string1;
		}
		/// <summary>
		/// Same copy as strcpy, but returns the address of the copied terminator so more text can
		/// be appended without scanning again.
		/// </summary>
		[QuabetoArgumentInfo("AA")]
		unsafe public static sbyte* stpcpy(sbyte *string1, sbyte *string2)
		{
			sbyte *start;
			start = string1;
			while ((*start = *string2)!=0)
			{
				start++;
				string2++;
			}
			return start;
		}
		/// <summary>
		/// Writes exactly maxlen bytes: the source up to maxlen, then zeros for the rest. The loop
		/// breaks after copying a terminator without counting it, so the padding rewrites that
		/// byte: "ab" with maxlen 5 gives a, b and three zeros. A source of maxlen bytes or more
		/// leaves no terminator.
		/// </summary>
		[QuabetoArgumentInfo("AAA")]
		unsafe public static sbyte* strncpy(sbyte *string1,sbyte* string2, uint maxlen)
		{
			sbyte *start;
			start = string1;
			while (maxlen > 0)
			{
				if ((*start = *string2) == 0)
				  break;
				start++;
				string2++;
				--maxlen;
			}
			while (maxlen > 0)
			{
				*start++ = 0;
				--maxlen;
			}
			return string1;
		}
		/// <summary>
		/// Counts the bytes before the terminator.
		/// </summary>
		[QuabetoArgumentInfo("A")]
		unsafe public static uint strlen(sbyte *@string)
		{
			int ctr = 0;
			while (*@string!=0)
			{
				ctr++;
				@string++;
			}
			return (uint)ctr;
		}

		/// <summary>
		/// Lower-cases in place through __lcase_table, indexed by the unsigned byte, and returns
		/// the same pointer.
		/// </summary>
		[QuabetoArgumentInfo("A")]
		unsafe public static sbyte *strlwr(sbyte *@string)
		{
			byte *cp;
			for (cp = (byte *)@string;*cp != 0;cp++)
			{
				*cp = __lcase_table[*cp];
			}
			return @string;
		}

		/// <summary>
		/// Upper-case counterpart, using __ucase_table.
		/// </summary>
		[QuabetoArgumentInfo("A")]
		unsafe public static sbyte *strupr(sbyte *@string)
		{
			byte *cp;
			for (cp = (byte *)@string;*cp != 0;cp++)
			{
				*cp = __ucase_table[*cp];
			}
			return @string;
		}

		/// <summary>
		/// Length of the leading run of s1 made only of bytes found in s2, e.g. "aab c" against
		/// "ab" gives 3.
		/// </summary>
		[QuabetoArgumentInfo("AA")]
		unsafe public static uint strspn(sbyte *s1, sbyte *s2)
		{
			uint result = 0;
			while (*s1 != 0 && strchr(s2, *s1) != null)
			{
				s1++;
				result++;
			}
			return result;
		}

		/// <summary>
		/// Duplicates a string into a malloc block of strlen + 1 bytes; the caller releases it with
		/// free.
		/// </summary>
		[QuabetoArgumentInfo("A")]
		unsafe public static sbyte* strdup(sbyte *@string)
		{
			sbyte *newbuf = (sbyte*)malloc(strlen(@string)+1);
			strcpy(newbuf,@string);
			return newbuf;
		}
		/// <summary>
		/// Pointer to the terminator, used by strcat and strncat as the point to append at.
		/// </summary>
		[QuabetoArgumentInfo("A")]
		unsafe public static sbyte* strend(sbyte *s1)
		{
			while (*s1 != 0)
				s1++;
			return s1;
		}
		/// <summary>
		/// ASCII-only upper case: only 'a' to 'z' change; every other byte, including those above
		/// 127, comes back as given.
		/// </summary>
		[QuabetoArgumentInfo("A")]
		unsafe public static sbyte toupper(sbyte c)
		{
			return (sbyte)(c >= 'a' && c <= 'z' ? c + ('A' - 'a') : c);
		}
		[QuabetoArgumentInfo("A")]
		unsafe public static sbyte tolower(sbyte c)
		{
			return (sbyte)(c >= 'A' && c <= 'Z' ? c + ('a' - 'A') : c);
		}

        /// <summary>
        /// C-style allocation on the HGlobal heap, the same heap as __New, so free and __Delete
        /// both release these blocks.
        /// </summary>
        [QuabetoArgumentInfo("A")]
        unsafe public static void *malloc(uint size)
        {
            return RTLibrary.PtrFromIntPtr (System.Runtime.InteropServices.Marshal.AllocHGlobal ((int)size));
        }

        [QuabetoArgumentInfo("A")]
        unsafe public static void free(void *ptr)
        {
            System.Runtime.InteropServices.Marshal.FreeHGlobal ((IntPtr)ptr);
        }

        /// <summary>
        /// Resizes through ReAllocHGlobal; the block may move, so only the returned pointer is
        /// valid afterwards.
        /// </summary>
        [QuabetoArgumentInfo("AA")]
        unsafe public static void *realloc(void *ptr, uint size)
        {
            return RTLibrary.PtrFromIntPtr (System.Runtime.InteropServices.Marshal.ReAllocHGlobal
                (new IntPtr(ptr), new IntPtr ((int)size)));
        }


        /// <summary>
        /// Lays out the number text in src at dest within minwidth columns: an optional leading
        /// sign, zeros up to precision digits, and blank or zero fill on the left or blank fill on
        /// the right. Example: "-42" with minwidth 6 and no flags gives "   -42"; "7" with
        /// precision 3 gives "007". The returned pointer marks the end of what was written.
        /// </summary>
        [QuabetoArgumentInfo("AAAAAAA")]
		unsafe public static sbyte *PadNumberField(sbyte *src, sbyte *dest, int minwidth, int leftjustify, int zero_pad, int explicit_sign,int precision)
		{
			// returns a pointer to the end of the whole string it's managed to print
			int datalen=( int) strlen(src);
			sbyte *at_data=src;
			// the next line adds the sign if it can
			if (explicit_sign!=0 && zero_pad!=0)
			{
				*dest++=*at_data++;
				// The sign has used a column, so data length and width both shrink; with zero_pad
				// the sign thus precedes the zero fill, e.g. "+42" in width 6 gives "+00042".
				--datalen;
				--minwidth;
			}
			// now calculate the amount of zero padding to insert
			int zeroes;
			if (datalen<precision)
			  zeroes=precision-datalen;
			else zeroes=0;
			int blanks;
			if ((zeroes+datalen)<minwidth)
			  blanks=-(zeroes+datalen)+minwidth;
			else blanks=0;
			// if we're not left justifying insert the padding
			if (leftjustify == 0)
			  if(blanks!=0)
			  {
				  sbyte blank;
				  if (zero_pad!=0) blank=(sbyte)'0';
				  else blank=(sbyte)' ';
				  // Right-justifying fill is written before any sign still left in the data.
				  for (; blanks-- != 0;)
					*dest++= blank;
			  }
			// next add the sign and make sure the pointer points to the next character
			// (and lower the data length by one)
			if (*at_data=='+'|| *at_data=='-' ||
				(explicit_sign!=0 && *at_data==' '))
			{
				*dest++=*at_data++;
				// A remaining '+', '-' or, with explicit_sign, blank is copied after the fill so
				// that precision zeros land between the sign and the digits.
				--datalen;
			}
			// now that we've dealt with the sign we insert the zero_padding 
			while (zeroes-->0)
			  *dest++=(sbyte)'0';
			// insert the text data we wish to print
			strcpy(dest,at_data);
			// strcpy also wrote a terminator; moving by datalen leaves dest on it, and trailing
			// blanks written next overwrite it, so callers use the returned end pointer after
			// left-justified output.
			dest+=datalen;
			// pad for left justification
			for (; blanks-- > 0;)
			  *dest++=(sbyte)' ';
			// maintain compatibility by returning the ending pointer
			return dest;
		}
		//this is a modified version of PadNumberField for fixed format REALS
		[QuabetoArgumentInfo("AAAAAA")]
		unsafe public static sbyte *PadTextField(sbyte *src, sbyte *dest, int minwidth, int leftjustify, int zero_pad,int fix_source_len)
		{
			// returns a pointer to the end of the whole string it's managed to print
			int datalen=( int) strlen(src);
            // Only the first fix_source_len bytes of the text are used, e.g. "3.14159" with
            // fix_source_len 4 becomes "3.14".
            if (datalen > fix_source_len)
              datalen = fix_source_len;
			sbyte *at_data=src;
			// now calculate the amount of padding to insert
			int blanks; 
			// Fill is computed from the clipped length; in the example with minwidth 6 that is 2
			// columns, giving "  3.14" when right-justified.
			if (datalen<minwidth)
			  blanks=minwidth-datalen;
			else blanks=0;
			// if we're not left justifying insert the padding
			if (leftjustify == 0)
			  if(blanks!=0)
			  {
				  sbyte blank;
				  if (zero_pad!=0) blank=(sbyte)'0';
				  else blank=(sbyte)' ';
				  for (; blanks-- != 0;)
					*dest++= blank;
			  }
			// insert the text data we wish to print
			strncpy(dest,at_data,(uint)datalen);
			// strncpy with exactly datalen bytes copies no terminator, so the output is delimited
			// only by the returned pointer.
			dest+=datalen;
			// pad for left justification
			for (; blanks-- > 0;)
			  *dest++=(sbyte)' ';
			// maintain compatibility by returning the ending pointer
			return dest;
		}
		/// <summary>
		/// Inserts the sign into the string if there is a sign, if not use ' ' instead
		/// </summary>
		/// <param name="dest">ptr to the character to insert the sign at</param>
		/// <param name="width">number of characters in precision, precisioni and zero padding</param>
		/// <param name="leftjustify">is set to left justify</param>
		/// <param name="sign_given">Is a sign given in the variable</param>
		/// <returns>returns a pointer to src + whatever is written(i.e. the original pointer + the number written</returns>
		[QuabetoArgumentInfo("AAAA")]
		unsafe public static sbyte* PadSignField(sbyte* dest, int width, int leftjustify,
			int sign_given)
		{
			// returns a pointer to the end of the whole string it's managed to print

			// this is the harder bit,if its a leftjustify we have to put the sign before
			// all the output,if the width is zero we just print the sign,else
			// just print the blanks.
			if (width != 0)
			{
				// Only '+' is ever written as the sign. Left-justified output puts it first and
				// spends one column of the width on it, so width 3 gives "+  ".
				if (leftjustify != 0 && sign_given != 0)
				{
					*dest++ = (sbyte)'+';
					sign_given = 0;
					--width;
				}
				while (width-- != 0)
				{
					*dest++ = (sbyte)' ';
				}
				// Right-justified output turns the last blank into the sign, so width 3 gives "
				// +".
				if (sign_given != 0)
				  dest[-1] = (sbyte)'+';
			}
			else
			{
				if (sign_given != 0)
				{
					*dest++ = (sbyte)'+';
				}
			}
            *dest = (sbyte)'\0';
			return dest;
		}

		/// <summary>
		/// Wraps the managed argument array in a __varargs record with na = 0, formats through
		/// FormatPrintf, and frees the record before returning FormatPrintf's result.
		/// </summary>
		[QuabetoArgumentInfo("AAA")]
		unsafe public static int sprintf(sbyte *buffer, sbyte *format, object[] a)
		{
			__varargs *va = (__varargs *)__New(12);
			va->na = 0;
			va->args = a;
			int ret_sprintf = FormatPrintf(buffer,format,va);
			__Delete(va);
			return ret_sprintf;
		}

		/// <summary>
		/// Hands an existing __varargs record straight to FormatPrintf.
		/// </summary>
		[QuabetoArgumentInfo("AAA")]
		unsafe public static int vsprintf(sbyte *s, sbyte *format, __varargs * args)
		{
			return FormatPrintf (s, format, args);
		}

		/// <summary>
		/// Returns the stream in slot x, or null for a free slot; an index outside all_fs throws.
		/// </summary>
		[QuabetoArgumentInfo("A")]
		public static FileStream GetFileStream(int x)
		{
			return all_fs[x];
		}


		/// <summary>
		/// Stores f in the lowest free slot of all_fs and returns its index, which fopen keeps as
		/// the descriptor. When every slot is taken the scan runs off the array and throws
		/// IndexOutOfRangeException.
		/// </summary>
		[QuabetoArgumentInfo("A")]
		public static int OpenFileSlot(FileStream f)
		{
			int k = 0;
			for (; all_fs[k] != null; k++)
			{
			}

			all_fs[k] = f;
			return k;
		}

		/// <summary>
		/// Frees the slot so OpenFileSlot can reuse the index; the caller closes the stream itself.
		/// </summary>
		[QuabetoArgumentInfo("A")]
		public static void CloseFileSlot(int k)
		{
			all_fs[k] = null;
		}

		[QuabetoArgumentInfo("A")]
		public static FileStream FindFileStream(int k)
		{
			return all_fs[k];
		}

		/// <summary>
		/// Opens a file for C-style access. The mode is read left to right: r, w and a pick the
		/// FileMode and FileAccess and set the read (1) and write (2) flags; + widens access to
		/// read and write; b and t set or clear the binary flag (8). The stream goes into an all_fs
		/// slot whose index becomes fp-&gt;fd. If opening fails, the record's magic is cleared, the
		/// record is freed and null is returned.
		/// </summary>
		[QuabetoArgumentInfo("AA")]
		unsafe public static _file *fopen(sbyte* filename, sbyte* mode)
		{
			_file *fp = NewFile();
			// Binary, read, write and the flag value 4 are cleared before parsing; fclose leaves
			// the stream open when flag 4 is set.
			fp->__flag &= ~8;
			fp->__flag &= ~1;
			fp->__flag &= ~2;
			fp->__flag &= ~4;
			FileMode fm = new FileMode();
			FileAccess fa = new FileAccess();
			// With no r, w or a in the mode string the file is opened for reading.
			fm = FileMode.Open;
			fa = FileAccess.Read;
			for (; *mode != 0; mode++)
			{
				switch ((char)*mode)
				{
					case 'r': //read
						fm = FileMode.Open;
						fa = FileAccess.Read;
						fp->__flag |= 1;
						fp->__flag &= ~2;
						break;
					case 'w': //write
						fm = FileMode.Create;
						fa = FileAccess.Write;
						fp->__flag &= ~1;
						fp->__flag |= 2;
						break;
					case '+': //update
						// r+ ends as Open with ReadWrite and w+ as Create with ReadWrite, while a+
						// stays Append with Write only.
						if (fm != FileMode.Open && fm != FileMode.Append)
							fm = FileMode.Create;
						fa = fm == FileMode.Append ? FileAccess.Write : FileAccess.ReadWrite;   // .NET appends write-only
						fp->__flag |= 1;
						fp->__flag |= 2;
						break;
					case 'a': //append
						fm = FileMode.Append;
						fa = FileAccess.Write;
						fp->__flag &= ~1;
						fp->__flag |= 2;
						break;
					case 't':
						fp->__flag &= ~8;
						break;
					case 'b':
						fp->__flag |= 8;
						break;
				}
			}

			try
			{
				// The name is converted from the byte string; a missing file under r, a locked
				// file or a full slot table all throw here and lead to the null return.
				fp->fd = OpenFileSlot(new FileStream(new string(filename), fm, fa));
			} 
			catch(Exception)
			{
				fp->__magic = 0;
				__Delete(fp);
				fp = null;
			}
			return fp;
		}

		/// <summary>
		/// Closes a C-style file. The record must carry the fixed magic value, or runtime error 343
		/// is raised. Unless flag 4 is set, the FileStream is closed and its slot freed; an
		/// exception there makes the result 1. The magic is then cleared and the record freed.
		/// </summary>
		[QuabetoArgumentInfo("A")]
		unsafe public static int fclose(_file *f)
		{
			int retcode = 0;

			if (f == null || f->__magic != 1179208774)
			{
				RTLibrary.RuntimeError(343);
			}

			if ((f->__flag & 4)==0)
			{
				try
				{
					FileStream fsi = FindFileStream(f->fd);
					fsi.Close();
					CloseFileSlot(f->fd);
				}
				catch(Exception) 
				{
					retcode = 1;
				}
			}
			f->__magic = 0;
			__Delete (f);
			return retcode;
		}

		/// <summary>
		/// Returns the error flag, value 16 (bit 4) of __flag, after the same magic check as
		/// fclose.
		/// </summary>
		[QuabetoArgumentInfo("A")]
		unsafe public static int ferror(_file *stream)
		{
			if (stream == null || stream->__magic != 1179208774)
			{
				RTLibrary.RuntimeError(343);
			}

			return (stream->__flag >> 4) & 0x1;
		}

		/// <summary>
		/// Clears only the error flag; the end-of-file flag (value 32) is left as it is.
		/// </summary>
		[QuabetoArgumentInfo("A")]
		unsafe public static void clearerr(_file *stream)
		{
			if (stream == null || stream->__magic != 1179208774)
			{
				RTLibrary.RuntimeError(343);
			}
			stream->__flag &= ~16;
		}

		/// <summary>
		/// Returns the end-of-file flag, value 32 (bit 5) of __flag.
		/// </summary>
		[QuabetoArgumentInfo("A")]
		unsafe public static int feof(_file *stream)
		{
			if (stream == null || stream->__magic != 1179208774)
			{
				RTLibrary.RuntimeError(343);
			}

			return (stream->__flag >> 5) & 0x1;
		}

		/// <summary>
		/// Pushing a character back is not supported: every call raises runtime error 369 and then
		/// returns 0.
		/// </summary>
		[QuabetoArgumentInfo("AA")]
		unsafe public static int ungetc(int c, _file *stream) 
		{
			RTLibrary.RuntimeError (369);
			return 0;
		}
		/// <summary>
		/// Writes the string without its terminator; the result is 0 when fwrite reports a nonzero
		/// count and the error flag is clear, and -1 otherwise.
		/// </summary>
		[QuabetoArgumentInfo("AA")]
		unsafe public static int fputs(sbyte *s, _file *fp)
		{
			return fwrite (s, 1, strlen (s), fp) != 0 ? (ferror(fp) == 0 ? 0 : -1) : -1;
		}
		/// <summary>
		/// Writes the string and then a newline to *stdout; the result is -1 if the newline fails,
		/// otherwise fputs's result.
		/// </summary>
		[QuabetoArgumentInfo("A")]
		unsafe public static int puts(sbyte *s)
		{
			int i,j;
			sbyte nl = (sbyte)'\n';
			i = fputs (s, *stdout);
			j = fwrite (&nl, 1, 1, *stdout) != 0 ? 0 : -1;
			return (j >= 0 ? i : -1);
		}
		/* Convert the floating point value to a string and put it in the
	   buffer d. Use no more than prec significant digits. */
		[QuabetoArgumentInfo("AAAAA")]
		unsafe public static void __gcvt(double value, sbyte *d, int prec,
		  int upper_e, int width)
		{
			/* Get an idea of how many decimal places the value will need.  Then
		   use the f or e format as appropriate. */
			double val = value;
			// Written as !(val >= 0) so NaN is negated unchanged and later falls into the -300
			// case, which sends it to __ecvt.
			if (!(val >= 0))
			  val = -val;
			float e10;
			// e10 is the decimal exponent floor(log10(|value|)), with 0 for zero and clamps at
			// -300 and 300 for tiny values and infinities. Example: 12345 gives 4 and 0.001 gives
			// -3.
			if (val == 0)
				e10 = 0;
			else if (!(val >= 1e-300d))
				e10 = -300;
			else if (!(val <= 1e300d))
				e10 = 300;
			else
				e10 = (float)Math.Floor(log10(Math.Abs(value)));

			short pt = 0;
			// E format is used below an exponent of -4 or when prec is not above the exponent:
			// 12345 with prec 4 goes to __ecvt and with prec 6 to __fcvt; 0.001 goes to __fcvt and
			// 0.00001 to __ecvt.
			if (e10 < -4 || !((double) prec > (double) e10))
			{
				__ecvt(value, d, prec, 0, upper_e);
			}
			else
			{
				__fcvt(value, d, prec, 0, width,pt);
			}
		}

		[QuabetoArgumentInfo("A")]
		public static double log10(double d)
		{
			return (Math.Log10(d));
		}
		/// <summary>
		/// Writes value in the given radix as upper-case digits with a terminator and returns str.
		/// Base 10 formats the ulong; other bases go through Convert.ToString on the same bits as a
		/// long, which accepts 2, 8, 10 and 16 and throws for any other base. Example: 255 in base
		/// 16 gives "FF".
		/// </summary>
		[QuabetoArgumentInfo("AAA")]
		unsafe public static sbyte *u64toa(ulong value, sbyte *str, int radix)
		{
			sbyte *start = str;
			string s = radix == 10 ? value.ToString() : System.Convert.ToString((long)value,radix);
				s = s.ToUpper();
				int l = s.Length;
				for (int i = 0; i < l; i++)
				{
					*str++ = (sbyte)s[i];
				}
				*str = 0;
			return (start);

		}
		/// <summary>
		/// Only base 10 gets a minus sign: the value is negated and printed after '-'.
		/// long.MinValue negates to itself, and its cast to ulong is 2^63, so its digits still come
		/// out right. Other bases print the two's-complement bits, e.g. -1 in base 16 gives sixteen
		/// F digits.
		/// </summary>
		[QuabetoArgumentInfo("AAA")]
		unsafe public static sbyte *i64toa(long value, sbyte *str, int radix)
		{
			sbyte *start = str;
			if (value < 0 && radix == 10)
			{
				*str = (sbyte)'-';
				str++;
				value = -value;
			}
			u64toa((ulong)value, str, radix);
			return (start);
		}

		/// <summary>
		/// Base 10 widens to long so values above int.MaxValue print as positive, e.g. 4294967295;
		/// other bases reinterpret the bits as int, so the same value in base 16 gives "FFFFFFFF".
		/// </summary>
		[QuabetoArgumentInfo("AAA")]
		unsafe public static sbyte *utoa(uint value, sbyte *str, int radix)
		{
			sbyte *start = str;
			string s;
			if (radix == 10)
			{
				long value1 = value;
				s = System.Convert.ToString(value1,radix);
			}
			else
			{
				s = System.Convert.ToString((int)value ,radix);
			}
			s = s.ToUpper();
			int l = s.Length;
			for (int i = 0; i < l; i++)
			{
				*str++ = (sbyte)s[i];
			}
			*str = 0;
			return (start);
		}

		/// <summary>
		/// atoi and atol both parse base 10 through strtol without an end pointer and return the
		/// same 32-bit result.
		/// </summary>
		[QuabetoArgumentInfo("A")]
		unsafe public static int atoi(sbyte *nptr)
		{
			return strtol (nptr, (sbyte **)null, 10);
		}

		[QuabetoArgumentInfo("A")]
		unsafe public static int atol(sbyte *nptr)
		{
			return strtol (nptr, (sbyte **)null, 10);
		}

		/// <summary>
		/// Parses through strtod without reporting where parsing stopped.
		/// </summary>
		[QuabetoArgumentInfo("A")]
		unsafe public static double atof(sbyte *nptr)
		{
            return strtod(nptr,(sbyte **)null);
		}
		[QuabetoArgumentInfo("A")]
		unsafe public static void EnableReentrantIO(int enabled)
		{
			IOReEntrant = enabled;
		}

		/// <summary>
		/// Pops the current IO record: the previous record becomes IO, the popped record's format
		/// buffer and the record itself are freed, __InIOStatement is restored from the new top,
		/// and totalIOcount drops by one. IO and IO-&gt;previousIO must both be non-null, which is
		/// why the end routines test previousIO first.
		/// </summary>
		[QuabetoArgumentInfo("")]
		unsafe public static void PopIOState()
		{
			IO_type *tmp = IO;
			IO = IO->previousIO;
			sbyte *oldformat = tmp->format;
			__Delete (oldformat);
			tmp->format = null;
			__Delete (tmp);
			tmp = null;
			__InIOStatement = IO->inIOStatement;
			totalIOcount--;
		}

		/// <summary>
		/// Ends use of a temporary IO record: if one was saved, the saved record becomes current
		/// again and the slot is cleared; otherwise the current record, if any, is just marked as
		/// no longer in a statement.
		/// </summary>
		[QuabetoArgumentInfo("")]
		unsafe public static void RestoreSavedIO()
		{
			UseTempIO = 0;
			if (savedIO == null)
			{
				if (IO != null)
					IO->inIOStatement = 0;
			}
			else
			{
				IO = savedIO;
				savedIO = null;
			}
		}

		/// <summary>
		/// Runs once every specifier of a statement is stored; BeginIO calls it on the code flagged
		/// as last. It checks the collected settings (IO errors 433, 214 and 60), chooses the unit
		/// handle and dispatches by IO-&gt;action. Action codes as the _Ini wrappers set them: 1/2
		/// sequential formatted read/write, 3 ENDFILE, 4 REWIND, 5 BACKSPACE, 6 OPEN, 7 CLOSE, 8
		/// INQUIRE, 9/10 sequential unformatted, 11/12 direct formatted, 13/14 direct unformatted,
		/// 15/16 namelist read/write.
		/// </summary>
		[QuabetoArgumentInfo("")]
		unsafe public static void DO_ERROR_CHECK()
		{
			// With the int at offset 1676 set, any enclosing IO record on the stack that holds the
			// same int at offset 16 as the current one raises IO error 433.
			if (*(int *)((byte *)(IO) + 1676) != 0)
			{
				for (IO_type *other = IO->previousIO; other != null; other = other->previousIO)
				{
					if (*(int *)((byte *)(other) + 16) == *(int *)((byte *)(IO) + 16))
						IO_Clean_Up(433);
				}
			}
			// With neither offset 1676 nor offset 492 set, offset 16 becomes -1 and the
			// statement's unit is whatever FindUnit returns for -1.
			if (*(int *)((byte *)(IO) + 1676) == 0 && *(int *)((byte *)(IO) + 492) == 0)
			{
				*(int *)((byte *)(IO) + 16) = -1;
				IO->current_unit = FindUnit(unit, -1);
			}
			// The flag at offset 1680 is accepted only for actions up to 2; any higher action
			// raises error 214.
			if (*(int *)((byte *)(IO) + 1680) != 0 && IO->action > 2)
				IO_Clean_Up(214);
			// A negative value at offset 16 with offset 1676 set raises error 60 except for
			// INQUIRE (action 8). Otherwise an open unit is used; external transfers (actions up
			// to 2, or 9 and above) without one fall back to PreconnectedUnit, and everything else
			// gets a null handle.
			if (*(int *)((byte *)(IO) + 1676) != 0 && *(int *)((byte *)(IO) + 16) < 0)
			{
				if (IO->action != 8)
					IO_Clean_Up(60);
			}
			else if (IO->current_unit != null)
				IO->unit_file_handle = IO->current_unit;
			else if (IO->internal_file == 0 && (IO->action <= 2 || IO->action >= 9))
				IO->unit_file_handle = PreconnectedUnit(IO->unit_number);
			else
				IO->unit_file_handle = null;

			// the OPEN, CLOSE and INQUIRE specifiers, their addresses whole (IO_type's initialOptions)
			InitialOptions *o = &IO->initialOptions;
			// Formatted transfers (1, 2, 11, 12) start through RSF1__ with the advance specifier,
			// and unformatted ones through RSU1__ (9, 10) or RDU1__ (13, 14); the other actions do
			// all their work in their own calls.
			switch (IO->action)
			{
				case 1:
				case 2:
				case 11:
				case 12:
					RSF1__(IO->initialOptions.advanceAd, IO->initialOptions.advanceIn, IO->initialOptions.advanceLen);
					break;
				case 3:
					IO_endfile();
					break;
				case 4:
					IO_rewind();
					break;
				case 5:
					IO_backspace();
					break;
				case 6:
					// IO_open receives every OPEN specifier from initialOptions as the Ad, In and
					// Len fields that earlier SetSpecifier calls filled.
					IO_open(o->recLen, o->accessAd, o->accessIn, o->blankAd,
						o->blankIn, o->formAd, o->formIn, o->statusAd,
						o->statusIn, o->treenameAd, o->treenameIn, o->filetypeAd,
						o->filetypeIn, o->devAd, o->devIn, o->shareAd,
						o->shareIn, o->positionAd, o->positionIn, o->actionAd,
						o->actionIn, o->delimAd, o->delimIn, o->padAd,
						o->padIn, o->accessLen, o->blankLen, o->formLen,
						o->statusLen, o->treenameLen, o->filetypeLen, o->shareLen,
						o->positionLen, o->actionLen, o->delimLen, o->padLen);
					break;
				case 7:
					IO_close(o->statusAd, o->statusIn, o->renameAd, o->renameIn,
						o->statusLen, o->renameLen);
					break;
				case 8:
					IO_inquire(o->unitIn, o->numberIn, o->numberAd, o->accessAd,
						o->blankAd, o->existAd, o->treenameAd, o->directAd,
						o->formAd, o->formattedAd, o->unformattedAd, o->nameAd,
						o->sequentialAd, o->nameIn, o->namedAd, o->openedAd,
						o->reclType, o->reclAd, o->nextrecType, o->nextrecAd,
						o->funitAd, o->transparentAd, o->shareAd, o->positionAd,
						o->actionAd, o->delimAd, o->padAd, o->readwriteAd,
						o->readeqlAd, o->writeeqlAd, o->accessLen, o->blankLen,
						o->treenameLen, o->directLen, o->formLen, o->formattedLen,
						o->unformattedLen, o->nameLen, o->sequentialLen, o->transparentLen,
						o->shareLen, o->positionLen, o->actionLen, o->delimLen,
						o->padLen, o->readwriteLen, o->readeqlLen, o->writeeqlLen);
					break;
				case 9:
				case 10:
					RSU1__();
					break;
				case 13:
				case 14:
					RDU1__();
					break;
				case 15:
					RNML__();
					break;
				case 16:
					WNML__();
					break;
			}
		}

		/// <summary>
		/// Gives a new IO record a buffer of DEFAULT_IO_BUFFER_SIZE and marks it with
		/// mem_not_used_yet = 1; MarkIOMemoryAsFree clears that mark on the current record.
		/// </summary>
		[QuabetoArgumentInfo("A")]
		unsafe public static void InitIOBuffer(IO_type *io)
		{
			AllocateIOBuffer(io, DEFAULT_IO_BUFFER_SIZE, 0);
			io->mem_not_used_yet = 1;
		}

		[QuabetoArgumentInfo("")]
		unsafe public static void MarkIOMemoryAsFree()
		{
			IO->mem_not_used_yet = 0;
		}

		/// <summary>
		/// Reads the current record, so IO must be non-null; the result is 1 only when neither
		/// lf_specs nor ra_lf_set is set.
		/// </summary>
		[QuabetoArgumentInfo("")]
		unsafe public static int GetCurrentFortranIOLF()
		{
			int mylf;
			if ((IO->lf_specs == 0) && (IO->ra_lf_set == 0))
				mylf = 0;
			else
			  mylf = 1;

			return mylf ^ 1;		// the reverse of mylf as true returns 0
		}

		/// <summary>
		/// Opens unit *lu onto a window: static IO is set up on first use, any unit already holding
		/// that number is closed and freed, and a new buffered unit is pushed onto the list with
		/// fixed settings and the window value stored at offset 32. The list change runs under
		/// criticalSection.
		/// </summary>
		[QuabetoArgumentInfo("AA")]
		unsafe public static void OpenToWindow(short *lu, int *window)
		{
			if (STATIC_IO_INITIALISED == 0)
			  InitStaticIO();
			Monitor.Enter(criticalSection);

			// Freeing first keeps the list from holding two units with one number, since
			// unit_main_find_remove stops at the first match.
			unit_main_free_unit_number(unit, *lu);
			Unit *temp = unit_main_make_insert(unit, *lu, 1);
			*(int *)((byte *)(temp) + 48) = 1;
			*(int *)((byte *)(temp) + 52) = 1;
			*(int *)((byte *)(temp) + 80) = 1;
			*(int *)((byte *)(temp) + 76) = 1;
			*(int *)((byte *)(temp) + 136) = 0;
			*(int *)((byte *)(temp) + 40) = 2;
			*(int *)((byte *)(temp) + 32) = *window;
			Monitor.Exit(criticalSection);
		}

		[QuabetoArgumentInfo("A")]
		unsafe public static void SPEW_OUT_TABS(int width)
		{
			// If the row-0 IOTABLES entry for the current action is nonzero, the column advances
			// by the smaller of IO->pad and width.
			if (*(short *)(IOTABLES + IO->action * 2) != 0)
				IO->col = ((IO->pad < width)?IO->pad:width) + IO->col;
		}


		// designed to close all the files
		[QuabetoArgumentInfo("")]
		unsafe public static void CloseAllFortranUnits()
		{
			// Without static IO setup there is no unit list to free.
			if (STATIC_IO_INITIALISED != 0)
			  FreeAllUnits(unit);
		}


		[QuabetoArgumentInfo("")]
		public static int GetLastIOError()
		{
			return last_io_error_num;
		}

		/// <summary>
		/// Both overloads report through RaiseIOError; the second also passes a routine name and
		/// sets the last argument to 1.
		/// </summary>
		[QuabetoArgumentInfo("A")]
		unsafe public static void IO_Clean_Up(int ierr)
		{
			 RaiseIOError(ierr, null, 0);
		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void IO_Clean_Up(int ierr, sbyte *srname)
		{
			 RaiseIOError(ierr, srname, 1);
		}
		/// <summary>
		/// InitIOBuffer reads this value, so a change applies to records set up afterwards.
		/// </summary>
		[QuabetoArgumentInfo("A")]
		public static void __SetMaximumIOBufferSize(int size)
		{
			// Only sizes of 32768 or greater are accepted
			if (size>32767) DEFAULT_IO_BUFFER_SIZE=size;			
		}
        /// <summary>
        /// Entry for each specifier of an I/O statement. code packs the specifier number in bits
        /// 0-7 and its type in bits 8-11; bit 29 turns on errorSpecifierFlag, and bit 31 marks the
        /// last specifier, after which DO_ERROR_CHECK runs the statement. Example: 0x80000216
        /// stores specifier 22 of type 2 and then runs the statement. stringlength is -1 for
        /// non-character values.
        /// </summary>
        [QuabetoArgumentInfo("AAAA")]
        unsafe public static void BeginIO(uint code, void *value,
						 int stringlength, int action)
        {
            // Static I/O setup runs lazily on the first statement, before the lock is taken.
            if (STATIC_IO_INITIALISED == 0)
                InitStaticIO();
            Monitor.Enter(criticalSection);
            // An IOLibraryException from storing or dispatching is caught and dropped, and the
            // finally releases criticalSection, so a failed specifier returns normally to the
            // compiled code.
            try
            {
                // A new record is started when there is none or when the previous statement is
                // finished (its last specifier set recursive_io); clearing the flag makes the
                // following specifiers add to this record.
                if(IO == null ||
                  IO->recursive_io != 0)
                {
                    StartIOStatement (action);
                    IO->recursive_io = 0;
                }
                int fcode = (int)(code & 0xff);
                int typecode = (int)((code >> 8) & 0xf);

                if((code & 0x20000000) != 0)
                    errorSpecifierFlag = 1;

                SetSpecifier(fcode, typecode, (sbyte *)value,stringlength);

                // With the error flag on, specifier numbers 11 and 59 also store specifier 5, 57
                // stores 4, and 58 stores 50, each with type 2 and the value 1.
                if(errorSpecifierFlag != 0)
                {
                    int errorFlag = 1;
                    if(fcode == 11)
                        SetSpecifier(5, 2, errorFlag, -1);
                    if(fcode == 59)
                        SetSpecifier(5, 2, errorFlag, -1);
                    else if(fcode == 57)
                        SetSpecifier(4, 2, errorFlag, -1);
                    else if(fcode == 58)
                        SetSpecifier(50, 2, errorFlag, -1);
                }
                // recursive_io is set before the dispatch, so the next BeginIO starts a new record
                // even if DO_ERROR_CHECK ends in an error.
                if((code & 0x80000000) != 0)
                {
                    IO->recursive_io = 1;
                    DO_ERROR_CHECK ();
                }
            }
            catch(IOLibraryException)
            {

            }
            finally
            {
                Monitor.Exit(criticalSection);
            }
        }

        [QuabetoArgumentInfo("")]
		unsafe public static void CloseAllUnits()
		{
			 CloseAllFortranUnits();
		}
		/// <summary>
		/// The upper-case names from here to CLOSE_ALL_FORTRAN_UNITS__ forward to the routines
		/// above without changing their arguments.
		/// </summary>
		[QuabetoArgumentInfo("A")]
		unsafe public static void ENABLE_REENTRANT_IO__(int *enable)
		{
			EnableReentrantIO(*enable);
		}

		[QuabetoArgumentInfo("")]
		public static void MARK_IO_MEMORY_AS_FREE__()
		{
			MarkIOMemoryAsFree();
		}

		[QuabetoArgumentInfo("")]
		public static int GET_LAST_IO_ERROR__()
		{
			return GetLastIOError();
		}
		[QuabetoArgumentInfo("")]
		public static int CURRENT_FORTRAN_IO_LF__()
		{
			return GetCurrentFortranIOLF();
		}
		[QuabetoArgumentInfo("")]
		public static int GET_CURRENT_FORTRAN_IO_LF__()
		{
			return GetCurrentFortranIOLF();
		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void OPEN_TO_WINDOW__(short* lu, int*window)
		{
			OpenToWindow(lu, window);
		}

		[QuabetoArgumentInfo("")]
		public static void CLOSE_ALL_FORTRAN_UNITS__()
		{
			CloseAllFortranUnits();
		}
        /// <summary>
        /// OPENW__, OPENRW__ and OPENR__ differ only in the two constants they pass to
        /// OpenFileHandle along with the name and its length.
        /// </summary>
        [QuabetoArgumentInfo("AAAA")]
        unsafe public static void OPENW__(sbyte *fname, ref short fhandle, ref short error_code, int filenamelength)
        {
            OpenFileHandle(fname, filenamelength, ref fhandle, ref error_code, 65, 1);
        }
        [QuabetoArgumentInfo("AAAA")]
        unsafe public static void OPENRW__(sbyte *fname, ref short fhandle, ref short error_code, int filenamelength)
        {
            OpenFileHandle(fname, filenamelength, ref fhandle, ref error_code, 34, 0);
        }
        [QuabetoArgumentInfo("AAAA")]
        unsafe public static void OPENR__(sbyte *fname, ref short fhandle, ref short error_code, int filenamelength)
        {
            OpenFileHandle(fname, filenamelength, ref fhandle, ref error_code, 32, 0);
        }
        /// <summary>
        /// CLOSEF__ and CLOSEFD__ differ only in the last argument to CloseFileHandle, 0 or 1.
        /// </summary>
        [QuabetoArgumentInfo("AA")]
        public static void CLOSEF__(ref short fhandle, ref short error_code)
        {
            CloseFileHandle(ref fhandle, ref error_code, 0);
        }
        [QuabetoArgumentInfo("AA")]
        public static void CLOSEFD__(ref short fhandle, ref short error_code)
        {
            CloseFileHandle(ref fhandle, ref error_code, 1);
        }

		/// <summary>
		/// Each OPEN specifier reaches BeginIO with action 6; the C variant passes a character
		/// length and the other -1.
		/// </summary>
		[QuabetoArgumentInfo("AA")]
		unsafe public static void _Open(int code, void *value)
		{
			BeginIO((uint)code, value, -1, 6);
			return;
		}
		[QuabetoArgumentInfo("AAA")]
		unsafe public static void _OpenC(int code, void *value, int stringlength)
		{
			BeginIO((uint)code, value, stringlength, 6);
			return;
		}

		/// <summary>
		/// CLOSE specifiers use action 7.
		/// </summary>
		[QuabetoArgumentInfo("AA")]
		unsafe public static void _Close(int code, void *value)
		{
			BeginIO((uint)code, value, -1, 7);
			return;
		}
		[QuabetoArgumentInfo("AAA")]
		unsafe public static void _CloseC(int code, void *value, int stringlength)
		{
			BeginIO((uint)code, value, stringlength, 7);
			return;
		}

		/// <summary>
		/// INQUIRE specifiers use action 8.
		/// </summary>
		[QuabetoArgumentInfo("AA")]
		unsafe public static void _Inquire(int code, void *value)
		{
			BeginIO((uint)code, value, -1, 8);
			return;
		}

		[QuabetoArgumentInfo("AAA")]
		unsafe public static void _InquireC(int code, void *value,int stringlength)
		{
			BeginIO((uint)code, value, stringlength, 8);
			return;
		}

		/// <summary>
		/// BACKSPACE, REWIND and ENDFILE use actions 5, 4 and 3, and none of them takes a character
		/// variant.
		/// </summary>
		[QuabetoArgumentInfo("AA")]
		unsafe public static void _BackSpace(int code, void *value)
		{
			BeginIO((uint)code, value, -1, 5);
			return;
		}
		[QuabetoArgumentInfo("AA")]
		unsafe public static void _Rewind(int code, void* value)
		{
			BeginIO((uint)code, value, -1, 4);
			return;
		}
		[QuabetoArgumentInfo("AA")]
		unsafe public static void _EndFile(int code, void *value)
		{
			BeginIO((uint)code, value, -1, 3);
			return;
		}

//sequential write
		[QuabetoArgumentInfo("AA")]
		unsafe public static void _IniWrSeqFrm(int code, int *value)
		{
			// Specifiers of a sequential formatted WRITE use action 2.
			BeginIO((uint)code, value, -1, 2);
			return;
		}
		[QuabetoArgumentInfo("AAA")]
		unsafe public static void _IniWrSeqFrmC(int code, sbyte *value, int stringlength)
		{
			BeginIO((uint)code, value, stringlength, 2);
			return;
		}

		/// <summary>
		/// Finishes a formatted statement through WSF2__ under the lock; like the transfer calls it
		/// returns at once while skipIOAction is set, without taking the lock.
		/// </summary>
		[QuabetoArgumentInfo("")]
		public static void _EndWrSeqFrm()
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
			 WSF2__();
			}
			catch (IOLibraryException)
			{

			}
			finally
			{
				Monitor.Exit(criticalSection);
			}
		}


		/// <summary>
		/// Each data item of a statement arrives through a typed call like this one; character
		/// items pass their length as ch_len and go to CH__WSF.
		/// </summary>
		[QuabetoArgumentInfo("AAA")]
		unsafe public static void _WrSeqFrmCH(void *ch, int *array_length, int ch_len)
		{
			if (skipIOAction != 0)
				return;

			Monitor.Enter(criticalSection);
			try
			{
				CH__WSF((SByte *)ch, array_length, ch_len);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}
		}

		/// <summary>
		/// Integer items set IO-&gt;vartype to their byte size (1, 2, 4 or 8) before I_WSF_main,
		/// which receives only the pointer and the element count.
		/// </summary>
		[QuabetoArgumentInfo("AA")]
		unsafe public static void _WrSeqFrmI1(void *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				IO->vartype = 1;
				I_WSF_main((SByte *)variable, *array_length);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}
		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _WrSeqFrmI2(short *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				IO->vartype = 2;
				I_WSF_main((SByte *)variable, *array_length);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}
		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _WrSeqFrmI4(int *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				IO->vartype = 4;
				I_WSF_main((SByte *)variable, *array_length);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}
		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _WrSeqFrmI8(void *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				IO->vartype = 8;
				I_WSF_main((SByte *)variable, *array_length);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}
		}
		
		/// <summary>
		/// Logical items use the same vartype sizes and go to L_WSF_main.
		/// </summary>
		[QuabetoArgumentInfo("AA")]
		unsafe public static void _WrSeqFrmL1(void *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				IO->vartype = 1;
				L_WSF_main((SByte *)variable, *array_length);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}

		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _WrSeqFrmL2(short *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				IO->vartype = 2;
				L_WSF_main((SByte *)variable, *array_length);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}

		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _WrSeqFrmL4(int *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				IO->vartype = 4;
				L_WSF_main((SByte *)variable, *array_length);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}

		}

		/// <summary>
		/// Complex items call a routine per kind instead of setting vartype: C8__WSF, CD__WSF and
		/// CX__WSF.
		/// </summary>
		[QuabetoArgumentInfo("AA")]
		unsafe public static void _WrSeqFrmC8(void *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				C8__WSF((complex *)variable, array_length);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}

		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _WrSeqFrmCD(void *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				CD__WSF((double_complex *)variable, array_length);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}


		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _WrSeqFrmCX(void *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				CX__WSF((long_double_complex *)variable, array_length);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}
		}

		/// <summary>
		/// Real items set vartype 4, 8 or 10 and go to R_WSF_main.
		/// </summary>
		[QuabetoArgumentInfo("AA")]
		unsafe public static void _WrSeqFrmR4(float *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				IO->vartype = 4;
				R_WSF_main((SByte *)variable, *array_length);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}
		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _WrSeqFrmD8(double *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				IO->vartype = 8;
				R_WSF_main((SByte *)variable, *array_length);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}

		}

		/// <summary>
		/// The widest real kind uses vartype 10 and is passed as a double pointer.
		/// </summary>
		[QuabetoArgumentInfo("AA")]
		unsafe public static void _WrSeqFrmRX(double *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				IO->vartype = 10;
				R_WSF_main((SByte *)variable, *array_length);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}
		}

// Direct Formatted Write
		[QuabetoArgumentInfo("AA")]
		unsafe public static void _IniWrDirFrm(int code, int *value)
		{
			// Direct formatted WRITE uses action 12; its item calls match the sequential ones.
			BeginIO((uint)code, value, -1, 12);
			return;
		}
		[QuabetoArgumentInfo("AAA")]
		unsafe public static void _IniWrDirFrmC(int code, sbyte *value,int stringlength)
		{
			BeginIO((uint)code, value, stringlength, 12);
			return;
		}

		/// <summary>
		/// Ends through WSF2__, the same routine as sequential formatted output.
		/// </summary>
		[QuabetoArgumentInfo("")]
		public static void _EndWrDirFrm()
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
			 WSF2__();
			}
			catch (IOLibraryException)
			{

			}
			finally
			{
				Monitor.Exit(criticalSection);
			}
		}

		[QuabetoArgumentInfo("AAA")]
		unsafe public static void _WrDirFrmCH(void *ch, int *array_length, int ch_len)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				CH__WSF((SByte *)ch, array_length, ch_len);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}
		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _WrDirFrmI1(void *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				IO->vartype = 1;
				I_WSF_main((SByte *)variable, *array_length);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}
		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _WrDirFrmI2(short *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				IO->vartype = 2;
				I_WSF_main((SByte *)variable, *array_length);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}
		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _WrDirFrmI4(int *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				IO->vartype = 4;
				I_WSF_main((SByte *)variable, *array_length);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}
		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _WrDirFrmI8(void *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				IO->vartype = 8;
				I_WSF_main((SByte *)variable, *array_length);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}

		}
		
		[QuabetoArgumentInfo("AA")]
		unsafe public static void _WrDirFrmL1(void *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				IO->vartype = 1;
				L_WSF_main((SByte *)variable, *array_length);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}


		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _WrDirFrmL2(short *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				IO->vartype = 2;
				L_WSF_main((SByte *)variable, *array_length);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}


		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _WrDirFrmL4(int *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				IO->vartype = 4;
				L_WSF_main((SByte *)variable, *array_length);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}


		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _WrDirFrmC8(void *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				C8__WSF((complex *)variable, array_length);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}


		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _WrDirFrmCD(void *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				CD__WSF((double_complex *)variable, array_length);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}
		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _WrDirFrmCX(void *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				CX__WSF((long_double_complex *)variable, array_length);
			}
			catch (IOLibraryException)
			{

			}
			finally
			{
				Monitor.Exit(criticalSection);
			}
		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _WrDirFrmR4(float *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				IO->vartype = 4;
				R_WSF_main((SByte *)variable, *array_length);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}

		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _WrDirFrmD8(double *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				IO->vartype = 8;
				R_WSF_main((SByte *)variable, *array_length);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}


		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _WrDirFrmRX(double *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				IO->vartype = 10;
				R_WSF_main((SByte *)variable, *array_length);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}


		}

// Sequential Unformatted Write
		[QuabetoArgumentInfo("AA")]
		unsafe public static void _IniWrSeqUnf(int code, int *value)
		{
			// Sequential unformatted WRITE uses action 10.
			BeginIO((uint)code, value, -1, 10);
			return;
		}
		[QuabetoArgumentInfo("AAA")]
		unsafe public static void _IniWrSeqUnfC(int code, sbyte *value, int stringlength)
		{
			BeginIO((uint)code, value, stringlength, 10);
			return;
		}

		/// <summary>
		/// Ends through WSU2__.
		/// </summary>
		[QuabetoArgumentInfo("")]
		public static void _EndWrSeqUnf()
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
			 WSU2__();
			}
			catch (IOLibraryException)
			{

			}
			finally
			{
				Monitor.Exit(criticalSection);
			}
		}


		/// <summary>
		/// Unformatted items all go to XSUX__ with a size code: 1 for characters, with ch_len
		/// giving their length, otherwise the element width, e.g. 4 for INTEGER*4 and REAL*4, 16
		/// for double complex and 20 for the widest complex kind.
		/// </summary>
		[QuabetoArgumentInfo("AAA")]
		unsafe public static void _WrSeqUnfCH(void *ch, int *array_length, int ch_len)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				short size = 1 /*char*/;
				XSUX__((SByte *)ch, array_length, ref size, ch_len);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}
		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _WrSeqUnfI1(void *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				// Output of INTEGER*1 passes size -1, while the matching read entry points pass 1.
				short size = -1 /*byte*/;
				XSUX__((SByte *)variable, array_length, ref size, 0);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}

		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _WrSeqUnfI2(short *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				short size = 2 /*word*/;
				XSUX__((SByte *)variable, array_length, ref size, 0);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}

		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _WrSeqUnfI4(int *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				short size = 4 /*int*/;
				XSUX__((SByte *)variable, array_length, ref size, 0);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}

		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _WrSeqUnfI8(void *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				short size = 8 /*long int*/;
				XSUX__((SByte *)variable, array_length, ref size, 0);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}


		}

		
		[QuabetoArgumentInfo("AA")]
		unsafe public static void _WrSeqUnfL1(void *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				short size = 1 /*logical*/;
				XSUX__((SByte *)variable, array_length, ref size, 0);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}

		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _WrSeqUnfL2(short *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				short size = 2 /*logical2*/;
				XSUX__((SByte *)variable, array_length, ref size, 0);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}

		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _WrSeqUnfL4(int *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				short size = 4 /*logical4*/;
				XSUX__((SByte *)variable, array_length, ref size, 0);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}

		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _WrSeqUnfC8(void *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				short size = 8 /*complex*/;
				XSUX__((SByte *)variable, array_length, ref size, 0);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}

		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _WrSeqUnfCD(void *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
			 short size = 16 /*double complex*/;
			 XSUX__((SByte *)variable, array_length, ref size, 0);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}


		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _WrSeqUnfCX(void *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				short size = 20 /*long double complex*/;
				XSUX__((SByte *)variable, array_length, ref size, 0);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}
		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _WrSeqUnfR4(float *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				short size = 4/*float*/;
				XSUX__((SByte *)variable, array_length, ref size, 0);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}

		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _WrSeqUnfD8(double *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				short size = 8/*double*/;
				XSUX__((SByte *)variable, array_length, ref size, 0);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}

		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _WrSeqUnfRX(double *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				short size = 10/*long double*/;
				XSUX__((SByte *)variable, array_length, ref size, 0);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}
		}

// Direct Unformatted Write
		[QuabetoArgumentInfo("AA")]
		unsafe public static void _IniWrDirUnf(int code, int *value)
		{
			// Direct unformatted WRITE uses action 14.
			BeginIO((uint)code, value, -1, 14);
			return;
		}
		[QuabetoArgumentInfo("AAA")]
		unsafe public static void _IniWrDirUnfC(int code, sbyte *value, int stringlength)
		{
			BeginIO((uint)code, value, stringlength, 14);
			return;
		}

		/// <summary>
		/// Ends through WDU2__.
		/// </summary>
		[QuabetoArgumentInfo("")]
		public static void _EndWrDirUnf()
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
			 WDU2__();
			}
			catch (IOLibraryException)
			{

			}
			finally
			{
				Monitor.Exit(criticalSection);
			}
		}

		[QuabetoArgumentInfo("AAA")]
		unsafe public static void _WrDirUnfCH(void *ch, int *array_length, int ch_len)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				short size = 1/*char*/;
				XSUX__((SByte *)ch,
					array_length, ref size, ch_len);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}
		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _WrDirUnfI1(void *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				short size = -1/*byte*/;
				XSUX__((SByte *)variable,
					array_length, ref size, 0);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}

		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _WrDirUnfI2(short *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				short size = 2/*word*/;
				XSUX__((SByte *)variable,
					array_length, ref size, 0);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}

		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _WrDirUnfI4(int *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				short size = 4 /*int*/;
				XSUX__((SByte *)variable,
					array_length, ref size, 0);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}

		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _WrDirUnfI8(void *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				short size = 8/*longint*/;
				XSUX__((SByte *)variable,
					array_length, ref size, 0);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}
		}
		
		[QuabetoArgumentInfo("AA")]
		unsafe public static void _WrDirUnfL1(void *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				short size = 1/*logical*/;
				XSUX__((SByte *)variable,
					array_length, ref size, 0);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}

		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _WrDirUnfL2(short *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				short size = 2/*logical2*/;
				XSUX__((SByte *)variable,
					array_length, ref size, 0);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}

		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _WrDirUnfL4(int *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				short size = 4/*logical4*/;
				XSUX__((SByte *)variable,
					array_length, ref size, 0);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}

		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _WrDirUnfC8(void *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				short size = 8/*complex*/;
				XSUX__((SByte *)variable,
					array_length, ref size, 0);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}

		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _WrDirUnfCD(void *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
			 short size = 16/*double complex*/;
			 XSUX__((SByte *)variable, array_length, ref size, 0);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}


		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _WrDirUnfCX(void *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				short size = 20/*long double complex*/;
				XSUX__((SByte *)variable, array_length, ref size, 0);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}
		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _WrDirUnfR4(float *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				short size = 4/*float*/;
				XSUX__((SByte *)variable,
					array_length, ref size, 0);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}

		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _WrDirUnfD8(double *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				short size = 8/*double*/;
				XSUX__((SByte *)variable,
					array_length, ref size, 0);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}
		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _WrDirUnfRX(double *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				short size = 10/*long double*/;
				XSUX__((SByte *)variable,
					array_length, ref size, 0);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}
		}

// Sequential Formatted Read
		[QuabetoArgumentInfo("AA")]
		unsafe public static void _IniRdSeqFrm(int code, int *value)
		{
			// Sequential formatted READ uses action 1.
			BeginIO((uint)code, value, -1, 1);
			return;
		}
		[QuabetoArgumentInfo("AAA")]
		unsafe public static void _IniRdSeqFrmC(int code, sbyte *value, int stringlength)
		{
			BeginIO((uint)code, value, stringlength, 1);
			return;
		}

		/// <summary>
		/// Formatted reads end through WSF2__, the same routine as formatted writes.
		/// </summary>
		[QuabetoArgumentInfo("")]
		public static void _EndRdSeqFrm()
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
			 WSF2__();
			}
			catch (IOLibraryException)
			{

			}
			finally
			{
				Monitor.Exit(criticalSection);
			}
		}


		/// <summary>
		/// Character items are read through CH__RSF with their length in ch_len.
		/// </summary>
		[QuabetoArgumentInfo("AAA")]
		unsafe public static void _RdSeqFrmCH(void *ch, int *array_length, int ch_len)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				CH__RSF((SByte *)ch, array_length, ch_len);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}
		}

		/// <summary>
		/// Integer items set vartype to their byte size and go to I_RSF_main, as the write side
		/// does with I_WSF_main.
		/// </summary>
		[QuabetoArgumentInfo("AA")]
		unsafe public static void _RdSeqFrmI1(void *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				IO->vartype = 1;
				I_RSF_main((SByte *)variable, *array_length);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}
		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _RdSeqFrmI2(short *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				IO->vartype = 2;
				I_RSF_main((SByte *)variable, *array_length);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}
		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _RdSeqFrmI4(int *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				IO->vartype = 4;
				I_RSF_main((SByte *)variable, *array_length);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}
		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _RdSeqFrmI8(void *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				IO->vartype = 8;
				I_RSF_main((SByte *)variable, *array_length);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}

		}
		
		[QuabetoArgumentInfo("AA")]
		unsafe public static void _RdSeqFrmL1(void *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				IO->vartype = 1;
				L_RSF_main((SByte *)variable, *array_length);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}


		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _RdSeqFrmL2(short *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				IO->vartype = 2;
				L_RSF_main((SByte *)variable, *array_length);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}


		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _RdSeqFrmL4(int *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				IO->vartype = 4;
				L_RSF_main((SByte *)variable, *array_length);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}


		}

		/// <summary>
		/// Complex items are read by per-kind routines C8__RSF, CD__RSF and CX__RSF without setting
		/// vartype.
		/// </summary>
		[QuabetoArgumentInfo("AA")]
		unsafe public static void _RdSeqFrmC8(void *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				C8__RSF((complex *)variable, array_length);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}


		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _RdSeqFrmCD(void *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				CD__RSF((double_complex *)variable, array_length); 
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}
		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _RdSeqFrmCX(void *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				CX__RSF((long_double_complex *)variable, array_length);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}
		}

		/// <summary>
		/// Real items set vartype 4, 8 or 10 and go to R_RSF_main.
		/// </summary>
		[QuabetoArgumentInfo("AA")]
		unsafe public static void _RdSeqFrmR4(float *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				IO->vartype = 4;
				R_RSF_main((SByte *)variable, *array_length); 
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}

		}
 
		[QuabetoArgumentInfo("AA")]
		unsafe public static void _RdSeqFrmD8(double *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				IO->vartype = 8;
				R_RSF_main((SByte *)variable, *array_length);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}


		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _RdSeqFrmRX(double *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				IO->vartype = 10;
				R_RSF_main((SByte *)variable, *array_length);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}

		}

// Direct Formatted Read
		[QuabetoArgumentInfo("AA")]
		unsafe public static void _IniRdDirFrm(int code, int *value)
		{
			// Direct formatted READ uses action 11.
			BeginIO((uint)code, value, -1, 11);
			return;
		}
		[QuabetoArgumentInfo("AAA")]
		unsafe public static void _IniRdDirFrmC(int code, sbyte *value, int stringlength)
		{
			BeginIO((uint)code, value, stringlength, 11);
			return;
		}

		[QuabetoArgumentInfo("")]
		public static void _EndRdDirFrm()
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
			 WSF2__();
			}
			catch (IOLibraryException)
			{

			}
			finally
			{
				Monitor.Exit(criticalSection);
			}
		}


		[QuabetoArgumentInfo("AAA")]
		unsafe public static void _RdDirFrmCH(void *ch, int *array_length, int ch_len)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				CH__RSF((SByte *)ch,
					array_length, ch_len);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}
		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _RdDirFrmI1(void *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				IO->vartype = 1;
				I_RSF_main((SByte *)variable,
					*array_length);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}
		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _RdDirFrmI2(short *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				IO->vartype = 2;
				I_RSF_main((SByte *)variable,
					*array_length);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}
		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _RdDirFrmI4(int *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				IO->vartype = 4;
				I_RSF_main((SByte *)variable,
					*array_length);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}
		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _RdDirFrmI8(void *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				IO->vartype = 8;
				I_RSF_main((SByte *)variable,
					*array_length);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}

		}
		
		[QuabetoArgumentInfo("AA")]
		unsafe public static void _RdDirFrmL1(void *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				IO->vartype = 1;
				L_RSF_main((SByte *)variable,
					*array_length);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}


		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _RdDirFrmL2(short *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				IO->vartype = 2;
				L_RSF_main((SByte *)variable,
					*array_length);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}


		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _RdDirFrmL4(int *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				IO->vartype = 4;
				L_RSF_main((SByte *)variable,
					*array_length);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}


		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _RdDirFrmC8(void *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				C8__RSF((complex *)variable,
					array_length);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}


		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _RdDirFrmCD(void *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				CD__RSF((double_complex *)variable,
					array_length);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}

		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _RdDirFrmCX(void *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				CX__RSF((long_double_complex *)variable, array_length);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}
		}
 
		[QuabetoArgumentInfo("AA")]
		unsafe public static void _RdDirFrmR4(float *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				IO->vartype = 4;
				R_RSF_main((SByte *)variable,
					*array_length);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}

		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _RdDirFrmD8(double *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				IO->vartype = 8;
				R_RSF_main((SByte *)variable,
					*array_length);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}


		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _RdDirFrmRX(double *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				IO->vartype = 10;
				R_RSF_main((SByte *)variable,
					*array_length);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}


		}

// Sequential Unformatted Read

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _IniRdSeqUnf(int code, int *value)
		{
			// Sequential unformatted READ uses action 9.
			BeginIO((uint)code, value, -1, 9);
			return;
		}
		[QuabetoArgumentInfo("AAA")]
		unsafe public static void _IniRdSeqUnfC(int code, sbyte *value, int stringlength)
		{
			BeginIO((uint)code, value, stringlength, 9);
			return;
		}

		/// <summary>
		/// Ends by clearing inIOStatement on the current record and, for a nested statement,
		/// popping back to the enclosing record with PopIOState; END_RU__ does the same steps.
		/// </summary>
		[QuabetoArgumentInfo("")]
		unsafe public static void _EndRdSeqUnf()
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				IO->inIOStatement = 0;
				if (IO->previousIO != null)
				  PopIOState();
			
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}
		}

		[QuabetoArgumentInfo("AAA")]
		unsafe public static void _RdSeqUnfCH(void *ch, int *array_length, int ch_len)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				short size = 1/*char*/;
				XSUX__((SByte *)ch, array_length, ref size, ch_len);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}
		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _RdSeqUnfI1(void *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				// Reads of INTEGER*1 pass size 1.
				short size = 1/*byte*/;
				XSUX__((SByte *)variable, array_length, ref size, 0);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}

		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _RdSeqUnfI2(short *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				short size = 2/*word*/;
				XSUX__((SByte *)variable, array_length, ref size, 0);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}

		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _RdSeqUnfI4(int *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				short size = 4/*int*/;
				XSUX__((SByte *)variable, array_length, ref size, 0);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}

		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _RdSeqUnfI8(void *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				short size = 8/*longint*/;
				XSUX__((SByte *)variable, array_length, ref size, 0);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}

		}
		
		[QuabetoArgumentInfo("AA")]
		unsafe public static void _RdSeqUnfL1(void *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				short size = 1/*logical*/;
				XSUX__((SByte *)variable, array_length, ref size, 0);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}

		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _RdSeqUnfL2(short *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				short size = 2/*logical2*/;
				XSUX__((SByte *)variable, array_length, ref size, 0);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}

		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _RdSeqUnfL4(int *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				short size = 4/*logical4*/;
				XSUX__((SByte *)variable, array_length, ref size, 0);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}

		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _RdSeqUnfC8(void *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				short size = 8/*complex*/;
				XSUX__((SByte *)variable, array_length, ref size, 0);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}

		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _RdSeqUnfCD(void *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				short size = 16/*double complex*/;
				XSUX__((SByte *)variable, array_length, ref size, 0);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}
		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _RdSeqUnfCX(void *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				short size = 20/*long double complex*/;
				XSUX__((SByte *)variable, array_length, ref size, 0);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}
		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _RdSeqUnfR4(float *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				short size = 4/*float*/;
				XSUX__((SByte *)variable, array_length, ref size, 0);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}

		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _RdSeqUnfD8(double *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				short size = 8/*double*/;
				XSUX__((SByte *)variable, array_length, ref size, 0);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}

		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _RdSeqUnfRX(double *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				short size = 10/*long double*/;
				XSUX__((SByte *)variable, array_length, ref size, 0);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}
		}

// Direct Unformatted Read
		[QuabetoArgumentInfo("AA")]
		unsafe public static void _IniRdDirUnf(int code, int *value)
		{
			// Direct unformatted READ uses action 13.
			BeginIO((uint)code, value, -1, 13);
			return;
		}
		[QuabetoArgumentInfo("AAA")]
		unsafe public static void _IniRdDirUnfC(int code, sbyte *value, int stringlength)
		{
			BeginIO((uint)code, value, stringlength, 13);
			return;
		}

		/// <summary>
		/// Same ending as _EndRdSeqUnf.
		/// </summary>
		[QuabetoArgumentInfo("")]
		unsafe public static void _EndRdDirUnf()
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				IO->inIOStatement = 0;
				if (IO->previousIO != null)
				  PopIOState();
			
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}
		}

		[QuabetoArgumentInfo("AAA")]
		unsafe public static void _RdDirUnfCH(void *ch, int *array_length, int ch_len)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				short size = 1/*char*/;
				XSUX__((SByte *)ch, array_length, ref size, ch_len);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}
		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _RdDirUnfI1(void *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				short size = 1/*byte*/;
				XSUX__((SByte *)variable, array_length, ref size, 0);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}

		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _RdDirUnfI2(short *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				short size = 2/*word*/;
				XSUX__((SByte *)variable, array_length, ref size, 0);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}

		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _RdDirUnfI4(int *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				short size = 4/*int*/;
				XSUX__((SByte *)variable, array_length, ref size, 0);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}

		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _RdDirUnfI8(void *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				short size = 8/*longint*/;
				XSUX__((SByte *)variable, array_length, ref size, 0);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}

		}
		
		[QuabetoArgumentInfo("AA")]
		unsafe public static void _RdDirUnfL1(void *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				short size = 1/*logical*/;
				XSUX__((SByte *)variable, array_length, ref size, 0);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}

		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _RdDirUnfL2(short *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				short size = 2/*logical2*/;
				XSUX__((SByte *)variable, array_length, ref size, 0);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}

		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _RdDirUnfL4(int *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				short size = 4/*logical4*/;
				XSUX__((SByte *)variable, array_length, ref size, 0);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}

		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _RdDirUnfC8(void *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				short size = 8/*complex*/;
				XSUX__((SByte *)variable, array_length, ref size, 0);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}

		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _RdDirUnfCD(void *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				short size = 16/*double complex*/;
				XSUX__((SByte *)variable, array_length, ref size, 0);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}

		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _RdDirUnfCX(void *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				short size = 20/*long double complex*/;
				XSUX__((SByte *)variable, array_length, ref size, 0);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}
		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _RdDirUnfR4(float *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				short size = 4/*float*/;
				XSUX__((SByte *)variable, array_length, ref size, 0);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}

		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _RdDirUnfD8(double *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				short size = 8/*double*/;
				XSUX__((SByte *)variable, array_length, ref size, 0);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}
		}

		[QuabetoArgumentInfo("AA")]
		unsafe public static void _RdDirUnfRX(double *variable, int *array_length)
		{
			if (skipIOAction != 0)
				return;
			Monitor.Enter(criticalSection);
			try
			{
				short size = 10/*long double*/;
				XSUX__((SByte *)variable, array_length, ref size, 0);
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}
		}

		/// <summary>
		/// NAMELIST WRITE specifiers use action 16; DO_ERROR_CHECK starts the transfer through
		/// WNML__, and _EndWrNml does no work.
		/// </summary>
		[QuabetoArgumentInfo("AA")]
		unsafe public static void _IniWrNml(int code, int *value)
		{
			BeginIO((uint)code, value, -1, 16);
			return;
		}


		[QuabetoArgumentInfo("")]
		unsafe public static void _EndWrNml()
		{
		}



		/// <summary>
		/// NAMELIST READ specifiers use action 15 and are dispatched to RNML__; _EndRdNml also does
		/// no work.
		/// </summary>
		[QuabetoArgumentInfo("AA")]
		unsafe public static void _IniRdNml(int code, int *value)
		{
			BeginIO((uint)code, value, -1, 15);
			return;
		}

		[QuabetoArgumentInfo("")]
		public static void _EndRdNml()
		{
			return;
		}

		/// <summary>
		/// 0 unless RTLibrary.GetAllowSalflibc allows the C library, in which case the mode comes
		/// from FTN95.Clib.
		/// </summary>
		[QuabetoArgumentInfo("")]
		public static int IsNTWindowsMode()
		{
			return !RTLibrary.GetAllowSalflibc() ? 0 : FTN95.Clib.GetNtWindowsModev4();
		}

		/// <summary>
		/// RTLibrary.ExitCleanup runs before Environment.Exit, since Exit ends the process with
		/// status.
		/// </summary>
		[QuabetoArgumentInfo("A")]
		public static void ExitProgram(int status)
		{
            RTLibrary.ExitCleanup();
            System.Environment.Exit(status);
		}

		/// <summary>
		/// Moves the buffer positions before reporting error_number: buffer_pointer drops by the
		/// gap between buffer_pointer_begin and buffer_start_pointer, the start becomes
		/// buffer_pointer_begin, and blen is set kw bytes past it. Example: start 10, begin 14 and
		/// pointer 20 give pointer 16, start 14 and blen 14 + kw.
		/// </summary>
		[QuabetoArgumentInfo("AA")]
		unsafe public static void IOErrorAtField(int error_number, int kw)
		{
			 IO->buffer_pointer -= IO->buffer_pointer_begin - IO->buffer_start_pointer;
			IO->buffer_start_pointer = IO->buffer_pointer_begin;
			IO->blen = IO->buffer_start_pointer + kw;
			IO_Clean_Up(error_number);
		}

		[QuabetoArgumentInfo("")]
		public static void ClearInIOStatement()
		{
			__InIOStatement = 0;
		}

		/// <summary>
		/// Zeroes the first 22 ints (88 bytes) of the status block one word at a time.
		/// </summary>
		[QuabetoArgumentInfo("A")]
		unsafe public static void ClearIOStatus(IOStatus *iostatus)
		{
			*((int *)((byte *)(iostatus) + 4 * 0)) = 0;
			*((int *)((byte *)(iostatus) + 4 * 1)) = 0;
			*((int *)((byte *)(iostatus) + 4 * 2)) = 0;
			*((int *)((byte *)(iostatus) + 4 * 3)) = 0;
			*((int *)((byte *)(iostatus) + 4 * 4)) = 0;
			*((int *)((byte *)(iostatus) + 4 * 5)) = 0;
			*((int *)((byte *)(iostatus) + 4 * 6)) = 0;
			*((int *)((byte *)(iostatus) + 4 * 7)) = 0;
			*((int *)((byte *)(iostatus) + 4 * 8)) = 0;
			*((int *)((byte *)(iostatus) + 4 * 9)) = 0;
			*((int *)((byte *)(iostatus) + 4 * 10)) = 0;
			*((int *)((byte *)(iostatus) + 4 * 11)) = 0;
			*((int *)((byte *)(iostatus) + 4 * 12)) = 0;
			*((int *)((byte *)(iostatus) + 4 * 13)) = 0;
			*((int *)((byte *)(iostatus) + 4 * 14)) = 0;
			*((int *)((byte *)(iostatus) + 4 * 15)) = 0;
			*((int *)((byte *)(iostatus) + 4 * 16)) = 0;
			*((int *)((byte *)(iostatus) + 4 * 17)) = 0;
			*((int *)((byte *)(iostatus) + 4 * 18)) = 0;
			*((int *)((byte *)(iostatus) + 4 * 19)) = 0;
			*((int *)((byte *)(iostatus) + 4 * 20)) = 0;
			*((int *)((byte *)(iostatus) + 4 * 21)) = 0;
		}

		/// <summary>
		/// Releases what a unit owns before its record is freed. A unit whose number at offset 8
		/// (the field unit_main_find_remove matches) is not negative and whose word 15 is nonzero
		/// is first closed by a one-specifier CLOSE: StartIOStatement(7), IO word 119 zeroed,
		/// specifier 22 pointing at the unit number, current_unit set, then DO_ERROR_CHECK. Then
		/// saved_buffer goes back through free and pBuffer through __Delete.
		/// </summary>
		[QuabetoArgumentInfo("A")]
		unsafe public static void u_free(Unit *unit)
		{
			if (*(int *)((byte *)(unit) + 4 * 2) > -1 && *(int *)((byte *)(unit) + 4 * 15) != 0)
			{
				 StartIOStatement(7);
				*(int *)((byte *)(IO) + 4 * 119) = 0;
				 SetSpecifier(22, 2, (sbyte *)((byte *)(unit) + 4 * 2), 0);
				// the unit is already out of the list, where FindUnit looks for it
				IO->current_unit = unit;
				 DO_ERROR_CHECK();
			}
			if (unit->saved_buffer != null)free((void *)unit->saved_buffer);
			if (unit->pBuffer != null)
			{
				sbyte *string_ptr = unit->pBuffer;
				__Delete(string_ptr);
				unit->pBuffer = null;
			}
		}

		/// <summary>
		/// Clears words 12 to 33 through ClearIOStatus and then word 11, which zeroes every field
		/// that u_mode_bits packs and all those u_status_bits packs except word 10.
		/// </summary>
		[QuabetoArgumentInfo("A")]
		unsafe public static void u_new(Unit *unit)
		{
			ClearIOStatus((IOStatus *)((byte *)(unit) + 4 * 12));
			*(int *)((byte *)(unit) + 4 * 11) = 0;
		}
        /// <summary>
        /// Packs one-bit unit fields, read as ints at 4-byte word offsets, into a status word:
        /// words 27 down to 22 go to bits 8-13, word 10 to bit 19, words 21, 19, 20, 18 and 17 to
        /// bits 21-25, words 16 down to 12 to bits 26-30, and bit 31 is always set. A field holding
        /// more than 1 spills into higher bits.
        /// </summary>
        [QuabetoArgumentInfo("A")]
        unsafe public static uint u_status_bits(Unit *unit)
        {
            uint bits = (uint)(
            (*(int *)((byte *)(unit) + 4*27))<<8|
            (*(int *)((byte *)(unit) + 4*26))<<9|
            (*(int *)((byte *)(unit) + 4*25))<<10|
            (*(int *)((byte *)(unit) + 4*24))<<11|
            (*(int *)((byte *)(unit) + 4*23))<<12|
            (*(int *)((byte *)(unit) + 4*22))<<13|
            (*(int *)((byte *)(unit) + 4*10))<<19|
            (*(int *)((byte *)(unit) + 4*21))<<21|
            (*(int *)((byte *)(unit) + 4*19))<<22|
            (*(int *)((byte *)(unit) + 4*20))<<23|
            (*(int *)((byte *)(unit) + 4*18))<<24|
            (*(int *)((byte *)(unit) + 4*17))<<25|
            (*(int *)((byte *)(unit) + 4*14))<<28|
            (*(int *)((byte *)(unit) + 4*16))<<26|
            (*(int *)((byte *)(unit) + 4*15))<<27|
            (*(int *)((byte *)(unit) + 4*13))<<29|
            (*(int *)((byte *)(unit) + 4*12))<<30|
            int.MinValue
            );
            return bits;
        }
        /// <summary>
        /// Packs the mode: word 11 masked to three bits in bits 0-2, then words 31, 32, 30, 29 and
        /// 28 in bits 3-7. &amp; binds tighter than |, so only word 11 is masked.
        /// </summary>
        [QuabetoArgumentInfo("A")]
        unsafe public static uint u_mode_bits(Unit *unit)
        {
            uint bits = (uint)(
            (*(int *)((byte *)(unit) + 4*31))<<3|
            (*(int *)((byte *)(unit) + 4*11))&7|
            (*(int *)((byte *)(unit) + 4*28))<<7|
            (*(int *)((byte *)(unit) + 4*29))<<6|
            (*(int *)((byte *)(unit) + 4*30))<<5|
            (*(int *)((byte *)(unit) + 4*32))<<4);
            return bits;
        }
		/// <summary>
		/// Pushes the unit at the head of the list, so the newest unit is met first in a scan.
		/// </summary>
		[QuabetoArgumentInfo("AA")]
		unsafe public static void unit_main_insert(UnitList *unitlist, Unit *unit)
		{
			unit->next = unitlist->list;
			unitlist->list = unit;
		}
		/// <summary>
		/// Allocates a unit for unit_number, passing wantbuffer on to AllocateUnit, and pushes it
		/// onto the list.
		/// </summary>
		[QuabetoArgumentInfo("AAA")]
		unsafe public static Unit *unit_main_make_insert(UnitList *unitlist, int unit_number, int wantbuffer)
		{
			Unit *unit = AllocateUnit (unit_number, wantbuffer);
			unit_main_insert(unitlist, unit);
			return unit;
		}

		/// <summary>
		/// Removes unit from the singly linked list by pointer, following next links at offset 0; a
		/// unit not in the list leaves it unchanged.
		/// </summary>
		[QuabetoArgumentInfo("AA")]
		unsafe public static void unit_main_unlink(UnitList *unitlist, Unit *unit)
		{
			Unit *ptr;
			Unit *previous;
			ptr = *((Unit **)((byte *)(unitlist) + 4 * 0));
			previous = null;
			while ((ptr != null) && (ptr != unit))
			{
				previous = ptr;
				ptr = *((Unit **)((byte *)(ptr) + 4 * 0));
			}
			if (ptr != null)
			{
				//unit is in the list
				if (previous != null)
				//middle or end of list
				{
					*((Unit **)((byte *)(previous) + 4 * 0)) = *((Unit **)((byte *)(ptr) + 4 * 0));
				}
				else
				{
					//beginning of list
					*((Unit **)((byte *)(unitlist) + 4 * 0)) = *((Unit **)((byte *)(ptr) + 4 * 0));
				}
			}
		}
		/// <summary>
		/// Removes and returns the first unit whose number (the int at offset 8) equals
		/// unit_number, or null when none does; later units with the same number stay.
		/// </summary>
		[QuabetoArgumentInfo("AA")]
		unsafe public static Unit *unit_main_find_remove(UnitList *unitlist, int unit_number)
		{
			Unit *ptr;
			Unit *previous;
			ptr = *((Unit **)((byte *)(unitlist)));
			previous = null;
			while ((ptr != null) && (*(int *)((byte *)(ptr) + 8) != unit_number))
			{
				previous = ptr;
				ptr = *((Unit **)((byte *)(ptr)));
			}
			if (ptr != null)
			{
				if (previous != null)
				{
					*((Unit **)((byte *)(previous))) = *((Unit **)((byte *)(ptr)));
				}
				else
				{
					*((Unit **)((byte *)(unitlist))) = *((Unit **)((byte *)(ptr)));
				}
			}
			return ptr;
		}
		/// <summary>
		/// Unlinks, releases the unit's resources through u_free, then frees the record, so the
		/// caller's pointer no longer refers to valid memory.
		/// </summary>
		[QuabetoArgumentInfo("AA")]
		unsafe public static void unit_main_free_unit(UnitList *unitlist, Unit *unit)
		{
			unit_main_unlink(unitlist, unit);
			u_free(unit);
			__Delete(unit);
			unit = null;
		}
		/// <summary>
		/// Same release by unit number; nothing happens when no unit has that number.
		/// </summary>
		[QuabetoArgumentInfo("AA")]
		unsafe public static void unit_main_free_unit_number(UnitList *unitlist, int unit_number)
		{
			Unit *unit = unit_main_find_remove(unitlist, unit_number);
			if (unit != null)
			{
				u_free(unit);
				__Delete(unit);
				unit = null;
			}
		}
		[QuabetoArgumentInfo("A")]
		unsafe public static Unit *unit_main_head(UnitList *unitlist)
		{
			Unit *temp = *((Unit **)((byte *)(unitlist) + 4 * 0));
			return temp;
		}
		/// <summary>
		/// Finishes a formatted record. The IOTABLES offsets 17, 51 and 68 used here are multiples
		/// of 17, one more than the highest action code 16, so each selects a per-action row. A
		/// nonzero row-4 entry increments IO word 90; a nonzero row-1 entry settles blen and writes
		/// the record through WSF3__. NextRecord then runs in every case.
		/// </summary>
		[QuabetoArgumentInfo("")]
		unsafe public static void EndFormattedItem()
		{
			if (*(short *)((byte *)(IOTABLES) + 2 * IO->action + 2 * 68) != 0)
			{
				*((int *)((byte *)(IO) + 4 * 90)) = *((int *)((byte *)(IO) + 4 * 90)) + 1;
			}
			if (*(short *)((byte *)(IOTABLES) + 2 * IO->action + 2 * 17) != 0)
			{
				// Without a format the record ends at the buffer pointer; with one, blen only
				// grows, so it never moves back below an earlier end.
				if (IO->format_address == null)IO->blen = IO->buffer_pointer;
				else IO->blen = IO->blen <= IO->buffer_pointer ? IO->buffer_pointer : IO->blen;
				*(short *)((byte *)(IO) + 2 * 178) = (short)0;
				WSF3__();
			}
			 NextRecord();
		}

		/// <summary>
		/// When the buffer has been filled exactly to its end pointer, the end pointer moves
		/// forward by the gap to buffer_pointer plus field_width - 1 and 1 is returned; otherwise
		/// nothing changes and 0 is returned. Example: upto = end = 20, pointer 25 and width 4 move
		/// the end to 28.
		/// </summary>
		[QuabetoArgumentInfo("A")]
		unsafe public static int AdjustTabPosition(int field_width)
		{
			int temp;
			if (IO->buffer_upto != IO->buffer_end_pointer)temp = 0;else
			{
				IO->buffer_end_pointer = IO->buffer_pointer - IO->buffer_upto + field_width - 1 + IO->buffer_end_pointer;
				temp = 1;
			}
			return temp;
		}

		/// <summary>
		/// Picks one of four routine names from routineNameTable, read as 8-byte entries: 2 for a
		/// nonzero row-3 IOTABLES entry plus 1 for a nonzero row-1 entry, so both set selects entry
		/// 3; error_number is then raised with that name.
		/// </summary>
		[QuabetoArgumentInfo("A")]
		unsafe public static void IOErrorWithRoutineName(int error_number)
		{
			int what_to_do = 0;
			if (*(short *)((byte *)(IOTABLES) + 2 * IO->action + 2 * 51) != 0)
			{
				what_to_do = 2;
			}
			if (*(short *)((byte *)(IOTABLES) + 2 * IO->action + 2 * 17) != 0)
			{
				what_to_do = what_to_do + 1;
			}
			IO_Clean_Up(error_number, (sbyte *)*((long *)routineNameTable + what_to_do));
		}
		/// <summary>
		/// Points the shared format_array at the caller's array before parsing, since
		/// ParseFormatGroup writes through that static; two parses must not overlap.
		/// </summary>
		[QuabetoArgumentInfo("AA")]
		unsafe public static int IO_parse_format_string(sbyte *line, short *new_format_array)
		{
			format_array = new_format_array;
			return ParseFormatGroup(ref line, 1, 0);
		}
		/// <summary>
		/// Ends an unformatted read: clears the statement flag and pops to the enclosing record
		/// only for a nested statement.
		/// </summary>
		[QuabetoArgumentInfo("")]
		unsafe public static void END_RU__()
		{
			IO->inIOStatement = 0;
			if (IO->previousIO != null)
				PopIOState();
		}
		/// <summary>
		/// Namelist entry IDs are variable-length records whose first byte gives the distance to
		/// the next one; a nonzero pendingNamelistOffset replaces that byte once and is then
		/// cleared. With a one-byte distance an entry spans at most 255 bytes unless the pending
		/// offset is used.
		/// </summary>
		[QuabetoArgumentInfo("A")]
		unsafe public static NamelistEntryID *NextNamelistEntryID(NamelistEntryID *namelistentryid)
		{
			int offset;
			if (pendingNamelistOffset != 0)
			{
				offset = pendingNamelistOffset;
				pendingNamelistOffset = 0;
			}
			else
			offset = *((byte *)namelistentryid);
			NamelistEntryID *nameid = (NamelistEntryID *)((byte *)namelistentryid + offset);
			return nameid;
		}
		/// <summary>
		/// Column-major element offset, counted in elements, for the subscripts in subs. The rank
		/// is the byte at offset 13, dimension d has its bounds at bytes 14 + 8d and 18 + 8d, and
		/// each subscript is 12 bytes with the index first. Example: A(1:3, 1:4) at (2, 3): offset
		/// 1 and stride 3 after the first dimension, then (3 - 1) * 3 + 1 = 7.
		/// </summary>
		[QuabetoArgumentInfo("AA")]
		unsafe public static int NamelistElementOffset(NamelistEntry *var, subscript *subs)
		{
			int dim;
			int dimensions = *((sbyte *)var + 13);
			int offset = *((int *)subs) - *((int *)((byte *)var + 14));
			// Extent of the first dimension; each later stride multiplies in the next extent.
			int stride = *((int *)((byte *)var + 18)) - *((int *)((byte *)var + 14)) + 1;
			for (dim = 1; dim < dimensions; dim++)
			{
				offset = (*((int *)(((byte *)subs + dim * 12))) - *((int *)((byte *)var + 8 * dim + 14))) * stride + offset;
				stride = (*((int *)((byte *)var + 8 * dim + 18)) - *((int *)((byte *)var + 8 * dim + 14)) + 1) * stride;
			}
			return offset;
		}
		/// <summary>
		/// Fills one 12-byte triple per dimension: lower bound, upper bound, and a stride that is 1
		/// for the first dimension and the previous stride times the previous extent afterwards.
		/// The strides are then scaled to bytes by the element size. Example: A(1:3, 1:4) with
		/// element size 4 gets strides 4 and 12.
		/// </summary>
		[QuabetoArgumentInfo("AA")]
		unsafe public static void SetupNamelistSubscripts(NamelistEntry *var, subscript *subs)
		{
			int dim = 0;
			while (*(sbyte *)((byte *)var + 13) > dim)
			{
				*((int *)((byte *)subs + 12 * dim)) = *((int *)((byte *)var + 8 * dim + 14));
				*((int *)((byte *)subs + 12 * dim + 4)) = *((int *)((byte *)var + 8 * dim + 18));
				if (dim == 0)
				{
					*((int *)((byte *)subs + 12 * dim + 8)) = 1;
				}
				else
				{
					*((int *)((byte *)subs + 12 * dim + 8)) = (*((int *)((byte *)var + 8 * dim + 6 + 4)) - *((int *)((byte *)var + 8 * dim + 6)) + 1) * *((int *)((byte *)(subs) + 12 * (dim - 1) + 8));
				}
				dim = dim + 1;
			}
			// Type 9 entries get one more triple after the dimensions, running from 1 to the int
			// at byte 9 with stride 0; the scaling loop stops at the rank, so that stride stays 0.
			if ((*((sbyte *)var)) == 9)
			{
				*((int *)((byte *)subs + 12 * dim)) = 1;
				*((int *)((byte *)subs + 12 * dim + 4)) = *((int *)((byte *)var + 9));
				*((int *)((byte *)subs + 12 * dim + 8)) = 0;
			}
			int size;
			// Types 9 and 14 carry their element size at byte 9 of the entry; other types look it
			// up in TYPE_SIZE by type code.
			if ((*((sbyte *)((byte *)var)) == 9) || (*((sbyte *)((byte *)var)) == 14))
			{
				size = *(int *)((byte *)var + 4 * 2 + 1);
			} else size = *((int *)((byte *)TYPE_SIZE + *((sbyte *)var) * 4));
			dim = 0;
			while ((*((sbyte *)((byte *)var + 13))) > dim)
			{
				*((int *)((byte *)subs + 12 * dim + 8)) = *((int *)((byte *)(subs) + 12 * dim + 8)) * size;
				dim = dim + 1;
			}
		}
		/// <summary>
		/// Copies at most chararraylen - 1 characters of str, keeping only each character's low
		/// byte, and always writes a terminator; with chararraylen 1 only the terminator is
		/// written.
		/// </summary>
		[QuabetoArgumentInfo("AAA")]
		unsafe public static void CopyStringToCharArray(string str, sbyte *chararray, int chararraylen)
		{
			int len = str.Length;
			int i = 0;
			chararraylen = chararraylen - 1;
			while ((i < len) && (i < chararraylen))
			{
				*(i + (chararray)) = (sbyte)str[i];
				i++;
			}
			*(i + chararray) = (sbyte)0;
		}
		/// <summary>
		/// Rewinds the unit's stream state to the position kept at offset 420: the stream comes
		/// from fileStreamList by the index at offset 404, and Seek is called only when the cached
		/// position at 428 differs. The buffer counters at 452, 456 and 460 are zeroed, 436 takes
		/// the value at 420, and 480 becomes 3.
		/// </summary>
		[QuabetoArgumentInfo("A")]
		unsafe public static void ResetUnitPosition(Unit *unit)
		{
			FileStream stream;
			stream = (FileStream)fileStreamList[*(int *)((byte *)(unit) + 404)];
			// 428 caches the stream's real position, since each Seek result and written length in
			// this file updates it; an equal value means no seek is needed.
			if (*(long *)((byte *)(unit) + 428) != *(long *)((byte *)(unit) + 420))
			{
				*(long *)((byte *)(unit) + 428) = *(long *)((byte *)(unit) + 420);
				SeekOrigin origin;
				origin = SeekOrigin.Begin;
				*(long *)((byte *)(unit) + 428) = stream.Seek(
					*(long *)((byte *)(unit) + 428),
					origin);
			}
			*(int *)((byte *)(unit) + 460) = 0;
			*(int *)((byte *)(unit) + 456) = 0;
			*(int *)((byte *)(unit) + 452) = 0;
			*(long *)((byte *)(unit) + 436) = *(long *)((byte *)(unit) + 420);
			*(int *)((byte *)(unit) + 480) = 3;
		}
		/// <summary>
		/// Flushes, then clears the flag at offset 468 that FlushUnitBuffer tests before writing.
		/// </summary>
		[QuabetoArgumentInfo("A")]
		unsafe public static void FlushAndReleaseUnitBuffer(Unit *unit)
		{
			 FlushUnitBuffer(unit);
			*(int *)((byte *)(unit) + 468) = 0;
		}
		/// <summary>
		/// Writes a unit's pending buffer to its FileStream. With the flag at 468 set and the one
		/// at 464 marking pending data, the stream moves to the position at 436 if needed, the int
		/// at 460 gives how many bytes of pBuffer are staged through byteArray and written, and the
		/// positions advance. Without 468 but with 472 set it only calls Flush. Failures return the
		/// code from ExceptionToIOError; success returns 0.
		/// </summary>
		[QuabetoArgumentInfo("A")]
		unsafe public static int FlushUnitBuffer(Unit *unit)
		{
			FileStream stream;
			stream = (FileStream)fileStreamList[*(int *)((byte *)(unit) + 404)];
			uint length;
			length = (uint)*((int *)((byte *)(unit) + 460));

			if (*(int *)((byte *)(unit) + 468) != 0)
			{
				if ((*(int *)((byte *)(unit) + 464)) != 0)
				{
					// Example: with 436 = 100 and 460 = 50 the stream seeks to 100, writes 50
					// bytes, and 428 and 420 both end at 150.
					if (*(long *)((byte *)(unit) + 428) != *(long *)((byte *)(unit) + 436))
					{
						*(long *)((byte *)(unit) + 428) = *(long *)((byte *)(unit) + 436);
						SeekOrigin origin;
						origin = SeekOrigin.Begin;
						*(long *)((byte *)(unit) + 428) = stream.Seek(*(long *)((byte *)(unit) + 428), origin);
					}
					*(long *)((byte *)(unit) + 420) = *(long *)((byte *)(unit) + 436);
					*(int *)((byte *)(unit) + 464) = 0;

					// byteArray is shared by all units, so it must hold at least as many bytes as
					// the int at 460; Marshal.Copy throws otherwise.
					Marshal.Copy(new IntPtr(unit->pBuffer), byteArray, 0, (int)length);

					int ret_code = 0;
					try
					{
						stream.Write(byteArray, 0, (int)length);

					}
					catch(Exception e)
					{
						ret_code = ExceptionToIOError(e, 5);
					}

					if(ret_code != 0)
						return ret_code;

					*(int *)((byte *)(unit) + 456) = 0;
					*(int *)((byte *)(unit) + 452) = (int)length;
					*(long *)((byte *)(unit) + 428) = (int)length + *(long *)((byte *)(unit) + 428);
					*(long *)((byte *)(unit) + 420) = *(long *)((byte *)(unit) + 428);
					// 444 keeps the highest position written so far and only grows here.
					if (*(long *)((byte *)(unit) + 444) < *(long *)((byte *)(unit) + 428))
					{
						*(long *)((byte *)(unit) + 444) = *(long *)((byte *)(unit) + 428);
					}
					return 0;
				}
			} else if ((*(int *)((byte *)unit + 472)) != 0)
			{
				int ret_code = 0;
				try
				{
					stream.Flush();

				}
				catch(Exception e)
				{
					ret_code = ExceptionToIOError(e,5);
				}
				if(ret_code != 0)
					return ret_code;
			}
			return 0;
		}
		/// <summary>
		/// Returns 1 when File.Exists finds the named file and 0 otherwise, which includes an
		/// invalid name or a path that cannot be checked, since File.Exists returns false in those
		/// cases.
		/// </summary>
		[QuabetoArgumentInfo("A")]
		unsafe public static int FileExists(sbyte *filename)
		{
			if (File.Exists(new string(filename)))
			   return 1;
			return 0;
		}

		/// <summary>
		/// Writes a NUL-terminated byte string to the console, through FTN95.Clib.c_coua_atv11 when
		/// NT_WINDOWS_MODE is set and Console.Write otherwise. The Line variants then call
		/// WriteConsoleLineEnd and the Text variants write only the text; the N variants take an
		/// explicit length instead of scanning for the terminator.
		/// </summary>
		[QuabetoArgumentInfo("A")]
		unsafe public static void WriteConsoleLine(sbyte *@string)
		{
			if (NT_WINDOWS_MODE != 0)
			{
				FTN95.Clib.c_coua_atv11(@string,(int)strlen(@string));
			}
			else
			{
				string st;
				st = new string(@string);
				Console.Write(st);
			}
			 WriteConsoleLineEnd();
		}
		[QuabetoArgumentInfo("AA")]
		unsafe public static void WriteConsoleLineN(sbyte *@string, int length)
		{
			if (NT_WINDOWS_MODE != 0)
			{
				FTN95.Clib.c_coua_atv11(@string,length);
			}
			else
			{
				string st;
				st = new string(@string, 0, length);
				Console.Write(st);
			}
			 WriteConsoleLineEnd();
		}
		[QuabetoArgumentInfo("A")]
		unsafe public static void WriteConsoleText(sbyte *@string)
		{
			if (NT_WINDOWS_MODE != 0)
			{
				FTN95.Clib.c_coua_atv11(@string,(int)strlen(@string));
			}
			else
			{
				string st;
				st = new string(@string);
				Console.Write(st);
			}
		}
		[QuabetoArgumentInfo("AA")]
		unsafe public static void WriteConsoleTextN(sbyte *@string, int length)
		{
			if (NT_WINDOWS_MODE != 0)
			{
				FTN95.Clib.c_coua_atv11(@string,length);
			}
			else
			{
				string st;
				st = new string(@string, 0, length);
				Console.Write(st);
			}
		}
		/// <summary>
		/// Counts characters up to the closing delimiter or a terminator, whichever comes first.
		/// Example: 'it''s' gives 4: i, t, the doubled quote counted once, and s.
		/// </summary>
		[QuabetoArgumentInfo("A")]
		unsafe public static int QuotedStringLength(sbyte *s)
		{
			// The first character is the delimiter; a doubled delimiter counts as one character
			sbyte delimiter;
			delimiter = *s;
			s++;
			int length = 0;
			while (*(s) != 0)
			{
				if ((*s) == delimiter)
				{
					if ((*(s + 1)) == delimiter)
					{
						length++;
						// The extra step skips the second delimiter of the pair so it is not taken
						// as the closing one.
						s++;
					} else
					{
						break;
					}
				}
				else length++;
				s++;
			}
			return length;
		}
	}
}
