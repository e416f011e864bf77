/*
 * Enums that model Fortran values: Logical1 to Logical4 are 1-, 2-, 4- and 8-byte integers with
 * FALSE=0 and TRUE=1, while Character, FunctionType and AlternateReturnType each hold one zero
 * member.
 */
namespace Quabeto.Fortran
{
	#region Enumerations
	public enum Logical1 : byte
	{
		FALSE=0,
		TRUE=1
	}

	public enum Logical2 : short
	{
		FALSE=0,
		TRUE=1
	}

	public enum Logical3 : int
	{
		FALSE=0,
		TRUE=1
	}

	public enum Logical4 : long
	{
		FALSE=0,
		TRUE=1
	}

	public enum Character : byte
	{
		data=0
	}

	public enum FunctionType : int
	{
		data=0
	}

	public enum AlternateReturnType : int
	{
		data=0
	}
	#endregion
}
