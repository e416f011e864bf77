/*
 * Turns one DBK byte buffer into Reflection.Emit work. It emits IL into the current routine's
 * ILGenerator, declares locals, static fields and labels, opens and closes exception blocks and
 * scopes, and attaches custom attributes, sequence points and debug-info blobs. Each record is a
 * length byte (0 means a 32-bit length follows) and a type byte, then operands read through
 * utils.bytes_to_* with a shared cursor. A switch on the type byte picks the action, and the loop
 * then jumps to the record's computed end. DECLARE_SUBROUTINE (type 2) sets il_gen and
 * current_function and so must come before the records that emit code or declare locals for that
 * routine. Entry duplicates from type 55 are collected and re-run through this same method at
 * ELATEBIND or after the last record.
 */
using System;
using System.Collections;
using System.Threading;
using System.Reflection;
using System.Reflection.Emit;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Diagnostics;
using ftn95lib;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace Quabeto
{
    public sealed partial class Linker
    {
        /// <summary>
        /// Reads every record of dbk in order and acts on the linker's static state: all_things,
        /// all_types, il_gen, current_function and the global tables. The method is re-entrant,
        /// since ELATEBIND and the closing loop call it again for deferred sources, and those calls
        /// share all that static state with the caller.
        /// </summary>
        static unsafe void pass2_dbk(dbk_source dbk)
        {
            int n;
            int end_of_record;
            int rec_length;
            int rec_start;
            int rec_type_pos;
            int rec_type;
            int i;
            int int_in;                              // input integer operand from dbk
            int target_arg_no;
            int grade;                               // requested side-effect type of dup'd function
            string str;
            // Starts from default_dbk_version so that a deferred source handled by a recursive
            // call uses the version of the file that deferred it; the caller sets that field
            // before recursing and resets it to 0 afterwards. An EDBK_VERSION record overrides it,
            // and version 1 or higher makes sizes and offsets 64-bit in records 62, 17, 19, 30 and
            // 25.
            int major_dbk_version = default_dbk_version;
            int file_size = dbk.size;
            byte[] file_data = dbk.data;
            // Both shared lists are replaced at the start of every call, recursive ones included;
            // DECLARE_SUBROUTINE and END_SUBROUTINE replace them again per routine.
            all_equivalence_blocks = new ArrayList();
            function_attributes = new ArrayList();     // cleared for each routine
            // Local to this call, so each recursion level collects and runs only its own deferred
            // entry sources.
            ArrayList deferred_dbs = new ArrayList();

            // Collects debug information for the current routine across EDEBUGINFO and
            // ECOMMONDEBUGINFO records, until an EDEBUGINFO with id -1 turns it into an attribute
            // and starts a fresh stream.
            MemoryStream debuginfo_stream = new MemoryStream();

            // The loop steps to end_of_record and not to n, so a record whose case reads fewer
            // operand bytes than the record holds, or none at all, still leaves the cursor at the
            // next record.
            for (n = 0; n < file_size; n = end_of_record)
            // loop until all DBK records have been processed
            {
                // extract the length and the type of the next DBK record
                rec_start = n;
                // The length counts the type byte and the operands but not itself: with byte 6 at
                // offset 100, the type is at 101, operands fill 102 to 106 and the next record
                // starts at 107.
                rec_length = file_data[n];
                n++;
                // see if the record length is a simple byte or an extended truly-signed int32
                if (rec_length == 0)
                {
                    // A zero length byte is an escape; the real length follows as a 32-bit value,
                    // and bytes_to_int32 moves n past it to the type byte.
                    rec_length = utils.bytes_to_int32(file_data, ref n);
                }
                // calculate start of next DBK record
                rec_type_pos = n;
                // rec_type_pos is kept because case 55 hands the position of the record's type
                // byte to duplicate_entry_code.
                end_of_record = n + rec_length;
                rec_type = file_data[n];
                n++;
                // Trace output names each record through record_names, indexed directly by the
                // type byte.
                if (show_records)
                {
                    Console.Write("DBK(2) record " + rec_type + "  " + record_names[rec_type] + '\n');
                }
                // handle each supported DBK record
                switch (rec_type)
                {

                    // Records 0x12, 0x14, 0x2F and 0x3C are accepted but do nothing; their operand
                    // bytes are skipped by the jump to end_of_record.
                    case 0x12: // ECHECKPOINT
                        break;
                    case 0x14: // EMULTICHECKPOINT
                        break;
                    case 0x2F: // ECONDTARGETRESOLVE
                        break;
                    case 0x3C: // EERRORHANDLER
                        break;
                    case 79:		 // EDBK_VERSION
                        // Takes effect for every record after this one in the same source, and for
                        // deferred sources run from here.
                        major_dbk_version = utils.bytes_to_int32(file_data, ref n);
                        break;

                    // The record holds the attribute type id, the argument count, a grade byte,
                    // and then for each argument its type id, a rank and its value or values. A
                    // rank of 0 or more means an array of that many elements, and a negative rank
                    // means one scalar.
                    case 78: // EATTACH_ATTRIBUTE
                        int attribute_type_id = utils.bytes_to_int32(file_data, ref n);
                        int_in = utils.bytes_to_int32(file_data, ref n);
                        grade = file_data[n];
                        n++;
                        // Both arrays run in parallel: element i of the type array is the
                        // constructor parameter type and element i of the object array is its
                        // value.
                        object[] constructor_args_obj = new object[int_in];
                        Type[] constructor_args_type = new Type[int_in];
                        for (i = 0; i < int_in; i++)
                        {
                            int arg_type_id = utils.bytes_to_int32(file_data, ref n);
                            // The type comes from all_types and is replaced by its array type when
                            // rank is 0 or more, so that the constructor found later matches a
                            // signature such as (string[]) and not (string).
                            constructor_args_type[i] = (Type)all_types[arg_type_id];
                            int rank = utils.bytes_to_int32(file_data, ref n);
                            if (constructor_args_type[i] == typeof(string))
                            {
                                if (rank >= 0)
                                {
                                    // Example: type string with rank 2 reads two length-prefixed
                                    // strings into a string[2]; rank 0 gives an empty string[] and
                                    // reads nothing more.
                                    constructor_args_type[i] = typeof(string[]);
                                    string[] arr = new string[rank];
                                    constructor_args_obj[i] = arr;
                                    for (int j = 0; j < rank; j++)
                                    {
                                        int string_size = utils.bytes_to_int32(file_data, ref n);
                                        arr[j] = utils.bytes_to_string(file_data, ref n, string_size);
                                    }
                                }
                                else
                                {
                                    // A scalar string carries its own length, which is passed on
                                    // to bytes_to_string.
                                    int char_len = utils.bytes_to_int32(file_data, ref n);
                                    constructor_args_obj[i] = utils.bytes_to_string(file_data, ref n, char_len);
                                }
                            }
                            else if (constructor_args_type[i] == typeof(int))
                            {
                                if (rank >= 0)
                                {
                                    constructor_args_type[i] = typeof(Int32[]);
                                    Int32[] I32arr = new Int32[rank];
                                    constructor_args_obj[i] = I32arr;
                                    for (int j = 0; j < rank; j++)
                                        I32arr[j] = utils.bytes_to_int32(file_data, ref n);
                                }
                                else
                                {
                                    constructor_args_obj[i] = utils.bytes_to_int32(file_data, ref n);
                                }
                            }
                            else if (constructor_args_type[i] == typeof(float))
                            {
                                if (rank >= 0)
                                {
                                    constructor_args_type[i] = typeof(float[]);
                                    float[] single_precision_arr = new float[rank];
                                    constructor_args_obj[i] = single_precision_arr;
                                    for (int j = 0; j < rank; j++)
                                        single_precision_arr[j] = utils.bytes_to_float(file_data, ref n);
                                }
                                else
                                {
                                    constructor_args_obj[i] = utils.bytes_to_float(file_data, ref n);
                                }
                            }
                            else if (constructor_args_type[i] == typeof(double))
                            {
                                if (rank >= 0)
                                {
                                    constructor_args_type[i] = typeof(double[]);
                                    double[] double_precision_arr = new double[rank];
                                    constructor_args_obj[i] = double_precision_arr;
                                    for (int j = 0; j < rank; j++)
                                        double_precision_arr[j] = utils.bytes_to_double(file_data, ref n);
                                }
                                else
                                {
                                    constructor_args_obj[i] = utils.bytes_to_double(file_data, ref n);
                                }
                            }
                            else if (constructor_args_type[i] == typeof(bool))
                            {
                                if (rank >= 0)
                                {
                                    constructor_args_type[i] = typeof(bool[]);
                                    bool[] bool_arr = new bool[rank];
                                    constructor_args_obj[i] = bool_arr;
                                    for (int j = 0; j < rank; j++)
                                        bool_arr[j] = utils.bytes_to_bool(file_data, ref n);
                                }
                                else
                                {
                                    constructor_args_obj[i] = utils.bytes_to_bool(file_data, ref n);
                                }
                            }
                            else
                            {
                                // Any other argument type is reported through error, and its slot
                                // in constructor_args_obj stays null.
                                error("Can't handle attribute type");
                            }
                        }
                        // The resolved attribute type, the parameter types, the values and the
                        // grade byte go to attach_user_attribute to build and record the
                        // attribute.
                        attach_user_attribute((Type)all_types[attribute_type_id], constructor_args_type,
                                          constructor_args_obj, grade);
                        break;

                    // The payload is every byte after the type byte, rec_length - 1 of them,
                    // copied from the cursor. The resources_loaded flag allows one such record per
                    // link, so a second one reaches fatal_error.
                    case 72: // ERESOURCE
                        if (resources_loaded)
                        {
                            fatal_error("More than one set of resources supplied");
                        }
                        resources_loaded = true;
                        byte[] resource_array = new byte[rec_length - 1];
                        System.Array.Copy(file_data, n, resource_array, 0, rec_length - 1);
                        // The temporary file name is created once and reused; FileMode.Create
                        // empties it before the new payload is written.
                        if (TempResourceFile == null) TempResourceFile = Path.GetTempFileName();
                        FileStream resource_stream = new FileStream(TempResourceFile, FileMode.Create);
                        BinaryWriter resource_writer = new BinaryWriter(resource_stream);
                        resource_writer.Write(resource_array);
                        resource_writer.Close();
                        resource_stream.Close();
                        // the XP manifest is appended in run_link: a call of FRTSUP makes a Windows application later
                        resource_file = TempResourceFile;
                        break;

                    case 71:		// ECOMPARERESULT
                        int_in = utils.bytes_to_int32(file_data, ref n);
                        // The operand is a type id; castclass changes the object reference on the
                        // stack to that type.
                        il_gen.Emit(OpCodes.Castclass, (Type)all_types[int_in]);
                        break;

                    // Implement DT_ANON_TASK;
                    case 66: // EANON_TASK
                        // Builds a ThreadStart from the object and function pointer already on the
                        // stack (a delegate constructor takes an object and a native int), then
                        // passes it to the first Thread constructor that reflection returns,
                        // leaving the new Thread on the stack.
                        ConstructorInfo[] constructors = typeof(System.Threading.ThreadStart).GetConstructors();
                        il_gen.Emit(OpCodes.Newobj, constructors[0]);
                        constructors = (typeof(System.Threading.Thread)).GetConstructors();
                        il_gen.Emit(OpCodes.Newobj, constructors[0]);
                        break;

                    case 65: // EPRINT_ILTOS
                        // A single operand byte, passed unchanged to print_il_top_of_stack
                        // together with the generator.
                        int_in = file_data[n];
                        n++;
                        print_il_top_of_stack(il_gen, int_in);
                        break;
                    // case 64: is defined after higher record numbers.

                    case 63: // EUNIQUE_PREFIX
                        // Stored for the declarations that follow: cases 19, 30 and 16 put it
                        // before static field names, and case 16 also uses the prefixed name as
                        // the key in static_vars.
                        unique_prefix = utils.bytes_to_string(file_data, ref n);
                        break;

                    case 62:	// EDECLARE_EQUIVALENCE
                        // The flags byte: the value 2 on its own closes the declarations and runs
                        // process_equivalence_blocks. Any other value adds one item, where bit 1
                        // starts a new block and bit 4 marks the block static.
                        int_in = file_data[n];
                        n++;
                        // Only the exact value 2 reads no further operands; a value such as 6
                        // still has bit 2 set but declares an item.
                        if (int_in == 2)
                        {
                            process_equivalence_blocks();
                            break;
                        }
                        int unexpanded_type = utils.bytes_to_int32(file_data, ref n);
                        Int64 size;
                        Int64 offset;
                        // Version 0 files hold 32-bit size and offset, which are widened to Int64
                        // here.
                        if (major_dbk_version >= 1)
                        {
                            size = utils.bytes_to_int64(file_data, ref n);
                            offset = utils.bytes_to_int64(file_data, ref n);
                        }
                        else
                        {
                            size = utils.bytes_to_int32(file_data, ref n);
                            offset = utils.bytes_to_int32(file_data, ref n);
                        }
                        int variable_id = utils.bytes_to_int32(file_data, ref n);
                        // The variable id must already map to a variable object in all_things; its
                        // name identifies the item inside the block.
                        variable v = (variable)all_things[variable_id];
                        str = v.name;

                        equivalence_block block;
                        block = null;
                        // Example: flags 5 opens a new block and marks it static; flags 0 adds to
                        // the block opened most recently.
                        if ((int_in & 1) != 0)
                        {                               // start new equivalence block
                            block = new equivalence_block();
                            all_equivalence_blocks.Add(block);
                        }
                        else
                        {
                            // Without bit 1 the item joins the last block in
                            // all_equivalence_blocks, so a block-opening record must come first in
                            // the same routine.
                            block = (equivalence_block)all_equivalence_blocks[all_equivalence_blocks.Count - 1];
                        }
                        // Once set, the static mark stays, whichever item set it.
                        if ((int_in & 4) != 0) block.is_static = true;

                        equivalence_item equivalence_item = new equivalence_item();
                        // Items are pushed onto the front of a singly linked list, so first_item
                        // is the item declared last; case 5 walks this list by name to find the
                        // item's field.
                        equivalence_item.next = block.first_item;
                        block.first_item = equivalence_item;
                        equivalence_item.name = str;
                        equivalence_item.type = (Type)all_types[unexpanded_type];
                        equivalence_item.offset = offset;
                        equivalence_item.size = size;

                        // This link makes the local and global declarations skip creating their
                        // own storage and makes case 5 reach the variable through the block.
                        v.equivalence_block = block;
                        break;

                    case 48:		// EDERIVED_TYPE_BEGIN
                        // The name, the type position and the component count are read in that
                        // order.
                        str = utils.bytes_to_string(file_data, ref n);
                        int type_pos = utils.bytes_to_int32(file_data, ref n);
                        int num_comps = utils.bytes_to_int32(file_data, ref n);
                        // The type is looked up by name in all_derived_types and must already be
                        // there; init_type then fills it in with the position and component count.
                        Type derived_atype = (Type)all_derived_types[str];
                        init_type(derived_atype, type_pos, num_comps, str);
                        // derived_type_ids keeps each name once, in the order first seen.
                        if (derived_type_ids.IndexOf(str) < 0)
                            derived_type_ids.Add(str);
                        break;

                    case 53:		// EFIND_MEMBER
                    case 81:		// FIND_OVERLOAD
                        Type[] argument_types = null;
                        // A nonzero byte asks for a constructor. The type name and the member's
                        // signature text follow.
                        int constructorp = file_data[n];
                        n++;
                        String library_string = utils.bytes_to_string(file_data, ref n);
                        String method_string = utils.bytes_to_string(file_data, ref n);
                        if (rec_type == 81)
                        {
                            // For FIND_OVERLOAD one 32-bit value is skipped, and the argument
                            // types run from here to the end of the record.
                            utils.bytes_to_int32(file_data, ref n);
                            // Remember we're FIRST -> LAST here.
                            argument_types = get_arguments(end_of_record, n, file_data, false);
                        }

                        // For constructors the first four characters of the text are replaced by
                        // ".ctor"; for example "xxxx(System.Int32)" becomes ".ctor(System.Int32)".
                        if (constructorp != 0) method_string = ".ctor" + method_string.Substring(4);
                        // Spaces are removed so the text matches the comma-joined lists built
                        // below, such as "(System.Int32,System.String)".
                        method_string = method_string.Replace(" ", "");
                        Type find_type = get_type(library_string);

                        if (constructorp != 0)
                        {
                            // Each public constructor is rendered as its name with its parameter
                            // types' ToString values joined by commas. The first constructor whose
                            // rendering contains method_string as a substring is used, so a short
                            // text such as ".ctor(" matches the first one listed.
                            ConstructorInfo[] cons_array = find_type.GetConstructors();
                            ConstructorInfo cons_info = null;

                            // loop through all constructors, find one with correct number and types of arguments.
                            foreach (ConstructorInfo ci in cons_array)
                            {
                                string method_string_bit = ci.Name + "(";
                                ParameterInfo[] args = ci.GetParameters();
                                for (i = 0; i < args.Length; i++)
                                {
                                    method_string_bit += args[i].ParameterType.ToString();
                                    if (i < args.Length - 1) method_string_bit += ",";
                                }
                                method_string_bit += ")";
                                if (method_string_bit.IndexOf(method_string) >= 0)
                                {
                                    cons_info = ci;
                                    break;
                                }
                            }
                            il_gen.Emit(OpCodes.Newobj, cons_info);
                            break;

                        }
                        else if (rec_type == 81)
                        {
                            // For FIND_OVERLOAD the text is a plain method name, and the exact
                            // argument types parsed above choose the overload through
                            // GetMethod(string, Type[]).
                            MethodInfo overload = find_type.GetMethod(method_string, argument_types);
                            il_gen.Emit(OpCodes.Call, overload);
                            break;
                        }
                        else
                        {
                            // For EFIND_MEMBER the same substring match as for constructors runs
                            // over the public methods, and the first match is called with a plain
                            // call.
                            MethodInfo[] m_array = find_type.GetMethods();
                            MethodInfo m = null;

                            // loop through all methods, find one with matching name and number of attributes
                            foreach (MethodInfo m_info in m_array)
                            {
                                string method_string_bit = m_info.Name + "(";
                                ParameterInfo[] args = m_info.GetParameters();
                                for (i = 0; i < args.Length; i++)
                                {
                                    method_string_bit += args[i].ParameterType.ToString();
                                    if (i < args.Length - 1) method_string_bit += ",";
                                }
                                method_string_bit += ")";

                                if (method_string_bit.IndexOf(method_string) >= 0)
                                {
                                    m = m_info;
                                    break;
                                }
                            }
                            il_gen.Emit(OpCodes.Call, m);
                            break;
                        }

                    case 82:		// EPTRFROM_INTPTR
                        // A static call to PtrFromIntPtr, looked up by name on ftn95lib_type.
                        il_gen.Emit(OpCodes.Call, ftn95lib_type.GetMethod("PtrFromIntPtr"));
                        break;

                    case 49:		// EASSIGN_ALTERNATE
                        FieldInfo localAR;
                        // Multithreaded links use the mtAlternateReturn field and single-threaded
                        // links use AlternateReturn.
                        if (isMultiThreaded)
                            localAR = ftn95lib_type.GetField("mtAlternateReturn");
                        else
                            localAR = ftn95lib_type.GetField("AlternateReturn");
                        // The direction byte is read without moving the cursor, which is harmless
                        // because the loop jumps to end_of_record. A value of 1 stores the top of
                        // stack into the field, and any other value loads it.
                        if (file_data[n] == 1)
                        {
                            il_gen.Emit(OpCodes.Stsfld, localAR);
                        }
                        else
                        {
                            il_gen.Emit(OpCodes.Ldsfld, localAR);
                        }
                        break;

                    case 41: 	// EMAKE_OBJECT_ARRAY 
                        // The element count must already be on the stack; newarr replaces it with
                        // a new object[].
                        il_gen.Emit(OpCodes.Newarr, typeof(object));
                        break;

                    case 42:		// ETYPE_COMPLEX
                        // Flags: bit 1 picks all_types entry 24 instead of 23, bit 2 picks the
                        // Imaginary field instead of Real, and bit 4 stores instead of loads. For
                        // example flags 6 gives entry 23, Imaginary and stfld.
                        int complex_flags = file_data[n];
                        n++;
                        String component = "Real";
                        if ((complex_flags & 2) != 0) component = "Imaginary";
                        Type complex_type;
                        if ((complex_flags & 1) == 0)
                        {
                            complex_type = (Type)all_types[23];
                        }
                        else
                        {
                            complex_type = (Type)all_types[24];
                        }
                        FieldInfo complex_field = complex_type.GetField(component);
                        // ldfld needs the complex value's instance on the stack; stfld also needs
                        // the new value above it.
                        if ((complex_flags & 4) == 0)
                        {
                            il_gen.Emit(OpCodes.Ldfld, complex_field);
                        }
                        else
                        {
                            il_gen.Emit(OpCodes.Stfld, complex_field);
                        }
                        break;

                    case 37: 	//EPTRATTR
                        // The string is read and dropped; the record only moves the cursor.
                        str = utils.bytes_to_string(file_data, ref n);
                        // fields ignored at this stage but may be subsequently needed
                        break;

                    case 31: 	//ESOURCEFILE
                        // The name is kept for the ELINENUMBER check. A symbol document is defined
                        // only when the file exists on disk, so line numbers for files that cannot
                        // be found give no sequence points.
                        CurrentSourceFileName = utils.bytes_to_string(file_data, ref n);
                        if (File.Exists(CurrentSourceFileName))
                        {
                            symDoc = symWrite.DefineDocument(CurrentSourceFileName, quabeto_ftn95_id,
                                                             quabeto_vendor_id, empty_guid);
                        }
                        break;

                    case 32: 	//ELINENUMBER
                        // The record holds a line number and the source file name it belongs to.
                        int line_number = utils.bytes_to_int32(file_data, ref n);
                        string source_file = utils.bytes_to_string(file_data, ref n);
                        // A sequence point needs a symbol document, a file name equal to the
                        // current source file, and a generator from a DECLARE_SUBROUTINE already
                        // seen.
                        if ((symDoc != null) && (source_file == CurrentSourceFileName) &&
                            (il_gen != null))
                        {
                            il_gen.MarkSequencePoint(symDoc, line_number, 0, line_number, 132);   // to the end of a free-form line
                        }
                        // The first line-number record of the whole link adds
                        // DebuggableAttribute(true, true) to the assembly, turning on JIT tracking
                        // and turning off JIT optimisation. The static flag stops it from being
                        // added twice.
                        if (!contains_line_number_info)
                        {
                            contains_line_number_info = true;
                            object[] att_args = new object[2];
                            att_args[0] = true;
                            att_args[1] = true;
                            assembly_bldr.SetCustomAttribute(GetCustomAttributeBuilder(typeof(DebuggableAttribute), att_args));
                        }
                        break;

                    case 33: 	//EARGDESC
                        ParameterAttributes pa = ParameterAttributes.None;
                        // The raw argument number from the DBK is read first and then mapped
                        // through the routine's argument_map.
                        target_arg_no = utils.bytes_to_int32(file_data, ref n);
                        target_arg_no = translate_argument_no(target_arg_no);  // move to the local numbering, local to this routine, for 1 .. n
                        if (target_arg_no < 0) break;       // alternate return
                        grade = utils.bytes_to_int32(file_data, ref n);
                        // The name is lowercased before it is used as the parameter name and
                        // stored in the description.
                        str = utils.bytes_to_string(file_data, ref n).ToLower();
                        int arg_rank = file_data[n];
                        n++;
                        bool uses_extents = (file_data[n] != 0);
                        n++;
                        int character_length = utils.bytes_to_int32(file_data, ref n);
                        // Only the low two bits of the grade count: 1 gives In, 2 gives Out, and 0
                        // or 3 leave None.
                        switch (grade & 3)
                        {
                            case 1:
                                pa = ParameterAttributes.In;
                                break;
                            case 2:
                                pa = ParameterAttributes.Out;
                                break;
                        }
                        // DefineParameter counts from 1, because position 0 is the return value,
                        // hence target_arg_no + 1. No parameter is defined while an entry point is
                        // being processed, or for names starting with '('.
                        if ((!processing_entry_point) && (str[0] != '('))
                        {
                            current_function.function_builder.DefineParameter(target_arg_no + 1, pa, str);
                        }

                        argument_description arg = new argument_description();
                        arg.name = str;
                        arg.rank = arg_rank;
                        arg.character_length = character_length;
                        arg.uses_extents = uses_extents;
                        // The description is stored under the translated number; END_SUBROUTINE
                        // passes all_arguments to stub_builder when an interface stub is built.
                        all_arguments[target_arg_no] = arg;
                        break;

                    case 35: 	//EBOXVAR
                        int elem_id = utils.bytes_to_int32(file_data, ref n);
                        // The type id must resolve to a Type; if it does not, a LinkerException
                        // names the id. The value type on the stack is boxed into an object.
                        Type box_type = (all_types[elem_id]) as Type;
                        if (box_type == null) throw new LinkerException("Attempt to box unknown type, id=" + elem_id);
                        il_gen.Emit(OpCodes.Box, box_type);
                        break;

                    case 83:		// EUNBOXVAR
                        int elem_id1 = utils.bytes_to_int32(file_data, ref n);
                        // Same lookup as boxing; unbox then leaves a managed pointer to the value
                        // inside the boxed object.
                        Type unbox_type = (all_types[elem_id1]) as Type;
                        if (unbox_type == null) throw new LinkerException("Attempt to unbox unknown type, id=" + elem_id1);
                        il_gen.Emit(OpCodes.Unbox, unbox_type);
                        break;

                    case 59:
                        // Replaces the identity argument map set up by DECLARE_SUBROUTINE with
                        // integers read up to the end of the record.
                        argument_map = get_integers(end_of_record, n, file_data);
                        break;

                    case 58:
                        // One 16-bit operand: the top two bits are the access mode and the low 14
                        // bits the DBK argument number. For example 0x4003 gives mode 1 (address
                        // load) for argument 3 before translation.
                        int arg_in = utils.bytes_to_int16(file_data, ref n);
                        int arg_mode = (arg_in >> 14) & 3;
                        arg_in = translate_argument_no(arg_in & 16383);
                        // Argument access inside a main program is rejected unless the routine is
                        // flagged is_CPP.
                        if (current_function.main_program && !current_function.is_CPP)
                            throw new LinkerException("Illegal main program structure");
                        // A negative translated number is an alternate-return argument. The code
                        // raises runtime error 15 through RuntimeError(int) and then keeps the
                        // stack balanced: a store pops the value it would have consumed, and a
                        // load pushes null in its place.
                        if (arg_in < 0)
                        {			// alternate return argument
                            il_gen.Emit(OpCodes.Ldc_I4, 15);
                            il_gen.Emit(OpCodes.Call, ftn95lib_type.GetMethod("RuntimeError", one_int_argument));
                            if (arg_mode == 2)
                            {		// standard requirements; store anyway.
                                il_gen.Emit(OpCodes.Pop);
                            }
                            else
                            {
                                il_gen.Emit(OpCodes.Ldnull);
                            }
                            break;
                        }

                        // Mode 0 loads the argument's value, mode 1 its address and mode 2 stores
                        // into it. Mode 3 emits nothing.
                        switch (arg_mode)
                        {
                            case 0:		// LDARG
                                // Arguments 0 to 3 use the one-byte short forms. Higher numbers
                                // use the general form with a 16-bit operand, which is enough for
                                // the 14-bit range of the operand.
                                switch (arg_in)
                                {
                                    case 0: il_gen.Emit(OpCodes.Ldarg_0); break;
                                    case 1: il_gen.Emit(OpCodes.Ldarg_1); break;
                                    case 2: il_gen.Emit(OpCodes.Ldarg_2); break;
                                    case 3: il_gen.Emit(OpCodes.Ldarg_3); break;
                                    default: il_gen.Emit(OpCodes.Ldarg, (short)arg_in); break;
                                }
                                break;

                            case 1:		// LDARGADDR
                                il_gen.Emit(OpCodes.Ldarga, (short)arg_in);
                                break;

                            case 2:		// STARGADDR
                                il_gen.Emit(OpCodes.Starg, (short)arg_in);
                                break;
                        }
                        break;

                    case 28:		// ECALLVAR
                        // The return type comes from a type id and the argument types from the
                        // rest of the record. calli then expects the arguments and then the
                        // function pointer on the stack.
                        int fn_type = utils.bytes_to_int32(file_data, ref n);
                        Type callee_ret_type = (Type)all_types[fn_type];
                        Type[] types = get_arguments(end_of_record, n, file_data, false);
                        // The standard managed calling convention is used, and there are no
                        // optional vararg types (null).
                        il_gen.EmitCalli(OpCodes.Calli, CallingConventions.Standard, callee_ret_type, types, null);
                        break;

                    case 27:		// EGETFN
                        // The name is normalised by fixLocalName before lookup, as for other
                        // routine names.
                        str = utils.bytes_to_string(file_data, ref n);
                        fixLocalName(ref str, true);
                        // The function is searched among the known routines first and then through
                        // system_function; if both fail, fatal_error reports the missing method.
                        salf_function f = seek_function(str);
                        if (f == null)
                        {
                            f = system_function(str, null, null, false, true);
                        }
                        if (f != null)
                        {
                            // ldftn pushes a native function pointer, as used by the calli in
                            // ECALLVAR or by a delegate constructor in EANON_TASK.
                            il_gen.Emit(OpCodes.Ldftn, f.function);
                        }
                        else
                        {
                            fatal_error("Missing Method for " + str);
                        }
                        break;

                    case 25: 	// ECOMMON_HANDLE
                        int common_id = utils.bytes_to_int32(file_data, ref n);
                        // The high bit of the id is a flag: when set, the name is used as stored;
                        // when clear, it is wrapped in slashes to match the keys of
                        // all_common_blocks, so "blk" becomes "/blk/".
                        bool com_blk_with_lit_arg_ps = ((common_id & 0x80000000) != 0x0);
                        common_id = common_id & 0x7FFFFFFF;
                        if (com_blk_with_lit_arg_ps)
                            str = utils.bytes_to_string(file_data, ref n);
                        else
                            str = "/" + utils.bytes_to_string(file_data, ref n) + "/";

                        // A size field is read and dropped, 64-bit from version 1 and 32-bit
                        // before that.
                        if (major_dbk_version >= 1) utils.bytes_to_int64(file_data, ref n);
                        else utils.bytes_to_int32(file_data, ref n);
                        // The id now refers to the common_block object, so EDECLARE_COMMON and
                        // ELOCAL_COMMON_ADDRESS can reach the block through it.
                        all_things[common_id] = all_common_blocks[str];
                        break;

                    case 84: 	// EUNINFL_CONSTANT
                        // The id must map to a variable; it is added to all_special_c_variables
                        // for later processing.
                        int nonliteral_const_id = utils.bytes_to_int32(file_data, ref n);
                        variable nonliteral_const_var = (variable)all_things[nonliteral_const_id];
                        all_special_c_variables.Add(nonliteral_const_var);
                        break;

                    case 75: 	// EUSE_CALL_CHECKING
                        // The flag applies only to the next ESUBRCALL, which reads it and always
                        // clears it.
                        next_call_is_checked = true;
                        break;

                    // FULLCALL, SIMPLECALL and STDCALL
                    case 14:
                        // return_id is the all_things slot that will hold the called method for
                        // the ESUBRCALL that follows, and for check mode it also keys
                        // called_functions.
                        int return_id = utils.bytes_to_int32(file_data, ref n);
                        str = utils.bytes_to_string(file_data, ref n);
                        int call_flags = file_data[n];
                        n++;
                        // Flag bit 1 allows an unknown subroutine to be defined on demand, bit 2
                        // marks a STDCALL name, and bit 8 makes validation treat the return type
                        // as void.
                        bool define_subr_if_needed = ((call_flags & 1) != 0x0);
                        bool stdcallp = ((call_flags & 2) == 0x2);

                        if (stdcallp)
                        {
                            // STDCALL names are cut at '@', so "Foo@12" becomes "Foo"; other names
                            // go through fixLocalName instead.
                            int at_holder = str.IndexOf('@');
                            if (at_holder > -1) str = str.Substring(0, at_holder);
                        }
                        else
                        {
                            fixLocalName(ref str, true);
                        }
                        // The code then tests this_function and not a return value: the lookup
                        // result is read from that shared field here and in the checks below.
                        seek_function(str);
                        int frt = utils.bytes_to_int32(file_data, ref n);
                        Type[] the_types = get_arguments(end_of_record, n, file_data, true);
                        // DT_CALLVAR introduces a problem here, as we don't know the function signature anymore.
                        // We therefore placed that information, the call_signature, in the file. It is transferred through this_signature.

                        call_signature = this_signature;

                        // This branch runs only when the search found no known routine; a STDCALL
                        // name goes through stdcall_function and any other through
                        // system_function.
                        if (this_function == null)
                        {	// Get here if not yet dealt with as a salf_function
                            if (stdcallp)
                            {
                                // An unresolved STDCALL function ends in fatal_error.
                                stdcall_function(str, (Type)all_types[frt], the_types);
                                if (this_function == null)
                                {
                                    fatal_error("STDCALL function " + str + " not found");
                                }
                                all_things[return_id] = this_function.function;
                            }
                            else
                            {
                                system_function(str, (Type)all_types[frt], the_types,
                                                define_subr_if_needed, true);
                                // When a subroutine may be defined on demand, its name is also put
                                // in all_functions with a null value.
                                if (define_subr_if_needed) all_functions[str] = null;
                            }

                        }
                        // Stores the method for ESUBRCALL to emit a call to, and the salf_function
                        // for its check-mode test.
                        all_things[return_id] = this_function.function;
                        called_functions[return_id] = this_function;
                        Type func_type = (Type)all_types[frt];
                        // Call flag bit 8 makes the check below validate the call against the void
                        // type instead of the declared return type.
                        if ((call_flags & 8) != 0) func_type = the_void_type;

                        // Argument validation is skipped when the subroutine may be defined on
                        // demand; otherwise it compares the call's return and argument types and
                        // its signature with the function found.
                        if (this_function != null && !define_subr_if_needed)
                            validate_function_arguments(func_type, the_types,
                                                        call_signature, this_function);
                        break;

                    case 77:		// EDECLARE_GLOBAL
                        // Nothing is declared while an entry-point copy is processed, because the
                        // routine's main pass has already declared it; the record's bytes are
                        // skipped.
                        if (processing_entry_point) break;
                        int gl_variable_id = utils.bytes_to_int32(file_data, ref n);
                        str = utils.bytes_to_string(file_data, ref n);
                        fixLocalName(ref str, false);
                        // The high bit of the id means the global was created in an earlier
                        // routine; the id is masked to 31 bits before use.
                        bool gl_variable_exists_elsewhere = (gl_variable_id & 0x80000000) != 0;
                        gl_variable_id = gl_variable_id & 0x7FFFFFFF;

                        if (gl_variable_exists_elsewhere)
                        {                // the global already exists in another routine
                            // The existing variable is looked up by its normalised name, so both
                            // routines share one variable object.
                            all_things[gl_variable_id] = all_global_things[str];
                        }
                        else
                        {
                            // A new global variable is registered both by id, for this routine,
                            // and by name, for later routines.
                            variable ghv = new variable();
                            ghv.name = str;
                            all_things[gl_variable_id] = ghv;
                            all_global_things[str] = ghv;
                        }
                        break;

                    case 1: 		// EDECLARE_LOCAL
                        // The variable must already exist in all_things; this record supplies its
                        // type.
                        int id = utils.bytes_to_int32(file_data, ref n);
                        int id_type = utils.bytes_to_int32(file_data, ref n);
                        variable local_var = (variable)all_things[id];
                        local_var.type = (Type)all_types[id_type];
                        // An equivalenced variable gets no LocalBuilder of its own; it is reached
                        // through its block in case 5.
                        if (local_var.equivalence_block == null)
                        {
                            local_var.builder = il_gen.DeclareLocal(local_var.type);
                            ((LocalBuilder)local_var.builder).SetLocalSymInfo(local_var.name);
                        }
                        // v_mode 1 marks local storage; case 5 then treats builder as a
                        // LocalBuilder, while mode 2 means a static FieldBuilder.
                        local_var.v_mode = 1;
                        break;

                    case 17:		// EDECLARE_BLOCK_ATOM
                        // The record holds a variable id, a base type id and an element count that
                        // is 64-bit from version 1.
                        int v_id = utils.bytes_to_int32(file_data, ref n);
                        int base_type = utils.bytes_to_int32(file_data, ref n);
                        Int64 block_size;
                        if (major_dbk_version >= 1)
                        {
                            block_size = utils.bytes_to_int64(file_data, ref n);
                        }
                        else
                        {
                            block_size = utils.bytes_to_int32(file_data, ref n);
                        }
                        local_var = (variable)all_things[v_id];
                        // find_block_type builds the storage type from the base type and the
                        // element count.
                        local_var.type = find_block_type(base_type, block_size);
                        // The local symbol's scope is given as offsets 0 to 9999 rather than left
                        // open.
                        if (local_var.equivalence_block == null)
                        {
                            local_var.builder = il_gen.DeclareLocal(local_var.type);
                            ((LocalBuilder)local_var.builder).SetLocalSymInfo(local_var.name, 0, 9999);
                        }
                        local_var.v_mode = 1;
                        break;

                    // Skipped for entry-point copies, like the other global and static
                    // declarations.
                    case 19:		// EDECLARE_STATIC_BLOCK_ATOM
                        if (processing_entry_point) break;
                        int v_id1 = utils.bytes_to_int32(file_data, ref n);
                        int base_type1 = utils.bytes_to_int32(file_data, ref n);
                        Int64 block_size1;
                        if (major_dbk_version >= 1)
                        {
                            block_size1 = utils.bytes_to_int64(file_data, ref n);
                        }
                        else
                        {
                            block_size1 = utils.bytes_to_int32(file_data, ref n);
                        }
                        variable block_var = (variable)all_things[v_id1];
                        block_var.type = find_block_type(base_type1, block_size1);         // doesn't need to make new ArrayType if not an array.
                        // The byte size is the element count times type_size for the base type: 10
                        // elements with a type_size of 4 give 40.
                        block_var.size = block_size1 * (int)type_size[base_type1];
                        if (block_var.equivalence_block == null)
                        {		// if it is not in an EQUIVALENCE block then create it
                            // Static blocks get storage from global_memory under the prefixed
                            // name, so equal names in different routines do not clash.
                            block_var.builder = global_memory(unique_prefix + block_var.name,
                                                         block_var.size);
                        }
                        // v_mode 2 makes case 5 treat the builder as a static FieldBuilder.
                        block_var.v_mode = 2;
                        break;

                    case 24: 	// EPUSHCOMPILECONSTANT
                        // Constants are not defined again for entry-point copies; the whole record
                        // is skipped.
                        if (processing_entry_point) break;
                        str = utils.bytes_to_string(file_data, ref n);
                        int const_var_id = utils.bytes_to_int32(file_data, ref n);
                        int const_size = utils.bytes_to_int32(file_data, ref n);
                        // An unnamed constant gets a generated name from a hexadecimal counter; a
                        // counter of 26 gives "c1a".
                        if (str == "")
                        {
                            str = "c" + Convert.ToString(next_c_number, 16);
                            next_c_number++;
                        }
                        // Constants are shared by name through all_constants, so a repeated name
                        // reuses the field made the first time, and its data bytes are only
                        // skipped.
                        variable comp_const_var = all_constants[str] as variable;
                        if (comp_const_var == null)
                        {
                            // Sizes are rounded up to a multiple of 4: 5 becomes 8, 8 stays 8 and
                            // 0 stays 0.
                            int full_const_size = (const_size + 3) & ~3;
                            byte[] comp_const_array = new byte[full_const_size];
                            // Only const_size bytes are copied, and the padding bytes after them
                            // are zero.
                            System.Array.Copy(file_data, n, comp_const_array, 0, const_size);
                            comp_const_var = new variable();
                            comp_const_var.type = typeof(byte[]);
                            for (i = const_size; i < full_const_size; i++)
                                comp_const_array[i] = 0x0;
                            comp_const_var.name = str;
                            // Zero-length data cannot be given to DefineInitializedData, which
                            // rejects a size of 0, so an Int32 static field stands in for it.
                            if (const_size == 0)
                            {			// Zero length const_var.  Define dummy variable to stop .net complaining
                                comp_const_var.builder = private_type.DefineField(
                                    comp_const_var.name, typeof(Int32),
                                    FieldAttributes.Assembly | FieldAttributes.Static);
                            }
                            else
                            {
                                // Initialised data becomes an assembly-visible static field of
                                // private_type whose initial contents are the padded bytes.
                                comp_const_var.builder = private_type.DefineInitializedData(
                                    comp_const_var.name, comp_const_array,
                                    FieldAttributes.Assembly | FieldAttributes.Static);
                            }
                            comp_const_var.v_mode = 2;
                        }

                        // comp_const_var is always set by this point; the constant is recorded by
                        // name and by id.
                        if (comp_const_var != null)
                        {
                            all_constants[str] = comp_const_var;
                            all_things[const_var_id] = comp_const_var;
                        }
                        break;

                    case 64: 	// EDECLARE_COMMON
                        // The id must refer to a common_block object, normally placed in
                        // all_things by ECOMMON_HANDLE.
                        int common_id1 = utils.bytes_to_int32(file_data, ref n);
                        common_block cb =
                            (common_block)all_things[common_id1];

                        // A missing block and initialising a block twice are both reported through
                        // fatal_error.
                        if (cb == null)
                            fatal_error("Bad DBK - reference to COMMON block id " + common_id1);
                        if (cb.data != null)
                            fatal_error("COMMON block " + cb.name +
                                        " has been initialised more than once");
                        // Everything from the cursor to the end of the record is the block's
                        // initial data.
                        int data_size = end_of_record - n;
                        byte[] data_array = new byte[data_size];
                        System.Array.Copy(file_data, n, data_array, 0, data_size);
                        cb.data = data_array;
                        cb.data_size = data_size;
                        break;

                    case 80: 		// EADDRESS_FIXUP_INFO
                        // Each fixup pairs two variables, each with a 64-bit offset, and is queued
                        // in global_address_fixups for processing after this pass.
                        address_fixup fixup = new address_fixup();
                        int fixup_var_id = utils.bytes_to_int32(file_data, ref n);
                        fixup.v1 = (variable)all_things[fixup_var_id];
                        fixup.offset1 = utils.bytes_to_int64(file_data, ref n);
                        // Could go wrong here if 32 and 64 bit vars are code and data bases respectively.
                        // However, we don't have a dboffset of the right size, so we're hoping that the
                        // dwcbackground will do the job for us.
                        fixup_var_id = utils.bytes_to_int32(file_data, ref n);
                        fixup.v2 = (variable)all_things[fixup_var_id];
                        fixup.offset2 = utils.bytes_to_int64(file_data, ref n);

                        global_address_fixups.Add(fixup);
                        break;

                    case 30:        //EDECLARE_GLOBAL_ATOM
                        // Skipped for entry-point copies; the global was declared in the main
                        // pass.
                        if (processing_entry_point) break;
                        int gv_variable_id = utils.bytes_to_int32(file_data, ref n);
                        int gv_variable_decl_type = utils.bytes_to_int32(file_data, ref n);
                        Int64 block_size2 = -1;
                        int type_index = utils.bytes_to_int32(file_data, ref n);
                        // The record holds a variable id, a declaration kind, a type index, a size
                        // only for kind 1, and then the id of the value variable. Kind 1 builds a
                        // block type from the type index and the size; other kinds use the type
                        // index as a plain type id.
                        if (gv_variable_decl_type == 1)
                        {
                            if (major_dbk_version >= 1)
                                block_size2 = utils.bytes_to_int64(file_data, ref n);
                            else
                                block_size2 = utils.bytes_to_int32(file_data, ref n);
                        }
                        variable gv_var = (variable)all_things[gv_variable_id];
                        int gv_variable_decl_value = utils.bytes_to_int32(file_data, ref n);
                        if (gv_variable_decl_type == 1)
                        {
                            gv_var.type = find_block_type(type_index, block_size2);
                        }
                        else
                        {
                            gv_var.type = (Type)all_types[type_index];
                        }
                        // A type id that resolves to nothing ends in a LinkerException naming the
                        // variable.
                        if (gv_var.type == null)
                        {
                            throw new LinkerException("Null type for " + gv_var.name + ", id=" + type_index);
                        }
                        gv_var.v_mode = 2;
                        // Only define if it is global but does not belong to an equivalence block
                        // Variables with equivalences will be handled later by process_equivalence_blocks.
                        if (gv_var.equivalence_block == null)
                        {
                            // The public static field is named with the unique prefix.
                            gv_var.builder = global_type.DefineField(unique_prefix + gv_var.name,
                                         gv_var.type,
                                         FieldAttributes.Public | FieldAttributes.Static);
                        }
                        // define the field, set the default value later on
                        variable gv_var_value = all_things[gv_variable_decl_value] as variable;
                        // The initial value must already be a variable in all_things, such as a
                        // constant from EPUSHCOMPILECONSTANT.
                        if (gv_var_value == null)
                        {
                            throw new LinkerException("NULL constant value for "
                                                      + gv_var.name + ", id " + gv_variable_decl_value);
                        }
                        // Only the default value is recorded here; the variable is queued in
                        // global_init so the value is assigned later.
                        gv_var.default_val = gv_var_value;
                        global_init.Add(gv_var);
                        break;

                    case 16:		// EDECLARE_GLOBAL_SIMPLE
                        // Like EDECLARE_GLOBAL_ATOM but with a plain type id and no initial value.
                        if (processing_entry_point) break;
                        gv_variable_id = utils.bytes_to_int32(file_data, ref n);
                        gv_variable_decl_type = utils.bytes_to_int32(file_data, ref n);
                        variable gsv = (variable)all_things[gv_variable_id];
                        gsv.type = (Type)all_types[gv_variable_decl_type];
                        // Only define if it is global but does not belong to an equivalence block
                        // Variables with equivalences will be handled later by process_equivalence_blocks.
                        if (gsv.equivalence_block == null)
                        {
                            gsv.builder = global_type.DefineField(unique_prefix + gsv.name,
                                                                  gsv.type,
                                                                  FieldAttributes.Public | FieldAttributes.Static);
                            // Fields made here are also entered in static_vars under the prefixed
                            // name.
                            static_vars[unique_prefix + gsv.name] = gsv;
                        }
                        gsv.v_mode = 2;
                        break;

                    case 10:		// EDECLARE_TARGET
                        // Labels belong to the current il_gen, so a target must be declared after
                        // its routine's DECLARE_SUBROUTINE. EBRANCH and EMARKLABEL read it back by
                        // id.
                        int tlabel_id = utils.bytes_to_int32(file_data, ref n);
                        all_things[tlabel_id] = il_gen.DefineLabel();
                        break;

                    case 13:		// ESUBRCALL
                        // The id gives the method stored by the preceding call record (type 14).
                        int function_id = utils.bytes_to_int32(file_data, ref n);
                        MethodInfo sub_called = (MethodInfo)all_things[function_id];
                        // A 32-bit value and one byte follow and are skipped.
                        utils.bytes_to_int32(file_data, ref n);	// redundant
                        n++;
                        // In check mode, CancelCheckModeInfo is called before the call unless the
                        // callee is a salf_function marked is_checked.
                        if (next_call_is_checked)
                        {
                            if (!(called_functions[function_id] is salf_function cf &&
                                cf.is_checked))
                            {
                                il_gen.Emit(OpCodes.Call, get_library_function("CancelCheckModeInfo"));
                            }
                        }
                        // The flag is cleared whether or not a call is emitted, so it never
                        // carries past one call.
                        next_call_is_checked = false;
                        // A null slot emits no call.
                        if (sub_called != null)
                        {
                            il_gen.Emit(OpCodes.Call, sub_called);
                        }
                        break;

                    case 15:		// ESYSCALL
                        // The name is normalised without the flag value used for user routines,
                        // then looked up among known routines and through system_function; a
                        // failure ends in fatal_error.
                        str = utils.bytes_to_string(file_data, ref n);
                        fixLocalName(ref str, false);
                        int frt1 = utils.bytes_to_int32(file_data, ref n);
                        Type fn_ret_type = (Type)all_types[frt1];
                        Type[] fn_types = get_arguments(end_of_record, n, file_data, false);
                        seek_function(str);
                        // As in case 14, the lookup result is read from this_function.
                        if (this_function == null)
                        {
                            system_function(str, fn_ret_type, fn_types, false, false);
                            if (this_function == null)
                            {
                                fatal_error("System routine " + str + " not found");
                            }
                        }
                        if (this_function != null)
                            il_gen.Emit(OpCodes.Call, this_function.function);
                        break;

                    case 11: // EBRANCH
                        // The 16-bit operand indexes op_info to choose the branch opcode; the
                        // label comes from EDECLARE_TARGET.
                        int opn_id = utils.bytes_to_int16(file_data, ref n);
                        int target_id = utils.bytes_to_int32(file_data, ref n);
                        // The stored Label is unboxed from all_things, so the id must have been
                        // declared as a target.
                        il_gen.Emit(op_info[opn_id].op, (Label)all_things[target_id]);
                        break;

                    case 43: //EBRANCHTABLE
                        // The labels up to the end of the record become the jump table for switch,
                        // which branches on the integer on the stack.
                        Label[] argument_labels = get_argument_labels(end_of_record, n, file_data);
                        il_gen.Emit(OpCodes.Switch, argument_labels);
                        break;

                    case 12: // EMARKLABEL
                        // Marks the target at the current IL position; each label can be marked
                        // once.
                        int lab_id = utils.bytes_to_int32(file_data, ref n);
                        Label the_label = (Label)all_things[lab_id];
                        il_gen.MarkLabel(the_label);
                        break;

                    case 55: // ECURRENTBK_SYNC_CALL
                        // The record holds a name, one skipped byte, a grade, a count of result
                        // ids and the ids, the calling function's type id, and the argument types
                        // to the end.
                        str = utils.bytes_to_string(file_data, ref n);
                        n++;
                        grade = utils.bytes_to_int32(file_data, ref n);
                        int r_count = utils.bytes_to_int32(file_data, ref n);
                        int[] result_ids = new int[r_count];
                        for (i = 0; i < r_count; i++) result_ids[i] = utils.bytes_to_int32(file_data, ref n);
                        int calling_function_id = utils.bytes_to_int32(file_data, ref n);
                        // A null argument list ends in a LinkerException.
                        Type[] entry_args = get_arguments(end_of_record, n, file_data, false);
                        if (entry_args == null) throw new LinkerException("NULL argument types");
                        fixLocalName(ref str, true);
                        // duplicate_entry_code receives this source and the position of the
                        // record's type byte; its result is deferred until ELATEBIND or the end of
                        // this call.
                        seek_function(str);
                        // this_function should never be null
                        deferred_dbs.Add(duplicate_entry_code(dbk, rec_type_pos, str,
                                                              (Type)all_types[calling_function_id],
                                                              entry_args, result_ids, grade));
                        break;

                    case 57: // EPRIVATE_ENTRY_DEFINED
                        // In an entry-point copy this marks entry_label, the target of the branch
                        // emitted at routine start, so the code before this point is jumped over.
                        if (processing_entry_point)		// the routine itself runs on past its ENTRY points
                            il_gen.MarkLabel(entry_label);
                        break;

                    case 2:
                        //DECLARE_SUBROUTINE }
                        processing_entry_point = ((file_data[n] & 4) != 0);
                        // Bit 4 of the flags byte, read before the cursor moves past it, marks an
                        // entry-point copy; start_of_routine records where the routine's first
                        // record begins.
                        start_of_routine = rec_start;
                        n++;
                        str = utils.bytes_to_string(file_data, ref n);
                        fixLocalName(ref str, true);
                        seek_function(str);
                        // The routine found becomes current_function; its builder supplies il_gen
                        // for all later code records.
                        current_function = this_function;

                        if (current_function != null)
                        {
                            il_gen = current_function.function_builder.GetILGenerator();
                            try
                            {
                                // Namespaces are recorded for debugger symbol scopes; a
                                // NotImplementedException from the generator is ignored.
                                il_gen.UsingNamespace("Quabeto.Fortran");
                                il_gen.UsingNamespace(PrivateClassName);
                            }
                            catch (NotImplementedException) { }     // Mono: no symbol scope
                        }

                        // An entry-point copy starts with an unconditional branch to entry_label,
                        // which EPRIVATE_ENTRY_DEFINED marks later.
                        if (processing_entry_point)
                        {
                            entry_label = il_gen.DefineLabel();
                            il_gen.Emit(OpCodes.Br, entry_label);
                        }
                        // Equivalence blocks and called functions are per routine, so both are
                        // replaced here.
                        all_equivalence_blocks = new ArrayList();
                        called_functions = new Hashtable();
                        int local_variable_count = current_function.argument_types.Length;
                        // The default map is the identity plus one, so a routine with 3 arguments
                        // gets {1, 2, 3}; record 59 can replace it.
                        argument_map = new int[local_variable_count];
                        for (i = 0; i < local_variable_count; i++)
                            argument_map[i] = i + 1;
                        break;

                    case 54: // EASSEMBLY_INTERFACE_COMPATIBILITY
                        // The name, the argument information and the return size and rank are held
                        // until END_SUBROUTINE.
                        assembly_interface_name = utils.bytes_to_string(file_data, ref n);
                        assembly_interface_arginfo = utils.bytes_to_string(file_data, ref n);
                        assembly_interface_return_size = utils.bytes_to_int32(file_data, ref n);
                        assembly_interface_return_rank = utils.bytes_to_int32(file_data, ref n);
                        break;

                    case 56:
                        // DECLARE_END_SUBROUTINE
                        MethodBuilder mb = (MethodBuilder)current_function.function;

                        // When an interface name was given, stub_builder builds a method from the
                        // routine and its argument descriptions, and the collected attributes go
                        // onto that method and not onto the routine's own builder.
                        if (assembly_interface_name != null)
                        {
                            mb = stub_builder.build(current_function, assembly_interface_name, all_arguments,
                                                    assembly_interface_arginfo);
                        }
                        // Attributes collected for the routine are applied now, at the end of the
                        // routine.
                        foreach (CustomAttributeBuilder ca in function_attributes)
                        {
                            mb.SetCustomAttribute(ca);
                        }
                        // Clearing both here stops the next routine from inheriting attributes or
                        // an interface request.
                        function_attributes = new ArrayList();
                        assembly_interface_name = null;
                        break;

                    case 74:
                        // The 16-bit opcode index is followed by a type id used as the
                        // instruction's token.
                        int opn_id1 = utils.bytes_to_int16(file_data, ref n);
                        int operand_type_id = utils.bytes_to_int32(file_data, ref n);
                        il_gen.Emit(op_info[opn_id1].op, (Type)all_types[operand_type_id]);
                        break;

                    case 6: 		// UNARY MSIL INSTRUCTION
                        // An instruction with no operand, chosen by its index into op_info.
                        int opn_id6 = utils.bytes_to_int16(file_data, ref n);
                        il_gen.Emit(op_info[opn_id6].op);
                        break;

                    case 3:  		// BYTE MSIL INSTRUCTION
                        int opn_id3 = utils.bytes_to_int16(file_data, ref n);
                        // The operand byte is read without moving the cursor and taken as signed,
                        // so 0xFF becomes -1.
                        int op_in2int8 = (sbyte)file_data[n];
                        il_gen.Emit(op_info[opn_id3].op, (sbyte)op_in2int8);
                        break;

                    case 4: 		// [INT32] MSIL INSTRUCTION
                        int opn_id4 = utils.bytes_to_int16(file_data, ref n);
                        // 32-bit immediate operand.
                        int_in = utils.bytes_to_int32(file_data, ref n);
                        il_gen.Emit(op_info[opn_id4].op, int_in);
                        break;

                    case 34: 		// [INT64] MSIL INSTRUCTION
                        // 64-bit immediate operand.
                        int opn_id7 = utils.bytes_to_int16(file_data, ref n);
                        Int64 op_int64_in = utils.bytes_to_int64(file_data, ref n);
                        il_gen.Emit(op_info[opn_id7].op, op_int64_in);
                        break;

                    case 9: 		// [DOUBLE] MSIL INSTRUCTION
                        // Double-precision immediate operand.
                        int opn_id9 = utils.bytes_to_int16(file_data, ref n);
                        double op_double_in = utils.bytes_to_double(file_data, ref n);
                        il_gen.Emit(op_info[opn_id9].op, op_double_in);
                        break;

                    case 45: 		// [SINGLE] MSIL INSTRUCTION
                        // Single-precision immediate operand.
                        int opn_id10 = utils.bytes_to_int16(file_data, ref n);
                        float op_single_in = utils.bytes_to_float(file_data, ref n);
                        il_gen.Emit(op_info[opn_id10].op, op_single_in);
                        break;

                    case 70: 		// LDSFLD & LDSFLDA  INSTRUCTIONs
                        // The 16-bit opcode index is followed by a "Type.Field" string.
                        int opn_id12 = utils.bytes_to_int16(file_data, ref n);
                        str = utils.bytes_to_string(file_data, ref n);
                        // The string is split at the last dot, so "A.B.C" gives type "A.B" and
                        // member "C".
                        int dot = str.LastIndexOf(".");
                        String static_type = str.Substring(0, dot);
                        String static_field = str.Substring(dot + 1);
                        // If no public field has that name, the member is treated as a property: a
                        // load calls its get_ accessor and a store calls its set_ accessor.
                        FieldInfo field_str = get_type(static_type).GetField(static_field);
                        if (field_str == null)
                        {
                            // The opcode index is compared with ms_op_ldsfld for loads and with
                            // the numeric value of stsfld for stores.
                            if (opn_id12 == ms_op_ldsfld)
                            {
                                il_gen.Emit(OpCodes.Call, get_type(static_type).GetMethod("get_" + static_field));
                                break;
                            }
                            else if (opn_id12 == OpCodes.Stsfld.Value)
                            {
                                il_gen.Emit(OpCodes.Call, get_type(static_type).GetMethod("set_" + static_field));
                                break;
                            }
                            else
                            {
                                // A property has no address, so the address-load form reaches
                                // fatal_error.
                                fatal_error("Illegal attempt to load address of property");
                                break;
                            }
                        }
                        else
                        {
                            // A real field is used with the opcode from op_info as given.
                            il_gen.Emit(op_info[opn_id12].op, field_str);
                        }
                        break;

                    case 5 : // LOAD VARIABLE INSTRUCTION
                        // DT_MSIL_NAME
                        int opn_id5 = utils.bytes_to_int16(file_data, ref n);
                        // The operand is a variable id, which must already be present in
                        // all_things.
                        int_in = utils.bytes_to_int32(file_data, ref n);
                        if (all_things[int_in] == null)
                        {
                            fatal_error("Bad DBK - msil_handle " + int_in + " is not defined");
                        }
                        variable operand_var = (variable)all_things[int_in];
                        // An opcode index of -1 pushes the address of the equivalence block's
                        // container: ldsflda for a static block (v_mode 2) and ldloca otherwise.
                        if (opn_id5 == -1)
                        {
                            if (operand_var.equivalence_block == null)
                            {
                                fatal_error("Missing EQUIVALENCE block for " + operand_var.name);
                            }
                            if (operand_var.v_mode == 2)
                            {
                                il_gen.Emit(OpCodes.Ldsflda, (FieldBuilder)operand_var.equivalence_block.container);
                            }
                            else
                            {
                                il_gen.Emit(OpCodes.Ldloca, (LocalBuilder)operand_var.equivalence_block.container);
                            }
                            break;
                        }
                        // An equivalenced variable is reached through the field of its matching
                        // item, found by walking the block's item list by name; the v_mode check
                        // is skipped.
                        if (operand_var.equivalence_block != null)
                        {
                            equivalence_item item = operand_var.equivalence_block.first_item;
                            while (item.name != operand_var.name) item = item.next;
                            // mode is ignored here.
                            il_gen.Emit(op_info[opn_id5].op, item.field);
                            break;
                        }

                        // Mode 1 uses the LocalBuilder and mode 2 the FieldBuilder; any other mode
                        // emits nothing.
                        if (operand_var.v_mode == 1)
                        {
                            il_gen.Emit(op_info[opn_id5].op, (LocalBuilder)operand_var.builder);
                        }
                        else if (operand_var.v_mode == 2)
                        {
                            il_gen.Emit(op_info[opn_id5].op, (FieldBuilder)operand_var.builder);
                        }
                        break;

                    case 26: 	//ELOCAL_COMMON_ADDRESS
                        // Pushes the address of the common block's static field; the id must
                        // resolve to a common_block.
                        int common_variable_id = utils.bytes_to_int32(file_data, ref n);
                        common_block current_common_block;
                        current_common_block = (common_block)all_things[common_variable_id];
                        il_gen.Emit(OpCodes.Ldsflda, current_common_block.builder);
                        break;

                    case 67: // ETRY_BEGIN
                        // Each open try block's end label is pushed onto all_try_blocks, so nested
                        // blocks close in reverse order.
                        Label new_try_block = il_gen.BeginExceptionBlock();
                        all_try_blocks.Push(new_try_block);
                        break;

                    case 68: // ECATCH_OR_FINALLY_BEGIN
                        // A type index of 0 or more opens a catch for that type; a negative index
                        // opens a finally.
                        int type_index_for_catch = utils.bytes_to_int32(file_data, ref n);
                        // push current try block back on the stack for ETRY_END, but not for finally (-1)
                        Label try_block = (Label)all_try_blocks.Pop();
                        // The pop and push only read the top entry and leave the stack unchanged.
                        all_try_blocks.Push(try_block);
                        if (type_index_for_catch >= 0)
                        {
                            Type catch_type = (Type)all_types[type_index_for_catch];
                            il_gen.BeginCatchBlock(catch_type);
                        }
                        else
                        {
                            il_gen.BeginFinallyBlock();
                        }
                        break;

                    case 69: // ETRY_END
                        // The try block is popped and the innermost exception block is closed.
                        all_try_blocks.Pop();
                        il_gen.EndExceptionBlock();
                        break;
                    case 8: // DT_ILTEST
                        // Prints a fixed test string with Console.WriteLine(string).
                        il_gen.Emit(OpCodes.Ldstr, "Just testing");
                        Type[] writeline_args = { typeof(string) };
                        il_gen.Emit(OpCodes.Call, typeof(System.Console).GetMethod("WriteLine", writeline_args));
                        break;

                    case 73: // ILLDFLD_TO_STACK & ILSTFLD_FROM_STACK
                        // The first byte selects field load, store or address load; then come the
                        // declaring type id and the member name.
                        int ill_rw = file_data[n];
                        n++;
                        int ill_type = utils.bytes_to_int32(file_data, ref n);
                        Type f_type = (Type)all_types[ill_type];
                        str = utils.bytes_to_string(file_data, ref n);
                        FieldInfo ft = f_type.GetField(str);
                        // A name that is not a public field is treated as a property, with get_
                        // and set_ accessors called through callvirt.
                        switch (ill_rw)
                        {
                            case (int)MsilFieldAccess.LDFLD:
                                if (ft == null)
                                {
                                    il_gen.Emit(OpCodes.Callvirt, f_type.GetMethod("get_" + str));
                                }
                                else
                                {
                                    il_gen.Emit(OpCodes.Ldfld, f_type.GetField(str));
                                }
                                break;
                            case (int)MsilFieldAccess.STFLD:
                                if (ft == null)
                                {
                                    il_gen.Emit(OpCodes.Callvirt, f_type.GetMethod("set_" + str));
                                }
                                else
                                {
                                    il_gen.Emit(OpCodes.Stfld, f_type.GetField(str));
                                }
                                break;
                            // Properties have no address, so this case reports a missing field
                            // through fatal_error.
                            case (int)MsilFieldAccess.LDFLDA:
                                if (ft == null)
                                {
                                    fatal_error("Illegal attempt to load address of property");
                                }
                                il_gen.Emit(OpCodes.Ldflda, f_type.GetField(str));
                                break;
                        }
                        break;

                    case 36: // DT_LITERALCONSTANTPOINTER
                        int const_type_id = utils.bytes_to_int32(file_data, ref n);
                        int const_pointer_id = utils.bytes_to_int32(file_data, ref n);
                        // The pointer type is found by name, the element type's full name plus
                        // "*", so System.Int32 gives "System.Int32*"; it is stored under the new
                        // id for later records.
                        all_types[const_pointer_id] = get_type(((Type)all_types[const_type_id]).FullName + "*");
                        break;

                    case 21: // DT_POINTERTARGET
                        int non_ptr_type_id = utils.bytes_to_int32(file_data, ref n);
                        int ptr_type_id = utils.bytes_to_int32(file_data, ref n);
                        // Same pointer construction as record 36, for a pointer target type.
                        all_types[ptr_type_id] = get_type(((Type)all_types[non_ptr_type_id]).FullName + "*");
                        break;

                    case 22: // DT_REFTARGET
                        int non_ref_type_id = utils.bytes_to_int32(file_data, ref n);
                        int ref_type_id = utils.bytes_to_int32(file_data, ref n);
                        // A by-reference type is found by name with "&" appended, for example
                        // "System.Int32&".
                        all_types[ref_type_id] = get_type(((Type)all_types[non_ref_type_id]).FullName + "&");
                        break;

                    case 61: // ECLASSREF
                        int class_type_id = utils.bytes_to_int32(file_data, ref n);
                        str = utils.bytes_to_string(file_data, ref n);
                        // The class is looked up by name through find_class and stored under the
                        // given type id.
                        Type this_class = find_class(str);
                        all_types[class_type_id] = this_class;
                        break;

                    // Double arg and double return fn calls.

                    case 23: // EMATHFN
                        // The method name on System.Math and a byte that chooses the arity follow.
                        str = utils.bytes_to_string(file_data, ref n);
                        int nargs = file_data[n];
                        n++;
                        Type maths_class = typeof(System.Math);
                        MethodInfo math_function;
                        // A nonzero byte chooses the overload with two double arguments and zero
                        // the one with a single double; a name that does not exist goes to error.
                        if (nargs != 0) math_function = maths_class.GetMethod(str, two_double_arguments);
                        else math_function = (maths_class.GetMethod(str, one_double_argument));
                        if (math_function == null) error("Math function " + str + " does not exist");
                        il_gen.Emit(OpCodes.Call, math_function);
                        break;

                    case 29: 	//EFIND_FUNCTION
                        // Get the name of the .NET function to be called and the .
                        MethodInfo mi = null;
                        // The method name comes first and the class name second; the argument
                        // types run to the end of the record.
                        str = utils.bytes_to_string(file_data, ref n);
                        String libname = utils.bytes_to_string(file_data, ref n);
                        Type[] lib_arg_types = get_arguments(end_of_record, n, file_data, false);
                        // Type.GetType searches the calling assembly and the core library unless
                        // the name is assembly-qualified; a class it cannot find ends in
                        // fatal_error.
                        Type lib_class = Type.GetType(libname);
                        if (lib_class == null)
                            fatal_error("Could not open class " + libname);
                        // The exact argument types choose the overload, and the call is static.
                        mi = lib_class.GetMethod(str, lib_arg_types);
                        if (mi == null)
                            fatal_error("System function " + libname + "::" + str + " does not exist");
                        il_gen.Emit(OpCodes.Call, mi);
                        break;

                    case 38:
                        // 	DT_PUSHSTRING:
                        int string_length = utils.bytes_to_int32(file_data, ref n);
                        // Use const_array to hold the id:
                        byte[] const_array = new byte[string_length];
                        // Bytes are copied only when there are any, because taking the address of
                        // element 0 of an empty array would throw.
                        if (string_length > 0) System.Array.Copy(file_data, n, const_array, 0, string_length);
                        if (string_length == 0)
                        {
                            str = "";
                        }
                        else
                        {
                            // The array is pinned and decoded through the sbyte* string
                            // constructor for the given length.
                            fixed (byte* p = &const_array[0])
                            {
                                str = new string((sbyte*)p, 0, string_length);
                            }
                        }
                        // ldstr pushes the literal, which is stored in the module's string heap.
                        il_gen.Emit(OpCodes.Ldstr, str);
                        break;

                    case 39: 	//ETOKENSCOPE
                        // Opens a lexical scope for local symbol information; it must be closed by
                        // EENDTOKENSCOPE in the same routine.
                        il_gen.BeginScope();
                        break;

                    case 40: 	//EENDTOKENSCOPE
                        // Closes the scope opened by the matching ETOKENSCOPE.
                        il_gen.EndScope();
                        break;

                    case 7:	// ELATEBIND
                        // Runs the entry sources deferred so far, each with this file's version
                        // passed through default_dbk_version and reset to 0 afterwards.
                        foreach (dbk_source k in deferred_dbs)
                        {
                            default_dbk_version = major_dbk_version;
                            pass2_dbk(k);
                            default_dbk_version = 0;
                        }
                        // A new list keeps the final loop from running these sources a second
                        // time.
                        deferred_dbs = new ArrayList();
                        break;
                    case 50: // EDEBUGINFO
                        int var_id = utils.bytes_to_int32(file_data, ref n);
                        // An id of -1 ends the routine's debug data; any other id appends that
                        // variable's data to the stream.
                        if (var_id == -1)
                        {
                            // A zero byte ends the blob; a stream holding only this byte is not
                            // long enough to be attached.
                            debuginfo_stream.WriteByte(0);
                            byte[] blob = debuginfo_stream.ToArray();
                            if (blob.Length > 4)	// 4 is just a guess as to how short it can be.
                            {
                                Type dbg_info_attr = typeof(Quabeto.Fortran.DebugInfoAttribute);
                                Type[] dbg_info_attr_arg = new Type[1];
                                object[] dbg_info_attr_val = new object[1];
                                dbg_info_attr_val[0] = blob;
                                dbg_info_attr_arg[0] = typeof(byte[]);
                                // The blob is attached as a DebugInfoAttribute built through its
                                // byte[] constructor.
                                ConstructorInfo dbg_info_attr_constructor = dbg_info_attr.GetConstructor(dbg_info_attr_arg);
                                CustomAttributeBuilder dbg_info_attr_cb = new
                                    CustomAttributeBuilder(dbg_info_attr_constructor, dbg_info_attr_val);
                                current_function.function_builder.SetCustomAttribute(dbg_info_attr_cb);
                            }
                            // A fresh stream is started for the next routine.
                            debuginfo_stream = new MemoryStream();
                        }
                        else debuginfo_to_stream(var_id, ref debuginfo_stream, ref n, file_data);
                        break;

                    case 51: // EVARDEBUGINFO
                        // Each variable gets its own stream, which goes onto that variable's field
                        // and not into the routine's blob.
                        MemoryStream debuginfo_stream1 = new MemoryStream();
                        int dbg_var_id = utils.bytes_to_int32(file_data, ref n);
                        // Id -1 is skipped; the data comes through ECOMMONDEBUGINFO instead.
                        if (dbg_var_id == -1) break;        // Otherwise, ignore, the common block will sort it out.
                        debuginfo_to_stream(dbg_var_id, ref debuginfo_stream1, ref n, file_data);
                        variable dblock = (variable)all_things[dbg_var_id];
                        // The stream is filled before this check, so its bytes are read even when
                        // the id resolves to nothing.
                        if (dblock == null) break;
                        attach_dbg_attribute((FieldBuilder)dblock.builder, debuginfo_stream1);
                        break;

                    case 52: // ECOMMONDEBUGINFO
                        // dms_type 3 stops before the checksum, leaving the data to variable-level
                        // records.
                        int dms_type = utils.bytes_to_int32(file_data, ref n);
                        String common_name = utils.bytes_to_string(file_data, ref n);
                        int num_vars = utils.bytes_to_int32(file_data, ref n);
                        if (dms_type == 3) break;  // Again, should be dealt with at variable level.
                        int crc = utils.bytes_to_int32(file_data, ref n);
                        // The name is wrapped in slashes to find the block, and an unknown name
                        // goes to error.
                        common_block dcb = (common_block)all_common_blocks["/" + common_name + "/"];
                        if (dcb == null)
                        {
                            error("Unexpected debug common name - " + common_name);
                            break;
                        }
                        common_block_representation cbr = null;
                        // A block may have several layouts, told apart by the pair of checksum and
                        // variable count; an existing match is reused.
                        if (dcb.debug_representations == null) dcb.debug_representations = new ArrayList();
                        else
                        {
                            foreach (common_block_representation fc in dcb.debug_representations)
                                if (fc.crc == crc && fc.num_vars == num_vars)
                                {
                                    cbr = fc;
                                    break;
                                }
                        }
                        if (cbr == null)
                        {
                            // New layouts read an allocation size and then that many bytes of
                            // layout data.
                            int galloc = utils.bytes_to_int32(file_data, ref n);
                            cbr = new common_block_representation();
                            cbr.crc = crc;
                            cbr.num_vars = num_vars;
                            // The layout's index is its position in the list: 0 for the first, 1
                            // for the next, and so on.
                            cbr.index = dcb.debug_representations.Count;
                            byte[] galloc_array = new byte[galloc];
                            System.Array.Copy(file_data, n, galloc_array, 0, galloc);
                            dcb.debug_representations.Add(cbr);

                            // The first layout attaches its data to the block's own field. Later
                            // layouts each get a new public static int field named "/name/index",
                            // such as "/blk/1", which carries the data.
                            if (cbr.index > 0)
                            {                   // new representation is dynamically allocated.
                                variable common_alloc = new variable();
                                common_alloc.type = typeof(int);
                                common_alloc.name = "/" + common_name + "/" + cbr.index;
                                common_alloc.v_mode = 2;
                                common_alloc.builder = global_type.DefineField(common_alloc.name,
                                                       common_alloc.type,
                                                       FieldAttributes.Public | FieldAttributes.Static);
                                attach_dbg_attribute((FieldBuilder)common_alloc.builder, galloc_array);
                            }
                            else
                            {			// static, put galloc_array on original pointer.
                                attach_dbg_attribute((FieldBuilder)dcb.builder, galloc_array);
                            }
                        }
                        // Every ECOMMONDEBUGINFO record that gets past the dms_type check appends
                        // the block name, 24, the layout index, the variable count and 0 to the
                        // routine's debug stream, whether the layout was new or reused.
                        string_to_stream(common_name, debuginfo_stream);
                        int_to_stream(24, debuginfo_stream);
                        int_to_stream(cbr.index, debuginfo_stream);
                        int_to_stream(cbr.num_vars, debuginfo_stream);
                        int_to_stream(0, debuginfo_stream);
                        break;

                    default:
                        // Unknown record types are reported through error, and the loop goes on at
                        // the next record.
                        error("Invalid DBK record type - " + rec_type);
                        break;
                }
            }
            // Entry sources deferred after the last ELATEBIND, or with no ELATEBIND at all, run
            // here with this file's version.
            foreach (dbk_source k in deferred_dbs)
            {
                default_dbk_version = major_dbk_version;
                pass2_dbk(k);
                default_dbk_version = 0;
            }
        }
    }
}
