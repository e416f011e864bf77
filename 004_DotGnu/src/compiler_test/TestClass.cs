/*
 * Defines fixture types for compiler tests: a struct, classes with public and private fields,
 * properties, and static and instance methods. The methods take value, ref, pointer, array, enum
 * and object parameters. Most methods print their inputs to the console and return fixed values
 * such as 42, 42.0f or true, so a caller can check both the call and its result.
 */
using System;

namespace compiler_test
{
	public struct TestStruct
	{
		public int test_int;
		public double test_double;

		public int TestInt 
		{
			get {
				return test_int;
			}
		}

		/// <summary>
		/// s1 is a struct passed by value, so it is a copy. The receiver's test_int is printed
		/// first, then the argument's.
		/// </summary>
		public void Show(TestStruct s1)
		{
            System.Console.WriteLine("Showing TestStruct #"+test_int);
			System.Console.WriteLine("Showing TestStruct argument #"+s1.test_int);
		}

	}

	public class TestClass
	{
		public int v1;
		int v2;
		public string s1;
		public TestClass1 deeper;

		public TestStruct TheTestStruct;

		int some_gibber;

		public TestClass(int k1,int k2,string s)
		{
			v1=k1;
			v2=k2;
			s1 = s;
            // Assigns the static q1, so every constructor call with arguments replaces the initial
            // 54 with 173 for all instances.
            q1 = 173;
			System.Console.WriteLine("TestClass constructor ("+k1+","+k2+","+s+")");
			deeper=new TestClass1();
			deeper.key=1024;
        }

        public int tcf0()
        {
            System.Console.WriteLine("Called tcf0");
            return 42;
        }

        public static void tcf1(string s,int k)
        {
            System.Console.WriteLine("Call tcf1("+s+","+k+")");
        }

        public void tcf2(string s,int k)
        {
            System.Console.WriteLine("Call tcf1("+s+","+k+") v1="+v1);
        }

        public static int tcf3(string s)
        {
            System.Console.WriteLine("tcf3("+s+")");
            return 42;
        }

        /// <summary>
        /// Prints from aa[n-1] down to aa[0], so n = 3 prints aa[2], aa[1], aa[0]. n &lt;= 0 prints
        /// nothing, and aa must point to at least n ints.
        /// </summary>
        unsafe public static int tcf4(int *aa,int n)
        {
            while (n > 0) { System.Console.WriteLine("tcf4("+aa[n-1]+")"); n--; }
            return 42;
        }

        public void set_gibber(int k)
        {
            some_gibber = k;
        }

        public int get_gibber()
        {
            return some_gibber;
        }

        /// <summary>
        /// Leaves deeper and s1 null and every int at 0, unlike the three-argument constructor.
        /// </summary>
        public TestClass()
        {
        }

		public static int q1 = 54;

		/// <summary>
		/// Sums with int arithmetic, so in an unchecked context 2147483647+1 wraps to -2147483648.
		/// </summary>
		public static int MyTestFunction(int x1,int x2)
		{
			string something="Version 1";
			System.Console.WriteLine("Test function: value is "+something);
			return x1+x2;
		}

		public static float MyTestFunction1()
		{
			string something="Version 1";
			System.Console.WriteLine("Test function: value is "+something);
			return 42.0f;
		}

		public static double MyTestFunction2()
		{
			string something="Version 1";
			System.Console.WriteLine("Test function: value is "+something);
			return 42.0;
		}

		public static bool MyTestFunction3()
		{
			string something="Version 1";
			System.Console.WriteLine("Test function: value is "+something);
			return true;
		}

		public static void MyTestFunction4()
		{
			string something="Version 1";
			System.Console.WriteLine("Test function: value is "+something);
		}

        public static void PrintMyString1(string s,int k)
        {
            System.Console.WriteLine("My string is "+s+" and k="+k);
        }

        public static void PrintMyString(string s)
        {
            System.Console.WriteLine("My string is "+s);
        }

		public static void MyTestSubroutine(int k)
		{
			System.Console.WriteLine("Test subroutine: value is "+k);
		}

		/// <summary>
		/// Prints both values before adding. With a=2 and b=3 it prints "a=2,  b=3" and leaves a=5
		/// and b=3.
		/// </summary>
		public void MyAdder(ref int a,ref int b)
		{
			System.Console.WriteLine("a="+a+",  b="+b);
			a=a+b;
		}

		/// <summary>
		/// A null array makes the foreach throw.
		/// </summary>
		public static void MyTestSubroutine1(int[] k)
		{
			System.Console.WriteLine("Test subroutine1:");
			foreach (int y in k) 
			{
				System.Console.WriteLine(y);
			}
		}

		/// <summary>
		/// Prints the numeric value of the flags, so combined flags appear as one integer.
		/// </summary>
		public static void EnumeratorArg(System.Reflection.FieldAttributes attr)
		{
			System.Console.WriteLine((int)attr);
		}

		/// <summary>
		/// An int argument binds to the int overload at compile time, and other types come here
		/// boxed.
		/// </summary>
		public static void MyTestSubroutine(object k)
		{
			System.Console.WriteLine("Test subroutine: value is "+k);
		}

	}

	public class TestClass1
	{
		public int key;

		/// <summary>
		/// Always 17, whatever key holds.
		/// </summary>
		public int key_value
		{
			get {
				return 17;
			}

		}

	}

	public class TestClass2
	{
		public int scalar_value;
		public int[,] arr;
	}

}
