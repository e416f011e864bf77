using System;

namespace Quabeto.Fortran {
    /// <summary>
    /// Identifies that a .NET module is a Quabeto Fortran module.
    /// </summary>
    public class QuabetoFortranAssembly : Attribute { }

    public class DebugInfoAttribute : Attribute {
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

    public class QuabetoUserInfoAttribute : Attribute {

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
