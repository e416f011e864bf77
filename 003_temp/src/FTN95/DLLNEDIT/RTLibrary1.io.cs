using System;
using System.IO;
using System.Threading;
using System.Collections;
using System.Globalization;
using System.Runtime.InteropServices;
using FTN95;

namespace Quabeto.Fortran
{
    using static ftn95lib.intrinsics;

	public sealed partial class RTLibrary1
	{
		unsafe public static void mz()
		{
			if (STATIC_IO_INITIALISED != 0)
				return;
			if (criticalSection == null)
				criticalSection = new Object();
			NT_WINDOWS_MODE = IsNTWindowsMode();
			if (DEFAULT_IO_BUFFER_SIZE == 0)
				DEFAULT_IO_BUFFER_SIZE = 32768;
			// IOTABLES (IOTABLES_type): six tables of 17 shorts indexed by IO->action (1/2 sequential
			// formatted read/write, ... 15/16 namelist): reading, writing, formatted_sequential,
			// formatted_da, direct_access, sequential
			IOTABLES = (byte *)__New(204);
			short *table = (short *)IOTABLES;
			for (int a = 0; a < 17; a++)
			{
				table[a] = (short)((a == 1 || a == 9 || a == 11 || a == 13 || a == 15) ? 1 : 0);
				table[17 + a] = (short)((a == 2 || a == 10 || a == 12 || a == 14 || a == 16) ? 1 : 0);
				table[34 + a] = (short)((a == 1 || a == 2) ? 1 : 0);
				table[51 + a] = (short)((a == 11 || a == 12) ? 1 : 0);
				table[68 + a] = (short)((a >= 11 && a <= 14) ? 1 : 0);
				table[85 + a] = (short)((a == 1 || a == 2 || a == 9 || a == 10 || a == 15 || a == 16) ? 1 : 0);
			}
			// GUESS: the type codes, i.e. a specifier's typecode ((code >> 8) & 0xf) and a namelist entry's
			// type: 0-3 INTEGER*1/2/4/8 (kind - 1), 4-6 LOGICAL*1/2/4, 7 REAL*4, 8 REAL*8, 9 CHARACTER,
			// 10 REAL*10 (a double here), 11 COMPLEX*8, 12 COMPLEX*16, 13 COMPLEX*20 (16 bytes here),
			// 14 derived type; 9 and 14 take their size from the entry
			int[] sizes = { 1, 2, 4, 8, 1, 2, 4, 4, 8, 1, 8, 8, 16, 16, 0, 0 };
			TYPE_SIZE = (byte *)__New(64);
			for (int i = 0; i < 16; i++)
				((int *)TYPE_SIZE)[i] = sizes[i];
			// the kind of statement an error names (IOErrorWithRoutineName): + 2 direct access, + 1 write
			string[] names = { "READ", "WRITE", "READ (direct access)", "WRITE (direct access)" };
			routineNameTable = (byte *)__New(32);
			for (int i = 0; i < 4; i++)
				((long *)routineNameTable)[i] = (long)Marshal.StringToHGlobalAnsi(names[i]);
			unit = (UnitList *)__New((uint)sizeof(UnitList));
			unit->list = null;
			// the console: unit *, and 5 and 6 while they are not OPENed (oz)
			unit_main_make_insert(unit, -1, 0);
			// ExitCleanup runs only on STOP
			AppDomain.CurrentDomain.ProcessExit += delegate { CloseAllFortranUnits(); };
			STATIC_IO_INITIALISED = 1;
		}

		unsafe public static void mt(int action)
		{
			if (IO != null && IO->inIOStatement != 0)
			{
				// I/O from within an I/O statement (a function in its list): a statement of its own
				IO_type *outer = IO;
				IO = (IO_type *)__New((uint)sizeof(IO_type));
				Fill((sbyte *)IO, sizeof(IO_type), 0);
				IO->previousIO = outer;
				totalIOcount++;
			}
			else if (IO == null)
			{
				IO = (IO_type *)__New((uint)sizeof(IO_type));
				Fill((sbyte *)IO, sizeof(IO_type), 0);
			}
			else
			{
				// the last statement has ended: start afresh, keeping its record buffer
				sbyte *buffer = IO->buffer;
				int size = IO->max_buffer_length;
				__Delete(IO->format);
				Fill((sbyte *)IO, sizeof(IO_type), 0);
				IO->buffer = buffer;
				IO->max_buffer_length = size;
			}
			IO->action = action;
			IO->inIOStatement = 1;
			__InIOStatement = 1;
			skipIOAction = 0;
			errorSpecifierFlag = 0;
		}

		unsafe public static void mu(int fcode, int typecode, sbyte *value, int length)
		{
			// The compiler's specifier codes: fcode = code & 0xff, and typecode = (code >> 8) & 0xf gives the
			// kind of an INTEGER specifier (TYPE_SIZE; 2 = INTEGER*4). 22 (UNIT) and the error specifiers
			// (11, 57, 58, 59, which BeginIO follows with the flags 5, 4, 50) come from the code; the rest
			// is a GUESS, decided here once:
			//   1 FMT (a CHARACTER format; null: list-directed, FMT=*), 2 REC, 3 ADVANCE, 11 IOSTAT,
			//   12 SIZE, 13 NML, 22 UNIT (an INTEGER; a CHARACTER variable, length > 0: an internal file;
			//   null: UNIT=*, the console), 57 END=, 58 EOR=, 59 ERR= (the address of an INTEGER flag the
			//   program branches on, which gets the error number),
			//   30 FILE (travels as treename), 31 STATUS, 32 ACCESS, 33 FORM, 34 RECL, 35 BLANK,
			//   36 POSITION, 37 ACTION, 38 DELIM, 39 PAD, 40 SHARE, 41 FILETYPE, 42 DEV, 43 RENAME,
			//   44 NAME, 45 EXIST, 46 OPENED, 47 NAMED, 48 NUMBER, 49 NEXTREC, 51 SEQUENTIAL, 52 DIRECT,
			//   53 FORMATTED, 54 UNFORMATTED, 55 READ, 56 WRITE, 60 READWRITE, 61 TRANSPARENT, 62 FUNIT.
			// A CHARACTER specifier passes its address and length, any other its address.
			InitialOptions *o = &IO->initialOptions;
			switch (fcode)
			{
				case 1:
					if (value != null)
					{
						IO->run_time_format = 1;
						IO->run_time_format_address = value;
						IO->run_time_format_length = length;
					}
					break;
				case 2:
					IO->da_record_number = (int)IntegerValue(value, ((int *)TYPE_SIZE)[typecode]);
					break;
				case 3:
					CharacterSpecifier(&o->advanceIn, &o->advanceAd, &o->advanceLen, value, length);
					break;
				case 11:
					IO->iostat_addr = (int *)value;
					IO->iostat_type = (short)typecode;
					SetInteger(value, ((int *)TYPE_SIZE)[typecode], 0);
					break;
				case 12:
					IO->size_addr = (int *)value;
					IO->size_type = (short)typecode;
					break;
				case 13:
					IO->namelist = (Namelist *)value;
					IO->namelist_io = 1;
					break;
				case 22:
					if (value == null)
						break;
					if (length > 0)
					{
						IO->internal_file = 1;
						IO->internal_file_address = value;
						IO->internal_file_length = length;
						IO->internal_file_nrecs = 1;
						IO->internal_file_end_address = value + length;
					}
					else
					{
						o->unitIn = 1;
						IO->unit_number = (int)IntegerValue(value, ((int *)TYPE_SIZE)[typecode]);
						IO->current_unit = oz(unit, IO->unit_number);
					}
					break;
				case 57:
				case 58:
				case 59:
					IO->newio_error_flag_addr = (int *)value;
					break;
				case 30: CharacterSpecifier(&o->treenameIn, &o->treenameAd, &o->treenameLen, value, length); break;
				case 31: CharacterSpecifier(&o->statusIn, &o->statusAd, &o->statusLen, value, length); break;
				case 32: CharacterSpecifier(&o->accessIn, &o->accessAd, &o->accessLen, value, length); break;
				case 33: CharacterSpecifier(&o->formIn, &o->formAd, &o->formLen, value, length); break;
				case 34:
					o->recLen = (int)IntegerValue(value, ((int *)TYPE_SIZE)[typecode]);
					o->reclType = (short)typecode;
					o->reclAd = (short *)value;
					break;
				case 35: CharacterSpecifier(&o->blankIn, &o->blankAd, &o->blankLen, value, length); break;
				case 36: CharacterSpecifier(&o->positionIn, &o->positionAd, &o->positionLen, value, length); break;
				case 37: CharacterSpecifier(&o->actionIn, &o->actionAd, &o->actionLen, value, length); break;
				case 38: CharacterSpecifier(&o->delimIn, &o->delimAd, &o->delimLen, value, length); break;
				case 39: CharacterSpecifier(&o->padIn, &o->padAd, &o->padLen, value, length); break;
				case 40: CharacterSpecifier(&o->shareIn, &o->shareAd, &o->shareLen, value, length); break;
				case 41: CharacterSpecifier(&o->filetypeIn, &o->filetypeAd, &o->filetypeLen, value, length); break;
				case 42:
					o->devIn = 1;
					o->devAd = (FunctionType *)value;
					break;
				case 43: CharacterSpecifier(&o->renameIn, &o->renameAd, &o->renameLen, value, length); break;
				case 44: CharacterSpecifier(&o->nameIn, &o->nameAd, &o->nameLen, value, length); break;
				case 45: o->existAd = value; break;
				case 46: o->openedAd = value; break;
				case 47: o->namedAd = value; break;
				case 48:
					o->numberIn = (short)typecode;
					o->numberAd = (short *)value;
					break;
				case 49:
					o->nextrecType = (short)typecode;
					o->nextrecAd = (short *)value;
					break;
				case 51: CharacterSpecifier(null, &o->sequentialAd, &o->sequentialLen, value, length); break;
				case 52: CharacterSpecifier(null, &o->directAd, &o->directLen, value, length); break;
				case 53: CharacterSpecifier(null, &o->formattedAd, &o->formattedLen, value, length); break;
				case 54: CharacterSpecifier(null, &o->unformattedAd, &o->unformattedLen, value, length); break;
				case 55: CharacterSpecifier(null, &o->readeqlAd, &o->readeqlLen, value, length); break;
				case 56: CharacterSpecifier(null, &o->writeeqlAd, &o->writeeqlLen, value, length); break;
				case 60: CharacterSpecifier(null, &o->readwriteAd, &o->readwriteLen, value, length); break;
				case 61: CharacterSpecifier(null, &o->transparentAd, &o->transparentLen, value, length); break;
				case 62: o->funitAd = (short *)value; break;
			}
		}

		unsafe public static void mu(int fcode, int typecode, int value, int length)
		{
			// the flags BeginIO adds after an error specifier: the program itself handles an error
			// (5: ERR= or IOSTAT=), the end of the file (4: END=) or of a record (50: EOR=)
			if (fcode == 5)
				IO->ERR_label = (void *)value;
			else if (fcode == 4)
				IO->END_label = (void *)value;
			else if (fcode == 50)
				IO->EOR_label = (void *)value;
		}

		unsafe public static void nk(int ierr, sbyte *srname, int flag)
		{
			IO_type *io = IO;
			last_io_error_num = ierr;
			int handled = (io->iostat_addr != null || io->ERR_label != null || (ierr == 57 && io->END_label != null) || (ierr == 215 && io->EOR_label != null)) ? 1 : 0;
			if (handled != 0)
			{
				if (io->iostat_addr != null)
					SetInteger((sbyte *)io->iostat_addr, ((int *)TYPE_SIZE)[io->iostat_type], ierr);
				if (io->newio_error_flag_addr != null)
					*io->newio_error_flag_addr = ierr;
			}
			// the statement ends here: its remaining items and its end return at once
			skipIOAction = 1;
			END_RU__();
			if (handled != 0)
				throw new IOLibraryException();
			if (flag != 0 && srname != null)
				RTLibrary.RuntimeError(String.Format("{0}: {1} ({2})", ierr, ErrorMessages.Text[ierr], new string(srname)));
			RTLibrary.RuntimeError(ierr);
		}

		unsafe public static Unit *oz(UnitList *list, int unit_number)
		{
			for (Unit *u = list->list; u != null; u = u->next)
			{
				if (u->number == unit_number)
					return u;
			}
			// GUESS: units 5 and 6 are preconnected to the console while no OPEN has taken them
			if (unit_number == 5 || unit_number == 6)
				return oz(list, -1);
			return null;
		}

		unsafe public static Unit *ol(int unit_number, int wantbuffer)
		{
			Unit *u = (Unit *)__New((uint)sizeof(Unit));
			Fill((sbyte *)u, sizeof(Unit), 0);
			u->number = unit_number;
			u_new(u);
			if (wantbuffer != 0)
			{
				u->pBuffer = (sbyte *)__New((uint)DEFAULT_IO_BUFFER_SIZE);
				u->isBuffered = 1;
			}
			return u;
		}

		unsafe public static void os(UnitList *list)
		{
			while (unit_main_head(list) != null)
				unit_main_free_unit(list, unit_main_head(list));
		}

		unsafe public static void mx(IO_type *io, int size, int flag)
		{
			// a blank record buffer of size bytes; flag != 0: a larger one that keeps the record being built
			sbyte *old = io->buffer;
			sbyte *b = (sbyte *)__New((uint)size);
			Fill(b, size, 32);
			if (flag != 0 && old != null)
			{
				for (int i = 0; i < io->max_buffer_length; i++)
					b[i] = old[i];
				io->buffer_start_pointer = b + (io->buffer_start_pointer - old);
				io->buffer_pointer = b + (io->buffer_pointer - old);
				io->blen = b + (io->blen - old);
				io->buffer_end_pointer = b + size;
			}
			__Delete(old);
			io->buffer = b;
			io->max_buffer_length = size;
		}

		unsafe public static int qx(Exception e, int operation)
		{
			// GUESS: the I/O error number for a .NET exception met during an operation (5: a write)
			if (e is FileNotFoundException)
				return 128;
			if (e is DirectoryNotFoundException)
				return 146;
			if (e is UnauthorizedAccessException)
				return operation == 5 ? 139 : 138;
			return 168;
		}

		unsafe public static void rt()
		{
			if (NT_WINDOWS_MODE != 0)
			{
				sbyte *lf = stackalloc sbyte[1];
				*lf = 10;
				FTN95.Clib.c_coua_atv11(lf, 1);
			}
			else
				Console.WriteLine();
		}

		unsafe public static int sd(ref sbyte *line, int level, int flag)
		{
			// Parses the parenthesised group at line into format_array from index flag on; level 1 is the
			// whole format, which begins with a header: [0] the index format reversion goes back to (the
			// last group at level 2, else the first item), [1] 1 when there is a data edit descriptor.
			// Returns the index after the group's entries (level 1: of the end entry), or -(error number).
			// Entries (shorts): 0 end; 1 I w m (m -1: none); 2 F w d; 3 E w d e; 4 D w d e; 5 G w d e (e 0:
			// none); 6 A w (0: the item's length); 7 L w; 8 X n; 9 /; 10 T n; 11 TL n; 12 TR n; 13 P k; 14 :;
			// 15 a literal: n, then n characters; 16 a group: repeat, count left, index of its 17; 17 the
			// group's end: index of its 16. A repeated edit descriptor (3I5, 2/) is a group of one.
			short *f = format_array;
			int j = flag;
			if (level == 1)
			{
				j = flag + 2;
				f[flag + 1] = 0;
				rtf_lastr = (short)j;
			}
			if (level > 20)
				return -109;
			while (*line == ' ')
				line++;
			if (*line != '(')
				return -73;
			line++;
			for (; ; )
			{
				while (*line == ' ' || *line == ',')
					line++;
				if (*line == 0)
					return -154;
				if (*line == ')')
				{
					line++;
					break;
				}
				int sign = 1;
				if (*line == '-' || *line == '+')
				{
					sign = *line == '-' ? -1 : 1;
					line++;
				}
				int r = FormatNumber(ref line);
				sbyte c = toupper(*line);
				if (c == 'P')
				{
					if (r < 0)
						return -61;
					f[j++] = 13;
					f[j++] = (short)(sign * r);
					line++;
					continue;
				}
				if (sign < 0 || r == 0)
					return -75;
				if (c == 'X')
				{
					f[j++] = 8;
					f[j++] = (short)(r < 0 ? 1 : r);
					line++;
					continue;
				}
				if (c != '(' && r < 0)
				{
					j = FormatEditDescriptor(ref line, j);
					if (j < 0)
						return j;
					continue;
				}
				int g = j;
				f[g] = 16;
				f[g + 1] = (short)(r < 0 ? 1 : r);
				if (c == '(')
				{
					if (level == 1)
						rtf_lastr = (short)g;
					j = sd(ref line, level + 1, g + 4);
				}
				else if (c == '\'' || c == '"' || c == 'T' || c == ':')
					return -76;
				else
					j = FormatEditDescriptor(ref line, g + 4);
				if (j < 0)
					return j;
				f[g + 3] = (short)j;
				f[j++] = 17;
				f[j++] = (short)g;
			}
			if (level == 1)
			{
				f[j] = 0;
				f[flag] = rtf_lastr;
			}
			return j;
		}

		unsafe private static int FormatNumber(ref sbyte *line)
		{
			// the unsigned number at line (blanks ignored), or -1 when there is none
			while (*line == ' ')
				line++;
			if (*line < '0' || *line > '9')
				return -1;
			int n = 0;
			while ((*line >= '0' && *line <= '9') || *line == ' ')
			{
				if (*line != ' ')
					n = n * 10 + (*line - '0');
				line++;
			}
			return n;
		}

		unsafe private static int FormatEditDescriptor(ref sbyte *line, int j)
		{
			// one edit descriptor or literal of sd's group, at format_array[j]; returns the index after it
			short *f = format_array;
			sbyte c = toupper(*line);
			line++;
			if (c == '\'' || c == '"')
			{
				int n = 0;
				for (; ; line++)
				{
					if (*line == 0)
						return -176;
					if (*line == c)
					{
						if (line[1] != c)
							break;
						line++;
					}
					f[j + 2 + n++] = *line;
				}
				line++;
				f[j] = 15;
				f[j + 1] = (short)n;
				return j + 2 + n;
			}
			if (c == '/' || c == ':')
			{
				f[j] = (short)(c == '/' ? 9 : 14);
				return j + 1;
			}
			if (c == 'T')
			{
				f[j] = 10;
				if (toupper(*line) == 'L' || toupper(*line) == 'R')
				{
					f[j] = (short)(toupper(*line) == 'L' ? 11 : 12);
					line++;
				}
				f[j + 1] = (short)FormatNumber(ref line);
				return f[j + 1] <= 0 ? -77 : j + 2;
			}
			int code = "IFEDGAL".IndexOf((char)c) + 1;
			if (code == 0)
				return -74;
			format_array[1] = 1;
			f[j] = (short)code;
			int w = FormatNumber(ref line);
			if (code == 6)
			{
				f[j + 1] = (short)(w < 0 ? 0 : w);
				return j + 2;
			}
			if (w <= 0)
				return w == 0 ? -75 : -77;
			f[j + 1] = (short)w;
			if (code == 7)
				return j + 2;
			int d = -1;
			if (*line == '.')
			{
				line++;
				d = FormatNumber(ref line);
				if (d < 0)
					return -77;
			}
			else if (code != 1)
				return -78;
			f[j + 2] = (short)d;
			if (code == 1 || code == 2)
				return j + 3;
			f[j + 3] = 0;
			if (toupper(*line) == 'E')
			{
				line++;
				f[j + 3] = (short)FormatNumber(ref line);
				if (f[j + 3] <= 0)
					return -77;
			}
			return j + 4;
		}

		unsafe public static void pj()
		{
			if (IO->internal_file != 0)
			{
				// the next record of the internal file; past its end nothing more fits
				IO->buffer_start_pointer = IO->buffer_start_pointer + IO->internal_file_length;
				IO->buffer_end_pointer = IO->buffer_start_pointer + IO->internal_file_length;
				if (IO->buffer_end_pointer > IO->internal_file_end_address)
					IO->buffer_end_pointer = IO->buffer_start_pointer;
			}
			else
				Fill(IO->buffer_start_pointer, IO->blen - IO->buffer_start_pointer, 32);
			IO->buffer_pointer = IO->buffer_start_pointer;
			IO->blen = IO->buffer_start_pointer;
			IO->list_directed_type = 0;
		}

		unsafe public static void RSF1__(sbyte *advanceAd, int advanceIn, int advanceLen)
		{
			if (advanceIn != 0)
			{
				string advance = CharacterText(advanceAd, advanceLen).Trim().ToUpperInvariant();
				if (advance == "NO")
					IO->non_advancing = 1;
				else if (advance != "YES")
					IO_Clean_Up(213);
			}
			if (IO->run_time_format != 0)
			{
				int length = IO->run_time_format_length;
				if (run_time_format_buffer_length <= length)
				{
					__Delete(run_time_format_buffer);
					run_time_format_buffer = (sbyte *)__New((uint)length + 1);
					run_time_format_buffer_length = length + 1;
				}
				for (int i = 0; i < length; i++)
					run_time_format_buffer[i] = IO->run_time_format_address[i];
				run_time_format_buffer[length] = 0;
				// no entry takes more than 4 shorts a character, with the header and the end
				format_array_size = 4 * length + 4;
				IO->format = (sbyte *)__New((uint)(2 * format_array_size));
				int end = IO_parse_format_string(run_time_format_buffer, (short *)IO->format);
				if (end < 0)
					IO_Clean_Up(-end);
				IO->format_address = (short *)IO->format + 2;
				IO->format_address_end = (short *)IO->format + end;
			}
			if (*(short *)((byte *)(IOTABLES) + (int)2 * IO->action + (int)2 * (int)17) == 0)
				return;
			if (IO->internal_file != 0)
			{
				IO->buffer_start_pointer = IO->internal_file_address;
				IO->buffer_end_pointer = IO->internal_file_address + IO->internal_file_length;
				Fill(IO->internal_file_address, IO->internal_file_end_address - IO->internal_file_address, 32);
			}
			else
			{
				if (IO->unit_file_handle == null)
					IO_Clean_Up(94);
				if (IO->buffer == null)
					InitIOBuffer(IO);
				Fill(IO->buffer, IO->max_buffer_length, 32);
				IO->buffer_start_pointer = IO->buffer;
				IO->buffer_end_pointer = IO->buffer + IO->max_buffer_length;
			}
			IO->buffer_pointer = IO->buffer_start_pointer;
			IO->blen = IO->buffer_start_pointer;
		}

		unsafe public static void IO_open(int recLen, int accessAd, int accessIn, int blankAd, int blankIn, int formAd, int formIn, int statusAd, int statusIn, int treenameAd, int treenameIn, int filetypeAd, int filetypeIn, int devAd, int devIn, int shareAd, int shareIn, int positionAd, int positionIn, int actionAd, int actionIn, int delimAd, int delimIn, int padAd, int padIn, int accessLen, int blankLen, int formLen, int statusLen, int treenameLen, int filetypeLen, int shareLen, int positionLen, int actionLen, int delimLen, int padLen)
		{
			throw new NotImplementedException("RTLibrary1.IO_open");
		}

		unsafe public static void IO_inquire(int unitIn, short numberIn, int numberAd, int accessAd, int blankAd, int existAd, int treenameAd, int directAd, int formAd, int formattedAd, int unformattedAd, int nameAd, int sequentialAd, int nameIn, int namedAd, int openedAd, short reclType, int reclAd, short nextrecType, int nextrecAd, int funitAd, int transparentAd, int shareAd, int positionAd, int actionAd, int delimAd, int padAd, int readwriteAd, int readeqlAd, int writeeqlAd, int accessLen, int blankLen, int treenameLen, int directLen, int formLen, int formattedLen, int unformattedLen, int nameLen, int sequentialLen, int transparentLen, int shareLen, int positionLen, int actionLen, int delimLen, int padLen, int readwriteLen, int readeqlLen, int writeeqlLen)
		{
			throw new NotImplementedException("RTLibrary1.IO_inquire");
		}

		unsafe public static void pd(int statusAd, int statusIn, int renameAd, int renameIn, int statusLen, int renameLen)
		{
			throw new NotImplementedException("RTLibrary1.pd");
		}

		unsafe public static void pg()
		{
			throw new NotImplementedException("RTLibrary1.pg");
		}

		unsafe public static void ph()
		{
			throw new NotImplementedException("RTLibrary1.ph");
		}

		unsafe public static void pi()
		{
			throw new NotImplementedException("RTLibrary1.pi");
		}

		unsafe public static void I_WSF_main(sbyte *variable, int n)
		{
			for (int k = 0; k < n; k++)
				WriteValue(0, IntegerValue(variable + k * IO->vartype, IO->vartype), 0, 0, null, 0);
		}

		unsafe public static void R_WSF_main(sbyte *variable, int n)
		{
			// REAL*10 (vartype 10) is a double here
			for (int k = 0; k < n; k++)
			{
				if (IO->vartype == 4)
					WriteValue(1, 0, ((float *)variable)[k], 0, null, 6);
				else
					WriteValue(1, 0, ((double *)variable)[k], 0, null, 15);
			}
		}

		unsafe public static void L_WSF_main(sbyte *variable, int n)
		{
			for (int k = 0; k < n; k++)
				WriteValue(2, IntegerValue(variable + k * IO->vartype, IO->vartype), 0, 0, null, 0);
		}

		unsafe public static void I_RSF_main(sbyte *variable, int n)
		{
			throw new NotImplementedException("RTLibrary1.I_RSF_main");
		}

		unsafe public static void R_RSF_main(sbyte *variable, int n)
		{
			throw new NotImplementedException("RTLibrary1.R_RSF_main");
		}

		unsafe public static void L_RSF_main(sbyte *variable, int n)
		{
			throw new NotImplementedException("RTLibrary1.L_RSF_main");
		}

		unsafe public static void CH__WSF(sbyte *ch, int *n, int ch_len)
		{
			for (int k = 0; k < *n; k++)
				WriteValue(3, 0, 0, 0, CharacterText(ch + k * ch_len, ch_len), 0);
		}

		unsafe public static void CH__RSF(sbyte *ch, int *n, int ch_len)
		{
			throw new NotImplementedException("RTLibrary1.CH__RSF");
		}

		unsafe public static void C8__WSF(complex *variable, int *n)
		{
			for (int k = 0; k < *n; k++)
				WriteValue(4, 0, variable[k].real, variable[k].imag, null, 6);
		}

		unsafe public static void CD__WSF(double_complex *variable, int *n)
		{
			for (int k = 0; k < *n; k++)
				WriteValue(4, 0, variable[k].real, variable[k].imag, null, 15);
		}

		unsafe public static void CX__WSF(long_double_complex *variable, int *n)
		{
			for (int k = 0; k < *n; k++)
				WriteValue(4, 0, variable[k].real, variable[k].imag, null, 15);
		}

		unsafe public static void C8__RSF(complex *variable, int *n)
		{
			throw new NotImplementedException("RTLibrary1.C8__RSF");
		}

		unsafe public static void CD__RSF(double_complex *variable, int *n)
		{
			throw new NotImplementedException("RTLibrary1.CD__RSF");
		}

		unsafe public static void CX__RSF(long_double_complex *variable, int *n)
		{
			throw new NotImplementedException("RTLibrary1.CX__RSF");
		}

		unsafe public static void WSF2__()
		{
			if (*(short *)((byte *)(IOTABLES) + (int)2 * IO->action + (int)2 * (int)17) != 0)
			{
				// the edit descriptors after the last item, up to a data one, a colon or the end
				if (IO->format_address != null)
					NextDataEditDescriptor(0);
				if (IO->non_advancing == 0)
					EndFormattedItem();
				else
				{
					if (IO->internal_file == 0)
						WriteConsoleTextN(IO->buffer_start_pointer, (int)(IO->blen - IO->buffer_start_pointer));
					pj();
				}
			}
			END_RU__();
		}

		unsafe public static void WSF3__()
		{
			// an internal file's record is already in place, blank-padded; any other unit is the console
			// here (files come with OPEN)
			if (IO->internal_file == 0)
				WriteConsoleLineN(IO->buffer_start_pointer, (int)(IO->blen - IO->buffer_start_pointer));
		}

		unsafe public static void OPEN_TO_PRINTER__(int *lu)
		{
			throw new NotImplementedException("RTLibrary1.OPEN_TO_PRINTER__");
		}

		unsafe public static void OPEN_TO_HTML_PRINTER__(int *lu)
		{
			throw new NotImplementedException("RTLibrary1.OPEN_TO_HTML_PRINTER__");
		}

		unsafe public static void no(sbyte *fname, int filenamelength, ref short fhandle, ref short error_code, int mode, int create)
		{
			throw new NotImplementedException("RTLibrary1.no");
		}

		unsafe public static void np(ref short fhandle, ref short error_code, int flag)
		{
			throw new NotImplementedException("RTLibrary1.np");
		}


		// The write path's helpers

		unsafe private static void Fill(sbyte *p, long n, sbyte c)
		{
			for (long i = 0; i < n; i++)
				p[i] = c;
		}

		unsafe private static string CharacterText(sbyte *p, int length)
		{
			char[] text = new char[length];
			for (int i = 0; i < length; i++)
				text[i] = (char)(byte)p[i];
			return new string(text);
		}

		unsafe private static long IntegerValue(sbyte *p, int size)
		{
			switch (size)
			{
				case 1: return *p;
				case 2: return *(short *)p;
				case 4: return *(int *)p;
				default: return *(long *)p;
			}
		}

		unsafe private static void SetInteger(sbyte *p, int size, int value)
		{
			switch (size)
			{
				case 1: *p = (sbyte)value; break;
				case 2: *(short *)p = (short)value; break;
				case 4: *(int *)p = value; break;
				default: *(long *)p = value; break;
			}
		}

		unsafe private static void CharacterSpecifier(int *given, sbyte **address, int *length, sbyte *value, int valueLength)
		{
			if (given != null)
				*given = 1;
			*address = value;
			*length = valueLength;
		}

		unsafe private static void RecordRoom(long column)
		{
			// the record is made to hold column characters: past the end of an internal file's record is an error
			if (IO->buffer_start_pointer + column <= IO->buffer_end_pointer)
				return;
			if (IO->internal_file != 0)
				IO_Clean_Up(89);
			mx(IO, (int)column + IO->max_buffer_length, 1);
		}

		unsafe private static void SetColumn(long column)
		{
			if (column < 0)
				column = 0;
			RecordRoom(column);
			IO->buffer_pointer = IO->buffer_start_pointer + column;
		}

		unsafe private static void PutText(string s)
		{
			RecordRoom(IO->buffer_pointer - IO->buffer_start_pointer + s.Length);
			for (int i = 0; i < s.Length; i++)
				IO->buffer_pointer[i] = (sbyte)s[i];
			IO->buffer_pointer = IO->buffer_pointer + s.Length;
			if (IO->blen < IO->buffer_pointer)
				IO->blen = IO->buffer_pointer;
		}

		unsafe private static short *NextDataEditDescriptor(int more)
		{
			// Does the format's position, literal and record edit descriptors up to its next data edit
			// descriptor and returns that; with no item left (more == 0) it stops there, at a colon or at
			// the end. At the end with an item left a new record starts and the format reverts.
			short *a = (short *)IO->format;
			int reverted = 0;
			for (; ; )
			{
				short *f = IO->format_address;
				long column = IO->buffer_pointer - IO->buffer_start_pointer;
				switch (*f)
				{
					case 0:
						if (more == 0)
							return null;
						if (a[1] == 0 || reverted++ != 0)
							IO_Clean_Up(59);
						EndFormattedItem();
						IO->format_address = a + a[0];
						break;
					case 16:
						f[2] = f[1];
						IO->format_address = f + 4;
						break;
					case 17:
						short *g = a + f[1];
						g[2]--;
						IO->format_address = g[2] > 0 ? g + 4 : f + 2;
						break;
					case 9:
						EndFormattedItem();
						IO->format_address = f + 1;
						break;
					case 14:
						if (more == 0)
							return null;
						IO->format_address = f + 1;
						break;
					case 15:
						char[] text = new char[f[1]];
						for (int i = 0; i < f[1]; i++)
							text[i] = (char)(byte)f[2 + i];
						PutText(new string(text));
						IO->format_address = f + 2 + f[1];
						break;
					case 8:
					case 12:
						SetColumn(column + f[1]);
						IO->format_address = f + 2;
						break;
					case 10:
						SetColumn(f[1] - 1);
						IO->format_address = f + 2;
						break;
					case 11:
						SetColumn(column - f[1]);
						IO->format_address = f + 2;
						break;
					case 13:
						IO->kp = f[1];
						IO->format_address = f + 2;
						break;
					default:
						if (more == 0)
							return null;
						IO->format_address = f + (*f >= 6 ? 2 : (*f <= 2 ? 3 : 4));
						return f;
				}
			}
		}

		unsafe private static void WriteValue(int type, long i, double r, double im, string s, int digits)
		{
			// One value of an output item, of type 0 INTEGER, 1 REAL (digits: 6 for REAL*4, else 15),
			// 2 LOGICAL, 3 CHARACTER, 4 COMPLEX: edited by the format's next data edit descriptor (two
			// for a COMPLEX), or list-directed when there is no format.
			if (IO->format_address == null)
			{
				// GUESS: the list-directed layout. A record begins with a blank and its items are separated by
				// a blank, but for two CHARACTER items in a row; INTEGER right-justified in 11 columns (20
				// for INTEGER*8); REAL in 12 columns with 6 significant digits (REAL*4) or in 22 with 15, as
				// F when 0.1 <= |x| < 10**digits, else as E; LOGICAL T or F; CHARACTER as it is;
				// COMPLEX (re,im). Records are not split.
				if (IO->list_directed_type != 1 || type != 3)
					PutText(" ");
				IO->list_directed_type = (short)(type == 3 ? 1 : 2);
				if (type == 0)
					PutText(i.ToString(CultureInfo.InvariantCulture).PadLeft(IO->vartype == 8 ? 20 : 11));
				else if (type == 1)
					PutText(ListDirectedReal(r, digits).PadLeft(digits == 6 ? 12 : 22));
				else if (type == 2)
					PutText(i != 0 ? "T" : "F");
				else if (type == 3)
					PutText(s);
				else
					PutText("(" + ListDirectedReal(r, digits) + "," + ListDirectedReal(im, digits) + ")");
				return;
			}
			if (type == 4)
			{
				WriteValue(1, 0, r, 0, null, digits);
				WriteValue(1, 0, im, 0, null, digits);
				return;
			}
			short *f = NextDataEditDescriptor(1);
			int w = f[1];
			string text = null;
			if (*f == 5 && type != 1)
			{
				// G for an INTEGER, LOGICAL or CHARACTER item is I, L or A
				if (type == 0)
					text = Fit(IntegerText(i, -1), w);
				else if (type == 2)
					text = Fit(i != 0 ? "T" : "F", w);
				else
					text = w > s.Length ? s.PadLeft(w) : s.Substring(0, w);
			}
			else if (*f == 1 && type == 0)
				text = Fit(IntegerText(i, f[2]), w);
			else if (*f == 2 && type == 1)
				text = FitNumber(FixedText(r * Math.Pow(10, IO->kp), f[2]), w);
			else if ((*f == 3 || *f == 4) && type == 1)
				text = FitNumber(ExponentText(r, f[2], f[3], IO->kp, *f == 4 ? 'D' : 'E'), w);
			else if (*f == 5)
				text = GeneralText(r, w, f[2], f[3]);
			else if (*f == 6 && type == 3)
				text = (w == 0 || w == s.Length) ? s : (w > s.Length ? s.PadLeft(w) : s.Substring(0, w));
			else if (*f == 7 && type == 2)
				text = Fit(i != 0 ? "T" : "F", w);
			else
				IOErrorWithRoutineName(51);
			PutText(text);
		}

		private static string Fit(string s, int w)
		{
			// a field of w characters, right-justified; asterisks when the value does not fit
			if (s == null || s.Length > w)
				return new string('*', w);
			return s.PadLeft(w);
		}

		private static string FitNumber(string s, int w)
		{
			// the zero before the decimal point is left out when the field is too narrow for it
			if (s != null && s.Length > w && (s.StartsWith("0.") || s.StartsWith("-0.")))
				s = s.Remove(s.IndexOf('0'), 1);
			return Fit(s, w);
		}

		private static string IntegerText(long v, int m)
		{
			string digits = v.ToString(CultureInfo.InvariantCulture).TrimStart('-');
			if (m == 0 && v == 0)
				digits = "";
			if (m > 0)
				digits = digits.PadLeft(m, '0');
			return (v < 0 ? "-" : "") + digits;
		}

		private static string FixedText(double x, int d)
		{
			string s = Math.Abs(x).ToString("F" + d, CultureInfo.InvariantCulture);
			if (d == 0)
				s = s + ".";
			return (x < 0 ? "-" : "") + s;
		}

		private static string ExponentText(double x, int d, int e, int k, char letter)
		{
			// Ew.d(Ee) with scale factor k: 0.ddddE+xx; null when it cannot be shown
			int n = k > 0 ? d + 1 : d + k;
			if (n <= 0 || k > d + 1)
				return null;
			string t = Math.Abs(x).ToString("E" + (n - 1), CultureInfo.InvariantCulture);
			int at = t.IndexOf('E');
			string digits = t.Substring(0, at).Replace(".", "");
			int exponent = x == 0 ? 0 : int.Parse(t.Substring(at + 1), CultureInfo.InvariantCulture) + 1 - k;
			string mantissa = k > 0 ? digits.Substring(0, k) + "." + digits.Substring(k) : "0." + new string('0', -k) + digits;
			int size = Math.Abs(exponent);
			string sign = exponent < 0 ? "-" : "+";
			string ex;
			if (e > 0)
				ex = size < Math.Pow(10, e) ? letter + sign + size.ToString(CultureInfo.InvariantCulture).PadLeft(e, '0') : null;
			else if (size <= 99)
				ex = letter + sign + size.ToString("00", CultureInfo.InvariantCulture);
			else if (size <= 999)
				ex = sign + size.ToString("000", CultureInfo.InvariantCulture);
			else
				ex = null;
			if (ex == null)
				return null;
			return (x < 0 ? "-" : "") + mantissa + ex;
		}

		unsafe private static string GeneralText(double x, int w, int d, int e)
		{
			// Gw.d(Ee) for a REAL: as F followed by 4 (e + 2) blanks when 0.1 <= |x| < 10**d, else as E
			if (d > 0)
			{
				string t = Math.Abs(x).ToString("E" + (d - 1), CultureInfo.InvariantCulture);
				int exponent = int.Parse(t.Substring(t.IndexOf('E') + 1), CultureInfo.InvariantCulture);
				int blanks = e > 0 ? e + 2 : 4;
				if (exponent >= -1 && exponent < d)
				{
					string s = FitNumber(FixedText(x, d - 1 - exponent), w - blanks);
					return s.StartsWith("*") ? new string('*', w) : s + new string(' ', blanks);
				}
			}
			return FitNumber(ExponentText(x, d, e, IO->kp, 'E'), w);
		}

		private static string ListDirectedReal(double x, int digits)
		{
			string t = Math.Abs(x).ToString("E" + (digits - 1), CultureInfo.InvariantCulture);
			int at = t.IndexOf('E');
			int exponent = int.Parse(t.Substring(at + 1), CultureInfo.InvariantCulture);
			string s;
			if (x == 0 || (exponent >= -1 && exponent < digits))
				s = FixedText(Math.Abs(x), digits - 1 - exponent);
			else
				s = t.Substring(0, at) + (exponent < 0 ? "E-" : "E+") + Math.Abs(exponent).ToString("00", CultureInfo.InvariantCulture);
			return (x < 0 ? "-" : "") + s;
		}
	}
}
