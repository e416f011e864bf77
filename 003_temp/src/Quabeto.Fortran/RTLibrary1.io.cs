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
		unsafe public static void InitStaticIO()
		{
			// A second call does nothing, so the tables and the console's unit are made once.
			if (STATIC_IO_INITIALISED != 0)
				return;
			if (criticalSection == null)
				criticalSection = new Object();
			NT_WINDOWS_MODE = IsNTWindowsMode();
			// A size set before the first call is kept.
			if (DEFAULT_IO_BUFFER_SIZE == 0)
				DEFAULT_IO_BUFFER_SIZE = 32768;
			// IOTABLES (IOTABLES_type): six tables of 17 shorts indexed by IO->action (1/2 sequential
			// formatted read/write, ... 15/16 namelist): reading, writing, formatted_sequential,
			// formatted_da, direct_access, sequential
			IOTABLES = (byte *)__New(204);
			// Table t keeps entry a at short 17*t + a, so other code reads a flag at byte 2*action
			// + 34*t: reading at 2*action, writing at + 2*17, formatted sequential at + 2*34,
			// direct access at + 2*68. For action 12 the writing flag is at byte 24 + 34 = 58 and
			// is 1.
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
			// 16 ints cover every typecode the 4-bit mask (& 0xf) can give. Entries 14 and 15 are
			// 0.
			TYPE_SIZE = (byte *)__New(64);
			for (int i = 0; i < 16; i++)
				((int *)TYPE_SIZE)[i] = sizes[i];
			// the kind of statement an error names (IOErrorWithRoutineName): + 2 direct access, + 1 write
			string[] names = { "READ", "WRITE", "READ (direct access)", "WRITE (direct access)" };
			// Four 8-byte slots. The index is 2 * (direct access) + (write), e.g. 3 for WRITE
			// (direct access).
			routineNameTable = (byte *)__New(32);
			for (int i = 0; i < 4; i++)
				((long *)routineNameTable)[i] = (long)Marshal.StringToHGlobalAnsi(names[i]);
			unit = (UnitList *)__New((uint)sizeof(UnitList));
			unit->list = null;
			// the console: unit *, and 5 and 6 while they are not OPENed (FindUnit)
			unit_main_make_insert(unit, -1, 0);
			// the FileStreams of the units OPENed on files (Unit.handle), and FlushUnitBuffer's copy of a buffer
			fileStreamList = new ArrayList();
			// UnitWrite takes byteArray.Length as the room in a unit's pBuffer, and AllocateUnit
			// makes that DEFAULT_IO_BUFFER_SIZE bytes. The two stay equal only while
			// DEFAULT_IO_BUFFER_SIZE does not change after this.
			byteArray = new byte[DEFAULT_IO_BUFFER_SIZE];
			// ExitCleanup runs only on STOP
			AppDomain.CurrentDomain.ProcessExit += delegate { CloseAllFortranUnits(); };
			STATIC_IO_INITIALISED = 1;
		}

		unsafe public static void StartIOStatement(int action)
		{
			if (IO != null && IO->inIOStatement != 0)
			{
				// I/O from within an I/O statement (a function in its list): a statement of its own
				IO_type *outer = IO;
				IO = (IO_type *)__New((uint)sizeof(IO_type));
				Fill((sbyte *)IO, sizeof(IO_type), 0);
				// The outer statement's state stays in its own block, linked through previousIO.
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
				// The format belongs to one statement (RSF1__ allocates it). It is freed before
				// Fill clears the pointer to it.
				__Delete(IO->format);
				Fill((sbyte *)IO, sizeof(IO_type), 0);
				IO->buffer = buffer;
				IO->max_buffer_length = size;
			}
			IO->action = action;
			IO->inIOStatement = 1;
			__InIOStatement = 1;
			// Both flags are per statement. RaiseIOError sets skipIOAction.
			skipIOAction = 0;
			errorSpecifierFlag = 0;
		}

		unsafe public static void SetSpecifier(int fcode, int typecode, sbyte *value, int length)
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
					// The INTEGER is read in the size its kind gives, e.g. typecode 2 reads 4
					// bytes.
					IO->da_record_number = (int)IntegerValue(value, ((int *)TYPE_SIZE)[typecode]);
					break;
				case 3:
					CharacterSpecifier(&o->advanceIn, &o->advanceAd, &o->advanceLen, value, length);
					break;
				case 11:
					IO->iostat_addr = (int *)value;
					IO->iostat_type = (short)typecode;
					// IOSTAT= is 0 from the start, so a statement without an error leaves it 0.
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
					// A length marks a CHARACTER variable. It becomes one record as long as the
					// variable, ending at its end.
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
						// This is null when no unit has the number (5 and 6 give the console's
						// unit).
						IO->current_unit = FindUnit(unit, IO->unit_number);
					}
					break;
				case 57:
				case 58:
				case 59:
					// END=, EOR= and ERR= share one flag address, and the last one given wins.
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

		unsafe public static void SetSpecifier(int fcode, int typecode, int value, int length)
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

		unsafe public static void RaiseIOError(int ierr, sbyte *srname, int flag)
		{
			IO_type *io = IO;
			last_io_error_num = ierr;
			// IOSTAT= or ERR= handles any error. END= handles only error 57, and EOR= only 215.
			int handled = (io->iostat_addr != null || io->ERR_label != null || (ierr == 57 && io->END_label != null) || (ierr == 215 && io->EOR_label != null)) ? 1 : 0;
			if (handled != 0)
			{
				// GUESS: IOSTAT= is -1 at the end of the file
				if (io->iostat_addr != null)
					SetInteger((sbyte *)io->iostat_addr, ((int *)TYPE_SIZE)[io->iostat_type], ierr == 57 ? -1 : ierr);
				if (io->newio_error_flag_addr != null)
					*io->newio_error_flag_addr = ierr;
			}
			// the statement ends here: its remaining items and its end return at once
			skipIOAction = 1;
			// The statement is ended before control leaves, by the throw or by the run-time error.
			END_RU__();
			if (handled != 0)
				throw new IOLibraryException();
			// With no handler the error goes to RTLibrary.RuntimeError. Its text names the routine
			// when flag is set and srname is given.
			if (flag != 0 && srname != null)
				RTLibrary.RuntimeError(String.Format("{0}: {1} ({2})", ierr, ErrorMessages.Text[ierr], new string(srname)));
			RTLibrary.RuntimeError(ierr);
		}

		unsafe public static Unit *FindUnit(UnitList *list, int unit_number)
		{
			// The first unit with the number wins.
			for (Unit *u = list->list; u != null; u = u->next)
			{
				if (u->number == unit_number)
					return u;
			}
			// GUESS: units 5 and 6 are preconnected to the console while no OPEN has taken them
			if (unit_number == 5 || unit_number == 6)
				return FindUnit(list, -1);
			return null;
		}

		unsafe public static Unit *AllocateUnit(int unit_number, int wantbuffer)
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

		unsafe public static void FreeAllUnits(UnitList *list)
		{
			// The head is read again on each pass. unit_main_free_unit must take the unit out of
			// the list, or the loop does not end.
			while (unit_main_head(list) != null)
				unit_main_free_unit(list, unit_main_head(list));
		}

		unsafe public static void AllocateIOBuffer(IO_type *io, int size, int keep)
		{
			// a blank record buffer of size bytes; keep != 0: a larger one that keeps the record being built
			sbyte *old = io->buffer;
			sbyte *b = (sbyte *)__New((uint)size);
			// The buffer is blanked so that columns skipped by X or T hold blanks.
			Fill(b, size, 32);
			if (keep != 0 && old != null)
			{
				// The copy takes the old length, so size must be at least max_buffer_length.
				// RecordRoom passes more than that.
				for (int i = 0; i < io->max_buffer_length; i++)
					b[i] = old[i];
				// Pointers keep their offsets: 10 bytes into the old buffer is 10 bytes into the
				// new. Without keep the caller must set them afresh, as NextInputRecord does.
				io->buffer_start_pointer = b + (io->buffer_start_pointer - old);
				io->buffer_pointer = b + (io->buffer_pointer - old);
				io->blen = b + (io->blen - old);
				io->buffer_end_pointer = b + size;
			}
			// The old buffer is freed only after the copy.
			__Delete(old);
			io->buffer = b;
			io->max_buffer_length = size;
		}

		unsafe public static int ExceptionToIOError(Exception e, int operation)
		{
			// GUESS: the I/O error number for a .NET exception met during an operation (5: a write)
			if (e is FileNotFoundException)
				return 128;
			if (e is DirectoryNotFoundException)
				return 146;
			if (e is UnauthorizedAccessException)
				return operation == 5 ? 139 : 138;
			// Any other exception maps to 168.
			return 168;
		}

		unsafe public static void WriteConsoleLineEnd()
		{
			if (NT_WINDOWS_MODE != 0)
			{
				// In NT mode the line end is one LF byte through the C library's console output.
				sbyte *lf = stackalloc sbyte[1];
				*lf = 10;
				FTN95.Clib.c_coua_atv11(lf, 1);
			}
			else
				Console.WriteLine();
		}

		unsafe public static int ParseFormatGroup(ref sbyte *line, int level, int start)
		{
			// Parses the parenthesised group at line into format_array from index start on; level 1 is the
			// whole format, which begins with a header: [0] the index format reversion goes back to (the
			// last group at level 2, else the first item), [1] 1 when there is a data edit descriptor.
			// Returns the index after the group's entries (level 1: of the end entry), or -(error number).
			// Entries (shorts): 0 end; 1 I w m (m -1: none); 2 F w d; 3 E w d e; 4 D w d e; 5 G w d e (e 0:
			// none); 6 A w (0: the item's length); 7 L w; 8 X n; 9 /; 10 T n; 11 TL n; 12 TR n; 13 P k; 14 :;
			// 15 a literal: n, then n characters; 16 a group: repeat, count left, index of its 17; 17 the
			// group's end: index of its 16; 18 BN, 19 BZ. A repeated edit descriptor (3I5, 2/) is a group of one.
			short *f = format_array;
			int j = start;
			if (level == 1)
			{
				j = start + 2;
				// The data-descriptor flag is set by FormatEditDescriptor at format_array[1], not
				// at f[start + 1], so the whole format must start at index 0.
				f[start + 1] = 0;
				// This is where reversion goes when the format has no inner group: its first item.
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
				// A sign belongs only to P (-2P). A zero repeat count, as in 0I5, is an error.
				if (sign < 0 || r == 0)
					return -75;
				if (c == 'X')
				{
					f[j++] = 8;
					// X without a count is 1X.
					f[j++] = (short)(r < 0 ? 1 : r);
					line++;
					continue;
				}
				// Without a repeat count the descriptor stands alone, not inside a group.
				if (c != '(' && r < 0)
				{
					j = FormatEditDescriptor(ref line, j);
					if (j < 0)
						return j;
					continue;
				}
				// Worked: "(2I3)" from index 0 gives [0] 2, [1] 1, [2] 16, [3] 2, [4] the count
				// left (set only when the format runs), [5] 9, [6..8] 1 3 -1, [9] 17, [10] 2, [11]
				// 0, and returns 11.
				int g = j;
				f[g] = 16;
				f[g + 1] = (short)(r < 0 ? 1 : r);
				if (c == '(')
				{
					// Only a group directly inside the outermost one is a reversion point, and the
					// last one parsed wins.
					if (level == 1)
						rtf_lastr = (short)g;
					j = ParseFormatGroup(ref line, level + 1, g + 4);
				}
				else if (c == '\'' || c == '"' || c == 'T' || c == ':')
					return -76;
				else
					j = FormatEditDescriptor(ref line, g + 4);
				if (j < 0)
					return j;
				// The 16's last short points at its 17, which is written next at j.
				f[g + 3] = (short)j;
				f[j++] = 17;
				f[j++] = (short)g;
			}
			if (level == 1)
			{
				// The end entry sits at the index returned; it is not counted past.
				f[j] = 0;
				f[start] = rtf_lastr;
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
			// Blanks inside a number are skipped, so "1 2" is 12. The text must end in a 0 byte,
			// which RSF1__ puts after the format.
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
			// one edit descriptor or literal of ParseFormatGroup's group, at format_array[j]; returns the index after it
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
						// A doubled quote is one quote: 'it''s' stores it's, with n 4.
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
			if (c == 'B' && (toupper(*line) == 'N' || toupper(*line) == 'Z'))
			{
				f[j] = (short)(toupper(*line) == 'N' ? 18 : 19);
				line++;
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
				// T, TL and TR need a count above 0. A missing count comes back from FormatNumber
				// as -1.
				return f[j + 1] <= 0 ? -77 : j + 2;
			}
			// The position in "IFEDGAL" plus 1 is the entry code: I 1, F 2, E 3, D 4, G 5, A 6, L
			// 7. A 0 means none of them.
			int code = "IFEDGAL".IndexOf((char)c) + 1;
			if (code == 0)
				return -74;
			format_array[1] = 1;
			f[j] = (short)code;
			int w = FormatNumber(ref line);
			if (code == 6)
			{
				// A without a width stores 0, meaning the item's length (WriteValue, InputField).
				f[j + 1] = (short)(w < 0 ? 0 : w);
				return j + 2;
			}
			// a zero width is I0 or F0.d on output only
			if (w < 0 || (w == 0 && (code > 2 || *(short *)(IOTABLES + IO->action * 2) != 0)))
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
			// 0 means no Ee was given.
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

		unsafe public static void NextRecord()
		{
			if (*(short *)((byte *)(IOTABLES) + 2 * IO->action) != 0)
			{
				NextInputRecord();
				return;
			}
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
			// The next list-directed item starts the record with a blank again.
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
				// The buffer only grows. It holds one byte more for the 0 that ends the text for
				// the parser.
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
				// The parser returns the end entry's index, or minus an error number.
				if (end < 0)
					IO_Clean_Up(-end);
				// + 2 skips the two-short header. format_address_end is the end entry.
				IO->format_address = (short *)IO->format + 2;
				IO->format_address_end = (short *)IO->format + end;
			}
			if (*(short *)((byte *)(IOTABLES) + 2 * IO->action + 2 * 68) != 0)
				DirectFormattedStart();
			if (*(short *)((byte *)(IOTABLES) + 2 * IO->action) != 0)
			{
				// a read: its first record; blanks in numeric fields as the unit's BLANK= says until BN or BZ
				if (IO->internal_file == 0 && IO->unit_file_handle == null)
					IO_Clean_Up(94);
				// A file unit follows its BLANK= (null 1: blanks are left out). An internal file
				// and the console always leave blanks out.
				IO->ignore_blanks = IsFileUnit(IO->unit_file_handle) != 0 ? IO->unit_file_handle->status.@null : 1;
				// A slash from an earlier READ must not end this one.
				listSlash = 0;
				NextInputRecord();
				return;
			}
			// A statement that neither reads nor writes (writing entry 0) has no record to set up.
			if (*(short *)((byte *)(IOTABLES) + 2 * IO->action + 2 * 17) == 0)
				return;
			if (IO->internal_file != 0)
			{
				IO->buffer_start_pointer = IO->internal_file_address;
				IO->buffer_end_pointer = IO->internal_file_address + IO->internal_file_length;
				// The whole internal file, every record of it, is blanked first. Records the
				// statement does not reach are therefore blank afterwards.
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

		unsafe public static void IO_open(int recLen, sbyte *accessAd, int accessIn, sbyte *blankAd, int blankIn, sbyte *formAd, int formIn, sbyte *statusAd, int statusIn, sbyte *treenameAd, int treenameIn, sbyte *filetypeAd, int filetypeIn, FunctionType *devAd, int devIn, sbyte *shareAd, int shareIn, sbyte *positionAd, int positionIn, sbyte *actionAd, int actionIn, sbyte *delimAd, int delimIn, sbyte *padAd, int padIn, int accessLen, int blankLen, int formLen, int statusLen, int treenameLen, int filetypeLen, int shareLen, int positionLen, int actionLen, int delimLen, int padLen)
		{
			// OPEN: FILE= (treename) on the unit with STATUS= OLD, NEW, SCRATCH, REPLACE or UNKNOWN (the
			// default), ACCESS= SEQUENTIAL or DIRECT (which needs RECL=), FORM=, POSITION=, ACTION=, BLANK=,
			// DELIM=, PAD=; SHARE=, FILETYPE= and DEV= are taken as they come. A unit that is open on
			// another file is closed first; on the same file only its BLANK=, DELIM= and PAD= change.
			string status = Specifier(statusAd, statusIn, statusLen, "UNKNOWN");
			string access = Specifier(accessAd, accessIn, accessLen, "SEQUENTIAL");
			// FORM= defaults to UNFORMATTED for DIRECT, else FORMATTED.
			string form = Specifier(formAd, formIn, formLen, access == "DIRECT" ? "UNFORMATTED" : "FORMATTED");
			string position = Specifier(positionAd, positionIn, positionLen, "ASIS");
			string action = Specifier(actionAd, actionIn, actionLen, "READWRITE");
			string blank = Specifier(blankAd, blankIn, blankLen, "NULL");
			string delim = Specifier(delimAd, delimIn, delimLen, "NONE");
			string pad = Specifier(padAd, padIn, padLen, "YES");
			if (Array.IndexOf(new string[] { "OLD", "NEW", "SCRATCH", "REPLACE", "UNKNOWN" }, status) < 0)
				IO_Clean_Up(152);
			if (access != "SEQUENTIAL" && access != "DIRECT")
				IO_Clean_Up(80);
			if (form != "FORMATTED" && form != "UNFORMATTED")
				IO_Clean_Up(151);
			if (position != "ASIS" && position != "REWIND" && position != "APPEND")
				IO_Clean_Up(210);
			if (action != "READ" && action != "WRITE" && action != "READWRITE")
				IO_Clean_Up(209);
			if (blank != "NULL" && blank != "ZERO")
				IO_Clean_Up(153);
			if (delim != "NONE" && delim != "APOSTROPHE" && delim != "QUOTE")
				IO_Clean_Up(211);
			if (pad != "YES" && pad != "NO")
				IO_Clean_Up(212);
			if (access == "DIRECT" && recLen <= 0)
				IO_Clean_Up(106);
			string name = treenameIn != 0 ? CharacterText(treenameAd, treenameLen).Trim() : "";
			if (name.Length == 0)
				name = status == "SCRATCH" ? Path.GetTempFileName() : UnitFileName(IO->unit_number);
			string path = Path.GetFullPath(name);
			if (IO->unit_number < 0)
				IO_Clean_Up(60);
			Unit *u = IO->current_unit;
			// If the statement's unit is not open on a file under this number (closed, the
			// console, or 5 or 6 mapped to it), a new unit is opened.
			if (IsFileUnit(u) == 0 || u->number != IO->unit_number)
				u = null;
			else if (path != new string(&u->filename))
			{
				CloseUnitFile(u, 0);
				unit_main_free_unit(unit, u);
				u = null;
			}
			if (u == null)
			{
				if (status == "OLD" && !File.Exists(path))
					IO_Clean_Up(128);
				if (status == "NEW" && File.Exists(path))
					IO_Clean_Up(107);
				// REPLACE and SCRATCH both create the file afresh, emptying one that exists.
				FileMode mode = status == "OLD" ? FileMode.Open : status == "NEW" ? FileMode.CreateNew : status == "UNKNOWN" ? FileMode.OpenOrCreate : FileMode.Create;
				FileAccess fa = action == "READ" ? FileAccess.Read : action == "WRITE" ? FileAccess.Write : FileAccess.ReadWrite;
				int error = 0;
				u = OpenUnit(IO->unit_number, path, mode, fa, ref error);
				if (u == null)
					IO_Clean_Up(error);
				u->status.formatted = form == "FORMATTED" ? 1 : 0;
				u->status.direct_access = access == "DIRECT" ? 1 : 0;
				u->status.scratch = status == "SCRATCH" ? 1 : 0;
				u->status.recl = recLen;
				u->next_record = 1;
				if (position == "APPEND")
				{
					u->status.append = 1;
					// APPEND starts writing at the file's end.
					u->logFilePointer = u->fileSize;
				}
			}
			u->status.@null = blank == "NULL" ? 1 : 0;
			u->status.apostrophe_delimit = delim == "APOSTROPHE" ? 1 : 0;
			u->status.quote_delimit = delim == "QUOTE" ? 1 : 0;
			u->status.no_pad = pad == "NO" ? 1 : 0;
			END_RU__();
		}

		unsafe public static void IO_inquire(int unitIn, short numberIn, short *numberAd, sbyte *accessAd, sbyte *blankAd, sbyte *existAd, sbyte *treenameAd, sbyte *directAd, sbyte *formAd, sbyte *formattedAd, sbyte *unformattedAd, sbyte *nameAd, sbyte *sequentialAd, int nameIn, sbyte *namedAd, sbyte *openedAd, short reclType, short *reclAd, short nextrecType, short *nextrecAd, short *funitAd, sbyte *transparentAd, sbyte *shareAd, sbyte *positionAd, sbyte *actionAd, sbyte *delimAd, sbyte *padAd, sbyte *readwriteAd, sbyte *readeqlAd, sbyte *writeeqlAd, int accessLen, int blankLen, int treenameLen, int directLen, int formLen, int formattedLen, int unformattedLen, int nameLen, int sequentialLen, int transparentLen, int shareLen, int positionLen, int actionLen, int delimLen, int padLen, int readwriteLen, int readeqlLen, int writeeqlLen)
		{
			// INQUIRE by unit (UNIT=) or by file (FILE=, as treename). The console's units are open and
			// have no name. GUESS: EXIST=, OPENED= and NAMED= are default (4-byte) LOGICALs; NUMBER=, RECL=
			// and NEXTREC= are INTEGERs of the kind their typecode gives; CHARACTER results blank-padded.
			Unit *u = null;
			string name = null;
			int exist;
			if (unitIn != 0)
			{
				u = IO->unit_file_handle;
				// By unit, any unit number of 0 or more exists.
				exist = IO->unit_number >= 0 ? 1 : 0;
				if (IsFileUnit(u) != 0)
					name = new string(&u->filename);
			}
			else
			{
				name = Path.GetFullPath(CharacterText(treenameAd, treenameLen).Trim());
				exist = File.Exists(name) ? 1 : 0;
				for (Unit *p = unit_main_head(unit); p != null && u == null; p = p->next)
				{
					if (IsFileUnit(p) != 0 && new string(&p->filename) == name)
						u = p;
				}
			}
			// The console's unit (number below 0) counts as opened although it has no file.
			int opened = (u != null && (u->number < 0 || u->status.open != 0)) ? 1 : 0;
			int file = opened != 0 && u->number >= 0 ? 1 : 0;
			if (existAd != null)
				*(int *)existAd = exist;
			if (openedAd != null)
				*(int *)openedAd = opened;
			if (namedAd != null)
				*(int *)namedAd = name != null ? 1 : 0;
			if (numberAd != null)
				SetInteger((sbyte *)numberAd, ((int *)TYPE_SIZE)[numberIn], opened != 0 ? (unitIn != 0 ? IO->unit_number : u->number) : -1);
			if (nameAd != null && name != null)
				SetCharacter(nameAd, nameLen, name);
			if (opened == 0)
			{
				SetCharacter(accessAd, accessLen, "UNDEFINED");
				SetCharacter(formAd, formLen, "UNDEFINED");
				SetCharacter(actionAd, actionLen, "UNDEFINED");
				SetCharacter(blankAd, blankLen, "UNDEFINED");
				SetCharacter(sequentialAd, sequentialLen, "UNKNOWN");
				SetCharacter(directAd, directLen, "UNKNOWN");
				SetCharacter(formattedAd, formattedLen, "UNKNOWN");
				SetCharacter(unformattedAd, unformattedLen, "UNKNOWN");
				END_RU__();
				return;
			}
			// the console is a formatted sequential unit for reading and writing
			int direct = file != 0 ? u->status.direct_access : 0;
			int formatted = file != 0 ? u->status.formatted : 1;
			int read = file != 0 ? u->status.read_allowed : 1;
			int write = file != 0 ? u->status.write_allowed : 1;
			SetCharacter(accessAd, accessLen, direct != 0 ? "DIRECT" : "SEQUENTIAL");
			SetCharacter(formAd, formLen, formatted != 0 ? "FORMATTED" : "UNFORMATTED");
			SetCharacter(sequentialAd, sequentialLen, direct != 0 ? "NO" : "YES");
			SetCharacter(directAd, directLen, direct != 0 ? "YES" : "NO");
			SetCharacter(formattedAd, formattedLen, formatted != 0 ? "YES" : "NO");
			SetCharacter(unformattedAd, unformattedLen, formatted != 0 ? "NO" : "YES");
			SetCharacter(actionAd, actionLen, read != 0 && write != 0 ? "READWRITE" : read != 0 ? "READ" : "WRITE");
			SetCharacter(readeqlAd, readeqlLen, read != 0 ? "YES" : "NO");
			SetCharacter(writeeqlAd, writeeqlLen, write != 0 ? "YES" : "NO");
			SetCharacter(readwriteAd, readwriteLen, read != 0 && write != 0 ? "YES" : "NO");
			SetCharacter(blankAd, blankLen, formatted == 0 ? "UNDEFINED" : file == 0 || u->status.@null != 0 ? "NULL" : "ZERO");
			if (reclAd != null && file != 0)
				SetInteger((sbyte *)reclAd, ((int *)TYPE_SIZE)[reclType], u->status.recl);
			// Only a direct access unit reports NEXTREC=.
			if (nextrecAd != null && direct != 0)
				SetInteger((sbyte *)nextrecAd, ((int *)TYPE_SIZE)[nextrecType], u->next_record);
			END_RU__();
		}

		unsafe public static void IO_close(sbyte *statusAd, int statusIn, sbyte *renameAd, int renameIn, int statusLen, int renameLen)
		{
			// CLOSE: STATUS= KEEP (the default, but for a scratch file) or DELETE; RENAME= gives the file a
			// new name. The unit leaves the unit list (u_free closes a unit already out of it).
			Unit *u = IO->unit_file_handle;
			// STATUS= defaults to DELETE only for a scratch file.
			string status = Specifier(statusAd, statusIn, statusLen, IsFileUnit(u) != 0 && u->status.scratch != 0 ? "DELETE" : "KEEP");
			if (status != "KEEP" && status != "DELETE")
				IO_Clean_Up(152);
			if (IsFileUnit(u) != 0)
			{
				string name = new string(&u->filename);
				int error = CloseUnitFile(u, status == "DELETE" ? 1 : 0);
				// A rename follows only a kept file that closed without error.
				if (error == 0 && renameIn != 0 && status == "KEEP")
				{
					try
					{
						File.Move(name, CharacterText(renameAd, renameLen).Trim());
					}
					catch (Exception e)
					{
						error = ExceptionToIOError(e, 7);
					}
				}
				// The unit is freed only if it is still in the list, so it is not freed twice.
				for (Unit *p = unit_main_head(unit); p != null; p = p->next)
				{
					if (p == u)
					{
						unit_main_free_unit(unit, u);
						break;
					}
				}
				// The unit is gone from the list before the error is raised.
				if (error != 0)
					IO_Clean_Up(error);
			}
			END_RU__();
		}

		unsafe public static void IO_backspace()
		{
			// BACKSPACE: back to the start of the record before the position; after the end of the file,
			// before it (the last record is read again)
			Unit *u = IO->unit_file_handle;
			if (IsFileUnit(u) != 0)
			{
				if (u->status.direct_access != 0)
					IO_Clean_Up(96);
				// Waiting bytes are written first, since the scan reads the file.
				FlushUnitBuffer(u);
				FileStream stream = UnitStream(u);
				long at = u->logFilePointer - 1;
				// After the end of file only the flag clears; the position stays.
				if (u->status.eof != 0)
					u->status.eof = 0;
				else if (u->status.formatted == 0 && at >= 7)
					UnformattedBackspace(u);
				else if (at >= 0)
				{
					// the line end of the record before the position, then the one before that record
					while (--at >= 0)
					{
						stream.Seek(at, SeekOrigin.Begin);
						if (stream.ReadByte() == '\n')
							break;
					}
					// Worked: in "ab\ncd\n" at position 6, at starts at 5 and the scan stops at 2,
					// so the position becomes 3, the start of cd. At the first record the scan
					// runs to -1 and the position becomes 0.
					u->logFilePointer = at + 1;
					u->physFilePointer = stream.Position;
				}
			}
			END_RU__();
		}

		unsafe public static void IO_rewind()
		{
			// REWIND
			Unit *u = IO->unit_file_handle;
			if (IsFileUnit(u) != 0)
			{
				if (u->status.direct_access != 0)
					IO_Clean_Up(96);
				FlushUnitBuffer(u);
				// The stream itself is not moved. UnitReadLine seeks when the stream's position
				// differs.
				u->logFilePointer = 0;
				u->status.eof = 0;
			}
			END_RU__();
		}

		unsafe public static void IO_endfile()
		{
			// ENDFILE: the file ends at the position
			Unit *u = IO->unit_file_handle;
			if (IsFileUnit(u) != 0)
			{
				if (u->status.direct_access != 0)
					IO_Clean_Up(96);
				FlushUnitBuffer(u);
				// The file is cut at the position, and fileSize follows.
				UnitStream(u).SetLength(u->logFilePointer);
				u->fileSize = u->logFilePointer;
			}
			END_RU__();
		}

		unsafe public static void I_WSF_main(sbyte *variable, int n)
		{
			// vartype is the element size in bytes, so item k is at k * vartype.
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
			int d;
			for (int k = 0; k < n; k++)
			{
				string s = InputField(0, 0, out d);
				// A null list value (null) leaves the element as it is.
				if (s != null)
					SetInteger(variable + k * IO->vartype, IO->vartype, IntegerField(s));
			}
		}

		unsafe public static void R_RSF_main(sbyte *variable, int n)
		{
			// REAL*10 (vartype 10) is a double here
			int d;
			for (int k = 0; k < n; k++)
			{
				string s = InputField(1, 0, out d);
				if (s == null)
					continue;
				if (IO->vartype == 4)
					((float *)variable)[k] = (float)RealField(s, d);
				else
					((double *)variable)[k] = RealField(s, d);
			}
		}

		unsafe public static void L_RSF_main(sbyte *variable, int n)
		{
			int d;
			for (int k = 0; k < n; k++)
			{
				string s = InputField(2, 0, out d);
				if (s == null)
					continue;
				// ".TRUE." and "T" both read as true. After an optional point only the first
				// letter counts.
				if (s.StartsWith("."))
					s = s.Substring(1);
				if (s.Length == 0)
					IOErrorWithRoutineName(70);
				if (s[0] != 'T' && s[0] != 't' && s[0] != 'F' && s[0] != 'f')
					IOErrorWithRoutineName(52);
				SetInteger(variable + k * IO->vartype, IO->vartype, s[0] == 'T' || s[0] == 't' ? 1 : 0);
			}
		}

		unsafe public static void CH__WSF(sbyte *ch, int *n, int ch_len)
		{
			for (int k = 0; k < *n; k++)
				WriteValue(3, 0, 0, 0, CharacterText(ch + k * ch_len, ch_len), 0);
		}

		unsafe public static void CH__RSF(sbyte *ch, int *n, int ch_len)
		{
			// Aw with w >= the length takes the field's last characters; a shorter field, or a list-directed
			// value, is blank-padded
			int d;
			for (int k = 0; k < *n; k++)
			{
				string s = InputField(3, ch_len, out d);
				if (s == null)
					continue;
				if (s.Length > ch_len)
					s = IO->format_address != null ? s.Substring(s.Length - ch_len) : s.Substring(0, ch_len);
				for (int i = 0; i < ch_len; i++)
					ch[k * ch_len + i] = (sbyte)(i < s.Length ? s[i] : ' ');
			}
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
			// 15 digits, as for REAL*8.
			for (int k = 0; k < *n; k++)
				WriteValue(4, 0, variable[k].real, variable[k].imag, null, 15);
		}

		unsafe public static void C8__RSF(complex *variable, int *n)
		{
			double re, im;
			for (int k = 0; k < *n; k++)
			{
				// A null value leaves the element as it is.
				if (ComplexValue(out re, out im) == 0)
					continue;
				variable[k].real = (float)re;
				variable[k].imag = (float)im;
			}
		}

		unsafe public static void CD__RSF(double_complex *variable, int *n)
		{
			double re, im;
			for (int k = 0; k < *n; k++)
			{
				if (ComplexValue(out re, out im) == 0)
					continue;
				variable[k].real = re;
				variable[k].imag = im;
			}
		}

		unsafe public static void CX__RSF(long_double_complex *variable, int *n)
		{
			double re, im;
			for (int k = 0; k < *n; k++)
			{
				if (ComplexValue(out re, out im) == 0)
					continue;
				variable[k].real = re;
				variable[k].imag = im;
			}
		}

		unsafe public static void WSF2__()
		{
			if (*(short *)((byte *)(IOTABLES) + 2 * IO->action + 2 * 17) != 0)
			{
				// the edit descriptors after the last item, up to a data one, a colon or the end
				if (IO->format_address != null)
					NextDataEditDescriptor(0);
				// Advancing ends the record (EndFormattedItem). Non-advancing writes the record
				// without a line end and clears the buffer, so the next statement goes on in the
				// same line.
				if (IO->non_advancing == 0)
					EndFormattedItem();
				else
				{
					if (IO->internal_file == 0)
						WriteRecord(IO->buffer_start_pointer, (int)(IO->blen - IO->buffer_start_pointer), 0);
					NextRecord();
				}
			}
			END_RU__();
		}

		unsafe public static void WSF3__()
		{
			// an internal file's record is already in place, blank-padded
			if (*(short *)((byte *)(IOTABLES) + 2 * IO->action + 2 * 68) != 0)
				DirectFormattedRecord();
			// The last record goes out with its line end.
			if (IO->internal_file == 0)
				WriteRecord(IO->buffer_start_pointer, (int)(IO->blen - IO->buffer_start_pointer), 1);
		}

		unsafe public static void OpenFileHandle(sbyte *fname, int filenamelength, ref short fhandle, ref short error_code, int mode, int create)
		{
			// OPENR@ (mode 32), OPENRW@ (34), OPENW@ (65, create): a file of the C library's (all_fs), its
			// slot the handle. GUESS: mode & 3 is the access (0 read, 1 write, 2 both), create makes the file
			// afresh; error_code is 0, or the I/O error number (ExceptionToIOError) and the handle -1.
			__init_c_io();
			// Worked: 32 & 3 is 0 (read), 34 & 3 is 2 (both), 65 & 3 is 1 (write).
			int access = mode & 3;
			try
			{
				FileStream stream = new FileStream(CharacterText(fname, filenamelength).Trim(), create != 0 ? FileMode.Create : FileMode.Open,
					access == 0 ? FileAccess.Read : access == 1 ? FileAccess.Write : FileAccess.ReadWrite);
				fhandle = (short)OpenFileSlot(stream);
				error_code = 0;
			}
			catch (Exception e)
			{
				fhandle = -1;
				// A write-only open maps as a write (5), any other as 6.
				error_code = (short)ExceptionToIOError(e, access == 1 ? 5 : 6);
			}
		}

		unsafe public static void CloseFileHandle(ref short fhandle, ref short error_code, int flag)
		{
			// CLOSEF@ (flag 0) and CLOSEFD@ (flag 1). GUESS: CLOSEFD@ deletes the file once it is closed;
			// an unknown handle is error 324 (Invalid file handle)
			__init_c_io();
			// A handle outside all_fs, or one whose slot is empty, is refused.
			FileStream stream = fhandle >= 0 && fhandle < all_fs.Length ? all_fs[fhandle] : null;
			if (stream == null)
			{
				error_code = 324;
				return;
			}
			try
			{
				stream.Close();
				// The slot is freed before the delete, so a failed delete still leaves the handle
				// closed.
				CloseFileSlot(fhandle);
				if (flag != 0)
					File.Delete(stream.Name);
				error_code = 0;
			}
			catch (Exception e)
			{
				error_code = (short)ExceptionToIOError(e, 7);
			}
		}


		// The write path's helpers

		unsafe private static void Fill(sbyte *p, long n, sbyte c)
		{
			// An n of 0 or less writes nothing.
			for (long i = 0; i < n; i++)
				p[i] = c;
		}

		unsafe private static string CharacterText(sbyte *p, int length)
		{
			char[] text = new char[length];
			// Each byte goes through byte, so 0x80-0xFF become U+0080-U+00FF rather than negative
			// values.
			for (int i = 0; i < length; i++)
				text[i] = (char)(byte)p[i];
			return new string(text);
		}

		unsafe private static long IntegerValue(sbyte *p, int size)
		{
			switch (size)
			{
				// The value is sign-extended. Any size other than 1, 2 or 4 (8 included) reads 8
				// bytes.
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
				// The value is cut to size: 300 at size 1 stores 44.
				case 1: *p = (sbyte)value; break;
				case 2: *(short *)p = (short)value; break;
				case 4: *(int *)p = value; break;
				default: *(long *)p = value; break;
			}
		}

		unsafe private static void SetInteger(sbyte *p, int size, long value)
		{
			if (size == 8)
				*(long *)p = value;
			else
				SetInteger(p, size, (int)value);
		}

		unsafe private static void CharacterSpecifier(int *given, sbyte **address, int *length, sbyte *value, int valueLength)
		{
			// A null given marks an INQUIRE result, which has no given flag.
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
			// The buffer grows by column plus the old size: 32768 bytes and column 40000 give
			// 72768.
			AllocateIOBuffer(IO, (int)column + IO->max_buffer_length, 1);
		}

		unsafe private static void SetColumn(long column)
		{
			if (column < 0)
				column = 0;
			RecordRoom(column);
			// blen stays as it is, so an X or T past the text adds no blanks unless text follows.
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
						// With no data edit descriptor (a[1] == 0), reverting would loop forever.
						// reverted counts reversions in this call, so reaching the end twice
						// without using an item is the error.
						if (a[1] == 0 || reverted++ != 0)
							IO_Clean_Up(59);
						EndFormattedItem();
						// a[0] indexes the reversion point. When that point is a group's 16, case
						// 16 resets its count on entry.
						IO->format_address = a + a[0];
						break;
					case 16:
						// The count is set afresh on each entry, so a group entered again by
						// reversion repeats its full count.
						f[2] = f[1];
						IO->format_address = f + 4;
						break;
					case 17:
						short *g = a + f[1];
						g[2]--;
						// Worked: in "(2I3)" the count goes from 2 to 1 after the first I3 and the
						// format goes back to the I3. After the second it is 0 and the format goes
						// on past the 17's two shorts.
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
						// Tn counts columns from 1, so T1 is column 0.
						SetColumn(f[1] - 1);
						IO->format_address = f + 2;
						break;
					case 11:
						// A TL past the record's start stops at column 0 (SetColumn).
						SetColumn(column - f[1]);
						IO->format_address = f + 2;
						break;
					case 13:
						IO->kp = f[1];
						IO->format_address = f + 2;
						break;
					case 18:
					case 19:
						IO->ignore_blanks = *f == 18 ? 1 : 0;
						IO->format_address = f + 1;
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
			// A COMPLEX takes two REAL descriptors, real part first.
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
			if (w == 0) // I0, F0.d: the value in the fewest characters
				return s;
			// A null (ExponentText could not show the value) also becomes asterisks.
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
			// Iw.0 of 0 prints only blanks.
			if (m == 0 && v == 0)
				digits = "";
			if (m > 0)
				digits = digits.PadLeft(m, '0');
			// The sign goes before the zeros: -5 with m 3 is -005.
			return (v < 0 ? "-" : "") + digits;
		}

		private static string FixedText(double x, int d)
		{
			string s = Math.Abs(x).ToString("F" + d, CultureInfo.InvariantCulture);
			// 12 with d 0 is "12.". The sign comes from x itself, so -0.001 with d 2 is -0.00.
			if (d == 0)
				s = s + ".";
			return (x < 0 ? "-" : "") + s;
		}

		private static string ExponentText(double x, int d, int e, int k, char letter)
		{
			// Ew.d(Ee) with scale factor k: 0.ddddE+xx; null when it cannot be shown
			int n = k > 0 ? d + 1 : d + k;
			// k <= -d leaves no digits, and k > d + 1 asks for more digits than there are; either
			// gives no field.
			if (n <= 0 || k > d + 1)
				return null;
			string t = Math.Abs(x).ToString("E" + (n - 1), CultureInfo.InvariantCulture);
			int at = t.IndexOf('E');
			string digits = t.Substring(0, at).Replace(".", "");
			int exponent = x == 0 ? 0 : int.Parse(t.Substring(at + 1), CultureInfo.InvariantCulture) + 1 - k;
			// Worked: 1234.0 with d 3 and k 0 gives n 3, "1.23E+003", digits 123, exponent 4, so
			// 0.123E+04. With k 1, n is 4 and the result is 1.234E+03.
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
				// The exponent is taken after rounding to d digits, so the choice follows the
				// printed value. Worked: 12.5 in G10.3 gives "  12.5" and 4 blanks. Exponent -1 is
				// 0.1 <= |x| < 1.
				if (exponent >= -1 && exponent < d)
				{
					string s = FitNumber(FixedText(x, d - 1 - exponent), w - blanks);
					// If the value is too wide for w minus the blanks, all w columns become
					// asterisks.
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
			// Worked: with 6 digits, 123.456 has exponent 2 and prints as F with 3 decimals,
			// 123.456; 1e7 has exponent 7 and prints as 1.00000E+07. Zero is always F.
			if (x == 0 || (exponent >= -1 && exponent < digits))
				s = FixedText(Math.Abs(x), digits - 1 - exponent);
			else
				s = t.Substring(0, at) + (exponent < 0 ? "E-" : "E+") + Math.Abs(exponent).ToString("00", CultureInfo.InvariantCulture);
			return (x < 0 ? "-" : "") + s;
		}


		// The unit and file layer. A unit OPENed on a file holds its FileStream in fileStreamList[handle],
		// its full path in filename and its status (IOStatus); logFilePointer is where its next record is
		// read or written. What is written waits in pBuffer (bufferLength bytes, which belong at bufferBase
		// in the file; writeData while they wait) until FlushUnitBuffer writes them; physFilePointer is the
		// FileStream's own position.

		unsafe private static string Specifier(sbyte *address, int given, int length, string absent)
		{
			// a CHARACTER specifier's value, in capitals without blanks around it
			if (given == 0)
				return absent;
			return CharacterText(address, length).Trim().ToUpperInvariant();
		}

		unsafe private static void SetCharacter(sbyte *address, int length, string s)
		{
			// A null address means the result was not asked for. Longer text is cut to the length.
			if (address == null)
				return;
			for (int i = 0; i < length; i++)
				address[i] = (sbyte)(i < s.Length ? s[i] : ' ');
		}

		private static string UnitFileName(int number)
		{
			// GUESS: the file of a unit that no OPEN named: fort.N in the working folder
			return "fort." + number.ToString(CultureInfo.InvariantCulture);
		}

		unsafe private static int IsFileUnit(Unit *u)
		{
			// the console's unit (number -1) is not one
			return (u != null && u->number >= 0 && u->status.open != 0) ? 1 : 0;
		}

		unsafe private static FileStream UnitStream(Unit *u)
		{
			return (FileStream)fileStreamList[u->handle];
		}

		unsafe private static Unit *OpenUnit(int number, string path, FileMode mode, FileAccess access, ref int error)
		{
			// a new unit in the list, open on the file (formatted, sequential, BLANK='NULL'); null and the
			// error number when the file cannot be opened
			FileStream stream;
			try
			{
				stream = new FileStream(path, mode, access);
			}
			catch (Exception e)
			{
				error = ExceptionToIOError(e, 6);
				return null;
			}
			// The unit joins the list only after the file has opened, so a failure leaves no unit.
			Unit *u = unit_main_make_insert(unit, number, 1);
			// A slot freed by CloseUnitFile is reused before the list grows. Add returns the new
			// index.
			int k = fileStreamList.IndexOf(null);
			if (k < 0)
				k = fileStreamList.Add(stream);
			else
				fileStreamList[k] = stream;
			u->handle = k;
			u->desiredAccess = (int)access;
			u->fileSize = stream.Length;
			u->status.open = 1;
			u->status.formatted = 1;
			u->status.@null = 1;
			u->status.read_allowed = (access & FileAccess.Read) != 0 ? 1 : 0;
			u->status.write_allowed = (access & FileAccess.Write) != 0 ? 1 : 0;
			u->next_record = 1;
			// filename keeps the full path for the comparisons in IO_open and IO_inquire.
			CopyStringToCharArray(path, &u->filename, 260);
			return u;
		}

		unsafe private static Unit *PreconnectedUnit(int number)
		{
			// GUESS: a unit that no OPEN took (but the console's) is connected on its first READ or WRITE
			// to its file (UnitFileName), as STATUS='UNKNOWN', formatted or not as the statement is
			if (number < 0)
				return null;
			int error = 0;
			Unit *u = OpenUnit(number, Path.GetFullPath(UnitFileName(number)), FileMode.OpenOrCreate, FileAccess.ReadWrite, ref error);
			if (u != null)
				u->status.formatted = *(short *)((byte *)(IOTABLES) + 2 * IO->action + 2 * 34) != 0 || IO->action == 11 || IO->action == 12 || IO->action >= 15 ? 1 : 0;
			return u;
		}

		unsafe private static int CloseUnitFile(Unit *u, int delete)
		{
			// writes what waits, closes the file (delete: and deletes it); the unit stays, closed
			int error = FlushUnitBuffer(u);
			FileStream stream = UnitStream(u);
			try
			{
				stream.Close();
				if (u->device == 4)
					HtmlPrinterPage(stream.Name);
				if (delete != 0)
					File.Delete(stream.Name);
			}
			catch (Exception e)
			{
				// A flush error is kept over a close error.
				if (error == 0)
					error = ExceptionToIOError(e, 7);
			}
			// The slot and the unit are released even when closing failed.
			fileStreamList[u->handle] = null;
			u->status.open = 0;
			return error;
		}

		unsafe private static int UnitWrite(Unit *u, sbyte *p, int n)
		{
			// n bytes at the unit's position, through its buffer; a sequential file ends after them
			if (u->status.write_allowed == 0)
				return 138;
			if (u->writeData == 0)
			{
				FileStream stream = UnitStream(u);
				try
				{
					// The first write after reading or positioning cuts a sequential file at the
					// position, losing what came after.
					if (u->status.direct_access == 0 && stream.Length > u->logFilePointer)
					{
						stream.SetLength(u->logFilePointer);
						u->physFilePointer = stream.Position;
					}
				}
				catch (Exception e)
				{
					return ExceptionToIOError(e, 5);
				}
				u->bufferBase = u->logFilePointer;
				u->bufferLength = 0;
				u->writeData = 1;
			}
			u->status.eof = 0;
			while (n > 0)
			{
				// A full buffer is written out, and a new one starts where it ended.
				if (u->bufferLength == byteArray.Length)
				{
					int error = FlushUnitBuffer(u);
					if (error != 0)
						return error;
					u->bufferBase = u->logFilePointer;
					u->bufferLength = 0;
					u->writeData = 1;
				}
				int k = Math.Min(n, byteArray.Length - u->bufferLength);
				for (int i = 0; i < k; i++)
					u->pBuffer[u->bufferLength + i] = p[i];
				u->bufferLength += k;
				p += k;
				n -= k;
			}
			// Worked: bufferBase 100 with 30 bytes waiting puts the position at 130.
			u->logFilePointer = u->bufferBase + u->bufferLength;
			return 0;
		}

		unsafe private static string UnitReadLine(Unit *u)
		{
			// the line at the unit's position, without its line end; null at the end of the file
			if (u->writeData != 0)
			{
				// Waiting bytes are written first so the read sees them.
				int error = FlushUnitBuffer(u);
				if (error != 0)
					IO_Clean_Up(error);
			}
			FileStream stream = UnitStream(u);
			if (stream.Position != u->logFilePointer)
				stream.Seek(u->logFilePointer, SeekOrigin.Begin);
			System.Text.StringBuilder line = new System.Text.StringBuilder();
			int c;
			while ((c = stream.ReadByte()) >= 0 && c != '\n')
				line.Append((char)c);
			u->logFilePointer = u->physFilePointer = stream.Position;
			// An empty line gives "". Only a read at the very end gives null, and a last line
			// without a line end is still a record.
			if (c < 0 && line.Length == 0)
			{
				u->status.eof = 1;
				return null;
			}
			if (line.Length > 0 && line[line.Length - 1] == '\r')
				line.Length--;
			return line.ToString();
		}

		unsafe private static void WriteRecord(sbyte *p, int n, int lineEnd)
		{
			// a formatted record (lineEnd: with its line end) to the statement's file, else to the console.
			// GUESS: a record in a file ends as a line does on this system (Environment.NewLine).
			Unit *u = IO->unit_file_handle;
			if (IsFileUnit(u) == 0)
			{
				if (lineEnd != 0)
					WriteConsoleLineN(p, n);
				else
					WriteConsoleTextN(p, n);
				return;
			}
			int error = UnitWrite(u, p, n);
			if (error == 0 && lineEnd != 0)
			{
				string end = Environment.NewLine;
				sbyte *e = stackalloc sbyte[end.Length];
				for (int i = 0; i < end.Length; i++)
					e[i] = (sbyte)end[i];
				error = UnitWrite(u, e, end.Length);
			}
			if (error != 0)
				IO_Clean_Up(error);
		}


		// The read path's helpers

		// list-directed input: the value a repeat count (IO->repeat_count more times) gives again, and
		// whether a slash has ended the statement's input
		private static string listValue;
		private static int listSlash;

		unsafe private static void NextInputRecord()
		{
			// The next record in the record buffer: the internal file's next one, or a line of the file or of
			// the standard input (the console); blanks stand after its end (blen). Past the last record is
			// the END condition.
			if (IO->internal_file != 0)
			{
				// A null start means the statement's first record (StartIOStatement cleared the
				// pointer).
				sbyte *start = IO->buffer_start_pointer == null ? IO->internal_file_address : IO->buffer_start_pointer + IO->internal_file_length;
				// Worked: for a CHARACTER*10 variable the first record fills it, and a second
				// would end at 20, past 10, which is END.
				if (start + IO->internal_file_length > IO->internal_file_end_address)
					IO_Clean_Up(57);
				IO->buffer_start_pointer = start;
				IO->buffer_end_pointer = start + IO->internal_file_length;
				IO->blen = IO->buffer_end_pointer;
			}
			else
			{
				Unit *u = IO->unit_file_handle;
				string record;
				if (IsFileUnit(u) != 0)
				{
					if (u->status.read_allowed == 0)
						IO_Clean_Up(245);
					record = UnitReadLine(u);
				}
				else
					record = Console.In.ReadLine();
				// Tabs are expanded when the unit's readTabs is 0. With no unit (u null) the
				// record stays as read.
				if (record != null && u != null && u->readTabs == 0)
					record = TabsExpanded(record);
				if (record == null)
					IO_Clean_Up(57);
				// The buffer holds the record and at least one blank after it, and it only grows.
				if (IO->buffer == null || IO->max_buffer_length <= record.Length)
					AllocateIOBuffer(IO, Math.Max(DEFAULT_IO_BUFFER_SIZE, record.Length + 1), 0);
				Fill(IO->buffer, IO->max_buffer_length, 32);
				for (int i = 0; i < record.Length; i++)
					IO->buffer[i] = (sbyte)record[i];
				IO->buffer_start_pointer = IO->buffer;
				IO->buffer_end_pointer = IO->buffer + IO->max_buffer_length;
				// blen marks the record's end. RecordText reads blanks past it.
				IO->blen = IO->buffer + record.Length;
			}
			IO->buffer_pointer = IO->buffer_start_pointer;
		}

		unsafe private static string RecordText(sbyte *p, int w)
		{
			// w characters of the record from p on, blanks after its end
			char[] text = new char[w];
			for (int i = 0; i < w; i++)
				text[i] = p + i < IO->blen ? (char)(byte)p[i] : ' ';
			return new string(text);
		}

		unsafe private static string InputField(int type, int length, out int d)
		{
			// The text of an input item's next value, of type 0 INTEGER, 1 REAL, 2 LOGICAL or 3 CHARACTER (of
			// length characters). Formatted: the field of the next data edit descriptor (G is I, L or A by
			// the item's type; A without w takes length characters), d the digits after an implied decimal
			// point, a numeric field's blanks left out (BN) or made zeros (BZ). List-directed: the next
			// value, null for a null value (NextListValue).
			d = 0;
			if (IO->format_address == null)
				return NextListValue();
			short *f = NextDataEditDescriptor(1);
			int code = *f;
			if (code == 5 && type != 1)
				code = type == 0 ? 1 : type == 2 ? 7 : 6;
			if (type == 0 ? code != 1 : type == 1 ? (code < 2 || code > 5) : type == 2 ? code != 7 : code != 6)
				IOErrorWithRoutineName(51);
			// A without w takes the item's length.
			int w = code == 6 && f[1] == 0 ? length : f[1];
			if (type == 1)
				d = f[2];
			string s = RecordText(IO->buffer_pointer, w);
			// The pointer passes the whole field, even past the record's end.
			IO->buffer_pointer = IO->buffer_pointer + w;
			if (type == 3)
				return s;
			s = s.TrimStart(' ');
			// Worked: "1 2 " gives 12 with BN and 1020 with BZ. A blank field gives "" either way,
			// which reads as 0.
			return IO->ignore_blanks != 0 ? s.Replace(" ", "") : s.Replace(' ', '0');
		}

		unsafe private static string NextListValue()
		{
			// List-directed input: the next value, over as many records as it takes; null for a null value
			// (nothing before a comma, r*) and after a slash, which ends the statement's input. Values are
			// separated by a comma, blanks or the end of a record; r*value is the value r times.
			if (IO->repeat_count > 0)
			{
				IO->repeat_count--;
				return listValue;
			}
			if (listSlash != 0)
				return null;
			for (; ; )
			{
				// Blank records are passed over. Past the last one NextInputRecord raises END.
				while (IO->buffer_pointer < IO->blen && *IO->buffer_pointer == ' ')
					IO->buffer_pointer++;
				if (IO->buffer_pointer < IO->blen)
					break;
				NextInputRecord();
			}
			// Worked: in "1,,2" the first call takes 1 and its comma; the second meets the next
			// comma and returns null.
			if (*IO->buffer_pointer == ',')
			{
				IO->buffer_pointer++;
				return null;
			}
			if (*IO->buffer_pointer == '/')
			{
				// The slash is not passed, so every later item is null too.
				listSlash = 1;
				return null;
			}
			int r = 1;
			sbyte *p = IO->buffer_pointer;
			while (p < IO->blen && *p >= '0' && *p <= '9')
				p++;
			// Digits count as a repeat only before a *: "3*7" gives 7 three times, while "12" is a
			// value.
			if (p > IO->buffer_pointer && p < IO->blen && *p == '*')
			{
				r = int.Parse(RecordText(IO->buffer_pointer, (int)(p - IO->buffer_pointer)), CultureInfo.InvariantCulture);
				if (r == 0)
					IOErrorWithRoutineName(62);
				IO->buffer_pointer = p + 1;
			}
			string value = null;
			// "2*" followed by a blank or comma repeats a null value.
			if (IO->buffer_pointer < IO->blen && *IO->buffer_pointer != ' ' && *IO->buffer_pointer != ',' && *IO->buffer_pointer != '/')
				value = ListToken();
			// the separator after the value
			while (IO->buffer_pointer < IO->blen && *IO->buffer_pointer == ' ')
				IO->buffer_pointer++;
			// Only one comma is taken, so a second comma is a null value.
			if (IO->buffer_pointer < IO->blen && *IO->buffer_pointer == ',')
				IO->buffer_pointer++;
			listValue = value;
			IO->repeat_count = (short)(r - 1);
			return value;
		}

		unsafe private static string ListToken()
		{
			// a value's text: a quoted string (' or ", a doubled quote for one; it may go on in the next
			// record), a complex (re, im), or what stands up to a blank, comma, slash or the record's end
			System.Text.StringBuilder s = new System.Text.StringBuilder();
			char quote = (char)(byte)*IO->buffer_pointer;
			if (quote == '\'' || quote == '"')
			{
				IO->buffer_pointer++;
				for (; ; )
				{
					if (IO->buffer_pointer >= IO->blen)
					{
						// A quoted string may go on into the next record. The record break adds
						// nothing to it.
						NextInputRecord();
						continue;
					}
					char c = (char)(byte)*IO->buffer_pointer;
					IO->buffer_pointer++;
					if (c == quote)
					{
						// A closing quote at the record's end ends the string.
						if (IO->buffer_pointer >= IO->blen || (char)(byte)*IO->buffer_pointer != quote)
							break;
						IO->buffer_pointer++;
					}
					s.Append(c);
				}
				return s.ToString();
			}
			// Inside (re, im), blanks and commas belong to the value until the ).
			int inside = quote == '(' ? 1 : 0;
			while (IO->buffer_pointer < IO->blen)
			{
				char c = (char)(byte)*IO->buffer_pointer;
				if (inside == 0 && (c == ' ' || c == ',' || c == '/'))
					break;
				if (c == ')')
					inside = 0;
				s.Append(c);
				IO->buffer_pointer++;
			}
			return s.ToString();
		}

		private static long IntegerField(string s)
		{
			// [sign] digits; an empty field is 0
			long v;
			if (s.Length == 0)
				return 0;
			// Only a leading + or - is allowed; InputField has already dealt with blanks.
			if (!long.TryParse(s, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out v))
				IOErrorWithRoutineName(52);
			return v;
		}

		unsafe private static double RealField(string s, int d)
		{
			// [sign] digits [. digits] [E, D or Q [sign] digits, or sign digits]; without a point the last d
			// digits are the fraction, and without an exponent the scale factor (P) divides the value
			if (s.Length == 0)
				return 0;
			System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex.Match(s.ToUpperInvariant(), @"^([+-]?)(\d*)(\.(\d*))?(([EDQ][+-]?|[+-])(\d+))?$");
			// A sign, point or exponent with no digits is an error: ".", "-", "E5".
			if (!m.Success || m.Groups[2].Length + m.Groups[4].Length == 0)
				IOErrorWithRoutineName(52);
			// Worked: "12345" with d 2 is 123.45. "1.5E3" has digits 15 and exponent -1 + 3, so
			// 1500. "1.5-3" is 0.0015. With 2P and no exponent, "123" is 1.23.
			int exponent = m.Groups[3].Success ? -m.Groups[4].Length : -d;
			if (m.Groups[5].Success)
				exponent += (m.Groups[6].Value.EndsWith("-") ? -1 : 1) * int.Parse(m.Groups[7].Value, CultureInfo.InvariantCulture);
			else
				exponent -= IO->kp;
			double v = double.Parse(m.Groups[2].Value + m.Groups[4].Value + "E" + exponent.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
			return m.Groups[1].Value == "-" ? -v : v;
		}

		unsafe private static int ComplexValue(out double re, out double im)
		{
			// a COMPLEX input item: formatted, two REAL fields; list-directed, (re, im); 0 for a null value
			int d;
			re = im = 0;
			if (IO->format_address != null)
			{
				// Each part takes its own REAL descriptor.
				re = RealField(InputField(1, 0, out d), d);
				im = RealField(InputField(1, 0, out d), d);
				return 1;
			}
			string s = NextListValue();
			if (s == null)
				return 0;
			string[] parts = s.TrimStart('(').TrimEnd(')').Split(',');
			// Both parentheses must be there, with exactly one comma.
			if (!s.StartsWith("(") || !s.EndsWith(")") || parts.Length != 2)
				IOErrorWithRoutineName(52);
			re = RealField(parts[0].Trim(), 0);
			im = RealField(parts[1].Trim(), 0);
			return 1;
		}
	}
}
