/*
 * Defines a struct and three classes whose members mostly print a line to the console and return
 * fixed or simple values. Together they cover public fields, read-only properties, static and
 * instance methods, and a range of return types. Arguments include ref, raw pointer, array, enum,
 * struct and object, and MyTestSubroutine is overloaded.
 */
using System;

namespace compiler_test
{
	public struct TestStruct
	{
		public Int32 test_int;
		public double test_double;
		public Int32 TestInt
		{
			get { return test_int; }
		}
		/// <summary>
		/// Prints the receiver's test_int and then the argument's, which shows the two values side
		/// by side.
		/// </summary>
		public void Show(TestStruct s1)
		{
			Console.WriteLine("Showing TestStruct #" + test_int);
			Console.WriteLine("Showing TestStruct argument #" + s1.test_int);
		}
	}
	public class TestClass
	{
		public Int32 v1;
		private Int32 v2;
		public String s1;
		public TestClass1 deeper;
		public TestStruct TheTestStruct;

		private Int32 some_gibber;

		/// <summary>
		/// Resets the static q1 from 54 to 173, so q1 shows whether this constructor has run. It
		/// also creates deeper with key 1024, whereas the parameterless constructor leaves deeper
		/// null.
		/// </summary>
		public TestClass(Int32 k1, Int32 k2, String s)
		{
			v1 = k1;
			v2 = k2;
			s1 = s;
			q1 = 173;
			Console.WriteLine("TestClass constructor (" + k1 + "," + k2 + "," + s + ")");
			deeper = new TestClass1();
			deeper.key = 1024;
		}

		public Int32 tcf0()
		{
			Console.WriteLine("Called tcf0");
			return 42;
		}

		public static void tcf1(String s, Int32 k)
		{
			Console.WriteLine("Call tcf1(" + s + "," + k + ")");
		}

		public void tcf2(String s, Int32 k)
		{
			Console.WriteLine("Call tcf1(" + s + "," + k + ") v1=" + v1);
		}

		public static Int32 tcf3(String s)
		{
			Console.WriteLine("tcf3(" + s + ")");
			return 42;
		}

		/// <summary>
		/// Prints the n ints at aa in reverse, from aa[n-1] down to aa[0]. An n of zero or less
		/// prints nothing.
		/// </summary>
		unsafe public static Int32 tcf4(Int32 *aa, Int32 n)
		{
			while (n > 0)
			{
				Console.WriteLine("tcf4(" + aa[n-1] + ")");
				n--;
			}
			return 42;
		}
		
		public void set_gibber(Int32 k)
		{
			some_gibber = k;
		}
		
		public Int32 get_gibber()
		{
			return some_gibber;
		}

		public TestClass()
		{
		}

		public static Int32 q1 = 54;

		public static Int32 MyTestFunction (Int32 x1, Int32 x2)
		{
			String s = "Version 1";
			Console.WriteLine("Test function: value is "+s);
			return (x1+x2);
		}

		public static Single MyTestFunction1 ()
		{
			String s = "Version 1";
			Console.WriteLine("Test function: value is "+s);
			return (42);
		}

		public static Double MyTestFunction2 ()
		{
			String s = "Version 1";
			Console.WriteLine("Test function: value is "+s);
			return (42);
		}

		public static bool MyTestFunction3 ()
		{
			String s = "Version 1";
			Console.WriteLine("Test function: value is "+s);
			return true;
		}

		public static void MyTestFunction4 ()
		{
			String s = "Version 1";
			Console.WriteLine("Test function: value is "+s);
		}

		public static void PrintMyString1 (String s, Int32 k) 
		{
			Console.WriteLine("My string is " + s + " and k=" + k);
		}

		public static void PrintMyString (String s) 
		{
			Console.WriteLine("My string is " + s);
		}

		public static void MyTestSubroutine (Int32 k) 
		{
			Console.WriteLine("Test subroutine: value is " + k);
		}

		/// <summary>
		/// Prints both values and then adds b into a through the reference, so a=2, b=3 leaves a=5
		/// and b=3.
		/// </summary>
		public void MyAdder (ref Int32 a, ref Int32 b) 
		{
			Console.WriteLine("a="+a+",  b="+b);
			a+=b;
		}
		
		public static void MyTestSubroutine1 (Int32 []k) 
		{
			Console.WriteLine("Test subroutine1:");
			foreach (int item in k)
				Console.WriteLine(item);
		}
		/// <summary>
		/// Prints the enum's underlying integer rather than its name.
		/// </summary>
		public static void EnumeratorArg(System.Reflection.FieldAttributes attr)
		{
			Console.WriteLine((int) attr);
		}

		/// <summary>
		/// An Int32 argument binds to the Int32 overload, and any other type comes here.
		/// </summary>
		public static void MyTestSubroutine (Object k) 
		{
			Console.WriteLine("Test subroutine: value is " + k);
		}
	}
	public class TestClass1
	{
		public Int32 key;
		public Int32 key_value
		{
			get 
			{
				// Returns 0x11 regardless of key.
				return 0x11;
			}
		}
	}
	public class TestClass2
	{
		public Int32 scalar_value;
		public Int32[,] arr;
	}

}
