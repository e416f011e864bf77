/*
 * Generates, with Reflection.Emit, a public static wrapper method on Linker.global_type so that
 * .NET callers can call a compiled routine that takes each of its arguments by address. The
 * emitted body copies strings into stack buffers, takes addresses of scalars and pins arrays. It
 * pushes arguments in the routine's order: hidden result arguments, one address per argument, then
 * every string length, then every array extent. After the call it turns a string or array result
 * back into .NET objects, writes by-reference arguments back to the caller and unpins arrays in a
 * finally block. load_base_address and array_of serve the array cases.
 */
using System;

namespace Quabeto {
    public class stub_builder {

        /// <summary>
        /// arginfo maps each parameter position of fn.argument_types, hidden leading ones included,
        /// to an argument_description. arg_inout holds one code per visible argument: '&amp;', '*'
        /// or 'o' make it by reference, and 'o' also marks it Out. arg_inout therefore needs at
        /// least nargs characters, or the indexing and the Substring at the end throw.
        /// </summary>
        public static System.Reflection.Emit.MethodBuilder build(salf_function fn,
                                                                    string interface_name, System.Collections.Hashtable arginfo,
                                                                    string arg_inout) {
            // nargs counts only visible arguments; the loops index arginfo and fn.argument_types
            // at i + array_base to step over hidden leading parameters.
            int nargs = Linker.no_actual_arguments(fn.argument_signature);
            int i;
            bool returning_string = false;
            System.Type gchandle = System.Type.GetType("System.Runtime.InteropServices.GCHandle");
            System.Type gchandletype = System.Type.GetType("System.Runtime.InteropServices.GCHandleType");
            System.Type[] arg_types = new System.Type[nargs];
            System.Type[] basic_types = new System.Type[nargs];
            System.Reflection.Emit.LocalBuilder[] localChar = new System.Reflection.Emit.LocalBuilder[nargs];
            System.Reflection.Emit.LocalBuilder[] localCharLen = new System.Reflection.Emit.LocalBuilder[nargs];
            System.Reflection.Emit.LocalBuilder[] localFixed = new System.Reflection.Emit.LocalBuilder[nargs];
            System.Reflection.Emit.LocalBuilder[] localCopy = new System.Reflection.Emit.LocalBuilder[nargs];
            System.Reflection.Emit.LocalBuilder localResultLength = null;
            System.Reflection.Emit.LocalBuilder localResultArray = null;
            int langlib_c_string_size = 0;
            int array_base = 0;
            System.Type returntype = fn.function.ReturnType;
            // A CHARACTER result becomes a string unless assembly_interface_return_size is -2,
            // which keeps the Character type. The routine then takes two hidden leading arguments,
            // the result buffer and its size, which are pushed before the visible ones, so visible
            // arguments start at position 2.
            if (returntype == typeof(Quabeto.Fortran.Character) && Linker.assembly_interface_return_size != -2) {
                returntype = typeof(string);
                returning_string = true;
                array_base = 2;
            }
            // An array result takes one hidden leading argument, a descriptor buffer, and is
            // exposed as a .NET array of the same rank.
            if (Linker.assembly_interface_return_rank > 0) {
                array_base = 1;
                returntype = array_of(returntype, Linker.assembly_interface_return_rank);
            }
            if ( (returntype == typeof(Quabeto.Fortran.Logical1)) ||
                 (returntype == typeof(Quabeto.Fortran.Logical2)) ||
                 (returntype == typeof(Quabeto.Fortran.Logical3)) ||
                 (returntype == typeof(Quabeto.Fortran.Logical4)) )
                returntype = typeof(bool);

            for (i = 0; i < nargs; ++i) {
                argument_description d = (argument_description)arginfo[i + array_base] ;
                System.Type t = fn.argument_types[i + array_base];
                // Pointer and by-reference parameters are reduced to their element type; how the
                // wrapper passes the value is decided below by rank and arg_inout, not by this
                // type.
                if (t.IsByRef || t.IsPointer) {
                    t = t.GetElementType();
                }
                d.is_character = (t == typeof(Quabeto.Fortran.Character));
                if ( (t == typeof(Quabeto.Fortran.Logical1)) ||
                     (t == typeof(Quabeto.Fortran.Logical2)) ||
                     (t == typeof(Quabeto.Fortran.Logical3)) ||
                     (t == typeof(Quabeto.Fortran.Logical4)) )
                    t = typeof(bool);

                    if (d.is_character)
                    t = typeof(string);
                // basic_types keeps the scalar type before any array or reference wrapping, and
                // later picks the ldind and stind opcodes. The later loops fetch the same arginfo
                // entries again and branch on is_character, by_reference and copied_reference.
                basic_types[i] = t;
                if (d.rank > 0) {
                    if (d.is_character)
                        Linker.fatal_error("Arrays of CHARACTER data not (yet) supported as arguments to ASSEMBLY_INTERFACE routines");
                    t = array_of(t, d.rank);
                }
                else {
                    if ((arg_inout[i] == '&') || (arg_inout[i] == '*') || (arg_inout[i] == 'o')) {
                        d.by_reference = true;
                        // Only int, float, double, bool, long and reference types, string
                        // included, go through a local copy that is loaded before the call and
                        // written back after it. Other by-reference value types pass the caller's
                        // reference straight through.
                        if ( (t == typeof(int)) || (t == typeof(float)) || (t == typeof(double)) ||
                             (t == typeof(bool)) || (t == typeof(long)) || !t.IsValueType )
                            d.copied_reference = true;

                        // The reference type is found by name, e.g. System.Int32 becomes
                        // System.Int32&.
                        t = Linker.get_type(t.ToString() + "&");
                    }
                }
                arg_types[i] = t;
            }
            System.Reflection.Emit.MethodBuilder mb = Linker.global_type.DefineMethod(interface_name,
                                                            System.Reflection.MethodAttributes.Public | System.Reflection.MethodAttributes.Static,
                                                            returntype, arg_types);
            for (i = 0; i < nargs; ++i)
            {
                switch (arg_inout[i]) {
                    case 'o':
                        // DefineParameter counts from 1 because position 0 stands for the return
                        // value.
                        mb.DefineParameter(i + 1, System.Reflection.ParameterAttributes.Out, null);
                        break;
                }
            }

            Linker.attach_string_attribute(mb, typeof(Quabeto.Fortran.QuabetoInterfaceMethodAttribute), fn.name);
            System.Reflection.Emit.ILGenerator ilg = mb.GetILGenerator();
            if (Linker.assembly_interface_return_rank > 0) {
                localResultLength = ilg.DeclareLocal(System.Type.GetType("System.IntPtr"));
                localResultArray = ilg.DeclareLocal(returntype);
                // Rank 2 reserves (5*2+1)*4 = 44 bytes. After the call, the word at byte 0 is read
                // as the address of the result data, and for dimension j the word at byte
                // (5*(j-1)+4)*4 is read as its extent: 16 for j = 1, 36 for j = 2.
                langlib_c_string_size = (5 * Linker.assembly_interface_return_rank + 1) * 4;
                ilg.Emit(System.Reflection.Emit.OpCodes.Ldc_I4, langlib_c_string_size);
                ilg.Emit(System.Reflection.Emit.OpCodes.Localloc);
                ilg.Emit(System.Reflection.Emit.OpCodes.Stloc, localResultLength);
            }
            if (returning_string) {
                localResultLength = ilg.DeclareLocal(System.Type.GetType("System.IntPtr"));
                // A size of zero or less reserves 1000 bytes.
                if (Linker.assembly_interface_return_size > 0)
                    langlib_c_string_size = Linker.assembly_interface_return_size;
                else langlib_c_string_size = 1000;
                ilg.Emit(System.Reflection.Emit.OpCodes.Ldc_I4, langlib_c_string_size);
                ilg.Emit(System.Reflection.Emit.OpCodes.Localloc);
                // Dup keeps the buffer address on the stack for initblk, which fills every byte of
                // the buffer with 32, a blank.
                ilg.Emit(System.Reflection.Emit.OpCodes.Dup);
                ilg.Emit(System.Reflection.Emit.OpCodes.Stloc, localResultLength);
                ilg.Emit(System.Reflection.Emit.OpCodes.Ldc_I4, 32);
                ilg.Emit(System.Reflection.Emit.OpCodes.Ldc_I4, langlib_c_string_size);
                ilg.Emit(System.Reflection.Emit.OpCodes.Initblk);
            }

            // Locals, stack buffers and pins are all set up before the try block starts; localloc
            // memory lasts until the stub returns and needs no freeing.
            for (i = 0; i < nargs; ++i) {
                argument_description d = (argument_description)arginfo[i + array_base];
                if (d.copied_reference) {
                    // The routine gets the address of this copy instead of the caller's reference;
                    // a bool is read as a single unsigned byte.
                    localCopy[i] = ilg.DeclareLocal(basic_types[i]);

                    ilg.Emit(System.Reflection.Emit.OpCodes.Ldarg, (short)i);
                    if (basic_types[i] == typeof(int))
                        ilg.Emit(System.Reflection.Emit.OpCodes.Ldind_I4);
                    if (basic_types[i] == typeof(bool))
                        ilg.Emit(System.Reflection.Emit.OpCodes.Ldind_U1);
                    if (basic_types[i] == typeof(long))
                        ilg.Emit(System.Reflection.Emit.OpCodes.Ldind_I8);
                    if (basic_types[i] == typeof(float))
                        ilg.Emit(System.Reflection.Emit.OpCodes.Ldind_R4);
                    if (basic_types[i] == typeof(double))
                        ilg.Emit(System.Reflection.Emit.OpCodes.Ldind_R8);
                    if (!basic_types[i].IsValueType)
                        ilg.Emit(System.Reflection.Emit.OpCodes.Ldind_Ref);

                    ilg.Emit(System.Reflection.Emit.OpCodes.Stloc, localCopy[i]);
				}
                // Arrays are pinned so that the raw addresses pushed below stay valid while the
                // routine runs; each handle is freed in the finally block.
                if (d.rank > 0) {
                    System.Type[] argtypes = new System.Type[] {typeof(Object), gchandletype} ;
					System.Type gch = typeof(System.Runtime.InteropServices.GCHandle);
                    localFixed[i] = ilg.DeclareLocal(gch);
                    ilg.Emit(System.Reflection.Emit.OpCodes.Ldarg, (short)i);
                    int pin = (int) System.Runtime.InteropServices.GCHandleType.Pinned;
                    ilg.Emit(System.Reflection.Emit.OpCodes.Ldc_I4, pin);
                    ilg.Emit(System.Reflection.Emit.OpCodes.Call, gch.GetMethod("Alloc", argtypes));
                    ilg.Emit(System.Reflection.Emit.OpCodes.Stloc, localFixed[i]);
                }
                if (d.is_character) {
                    localChar[i] = ilg.DeclareLocal(System.Type.GetType("System.Byte*"));
                    localCharLen[i] = ilg.DeclareLocal(System.Type.GetType("System.Int32"));
                    // A declared length fixes the buffer size. Otherwise the size is the string's
                    // current Length, so a null string throws NullReferenceException here.
                    if (d.character_length > 0)
                        ilg.Emit(System.Reflection.Emit.OpCodes.Ldc_I4, d.character_length);
                    else {
                        ilg.Emit(System.Reflection.Emit.OpCodes.Ldarg, (short)i);
                        if (d.by_reference)
                            ilg.Emit(System.Reflection.Emit.OpCodes.Ldind_Ref);
                        ilg.Emit(System.Reflection.Emit.OpCodes.Callvirt,
                                 typeof(System.String).GetMethod("get_Length"));
                    }
                    ilg.Emit(System.Reflection.Emit.OpCodes.Stloc, localCharLen[i]);
                    ilg.Emit(System.Reflection.Emit.OpCodes.Ldloc, localCharLen[i]);
                    ilg.Emit(System.Reflection.Emit.OpCodes.Localloc);
                    ilg.Emit(System.Reflection.Emit.OpCodes.Stloc, localChar[i]);
                }
            }

            // Inside the try the hidden result arguments go first: the descriptor address for an
            // array result, or the buffer address and then its size for a string result.
            ilg.BeginExceptionBlock();
            if (Linker.assembly_interface_return_rank > 0) {
                ilg.Emit(System.Reflection.Emit.OpCodes.Ldloc, localResultLength);
            }
            if (returning_string) {
                ilg.Emit(System.Reflection.Emit.OpCodes.Ldloc, localResultLength);
                ilg.Emit(System.Reflection.Emit.OpCodes.Ldc_I4, langlib_c_string_size);
            }

            for (i = 0; i < nargs; ++i) {
                argument_description d = (argument_description)arginfo[i + array_base];
                if (d.is_character) {
                    ilg.Emit(System.Reflection.Emit.OpCodes.Ldarg, (short)i);
                    if (d.by_reference)
                        ilg.Emit(System.Reflection.Emit.OpCodes.Ldind_Ref);
                    ilg.Emit(System.Reflection.Emit.OpCodes.Ldloc, localChar[i]);
                    ilg.Emit(System.Reflection.Emit.OpCodes.Ldloc, localCharLen[i]);
				    // StringToCharacter gets the string, the buffer and its length, and the buffer
				    // address is then passed as the argument.
				    ilg.Emit(System.Reflection.Emit.OpCodes.Call, Linker.get_library_function("StringToCharacter"));
                    ilg.Emit(System.Reflection.Emit.OpCodes.Ldloc, localChar[i]);
                }
                else if(d.copied_reference) {
					ilg.Emit(System.Reflection.Emit.OpCodes.Ldloca, localCopy[i]);
				}
                else if (d.by_reference) {
                    ilg.Emit(System.Reflection.Emit.OpCodes.Ldarg, (short)i);
                }
                else if (d.rank == 1) {
                    // A one-dimensional array is passed as the address of element 0, typed by the
                    // routine's own element type.
                    ilg.Emit(System.Reflection.Emit.OpCodes.Ldarg, (short)i);
                    ilg.Emit(System.Reflection.Emit.OpCodes.Ldc_I4, 0);
                    ilg.Emit(System.Reflection.Emit.OpCodes.Ldelema, fn.argument_types[i + array_base].GetElementType());
                }
                else if (d.rank > 1) {
                    ilg.Emit(System.Reflection.Emit.OpCodes.Ldarg, (short)i);
                    load_base_address(d.rank, arg_types[i], ilg);

                }
                else {
                    // A by-value scalar is still passed by address, the address of the wrapper's
                    // own parameter, so changes the routine makes to it never reach the caller.
                    ilg.Emit(System.Reflection.Emit.OpCodes.Ldarga, (short)i);
                }
            }
            // All string lengths follow in argument order; e.g. (string a, int b, string c) pushes
            // buf_a, &b, buf_c, len_a, len_c.
            for (i = 0; i < nargs; ++i) {
                argument_description d = (argument_description)arginfo[i + array_base];
                if (d.is_character) {
                    ilg.Emit(System.Reflection.Emit.OpCodes.Ldloc, localCharLen[i]);
                }
            }
            // Array extents come last. Rank 1 gives Length, and higher ranks push GetLength from
            // the last .NET dimension down to the first, so int[3,4] pushes 4 then 3.
            for (i = 0; i < nargs; ++i) {
                argument_description d = (argument_description)arginfo[i + array_base];
                if (d.rank == 1) {
                    ilg.Emit(System.Reflection.Emit.OpCodes.Ldarg, (short)i);
                    ilg.Emit(System.Reflection.Emit.OpCodes.Callvirt,
                             arg_types[i].GetMethod("get_Length"));
                } else if (d.rank > 1) {
                    int j;
                    for (j = d.rank; j != 0; --j) {
                        ilg.Emit(System.Reflection.Emit.OpCodes.Ldarg, (short)i);
                        ilg.Emit(System.Reflection.Emit.OpCodes.Ldc_I4, j - 1);
                        ilg.Emit(System.Reflection.Emit.OpCodes.Callvirt,
                             arg_types[i].GetMethod("GetLength"));
                    }

              }
          }
            ilg.Emit(System.Reflection.Emit.OpCodes.Call, fn.function);
            if (returning_string) {
                // The routine's own return value is dropped, and the string is built from the
                // stub's buffer and its full size.
                ilg.Emit(System.Reflection.Emit.OpCodes.Pop);
                ilg.Emit(System.Reflection.Emit.OpCodes.Ldloc, localResultLength);
                ilg.Emit(System.Reflection.Emit.OpCodes.Ldc_I4, langlib_c_string_size);
                ilg.Emit(System.Reflection.Emit.OpCodes.Call, Linker.get_library_function("CharacterToString"));

            } else if ((returntype == typeof(Quabeto.Fortran.Character)) && Linker.assembly_interface_return_size != -2) {  // possible bad clash of character function types here
                // This case takes the text from the static non-public fields CharRetVal and
                // CharRetLen of Linker.ftn95lib_type.
                ilg.Emit(System.Reflection.Emit.OpCodes.Pop);
                ilg.Emit(System.Reflection.Emit.OpCodes.Ldsfld, Linker.ftn95lib_type.GetField("CharRetVal", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static));
                ilg.Emit(System.Reflection.Emit.OpCodes.Ldsfld, Linker.ftn95lib_type.GetField("CharRetLen", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static));
                ilg.Emit(System.Reflection.Emit.OpCodes.Call, Linker.get_library_function("CharacterToString"));
            } else if (Linker.assembly_interface_return_rank > 0) {
                int j = Linker.assembly_interface_return_rank;
                ilg.Emit(System.Reflection.Emit.OpCodes.Pop);
                // Extents are pushed from dimension rank down to 1, so the .NET array gets them
                // reversed. Rank 2 loads the words at bytes 36 and then 16 and builds new T[e2,
                // e1], matching the reversed extents passed for array arguments.
                for (; j > 0; --j) {
                    ilg.Emit(System.Reflection.Emit.OpCodes.Ldloc, localResultLength);
                    ilg.Emit(System.Reflection.Emit.OpCodes.Ldc_I4, ((5 * (j - 1) + 4) * 4));
                    ilg.Emit(System.Reflection.Emit.OpCodes.Add);
                    ilg.Emit(System.Reflection.Emit.OpCodes.Ldind_I4);
                }
                // Rank 1 uses newarr for a vector; higher ranks call the array type's constructor
                // that takes one int per dimension.
                if (Linker.assembly_interface_return_rank == 1) {
                    ilg.Emit(System.Reflection.Emit.OpCodes.Newarr,  returntype.GetElementType());
                } else {
                    System.Type[] intlist = new System.Type[Linker.assembly_interface_return_rank];
                    for (j = 0; j < Linker.assembly_interface_return_rank; ++j)
                        intlist[j] = typeof(System.Int32);
                    ilg.Emit(System.Reflection.Emit.OpCodes.Newobj,  returntype.GetConstructor(intlist));
                }
                ilg.Emit(System.Reflection.Emit.OpCodes.Dup);
                ilg.Emit(System.Reflection.Emit.OpCodes.Stloc, localResultArray);
                // cpblk copies from the address in the descriptor's first word into element
                // [0,...,0]. The byte count is the total Length times Marshal.SizeOf of the
                // routine's declared return type, e.g. 12 elements of 4 bytes copy 48 bytes.
                load_base_address(Linker.assembly_interface_return_rank, returntype, ilg);
                ilg.Emit(System.Reflection.Emit.OpCodes.Ldloc, localResultLength);
                ilg.Emit(System.Reflection.Emit.OpCodes.Ldind_I4);
                ilg.Emit(System.Reflection.Emit.OpCodes.Ldloc, localResultArray);
                ilg.Emit(System.Reflection.Emit.OpCodes.Callvirt,  returntype.GetMethod("get_Length"));
                ilg.Emit(System.Reflection.Emit.OpCodes.Ldc_I4, System.Runtime.InteropServices.Marshal.SizeOf(fn.function.ReturnType));
                ilg.Emit(System.Reflection.Emit.OpCodes.Mul);
                ilg.Emit(System.Reflection.Emit.OpCodes.Cpblk);
                // The same data address goes to PseudoStackFree only after the copy, because the
                // copy reads from it.
                ilg.Emit(System.Reflection.Emit.OpCodes.Ldloc, localResultLength);
                ilg.Emit(System.Reflection.Emit.OpCodes.Ldind_I4);
                ilg.Emit(System.Reflection.Emit.OpCodes.Call, Linker.get_library_function("PseudoStackFree"));
                ilg.Emit(System.Reflection.Emit.OpCodes.Ldloc, localResultArray);
            }
            // Write-backs happen inside the try and after the call, so if the routine throws, the
            // caller's references keep their old values.
            for (i = 0; i < nargs; ++i)
            {
                argument_description d = (argument_description)arginfo[i + array_base];
                if(d.copied_reference)
                {
                    ilg.Emit(System.Reflection.Emit.OpCodes.Ldarg, (short)i);
                    ilg.Emit(System.Reflection.Emit.OpCodes.Ldloc, localCopy[i]);
                    // A bool is stored as one byte, matching the one-byte load before the call.
                    if (basic_types[i] == typeof(int))
                        ilg.Emit(System.Reflection.Emit.OpCodes.Stind_I4);
                    if (basic_types[i] == typeof(bool))
                        ilg.Emit(System.Reflection.Emit.OpCodes.Stind_I1);
                    if (basic_types[i] == typeof(long))
                        ilg.Emit(System.Reflection.Emit.OpCodes.Stind_I8);
                    if (basic_types[i] == typeof(float))
                        ilg.Emit(System.Reflection.Emit.OpCodes.Stind_R4);
                    if (basic_types[i] == typeof(double))
                        ilg.Emit(System.Reflection.Emit.OpCodes.Stind_R8);
                    if (!basic_types[i].IsValueType)
                        ilg.Emit(System.Reflection.Emit.OpCodes.Stind_Ref);
                }
                // A by-reference string is also a copied_reference, so the store above first puts
                // back the unchanged string; this store then overwrites it with the text converted
                // from the buffer.
                if (d.is_character && d.by_reference) {
                    ilg.Emit(System.Reflection.Emit.OpCodes.Ldarg, (short)i);
                    ilg.Emit(System.Reflection.Emit.OpCodes.Ldloc, localChar[i]);
                    ilg.Emit(System.Reflection.Emit.OpCodes.Ldloc, localCharLen[i]);
                    ilg.Emit(System.Reflection.Emit.OpCodes.Call, Linker.get_library_function("CharacterToString"));
                    ilg.Emit(System.Reflection.Emit.OpCodes.Stind_Ref);
                }
            }
            // The result goes to a local because leaving a protected block empties the evaluation
            // stack; it is loaded again after the block ends.
            System.Reflection.Emit.LocalBuilder localResult = (returntype == typeof(void)) ? null : ilg.DeclareLocal(returntype);
            if (localResult != null)
                ilg.Emit(System.Reflection.Emit.OpCodes.Stloc, localResult);
            ilg.BeginFinallyBlock();
            // Runs whether or not the routine throws, freeing each pin taken before the call.
            for (i = 0; i < nargs; ++i) {
                argument_description d = (argument_description)arginfo[i + array_base];
                if (d.rank > 0) {
                    ilg.Emit(System.Reflection.Emit.OpCodes.Ldloca, localFixed[i]);
                    ilg.Emit(System.Reflection.Emit.OpCodes.Callvirt, gchandle.GetMethod("Free"));
                }
            }
            ilg.EndExceptionBlock();
            if (localResult != null)
                ilg.Emit(System.Reflection.Emit.OpCodes.Ldloc, localResult);
            ilg.Emit(System.Reflection.Emit.OpCodes.Ret);
            // Records the first nargs in/out codes on the generated method.
            Linker.attach_string_attribute(mb, typeof(Quabeto.Fortran.QuabetoArgumentInOutAttribute), arg_inout.Substring(0, nargs));
            return mb;
        }

        /// <summary>
        /// Expects the array reference already on the stack and leaves a managed pointer to element
        /// [0,...,0]; rank 3 pushes three zeros and calls the array type's Address accessor.
        /// </summary>
        public static void load_base_address(int rank, System.Type typ, System.Reflection.Emit.ILGenerator ilg) {
            int i;
            for (i = rank; i != 0; --i) {
                ilg.Emit(System.Reflection.Emit.OpCodes.Ldc_I4, 0);
            }
            ilg.Emit(System.Reflection.Emit.OpCodes.Callvirt, typ.GetMethod("Address"));
        }

        /// <summary>
        /// Builds the type name with rank-1 commas and resolves it through Linker.get_type, e.g.
        /// System.Double and 2 give System.Double[,]; any rank below 2 gives a one-dimensional T[].
        /// </summary>
        public static System.Type array_of(System.Type t, int rank) {
            string s;
            s = t.ToString() + "[";
            for (; rank > 1; --rank) s = s + ",";
            s = s + "]";
            return Linker.get_type(s);
        }


    }
}
