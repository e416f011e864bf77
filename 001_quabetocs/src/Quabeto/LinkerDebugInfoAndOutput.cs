/*
 * Copies packed debug-info records from a byte buffer into a memory stream, attaches byte and
 * string blobs as custom attributes to emitted fields, types, methods and the assembly, and
 * finishes a link by saving the assembly and patching bytes in the written file.
 * debuginfo_to_stream moves a shared cursor k through data and writes through string_to_stream and
 * int_to_stream, so its reads must follow the producer's record layout exactly.
 * write_map_information lists functions and common blocks to map_stream_writer. The DB display
 * helpers print objects in display_colour and then restore the previous console colour.
 */
using System;
using System.Reflection.Emit;
using System.Reflection;
using System.Runtime.CompilerServices;
using Quabeto.Fortran;
using System.IO;
using System.Collections;
using System.Text;

namespace Quabeto
{
	public sealed partial class Linker
	{
		/// <summary>
		/// Reads one record starting at k and leaves k just past it. The record holds the name, the
		/// flags, the access flags, the buffer type and a length, followed by optional sections
		/// chosen by flag bits. It returns the name, which may carry added prefixes, and id indexes
		/// all_things as a variable.
		/// </summary>
		public static string debuginfo_to_stream (int id,
			ref MemoryStream s, 
			ref int k, 
			byte[] data)
		{
			string name=utils.bytes_to_string(data, ref k);
			int mangle_dbg_flags=utils.bytes_to_int32(data,ref k); // flags
			if ((mangle_dbg_flags & mdf_equivalenced) == mdf_equivalenced)
			{
				// The equivalence prefix names the block and this variable's offset, found by
				// matching names in the block's item list. For example, block "E", offset 8 and
				// name "X" give "{E,+8}X". If no item matches, item ends null and the name is
				// unchanged.
				variable svar=(variable)all_things[id];
				if (svar!=null && svar.equivalence_block!=null)
				{
					equivalence_block sblk=svar.equivalence_block;
					string vname=sblk.var_name;
					equivalence_item item=sblk.first_item;
					while (item!=null)
					{
						if (item.name==svar.name)
							break;
						else
							item=item.next;
					}

					if (item!=null)
					{
						name="{"+vname+",+"+item.offset+"}"+name;					
					}
				}
			}
			

			if ((mangle_dbg_flags & mdf_mangled) == mdf_mangled)
			{
				// This prefix is added after the equivalence one, so it sits outermost, as in
				// "{F}{E,+8}X".
				variable tvar=(variable)all_things[id];
				if (tvar!=null && tvar.builder!=null)
				{
					name = "{"+((FieldBuilder)tvar.builder).Name +
							"}" + name;
				}
			}
			// The premangled bit only sets the mangled bit in the flags that are written out. The
			// name was already built, so no field prefix comes from premangled alone.
			if ((mangle_dbg_flags & mdf_premangled) == mdf_premangled)
				mangle_dbg_flags = mangle_dbg_flags | mdf_mangled;

			string_to_stream(name, s);
	
			int_to_stream(mangle_dbg_flags, s);

			int accflags = utils.bytes_to_int32 (data, ref k); // access flags
			int_to_stream(accflags, s);
			int buftype = utils.bytes_to_int32 (data, ref k); // buffer type
			int_to_stream(buftype, s);
		
			int morecodelen = utils.bytes_to_int32 (data, ref k);
				// length of the common subscripting material
			int_to_stream(morecodelen, s);


			// Bit 1 adds a dimension count and one extra value. Each dimension then has a
			// bound-flags word followed by exactly five values.
			if ((mangle_dbg_flags & 1) == 1) // these debuginfo entires have array bound challenges
			{
				int dimension_count, bit, m, bound_flags, value;
				dimension_count = utils.bytes_to_int32 (data, ref k);
				bit = 1;
				int_to_stream(dimension_count, s);
				value = utils.bytes_to_int32 (data, ref k);
				int_to_stream(value, s);
				for (m=0;m<dimension_count;m++)
				{
					bound_flags = utils.bytes_to_int32 (data, ref k);
					int_to_stream(bound_flags, s);
					bit = 1;
					// Each of the five values is tested against the next bit of bound_flags, from
					// 1 up to 16. A set bit with a positive value is read as an all_things id, and
					// that variable's name is written as a string instead of the int, so the
					// output length varies. For example, bound_flags 2 with a second value of 7
					// writes the name of all_things[7].
					for (int j=0;j<5;j++)
					{
						value = utils.bytes_to_int32 (data, ref k);
						if ((bound_flags & bit) == bit && value > 0) 
						{
							variable tvar=(variable)all_things[value];
							if (tvar!=null)
							{
								string_to_stream (tvar.name, s);
							}
							else
							{
								string_to_stream ("unknown", s);
							}
						}
						else
						{	
							int_to_stream(value, s);
						}
						bit <<= 1;
					}
				}
			}


			if ((mangle_dbg_flags & 0x80) == 0x80)
			{
				int byte_count;
				// here is the same kind of treatment for dimen_buffers and
				// the existence of buffer types line 999999
				byte_count = utils.bytes_to_int32(data, ref k);
				int_to_stream(byte_count, s);
				// Ints are copied until the byte count falls to zero or below, so a count that is
				// not a multiple of 4 rounds up. A count of 10 copies 3 ints, and a count of zero
				// or less copies none.
				while (byte_count>0)
				{	
					int_to_stream(utils.bytes_to_int32(data, ref k), s);
					byte_count = byte_count - 4;
				}
			}
		
			if (accflags == 14)
			{
				int j =  utils.bytes_to_int32(data, ref k);
				// Only this marker value is followed by a count and that many ints. Any other
				// value is copied alone.
				if (j == -1015)
				{
					int_to_stream(j, s);
					j = utils.bytes_to_int32(data, ref k);
					int_to_stream(j, s);
					while (j-->0)
					{
						int_to_stream(utils.bytes_to_int32(data, ref k), s);
					}
				}
				else
					int_to_stream(j, s);
			}
			return name;
		}

		public static void attach_user_attribute ( Type att_type,
                                              Type[] arg_type,
                                              object[] args,
                                              int target )
		{
			CustomAttributeBuilder userattr;
			// The constructor is looked up by arg_type, so args must match it. Target 0 queues the
			// attribute in function_attributes, and other values outside 0 to 2 build it but
			// attach it nowhere.
			ConstructorInfo userinfo = att_type.GetConstructor ( arg_type );
			userattr = new CustomAttributeBuilder(userinfo, args);
			switch (target)
			{
				case 0:
					function_attributes.Add (userattr);
					break;
				case 1:
					global_type.SetCustomAttribute(userattr);
					break;
				case 2:
					assembly_bldr.SetCustomAttribute(userattr);
					break;
			}
		}

		/// <summary>
		/// File-scope fields corresponding to quabeto debug info e.g. common blocks
		/// and module variables
		/// </summary>
		public static void attach_dbg_attribute(FieldBuilder bld, byte[] attrBlob) 
			//at the file scope level like Common blocks for example.
		{
			// Blobs of 4 bytes or fewer are not attached.
			if (attrBlob.Length > 4)
			{
				//create an object as a blob to attach as a CustomAttribute

				Type userType = typeof (Quabeto.Fortran.DebugInfoAttribute);
				Type[] argTypes = new Type [1];
				object[] args = new object [1];
				args[0] = attrBlob;
				argTypes[0] = typeof (byte []);
				CustomAttributeBuilder userAttrBldr;
			
				ConstructorInfo userInfo = userType.GetConstructor ( argTypes );

				userAttrBldr = new CustomAttributeBuilder ( userInfo, args );
				bld.SetCustomAttribute ( userAttrBldr );
			}	
		}

		public static void attach_dbg_attribute(FieldBuilder bld, MemoryStream s)
		{
			// The zero terminator is written into the caller's stream itself before the blob is
			// copied. With that byte, a stream needs at least 4 bytes to pass the length check.
			s.WriteByte(0);
			attach_dbg_attribute(bld, s.ToArray());
		}

		public static void attach_dbg_attribute (TypeBuilder bld, MemoryStream s)
												//module level dbg info
		{
			// Unlike the field overload, no zero byte is appended here.
			byte[] attrBlob = s.ToArray ();
			if (attrBlob.Length > 4)
			{
				//create an object as a blob to attach as a CustomAttribute

				Type userType = typeof (Quabeto.Fortran.DebugInfoAttribute);
				Type[] argTypes = new Type [1];
				object[] args = new object [1];
				args[0] = attrBlob;
				argTypes[0] = typeof (byte []);
				CustomAttributeBuilder userAttrBldr;
			
				ConstructorInfo userInfo = userType.GetConstructor ( argTypes );

				userAttrBldr = new CustomAttributeBuilder ( userInfo, args );
				bld.SetCustomAttribute ( userAttrBldr );
			}
		}

		public static void attach_dbg_attribute(TypeBuilder bld, 
												 MemoryStream s,
												 Type attr_type)
			//for linking the external procedures in ignored namespaces
		{
			byte[] attrBlob = s.ToArray();
			if (attrBlob.Length > 4)
			{
				Type[] argTypes = new Type [1];
				object[] args = new object [1];
				args[0] = attrBlob;
				argTypes[0] = typeof (byte []);
				CustomAttributeBuilder userAttrBldr;
			
				// Here the attribute type comes from the caller, and it needs a constructor taking
				// a single byte[].
				ConstructorInfo userInfo = attr_type.GetConstructor ( argTypes );

				userAttrBldr = new CustomAttributeBuilder ( userInfo, args );
				bld.SetCustomAttribute ( userAttrBldr );
			}
		}

		public static void attach_string_attribute ( MethodBuilder fun, Type attr_type, string str )
		{
			Type[] argTypes = new Type [1];
			object[] args = new object [1];
			args[0] = str;
			argTypes[0] = typeof (string);
			CustomAttributeBuilder strAttrBldr;
			// There is no length check, so any string, including an empty one, is attached.
			ConstructorInfo strInfo = attr_type.GetConstructor ( argTypes );

			strAttrBldr = new CustomAttributeBuilder ( strInfo, args );
			fun.SetCustomAttribute ( strAttrBldr );
		}

		private static dbk_source load_dbk_file(string file)
		{
			try
			{
				FileStream sfile=new FileStream(file, FileMode.Open);
				// The length comes from seeking to the end and is cast to int, so the whole file
				// is read into a single buffer. Any exception goes to fatal_error, and null is
				// returned.
				int file_length = (int)sfile.Seek(0, SeekOrigin.End);
				sfile.Seek(0, SeekOrigin.Begin);
				byte[] buf=new byte[file_length];
				sfile.Read(buf, 0, file_length);
				sfile.Close();

				dbk_source source=new dbk_source();
				source.file_name=file;
				source.data=buf;
				source.size=file_length;
				return source;
			}
			catch
			{
				fatal_error("Could not load "+file);
				return null;
			}
		}

		private static void string_to_stream (string Str, MemoryStream s)
		{
			for (int i=0; i<Str.Length; i++)
			{
				// Each char is cast to byte, so only the low 8 bits of each UTF-16 unit are kept.
				// A zero byte ends the string.
				s.WriteByte((byte)Str[i]);
			}
			s.WriteByte(0);
		}

		private static void int_to_stream (int I, Stream s)
		{
			// BitConverter uses the machine's byte order, which is little-endian on the usual
			// platforms.
			byte[] b = BitConverter.GetBytes(I);
			s.Write(b, 0, 4);
		}

		private static void write_map_information ()
		{	
			map_stream_writer.WriteLine ("{0}\n", linker_banner); 
			DateTime now = DateTime.Now;

			map_stream_writer.WriteLine ("Link of file: " + executable_name + 
				" on " + now.ToLongDateString () + " at " + 
				now.ToShortTimeString () + "\n");

			foreach (DictionaryEntry lv in all_functions)
			{
				if (lv.Value is salf_function)
				{

					salf_function lp = (salf_function) lv.Value;
					string nam = lp.name;
					// Names up to 40 characters are padded to column 43. Longer names get their
					// own line and a padding line before the kind is written.
					if (nam.Length > 40) 
					{	map_stream_writer.Write(nam + "\n" + " ".PadRight(43));
						map_stream_writer.Write("\n"); 
					} 
					else map_stream_writer.Write(nam.PadRight(43));
					// The main_program flag is checked first, then a void return marks a
					// Subroutine, and any other return type marks a Function.
					if (lp.main_program) map_stream_writer.Write("Main program"); 
					else if (lp.function.ReturnType == Type.GetType("System.Void"))
					{
						map_stream_writer.Write("Subroutine  ");
					}
					else map_stream_writer.Write("Function    ");
					map_stream_writer.Write("                  " + lp.dbk_file);
					if (lp.source_file != null) map_stream_writer.Write("," + lp.source_file);
					map_stream_writer.Write("\n");
				}
			}

			map_stream_writer.Write("\n");
			foreach (DictionaryEntry lv in all_common_blocks)
			{ common_block lp = (common_block) lv.Value;
				// Common blocks whose names contain '!' are left out, and the rest are printed as
				// name and size.
				if (!(lp.name.IndexOf('!') >= 0))
				{	

					map_stream_writer.Write(lp.name.PadRight(30) + lp.size + "\n");
				}
			}

			if (!Silent) { 
				TextColour col = ColourConsole.SetColour (colour_head);
				Console.Write ("Map file " + MapFile + " generated\n");
				ColourConsole.SetColour (col);}

		}

		private static void write_executable ()
		{
			// All three type builders must be created before the assembly can be saved.
			global_type.CreateType();
			private_type.CreateType();
			externs_type.CreateType();
			
			if (main_method != null)
			{
				if (building_dll)
				{
					fatal_error("Main program not permitted in DLL");
				}
				assembly_bldr.SetEntryPoint(main_method.function_builder);
				try
				{
					module_bldr.SetUserEntryPoint(main_method.function_builder);
				}
				catch (NotImplementedException) { }	// Mono: no user entry point in the symbols
			}
			else
			{
				if (!building_dll && !building_module)
				{
					fatal_error("No main program supplied");
				}
			}

			if (building_module)
			{
				// A module build is saved under a throwaway name and then deleted, so no file
				// named by exe_local is written for it.
				string dummy_file = "xxxxxxxx.DLL";
				assembly_bldr.Save(dummy_file);
				File.Delete(dummy_file);
			}
			else 
			{
				assembly_bldr.Save(exe_local);
			}

			if (!(building_dll))
			{
				byte[] writeArray = new byte[4];
				unsafe
				{
					fixed (byte* firstVal = &writeArray[0])
					{
						*((int*)firstVal) = hardware_stack_size;
					}
				}
				// Non-DLL output is reopened under executable_name and patched in place, with
				// hardware_stack_size written as 4 bytes at the fixed offset.
				FileStream exeFile = new FileStream ( executable_name, FileMode.Open, FileAccess.ReadWrite );
				exeFile.Seek ( 0xE0, SeekOrigin.Begin );
				exeFile.Write ( writeArray, 0, 4 );

				byte[] sysFlag = new byte[1];
				// Platforms 2 and 3 give 0x01, and 1 or any other value gives 0x03. The byte is
				// written at the offset that cli_header_flags returns.
				if (target_platform == 1)
				{
					sysFlag[0] = 0x03;
				}
				else if (target_platform == 2)
				{
					sysFlag[0] = 0x01;
				}
				else if (target_platform == 3)
				{
					sysFlag[0] = 0x01;
				}
				else
				{
					sysFlag[0] = 0x03;
				}
				if (windows_application)
				{
					// set subsystem flag to GUI instead of CUI
					writeArray[0] = 0x02;
					exeFile.Seek ( 0xDC, SeekOrigin.Begin );
					exeFile.Write ( writeArray, 0, 1 );
					exeFile.Seek ( cli_header_flags ( exeFile ), SeekOrigin.Begin );
					exeFile.Write( sysFlag, 0, 1);

				}
				exeFile.Seek ( cli_header_flags ( exeFile ), SeekOrigin.Begin );
				exeFile.Write ( sysFlag, 0, 1 );
				exeFile.Close ( );
			}
			else
			{
				// DLLs are not patched, and a user-given stack size only produces a warning.
				if (user_hardware_stack_size)
				{
					warning("/STACK cannot be applied to a DLL.");
				}
			}
			
			if (TempResourceFile != null)
			{
				File.Delete(TempResourceFile);
			}

			if (!Silent)
			{
				TextColour col = ColourConsole.SetColour (colour_head);
				if (building_module)
				{
					Console.Write ("Module file " + executable_name + " for .NET {0}.{1} produced\n", 
						Environment.Version.Major, Environment.Version.Minor); 
				}
				else
				{	Console.Write ("Assembly file " + executable_name + " for .NET {0}.{1} produced\n", 
						Environment.Version.Major, Environment.Version.Minor); 
				}
				ColourConsole.SetColour (col);
			}

		}

		public static void DBRDisplay ( object o )
		{
			// Afterwards the colour is set to cyan, not back to whatever it was before.
			display_colour = TextColour.Yellow;
			DBDisplay ( o );
			display_colour = TextColour.Cyan;
		}

		public static void DBRDisplayArray ( object[] ia )
		{
			display_colour = TextColour.Yellow;
			DBDisplayArray ( ia );
			display_colour = TextColour.Cyan;
		}

		public static void DBDisplayArray ( object[] ia )
		{
			TextColour tempColour =  ColourConsole.SetColour ( display_colour );
			// The array's own ToString is printed first, then each element indented on its own
			// line.
			Console.Write ( ia.ToString() +"\n");
			foreach ( object o in ia )
			{
				Console.Write ( "  " + o.ToString() +"\n");
			}
			ColourConsole.SetColour ( tempColour );
		}

		public static void DBDisplay ( object o )
		{
			TextColour tempColour =  ColourConsole.SetColour ( display_colour );
			// A null object prints as "null", and the console colour returned by SetColour is
			// restored afterwards.
			if ( o == null )
			{
				o = "null";
			}
			Console.Write ( o.ToString() +"\n");
			ColourConsole.SetColour ( tempColour );
		}
	}
}
