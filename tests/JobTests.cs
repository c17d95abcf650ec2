/*
 * Runs the built converter as a child process in a fresh temporary folder and checks its exit
 * codes, its printed text, how it rewrites the script and what the EXEs it writes start. Each test
 * gets its own folder from the constructor, and Dispose deletes it with all the files a test
 * wrote.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Xunit;

namespace VBS2EXECommandLine.Tests {
    /// <summary>
    /// Runs the built program as its users do, in a folder of its own, with stubs/ on PATH.
    /// </summary>
    public class JobTests : IDisposable {
        /// <summary>
        /// The folder of this source file, as recorded when it was compiled, so icon.ico and
        /// ../stubs are found wherever the tests run from.
        /// </summary>
        private static readonly string sTests = Path.GetDirectoryName(SourceFile());
        private readonly string sDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        private static string SourceFile([CallerFilePath] string sFile = "") {
            return sFile;
        }

        public void Dispose() {
            Directory.Delete(sDir, true);
        }

        /// <summary>
        /// Runs sProgram in the test's folder and returns its exit code and all it printed.
        /// </summary>
        private (int iExit, string sOutput) Run(string sProgram, params string[] aArgs) {
            ProcessStartInfo oStart = new ProcessStartInfo(sProgram, string.Concat(aArgs.Select(sArg => " \"" + sArg + "\""))) {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = sDir
            };
            // stubs/ comes first on PATH, so the host programs a launcher starts, looked up by
            // name, are taken from there.
            oStart.EnvironmentVariables["PATH"] = Path.Combine(sTests, "..", "stubs") + ":" + oStart.EnvironmentVariables["PATH"];
            // The mapping the drive tests rely on: X: stands for \\srv\share, while Y: has none.
            oStart.EnvironmentVariables["MPR_MAP_X"] = @"\\srv\share";
            using (Process oProcess = Process.Start(oStart)) {
                // Standard error is drained in the background while standard output is read, so
                // neither pipe can fill and stall the child; the output is standard output
                // followed by standard error, not interleaved.
                var oError = oProcess.StandardError.ReadToEndAsync();
                string sOutput = oProcess.StandardOutput.ReadToEnd() + oError.Result;
                oProcess.WaitForExit();
                return (oProcess.ExitCode, sOutput);
            }
        }

        private (int iExit, string sOutput) RunConverter(params string[] aArgs) {
            return Run(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VBS2EXECommandLine.exe"), aArgs);
        }

        private void Write(string sName, string sText) {
            File.WriteAllText(Path.Combine(sDir, sName), sText);
        }

        private string Read(string sName) {
            return File.ReadAllText(Path.Combine(sDir, sName));
        }

        [Fact]
        public void Help() {
            var oNoArgument = RunConverter();
            var oSwitch = RunConverter("/?");
            Assert.Equal((0, 0), (oNoArgument.iExit, oSwitch.iExit));
            Assert.Contains("Usage:", oNoArgument.sOutput);
            Assert.Contains("Settings from Script:", oSwitch.sOutput);
        }

        /// <summary>
        /// The expected call is the host program and the options WriteExe builds, e.g. /mode:c with
        /// /batch gives "cscript.exe //nologo //B ", and BTC is expected as 1 only in that mode.
        /// </summary>
        [Theory]
        [InlineData("/mode:c", "cscript.exe", "cscript.exe //nologo //B ", "1")]
        [InlineData("/mode:w", "wscript.exe", "wscript.exe /tmp/", "0")]
        [InlineData("/mode:s", "start", "cmd.exe /c start  /wait /tmp/", "0")]
        public void ConvertWithSettingsGiven(string sMode, string sHost, string sCall, string sBatch) {
            File.Copy(Path.Combine(sTests, "icon.ico"), Path.Combine(sDir, "icon.ico"));
            Write("a.vbs", "Option Explicit\r\nWScript.Echo \"hi\"\r\n");

            var oResult = RunConverter("a.vbs", "out.exe", sMode, "/batch", "/icon:icon.ico");
            Assert.Equal((0, "out.exe successfully generated."), (oResult.iExit, oResult.sOutput.Trim()));
            // Option Explicit stays first and the block uses CRLF, as the script does.
            Assert.Equal("Option Explicit\r\n'[VBS2EXE]\r\n'EXE=out.exe\r\n'ICO=icon.ico\r\n'SHO=" + sHost + "\r\n'BTC=" + sBatch + "\r\n'[/VBS2EXE]\r\nWScript.Echo \"hi\"\r\n", Read("a.vbs"));

            var oRun = Run(Path.Combine(sDir, "out.exe"), "arg 1");
            Assert.StartsWith(sCall, oRun.sOutput);
            // An argument holding a space reaches the host as one argument, after the temporary
            // script's path.
            Assert.Contains(".vbs arg 1\n", oRun.sOutput);
            // The EXE carries the script as rewritten, with the settings block in it.
            Assert.Contains("'[VBS2EXE]\r\n'EXE=out.exe\r\n", oRun.sOutput);

            // Given only the script, the converter rebuilds out.exe from the block it just wrote.
            File.Delete(Path.Combine(sDir, "out.exe"));
            Assert.Equal(0, RunConverter("a.vbs").iExit);
            Assert.True(File.Exists(Path.Combine(sDir, "out.exe")));
        }

        [Fact]
        public void ConvertWithSettingsFromScript() {
            // Lower-case option explicit, a blank line, LF endings and a mixed-case SHO are all
            // accepted; the missing ICO and BTC fall back to no icon and 0.
            Write("b.vbs", "option explicit\n\n'[VBS2EXE]\n'EXE=b.exe\n'SHO=WScript.exe\n'[/VBS2EXE]\nWScript.Echo 2\n");

            Assert.Equal(0, RunConverter("b.vbs").iExit);
            Assert.StartsWith("wscript.exe ", Run(Path.Combine(sDir, "b.exe")).sOutput);
        }

        /// <summary>
        /// In order: no block, a comment above it, an unclosed block, no EXE, a host not listed,
        /// and no script file at all.
        /// </summary>
        [Theory]
        [InlineData("WScript.Echo 1\n")]
        [InlineData("' note\n'[VBS2EXE]\n'EXE=c.exe\n'[/VBS2EXE]\n")]
        [InlineData("'[VBS2EXE]\n'EXE=c.exe\n'[VBS2EXE]\n")]
        [InlineData("'[VBS2EXE]\n'ICO=\n'[/VBS2EXE]\n")]
        [InlineData("'[VBS2EXE]\n'EXE=c.exe\n'SHO=cmd.exe\n'[/VBS2EXE]\n")]
        [InlineData(null)]
        public void SettingsMissingOrWrong(string sScript) {
            if (sScript != null) {
                Write("c.vbs", sScript);
            }

            var oResult = RunConverter("c.vbs");
            Assert.Equal(2, oResult.iExit);
            Assert.Contains("Settings in Script file are missing or incorrect.", oResult.sOutput);
            Assert.False(File.Exists(Path.Combine(sDir, "c.exe")));
        }

        [Fact]
        public void BadCommandLine() {
            Write("d.vbs", "WScript.Echo 4\n");

            // A missing icon given on the command line is rejected before processing, which would
            // otherwise write the settings into d.vbs first.
            var oMissingScript = RunConverter("missing.vbs", "d.exe");
            var oMissingIcon = RunConverter("d.vbs", "d.exe", "/icon:missing.ico");
            Assert.Equal((1, 1), (oMissingScript.iExit, oMissingIcon.iExit));
            Assert.Contains("Usage:", oMissingScript.sOutput + oMissingIcon.sOutput);
            Assert.Equal("WScript.Echo 4\n", Read("d.vbs"));
        }

        [Fact]
        public void ProcessingFails() {
            Write("e.vbs", "WScript.Echo 5\n");
            Write("f.vbs", "'[VBS2EXE]\n'EXE=f.exe\n'ICO=missing.ico\n'[/VBS2EXE]\n");

            // A missing output folder fails at compiling, and an icon named only in the script
            // fails the check after the settings are read; both exit with 255.
            var oNoFolder = RunConverter("e.vbs", "missing/e.exe");
            var oNoIcon = RunConverter("f.vbs");
            Assert.Equal((255, 255), (oNoFolder.iExit, oNoIcon.iExit));
            Assert.Contains("An Error Occured during processing:\nThe EXE missing/e.exe could not be compiled", oNoFolder.sOutput);
            Assert.Contains("missing.ico", oNoIcon.sOutput);
        }

        [Fact]
        public void ScriptOnMappedDriveIsConvertedFromShare() {
            Write(@"X:\dir\a.vbs", "WScript.Echo \"local\"\n");
            Write(@"\\srv\share\dir\a.vbs", "WScript.Echo \"share\"\n");

            // The converter reads and rewrites the share's copy and leaves the X: file as it was,
            // and the EXE carries the share's script.
            Assert.Equal(0, RunConverter(@"X:\dir\a.vbs", "out.exe").iExit);
            Assert.Equal("WScript.Echo \"local\"\n", Read(@"X:\dir\a.vbs"));
            Assert.StartsWith("'[VBS2EXE]\n'EXE=out.exe\n", Read(@"\\srv\share\dir\a.vbs"));
            Assert.Contains("WScript.Echo \"share\"", Run(Path.Combine(sDir, "out.exe")).sOutput);
        }

        [Fact]
        public void ScriptOnUnmappedDriveKeepsItsPath() {
            Write(@"Y:\dir\b.vbs", "WScript.Echo \"y\"\n");

            Assert.Equal(0, RunConverter(@"Y:\dir\b.vbs", "out.exe").iExit);
            Assert.StartsWith("'[VBS2EXE]\n'EXE=out.exe\n", Read(@"Y:\dir\b.vbs"));
        }
    }
}
