/*
 * Finds memory addresses of public static fields for a debugger by emitting a small dynamic method
 * that loads a field's address with ldsflda and running it. LookupStaticAddress resolves one
 * "Type.Field" name, returns negative codes on failure and caches successful addresses by the
 * exact name given. ReturnStaticAddresses reports all static non-constant fields of one type as a
 * single text record.
 */
using System;

namespace Quabeto.Debug
{
	public sealed class DebugHelper
	{
		private class CachedLookup
		{
			public string Name = null;
			public int Address = 0;
		}
		/// <summary>
		/// Created on the first LookupStaticAddress call; only successful lookups are stored.
		/// </summary>
		private static System.Collections.Hashtable CachedLookups = null;

		public static int GetPid()
		{
			return System.Diagnostics.Process.GetCurrentProcess().Id;
		}
		public static int LookupStaticAddress(string Name)
		{
			object cached;

			if(CachedLookups == null) 
			{
				CachedLookups = new System.Collections.Hashtable();
			}
			else
			{
				cached = CachedLookups[Name];
				if(cached != null) return((CachedLookup)(cached)).Address;
			}

			string TypeName;
			string FieldName;
			int dot_pos = Name.LastIndexOf('.');
			int comma_pos = 0;
			// Failure codes: -1 no dot in the name, -2 type not found, -4 type not public, -3
			// field missing, instance or constant.
			if(dot_pos == (-1)) return -1;

			TypeName = Name.Substring(0, dot_pos);
			FieldName = Name.Substring(dot_pos + 1);

			comma_pos = FieldName.LastIndexOf(',');
			if(comma_pos != (-1))
			{
				TypeName = TypeName + FieldName.Substring(comma_pos);
				FieldName = FieldName.Substring(0, comma_pos);
			}
			// The assembly part of the name is the type name itself, e.g. "Ns.Data.X" looks up
			// "Ns.Data,Ns.Data" with field "X".
			TypeName = TypeName + "," + TypeName;

			Type type = Type.GetType(TypeName);
			if(type == null) return -2;

			if(!type.IsPublic) return -4;

			System.Reflection.FieldInfo fi = type.GetField(FieldName);
			if(fi == null || !fi.IsStatic || fi.IsLiteral) return -3;

			System.Reflection.AssemblyName an;
			System.Reflection.Emit.AssemblyBuilder ab;
			System.Reflection.Emit.ModuleBuilder mb;

			Type IntType = Type.GetType ("System.Int32");

			an = new System.Reflection.AssemblyName();
			an.Name = "Ftn95Dbg";

			// Each cache miss defines a fresh run-only dynamic assembly holding one helper type.
			ab = System.Threading.Thread.GetDomain().
				DefineDynamicAssembly(an, System.Reflection.Emit.AssemblyBuilderAccess.Run);
			mb = ab.DefineDynamicModule("Ftn95Dbg");

			System.Reflection.Emit.MethodBuilder Method;
			System.Reflection.Emit.TypeBuilder tb;
			System.Reflection.Emit.ILGenerator il;

			tb = mb.DefineType("Ftn95Helper");

			Type[] Args = new Type[0];
			Method = tb.DefineMethod("DbgGetAddr", System.Reflection.MethodAttributes.Public |
				System.Reflection.MethodAttributes.Static, IntType, Args);
			il = Method.GetILGenerator(20);

			il.BeginScope();
			il.Emit(System.Reflection.Emit.OpCodes.Ldsflda, fi);
			il.Emit(System.Reflection.Emit.OpCodes.Ret);
			il.EndScope();

			Type T = tb.CreateType();
			System.Reflection.MethodInfo Mi = T.GetMethod("DbgGetAddr");

			object returnValue;
			returnValue = Mi.Invoke(null, null);

			CachedLookup NewLookup = new CachedLookup();
			NewLookup.Name = Name;
			// The field address, returned as int, assumes 32-bit addresses.
			NewLookup.Address = Convert.ToInt32(returnValue);
			CachedLookups.Add(Name, NewLookup);

			return NewLookup.Address;
		}

		/// <summary>
		/// Returns "-2" or "-4" like LookupStaticAddress, otherwise "count:" then "{name}=HEXADDR"
		/// for each static non-constant field, ending in two NUL characters; a type with none gives
		/// "0:" plus the NULs.
		/// </summary>
		public static string ReturnStaticAddresses(string Name)
		{
			string TypeName;
			System.Reflection.FieldInfo[] fields;
			System.Collections.Specialized.StringCollection fieldNames;

			TypeName = Name + "," + Name;

			Type type = Type.GetType(TypeName);
			if(type == null) return "-2";

			if(!type.IsPublic) return "-4";


			string returnString;
			System.Reflection.AssemblyName an;
			System.Reflection.Emit.AssemblyBuilder ab;
			System.Reflection.Emit.ModuleBuilder mb;
			System.Reflection.Emit.TypeBuilder tb = null;
			System.Reflection.Emit.ILGenerator il = null;

			an = new System.Reflection.AssemblyName();
			an.Name = "Ftn95Dbg";

			ab = System.Threading.Thread.GetDomain().
				DefineDynamicAssembly(an, System.Reflection.Emit.AssemblyBuilderAccess.Run);
			mb = ab.DefineDynamicModule("Ftn95Dbg");

			System.Reflection.Emit.MethodBuilder Method;

			Type VoidType = Type.GetType ("System.Void");

			tb = mb.DefineType("Ftn95Helper");

			Type[] Args = new Type[1];
			Args[0] = Type.GetType("System.Int32[]");

			Method = tb.DefineMethod("DbgGetAddr", System.Reflection.MethodAttributes.Public |
				System.Reflection.MethodAttributes.Static, VoidType, Args);
			il = Method.GetILGenerator(20);

			il.BeginScope();
			// The int[] argument stays on the stack; each field Dups it so stelem consumes the
			// copy, and the final Pop clears it so the void method returns with an empty stack.
			il.Emit(System.Reflection.Emit.OpCodes.Ldarg_0);

			int total_fields = 0;
			fields = type.GetFields();

			fieldNames = new System.Collections.Specialized.StringCollection();
			foreach(System.Reflection.FieldInfo fi in fields)
			{
				if(!fi.IsStatic || fi.IsLiteral) continue;

				fieldNames.Add(fi.Name);

				il.Emit(System.Reflection.Emit.OpCodes.Dup);
				il.Emit(System.Reflection.Emit.OpCodes.Ldc_I4, total_fields);
				il.Emit(System.Reflection.Emit.OpCodes.Ldsflda, fi);
				il.Emit(System.Reflection.Emit.OpCodes.Stelem_I4);
				total_fields++;
			}
			il.Emit(System.Reflection.Emit.OpCodes.Pop);

			il.Emit(System.Reflection.Emit.OpCodes.Ret);
			il.EndScope();

			Type T = tb.CreateType();
			System.Reflection.MethodInfo Mi = T.GetMethod("DbgGetAddr");

			int[] output = new int[total_fields];

			Mi.Invoke(null, new object[]{output});

			returnString = total_fields.ToString() + ":";
			for(int i=0;i<total_fields;i++)
			{
				returnString = returnString + "{" + fieldNames[i] + "}=" +
					output[i].ToString("X");
			}
			returnString = returnString + (char)0 + (char)0;
			fieldNames = null;
			T = null;
			Mi = null;
			return returnString;
		}
	}

}
