/*
 * Serves as the entry point of a linker run in two ways. Main passes the process command line
 * straight to Linker. The exported DBK_LINK routine takes CHARACTER arguments from a caller, turns
 * three of them into a command line, runs the same link and returns its status. Both paths call
 * Linker.setup with the same configuration file and this type before run_link.
 */
using System;
using System.Collections;
using Quabeto.Fortran;

namespace Quabeto {
	class Program {
		
		[System.Runtime.InteropServices.DllImport("user32.dll")]
		private static extern int MessageBox(IntPtr hWnd, String text, String caption,uint type);

		public static void Main() {
			// setup must come before run_link, and the array from GetCommandLineArgs starts with
			// the program's own name.
			Linker.setup("dbk_link.11.xml", typeof(Quabeto.Program));
			Linker.run_link(Environment.GetCommandLineArgs());
		}
		[QuabetoExport("DBK_LINK", "(stdcall)" )]
		static public Integer DBK_LINK(ref Character quabeto_version_file, ref Character layout_file, ref Character obj_file_path, ref Character exe_file_path,
                                               int[] selected_interface_routines, ref Character link_mode, ref Character local_punch_path,
                                               ref Character local_stack_path, ref Character gmp_start_path, ref Character gmp_code_path, 
                                               ref Character gmp_glue_path, ref Character enc_file_path, ref Character s_plus_dbk_path_etc,
                                               ref Character dbkey_script_path, ref Character dbkey_editor_path,
                                               ref Character interface_filename, ref Character dbkey_data_file,
                                               ref Character new_exe_path, ref Character start_addr,
                                               ref Logical trace_linker, ref Logical unique_local_symbols ) {
                                               // Linker keeps these as static fields, so they are
                                               // reset here to stop values from an earlier link in
                                               // the same process from reaching this one.
                                               Linker.link_status = 0;
                                               Linker.assembly_interface_return_size = 0;
			Linker.assembly_interface_return_rank = 0;
			Linker.assembly_interface_compile = false;
			Linker.assembly_interface_compile_method = 0;			Linker.assembly_interface_compile_is_mixed = false;

			Linker.setup("dbk_link.11.xml", typeof(Quabeto.Program));
			// the DBK file, the program to write, and the link mode as options of the command line (e.g. "/DLL")
			ArrayList args = new ArrayList(new string [] { "DBK_LINK", text(ref obj_file_path), "/OUT", text(ref exe_file_path) });
			// Each blank-separated word of the link mode becomes its own option, and runs of
			// blanks are dropped; e.g. "/DLL  /X" adds "/DLL" and "/X".
			args.AddRange(text(ref link_mode).Split(new char [] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
			Linker.run_link((string [])args.ToArray(typeof(string)));
                                               // The caller gets whatever status run_link left in
                                               // Linker.link_status.
                                               return (Integer)Linker.link_status;
		}
		// a CHARACTER argument that comes without its length: the text up to its NUL, less trailing blanks (GUESS)
		static unsafe string text(ref Character c) {
			fixed (Character* p = &c) return new string((sbyte*)p).TrimEnd();
		}
		[QuabetoResolve("FRTSUP", "(stdcall)")]
		static void FRTSUP() {
			// Resolving FRTSUP marks the WinMain symbol as used in the link.
			Linker.mark_as_used("WinMain");
		}
	}
}
