/*
 * Checks the runtime's ending and reporting paths from the outside, by starting mono, mcs or
 * script and reading exit code, standard output and standard error. LinkP links a program into a
 * fresh folder and copies Driver.exe there. Driver.exe is compiled once from DriverSource and
 * shared through the lazy field. Start strips carriage returns, so every expectation uses plain
 * "\n" line ends. Print("after") serves as a marker: whether it appears tells whether the program
 * went on past the call under test.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;
using static Quabeto.Tests.LinkerTests;

namespace Quabeto.Tests
{
    // STOP, PAUSE, the unhandled-exception report, the colour console and exit, each in a process of its own: a
    // program linked by dbk_link, or Driver (below, compiled with mcs beside it) where a window's button must be
    // pressed or a Quabeto call has no DBK form. Windows need a display: run under xvfb-run.
    public class ConsoleAndExitTests
    {
        const string DriverSource = @"
using System; using System.IO; using System.Threading; using System.Windows.Forms; using Quabeto.Fortran;
class Driver {
    // a[0] on/off: SALFLIBC allowed; a[1] run (p.exe), quabeto/clr (report such an exception) or colour;
    // a[2], a[3]: the start of a window's title and the button to press in it.
    static void Main(string[] a) {
        RTLibrary.Options.SetAllowSalflibc(a[0] == ""on"" ? 1 : 0);
        if (a.Length > 3) new Thread(() => Press(a[2], a[3])) { IsBackground = true }.Start();
        if (a[1] == ""run"") { AppDomain.CurrentDomain.ExecuteAssembly(""p.exe""); return; }
        if (a[1] == ""colour"") {
            TextWriter w = new ColourConsole();
            TextColour f = ColourConsole.SetColour(TextColour.Red), b = ColourConsole.SetBackground(TextColour.LtBlue);
            int x = -1, y = -1;
            ColourConsole.SetCursorPos(3, 4);
            ColourConsole.GetCursorPos(ref x, ref y);
            ColourConsole.PauseMode = 1;
            w.Write(""text""); w.Write('!');
            w.Write("" {0} {1} {2},{3} {4} {5}"", (int)f, (int)b, x, y, ColourConsole.IsRedirected, ColourConsole.Width);
            return;
        }
        try { throw a[1] == ""quabeto"" ? (Exception)new RuntimeException(""12: bad"") : new InvalidOperationException(""bad""); }
        catch (Exception e) { RTLibrary.ReportUnhandledException(e); }
        Console.WriteLine(""ended"");
    }
    // Writes the window's title and its controls' texts, then presses the button; no such window in 20 s: exit 2.
    static void Press(string title, string button) {
        for (int n = 0; n < 200; n++, Thread.Sleep(100))
            foreach (Form f in Application.OpenForms)
                if (f.Text.StartsWith(title)) {
                    f.Invoke((MethodInvoker)delegate {
                        Console.WriteLine(""["" + f.Text + ""]"");
                        foreach (Control c in f.Controls) Console.WriteLine(c is TextBox ? string.Join(""|"", ((TextBox)c).Lines) : c.Text);
                        foreach (Control c in f.Controls) if (c is Button && c.Text == button) ((Button)c).PerformClick();
                    });
                    return;
                }
        Console.WriteLine(""no window""); Environment.Exit(2);
    }
}";
        /// <summary>
        /// Driver is compiled only the first time a test needs it, in a folder of its own, against
        /// ftn95lib.dll from the build output. Its bytes are kept so that each LinkP can copy it
        /// in. On a compile failure the assertion shows mcs's output.
        /// </summary>
        static readonly Lazy<byte[]> driver = new Lazy<byte[]>(() =>
        {
            string dir = Path.Combine(Path.GetTempPath(), "driver_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "Driver.cs"), DriverSource);
            var (rc, stdout, stderr) = Start(dir, "mcs", "-r:\"" + Path.Combine(bin, "ftn95lib.dll") + "\" -r:System.Windows.Forms.dll Driver.cs", "");
            Assert.True(rc == 0, stdout + stderr);
            return File.ReadAllBytes(Path.Combine(dir, "Driver.exe"));
        });

        // Runs a command in dir, fed input, with environment variables NAME=value; fails after a minute.
        static (int, string, string) Start(string dir, string file, string args, string input, params string[] env)
        {
            var psi = new ProcessStartInfo(file, args)
            {
                WorkingDirectory = dir, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true
            };
            // The split is at the first '=', so a value may itself contain '='. "SALFENVAR=" sets
            // the variable to an empty value.
            foreach (string e in env) psi.EnvironmentVariables[e.Substring(0, e.IndexOf('='))] = e.Substring(e.IndexOf('=') + 1);
            using (Process p = Process.Start(psi))
            {
                // Both output streams are read asynchronously before any input is written.
                // Otherwise a child that fills one pipe would block while the test waits on it.
                var stdout = p.StandardOutput.ReadToEndAsync();
                var stderr = p.StandardError.ReadToEndAsync();
                p.StandardInput.Write(input);
                // Closing standard input lets a program that reads to the end of input go on.
                p.StandardInput.Close();
                // A process still running after a minute is killed, and the assertion below then
                // fails with the command line.
                if (!p.WaitForExit(60000)) p.Kill();
                Assert.True(p.HasExited && stdout.Wait(5000) && stderr.Wait(5000), "timed out: " + file + " " + args);
                return (p.ExitCode, stdout.Result.Replace("\r", ""), stderr.Result.Replace("\r", ""));
            }
        }

        // Links the main program into p.exe beside the runtime and Driver.exe; gives the folder.
        static string LinkP(byte[] main)
        {
            // Link takes the DBK images and command line, and gives the exit code, the linker's
            // output and the folder holding p.exe.
            var (rc, output, dir) = Link(new[] { main }, "f0.dbk /OUT p.exe");
            Assert.True(rc == 0, output);
            // Driver's "run" mode executes "p.exe" from its working directory, so it must sit in
            // the same folder.
            File.WriteAllBytes(Path.Combine(dir, "Driver.exe"), driver.Value);
            return dir;
        }

        // A CHARACTER constant (id 200) and its length, as the arguments of Stop and Pause.
        static byte[] Message(string s) => Cat(R(21, BYTE, BYTE_PTR), R(24, "", 200, s.Length, Encoding.ASCII.GetBytes(s)),
            R(5, ldsflda, 200), R(4, ldc_i4, s.Length));
        /// <summary>
        /// Prints a line, used as a marker after the call under test: if it appears, the program
        /// went on past that call.
        /// </summary>
        static byte[] Print(string s) => Cat(R(38, s.Length, Encoding.ASCII.GetBytes(s)), WriteLine("System.String"));

        /// <summary>
        /// The "wait" message followed by a call to Pause, shared by both Pause tests.
        /// </summary>
        static readonly byte[] Pause = Cat(Message("wait"), R(15, "Pause", VOID, 2, BYTE_PTR, INT));

        /// <summary>
        /// With no message and SALFENVAR empty, STOP ends with exit code 0 and writes nothing. The
        /// empty stderr expectation matches any text. Under "traceback", STOP surfaces as an
        /// unhandled StopException carrying the message, with exit code 1. In both cases "after"
        /// never prints.
        /// </summary>
        [Theory]
        [InlineData("", "SALFENVAR=", 0, "")]
        [InlineData("done", "SALFENVAR=traceback", 1, "Unhandled Exception:\nQuabeto.Fortran.StopException: done\n")]
        public void StopWithoutMessageEndsQuietly_UnderTracebackItThrows(string message, string env, int exit, string stderr)
        {
            string dir = LinkP(Main(Message(message), R(15, "Stop", VOID, 2, BYTE_PTR, INT), Print("after")));
            var (rc, output, errors) = Start(dir, "mono", "p.exe", "", env);
            Assert.Equal(exit, rc);
            Assert.Equal("", output);
            Assert.Contains(stderr, errors);
        }

        [Fact]
        public void PauseOnARedirectedConsoleWaitsForALine()
        {
            // The single "\n" answers the prompt. The Enter read from the pipe is not echoed, so
            // "after" follows the prompt on the same line.
            var (rc, output, errors) = Start(LinkP(Main(Pause, Print("after"))), "mono", "p.exe", "\n");
            Assert.Equal(0, rc);
            Assert.Equal("***Pause: wait\nPress ENTER to continue: after\n", output);
        }

        [Theory]
        [InlineData("OK", 0, "after\n")]
        [InlineData("Cancel", 1, "")]
        public void PauseOnATerminalAsksInAMessageBox_OkGoesOn_CancelEnds(string button, int exit, string after)
        {
            // script gives the program a terminal: the console is not redirected (standard error, where Mono's
            // X11 layer may warn, goes to a file: on the terminal it would mix with the output)
            string dir = LinkP(Main(Pause, Print("after")));
            // script -qec runs the command on a pseudo-terminal and discards the typescript to
            // /dev/null. Driver allows SALFLIBC, executes p.exe and presses the given button in
            // the window titled "Paused". The expected output lists the window's title and its OK
            // and Cancel controls. Cancel ends the program with exit code 1 before "after" is
            // printed.
            var (rc, output, errors) = Start(dir, "script", "-qec \"mono Driver.exe on run Paused " + button + " 2>stderr.txt\" /dev/null", "");
            Assert.Equal(exit, rc);
            Assert.Equal("[Paused: Driver]\nOK\nCancel\n" + after, output);
        }

        [Fact]
        public void UnhandledExceptionIsReportedOnStandardErrorThroughSalflibc()
        {
            // An empty program is linked only to get the runtime and Driver.exe into a folder. The
            // report goes to standard error as the exception's type and message followed by the
            // stack trace. "ended" shows that reporting does not end the process.
            var (rc, output, errors) = Start(LinkP(Main()), "mono", "Driver.exe on quabeto", "");
            Assert.Equal("ended\n", output);
            Assert.Matches(@"^Quabeto\.Fortran\.RuntimeException: 12: bad\n +at Driver\.Main \(", errors);
        }

        [Theory]
        [InlineData("quabeto", "Ftn95 Exception", "Quabeto.Fortran.RuntimeException", "Error 12: bad")]
        [InlineData("clr", "Common Language Runtime Exception", "System.InvalidOperationException", "bad")]
        public void WithoutSalflibcTheReportIsAWindowThatExitCloses(string kind, string header, string type, string message)
        {
            // Driver waits for the window whose title is the header and presses Exit. The window's
            // text lists the header, the exception type, the message (a runtime error's number
            // becomes "Error 12: bad") and the trace. "ended" after "Exit" shows that Driver
            // carries on once the window closes.
            var (rc, output, errors) = Start(LinkP(Main()), "mono", "Driver.exe off " + kind + " \"" + header + "\" Exit", "");
            // the stack-trace lines lose their parameter lists
            Assert.Matches("^\\[" + header + "]\n" + header + "\n" + Regex.Escape(type) + "\n" + message + "\n +at Driver\\.Main +\\[[^(\n]*\nExit\nended\n$", output);
        }

        [Theory]
        [InlineData("on", "\x1b[31m\x1b[104m\x1b[5;4Htext! 7 0 3,4 True 80")]
        [InlineData("off", "text! 7 0 -1,-1 False 0")]
        public void ColourConsoleThroughSalflibc_WithoutItTheGuardedMembersAnswerAlone(string salflibc, string expected)
        {
            // With SALFLIBC the console writes standard ANSI escape sequences: red foreground
            // (31), bright blue background (104), and the cursor moved to row 5, column 4 for
            // position (3, 4). Driver prints the colours that SetColour and SetBackground returned
            // (7 and 0), the cursor read back, the redirect flag and the width. Without SALFLIBC
            // no sequences appear, the cursor values stay at -1, and the flag and width are False
            // and 0.
            Assert.Equal(expected, Start(LinkP(Main()), "mono", "Driver.exe " + salflibc + " colour", "").Item2);
        }

        [Fact]
        public void ExitProgramClosesTheUnitsCallsTheNativeExitAndEndsWithItsStatus_TheBannerShowsOnce()
        {
            // WRITE (10, *) 42 (unit 10 is the file fort.10), left open
            byte[] write = Cat(R(21, INT, INT_PTR), R(24, "", 201, 4, BitConverter.GetBytes(10)), R(24, "", 202, 4, BitConverter.GetBytes(42)),
                R(24, "", 203, 4, BitConverter.GetBytes(1)), R(4, ldc_i4, 0x216), R(5, ldsflda, 201), R(15, "_IniWrSeqFrm", VOID, 2, INT, INT_PTR),
                R(4, ldc_i4, unchecked((int)0x80000001)), R(4, ldc_i4, 0), R(6, conv_u), R(15, "_IniWrSeqFrm", VOID, 2, INT, INT_PTR),
                R(5, ldsflda, 202), R(5, ldsflda, 203), R(15, "_WrSeqFrmI4", VOID, 2, INT_PTR, INT_PTR), R(15, "_EndWrSeqFrm", VOID, 0));
            // The banner is requested twice, but the trace must show its native entry only once.
            // ExitProgram(3) must give exit code 3, stop the program before "after", and leave
            // unit 10 flushed to fort.10. The list-directed 42 there is right-justified in 12
            // columns.
            string dir = LinkP(Main(R(15, "DisplayPersonalBanner", VOID, 0), R(15, "DisplayPersonalBanner", VOID, 0), write, Print("before"),
                R(4, ldc_i4, 3), R(15, "ExitProgram", VOID, 1, INT), Print("after")));
            // mono's trace shows the calls into SALFLIBC that it names
            var (rc, output, errors) = Start(dir, "mono", "p.exe", "",
                "MONO_ENV_OPTIONS=--trace=M:Quabeto.Fortran.RTLibrary:__display_personal_banner,M:Quabeto.Fortran.RTLibrary:__dotnetexit");
            Assert.Equal(3, rc);
            Assert.Single(Regex.Matches(output, "ENTER: .*__display_personal_banner"));
            Assert.Matches("before\n(.*\n)*.*ENTER: .*__dotnetexit", output);
            Assert.DoesNotContain("after", output);
            Assert.Equal("          42\n", File.ReadAllText(Path.Combine(dir, "fort.10")));
        }
    }
}
