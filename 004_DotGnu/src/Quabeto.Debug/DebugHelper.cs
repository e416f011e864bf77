namespace Quabeto.Debug {

using System;

using System.Diagnostics;
using CollectionsSpecialized = System.Collections.Specialized;
using System.Reflection;
using System.Reflection.Emit;
using System.Collections;


/// <summary>
/// A class to help out some of the native methods we wish to present to the FTN95 programmer.
/// </summary>
public sealed class DebugHelper
{
    /// <summary>
    /// Successful lookups, keyed by the full Name given to LookupStaticAddress. Failed lookups are
    /// not stored, so they are worked out again on every call. The table is created on the first
    /// call.
    /// </summary>
    private static Hashtable CachedLookups;

    private class CachedLookup
    {
        public String Name;
        public int Address;
    }



	/// <summary>
	/// Returns the process id of the current process
	/// </summary>
    public static int GetPid()
    {
        return Process.GetCurrentProcess().Id;
    }



	/// <summary>
	/// Looks up the address of a static field and returns it in an int.
	/// The part after the last dot is taken as the field name. If that part contains a comma,
	/// the text from the last comma on is appended to the class name. The class name is then
	/// also used as the name of the .NET assembly.
	/// </summary>
	/// <param name="Name">the static name of a public variable</param>
    public static int LookupStaticAddress(String Name) {
		if(CachedLookups != null) {

			Object o = CachedLookups[Name];
			if(o != null) {
				return ((CachedLookup)o).Address;
			}
		}


		else {
			CachedLookups = new Hashtable();
		}


		int i=Name.LastIndexOf('.');
		if(i == -1) {
			return -1;
		}



		String className = Name.Substring(0, i);
		String fieldName = Name.Substring(i+1);

		// Look for a comma (specifying the .NET assembly)
		i=fieldName.LastIndexOf(',');

		if(i !=-1) {
			className += fieldName.Substring(i);
			fieldName=fieldName.Substring(0, i);
		}


		// The type and its assembly share one name: "A.B.x" gives the type string "A.B,A.B".
		className = className + "," +className;


		Type type=Type.GetType(className);
		if(type == null) {
			return -2;
		}



		if(!type.IsPublic) {
			return -4;
		}


		// GetField(string) finds public fields only. Constants are rejected because a literal
		// field has no storage whose address could be taken.
		FieldInfo field = type.GetField(fieldName);
		if(field == null || !field.IsStatic || field.IsLiteral) {
			return -3;
		}



		// Each lookup that misses the cache defines a new dynamic assembly. It holds one method
		// that loads the field's address with ldsflda and returns it as an Int32.
		AssemblyName aname = new AssemblyName();
		aname.Name = "Ftn95Dbg";

		AssemblyBuilder abuild=System.AppDomain.CurrentDomain.DefineDynamicAssembly(aname, AssemblyBuilderAccess.Run);
		ModuleBuilder mbuild=abuild.DefineDynamicModule("Ftn95Dbg");

		Type intType=Type.GetType("System.Int32");

		TypeBuilder tbuild=mbuild.DefineType("Ftn95Helper");

		Type[] types= new Type[0];

		MethodBuilder meth = tbuild.DefineMethod(
			"DbgGetAddr", 
			MethodAttributes.Public | MethodAttributes.Static,
            intType,
			types);

		ILGenerator ilgen =meth.GetILGenerator(20);

		ilgen.BeginScope();
		ilgen.Emit(OpCodes.Ldsflda, field);
        ilgen.Emit(OpCodes.Ret);
		ilgen.EndScope();

		Type helperType=tbuild.CreateType();

		MethodInfo hmeth = helperType.GetMethod("DbgGetAddr");
		Object ptr = hmeth.Invoke(null, null);

		CachedLookup c = new CachedLookup();
		c.Name = Name;
		c.Address = Convert.ToInt32(ptr);
		CachedLookups.Add(Name, c);

		return c.Address;
	}



	/// <summary>
	/// Returns a string containing the names and addresses of all the public static fields of the given .NET class.
	/// The class name is also used as the name of its .NET assembly.
	/// The string begins with the number of fields followed by a colon; then, for each field,
	/// {name}= followed by its address in hexadecimal; and it is terminated with two nulls.
	/// </summary>
	public static String ReturnStaticAddresses(String Name) {	
		String className= Name + "," + Name;

		Type type=Type.GetType(className);
		
		if(type == null) {
			// Errors come back as the text of the codes LookupStaticAddress returns: -2 when the
			// type is not found, -4 when it is not public.
			return "-2";
		}



		if(!type.IsPublic) {
			return "-4";
		}


		AssemblyBuilder abuild;
		ModuleBuilder mbuild;
		MethodBuilder meth;
		TypeBuilder tbuild=null;
		ILGenerator ilgen=null;
		MethodInfo helperGet;

		Object[] oarr=new Object[1];



		AssemblyName aname = new AssemblyName();
		aname.Name = "Ftn95Dbg";
		

		abuild=System.AppDomain.CurrentDomain.DefineDynamicAssembly(aname, AssemblyBuilderAccess.Run);
		mbuild=abuild.DefineDynamicModule("Ftn95Dbg");

		Type voidType=Type.GetType("System.Void");


		tbuild=mbuild.DefineType("Ftn95Helper");

		Type[] types= new Type[1];
		types[0]=Type.GetType("System.Int32[]");

		meth = tbuild.DefineMethod(
			"DbgGetAddr", 
			MethodAttributes.Public | MethodAttributes.Static,
			voidType, 
			types);

		ilgen =meth.GetILGenerator(20);

		ilgen.BeginScope();
        // The int[] argument stays on the stack for the whole body. Each field duplicates it and
        // stores its address at index i, and the final Pop drops the last copy.
        ilgen.Emit(OpCodes.Ldarg_0);

        int i = 0;
        CollectionsSpecialized.StringCollection names = new CollectionsSpecialized.StringCollection();



		foreach(FieldInfo nfield in type.GetFields()) {
			if(nfield.IsStatic && !nfield.IsLiteral) {
				// Names are added in the same order as the indices emitted, so names[j] labels
				// element j of the result.
				names.Add(nfield.Name);
                ilgen.Emit(OpCodes.Dup);
                ilgen.Emit(OpCodes.Ldc_I4, i);
				ilgen.Emit(OpCodes.Ldsflda, nfield);
                ilgen.Emit(OpCodes.Stelem_I4);
                i++;
            }
		}

        ilgen.Emit(OpCodes.Pop);

		ilgen.Emit(OpCodes.Ret);
		ilgen.EndScope();

		Type helperType=tbuild.CreateType();
		helperGet = helperType.GetMethod("DbgGetAddr");
		// Sized from the count taken while emitting, so it matches the highest index the generated
		// method stores to.
		oarr[0]= new int[i];

        helperGet.Invoke(null, oarr);

        // With two fields a and b this gives "2:{a}=1A2B0{b}=1A2B4" followed by two NUL
        // characters. A class with no such fields gives "0:" and the NULs.
        String ret = (i).ToString() + ":";

        for(int j = 0; j < i; j++)
            ret += "{" + names[j] + "}=" + ((int[])oarr[0])[j].ToString("X");

        ret += "\0\0";


        names = null;
		helperType = null;
		helperGet = null;


        return ret;
	}
}


}
