using System;
using System.IO;
using System.Threading;
using System.Collections;
using System.Runtime.InteropServices;
using FTN95;

namespace Quabeto.Fortran
{
    using static ftn95lib.intrinsics;

	public sealed partial class RTLibrary1
	{
		unsafe public static void mz()
		{
			throw new NotImplementedException("RTLibrary1.mz");
		}

		unsafe public static void mt(int action)
		{
			throw new NotImplementedException("RTLibrary1.mt");
		}

		unsafe public static void mu(int fcode, int typecode, sbyte *value, int length)
		{
			throw new NotImplementedException("RTLibrary1.mu");
		}

		unsafe public static void mu(int fcode, int typecode, int value, int length)
		{
			throw new NotImplementedException("RTLibrary1.mu");
		}

		unsafe public static void nk(int ierr, sbyte *srname, int flag)
		{
			throw new NotImplementedException("RTLibrary1.nk");
		}

		unsafe public static Unit *oz(UnitList *list, int unit_number)
		{
			throw new NotImplementedException("RTLibrary1.oz");
		}

		unsafe public static Unit *ol(int unit_number, int wantbuffer)
		{
			throw new NotImplementedException("RTLibrary1.ol");
		}

		unsafe public static void os(UnitList *list)
		{
			throw new NotImplementedException("RTLibrary1.os");
		}

		unsafe public static void mx(IO_type *io, int size, int flag)
		{
			throw new NotImplementedException("RTLibrary1.mx");
		}

		unsafe public static int qx(Exception e, int operation)
		{
			throw new NotImplementedException("RTLibrary1.qx");
		}

		unsafe public static void rt()
		{
			throw new NotImplementedException("RTLibrary1.rt");
		}

		unsafe public static int sd(ref sbyte *line, int level, int flag)
		{
			throw new NotImplementedException("RTLibrary1.sd");
		}

		unsafe public static void pj()
		{
			throw new NotImplementedException("RTLibrary1.pj");
		}

		unsafe public static void RSF1__(int advanceAd, int advanceIn, int advanceLen)
		{
			throw new NotImplementedException("RTLibrary1.RSF1__");
		}

		unsafe public static void RSU1__()
		{
			throw new NotImplementedException("RTLibrary1.RSU1__");
		}

		unsafe public static void RDU1__()
		{
			throw new NotImplementedException("RTLibrary1.RDU1__");
		}

		unsafe public static void RNML__()
		{
			throw new NotImplementedException("RTLibrary1.RNML__");
		}

		unsafe public static void WNML__()
		{
			throw new NotImplementedException("RTLibrary1.WNML__");
		}

		unsafe public static void IO_open(int recLen, int accessAd, int accessIn, int blankAd, int blankIn, int formAd, int formIn, int statusAd, int statusIn, int treenameAd, int treenameIn, int filetypeAd, int filetypeIn, int devAd, int devIn, int shareAd, int shareIn, int positionAd, int positionIn, int actionAd, int actionIn, int delimAd, int delimIn, int padAd, int padIn, int accessLen, int blankLen, int formLen, int statusLen, int treenameLen, int filetypeLen, int shareLen, int positionLen, int actionLen, int delimLen, int padLen)
		{
			throw new NotImplementedException("RTLibrary1.IO_open");
		}

		unsafe public static void IO_inquire(int unitIn, short numberIn, int numberAd, int accessAd, int blankAd, int existAd, int treenameAd, int directAd, int formAd, int formattedAd, int unformattedAd, int nameAd, int sequentialAd, int nameIn, int namedAd, int openedAd, short reclType, int reclAd, short nextrecType, int nextrecAd, int funitAd, int transparentAd, int shareAd, int positionAd, int actionAd, int delimAd, int padAd, int readwriteAd, int readeqlAd, int writeeqlAd, int accessLen, int blankLen, int treenameLen, int directLen, int formLen, int formattedLen, int unformattedLen, int nameLen, int sequentialLen, int transparentLen, int shareLen, int positionLen, int actionLen, int delimLen, int padLen, int readwriteLen, int readeqlLen, int writeeqlLen)
		{
			throw new NotImplementedException("RTLibrary1.IO_inquire");
		}

		unsafe public static void pd(int statusAd, int statusIn, int renameAd, int renameIn, int statusLen, int renameLen)
		{
			throw new NotImplementedException("RTLibrary1.pd");
		}

		unsafe public static void pg()
		{
			throw new NotImplementedException("RTLibrary1.pg");
		}

		unsafe public static void ph()
		{
			throw new NotImplementedException("RTLibrary1.ph");
		}

		unsafe public static void pi()
		{
			throw new NotImplementedException("RTLibrary1.pi");
		}

		unsafe public static void I_WSF_main(sbyte *variable, int n)
		{
			throw new NotImplementedException("RTLibrary1.I_WSF_main");
		}

		unsafe public static void R_WSF_main(sbyte *variable, int n)
		{
			throw new NotImplementedException("RTLibrary1.R_WSF_main");
		}

		unsafe public static void L_WSF_main(sbyte *variable, int n)
		{
			throw new NotImplementedException("RTLibrary1.L_WSF_main");
		}

		unsafe public static void I_RSF_main(sbyte *variable, int n)
		{
			throw new NotImplementedException("RTLibrary1.I_RSF_main");
		}

		unsafe public static void R_RSF_main(sbyte *variable, int n)
		{
			throw new NotImplementedException("RTLibrary1.R_RSF_main");
		}

		unsafe public static void L_RSF_main(sbyte *variable, int n)
		{
			throw new NotImplementedException("RTLibrary1.L_RSF_main");
		}

		unsafe public static void CH__WSF(sbyte *ch, int *n, int ch_len)
		{
			throw new NotImplementedException("RTLibrary1.CH__WSF");
		}

		unsafe public static void CH__RSF(sbyte *ch, int *n, int ch_len)
		{
			throw new NotImplementedException("RTLibrary1.CH__RSF");
		}

		unsafe public static void C8__WSF(complex *variable, int *n)
		{
			throw new NotImplementedException("RTLibrary1.C8__WSF");
		}

		unsafe public static void CD__WSF(double_complex *variable, int *n)
		{
			throw new NotImplementedException("RTLibrary1.CD__WSF");
		}

		unsafe public static void CX__WSF(long_double_complex *variable, int *n)
		{
			throw new NotImplementedException("RTLibrary1.CX__WSF");
		}

		unsafe public static void C8__RSF(complex *variable, int *n)
		{
			throw new NotImplementedException("RTLibrary1.C8__RSF");
		}

		unsafe public static void CD__RSF(double_complex *variable, int *n)
		{
			throw new NotImplementedException("RTLibrary1.CD__RSF");
		}

		unsafe public static void CX__RSF(long_double_complex *variable, int *n)
		{
			throw new NotImplementedException("RTLibrary1.CX__RSF");
		}

		unsafe public static void XSUX__(sbyte *addr, int *count, ref short elemSize, int charLen)
		{
			throw new NotImplementedException("RTLibrary1.XSUX__");
		}

		unsafe public static void WSF2__()
		{
			throw new NotImplementedException("RTLibrary1.WSF2__");
		}

		unsafe public static void WSF3__()
		{
			throw new NotImplementedException("RTLibrary1.WSF3__");
		}

		unsafe public static void WSU2__()
		{
			throw new NotImplementedException("RTLibrary1.WSU2__");
		}

		unsafe public static void WDU2__()
		{
			throw new NotImplementedException("RTLibrary1.WDU2__");
		}

		unsafe public static void READ_TABS__(int *stream)
		{
			throw new NotImplementedException("RTLibrary1.READ_TABS__");
		}

		unsafe public static void OPEN_TO_PRINTER__(int *lu)
		{
			throw new NotImplementedException("RTLibrary1.OPEN_TO_PRINTER__");
		}

		unsafe public static void OPEN_TO_HTML_PRINTER__(int *lu)
		{
			throw new NotImplementedException("RTLibrary1.OPEN_TO_HTML_PRINTER__");
		}

		unsafe public static void OPEN_TO_EDIT_BOX__(int *lu, int *edit_info)
		{
			throw new NotImplementedException("RTLibrary1.OPEN_TO_EDIT_BOX__");
		}

		unsafe public static void GET_CURRENT_FORTRAN_UNIT__(short *lu)
		{
			throw new NotImplementedException("RTLibrary1.GET_CURRENT_FORTRAN_UNIT__");
		}

		unsafe public static void GET_CURRENT_FORTRAN_IO__(short *iunit, int *recn, int *recl, short *status, int *nchs)
		{
			throw new NotImplementedException("RTLibrary1.GET_CURRENT_FORTRAN_IO__");
		}

		unsafe public static void no(sbyte *fname, int filenamelength, ref short fhandle, ref short error_code, int mode, int create)
		{
			throw new NotImplementedException("RTLibrary1.no");
		}

		unsafe public static void np(ref short fhandle, ref short error_code, int flag)
		{
			throw new NotImplementedException("RTLibrary1.np");
		}
	}
}
