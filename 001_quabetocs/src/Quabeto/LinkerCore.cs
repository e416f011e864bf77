using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Diagnostics.SymbolStore;
using System.Runtime.InteropServices;
using System.Xml;
using Quabeto.Fortran;

namespace Quabeto {
	// The core of the linker: its tables and options, setup, run_link, pass 1 and the helpers pass 2 calls.
	public sealed partial class Linker {

		// Opcode ids in the DBK: one-byte opcodes by their value, two-byte ones (0xFE xx) at 256 + xx.
		const int N_OPCODES = 286;
		static opcode_info [] op_info;
		const int ms_op_add = 88;
		const int ms_op_add_ovf = 214;
		const int ms_op_add_ovf_un = 215;
		const int ms_op_and = 95;
		const int ms_op_box = 140;
		const int ms_op_callvirt = 111;
		const int ms_op_castclass = 116;
		/// <summary>
		/// A two-byte opcode 0xFE xx takes id 256 + xx: ceq is 0xFE 0x01, so 257. N_OPCODES is one
		/// past the largest id (refanytype, 285).
		/// </summary>
		const int ms_op_ceq = 257;
		const int ms_op_cgt = 258;
		const int ms_op_cgt_un = 259;
		const int ms_op_ckfinite = 195;
		const int ms_op_clt = 260;
		const int ms_op_clt_un = 261;
		const int ms_op_conv_i = 211;
		const int ms_op_conv_i1 = 103;
		const int ms_op_conv_i2 = 104;
		const int ms_op_conv_i4 = 105;
		const int ms_op_conv_i8 = 106;
		const int ms_op_conv_ovf_i = 212;
		const int ms_op_conv_ovf_i1 = 179;
		const int ms_op_conv_ovf_i1_un = 130;
		const int ms_op_conv_ovf_i2 = 181;
		const int ms_op_conv_ovf_i2_un = 131;
		const int ms_op_conv_ovf_i4 = 183;
		const int ms_op_conv_ovf_i4_un = 132;
		const int ms_op_conv_ovf_i8 = 185;
		const int ms_op_conv_ovf_i8_un = 133;
		const int ms_op_conv_ovf_i_un = 138;
		const int ms_op_conv_ovf_u = 213;
		const int ms_op_conv_ovf_u1 = 180;
		const int ms_op_conv_ovf_u1_un = 134;
		const int ms_op_conv_ovf_u2 = 182;
		const int ms_op_conv_ovf_u2_un = 135;
		const int ms_op_conv_ovf_u4 = 184;
		const int ms_op_conv_ovf_u4_un = 136;
		const int ms_op_conv_ovf_u8 = 186;
		const int ms_op_conv_ovf_u8_un = 137;
		const int ms_op_conv_ovf_u_un = 139;
		const int ms_op_conv_r4 = 107;
		const int ms_op_conv_r8 = 108;
		const int ms_op_conv_r_un = 118;
		const int ms_op_conv_u = 224;
		const int ms_op_conv_u1 = 210;
		const int ms_op_conv_u2 = 209;
		const int ms_op_conv_u4 = 109;
		const int ms_op_conv_u8 = 110;
		const int ms_op_cpblk = 279;
		const int ms_op_cpobj = 112;
		const int ms_op_div = 91;
		const int ms_op_div_un = 92;
		const int ms_op_endfilter = 273;
		const int ms_op_endfinally = 220;
		const int ms_op_initblk = 280;
		const int ms_op_initobj = 277;
		const int ms_op_isinst = 117;
		const int ms_op_ldarg = 265;
		const int ms_op_ldarga = 266;
		const int ms_op_ldelem_i = 151;
		const int ms_op_ldelem_i1 = 144;
		const int ms_op_ldelem_i2 = 146;
		const int ms_op_ldelem_i4 = 148;
		const int ms_op_ldelem_i8 = 150;
		const int ms_op_ldelem_r4 = 152;
		const int ms_op_ldelem_r8 = 153;
		const int ms_op_ldelem_ref = 154;
		const int ms_op_ldelem_u1 = 145;
		const int ms_op_ldelem_u2 = 147;
		const int ms_op_ldelem_u4 = 149;
		const int ms_op_ldelema = 143;
		const int ms_op_ldfld = 123;
		const int ms_op_ldflda = 124;
		const int ms_op_ldftn = 262;
		const int ms_op_ldlen = 142;
		const int ms_op_ldloc = 268;
		const int ms_op_ldloca = 269;
		const int ms_op_ldobj = 113;
		const int ms_op_ldsfld = 126;
		const int ms_op_ldsflda = 127;
		const int ms_op_ldstr = 114;
		const int ms_op_ldtoken = 208;
		const int ms_op_ldvirtftn = 263;
		const int ms_op_leave = 221;
		const int ms_op_leave_s = 222;
		const int ms_op_localloc = 271;
		const int ms_op_mkrefany = 198;
		const int ms_op_mul = 90;
		const int ms_op_mul_ovf = 216;
		const int ms_op_mul_ovf_un = 217;
		const int ms_op_neg = 101;
		const int ms_op_newarr = 141;
		const int ms_op_newobj = 115;
		const int ms_op_not = 102;
		const int ms_op_or = 96;
		const int ms_op_prefix1 = 254;
		const int ms_op_prefix2 = 253;
		const int ms_op_prefix3 = 252;
		const int ms_op_prefix4 = 251;
		const int ms_op_prefix5 = 250;
		const int ms_op_prefix6 = 249;
		const int ms_op_prefix7 = 248;
		const int ms_op_prefixref = 255;
		const int ms_op_refanytype = 285;
		const int ms_op_refanyval = 194;
		const int ms_op_rem = 93;
		const int ms_op_rem_un = 94;
		const int ms_op_rethrow = 282;
		const int ms_op_shl = 98;
		const int ms_op_shr = 99;
		const int ms_op_shr_un = 100;
		const int ms_op_sizeof = 284;
		const int ms_op_starg = 267;
		const int ms_op_stelem_i = 155;
		const int ms_op_stelem_i1 = 156;
		const int ms_op_stelem_i2 = 157;
		const int ms_op_stelem_i4 = 158;
		const int ms_op_stelem_i8 = 159;
		const int ms_op_stelem_r4 = 160;
		const int ms_op_stelem_r8 = 161;
		const int ms_op_stelem_ref = 162;
		const int ms_op_stfld = 125;
		const int ms_op_stind_i = 223;
		const int ms_op_stind_i8 = 85;
		const int ms_op_stind_r4 = 86;
		const int ms_op_stind_r8 = 87;
		const int ms_op_stloc = 270;
		const int ms_op_stobj = 129;
		const int ms_op_sub = 89;
		const int ms_op_sub_ovf = 218;
		const int ms_op_sub_ovf_un = 219;
		const int ms_op_tailcall = 276;
		const int ms_op_throw = 122;
		const int ms_op_unaligned = 274;
		const int ms_op_unbox = 121;
		const int ms_op_volatile = 275;
		const int ms_op_xor = 97;

		// debug-info name flags (bit 1 and 0x80 are array-bound flags)
		const int mdf_equivalenced = 2;
		const int mdf_mangled = 4;
		const int mdf_premangled = 8;

		static readonly Type the_void_type = typeof(void);
		static readonly Type [] one_int_argument = { typeof(int) };
		static readonly Type [] one_double_argument = { typeof(double) };
		static readonly Type [] two_double_arguments = { typeof(double), typeof(double) };
		static readonly Guid quabeto_ftn95_id = Guid.Empty;	// GUESS: no language or vendor id is given anywhere
		static readonly Guid quabeto_vendor_id = Guid.Empty;
		static readonly Guid empty_guid = Guid.Empty;

		// GUESS: the base type ids of a DBK file (23 and 24 are fixed by ETYPE_COMPLEX), with their sizes.
		static readonly Type [] base_types = {
			typeof(void), typeof(sbyte), typeof(short), typeof(int), typeof(long), typeof(float), typeof(double),
			typeof(Logical1), typeof(Logical2), typeof(Logical3), typeof(Logical4), typeof(Character),
			typeof(string), typeof(object), typeof(bool), typeof(byte), typeof(char), typeof(IntPtr),
			typeof(ushort), typeof(uint), typeof(ulong), typeof(AlternateReturnType), typeof(FunctionType),
			typeof(Complex16), typeof(Complex8) };
		/// <summary>
		/// base_type_sizes[i] is the size of base_types[i], so both arrays must keep the same
		/// length and order. Id 23 (Complex16) is 16 bytes, and id 17 (IntPtr) is the platform's
		/// pointer size.
		/// </summary>
		static readonly int [] base_type_sizes = { 0, 1, 2, 4, 8, 4, 8, 1, 2, 4, 8, 1, 4, 4, 1, 1, 2, IntPtr.Size, 2, 4, 8, 4, 4, 16, 8 };

		// tables (ids of the DBK file -> what they stand for)
		static Hashtable all_types, type_size, all_things, all_derived_types, all_common_blocks, all_global_things;
		static Hashtable all_constants, all_functions, called_functions, static_vars, all_arguments;
		static ArrayList all_equivalence_blocks, function_attributes, derived_type_ids, all_special_c_variables;
		static ArrayList global_address_fixups, global_init, types_to_create;
		static Hashtable block_types;
		static Stack all_try_blocks;
		static string [] record_names;
		static int next_equivalence, error_count;

		// the routine being linked, and the last routine looked up
		static ILGenerator il_gen;
		static salf_function current_function, this_function, main_method;
		static string this_signature, call_signature;
		static int [] argument_map;
		static int next_c_number, start_of_routine, default_dbk_version;
		static Label entry_label;
		static bool processing_entry_point, next_call_is_checked, contains_line_number_info, resources_loaded;

		// the output
		static AssemblyBuilder assembly_bldr;
		static ModuleBuilder module_bldr, symWrite;
		public static TypeBuilder global_type;
		static TypeBuilder private_type, externs_type;
		static ISymbolDocumentWriter symDoc;
		static string PrivateClassName = "QuabetoPrivate";
		static string unique_prefix = "";
		static string TempResourceFile, resource_file;
		static string linker_banner = "Quabeto DBK linker";
		static string executable_name, exe_local, MapFile;
		static StreamWriter map_stream_writer;
		public static Type ftn95lib_type = typeof(RTLibrary);
		public static string CurrentSourceFileName, current_dbk_source;

		// options and status
		static bool Silent, building_dll, building_module, windows_application, noXPstyle, isMultiThreaded;
		static bool show_records, user_hardware_stack_size;
		static int target_platform;
		static int hardware_stack_size = 0x1000000;	// GUESS: 16 MB unless /STACK gives it
		static TextColour colour_head = TextColour.Green;
		static TextColour display_colour = TextColour.Cyan;
		public static int link_status;
		public static string assembly_interface_name, assembly_interface_arginfo;
		public static int assembly_interface_return_size, assembly_interface_return_rank, assembly_interface_compile_method;
		public static bool assembly_interface_compile, assembly_interface_compile_is_mixed;

		// from the settings file and the host program
		static ArrayList runtime_classes, stdcall_libraries;
		static Hashtable resolve_hooks, used_names;

		const string usage = "Usage: dbk_link file.dbk ... [/OUT file] [/MAP file] [/DLL] [/WINDOWS] [/STACK bytes] [/SILENT] [/SHOW_RECORDS]";

		public static void setup(string settings_file, Type host) {
			setup_opcodes();
			// There is one slot per value of the record type byte. The position in the list is the
			// record type, so entries must stay in order; the empty entries are numbers 0, 44, 46
			// and 76, and types past the list stay null.
			record_names = new string [256];
			(",EDECLARE_LOCAL,DECLARE_SUBROUTINE,BYTE MSIL,INT32 MSIL,LOAD VARIABLE,UNARY MSIL,ELATEBIND,DT_ILTEST," +
			 "DOUBLE MSIL,EDECLARE_TARGET,EBRANCH,EMARKLABEL,ESUBRCALL,FULLCALL,ESYSCALL,EDECLARE_GLOBAL_SIMPLE," +
			 "EDECLARE_BLOCK_ATOM,ECHECKPOINT,EDECLARE_STATIC_BLOCK_ATOM,EMULTICHECKPOINT,DT_POINTERTARGET,DT_REFTARGET," +
			 "EMATHFN,EPUSHCOMPILECONSTANT,ECOMMON_HANDLE,ELOCAL_COMMON_ADDRESS,EGETFN,ECALLVAR,EFIND_FUNCTION," +
			 "EDECLARE_GLOBAL_ATOM,ESOURCEFILE,ELINENUMBER,EARGDESC,INT64 MSIL,EBOXVAR,DT_LITERALCONSTANTPOINTER,EPTRATTR," +
			 "DT_PUSHSTRING,ETOKENSCOPE,EENDTOKENSCOPE,EMAKE_OBJECT_ARRAY,ETYPE_COMPLEX,EBRANCHTABLE,,SINGLE MSIL,," +
			 "ECONDTARGETRESOLVE,EDERIVED_TYPE_BEGIN,EASSIGN_ALTERNATE,EDEBUGINFO,EVARDEBUGINFO,ECOMMONDEBUGINFO," +
			 "EFIND_MEMBER,EASSEMBLY_INTERFACE_COMPATIBILITY,ECURRENTBK_SYNC_CALL,DECLARE_END_SUBROUTINE," +
			 "EPRIVATE_ENTRY_DEFINED,ARGUMENT,ARGUMENT_MAP,EERRORHANDLER,ECLASSREF,EDECLARE_EQUIVALENCE,EUNIQUE_PREFIX," +
			 "EDECLARE_COMMON,EPRINT_ILTOS,EANON_TASK,ETRY_BEGIN,ECATCH_OR_FINALLY_BEGIN,ETRY_END,LDSFLD,ECOMPARERESULT," +
			 "ERESOURCE,ILLDFLD_TO_STACK,TYPE MSIL,EUSE_CALL_CHECKING,,EDECLARE_GLOBAL,EATTACH_ATTRIBUTE,EDBK_VERSION," +
			 "EADDRESS_FIXUP_INFO,FIND_OVERLOAD,EPTRFROM_INTPTR,EUNBOXVAR,EUNINFL_CONSTANT").Split(',').CopyTo(record_names, 0);

			// the settings file sits beside the linker: the runtime classes that hold library routines (searched
			// in order) and the native libraries that STDCALL routines are looked up in (in order).
			XmlDocument settings = new XmlDocument();
			settings.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, settings_file));
			runtime_classes = new ArrayList();
			// Runtime classes are searched in the order they appear in the file, and the first one
			// with a matching method wins.
			foreach (XmlNode node in settings.SelectNodes("/dbk_link/runtime_class"))
				runtime_classes.Add(node.InnerText.Trim());
			stdcall_libraries = new ArrayList();
			foreach (XmlNode node in settings.SelectNodes("/dbk_link/stdcall_library"))
				stdcall_libraries.Add(node.InnerText.Trim());

			// the host's [QuabetoResolve] methods run when a linked program refers to their routine
			resolve_hooks = new Hashtable();
			used_names = new Hashtable();
			// Hooks are taken from the host's static methods of any visibility. When two give the
			// same name, the one found later replaces the earlier.
			foreach (MethodInfo m in host.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)) {
				foreach (QuabetoResolveAttribute a in m.GetCustomAttributes(typeof(QuabetoResolveAttribute), false))
					resolve_hooks[a.Name] = m;
			}
		}

		public static void run_link(string [] args) {
			ArrayList dbk_files = new ArrayList();
			string out_file = null;
			error_count = 0;
			try {
				// args[0] is never read; options start at args[1].
				for (int i = 1; i < args.Length; i++) {
					// Options ignore case and may start with '-' instead of '/'. Input files keep
					// the case they were given in.
					string opt = args[i].ToUpper();
					if (opt.StartsWith("-")) opt = "/" + opt.Substring(1);
					switch (opt) {
						case "/OUT": out_file = option_value(args, ref i); break;
						case "/MAP": MapFile = option_value(args, ref i); break;
						case "/DLL": building_dll = true; break;
						case "/WINDOWS": windows_application = true; break;
						case "/STACK":
							if (!int.TryParse(option_value(args, ref i), out hardware_stack_size))
								fatal_error("Option /STACK needs a number of bytes\n" + usage);
							user_hardware_stack_size = true;
							break;
						case "/SILENT": Silent = true; break;
						case "/SHOW_RECORDS": show_records = true; break;
						default:
							if (!opt.EndsWith(".DBK")) fatal_error("Unknown option " + args[i] + "\n" + usage);
							dbk_files.Add(args[i]);
							break;
					}
				}
				if (dbk_files.Count == 0) fatal_error("No input files\n" + usage);
				if (out_file == null)
					out_file = Path.ChangeExtension(Path.GetFileName((string)dbk_files[0]), building_dll ? ".dll" : ".exe");
				executable_name = Path.GetFullPath(out_file);
				exe_local = Path.GetFileName(executable_name);
				if (!Silent) Console.WriteLine(linker_banner);

				begin_assembly();
				dbk_source [] sources = new dbk_source [dbk_files.Count];
				// Every file goes through pass 1 before any goes through pass 2, so a call can
				// reach a routine defined in a later file.
				for (int i = 0; i < sources.Length; i++) {
					current_dbk_source = (string)dbk_files[i];
					sources[i] = load_dbk_file(current_dbk_source);
					pass1_dbk(sources[i]);
				}
				foreach (common_block cb in all_common_blocks.Values)
					cb.builder = global_memory(cb.name, cb.size);
				foreach (dbk_source dbk in sources) {
					current_dbk_source = dbk.file_name;
					CurrentSourceFileName = null;
					pass2_dbk(dbk);
				}
				// error() lets pass 2 finish every file; the link then stops here, before any type
				// is created or any file is written.
				if (error_count > 0) throw new LinkerException(error_count + " error(s)");

				// The type initialiser must come before CreateType, because it adds a method to
				// global_type and data fields to private_type.
				define_type_initialiser();
				foreach (TypeBuilder t in types_to_create) t.CreateType();
				// GUESS: a program that uses WinMain (FRTSUP marks it) is a Windows application.
				if (used_names.Contains("WinMain")) windows_application = true;
				if (MapFile != null) {
					map_stream_writer = new StreamWriter(MapFile);
					write_map_information();
					map_stream_writer.Close();
				}
				if (resource_file != null) {
					if (windows_application && !noXPstyle) append_xp_xml();
					assembly_bldr.DefineUnmanagedResource(resource_file);
				}
				write_executable();
			}
			catch (LinkerException e) {
				Console.Error.WriteLine("*** " + e.Message);
				link_status = 1;
			}
			Environment.ExitCode = link_status;
		}

		static string option_value(string [] args, ref int i) {
			// i is moved onto the value, so the option loop steps over it. fatal_error never
			// returns.
			if (i + 1 >= args.Length) fatal_error("Option " + args[i] + " needs a value\n" + usage);
			return args[++i];
		}

		static void begin_assembly() {
			all_types = new Hashtable();
			type_size = new Hashtable();
			// Type ids 0 to 24 are always the base types, in every file.
			for (int i = 0; i < base_types.Length; i++) {
				all_types[i] = base_types[i];
				type_size[i] = base_type_sizes[i];
			}
			all_things = new Hashtable();
			all_derived_types = new Hashtable();
			all_common_blocks = new Hashtable();
			all_global_things = new Hashtable();
			all_constants = new Hashtable();
			all_functions = new Hashtable();
			called_functions = new Hashtable();
			static_vars = new Hashtable();
			all_arguments = new Hashtable();
			block_types = new Hashtable();
			derived_type_ids = new ArrayList();
			all_special_c_variables = new ArrayList();
			global_address_fixups = new ArrayList();
			global_init = new ArrayList();
			types_to_create = new ArrayList();
			all_try_blocks = new Stack();
			main_method = null;

			AssemblyName name = new AssemblyName(Path.GetFileNameWithoutExtension(exe_local));
			// executable_name and exe_local must be set first. The assembly is saved beside the
			// output file, and the module is written with symbol information.
			assembly_bldr = AppDomain.CurrentDomain.DefineDynamicAssembly(name, AssemblyBuilderAccess.Save,
				Path.GetDirectoryName(executable_name));
			module_bldr = assembly_bldr.DefineDynamicModule(name.Name, exe_local, true);
			symWrite = module_bldr;
			// GUESS: the routines are public static methods of a class named after the output file.
			global_type = module_bldr.DefineType(name.Name, TypeAttributes.Public | TypeAttributes.Sealed);
			private_type = module_bldr.DefineType(PrivateClassName, TypeAttributes.NotPublic | TypeAttributes.Sealed);
			externs_type = module_bldr.DefineType("QuabetoExterns", TypeAttributes.NotPublic | TypeAttributes.Sealed);
		}

		// Walks one record: returns the end of the record at n, and its type.
		static int next_record(byte [] data, ref int n, out int rec_type) {
			// A length byte of 0 means an int32 length follows. The length counts from the type
			// byte: with the length byte at offset 0, a length of 3 ends the record at offset 4.
			int rec_length = data[n++];
			if (rec_length == 0) rec_length = utils.bytes_to_int32(data, ref n);
			int end_of_record = n + rec_length;
			rec_type = data[n++];
			return end_of_record;
		}

		// Pass 1 defines what pass 2 looks up before it is reached: the types, every routine (as a
		// method with its signature) and the COMMON blocks with their sizes.
		static void pass1_dbk(dbk_source dbk) {
			byte [] data = dbk.data;
			// The version is kept per file and starts at 0, so a record 79 must come before that
			// file's record 25s to give them 64-bit sizes.
			int version = 0;
			int rec_type, end_of_record, id;
			string str;
			// n always moves to end_of_record, so anything a case leaves unread is skipped, and so
			// is every record type without a case.
			for (int n = 0; n < dbk.size; n = end_of_record) {
				end_of_record = next_record(data, ref n, out rec_type);
				switch (rec_type) {
					case 79:
						version = utils.bytes_to_int32(data, ref n);
						break;
					case 31:
						CurrentSourceFileName = utils.bytes_to_string(data, ref n);
						break;
					case 21:
					case 22:
					case 36:
						id = utils.bytes_to_int32(data, ref n);
						int pointer_type_id = utils.bytes_to_int32(data, ref n);
						// The pointee id must already be in all_types. Record 22 gives a by-ref
						// type, 21 and 36 give a pointer, and each is pointer-sized.
						all_types[pointer_type_id] =
							get_type(((Type)all_types[id]).FullName + (rec_type == 22 ? "&" : "*"));
						type_size[pointer_type_id] = IntPtr.Size;
						break;
					case 61:
						id = utils.bytes_to_int32(data, ref n);
						all_types[id] = find_class(utils.bytes_to_string(data, ref n));
						break;
					case 48:
						str = utils.bytes_to_string(data, ref n);
						id = utils.bytes_to_int32(data, ref n);
						int num_components = utils.bytes_to_int32(data, ref n);
						// A derived type is defined only once per name across all files. init_type
						// still runs for every record 48, so each record's id maps to the type.
						if (all_derived_types[str] == null) {
							TypeBuilder t = module_bldr.DefineType(str, TypeAttributes.Public | TypeAttributes.Sealed |
								TypeAttributes.SequentialLayout, typeof(ValueType));
							all_derived_types[str] = t;
							types_to_create.Add(t);
							// GUESS: the components follow the count in record 48 itself (read by pass 1 only), each
							// its name and its type id; a type defined again in another file keeps its first components.
							for (int i = 0; i < num_components; i++) {
								string component = utils.bytes_to_string(data, ref n);
								t.DefineField(component, (Type)all_types[utils.bytes_to_int32(data, ref n)], FieldAttributes.Public);
							}
							t.CreateType();		// Mono finds fields by name (record 73) only in a created type
						}
						init_type((Type)all_derived_types[str], id, num_components, str);
						break;
					case 2:
						// GUESS: after record 2's flags and name come the return type id and the argument
						// list (get_arguments' layout, with the signature); flag 2 marks the main program.
						int flags = data[n++];
						str = utils.bytes_to_string(data, ref n);
						fixLocalName(ref str, true);
						// duplicate_entry_code writes this flag into the record 2 of its copies.
						if ((flags & 4) != 0) break;		// ENTRY copy: defined through record 55
						Type ret = (Type)all_types[utils.bytes_to_int32(data, ref n)];
						define_routine(str, ret, get_arguments(end_of_record, n, data, true), (flags & 2) != 0);
						break;
					case 55:
						str = utils.bytes_to_string(data, ref n);
						// After the name, 5 bytes are passed over, then a count and that many
						// int32s, then the return type id.
						n += 5;
						int result_count = utils.bytes_to_int32(data, ref n);
						n += 4 * result_count;
						id = utils.bytes_to_int32(data, ref n);
						fixLocalName(ref str, true);
						// get_arguments without the signature leaves this_signature unchanged, and
						// define_routine copies it, so it is cleared here to keep an earlier
						// record's signature off this routine.
						this_signature = null;
						define_routine(str, (Type)all_types[id], get_arguments(end_of_record, n, data, false), false);
						break;
					case 25:
						id = utils.bytes_to_int32(data, ref n);
						// When the top bit is clear the name is stored between slashes, and that
						// form is the key in all_common_blocks.
						if ((id & 0x80000000) != 0) str = utils.bytes_to_string(data, ref n);
						else str = "/" + utils.bytes_to_string(data, ref n) + "/";
						long size = (version >= 1) ? utils.bytes_to_int64(data, ref n) : utils.bytes_to_int32(data, ref n);
						common_block cb = (common_block)all_common_blocks[str];
						if (cb == null) {
							cb = new common_block();
							cb.name = str;
							cb.first_use = dbk.file_name;
							all_common_blocks[str] = cb;
						}
						// Any file may declare the block, and its size is the largest declared;
						// this is why run_link makes the COMMON fields only after pass 1 of every
						// file.
						if (size > cb.size) cb.size = size;
						break;
				}
			}
		}

		static void define_routine(string name, Type ret, Type [] args, bool main_program) {
			salf_function f = new salf_function(name);
			f.main_program = main_program;
			f.argument_types = args;
			f.argument_signature = this_signature;
			// Every routine, the main program included, is a public static method of global_type.
			// A later definition of the same name replaces the all_functions entry.
			f.function = global_type.DefineMethod(name, MethodAttributes.Public | MethodAttributes.Static, ret, args);
			all_functions[name] = f;
			if (main_program) main_method = f;
		}

		// The type initialiser of the program: COMMON data, initial values of globals, address fix-ups.
		static void define_type_initialiser() {
			ILGenerator g = global_type.DefineTypeInitializer().GetILGenerator();
			foreach (common_block cb in all_common_blocks.Values) {
				// Blocks with no initial data stay zeroed. For the others, cpblk copies data_size
				// bytes of embedded data over the start of the block.
				if (cb.data == null) continue;
				g.Emit(OpCodes.Ldsflda, cb.builder);
				g.Emit(OpCodes.Ldsflda, private_type.DefineInitializedData(cb.name + "init", cb.data,
					FieldAttributes.Assembly | FieldAttributes.Static));
				g.Emit(OpCodes.Ldc_I4, cb.data_size);
				g.Emit(OpCodes.Cpblk);
			}
			foreach (variable v in global_init) {
				variable_address(g, v, 0);
				variable_address(g, (variable)v.default_val, 0);
				// This copies the whole value of v's type from its default_val variable into v.
				g.Emit(OpCodes.Sizeof, v.type);
				g.Emit(OpCodes.Cpblk);
			}
			foreach (address_fixup f in global_address_fixups) {
				// The address is pushed, then the value: stind.i stores the address of v2 plus
				// offset2 into the pointer-sized slot at v1 plus offset1.
				variable_address(g, f.v1, f.offset1);
				variable_address(g, f.v2, f.offset2);
				g.Emit(OpCodes.Stind_I);
			}
			g.Emit(OpCodes.Ret);
		}

		static void variable_address(ILGenerator g, variable v, long offset) {
			if (v.equivalence_block != null) {
				equivalence_item item = v.equivalence_block.first_item;
				while (item.name != v.name) item = item.next;
				g.Emit(OpCodes.Ldsflda, (FieldInfo)v.equivalence_block.container);
				g.Emit(OpCodes.Ldflda, item.field);
			}
			else g.Emit(OpCodes.Ldsflda, (FieldInfo)v.builder);
			if (offset != 0) {
				// The offset is pushed as an int64 and narrowed with conv.i, so the add is done in
				// native int on both 32-bit and 64-bit.
				g.Emit(OpCodes.Ldc_I8, offset);
				g.Emit(OpCodes.Conv_I);
				g.Emit(OpCodes.Add);
			}
		}

		public static void fatal_error(string message) {
			throw new LinkerException(message);
		}

		static void error(string message) {
			// The error is counted and linking goes on; /SILENT hides warnings but never errors.
			Console.Error.WriteLine("*** " + message);
			error_count++;
		}

		static void warning(string message) {
			if (!Silent) Console.Error.WriteLine("*** Warning: " + message);
		}

		public static void mark_as_used(string name) {
			used_names[name] = true;
		}

		// A type by name: '+' separates nested types; '*', '&' and '[,]' suffixes make pointers, references
		// and arrays. Searched in mscorlib, the module being built, ftn95lib and the loaded assemblies.
		public static Type get_type(string type_name) {
			int k = type_name.IndexOfAny(new char [] { '*', '&', '[' });
			string suffix = (k < 0) ? "" : type_name.Substring(k);
			string [] names = ((k < 0) ? type_name : type_name.Substring(0, k)).Split('+');
			// The first place that has the outer type wins. Assemblies being built are skipped in
			// the loop, and the module being linked is searched through module_bldr.
			Type t = Type.GetType(names[0]);
			if (t == null && module_bldr != null) t = module_bldr.GetType(names[0]);
			if (t == null) t = ftn95lib_type.Assembly.GetType(names[0]);
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies()) {
				if (t == null && !(a is AssemblyBuilder)) t = a.GetType(names[0]);
			}
			for (int i = 1; i < names.Length && t != null; i++)
				t = t.GetNestedType(names[i], BindingFlags.Public | BindingFlags.NonPublic);
			for (int i = 0; i < suffix.Length && t != null; i++) {
				if (suffix[i] == '*') t = t.MakePointerType();
				else if (suffix[i] == '&') t = t.MakeByRefType();
				else if (suffix[i] == '[') {
					int close = suffix.IndexOf(']', i);
					// "[]" gives a vector; "[,]" gives close - i = 2, a rank-2 array, and "[,,]"
					// gives rank 3. If any part is not found the result is null.
					t = (close == i + 1) ? t.MakeArrayType() : t.MakeArrayType(close - i);
					i = close;
				}
			}
			return t;
		}

		static Type find_class(string name) {
			Type t = get_type(name);
			if (t == null) fatal_error("Class " + name + " not found");
			return t;
		}

		public static MethodInfo get_library_function(string name) {
			return ftn95lib_type.GetMethod(name);
		}

		// GUESS: argument lists are an int32 count and that many int32 type ids, then, when asked for,
		// the call signature (one character per argument) as a NUL-terminated string.
		static Type [] get_arguments(int end_of_record, int n, byte [] data, bool with_signature) {
			// n is a copy, so the caller's position does not move. With with_signature set, this
			// sets the shared this_signature.
			int count = utils.bytes_to_int32(data, ref n);
			Type [] types = new Type [count];
			for (int i = 0; i < count; i++) types[i] = (Type)all_types[utils.bytes_to_int32(data, ref n)];
			if (with_signature) this_signature = (n < end_of_record) ? utils.bytes_to_string(data, ref n) : null;
			return types;
		}

		static int [] get_integers(int end_of_record, int n, byte [] data) {
			// The array holds as many int32s as fit: 10 bytes give 2, and the last 2 bytes are
			// ignored.
			int [] values = new int [(end_of_record - n) / 4];
			for (int i = 0; i < values.Length; i++) values[i] = utils.bytes_to_int32(data, ref n);
			return values;
		}

		static Label [] get_argument_labels(int end_of_record, int n, byte [] data) {
			int [] ids = get_integers(end_of_record, n, data);
			Label [] labels = new Label [ids.Length];
			// Each id must map to a Label stored in all_things.
			for (int i = 0; i < ids.Length; i++) labels[i] = (Label)all_things[ids[i]];
			return labels;
		}

		public static int no_actual_arguments(string signature) {
			return (signature == null) ? 0 : signature.Length;
		}

		static salf_function seek_function(string name) {
			this_function = all_functions[name] as salf_function;
			return this_function;
		}

		// DBK argument number -> position in this routine's argument list (-1: not one of its arguments).
		static int translate_argument_no(int arg_no) {
			return Array.IndexOf(argument_map, arg_no);
		}

		// GUESS: the compiler writes names as they are to be linked; nothing to change.
		static void fixLocalName(ref string name, bool is_routine) {
		}

		// A library routine: first a routine the host resolves, then a public static method of the
		// runtime classes (in the settings' order); wrapped as a salf_function.
		static salf_function system_function(string name, Type ret, Type [] args, bool define_if_needed, bool complain) {
			this_function = null;
			MethodInfo hook = resolve_hooks[name] as MethodInfo;
			// A host hook takes precedence over the runtime classes and runs on every lookup of
			// its name.
			if (hook != null) {
				hook.Invoke(null, null);
				return this_function = empty_routine(name, ret, args);
			}
			foreach (string class_name in runtime_classes) {
				Type t = get_type(class_name);
				MethodInfo m = null;
				// With args null the method is found by name alone, so an overloaded name throws
				// AmbiguousMatchException.
				if (t != null && args == null) m = t.GetMethod(name, BindingFlags.Public | BindingFlags.Static);
				else if (t != null) m = t.GetMethod(name, BindingFlags.Public | BindingFlags.Static, null, args, null);
				if (m != null) {
					this_function = new salf_function(name);
					this_function.function = m;
					this_function.argument_types = args;
					this_function.in_library = true;
					this_function.synthesised = true;
					return this_function;
				}
			}
			// define_if_needed is tested before complain: a routine that may be defined is never
			// reported as an error.
			if (define_if_needed) return this_function = empty_routine(name, ret, args);
			if (complain) fatal_error("Routine " + name + " not found");
			return null;
		}

		// GUESS: a routine the host resolves, or one a call asks to have defined, is an empty routine
		// in the program (it returns the default value of its type).
		static salf_function empty_routine(string name, Type ret, Type [] args) {
			if (ret == null) ret = typeof(void);
			MethodBuilder mb = private_type.DefineMethod(name, MethodAttributes.Assembly | MethodAttributes.Static,
				ret, args);
			ILGenerator g = mb.GetILGenerator();
			// The fresh local holds the default value because MethodBuilder locals are
			// zero-initialised unless InitLocals is cleared.
			if (ret != typeof(void)) g.Emit(OpCodes.Ldloc, g.DeclareLocal(ret));
			g.Emit(OpCodes.Ret);
			salf_function f = new salf_function(name);
			f.function = mb;
			f.argument_types = args;
			f.synthesised = true;
			return f;
		}

		// A routine of the first native library of the settings that exports it (P/Invoke on externs_type);
		// null when none does.
		static salf_function stdcall_function(string name, Type ret, Type [] args) {
			this_function = null;
			string stdcall_library = null;
			foreach (string library in stdcall_libraries) {
				// The null test keeps the first library, in settings order, that exports the name.
				if (stdcall_library == null && library_exports(library, name)) stdcall_library = library;
			}
			if (stdcall_library == null) return null;
			MethodBuilder mb = externs_type.DefinePInvokeMethod(name, stdcall_library,
				MethodAttributes.Public | MethodAttributes.Static | MethodAttributes.PinvokeImpl,
				CallingConventions.Standard, ret, args, CallingConvention.StdCall, CharSet.Ansi);
			mb.SetImplementationFlags(MethodImplAttributes.PreserveSig);
			this_function = new salf_function(name);
			this_function.function = mb;
			this_function.argument_types = args;
			this_function.is_stdcall = true;
			return this_function;
		}

		// GUESS: a library exports a routine when the system's loader finds it there: dlopen/dlsym, and
		// LoadLibrary/GetProcAddress on Windows. A library that is not there exports nothing.
		static bool library_exports(string library, string name) {
			try {
				// Windows is recognised by its '\' directory separator.
				if (Path.DirectorySeparatorChar == '\\') {
					IntPtr module = LoadLibrary(library);
					return module != IntPtr.Zero && GetProcAddress(module, name) != IntPtr.Zero;
				}
				IntPtr handle = dlopen(library, 2);		// RTLD_NOW
				return handle != IntPtr.Zero && dlsym(handle, name) != IntPtr.Zero;
			}
			catch (DllNotFoundException) { return false; }
			catch (EntryPointNotFoundException) { return false; }
		}

		[DllImport("kernel32.dll")] static extern IntPtr LoadLibrary(string file);
		[DllImport("kernel32.dll")] static extern IntPtr GetProcAddress(IntPtr module, string name);
		[DllImport("libdl.so.2")] static extern IntPtr dlopen(string file, int mode);
		[DllImport("libdl.so.2")] static extern IntPtr dlsym(IntPtr handle, string name);

		// A call matches its routine when it passes as many arguments, with the routine's call signature
		// (where both are known) and each of the routine's type. Types are compared by name: pass 1 and
		// pass 2 each make their own pointer types of the program's own types.
		static void validate_function_arguments(Type ret, Type [] args, string signature, salf_function f) {
			// Library and synthesised routines are not checked, nor are calls or routines whose
			// argument list is unknown.
			if (f.in_library || f.synthesised || f.argument_types == null || args == null) return;
			if (f.argument_types.Length != args.Length)
				error("Routine " + f.name + " called with " + args.Length + " argument(s), defined with " +
					f.argument_types.Length);
			else if (signature != null && f.argument_signature != null && signature != f.argument_signature)
				error("Routine " + f.name + " called with signature " + signature + ", the routine expects " +
					f.argument_signature);
			else {
				for (int i = 0; i < args.Length; i++) {
					// A null type converts to an empty string, so two unknown types compare equal.
					// At most one error is reported per call.
					if (Convert.ToString(args[i]) == Convert.ToString(f.argument_types[i])) continue;
					error("Argument " + (i + 1) + " of " + f.name + " is " + args[i] + ", the routine expects " +
						f.argument_types[i]);
					break;
				}
			}
		}

		static void print_il_top_of_stack(ILGenerator g, int type_id) {
			Type t = all_types[type_id] as Type;
			// Dup leaves the value on the stack for the code that follows. Value types are boxed
			// for the call.
			g.Emit(OpCodes.Dup);
			if (t != null && t.IsValueType) g.Emit(OpCodes.Box, t);
			g.Emit(OpCodes.Call, get_library_function("PrintStackTop"));
		}

		// Appends the XP-style manifest (RT_MANIFEST 24, id 1: common controls version 6) to the resource
		// file, as one more entry of the .res format.
		static void append_xp_xml() {
			byte [] xml = System.Text.Encoding.UTF8.GetBytes(
				"<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>\r\n" +
				"<assembly xmlns=\"urn:schemas-microsoft-com:asm.v1\" manifestVersion=\"1.0\">\r\n" +
				"<dependency><dependentAssembly><assemblyIdentity type=\"win32\" name=\"Microsoft.Windows.Common-Controls\" " +
				"version=\"6.0.0.0\" processorArchitecture=\"*\" publicKeyToken=\"6595b64144ccf1df\" language=\"*\"/>" +
				"</dependentAssembly></dependency>\r\n</assembly>\r\n");
			FileStream f = new FileStream(TempResourceFile, FileMode.Append);
			// Zero bytes pad the file to the next multiple of 4: a 37-byte file gets 3.
			f.Write(new byte [4], 0, (int)((4 - f.Length % 4) % 4));		// entries start on a DWORD boundary
			int_to_stream(xml.Length, f);
			// 32 is eight DWORDs, because a type and a name given as ordinals (0xFFFF, then the
			// number) take one DWORD each.
			int_to_stream(32, f);					// header size
			int_to_stream(0xFFFF | 24 << 16, f);	// type RT_MANIFEST
			int_to_stream(0xFFFF | 1 << 16, f);		// name 1
			int_to_stream(0, f);					// data version
			int_to_stream(0x1030 | 0x0409 << 16, f);	// memory flags, language
			int_to_stream(0, f);					// version
			int_to_stream(0, f);					// characteristics
			f.Write(xml, 0, xml.Length);
			f.Close();
		}

		// A derived type (pass 1 has defined its components and created it) under its type id, with its size.
		static void init_type(Type t, int type_id, int num_components, string name) {
			all_types[type_id] = t;
			// Marshal.SizeOf needs the created type, which is why pass 1 creates it first.
			type_size[type_id] = Marshal.SizeOf(((TypeBuilder)t).CreateType());
		}

		static CustomAttributeBuilder GetCustomAttributeBuilder(Type attribute, object [] args) {
			Type [] types = new Type [args.Length];
			for (int i = 0; i < args.Length; i++) types[i] = args[i].GetType();
			return new CustomAttributeBuilder(attribute.GetConstructor(types), args);
		}

		// A block of count elements: an array type, or the element type itself.
		// GUESS: the array type is the value type of the block's size in bytes that global_memory gives static
		// blocks (records 17, 19 and 30 reach the elements through the block's address; 30 copies sizeof bytes).
		static Type find_block_type(int base_type, long count) {
			Type t = (Type)all_types[base_type];
			// A count of 10 with an 8-byte element gives the 80-byte $block80; a count of 0 or 1
			// gives the element type. type_size must hold base_type.
			return (count > 1) ? block_type(count * (int)type_size[base_type]) : t;
		}

		// Static storage of size bytes (COMMON blocks, static blocks): a field of a value type of that size.
		static FieldBuilder global_memory(string name, long size) {
			return global_type.DefineField(name, block_type(size), FieldAttributes.Public | FieldAttributes.Static);
		}

		static TypeBuilder block_type(long size) {
			// There is one value type per size, shared by every block of that size; it is created
			// with the others at the end of run_link.
			TypeBuilder block = (TypeBuilder)block_types[size];
			if (block == null) {
				block = module_bldr.DefineType("$block" + size, TypeAttributes.Public | TypeAttributes.Sealed |
					TypeAttributes.ExplicitLayout, typeof(ValueType), PackingSize.Size1, (int)size);
				block_types[size] = block;
				types_to_create.Add(block);
			}
			return block;
		}

		// Each EQUIVALENCE block becomes a value type whose fields overlap at their offsets; the block's
		// storage (its container) is a static field or a local.
		static void process_equivalence_blocks() {
			foreach (equivalence_block block in all_equivalence_blocks) {
				// Blocks that already have a container are skipped, so this can run again for
				// blocks added later.
				if (block.container != null) continue;
				long size = 0;
				for (equivalence_item item = block.first_item; item != null; item = item.next)
					size = Math.Max(size, item.offset + item.size);
				// next_equivalence is never reset, so the type names stay unique across routines
				// and files.
				block.var_name = unique_prefix + "$equivalence" + next_equivalence++;
				TypeBuilder t = module_bldr.DefineType(block.var_name, TypeAttributes.Public | TypeAttributes.Sealed |
					TypeAttributes.ExplicitLayout, typeof(ValueType), PackingSize.Size1, (int)size);
				types_to_create.Add(t);
				for (equivalence_item item = block.first_item; item != null; item = item.next) {
					item.field = t.DefineField(item.name, item.type, FieldAttributes.Public);
					item.field.SetOffset((int)item.offset);
				}
				if (block.is_static)
					block.container = global_type.DefineField(block.var_name, t, FieldAttributes.Public | FieldAttributes.Static);
				else
					block.container = il_gen.DeclareLocal(t);
			}
		}

		// File offset of the CLI header's flags, found through the PE headers (0x218 or 0x418 in Microsoft's
		// layout only; Mono lays the file out differently).
		static long cli_header_flags(FileStream exe) {
			BinaryReader r = new BinaryReader(exe);
			exe.Seek(0x3C, SeekOrigin.Begin);
			int pe = r.ReadInt32();
			// pe + 20 is the optional-header size field of the COFF header, which follows the
			// 4-byte PE signature.
			exe.Seek(pe + 20, SeekOrigin.Begin);
			int optional_size = r.ReadInt16();
			exe.Seek(pe + 24 + 96 + 14 * 8, SeekOrigin.Begin);		// PE32 data directory 14: the CLI header
			int rva = r.ReadInt32();
			// Section headers are 40 bytes each and follow the optional header. VirtualSize is at
			// +8, VirtualAddress at +12 and PointerToRawData at +20.
			for (long section = pe + 24 + optional_size; ; section += 40) {
				exe.Seek(section + 8, SeekOrigin.Begin);
				int size = r.ReadInt32(), address = r.ReadInt32();
				exe.Seek(section + 20, SeekOrigin.Begin);
				int raw = r.ReadInt32();
				// The RVA is turned into a file offset through the section that holds it. The
				// flags sit 16 bytes into the CLI header.
				if (rva >= address && rva < address + size) return rva - address + raw + 16;
			}
		}

		// GUESS: an ENTRY is a copy of the routine it sits in: a record 2 with the ENTRY flag and the
		// entry's name, then the routine's records after its record 2 up to its end (record 56), less
		// the ENTRY records; the copy jumps to the entry's label (record 57).
		// GUESS: result_ids are the DBK numbers of the entry's arguments, in order: they become the
		// copy's ARGUMENT_MAP (record 59) in place of the routine's; of the ENTRY labels (record 57)
		// the copy keeps the first after this entry's record 55 (at rec_type_pos).
		static dbk_source duplicate_entry_code(dbk_source dbk, int rec_type_pos, string name, Type ret,
		                                       Type [] args, int [] result_ids, int grade) {
			MemoryStream copy = new MemoryStream();
			// name.Length + 3 covers the type byte, the ENTRY flag byte (4, which pass 1 skips)
			// and the name with one terminating byte, as bytes_to_string reads it; with a single
			// length byte the whole record must stay under 256 bytes.
			copy.WriteByte((byte)(name.Length + 3));
			copy.WriteByte(2);
			copy.WriteByte(4);
			string_to_stream(name, copy);
			// Record 59 in the layout next_record reads: one type byte and one int32 per id, so 3
			// ids give 13; 256 or more are written as a 0 byte and an int32 length.
			int map_length = 1 + 4 * result_ids.Length;
			if (map_length < 256) copy.WriteByte((byte)map_length);
			else {
				copy.WriteByte(0);
				int_to_stream(map_length, copy);
			}
			copy.WriteByte(59);
			foreach (int id in result_ids) int_to_stream(id, copy);
			bool entry_label_copied = false;
			int rec_type;
			int n = start_of_routine;
			// This first next_record steps over the routine's own record 2, since the copy has
			// written its own.
			int end_of_record = next_record(dbk.data, ref n, out rec_type);
			do {
				int start = end_of_record;
				n = start;
				end_of_record = next_record(dbk.data, ref n, out rec_type);
				if (rec_type == 57) {
					// In a do-while, continue still tests the loop condition, so skipping a record
					// 57 cannot run past the routine's end.
					if (entry_label_copied || start < rec_type_pos) continue;
					entry_label_copied = true;
				}
				// Records 55 and 59 are left out, so the copy has no ENTRY records and only its
				// own argument map; the record 56 that ends the loop is still copied.
				if (rec_type != 55 && rec_type != 59) copy.Write(dbk.data, start, end_of_record - start);
			} while (rec_type != 56 && end_of_record < dbk.size);
			dbk_source entry = new dbk_source();
			entry.file_name = dbk.file_name;
			entry.data = copy.ToArray();
			entry.size = entry.data.Length;
			return entry;
		}

	} // end of class Linker

} // end of namespace Quabeto
