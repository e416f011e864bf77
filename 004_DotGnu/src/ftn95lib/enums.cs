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
