/*
 * Names sixteen text colour values, 0 to 15, with grey spelling aliases sharing values.
 */
using System.Windows.Forms;


namespace Quabeto.Fortran
{
	#region TextColour Enumeration

	public enum TextColour
	{
		Black,
		Blue,
		Green,
		Cyan,
		Red,
		Magenta,
		Yellow,
		LtGrey,
		LtGray = 7,
		/// <summary>
		/// BoldFlag is 8, and each light colour is its base plus 8, e.g. LtRed 12 = Red 4 + 8.
		/// </summary>
		BoldFlag,
		DkGrey = 8,
		DkGray = 8,
		LtBlue,
		LtGreen,
		LtCyan,
		LtRed,
		LtMagenta,
		LtYellow,
		White
	}

	#endregion
}
