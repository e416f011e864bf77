/*
 * Declares custom attributes that carry data for Quabeto Fortran modules. Each attribute with
 * constructor arguments stores them unchanged in public fields, with no checks, so a reader gets
 * back exactly what the attribute use wrote. Most hold one string or byte array. The export and
 * resolve attributes hold a name plus a convention string. The user-info attribute stores one of
 * several scalar or array types in an object.
 */
using System;

namespace Quabeto.Fortran {
    /// <summary>
    /// Identifies that a .NET module is a Quabeto Fortran module.
    /// </summary>
    public class QuabetoFortranAssembly : Attribute { }

    public class DebugInfoAttribute : Attribute {
        /// <summary>
        /// Holds the array object that was passed in, not a copy, so later writes to that array
        /// show through this field.
        /// </summary>
        public byte[] Info;
        public DebugInfoAttribute(byte[] p) {
            Info = p;
        }
    }

    public class DebugGlobalInfoAttribute : Attribute {
        public byte[] Info;
        public DebugGlobalInfoAttribute(byte[] p) {
            Info = p;
        }
    }

    public class QuabetoArgumentInfoAttribute : Attribute {
        public string Info;
        public QuabetoArgumentInfoAttribute(string p) {
            Info = p;
        }
    }

    public class QuabetoInterfaceMethodAttribute : Attribute {
        public string Parent;
        public QuabetoInterfaceMethodAttribute(string p) {
            Parent = p;
        }
    }

    public class QuabetoArgumentInOutAttribute : Attribute {
        public string Info;
        public QuabetoArgumentInOutAttribute(string p) {
            Info = p;
        }
    }

    // A routine that a host (e.g. dbk_link) exports under a Fortran name and calling convention.
    public class QuabetoExportAttribute : Attribute {
        public string Name;
        /// <summary>
        /// Kept as free text; nothing here limits which convention names are allowed.
        /// </summary>
        public string Convention;
        public QuabetoExportAttribute(string name, string convention) {
            Name = name;
            Convention = convention;
        }
    }

    // A host method that runs when a linked program refers to the routine of that name.
    public class QuabetoResolveAttribute : Attribute {
        public string Name;
        public string Convention;
        public QuabetoResolveAttribute(string name, string convention) {
            Name = name;
            Convention = convention;
        }
    }

    public class QuabetoUserInfoAttribute : Attribute {

        /// <summary>
        /// Typed as object so one field can hold the argument of any overload. A scalar such as 5
        /// is boxed as int, so a reader must test the runtime type, for example Info is int[],
        /// before casting.
        /// </summary>
        public object Info;

        public QuabetoUserInfoAttribute(int val) { Info = val; }
        public QuabetoUserInfoAttribute(long val) { Info = val; }
        public QuabetoUserInfoAttribute(float val) { Info = val; }
        public QuabetoUserInfoAttribute(double val) { Info = val; }
        public QuabetoUserInfoAttribute(bool val) { Info = val; }
        public QuabetoUserInfoAttribute(string val) { Info = val; }
        public QuabetoUserInfoAttribute(int[] val) { Info = val; }
        public QuabetoUserInfoAttribute(long[] val) { Info = val; }
        public QuabetoUserInfoAttribute(float[] val) { Info = val; }
        public QuabetoUserInfoAttribute(double[] val) { Info = val; }
        public QuabetoUserInfoAttribute(bool[] val) { Info = val; }
        public QuabetoUserInfoAttribute(string[] val) { Info = val; }
    }
}
