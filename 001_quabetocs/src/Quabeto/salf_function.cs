using System;
using System.Linq;

using System.Reflection;
using System.Reflection.Emit;

namespace Quabeto
{
    public sealed class salf_function
    {
        // An internal function identifier, each *function* has a pre- and post-compile state,
        // these two can be the same if there is no substitution. The same can also occur if
        // this is an existing external function.
        public String name;

        // This is the file extracted from the main program build objects. It is used to
        // add file path management to this type.
        public String dbk_file;
        public String source_file;

        // Flags to indicate to the linker how to treat this function.
        public bool main_program;
        public bool in_salflibc;
        public bool in_library;
        public bool is_stdcall;
        public bool is_checked;
        public bool is_CPP;

        // This is used to compare sets of arguments. It stores the correct order of the
        // arguments.
        public Type[] argument_types;

        // This is used to look up the correct function set for a call. The function call
        // hash table uses this string as the lookup key.
        public String argument_signature;

        // This boolean flag is intended to indicate to the subsequent passes that this function
        // is not subject to substitution at link time. The idea is that this function is one
        // that implements a library function and therefore there is no point checking it or
        // building shadow functions or doing any complex argument matching between functions.
        public bool synthesised;
        // This is the original structural function, it provides the template for skeleton
        // function compilation.
        public MethodInfo function;

        /// <summary>
        /// dbk_file and source_file take the Linker's current source at construction, so create
        /// this object while that source is being processed; later changes in Linker do not update
        /// them.
        /// </summary>
        public salf_function(String fname)
        {
            name = fname;
            dbk_file = Linker.current_dbk_source;
            source_file = Linker.CurrentSourceFileName;
        }
        /// <summary>
        /// Null whenever function is null or is a MethodInfo that is not a MethodBuilder, because
        /// the as cast does not throw.
        /// </summary>
        public System.Reflection.Emit.MethodBuilder function_builder
        {
            get { return function as MethodBuilder; }
        }
    }
}
