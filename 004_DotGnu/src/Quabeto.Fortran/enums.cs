namespace Quabeto.Fortran
{
	using System.Windows.Forms;

	public enum AlternateReturnType
	{
		data,
	}

	public enum Character : byte
	{
		data,
	}

	public enum FunctionType
	{
		data,
	}

	/// <summary>
	/// Logical1 to Logical4 differ only in storage width (1, 2, 4 and 8 bytes). In each, FALSE is 0
	/// and TRUE is 1.
	/// </summary>
	public enum Logical1 : byte
	{
		FALSE,
		TRUE,
	}

	public enum Logical2 : short
	{
		FALSE,
		TRUE,
	}

	public enum Logical3 : int
	{
		FALSE,
		TRUE,
	}

	public enum Logical4 : long
	{
		FALSE,
		TRUE,
	}

	// Fortran default INTEGER and LOGICAL (4 bytes), as exported routines declare them.
	// GUESS: the default LOGICAL is the 4-byte one, like Logical3.
	public enum Integer : int
	{
	}

	public enum Logical : int
	{
		FALSE,
		TRUE,
	}

	public enum TextColour 
	{
		Black=0,	
		Blue,	
		Green,	
		Cyan,	
		Red,	
		Magenta, 
		Yellow, 
		LtGrey, 
		LtGray=LtGrey, 
		/// <summary>
		/// BoldFlag is 8. Adding it to a colour 1..7 gives that colour's light form, e.g. Blue 1 +
		/// 8 = LtBlue 9, and White is 15.
		/// </summary>
		BoldFlag, 
		DkGrey=BoldFlag, 
		DkGray=BoldFlag, 
		LtBlue, 
		LtGreen, 
		LtCyan, 
		LtRed, 
		LtMagenta, 
		LtYellow, 
		White
    }

}
