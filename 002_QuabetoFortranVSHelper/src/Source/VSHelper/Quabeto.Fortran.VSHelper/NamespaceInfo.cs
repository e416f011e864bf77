/*
 * Loads a .NET assembly from a file path through reflection and flattens its namespaces and public
 * top-level types into one sorted list, which callers then read by index. InterrogateAssembly must
 * run first. It resets the lists, loads the assembly, and builds one row per namespace segment and
 * one row per type. Each row carries a kind code, and type rows also carry a sorted list of
 * "Name|kindcode" member strings. All state lives in static fields, so every instance shares the
 * latest assembly's results, and a new call replaces them. The Get methods only index into that
 * list, so their indices must stay below GetCount.
 */
using System;
using System.Reflection;
using System.Collections;
using System.Runtime.InteropServices;
using Quabeto.Fortran.VSHelper;

namespace Quabeto.Fortran.VSHelper
{
    /// <summary>
    /// Exposed to COM under a fixed class GUID, so unmanaged clients can create it by that
    /// identity.
    /// </summary>
    [ComVisible(true)]
    [Guid("2FF6E272-4B61-339A-B308-D4815C0C0CBA")]
    public class NamespaceInfo : INamespaceInfo
    {
        /// <summary>
        /// Used for every reflection query. DeclaredOnly limits each call to members declared on
        /// that exact type, which is why GetImplementations walks the base chain itself.
        /// </summary>
        static private BindingFlags	binding = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.Static;
        static private Assembly ass;
        static private ArrayList wholeArrayList;
        static private ArrayList namespaceArrayList;
        /// <summary>
        /// Kind codes are stored in nType and appended after the '|' in member strings. They are
        /// part of the returned data, so changing one changes the values callers receive.
        /// </summary>
        static int ENTITYTYPE_METHOD = 0;
        static int ENTITYTYPE_CLASS = 1;
        static int ENTITYTYPE_ENUM = 5;
        static int ENTITYTYPE_VALUETYPE = 6;
        static int ENTITYTYPE_NAMESPACE = 7;
        static int ENTITYTYPE_DELEGATE = 8;
        static int ENTITYTYPE_INTERFACE = 9;
        static int ENTITYTYPE_EVENT = 10;
        static int ENTITYTYPE_PROPERTY = 11;
        static int ENTITYTYPE_FIELD = 12;
        static int ENTITYTYPE_MEMBER = 13;
        /// <summary>
        /// STR_BASETYPE is the parent namespace given to top-level namespace segments. STR_UNKNOWN
        /// is the one given to types whose Namespace is null.
        /// </summary>
        static string STR_BASETYPE = "!!BASE!!";
        static string STR_UNKNOWN = "!!UNKNOWN!!";
        /// <summary>
        /// Compared against the string form of a class's direct base type to mark that class as a
        /// delegate.
        /// </summary>
        static string STR_DELEGATE = "System.Delegate";
        static string STR_MULTICASTDELEGATE = "System.MulticastDelegate";

        /// <summary>
        /// One row of the flattened list: a namespace segment or a type, its parent namespace, and
        /// its kind code. Type rows also hold their member strings, while namespace rows hold null.
        /// </summary>
        public struct ClassMethodInfo : IComparable
        {
            public string strClassName;
            public string strNamespace;
            public int nType;
            public ArrayList listMethods;

            /// <summary>
            /// Orders rows by strClassName alone, so ArrayList.Sort ignores namespace and kind. The
            /// cast assumes only ClassMethodInfo rows are compared.
            /// </summary>
            public int CompareTo(object obj)
            {
                return strClassName.CompareTo(((NamespaceInfo.ClassMethodInfo)obj).strClassName);
            }
        }
        
        #region INamespaceInfo Members

        /// <summary>
        /// Namespace rows carry a null member list, so they report zero members rather than
        /// throwing.
        /// </summary>
        public int GetMethodCount(int count)
        {
            if (((NamespaceInfo.ClassMethodInfo)wholeArrayList[count]).listMethods == null)
                return 0;
            else
                return ((NamespaceInfo.ClassMethodInfo)wholeArrayList[count]).listMethods.Count;
        }

        public string GetClassNameInfo(int count)
        {
            return ((NamespaceInfo.ClassMethodInfo)wholeArrayList[count]).strClassName;
        }

        public int GetType(int count)
	    {
            return ((NamespaceInfo.ClassMethodInfo)wholeArrayList[count]).nType;
	    }

        public string GetNamespace(int count)
        {
            return ((NamespaceInfo.ClassMethodInfo)wholeArrayList[count]).strNamespace;
        }
        
        /// <summary>
        /// Returns a "Name|kindcode" string such as "ToString|0". It is only valid for methodCount
        /// below GetMethodCount(classCount), which is zero for namespace rows.
        /// </summary>
        public string GetMethodInfo(int classCount, int methodCount)
        {
            return ((NamespaceInfo.ClassMethodInfo)wholeArrayList[classCount]).listMethods[methodCount].ToString();            
        }

        public int GetCount()
        {
            // The list is created in InterrogateAssembly, so this needs at least one prior call to
            // it.
            return wholeArrayList.Count;
        }

        public bool InterrogateAssembly(string strFileName)
        {
            // Both lists are replaced before loading, so a failed load leaves GetCount at zero
            // instead of showing the previous assembly's rows.
            wholeArrayList = new ArrayList();
            namespaceArrayList = new ArrayList();
            bool bret = true;
            bret = LoadAssembly(strFileName);
            if (bret == false)
            {
                return bret;
            }
            // ProcessAssembly reads the static assembly set by LoadAssembly, so it may only follow
            // a successful load.
            bret = ProcessAssembly();
            return bret;
        }
        #endregion

        private static bool InNamespaceList(string name)
        {
            if (namespaceArrayList.Contains(name))
                return true;
            else
                return false;
        }

        private static bool InMethodList(ArrayList list, string name)
        {
            if (list.Contains(name))
                return true;
            else
                return false;
        }

        private static void AddToNamespaceList(string name)
        {
            namespaceArrayList.Add(name);
        }

        /// <summary>
        /// Adds a row for a dotted namespace and then, recursively, for each shorter prefix. For
        /// "A.B.C", point is 3, giving row C under A.B. Then "A.B" gives B under A. Then "A" has
        /// point -1, so it becomes A under !!BASE!! and recursion stops.
        /// </summary>
        private static void ParseNamespace(string name)
        {
            int point;
            string final;
            string start;
            point = name.LastIndexOf(".");
            final = name.Substring(point + 1);
            start = (point < 1) ? STR_BASETYPE : name.Substring(0, point);  // the top-level segment is a base entry

            // The full dotted name is the duplicate key. Once a prefix is already listed,
            // recursion ends there, because its own parents were added along with it.
            if (InNamespaceList(name))
                return;

            ClassMethodInfo cinf = new ClassMethodInfo();
            cinf.strNamespace = start;
            cinf.strClassName = final;
            cinf.listMethods = null;
            cinf.nType = ENTITYTYPE_NAMESPACE;
            AddToNamespaceList(name);
            wholeArrayList.Add(cinf);
            if (point >= 1)
                ParseNamespace(start);
        }

        private bool ProcessAssembly()
        {
            Type[] types = ass.GetTypes();

            foreach (Type type in types)
            {
                // This variable is reused for the namespace row and then for the type row.
                // ArrayList.Add boxes a copy of the struct, so overwriting fields afterwards
                // leaves the stored row unchanged.
                ClassMethodInfo classMethodInfo = new ClassMethodInfo();

                if (type.Namespace != null)
                {
					string nsp = type.Namespace;
					if (!InNamespaceList(nsp))
					{
						// IndexOf below 1 means no dot, or a leading one, so the namespace becomes
						// a single top-level row. Dotted names go through ParseNamespace, which
						// adds every segment.
						if (nsp.IndexOf(".") < 1)
						{
							classMethodInfo.strClassName = nsp;
							classMethodInfo.strNamespace = STR_BASETYPE;
							classMethodInfo.nType = ENTITYTYPE_NAMESPACE;
							classMethodInfo.listMethods = null;
							AddToNamespaceList(nsp);
							wholeArrayList.Add(classMethodInfo);
						}
						else
						{
							ParseNamespace(nsp);
						}
					}
                }

                // Do the real work
                classMethodInfo.strClassName = type.Name;
                if (type.Namespace != null) 
                    classMethodInfo.strNamespace = type.Namespace;
                else
                    classMethodInfo.strNamespace = STR_UNKNOWN;

                // These names are skipped only after their namespace rows were added, so such a
                // namespace can appear with no types under it.
                if (classMethodInfo.strClassName == "ThisAssembly" || classMethodInfo.strClassName == "AssemblyRef")
                    continue;
                // Type.IsPublic is false for nested types, so only public top-level types get
                // rows.
                if (type.IsPublic)
                {
                    if (type.IsClass)
                    {
                        classMethodInfo.listMethods = GetImplementations(type); 
                        if (type.BaseType != null)
                        {
                            // Only the direct base type's full name is compared.
                            if (type.BaseType.ToString() == STR_DELEGATE || type.BaseType.ToString() == STR_MULTICASTDELEGATE)
                            {
                                classMethodInfo.nType = ENTITYTYPE_DELEGATE;
                            }
                            else
                            {
                                classMethodInfo.nType = ENTITYTYPE_CLASS;
                            }
                        }
                        else
                        {
                            classMethodInfo.nType = ENTITYTYPE_CLASS;
                        }
                    }
                    else if (type.IsEnum)
                    {
                        FieldInfo[] fields;
                        classMethodInfo.nType = ENTITYTYPE_ENUM;
                        // Because the binding includes Static, the enum constants come back as
                        // fields. Special-name fields are filtered out below.
                        fields = type.GetFields(binding);
                        ArrayList proArrayList = new ArrayList();
                        string str = null;
                        foreach (FieldInfo f in fields)
                        {
                            if (!f.IsSpecialName)
                            {
                                str = f.Name;
                                str += "|" + ENTITYTYPE_MEMBER.ToString();
                                if (!InMethodList(proArrayList, str))
                                {
                                    proArrayList.Add(str);
                                }
                            }
                        }
                        // Sorted, so enum members are returned in sorted order rather than
                        // declaration order.
                        proArrayList.Sort();
                        classMethodInfo.listMethods = proArrayList;
                    }
                    else if (type.IsInterface)
                    {
                        classMethodInfo.nType = ENTITYTYPE_INTERFACE;
                        // Interfaces have a null BaseType, so only members declared on the
                        // interface itself are listed, not those of interfaces it extends.
                        classMethodInfo.listMethods = GetImplementations(type); 
                    }
                    else if (type.IsValueType)
                    {
                        classMethodInfo.nType = ENTITYTYPE_VALUETYPE;
                        classMethodInfo.listMethods = GetImplementations(type);
                    }
                    else
                    {
                        classMethodInfo.nType = ENTITYTYPE_VALUETYPE;
                        classMethodInfo.listMethods = null;
                    }
                    wholeArrayList.Add(classMethodInfo);
                }
            }
            wholeArrayList.Sort();  // sort = comparing class names only, not the namespaces - resulting in strange ordering when namespaces are present
            return true;
        }

        /// <summary>
        /// Collects the public members of a type and all its base types into sorted "Name|kindcode"
        /// strings. Each pass reads one level, then moves to BaseType until null, so classes and
        /// structs include System.Object's members. A name already present with the same kind is
        /// not added again, so overloads and overrides yield one entry. For example, two ToString
        /// overloads give only "ToString|0".
        /// </summary>
        private ArrayList GetImplementations(Type tStore)
        {
            MethodInfo[] methods;
            PropertyInfo[] properties;
            EventInfo[] events;
            FieldInfo[] fields;
            string str;
            ArrayList proArrayList = new ArrayList();

            while (tStore != null)
            {
                methods = tStore.GetMethods(binding);
                foreach (MethodInfo m in methods)
                {
                    // ignore methods that are part of property and event implementations
                    if (m.IsPublic && !m.IsSpecialName)
                    {
                        str = m.Name;
                        str += "|" + ENTITYTYPE_METHOD.ToString();
                        if (!InMethodList(proArrayList, str))
                        {
                            proArrayList.Add(str);
                        }
                    }
                }

                properties = tStore.GetProperties(binding);
                foreach (PropertyInfo p in properties)
                {
                    // Unlike methods, properties are not filtered by IsPublic here; the Public
                    // flag in binding already restricts which ones are returned.
                    if (!p.IsSpecialName)
                    {
                        str = p.Name;
                        str += "|" + ENTITYTYPE_PROPERTY.ToString();
                        if (!InMethodList(proArrayList, str))
                        {
                            proArrayList.Add(str);
                        }
                    }
                }

                events = tStore.GetEvents(binding);
                foreach (EventInfo e in events)
                {
                    if (!e.IsSpecialName)
                    {
                        str = e.Name;
                        str += "|" + ENTITYTYPE_EVENT.ToString();
                        if (!InMethodList(proArrayList, str))
                        {
                            proArrayList.Add(str);
                        }
                    }                
                }

                fields = tStore.GetFields(binding);
                foreach (FieldInfo f in fields)
                {
                    if (!f.IsSpecialName)
                    {
                        str = f.Name;
                        str += "|" + ENTITYTYPE_FIELD.ToString();
                        if (!InMethodList(proArrayList, str))
                        {
                            proArrayList.Add(str);
                        }
                    }
                }

                // Walking stops after the root type, whose BaseType is null, so the loop always
                // ends.
                if (tStore.BaseType != null)
                    tStore = tStore.BaseType;
                else
                    tStore = null;
            }
            proArrayList.Sort();
            return proArrayList;
        }

        /// <summary>
        /// Errors from Assembly.LoadFrom, such as a missing file or one that is not an assembly,
        /// are caught and reported as false. On success the assembly is kept in the shared static
        /// field for ProcessAssembly.
        /// </summary>
        bool LoadAssembly(string strFileName)
        {
            try
            {
                ass = Assembly.LoadFrom(strFileName);
                if (ass != null)
                    return true;
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
