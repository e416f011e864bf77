/*
 * Answers the compiler front-end's questions about .NET types, fields, properties, methods,
 * constructors and enum values through reflection. Every public query takes raw 32-bit addresses
 * of NUL-terminated strings and output buffers, resolves the type text through get_type, and
 * reports back through flag bitmasks and NUL-separated strings written into caller memory.
 * get_type first tries the runtime's own lookup and then the loaded assemblies in insertion order:
 * ftn95lib, loaded by the constructor, which throws if it cannot load it, and then each library
 * added through AddLibrary. Callers must supply buffers large enough for everything written, since
 * no length is passed.
 */
using System;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Collections;
using Quabeto.Fortran;

namespace BrasaTro
{
	/// <summary>
	/// Provides a method of interrogating .NET assemblies from the command line compiler front-end.
	/// </summary>
	public class CompilerServer
	{
		#region Constructor
		public CompilerServer()
		{
			// Search order for get_type: ftn95lib is always the first entry, and AddLibrary
			// appends after it.
			all_assemblies = new ArrayList();
			try		
			{
				ftn95lib_assembly = Assembly.Load("ftn95lib, Version=1.1.0.0, Culture=neutral, PublicKeyToken=626494245e82c014");	
			}
			catch
			{
				// Any load failure becomes a plain Exception, so construction fails rather than
				// leaving ftn95lib_assembly null.
				throw new Exception("Could not load ftn95lib");
			}
			all_assemblies.Add(ftn95lib_assembly);
		}
		#endregion

		#region Private Data
		private const int REQUIRED_AUX_VERSION = 1010;
		const int AUX_SIGNAL_SUCCESS = 0x1234DB95;

		/* member flags */
		const sbyte mm_found  = 0x01;
		/// <summary>
		/// These bits are OR-ed together in GetMember and GetStaticMember results, e.g. a found
		/// read-only instance property gives 0x01|0x08|0x20 = 0x29.
		/// </summary>
		const sbyte mm_ambiguous  = 0x02;

		/* field/property flags */
		const sbyte mm_simple_field = 0x04;
		const sbyte mm_property = 0x08;
		const sbyte mm_no_read   = ((sbyte)0x10);
		const sbyte mm_no_write  = ((sbyte)0x20);

		private ArrayList all_assemblies;
		private Assembly ftn95lib_assembly;
		#endregion

		#region Methods
		public int GetVersion()
		/*
		** Return the auxiliary info library version.
		*/
		{
			return REQUIRED_AUX_VERSION;
		}

		public int AddLibrary(string libname)
		/*
		** Try adding a .NET library
		*/        
		{
			Assembly newAssembly;
			// Returns 1 when LinkUtils.LoadAssembly yields an assembly and it is appended, 0 when
			// it yields null; adding the same name again appends another entry.
			newAssembly = LinkUtils.LoadAssembly(libname);
			if(null == newAssembly)
			{
				return 0;
			}
			all_assemblies.Add(newAssembly);
			return 1;
		}

		/// <summary>
		/// Writes every public static or instance method whose name matches as entries of a prefix
		/// byte ('-' static, '+' instance) followed by the NUL-terminated text "ReturnType
		/// Name(ParamType, ...)", ending with an extra NUL; an unknown type leaves just the initial
		/// NUL, an empty list.
		/// </summary>
		public unsafe void GetMethod(int xtype, int xmethod, int xbuffer)
		{
			string TypeString = new string((sbyte*)xtype);
			string MethodString = new string((sbyte*)xmethod);
			sbyte* buffer = (sbyte*)xbuffer; 
			*buffer=(sbyte)0;
			Type t = get_type(TypeString);
			if(t!=null)
			{
				BindingFlags flags= BindingFlags.Public | BindingFlags.Instance | 
					BindingFlags.Static;
				MethodInfo[] methods = t.GetMethods(flags);
				// The leading space and the "(" restrict the substring test to the whole name: "
				// Add(" matches "System.Int32 Add(System.Int32)" but not "System.Void
				// AddRange(...)".
				string name=" "+MethodString+"(";
				foreach(MethodInfo method in methods)
				{
					string temp = method.ReturnType.ToString() + " " +
						method.Name + "(";
					ParameterInfo[] _params = method.GetParameters();
					for(int i=0;i<_params.Length;i++)
					{
						temp+=_params[i].ParameterType.ToString();
						if(i<_params.Length-1)
						{
							temp+=", ";
						}
					}
					temp+=")";
					if(temp.IndexOf(name)>-1)
					{
						if(method.IsStatic)
						{
							*buffer=(sbyte)'-';
						}						
						else
						{
							*buffer=(sbyte)'+';
						}
						buffer++;
						// Continues one past the position stpcpy returns, so the next entry
						// follows this string's terminator.
						buffer=LinkUtils.stpcpy(buffer, temp)+1;
					}

                }
				*buffer=(sbyte)0;
			}
		}

		/// <summary>
		/// flags bits: 0x01 type found, 0x02 enum, 0x04 derives from System.Attribute, 0x08 value
		/// type; flags is 0 and len untouched when the type is unknown.
		/// </summary>
		public unsafe void ValidateType(int xtype, ref int flags, ref int len)
		{
			string _type = new string((sbyte*)xtype);
			Type t = get_type(_type);
			if(t==null)
			{
				flags = 0;
				return;
			}
			flags = 0x01;
			if(t.IsEnum)
			{
				flags |= 0x02;
			}
			// len stays 4 for reference types, pointers and value types Marshal.SizeOf cannot
			// size, since its exception is swallowed.
			len = 4;
			if(t.IsValueType)
			{
				flags |= 0x08;
				if(!t.IsPointer)
				{
					try
					{
						len = Marshal.SizeOf(t);
					}
					catch
					{
					}
				}
			}
			Type bt = t;
			// Climbs the base-type chain; bt ends null unless Attribute is the type itself or an
			// ancestor.
			while(bt!=null && bt!=typeof(Attribute))
			{
				bt = bt.BaseType;
			}
			if(bt!=null)
			{
				flags |= 0x04;
			}
		}

		/// <summary>
		/// Lists each public constructor as '-' plus text such as "Constructor
		/// .ctor(System.String)", ending with an extra NUL; flags is always returned as 0, and
		/// nothing is written when the type is unknown.
		/// </summary>
		public unsafe void GetConstructors(int xname, int xbuffer, ref int flags)
		{
			flags=0;
			string _name= new string((sbyte*)xname);
			Type t = get_type(_name);
			sbyte *buffer = (sbyte *)xbuffer;
			if(t!=null)
			{
				ConstructorInfo[] cis = t.GetConstructors();
				foreach(ConstructorInfo ci in cis)
				{				
					string temp = ci.MemberType.ToString() + " " +
						ci.Name + "(";
					ParameterInfo[] _params = ci.GetParameters();
					for(int i=0;i<_params.Length;i++)
					{
						temp+=_params[i].ParameterType.ToString();
						if(i<_params.Length-1)
						{
							temp+=", ";
						}
					}
					temp+=")";
					*buffer=(sbyte)'-';
					buffer++;
					buffer=LinkUtils.stpcpy(buffer, temp)+1;

				}
				*buffer=(sbyte)0;
			}
		}

		public unsafe void GetMember(int xtype, int xmember, int xbuffer, ref int flags)
		{
			// Incoming nonzero flags requests exact-case matching; otherwise names also match when
			// equal after ToLower.
			bool is_case_sensitive = flags!=0;
			string _type=new string((sbyte*)xtype);
			string _member=new string((sbyte*)xmember);

			flags = 0;
			Type t = get_type(_type);
			if(t!=null)
			{
				MemberInfo[] members = t.GetMembers();
				byte *p= (byte *)xbuffer;

				foreach(MemberInfo member in members)
				{
					if(member.Name == _member 
						|| (!is_case_sensitive && member.Name.ToLower()==_member.ToLower()))
					{
						// flags is nonzero only after an earlier match, so a second matching
						// member marks the name ambiguous.
						if(flags!=0)
						{
							flags |= mm_ambiguous;
						}
						/* member is found */
						flags |= mm_found;
						string type_name = null;
						if(member.MemberType==MemberTypes.Field)
						{
							FieldInfo fi = t.GetField(member.Name);
							if(!fi.IsStatic)
							{
								type_name = fi.FieldType.ToString();
								flags |= mm_simple_field;
							}
							else
							{
								*p=0;
							}
						}
						else if(member.MemberType==MemberTypes.Property)
						{
							PropertyInfo pi = t.GetProperty(member.Name);
							MethodInfo[] mis = pi.GetAccessors();
							if((mis.Length>0) && !(mis[0].IsStatic))
							{
								type_name = pi.PropertyType.ToString();
								if(!pi.CanRead)
								{
									flags|=mm_no_read;
								}
								if(!pi.CanWrite)
								{
									flags|=mm_no_write;
								}
								flags |= mm_property;
							}
							else
							{
								*p=0;
							}
						}
						else
						{
							// A match that is neither field nor property ends the search with
							// mm_found already set and the buffer left as the earlier matches
							// wrote it.
							break;
						}
						// Each match rewrites from the start of the buffer, so the last match
						// wins: member name, NUL, "TypeName Name", NUL, then a final NUL.
						sbyte* buffer = (sbyte *)xbuffer;
						buffer = LinkUtils.stpcpy(buffer, member.Name)+1;
						buffer = LinkUtils.stpcpy(buffer, 
							type_name + " " + member.Name)+1;
						*buffer=(sbyte)0;
					}
				}
			}
		}

		public unsafe void GetStaticMember(int xtype, int xmember, int xbuffer, ref int flags)
		{
			string _type=new string((sbyte*)xtype);
			sbyte* buffer=null;
			string _member=new string((sbyte*)xmember);

			flags = 0;
			Type t = get_type(_type);
			if(t!=null)
			{
				// A public field is tried first; only when none exists is the first member of that
				// name checked for a static property.
				FieldInfo fi = t.GetField(_member);
				if(fi==null)
				{
					MemberInfo mi=null;
					MemberInfo[] mis = t.GetMember(_member);
					if(mis.Length>0)
					{
						mi=mis[0];
					}
					if((mi!=null) && mi.MemberType==MemberTypes.Property)
					{
						PropertyInfo pi = t.GetProperty(mi.Name);
						MethodInfo[] mis2 = pi.GetAccessors();
						if((mis2.Length>0) && (mis2[0].IsStatic))
						{
							string type_name = pi.PropertyType.ToString();
							if(!pi.CanRead)
							{
								flags|=mm_no_read;
							}
							if(!pi.CanWrite)
							{
								flags|=mm_no_write;
							}
							flags |= (mm_property|mm_found);
							buffer = (sbyte*)(xbuffer);
							buffer = LinkUtils.stpcpy(buffer, 
								type_name + " " + mi.Name)+1;
						}
						else
						{
							return;
						}
					}
					else
					{
						return;
					}
				}
				else
				{
					// An instance field leaves flags 0 and the buffer untouched.
					if(fi.IsStatic)
					{
						buffer = (sbyte*)(xbuffer);
						flags = mm_found;
						buffer = LinkUtils.stpcpy(buffer, 
							fi.FieldType.ToString() + " " + fi.Name)+1;
					}
				}
			}
		}

		/// <summary>
		/// flags is 1 only when both names resolve and t1 equals t2 or derives from it through base
		/// classes; IsSubclassOf does not count interfaces.
		/// </summary>
		public unsafe void ValidateTypeConversion(int xt1, int xt2, ref int flags)
		{
			Type t1 = get_type(new string((sbyte*)xt1));
			Type t2 = get_type(new string((sbyte*)xt2));
			if(t1==null || t2==null)
			{
				flags = 0;
				return;
			}
			if(t1==t2 || t1.IsSubclassOf(t2))
			{
				flags = 0x01;
				return;
			}
			flags =0;
		}

		public unsafe void GetEnum(int xname, ref int flag, ref int val)
		{
			string _name = new string((sbyte*)xname);
			flag = 0;
			// The text after the last dot is the member and the part before it the type, e.g.
			// "Ns.Colour.RED" gives type "Ns.Colour" and field "RED"; no dot or a leading dot
			// returns with flag 0.
			int dot_pos = _name.LastIndexOf('.');
			if(dot_pos<=0)
			{
				return;
			}
			Type t = get_type(_name.Substring(0, dot_pos));
			if(t==null)
			{
				return;
			}
			FieldInfo fi = t.GetField(_name.Substring(dot_pos+1));
			if(fi==null)
			{
				return;
			}
			// Values pass through Int64 and are truncated without overflow checks, so a uint
			// member of 0xFFFFFFFF yields -1.
			val = unchecked((int)Convert.ToInt64(fi.GetValue(null)));
			flag = 1;
		}

		/// <summary>
		/// Resolves names that use '+' for nesting by looking up the outer type and then each
		/// nested name in turn; returns null if any step fails.
		/// </summary>
		private Type get_type(string type_name)
		{
			Type rv;
			/*
			** Get the base name
			*/
			int plus_pos = type_name.IndexOf('+');
			string base_name;
			if(plus_pos>0)
			{
				base_name = type_name.Substring(0, plus_pos);
			}
			else
			{
				base_name = type_name;
			}
			/*
			** Get the base type
			*/
			rv = Type.GetType(base_name);
			// Falls back to the registered assemblies, taking the first that knows the name.
			if(rv == null)
			{
				/*
				** See if the type is in the assemblies
				*/
				foreach(Assembly a in all_assemblies)
				{
					rv = a.GetType(base_name);
					if(rv!=null)
					{
						break;
					}
				}
			}
			/*
			** Get nested types
			*/
			while(plus_pos>0 && rv!=null)
			{
				// For "A.B+C+D": plus_pos 3, next 5, inner Substring(4, 1) = "C"; then plus_pos 5,
				// next -1, inner "D"; plus_pos -1 ends the loop.
				int next_plus_pos = type_name.IndexOf('+',plus_pos+1);
				string next_inner_name;
				if(next_plus_pos>0)
				{
					next_inner_name = type_name.Substring(plus_pos+1, next_plus_pos-plus_pos-1);
				}
				else
				{
					next_inner_name = type_name.Substring(plus_pos+1);
				}
				rv = rv.GetNestedType(next_inner_name);
				plus_pos = next_plus_pos;
			}

			return rv;
		}
		#endregion
	}
}
