using System;
using System.IO;
using Quabeto.Fortran;
using Xunit;

namespace Quabeto.Tests
{
    public class RuntimeStartTests
    {
        [Fact]
        public void FirstUseRunsInitLibraryAgainstTheStandIn()
        {
            // SetColour goes through InitLibrary (first use of RTLibrary) to the SALFLIBC stand-in,
            // which answers with the colour it held before.
            RTLibrary.InitLibrary();
            // SetColour returns the previous colour, so setting Green returns Red.
            TextColour first = ColourConsole.SetColour(TextColour.Red);
            Assert.Equal(TextColour.Red, ColourConsole.SetColour(TextColour.Green));
            // The colour held before is put back so later tests start from it.
            ColourConsole.SetColour(first);
        }

        [Fact]
        public void AnUnhandledExceptionIsReportedWithoutTheWindowsRegistryKey()
        {
            // Mono has no .NETFramework key: the report still goes through (to the stand-in's stderr).
            RTLibrary.ReportUnhandledException(new InvalidOperationException("reported"));
        }
    }
}
