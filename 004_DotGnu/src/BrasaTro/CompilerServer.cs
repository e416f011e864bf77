/*
 * Answers reflection queries from native callers. Type and member names arrive as addresses of
 * ANSI strings passed as ints. Types are resolved by get_type, which tries Type.GetType and then
 * each assembly in all_assemblies in order: ftn95lib first, then any added through AddLibrary. A
 * library must therefore be added before lookups can find its types. Results come back through ref
 * int flags and lengths, or as a run of zero-terminated strings written into a caller-supplied
 * buffer.
 */
namespace BrasaTro {
	using System;
	using System.Reflection;
	using System.Runtime.InteropServices;
	using System.Collections;

	using System.Runtime.CompilerServices;

	using Quabeto.Fortran;

	public class CompilerServer
	{
		/// <summary>
		/// Returned unchanged by GetVersion.
		/// </summary>
		int REQUIRED_AUX_VERSION=1010;

		const int AUX_SIGNAL_SUCCESS	     =0x1234DB95;
		/// <summary>
		/// Bit values combined into the flags out-parameters; for example, a found instance
		/// property with no setter gives 1|8|32 = 41.
		/// </summary>
		const sbyte mm_found =1;
		const sbyte mm_ambiguous =2;
		const sbyte mm_simple_field =4;
		const sbyte mm_property =8;
		const sbyte mm_no_read =16;
		const sbyte mm_no_write =32;
		

		/// <summary>
		/// Searched in insertion order by get_type, after Type.GetType has failed.
		/// </summary>
		ArrayList all_assemblies;
		Assembly ftn95lib_assembly;


		public CompilerServer()
		{
			all_assemblies = new ArrayList();
			try {
				// Any load failure is rethrown as a plain Exception, so the server cannot be
				// constructed without this assembly.
				ftn95lib_assembly = Assembly.Load("ftn95lib, Version=1.1.0.0, Culture=neutral, PublicKeyToken=626494245e82c014");
			} catch {
				throw new Exception("Could not load ftn95lib");
			}
			all_assemblies.Add(ftn95lib_assembly);
		}

		public int GetVersion() 
		{
			return REQUIRED_AUX_VERSION;
		}

		/// <summary>
		/// Returns 1 when the assembly was loaded and recorded, and 0 when the loader returns null
		/// or throws; the error is printed to the console.
		/// </summary>
		public int AddLibrary(string libname)
		{
			try {
				Assembly a = LinkUtils.LoadAssembly(libname);
				if (a==null) return 0;
				all_assemblies.Add(a);
				return 1;
			} catch (Exception e) {
				Console.WriteLine("Error loading "+libname+": "+e);
				return 0;
			}
		}

		/*
		 * given type name and method name - return untrimmed string of all matching methods
		 * or empty string if none match.
		 */
		public unsafe void GetMethod(int xtype, int xmethod, int xbuffer)
		{
			string type = Marshal.PtrToStringAnsi((IntPtr)xtype);
			string method = Marshal.PtrToStringAnsi((IntPtr)xmethod);
			sbyte* buffer = (sbyte*)xbuffer;
			// Leaves an empty list in the buffer if the type is not found.
			buffer[0] = 0;

			Type logtype = get_type(type);
			if (logtype != null) {
				BindingFlags flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public;
				MethodInfo [] methodInfo = logtype.GetMethods(flags);
				// The leading space and trailing '(' keep this to whole method names: " Add("
				// matches "System.Void Add(System.Int32)" but not "System.Void AddRange(...)".
				string match = " "+method+"(";
				foreach (MethodInfo ml in methodInfo) {
					string name = ml.ReturnType.ToString()+" "+ml.Name+"(";
					ParameterInfo [] pm = ml.GetParameters();
					for (int jj=0; jj<pm.Length; jj++) {
						name += pm[jj].ParameterType.ToString();
						if (jj < pm.Length-1) name += ", ";
					}
					name += ")";

					if (name.IndexOf(match)>-1) {
						// Each entry is '-' for static or '+' for instance, then the signature
						// text. The +1 moves the pointer one byte past the pointer stpcpy returns,
						// where the next entry starts.
						if (ml.IsStatic) *buffer = (sbyte)'-';
						else *buffer = (sbyte)'+';

						buffer++;
						buffer = LinkUtils.stpcpy(buffer, name)+1;
					}
				}
				// An extra zero byte after the last entry ends the list.
				buffer[0] = 0;
			}
		}

		/// <summary>
		/// len is left untouched when the type is not found. Otherwise it defaults to 4 and is
		/// replaced by Marshal.SizeOf for non-pointer value types, staying 4 if that throws. In
		/// this method, bit 2 marks an enum, mm_property marks a value type, and mm_simple_field
		/// marks an Attribute type.
		/// </summary>
		public void ValidateType(int xtype, ref int flags, ref int len)
		{
			string type = Marshal.PtrToStringAnsi((IntPtr)xtype);
			Type t = get_type(type);
			if (t == null) flags = 0;
			else {
				flags = mm_found;
				if (t.IsEnum) flags |= 2;

				Type xt;
				len = 4;
				if (t.IsValueType) {
					flags |= mm_property;
					if (!t.IsPointer) {
						try {
							len = Marshal.SizeOf(t);
						} catch {
						}
					}
				}
				// Walks the base chain, stopping at Attribute or at the root; a non-null xt means
				// t is Attribute or derives from it.
				for (xt = t;xt != null && xt != typeof(Attribute);xt=xt.BaseType) ;
				if (xt != null) flags |= mm_simple_field;
			}
		}

		public unsafe void GetConstructors(int xname, int xbuffer, ref int flags)
		{
			flags = 0;
			Type t = get_type(Marshal.PtrToStringAnsi((IntPtr)xname));

			sbyte* buffer = (sbyte*)xbuffer;
			if (t == null) return;

			ConstructorInfo [] ci = t.GetConstructors();
			foreach (ConstructorInfo c in ci) {
				// Each entry is '-' then text such as "Constructor .ctor(System.Int32)", from the
				// MemberType and the constructor name. flags stays 0.
				string name = c.MemberType.ToString()+" "+c.Name+"(";
				ParameterInfo [] pm = c.GetParameters();
				for (int jj=0; jj<pm.Length; jj++) {
					name += pm[jj].ParameterType.ToString();
					if (jj < pm.Length-1) name += ", ";
				}
				name += ")";

				*buffer = (sbyte)'-';
				buffer++;
				buffer=LinkUtils.stpcpy(buffer, name)+1;
			}
			buffer[0] = 0;
		}


		/*
		 * given type name and member name, writes the member name followed by
		 * "type name" into the buffer.
		 *
		 * flags on entry: zero allows a case-insensitive match.
		 * flags on return:
		 * 1 = found the member
		 * 2 = more than one match
		 * 4 = instance field
		 * 8 = instance property
		 * 16 = property cannot be read
		 * 32 = property cannot be written
		 */
		public unsafe void GetMember(int xtype, int xmember, int xbuffer, ref int flags)
		{
			// The incoming flags value is read before being reset: zero asks for a
			// case-insensitive match.
			bool icase = (flags == 0);
			string type = Marshal.PtrToStringAnsi((IntPtr)xtype);
			string member = Marshal.PtrToStringAnsi((IntPtr)xmember);
			flags = 0;

			Type logtype = get_type(type);
			if (logtype != null) {
				MemberInfo [] members = logtype.GetMembers();
				byte* ldata = (byte *)xbuffer;
				foreach (MemberInfo ml in members) {
					// Only fields and properties are considered; methods, events and nested types
					// are skipped.
					if (ml.MemberType != MemberTypes.Field && ml.MemberType != MemberTypes.Property) continue;
					if ((ml.Name == member) ||
						(icase && (ml.Name.ToLower() == member.ToLower()))) {
						// Each further match sets the ambiguous bit and rewrites the buffer from
						// its start, so the last match's text remains.
						if (flags!=0) flags |= mm_ambiguous;
						flags |= mm_found;
						String ltype = null;
						if (ml.MemberType == MemberTypes.Field) {
							FieldInfo fieldInfo = logtype.GetField(ml.Name);
							if (!fieldInfo.IsStatic) {
								ltype = fieldInfo.FieldType.ToString();
								flags |= mm_simple_field;
							} else {
								*ldata = 0;
							}
						} else if (ml.MemberType == MemberTypes.Property) {
							PropertyInfo propertyInfo = logtype.GetProperty(ml.Name);
							MethodInfo [] pmethods = propertyInfo.GetAccessors();
							if (pmethods.Length>0 && !pmethods[0].IsStatic) {
								ltype = propertyInfo.PropertyType.ToString();
								if (!propertyInfo.CanRead) flags |= mm_no_read;
								if (!propertyInfo.CanWrite) flags |= mm_no_write;
								flags |= mm_property;
							} else *ldata = 0;
						}

						// Buffer layout: the member name, a zero byte, "type name", a zero byte,
						// then a final zero byte.
						sbyte *ptr = (sbyte*)xbuffer;
						ptr = LinkUtils.stpcpy(ptr, ml.Name)+1;
						ptr = LinkUtils.stpcpy(ptr, ltype+" "+ml.Name)+1;
						*ptr = 0;
					}
				}
			}
		}

		/*
		 * given type name and member name of a static field or property,
		 * writes "type name" into the buffer.
		 *
		 * flags:
		 * 1 = found the member
		 * 8 = property
		 * 16 = property cannot be read
		 * 32 = property cannot be written
		 */
		public unsafe void GetStaticMember(int xtype, int xmember, int xbuffer, ref int flags)
		{
			string type = Marshal.PtrToStringAnsi((IntPtr)xtype);
			sbyte* ldata = null;
			string member = Marshal.PtrToStringAnsi((IntPtr)xmember);
			flags = 0;

			Type logtype = get_type(type);
			if (logtype != null) {

				// Fields are tried first. A non-static field with this name leaves flags at 0 and
				// the buffer unwritten.
				FieldInfo fieldInfo = logtype.GetField(member);
				if (fieldInfo == null) {
					MemberInfo propdata = null;
					MemberInfo []memdata = logtype.GetMember(member);
					// Only the first member returned under this name is checked for being a
					// property.
					if (memdata.Length > 0) propdata = memdata[0];

					if ((propdata!=null) && propdata.MemberType == MemberTypes.Property) {
						PropertyInfo propertyInfo = logtype.GetProperty(propdata.Name);

						MethodInfo [] pmethods = propertyInfo.GetAccessors();
						if (pmethods.Length>0 && pmethods[0].IsStatic) {
							String ltype = propertyInfo.PropertyType.ToString();
							if (!propertyInfo.CanRead) flags |= mm_no_read;
							if (!propertyInfo.CanWrite) flags |= mm_no_write;
							flags |= mm_property | mm_found;
		
							ldata = (sbyte*)xbuffer;
							ldata = LinkUtils.stpcpy(ldata, ltype+" "+propdata.Name)+1;
						}
					}
				} else if (fieldInfo.IsStatic) {
					ldata = (sbyte*)xbuffer;
					// Plain assignment: a static field reports only the found bit.
					flags = mm_found;
					ldata = LinkUtils.stpcpy(ldata, fieldInfo.FieldType.ToString()+ " "+fieldInfo.Name)+1;
				}
			}
		}


		/*
		 *  given two type names, returns whether the first is the same as or a
		 * subclass of the second.
		 */
		public void ValidateTypeConversion(int xt1, int xt2, ref int flags)
		{
			string type1 = Marshal.PtrToStringAnsi((IntPtr)xt1);
			string type2 = Marshal.PtrToStringAnsi((IntPtr)xt2);

			Type t1 = get_type(type1);
			Type t2 = get_type(type2);

			if ((t1 == null) || (t2 == null)) {flags = 0; return;}
			// The equality test is needed because IsSubclassOf is false for identical types.
			// IsSubclassOf also does not count implemented interfaces.
			if ((t1 == t2) || t1.IsSubclassOf(t2)) flags = 1;
			else flags = 0;
		
		}

		/*
		 * Given an enum name, returns whether it exists in flag, and the value in val
		 */
		public void GetEnum(int xname, ref int flag, ref int val)
		{
			string name = Marshal.PtrToStringAnsi((IntPtr)xname);

			flag = 0;
			// Splits at the last dot: "Ns.Colour.Red" gives type "Ns.Colour" and field "Red". No
			// dot, or a dot only at position 0, returns with flag 0.
			int ls = name.LastIndexOf('.');
			if (ls <= 0) return;

			Type t = get_type(name.Substring(0, ls));
			if (t == null) return;

			FieldInfo fs = t.GetField(name.Substring(ls+1));
			if (fs == null) return;
			// The static field is read with a null target, widened to Int64, then truncated
			// without overflow checks, so only the low 32 bits of a long value remain.
			val = unchecked((int)Convert.ToInt64(fs.GetValue(null)));

			flag = mm_found;
		}

		// Given a type name, find the type, including nested types, in the loaded assemblies.
		Type get_type(string type_name)
		{
			Type lookfor;
			int ls;

			// '+' separates nested types: for "A.B+C+D", "A.B" is found first, then C inside it,
			// then D inside C.
			ls = type_name.IndexOf('+');
			string st;
			if (ls > 0) st = type_name.Substring(0,ls);
			else st = type_name;

			// Type.GetType is tried before the assembly list, so a type it finds under this name
			// wins over the listed assemblies.
			lookfor = Type.GetType(st);
			for (int all = 0; (lookfor == null) && (all < all_assemblies.Count); all++) {
				Assembly ast = (Assembly)all_assemblies[all];
				try {
					lookfor = ast.GetType(st);
				} catch (Exception e) {
					Console.WriteLine("Exception looking for "+st+" in "+ast.FullName+": "+e);
					// An exception from any one assembly ends the whole search with null.
					return null;
				}
			}
			while (ls > 0 && lookfor!=null) {
				int ns = type_name.IndexOf('+', ls+1);
				if (ns > 0) st = type_name.Substring(ls+1, ns-ls-1);
				else st = type_name.Substring(ls+1);
				// A missing nested name makes lookfor null, which ends the loop and is returned.
				lookfor = lookfor.GetNestedType(st);
				ls = ns;
			}
			return lookfor;
		}
	}
}
