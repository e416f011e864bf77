// Yet another way of handling variable length strings within .NET
using System.Text;

namespace Quabeto.Fortran
{
    /// <summary>
    /// vary strings for .NET
    /// </summary>
	public sealed class VString
	{
		/// <summary>
		/// Public and settable, so it can hold null. Length, the indexer and Chars then throw
		/// NullReferenceException.
		/// </summary>
		public string val;

		// constructors

		public VString()
		{
			val="";
		}

		public VString(string s) 
		{
			// Keeps the given reference as is, including null.
			val=s;
		}

		public VString(char[] c)
		{
            val = new string(c);
        }

        /// <summary>
        /// Reads bytes up to the first zero byte and decodes them with the system default code
        /// page.
        /// </summary>
        public unsafe VString(sbyte *s)
        {
            val = new string(s);
        }

		public VString(char c,int n)
		{
			val=new string(c,n);
		}

        /// <summary>
        /// m is the start offset into the buffer and n the number of chars taken from there.
        /// </summary>
        public unsafe VString(char *c,int m,int n)
        {
            val = new string(c,m,n);
        }

		public VString(char[] c,int m,int n)
		{
			val=new string(c,m,n);
		}

        public unsafe VString(sbyte *s,int m,int n)
        {
			val=new string(s,m,n);
        }

        public unsafe VString(sbyte *s,int m,int n,Encoding e)
        {
        	val=new string(s,m,n,e);
	    }

		public char this[int index]
		{
			get {
				return val[index];
			}
		}

		public char Chars(int index)
		{
            return val[index];
	    }

		public int Length
		{
            get {
                return val.Length;
            }
        }

        public override string ToString()
        {
            return val;
        }

        public static implicit operator VString(string str)
        {
            return new VString(str);
        }

        /// <summary>
        /// Returns the wrapped field directly, so converting a null VString throws.
        /// </summary>
        public static implicit operator string(VString str)
        {
        	return str.val;
	   }

	}

}
