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
	using subscript = ftn95lib.libgfortran.subscript;

	// Unformatted and direct access I/O, NAMELIST, and the routines that name the unit in use
	public sealed partial class RTLibrary1
	{
		// the record being read by a NAMELIST READ, and the column in it
		private static string namelistRecord;
		private static int namelistColumn;

		unsafe public static void RSU1__()
		{
			// GUESS: a sequential unformatted record is its length in bytes (INTEGER*4, little-endian), the
			// bytes, and the length again. A READ loads the whole record; a WRITE builds it (WSU2__).
			Unit *u = UnformattedUnit();
			// Any other action returns here with an empty record buffer for the items to fill.
			if (IO->action != 9)
				return;
			byte[] length = new byte[4];
			int got = UnitRead(u, length, 4);
			if (got == 0)
			{
				u->status.eof = 1;
				IO_Clean_Up(57);
			}
			// A partial length of 1 to 3 bytes gives -1, so it fails like a negative length does.
			// The check counts the 4 bytes of the trailing length: for a 12-byte record, 16 bytes
			// must remain after the leading length.
			int n = got == 4 ? BitConverter.ToInt32(length, 0) : -1;
			if (n < 0 || n + 4 > UnitStream(u).Length - u->logFilePointer)
				IO_Clean_Up(110);
			byte[] record = new byte[n + 4];
			UnitRead(u, record, n + 4);
			// The trailing length sits at offset n, just past the data, and must repeat the
			// leading one.
			if (BitConverter.ToInt32(record, n) != n)
				IO_Clean_Up(110);
			LoadRecord(record, n);
		}

		unsafe public static void RDU1__()
		{
			// a direct access record is RECL bytes at (REC - 1) * RECL; a READ of a record the file does not
			// hold is an error
			Unit *u = UnformattedUnit();
			if (IO->da_record_number <= 0)
				IO_Clean_Up(95);
			IO->record_length = u->status.recl;
			DirectPosition(u, u->status.recl);
			if (IO->action != 13)
				return;
			byte[] record = new byte[IO->record_length];
			if (UnitRead(u, record, IO->record_length) < IO->record_length)
				IO_Clean_Up(95);
			LoadRecord(record, IO->record_length);
		}

		unsafe public static void XSUX__(sbyte *addr, int *count, ref short elemSize, int charLen)
		{
			// One item of an unformatted statement: *count elements of elemSize bytes (CHARACTER: charLen;
			// the INTEGER*1 writes pass -1) to or from the record at IO->buffer_pointer. REAL*10 and
			// COMPLEX*20 come as 10 and 20 but are a double and two doubles here: what is stored goes.
			int size = charLen > 0 ? charLen : (elemSize < 0 ? -elemSize : elemSize);
			// A 10-byte item moves 8 bytes and a 20-byte item moves 16, which is what the storage
			// holds.
			if (size == 10 || size == 20)
				size = size / 10 * 8;
			// The count times the size is taken in long, so a large array cannot overflow an int.
			long n = (long)*count * size;
			// A nonzero IOTABLES entry for the action means the item is taken from the record.
			// Zero means the item is put into it.
			if (*(short *)((byte *)(IOTABLES) + 2 * IO->action) != 0)
			{
				if (IO->buffer_pointer + n > IO->blen)
					IO_Clean_Up(158);
				for (long i = 0; i < n; i++)
					addr[i] = IO->buffer_pointer[i];
			}
			else
			{
				// Only a unit with a record length limits the record. Otherwise RecordRoom grows
				// the buffer to fit.
				if (IO->record_length > 0 && IO->buffer_pointer - IO->buffer_start_pointer + n > IO->record_length)
					IO_Clean_Up(130);
				RecordRoom(IO->buffer_pointer - IO->buffer_start_pointer + n);
				for (long i = 0; i < n; i++)
					IO->buffer_pointer[i] = addr[i];
				// blen marks the end of the data written so far. WSU2__ and WDU2__ write up to it.
				IO->blen = IO->buffer_pointer + n;
			}
			IO->buffer_pointer = IO->buffer_pointer + n;
			IO->bytes_transfered = IO->bytes_transfered + (int)n;
		}

		unsafe public static void WSU2__()
		{
			// the record built by the items, between its lengths (RSU1__)
			int n = (int)(IO->blen - IO->buffer_start_pointer);
			int error = UnitWrite(IO->unit_file_handle, (sbyte *)&n, 4);
			if (error == 0)
				error = UnitWrite(IO->unit_file_handle, IO->buffer_start_pointer, n);
			if (error == 0)
				error = UnitWrite(IO->unit_file_handle, (sbyte *)&n, 4);
			if (error != 0)
				IO_Clean_Up(error);
			END_RU__();
		}

		unsafe public static void WDU2__()
		{
			// the record built by the items, padded with zero bytes to RECL, at record REC (RDU1__)
			RecordRoom(IO->record_length);
			// The bytes from the end of the data up to RECL become zero. RecordRoom has first made
			// the buffer at least RECL long.
			Fill(IO->blen, IO->buffer_start_pointer + IO->record_length - IO->blen, 0);
			int error = UnitWrite(IO->unit_file_handle, IO->buffer_start_pointer, IO->record_length);
			if (error != 0)
				IO_Clean_Up(error);
			END_RU__();
		}

		unsafe public static void WNML__()
		{
			// GUESS: the namelist table that NML= passes (fcode 13), decided here once. A Namelist
			// (INTEGER*4 entries, the group's name as a length byte and its characters) is followed by one
			// NamelistEntryID per variable (total_size, the name as a length byte and its characters), each
			// followed by its NamelistEntry (type as in InitStaticIO, value_pointer, size: a CHARACTER's length,
			// dimensions, and the lower and upper bound of each); total_size is the length of both, so
			// that NextNamelistEntryID reaches the next. A derived type (14) is not written or read.
			// The group goes out as the records "&NAME", " VAR=value,value,..." for each variable (a
			// CHARACTER value in apostrophes), and " /".
			StartRecord();
			PutText("&" + NamelistName(&IO->namelist->id_length));
			EndFormattedItem();
			NamelistEntryID *id = FirstNamelistEntryID(IO->namelist);
			for (int k = 0; k < IO->namelist->entries; k++, id = NextNamelistEntryID(id))
			{
				NamelistEntry *var = (NamelistEntry *)(&id->id + id->id_length);
				int size = NamelistElementSize(var);
				PutText(" " + NamelistName(&id->id_length) + "=");
				for (long e = 0; e < NamelistElements(var); e++)
					PutText(NamelistValue(var->type, (sbyte *)var->value_pointer + e * size, size) + ",");
				EndFormattedItem();
			}
			PutText(" /");
			EndFormattedItem();
			END_RU__();
		}

		unsafe public static void RNML__()
		{
			// Reads "&NAME VAR=value, ..., ARR(2)=value, ... /" (records end like a blank): records up to
			// the group's "&NAME" are passed over; a value r*v stands for r of them, an empty one leaves
			// the element alone.
			string group = NamelistName(&IO->namelist->id_length);
			namelistRecord = null;
			for (; ; )
			{
				if (NamelistRecord() == 0)
					IO_Clean_Up(57);
				string record = namelistRecord.TrimStart();
				// The length test keeps the Substring in range. The character after the name must
				// not continue a name, so "&ABCD" is not taken as group ABC.
				if (record.Length > group.Length && record[0] == '&' && String.Compare(record.Substring(1, group.Length), group, true) == 0 && (record.Length == group.Length + 1 || !IsNameCharacter(record[group.Length + 1])))
					break;
			}
			// The column is measured in the untrimmed record, past the first '&' and the group's
			// name.
			namelistColumn = namelistRecord.IndexOf('&') + 1 + group.Length;
			subscript *subs = stackalloc subscript[8];
			for (; ; )
			{
				// Commas between variables are passed over here.
				int c = NamelistSkipBlanks(1);
				if (c == '/' || c == '&')
					break;
				string name = NamelistWord();
				if (name.Length == 0)
					IO_Clean_Up(202);
				NamelistEntry *var = FindNamelistEntry(name);
				if (var == null)
					IO_Clean_Up(204);
				int size = NamelistElementSize(var);
				long element = 0;
				SetupNamelistSubscripts(var, subs);
				// Without a subscript the values start at the first element and run on through the
				// array.
				if (NamelistSkipBlanks(0) == '(')
				{
					namelistColumn++;
					for (int d = 0; d < var->dimensions; d++)
					{
						NamelistSkipBlanks(0);
						long v;
						if (!Int64.TryParse(NamelistWord(), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out v))
							IO_Clean_Up(205);
						if (v < subs[d].lower_bound || v > subs[d].upper_bound)
							IO_Clean_Up(206);
						// The parsed subscript replaces the lower bound for NamelistElementOffset.
						// The subscripts are set up again for each variable.
						subs[d].lower_bound = (int)v;
						if (NamelistSkipBlanks(0) != (d == var->dimensions - 1 ? ')' : ','))
							IO_Clean_Up(205);
						namelistColumn++;
					}
					element = NamelistElementOffset(var, subs);
				}
				if (NamelistSkipBlanks(0) != '=')
					IO_Clean_Up(170);
				namelistColumn++;
				long elements = NamelistElements(var);
				for (; ; )
				{
					c = NamelistSkipBlanks(0);
					// A name followed by "=" or "(" starts the next variable. A value such as T is
					// a name character but is not followed by either, so it stays a value.
					if (c == '/' || c == '&' || (IsNameCharacter((char)c) && NamelistNameFollows()))
						break;
					int repeat = 1;
					string value = NamelistValueText(ref repeat);
					// For "3*1.5" the value goes into three elements in turn. A value beyond the
					// last element is an error.
					for (int r = 0; r < repeat; r++, element++)
					{
						if (element >= elements)
							IO_Clean_Up(203);
						// A null (empty) value still uses up its elements but leaves them
						// unchanged.
						if (value != null && NamelistStore(var->type, (sbyte *)var->value_pointer + element * size, size, value) == 0)
							IO_Clean_Up(202);
					}
					// Only one comma after a value is taken here. Another comma gives an empty
					// value on the next pass.
					if (NamelistSkipBlanks(0) == ',')
						namelistColumn++;
				}
			}
			END_RU__();
		}

		unsafe public static void OPEN_TO_PRINTER__(int *lu)
		{
			OpenPrinterUnit(*lu, 3);
		}

		unsafe public static void OPEN_TO_HTML_PRINTER__(int *lu)
		{
			OpenPrinterUnit(*lu, 4);
		}

		unsafe public static void READ_TABS__(int *stream)
		{
			// formatted input on the unit reads a tab as it is, not as blanks (TabsExpanded)
			if (STATIC_IO_INITIALISED == 0)
				InitStaticIO();
			Monitor.Enter(criticalSection);
			try
			{
				Unit *u = FindUnit(unit, *stream);
				if (u != null)
					u->readTabs = 1;
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}
		}

		unsafe public static void OPEN_TO_EDIT_BOX__(int *lu, int *edit_info)
		{
			// a ClearWin edit box is a window, and the SALFLIBC stand-in has none: an I/O error on the unit
			if (STATIC_IO_INITIALISED == 0)
				InitStaticIO();
			Monitor.Enter(criticalSection);
			try
			{
				StartIOStatement(6);
				IO->recursive_io = 1;
				IO->unit_number = *lu;
				IO_Clean_Up(132);
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}
		}

		unsafe public static void GET_CURRENT_FORTRAN_UNIT__(short *lu)
		{
			// the unit of the I/O statement in progress (a function in its list, a callback), else of the last
			*lu = (short)(IO != null ? IO->unit_number : -1);
		}

		unsafe public static void GET_CURRENT_FORTRAN_IO__(short *iunit, int *recn, int *recl, short *status, int *nchs)
		{
			// GUESS: status is the statement's action (IO->action: 1 formatted READ, 2 WRITE, ... 16 NAMELIST
			// WRITE, 0 none yet); recn the record of a direct access statement (REC=, counted on by each
			// further formatted record), recl the unit's RECL, nchs the characters (bytes, unformatted)
			// transferred in the current record so far
			GET_CURRENT_FORTRAN_UNIT__(iunit);
			*recn = 0;
			*recl = 0;
			*status = 0;
			*nchs = 0;
			if (IO == null)
				return;
			*recn = IO->da_record_number;
			*recl = IO->unit_file_handle != null ? IO->unit_file_handle->status.recl : 0;
			*status = (short)IO->action;
			// For these actions nchs is the byte count that XSUX__ keeps. For the others it is the
			// position in the record buffer.
			if (IO->action >= 9 && IO->action <= 14 && IO->action != 11 && IO->action != 12)
				*nchs = IO->bytes_transfered;
			else
				*nchs = (int)(IO->buffer_pointer - IO->buffer_start_pointer);
		}


		// The helpers of unformatted and NAMELIST I/O

		unsafe private static void StartRecord()
		{
			// an empty record buffer for the statement's unit
			if (IO->unit_file_handle == null)
				IO_Clean_Up(94);
			if (IO->buffer == null)
				InitIOBuffer(IO);
			// Blanks (32) are the fill of a formatted record. Unformatted items overwrite what
			// they use.
			Fill(IO->buffer, IO->max_buffer_length, 32);
			IO->buffer_start_pointer = IO->buffer;
			IO->buffer_end_pointer = IO->buffer + IO->max_buffer_length;
			IO->buffer_pointer = IO->buffer_start_pointer;
			IO->blen = IO->buffer_start_pointer;
		}

		private static string TabsExpanded(string record)
		{
			// GUESS: a tab in an input record is the blanks up to the next tab stop, every 8 columns, unless
			// READ_TABS__ asked for the unit's tabs as they are
			System.Text.StringBuilder s = new System.Text.StringBuilder();
			foreach (char c in record)
			{
				if (c == '\t')
					s.Append(' ', 8 - s.Length % 8);
				else
					s.Append(c);
			}
			return s.ToString();
		}

		unsafe private static void DirectFormattedStart()
		{
			// GUESS: a formatted direct access record is a line of RECL characters, blank-padded, and its line
			// end (Environment.NewLine), at (REC - 1) * (RECL + the line end's length)
			Unit *u = IO->unit_file_handle;
			if (IO->internal_file != 0)
				IO_Clean_Up(101);
			if (IsFileUnit(u) == 0 || u->status.formatted == 0 || u->status.direct_access == 0)
				IO_Clean_Up(90);
			if (IO->format_address == null)
				IO_Clean_Up(100);
			if (IO->da_record_number <= 0)
				IO_Clean_Up(95);
			IO->record_length = u->status.recl;
			// Each record is RECL plus the line end. With RECL 80 and a two-character line end,
			// REC 3 starts at 2 * 82 = 164.
			DirectPosition(u, u->status.recl + Environment.NewLine.Length);
		}

		unsafe private static void DirectFormattedRecord()
		{
			// a record written by formatted direct access fills RECL (EndFormattedItem has counted it)
			if (IO->blen - IO->buffer_start_pointer > IO->record_length)
				IO_Clean_Up(68);
			RecordRoom(IO->record_length);
			IO->blen = IO->buffer_start_pointer + IO->record_length;
			IO->unit_file_handle->next_record = IO->da_record_number;
		}

		unsafe private static void OpenPrinterUnit(int number, int device)
		{
			// GUESS: there is no printer here. The unit (device 3; 4 the HTML printer, as OpenToWindow's
			// window is 2) writes to the stand-in file printerN.txt (printerN.html) in the working folder,
			// made afresh; an HTML page is made of it when the unit is closed (HtmlPrinterPage)
			if (STATIC_IO_INITIALISED == 0)
				InitStaticIO();
			Monitor.Enter(criticalSection);
			try
			{
				StartIOStatement(6);
				IO->recursive_io = 1;
				IO->unit_number = number;
				unit_main_free_unit_number(unit, number);
				int error = 0;
				string name = "printer" + number.ToString(CultureInfo.InvariantCulture) + (device == 4 ? ".html" : ".txt");
				Unit *u = OpenUnit(number, Path.GetFullPath(name), FileMode.Create, FileAccess.Write, ref error);
				if (u == null)
					IO_Clean_Up(error);
				u->device = device;
				END_RU__();
			}
			catch (IOLibraryException)
			{
			}
			finally
			{
				Monitor.Exit(criticalSection);
			}
		}

		private static void HtmlPrinterPage(string name)
		{
			// the records the HTML printer's unit wrote, as the text of a page
			string text = File.ReadAllText(name).Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
			File.WriteAllText(name, "<html><body><pre>" + Environment.NewLine + text + "</pre></body></html>" + Environment.NewLine);
		}

		unsafe private static Unit *UnformattedUnit()
		{
			// the statement's unit, OPENed for unformatted I/O of its access, and an empty record buffer
			Unit *u = IO->unit_file_handle;
			StartRecord();
			if (IsFileUnit(u) == 0)
				IO_Clean_Up(63);
			// Actions 13 and above need a direct access unit, and the others need a sequential
			// one.
			if (u->status.formatted != 0 || u->status.direct_access != (IO->action >= 13 ? 1 : 0))
				IO_Clean_Up(90);
			return u;
		}

		unsafe private static void DirectPosition(Unit *u, int length)
		{
			// the unit at record REC of records of length bytes; for a READ the file must hold it
			int error = FlushUnitBuffer(u);
			if (error != 0)
				IO_Clean_Up(error);
			// The cast to long comes before the multiplication so that large REC values do not
			// overflow. For example, REC 3 of 80-byte records starts at byte 160.
			u->logFilePointer = (long)(IO->da_record_number - 1) * length;
			if (*(short *)((byte *)(IOTABLES) + 2 * IO->action) != 0 && u->logFilePointer + length > UnitStream(u).Length)
				IO_Clean_Up(95);
			u->next_record = IO->da_record_number + 1;
		}

		unsafe private static int UnitRead(Unit *u, byte[] data, int n)
		{
			// n bytes at the unit's position, fewer at the end of the file: how many
			if (u->status.read_allowed == 0)
				IO_Clean_Up(245);
			int error = FlushUnitBuffer(u);
			if (error != 0)
				IO_Clean_Up(error);
			FileStream stream = UnitStream(u);
			if (stream.Position != u->logFilePointer)
				stream.Seek(u->logFilePointer, SeekOrigin.Begin);
			int got = 0, k;
			// Read may return fewer bytes than asked, so the loop goes on until n bytes or the end
			// of the file.
			while (got < n && (k = stream.Read(data, got, n - got)) > 0)
				got += k;
			u->logFilePointer = u->physFilePointer = stream.Position;
			return got;
		}

		unsafe private static void UnformattedBackspace(Unit *u)
		{
			// BACKSPACE over an unformatted record: its length after it, its bytes, its length before (RSU1__)
			FileStream stream = UnitStream(u);
			byte[] length = new byte[4];
			stream.Seek(u->logFilePointer - 4, SeekOrigin.Begin);
			stream.Read(length, 0, 4);
			// The pointer is at the end of the record. The length before it takes the pointer back
			// past both lengths and the data: a 12-byte record ending at 120 starts at 120 - 12 -
			// 8 = 100. The result is never below 0.
			u->logFilePointer = Math.Max(0, u->logFilePointer - BitConverter.ToInt32(length, 0) - 8);
			u->physFilePointer = stream.Position;
		}

		unsafe private static void LoadRecord(byte[] record, int n)
		{
			// the record read into the record buffer, for the items to take
			RecordRoom(n);
			Marshal.Copy(record, 0, (IntPtr)IO->buffer_start_pointer, n);
			IO->blen = IO->buffer_start_pointer + n;
		}

		unsafe private static string NamelistName(byte *length)
		{
			return CharacterText((sbyte *)length + 1, *length);
		}

		unsafe private static NamelistEntryID *FirstNamelistEntryID(Namelist *nl)
		{
			// The entries begin right after the group's name characters.
			return (NamelistEntryID *)(&nl->id + nl->id_length);
		}

		unsafe private static NamelistEntry *FindNamelistEntry(string name)
		{
			NamelistEntryID *id = FirstNamelistEntryID(IO->namelist);
			for (int k = 0; k < IO->namelist->entries; k++, id = NextNamelistEntryID(id))
			{
				if (String.Compare(NamelistName(&id->id_length), name, true) == 0)
					return (NamelistEntry *)(&id->id + id->id_length);
			}
			return null;
		}

		unsafe private static int NamelistElementSize(NamelistEntry *var)
		{
			if (var->type == 9 || var->type == 14)
				return var->size;
			// CHARACTER and derived entries carry their own size, while the other types are sized
			// from TYPE_SIZE.
			return ((int *)TYPE_SIZE)[var->type];
		}

		unsafe private static long NamelistElements(NamelistEntry *var)
		{
			long n = 1;
			NamelistSubscript *s = &var->subscript;
			for (int d = 0; d < var->dimensions; d++)
				n = n * (s[d].upper_bound - s[d].lower_bound + 1);
			return n;
		}

		unsafe private static string NamelistValue(int type, sbyte *p, int size)
		{
			switch (type)
			{
				case 4:
				case 5:
				case 6:
					return IntegerValue(p, size) != 0 ? "T" : "F";
				case 7:
					return ListDirectedReal(*(float *)p, 6);
				case 8:
				case 10:
					return ListDirectedReal(*(double *)p, 15);
				case 9:
					// Apostrophes inside are doubled, so it's goes out as 'it''s'.
					return "'" + CharacterText(p, size).Replace("'", "''") + "'";
				case 11:
					return "(" + ListDirectedReal(((float *)p)[0], 6) + "," + ListDirectedReal(((float *)p)[1], 6) + ")";
				case 12:
				case 13:
					return "(" + ListDirectedReal(((double *)p)[0], 15) + "," + ListDirectedReal(((double *)p)[1], 15) + ")";
				case 14:
					IO_Clean_Up(156);
					return null;
				default:
					return IntegerValue(p, size).ToString(CultureInfo.InvariantCulture);
			}
		}

		unsafe private static int NamelistStore(int type, sbyte *p, int size, string value)
		{
			// stores one value text into the element at p: 0 when the text is not of the element's type
			double re, im;
			switch (type)
			{
				case 4:
				case 5:
				case 6:
					// ".TRUE." and "TRUE" both come down to a leading T.
					string l = value.TrimStart('.').ToUpperInvariant();
					if (l.Length == 0 || (l[0] != 'T' && l[0] != 'F'))
						return 0;
					SetInteger(p, size, l[0] == 'T' ? 1 : 0);
					return 1;
				case 7:
				case 8:
				case 10:
					if (!NamelistReal(value, out re))
						return 0;
					if (type == 7)
						*(float *)p = (float)re;
					else
						*(double *)p = re;
					return 1;
				case 9:
					if (value.Length > 0 && (value[0] == '\'' || value[0] == '"'))
						value = value.Substring(1, value.Length - 2).Replace(new string(value[0], 2), new string(value[0], 1));
					for (int i = 0; i < size; i++)
						p[i] = (sbyte)(i < value.Length ? value[i] : ' ');
					return 1;
				case 11:
				case 12:
				case 13:
					int comma = value.IndexOf(',');
					// In "(1.5,2.0)" the comma is at 4, so the real part is "1.5" and the
					// imaginary part is "2.0". The value is never empty here, because
					// NamelistValueText gives null for an empty value.
					if (value[0] != '(' || value[value.Length - 1] != ')' || comma < 0 || !NamelistReal(value.Substring(1, comma - 1), out re) || !NamelistReal(value.Substring(comma + 1, value.Length - comma - 2), out im))
						return 0;
					if (type == 11)
					{
						((float *)p)[0] = (float)re;
						((float *)p)[1] = (float)im;
					}
					else
					{
						((double *)p)[0] = re;
						((double *)p)[1] = im;
					}
					return 1;
				case 14:
					return 0;
				default:
					long v;
					if (!Int64.TryParse(value, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out v))
						return 0;
					// Only an 8-byte integer keeps all of the long; smaller ones go through
					// SetInteger as an int.
					if (size == 8)
						*(long *)p = v;
					else
						SetInteger(p, size, (int)v);
					return 1;
			}
		}

		private static bool NamelistReal(string text, out double value)
		{
			// A D exponent is read as E, so "1.5D3" is 1500.
			return Double.TryParse(text.Trim().ToUpperInvariant().Replace('D', 'E'), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
		}

		private static bool IsNameCharacter(char c)
		{
			return Char.IsLetterOrDigit(c) || c == '_';
		}

		unsafe private static int NamelistSkipBlanks(int commas)
		{
			// the next character that is not a blank (nor a comma when commas != 0), reading records as
			// needed; the end of the input in the group is an error
			for (; ; )
			{
				if (namelistColumn >= namelistRecord.Length)
				{
					if (NamelistRecord() == 0)
						IO_Clean_Up(201);
					// At the end of a record, skipping goes on into the next one, so a record end
					// separates like a blank.
					namelistColumn = 0;
					continue;
				}
				char c = namelistRecord[namelistColumn];
				if (c != ' ' && c != '\t' && (commas == 0 || c != ','))
					return c;
				namelistColumn++;
			}
		}

		private static string NamelistWord()
		{
			int start = namelistColumn;
			// Signs are part of a word, so a subscript like -1 parses.
			while (namelistColumn < namelistRecord.Length && (IsNameCharacter(namelistRecord[namelistColumn]) || namelistRecord[namelistColumn] == '-' || namelistRecord[namelistColumn] == '+'))
				namelistColumn++;
			return namelistRecord.Substring(start, namelistColumn - start);
		}

		private static bool NamelistNameFollows()
		{
			// a name at namelistColumn is the next variable's when "=" or "(" follows it in the record
			int c = namelistColumn;
			while (c < namelistRecord.Length && IsNameCharacter(namelistRecord[c]))
				c++;
			while (c < namelistRecord.Length && namelistRecord[c] == ' ')
				c++;
			return c < namelistRecord.Length && (namelistRecord[c] == '=' || namelistRecord[c] == '(');
		}

		unsafe private static string NamelistValueText(ref int repeat)
		{
			// the text of the value at namelistColumn (null: an empty value), after its repeat count
			int start = namelistColumn;
			int c = start;
			while (c < namelistRecord.Length && namelistRecord[c] >= '0' && namelistRecord[c] <= '9')
				c++;
			// Digits count as a repeat only when '*' follows. "12" alone is the value itself.
			if (c > start && c < namelistRecord.Length && namelistRecord[c] == '*')
			{
				repeat = Int32.Parse(namelistRecord.Substring(start, c - start), CultureInfo.InvariantCulture);
				namelistColumn = start = c + 1;
			}
			// After "3*", a comma, blank, slash or the end of the record makes the value empty.
			if (namelistColumn >= namelistRecord.Length || namelistRecord[namelistColumn] == ',' || namelistRecord[namelistColumn] == ' ' || namelistRecord[namelistColumn] == '/')
				return null;
			char first = namelistRecord[namelistColumn];
			if (first == '\'' || first == '"')
			{
				for (namelistColumn++; ; namelistColumn++)
				{
					if (namelistColumn >= namelistRecord.Length)
						IO_Clean_Up(202);
					if (namelistRecord[namelistColumn] == first)
					{
						// A doubled quote stays inside the string. A string cannot run on into the
						// next record.
						if (namelistColumn + 1 >= namelistRecord.Length || namelistRecord[namelistColumn + 1] != first)
							break;
						namelistColumn++;
					}
				}
				namelistColumn++;
			}
			else if (first == '(')
			{
				// A complex value ends at the first ')'.
				namelistColumn = namelistRecord.IndexOf(')', namelistColumn);
				if (namelistColumn < 0)
					IO_Clean_Up(91);
				namelistColumn++;
			}
			else
			{
				while (namelistColumn < namelistRecord.Length && " ,/".IndexOf(namelistRecord[namelistColumn]) < 0)
					namelistColumn++;
			}
			return namelistRecord.Substring(start, namelistColumn - start);
		}

		unsafe private static int NamelistRecord()
		{
			// the next record of the statement's unit into namelistRecord: 0 at the end of the file
			Unit *u = IO->unit_file_handle;
			if (IsFileUnit(u) != 0)
			{
				if (u->status.read_allowed == 0)
					IO_Clean_Up(245);
				// A unit that is not a file reads its records from Console.In.
				namelistRecord = UnitReadLine(u);
			}
			else
				namelistRecord = Console.In.ReadLine();
			namelistColumn = 0;
			return namelistRecord != null ? 1 : 0;
		}
	}
}
