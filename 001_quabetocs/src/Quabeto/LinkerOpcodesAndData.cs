/*
 * Supplies the Linker's static CIL opcode table and the plain data records it works with while
 * building types. setup_opcodes allocates op_info and fills it with opcode_info entries, indexed
 * either by OpCode.Value or by ms_op_ constants declared elsewhere in Linker. The nested classes
 * hold source files, equivalence blocks, variables, common blocks, address fixups and partially
 * built types as public fields, with no behaviour beyond two ToString overrides. hashable_array is
 * a separate helper that gives an ordered list of objects value equality and a matching hash code,
 * so a sequence of objects can act as a key in a hash-based collection.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;
using System.Diagnostics;
using System.Collections;


namespace Quabeto {
	/// <summary>
	/// Ordered list of objects compared by content: two instances are equal when they hold the same
	/// number of elements and each pair at the same position is Equal. The hash depends on the
	/// contents, so nothing should be added once an instance is in use as a key, or lookups will
	/// probe the wrong bucket.
	/// </summary>
	sealed class hashable_array {
		/// <summary>
		/// Element count kept next to things; both add methods update the two together, so size
		/// equals things.Count as long as things is changed only through them.
		/// </summary>
		int size;
		ArrayList things;
		public hashable_array() {
			size = 0;
			things = new ArrayList();
		}

		/// <summary>
		/// Appends one element; a null is accepted here, but Equals and GetHashCode call methods on
		/// every element and would then throw NullReferenceException.
		/// </summary>
		internal void add_object (object obj) {
			things.Add (obj);
			size++;
		}	

		/// <summary>
		/// Appends each element of a in order, so adding [x, y] gives the same contents as
		/// add_object(x) then add_object(y). An empty array adds nothing; a null array throws at
		/// a.Length before anything is added.
		/// </summary>
		internal void add_object_array (object [] a) {
			for (int i = 0; i < a.Length; i++) {
				things.Add (a[i]);
				size++;
			}
		}

		/// <summary>
		/// Anything that is not a hashable_array, null included, is unequal because the is test
		/// fails. Otherwise the sizes are compared first and then the elements from the last index
		/// down to index 0, returning false at the first pair that differs.
		/// </summary>
		public override bool Equals(object x) {
			if (!(x is hashable_array)) {
				return false;
			}
			hashable_array other = (hashable_array) x;

			// Counts down from size; when the sizes match, every index used below is in range for
			// both lists.
			int i = size;
			if (i != other.size) {
				return false;
			} else {
				for (; i > 0; ){
					--i;
					// Equals is called on this instance's element with the other's as argument, so
					// a null element here throws, while a null on the other side is handled by the
					// element type's Equals.
					if (! ((things[i].Equals(other.things[i])))) {
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Sums each element's hash multiplied by its index, so the result depends on order.
		/// Example: elements hashing to 7, 4 and 9 give 0*7 + 1*4 + 2*9 = 22. An empty list hashes
		/// to 0.
		/// </summary>
		public override int GetHashCode() {
			int hash = 0;
			for (int i = size; i > 0; ) {	
				--i;
				// The element at index 0 is multiplied by zero and never affects the hash, so
				// lists that differ only in their first element collide; Equals still tells them
				// apart.
				hash += i * (things[i].GetHashCode());
			}
			return hash;
		}

	}


	public sealed partial class Linker {
		/// <summary>
		/// Builds the static op_info table that maps an instruction's index to an opcode_info
		/// holding the System.Reflection.Emit OpCode and two integers. Calling it again replaces
		/// the table with a newly filled array.
		/// </summary>
		static void setup_opcodes() {

			// Slots that no line below assigns stay null, so looking up an unlisted instruction
			// yields null rather than an entry.
			op_info = new opcode_info [N_OPCODES];

			// For many entries the two integers match the number of stack items the instruction
			// takes and leaves: Ldarg_0 gets 0 and 1, Pop 1 and 0, Dup 1 and 2, Add 2 and 1, Stfld
			// 2 and 0. Instructions whose stack effect depends on their operand, such as Call,
			// Newobj and Ret, are entered with 0 and 0.
			op_info [OpCodes.Nop.Value] = new opcode_info (OpCodes.Nop, 0, 0);
			op_info [OpCodes.Break.Value] = new opcode_info (OpCodes.Break, 0, 0);
			op_info [OpCodes.Ldarg_0.Value] = new opcode_info (OpCodes.Ldarg_0, 0, 1);
			op_info [OpCodes.Ldarg_1.Value] = new opcode_info (OpCodes.Ldarg_1, 0, 1);
			op_info [OpCodes.Ldarg_2.Value] = new opcode_info (OpCodes.Ldarg_2, 0, 1);
			op_info [OpCodes.Ldarg_3.Value] = new opcode_info (OpCodes.Ldarg_3, 0, 1);
			op_info [OpCodes.Ldloc_0.Value] = new opcode_info (OpCodes.Ldloc_0, 0, 1);
			op_info [OpCodes.Ldloc_1.Value] = new opcode_info (OpCodes.Ldloc_1, 0, 1);
			op_info [OpCodes.Ldloc_2.Value] = new opcode_info (OpCodes.Ldloc_2, 0, 1);
			op_info [OpCodes.Ldloc_3.Value] = new opcode_info (OpCodes.Ldloc_3, 0, 1);
			op_info [OpCodes.Stloc_0.Value] = new opcode_info (OpCodes.Stloc_0, 1, 0);
			op_info [OpCodes.Stloc_1.Value] = new opcode_info (OpCodes.Stloc_1, 1, 0);
			op_info [OpCodes.Stloc_2.Value] = new opcode_info (OpCodes.Stloc_2, 1, 0);
			op_info [OpCodes.Stloc_3.Value] = new opcode_info (OpCodes.Stloc_3, 1, 0);
			op_info [OpCodes.Ldarg_S.Value] = new opcode_info (OpCodes.Ldarg_S, 0, 1);
			op_info [OpCodes.Ldarga_S.Value] = new opcode_info (OpCodes.Ldarga_S, 0, 1);
			op_info [OpCodes.Starg_S.Value] = new opcode_info (OpCodes.Starg_S, 1, 0);
			op_info [OpCodes.Ldloc_S.Value] = new opcode_info (OpCodes.Ldloc_S, 0, 1);
			op_info [OpCodes.Ldloca_S.Value] = new opcode_info (OpCodes.Ldloca_S, 0, 1);
			op_info [OpCodes.Stloc_S.Value] = new opcode_info (OpCodes.Stloc_S, 1, 0);
			op_info [OpCodes.Ldnull.Value] = new opcode_info (OpCodes.Ldnull, 0, 1);
			op_info [OpCodes.Ldc_I4_M1.Value] = new opcode_info (OpCodes.Ldc_I4_M1, 0, 1);
			op_info [OpCodes.Ldc_I4_0.Value] = new opcode_info (OpCodes.Ldc_I4_0, 0, 1);
			op_info [OpCodes.Ldc_I4_1.Value] = new opcode_info (OpCodes.Ldc_I4_1, 0, 1);
			op_info [OpCodes.Ldc_I4_2.Value] = new opcode_info (OpCodes.Ldc_I4_2, 0, 1);
			op_info [OpCodes.Ldc_I4_3.Value] = new opcode_info (OpCodes.Ldc_I4_3, 0, 1);
			op_info [OpCodes.Ldc_I4_4.Value] = new opcode_info (OpCodes.Ldc_I4_4, 0, 1);
			op_info [OpCodes.Ldc_I4_5.Value] = new opcode_info (OpCodes.Ldc_I4_5, 0, 1);
			op_info [OpCodes.Ldc_I4_6.Value] = new opcode_info (OpCodes.Ldc_I4_6, 0, 1);
			op_info [OpCodes.Ldc_I4_7.Value] = new opcode_info (OpCodes.Ldc_I4_7, 0, 1);
			op_info [OpCodes.Ldc_I4_8.Value] = new opcode_info (OpCodes.Ldc_I4_8, 0, 1);
			op_info [OpCodes.Ldc_I4_S.Value] = new opcode_info (OpCodes.Ldc_I4_S, 0, 1);
			op_info [OpCodes.Ldc_I4.Value] = new opcode_info (OpCodes.Ldc_I4, 0, 1);
			op_info [OpCodes.Ldc_I8.Value] = new opcode_info (OpCodes.Ldc_I8, 0, 1);
			op_info [OpCodes.Ldc_R4.Value] = new opcode_info (OpCodes.Ldc_R4, 0, 1);
			op_info [OpCodes.Ldc_R8.Value] = new opcode_info (OpCodes.Ldc_R8, 0, 1);
			op_info [OpCodes.Dup.Value] = new opcode_info (OpCodes.Dup, 1, 2);
			op_info [OpCodes.Pop.Value] = new opcode_info (OpCodes.Pop, 1, 0);
			op_info [OpCodes.Jmp.Value] = new opcode_info (OpCodes.Jmp, 0, 0);
			op_info [OpCodes.Call.Value] = new opcode_info (OpCodes.Call, 0, 0);
			op_info [OpCodes.Calli.Value] = new opcode_info (OpCodes.Calli, 0, 0);
			op_info [OpCodes.Ret.Value] = new opcode_info (OpCodes.Ret, 0, 0);
			op_info [OpCodes.Br_S.Value] = new opcode_info (OpCodes.Br_S, 0, 0);
			op_info [OpCodes.Brfalse_S.Value] = new opcode_info (OpCodes.Brfalse_S, 1, 0);
			op_info [OpCodes.Brtrue_S.Value] = new opcode_info (OpCodes.Brtrue_S, 1, 0);
			op_info [OpCodes.Beq_S.Value] = new opcode_info (OpCodes.Beq_S, 2, 0);
			op_info [OpCodes.Bge_S.Value] = new opcode_info (OpCodes.Bge_S, 2, 0);
			op_info [OpCodes.Bgt_S.Value] = new opcode_info (OpCodes.Bgt_S, 2, 0);
			op_info [OpCodes.Ble_S.Value] = new opcode_info (OpCodes.Ble_S, 2, 0);
			op_info [OpCodes.Blt_S.Value] = new opcode_info (OpCodes.Blt_S, 2, 0);
			op_info [OpCodes.Bne_Un_S.Value] = new opcode_info (OpCodes.Bne_Un_S, 2, 0);
			op_info [OpCodes.Bge_Un_S.Value] = new opcode_info (OpCodes.Bge_Un_S, 2, 0);
			op_info [OpCodes.Bgt_Un_S.Value] = new opcode_info (OpCodes.Bgt_Un_S, 2, 0);
			op_info [OpCodes.Ble_Un_S.Value] = new opcode_info (OpCodes.Ble_Un_S, 2, 0);
			op_info [OpCodes.Blt_Un_S.Value] = new opcode_info (OpCodes.Blt_Un_S, 2, 0);
			op_info [OpCodes.Br.Value] = new opcode_info (OpCodes.Br, 0, 0);
			op_info [OpCodes.Brfalse.Value] = new opcode_info (OpCodes.Brfalse, 1, 0);
			op_info [OpCodes.Brtrue.Value] = new opcode_info (OpCodes.Brtrue, 1, 0);
			op_info [OpCodes.Beq.Value] = new opcode_info (OpCodes.Beq, 2, 0);
			op_info [OpCodes.Bge.Value] = new opcode_info (OpCodes.Bge, 2, 0);
			op_info [OpCodes.Bgt.Value] = new opcode_info (OpCodes.Bgt, 2, 0);
			op_info [OpCodes.Ble.Value] = new opcode_info (OpCodes.Ble, 2, 0);
			op_info [OpCodes.Blt.Value] = new opcode_info (OpCodes.Blt, 2, 0);
			op_info [OpCodes.Bne_Un.Value] = new opcode_info (OpCodes.Bne_Un, 2, 0);
			op_info [OpCodes.Bge_Un.Value] = new opcode_info (OpCodes.Bge_Un, 2, 0);
			op_info [OpCodes.Bgt_Un.Value] = new opcode_info (OpCodes.Bgt_Un, 2, 0);
			op_info [OpCodes.Ble_Un.Value] = new opcode_info (OpCodes.Ble_Un, 2, 0);
			op_info [OpCodes.Blt_Un.Value] = new opcode_info (OpCodes.Blt_Un, 2, 0);
			op_info [OpCodes.Switch.Value] = new opcode_info (OpCodes.Switch, 0, 0);
			op_info [OpCodes.Ldind_I1.Value] = new opcode_info (OpCodes.Ldind_I1, 1, 1);
			op_info [OpCodes.Ldind_U1.Value] = new opcode_info (OpCodes.Ldind_U1, 1, 1);
			op_info [OpCodes.Ldind_I2.Value] = new opcode_info (OpCodes.Ldind_I2, 1, 1);
			op_info [OpCodes.Ldind_U2.Value] = new opcode_info (OpCodes.Ldind_U2, 1, 1);
			op_info [OpCodes.Ldind_I4.Value] = new opcode_info (OpCodes.Ldind_I4, 1, 1);
			op_info [OpCodes.Ldind_U4.Value] = new opcode_info (OpCodes.Ldind_U4, 1, 1);
			op_info [OpCodes.Ldind_I8.Value] = new opcode_info (OpCodes.Ldind_I8, 1, 1);
			op_info [OpCodes.Ldind_I.Value] = new opcode_info (OpCodes.Ldind_I, 1, 1);
			op_info [OpCodes.Ldind_R4.Value] = new opcode_info (OpCodes.Ldind_R4, 1, 1);
			op_info [OpCodes.Ldind_R8.Value] = new opcode_info (OpCodes.Ldind_R8, 1, 1);
			op_info [OpCodes.Ldind_Ref.Value] = new opcode_info (OpCodes.Ldind_Ref, 1, 1);
			op_info [OpCodes.Stind_Ref.Value] = new opcode_info (OpCodes.Stind_Ref, 2, 0);
			op_info [OpCodes.Stind_I1.Value] = new opcode_info (OpCodes.Stind_I1, 2, 0);
			op_info [OpCodes.Stind_I2.Value] = new opcode_info (OpCodes.Stind_I2, 2, 0);
			op_info [OpCodes.Stind_I4.Value] = new opcode_info (OpCodes.Stind_I4, 2, 0);
			// From here most entries are indexed by ms_op_ constants instead of OpCode.Value.
			// Whatever its form, each index must be below N_OPCODES or the assignment throws
			// IndexOutOfRangeException, and if two entries share an index only the later one
			// remains.
			op_info [ms_op_stind_i8] = new opcode_info (OpCodes.Stind_I8, 2, 0);
			op_info [ms_op_stind_r4] = new opcode_info (OpCodes.Stind_R4, 2, 0);
			op_info [ms_op_stind_r8] = new opcode_info (OpCodes.Stind_R8, 2, 0);
			op_info [ms_op_add] = new opcode_info (OpCodes.Add, 2, 1);
			op_info [ms_op_sub] = new opcode_info (OpCodes.Sub, 2, 1);
			op_info [ms_op_mul] = new opcode_info (OpCodes.Mul, 2, 1);
			op_info [ms_op_div] = new opcode_info (OpCodes.Div, 2, 1);
			op_info [ms_op_div_un] = new opcode_info (OpCodes.Div_Un, 2, 1);
			op_info [ms_op_rem] = new opcode_info (OpCodes.Rem, 2, 1);
			op_info [ms_op_rem_un] = new opcode_info (OpCodes.Rem_Un, 2, 1);
			op_info [ms_op_and] = new opcode_info (OpCodes.And, 2, 1);
			op_info [ms_op_or] = new opcode_info (OpCodes.Or, 2, 1);
			op_info [ms_op_xor] = new opcode_info (OpCodes.Xor, 2, 1);
			op_info [ms_op_shl] = new opcode_info (OpCodes.Shl, 2, 1);
			op_info [ms_op_shr] = new opcode_info (OpCodes.Shr, 2, 1);
			op_info [ms_op_shr_un] = new opcode_info (OpCodes.Shr_Un, 2, 1);
			op_info [ms_op_neg] = new opcode_info (OpCodes.Neg, 1, 1);
			op_info [ms_op_not] = new opcode_info (OpCodes.Not, 1, 1);
			op_info [ms_op_conv_i1] = new opcode_info (OpCodes.Conv_I1, 1, 1);
			op_info [ms_op_conv_i2] = new opcode_info (OpCodes.Conv_I2, 1, 1);
			op_info [ms_op_conv_i4] = new opcode_info (OpCodes.Conv_I4, 1, 1);
			op_info [ms_op_conv_i8] = new opcode_info (OpCodes.Conv_I8, 1, 1);
			op_info [ms_op_conv_r4] = new opcode_info (OpCodes.Conv_R4, 1, 1);
			op_info [ms_op_conv_r8] = new opcode_info (OpCodes.Conv_R8, 1, 1);
			op_info [ms_op_conv_u4] = new opcode_info (OpCodes.Conv_U4, 1, 1);
			op_info [ms_op_conv_u8] = new opcode_info (OpCodes.Conv_U8, 1, 1);
			op_info [ms_op_callvirt] = new opcode_info (OpCodes.Callvirt, 0, 0);
			op_info [ms_op_cpobj] = new opcode_info (OpCodes.Cpobj, 0, 0);
			op_info [ms_op_ldobj] = new opcode_info (OpCodes.Ldobj, 0, 0);
			op_info [ms_op_ldstr] = new opcode_info (OpCodes.Ldstr, 0, 1);
			op_info [ms_op_newobj] = new opcode_info (OpCodes.Newobj, 0, 0);
			op_info [ms_op_castclass] = new opcode_info (OpCodes.Castclass, 1, 1);
			op_info [ms_op_isinst] = new opcode_info (OpCodes.Isinst, 0, 0);
			op_info [ms_op_conv_r_un] = new opcode_info (OpCodes.Conv_R_Un, 1, 1);
			op_info [ms_op_box] = new opcode_info (OpCodes.Box, 1, 1);
			op_info [ms_op_unbox] = new opcode_info (OpCodes.Unbox, 1, 1);
			op_info [ms_op_throw] = new opcode_info (OpCodes.Throw, 1, 0);
			op_info [ms_op_ldfld] = new opcode_info (OpCodes.Ldfld, 1, 1);
			op_info [ms_op_ldflda] = new opcode_info (OpCodes.Ldflda, 1, 1);
			op_info [ms_op_stfld] = new opcode_info (OpCodes.Stfld, 2, 0);
			op_info [ms_op_ldsfld] = new opcode_info (OpCodes.Ldsfld, 0, 1);
			op_info [ms_op_ldsflda] = new opcode_info (OpCodes.Ldsflda, 0, 1);
			op_info [OpCodes.Stsfld.Value] = new opcode_info (OpCodes.Stsfld, 1, 0);
			op_info [ms_op_stobj] = new opcode_info (OpCodes.Stobj, 2, 0);
			op_info [ms_op_conv_ovf_i1_un] = new opcode_info (OpCodes.Conv_Ovf_I1_Un, 1, 1);
			op_info [ms_op_conv_ovf_i2_un] = new opcode_info (OpCodes.Conv_Ovf_I2_Un, 1, 1);
			op_info [ms_op_conv_ovf_i4_un] = new opcode_info (OpCodes.Conv_Ovf_I4_Un, 1, 1);
			op_info [ms_op_conv_ovf_i8_un] = new opcode_info (OpCodes.Conv_Ovf_I8_Un, 1, 1);
			op_info [ms_op_conv_ovf_u1_un] = new opcode_info (OpCodes.Conv_Ovf_U1_Un, 1, 1);
			op_info [ms_op_conv_ovf_u2_un] = new opcode_info (OpCodes.Conv_Ovf_U2_Un, 1, 1);
			op_info [ms_op_conv_ovf_u4_un] = new opcode_info (OpCodes.Conv_Ovf_U4_Un, 1, 1);
			op_info [ms_op_conv_ovf_u8_un] = new opcode_info (OpCodes.Conv_Ovf_U8_Un, 1, 1);
			op_info [ms_op_conv_ovf_i_un] = new opcode_info (OpCodes.Conv_Ovf_I_Un, 1, 1);
			op_info [ms_op_conv_ovf_u_un] = new opcode_info (OpCodes.Conv_Ovf_U_Un, 1, 1);
			op_info [ms_op_newarr] = new opcode_info (OpCodes.Newarr, 0, 0);
			op_info [ms_op_ldlen] = new opcode_info (OpCodes.Ldlen, 0, 0);
			op_info [ms_op_ldelema] = new opcode_info (OpCodes.Ldelema, 0, 0);
			op_info [ms_op_ldelem_i1] = new opcode_info (OpCodes.Ldelem_I1, 0, 0);
			op_info [ms_op_ldelem_u1] = new opcode_info (OpCodes.Ldelem_U1, 0, 0);
			op_info [ms_op_ldelem_i2] = new opcode_info (OpCodes.Ldelem_I2, 0, 0);
			op_info [ms_op_ldelem_u2] = new opcode_info (OpCodes.Ldelem_U2, 0, 0);
			op_info [ms_op_ldelem_i4] = new opcode_info (OpCodes.Ldelem_I4, 0, 0);
			op_info [ms_op_ldelem_u4] = new opcode_info (OpCodes.Ldelem_U4, 0, 0);
			op_info [ms_op_ldelem_i8] = new opcode_info (OpCodes.Ldelem_I8, 0, 0);
			op_info [ms_op_ldelem_i] = new opcode_info (OpCodes.Ldelem_I, 0, 0);
			op_info [ms_op_ldelem_r4] = new opcode_info (OpCodes.Ldelem_R4, 0, 0);
			op_info [ms_op_ldelem_r8] = new opcode_info (OpCodes.Ldelem_R8, 0, 0);
			op_info [ms_op_ldelem_ref] = new opcode_info (OpCodes.Ldelem_Ref, 0, 0);
			op_info [ms_op_stelem_i] = new opcode_info (OpCodes.Stelem_I, 0, 0);
			op_info [ms_op_stelem_i1] = new opcode_info (OpCodes.Stelem_I1, 0, 0);
			op_info [ms_op_stelem_i2] = new opcode_info (OpCodes.Stelem_I2, 0, 0);
			op_info [ms_op_stelem_i4] = new opcode_info (OpCodes.Stelem_I4, 0, 0);
			op_info [ms_op_stelem_i8] = new opcode_info (OpCodes.Stelem_I8, 0, 0);
			op_info [ms_op_stelem_r4] = new opcode_info (OpCodes.Stelem_R4, 0, 0);
			op_info [ms_op_stelem_r8] = new opcode_info (OpCodes.Stelem_R8, 0, 0);
			op_info [ms_op_stelem_ref] = new opcode_info (OpCodes.Stelem_Ref, 0, 0);
			op_info [ms_op_conv_ovf_i1] = new opcode_info (OpCodes.Conv_Ovf_I1, 1, 1);
			op_info [ms_op_conv_ovf_u1] = new opcode_info (OpCodes.Conv_Ovf_U1, 1, 1);
			op_info [ms_op_conv_ovf_i2] = new opcode_info (OpCodes.Conv_Ovf_I2, 1, 1);
			op_info [ms_op_conv_ovf_u2] = new opcode_info (OpCodes.Conv_Ovf_U2, 1, 1);
			op_info [ms_op_conv_ovf_i4] = new opcode_info (OpCodes.Conv_Ovf_I4, 1, 1);
			op_info [ms_op_conv_ovf_u4] = new opcode_info (OpCodes.Conv_Ovf_U4, 1, 1);
			op_info [ms_op_conv_ovf_i8] = new opcode_info (OpCodes.Conv_Ovf_I8, 1, 1);
			op_info [ms_op_conv_ovf_u8] = new opcode_info (OpCodes.Conv_Ovf_U8, 1, 1);
			op_info [ms_op_refanyval] = new opcode_info (OpCodes.Refanyval, 0, 0);
			op_info [ms_op_ckfinite] = new opcode_info (OpCodes.Ckfinite, 1, 1);
			op_info [ms_op_mkrefany] = new opcode_info (OpCodes.Mkrefany, 0, 0);
			op_info [ms_op_ldtoken] = new opcode_info (OpCodes.Ldtoken, 0, 0);
			op_info [ms_op_conv_u2] = new opcode_info (OpCodes.Conv_U2, 1, 1);
			op_info [ms_op_conv_u1] = new opcode_info (OpCodes.Conv_U1, 1, 1);
			op_info [ms_op_conv_i] = new opcode_info (OpCodes.Conv_I, 1, 1);
			op_info [ms_op_conv_ovf_i] = new opcode_info (OpCodes.Conv_Ovf_I, 1, 1);
			op_info [ms_op_conv_ovf_u] = new opcode_info (OpCodes.Conv_Ovf_U, 1, 1);
			op_info [ms_op_add_ovf] = new opcode_info (OpCodes.Add_Ovf, 2, 1);
			op_info [ms_op_add_ovf_un] = new opcode_info (OpCodes.Add_Ovf_Un, 2, 1);
			op_info [ms_op_mul_ovf] = new opcode_info (OpCodes.Mul_Ovf, 2, 1);
			op_info [ms_op_mul_ovf_un] = new opcode_info (OpCodes.Mul_Ovf_Un, 2, 1);
			op_info [ms_op_sub_ovf] = new opcode_info (OpCodes.Sub_Ovf, 2, 1);
			op_info [ms_op_sub_ovf_un] = new opcode_info (OpCodes.Sub_Ovf_Un, 2, 1);
			op_info [ms_op_endfinally] = new opcode_info (OpCodes.Endfinally, 0, 0);
			op_info [ms_op_leave] = new opcode_info (OpCodes.Leave, 0, 0);
			op_info [ms_op_leave_s] = new opcode_info (OpCodes.Leave_S, 0, 0);
			op_info [ms_op_stind_i] = new opcode_info (OpCodes.Stind_I, 2, 0);
			op_info [ms_op_conv_u] = new opcode_info (OpCodes.Conv_U, 1, 1);
			op_info [ms_op_prefix7] = new opcode_info (OpCodes.Prefix7, 0, 0);
			op_info [ms_op_prefix6] = new opcode_info (OpCodes.Prefix6, 0, 0);
			op_info [ms_op_prefix5] = new opcode_info (OpCodes.Prefix5, 0, 0);
			op_info [ms_op_prefix4] = new opcode_info (OpCodes.Prefix4, 0, 0);
			op_info [ms_op_prefix3] = new opcode_info (OpCodes.Prefix3, 0, 0);
			op_info [ms_op_prefix2] = new opcode_info (OpCodes.Prefix2, 0, 0);
			op_info [ms_op_prefix1] = new opcode_info (OpCodes.Prefix1, 0, 0);
			op_info [ms_op_prefixref] = new opcode_info (OpCodes.Prefixref, 0, 0);
			// Arglist is stored at a literal index rather than through a constant, so this line
			// needs N_OPCODES to be greater than 256.
			op_info [256] = new opcode_info (OpCodes.Arglist, 0, 0);
			op_info [ms_op_ceq] = new opcode_info (OpCodes.Ceq, 0, 0);
			op_info [ms_op_cgt] = new opcode_info (OpCodes.Cgt, 2, 1);
			op_info [ms_op_cgt_un] = new opcode_info (OpCodes.Cgt_Un, 2, 1);
			op_info [ms_op_clt] = new opcode_info (OpCodes.Clt, 2, 1);
			op_info [ms_op_clt_un] = new opcode_info (OpCodes.Clt_Un, 2, 1);
			op_info [ms_op_ldftn] = new opcode_info (OpCodes.Ldftn, 0, 1);
			op_info [ms_op_ldvirtftn] = new opcode_info (OpCodes.Ldvirtftn, 0, 0);
			op_info [ms_op_ldarg] = new opcode_info (OpCodes.Ldarg, 0, 1);
			op_info [ms_op_ldarga] = new opcode_info (OpCodes.Ldarga, 0, 1);
			op_info [ms_op_starg] = new opcode_info (OpCodes.Starg, 1, 0);
			op_info [ms_op_ldloc] = new opcode_info (OpCodes.Ldloc, 0, 1);
			op_info [ms_op_ldloca] = new opcode_info (OpCodes.Ldloca, 0, 1);
			op_info [ms_op_stloc] = new opcode_info (OpCodes.Stloc, 1, 0);
			op_info [ms_op_localloc] = new opcode_info (OpCodes.Localloc, 1, 1);
			op_info [ms_op_endfilter] = new opcode_info (OpCodes.Endfilter, 0, 0);
			op_info [ms_op_unaligned] = new opcode_info (OpCodes.Unaligned, 0, 0);
			op_info [ms_op_volatile] = new opcode_info (OpCodes.Volatile, 0, 0);
			op_info [ms_op_tailcall] = new opcode_info (OpCodes.Tailcall, 0, 0);
			op_info [ms_op_initobj] = new opcode_info (OpCodes.Initobj, 0, 0);
			op_info [ms_op_cpblk] = new opcode_info (OpCodes.Cpblk, 3, 0);
			op_info [ms_op_initblk] = new opcode_info (OpCodes.Initblk, 3, 0);
			op_info [ms_op_rethrow] = new opcode_info (OpCodes.Rethrow, 0, 0);
			op_info [ms_op_sizeof] = new opcode_info (OpCodes.Sizeof, 0, 0);
			op_info [ms_op_refanytype] = new opcode_info (OpCodes.Refanytype, 0, 0);


		}


		/// <summary>
		/// Holds a source file's name together with a byte buffer and a separate integer size.
		/// </summary>
		sealed class dbk_source {
			public string	file_name;
			public int	size;
			public byte []	data;

			/// <summary>
			/// Wraps the file name in double quotes, so a file named main.f prints as "main.f" with
			/// the quotes included.
			/// </summary>
			public override string ToString () {
				return String.Format ("\"{0}\"", file_name);
			}

		}


		/// <summary>
		/// One named member of an equivalence group, with its type, size, offset and the
		/// FieldBuilder created for it.
		/// </summary>
		sealed class equivalence_item {
			/// <summary>
			/// Links to the following item, so the members of a block form a singly linked chain
			/// that starts at equivalence_block.first_item.
			/// </summary>
			public equivalence_item	next;
			public string		name;
			public Type		type;
			public long		size;
			public long		offset;
			public FieldBuilder	field;
		}

		/// <summary>
		/// Groups equivalence_item records through first_item, together with an untyped container
		/// object, a total size, a static flag and a variable name.
		/// </summary>
		sealed class equivalence_block {
			public equivalence_item	first_item;
			public object		container;
			public long		size;
			public bool		is_static;
			public string		var_name;
		}

		/// <summary>
		/// Pairs a FieldBuilder with a size.
		/// </summary>
		sealed class zero_preset {
			public FieldBuilder fbl;
			public long	    size;
		}

		/// <summary>
		/// Describes one variable: an untyped builder object, a mode number, size, type, name,
		/// optional default value and the equivalence_block it belongs to, if any.
		/// </summary>
		sealed class variable {
			public object	builder;
			public int	v_mode;
			public long	size;
			public Type	type;
			public string	name;
			public object	default_val;
			public equivalence_block	equivalence_block;
			

			/// <summary>
			/// The default value is shown only when it is non-null. Example: type System.Int32,
			/// name N and default 5 give "System.Int32 N = 5"; with no default the result is
			/// "System.Int32 N".
			/// </summary>
			public override string ToString () {
				if (default_val != null) {
					return String.Format ("{0} {1} = {2}", type, name, default_val);
				} 

				return String.Format ("{0} {1}", type, name);
			}
		}



		/// <summary>
		/// Three integers recorded for a common block: a variable count, an index and a value named
		/// crc.
		/// </summary>
		sealed class common_block_representation {
			public int num_vars;
			public int index;
			public int crc;
		}

		/// <summary>
		/// Pairs two variables, each with its own offset.
		/// </summary>
		sealed class address_fixup {
			public variable	v1;
			public long	offset1;
			public variable	v2;
			public long	offset2;
		}

		/// <summary>
		/// A type under construction: the TypeBuilder, an already existing Type, name, id, size, a
		/// count of remaining elements and a duplicate flag.
		/// </summary>
		sealed class partial_type {
			/// <summary>
			/// Reference to another partial_type, so instances can be chained back through
			/// previous.
			/// </summary>
			public partial_type	previous;
			public TypeBuilder	type;
			public Type		existing_type;
			public string		name;
			public int		remaining_elements;
			public int		id;
			public int		size;
			/// <summary>
			/// Non-generic Stack, so anything pushed onto it comes back as object and must be cast
			/// by the reader.
			/// </summary>
			public Stack		type_redos;
			public bool		is_duplicate;
		}


		/// <summary>
		/// A common block: the FieldInfo that stands for it, its name and size, the name held in
		/// first_use, a data buffer, and flags for module and external blocks.
		/// </summary>
		sealed class common_block {
			public FieldInfo	builder;
			public string		name;
			public long		size;
			public string		first_use;
			public byte []		data;
			/// <summary>
			/// Stored separately from data, so it is not necessarily the same as data.Length.
			/// </summary>
			public int		data_size;
			public bool		is_module;
			/// <summary>
			/// Non-generic list of debug representations; reading an element needs a cast.
			/// </summary>
			public ArrayList	debug_representations;
			public bool		is_external;
		}

	} // end of class Linker

} // end of namespace Quabeto
