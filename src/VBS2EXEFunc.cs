using Microsoft.CSharp;
using Microsoft.VisualBasic;
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace VBS2EXE {
    /// <summary>
    /// Turns a VBScript file into an EXE that carries the script and runs it under the chosen
    /// script host. The settings are either read from the block at the script's top or written
    /// into it.
    /// </summary>
    public class VBS2EXEFunc {
        /// <summary>
        /// The host the EXE runs the script under: CScript, WScript, or the shell's start command.
        /// </summary>
        public enum StartType {
            CSC,
            WSC,
            Start
        }

        public delegate void ErrorDuringProcessingEventHandler(object Sender, string sError, Exception e);

        /// <summary>
        /// Raised when the settings block at the script's top is missing, can't be read or holds a
        /// wrong value.
        /// </summary>
        public event EventHandler ErrorReadingSettings;

        /// <summary>
        /// Raised with what failed, and the exception or null, when the script or the EXE can't be
        /// written.
        /// </summary>
        public event ErrorDuringProcessingEventHandler ErrorDuringProcessing;

        /// <summary>
        /// By StartType: the SHO= value, the program the EXE starts and what it passes before the
        /// script's path.
        /// </summary>
        private static readonly string[] aHostNames = { "cscript.exe", "wscript.exe", "start" };
        private static readonly string[] aHostPrograms = { "cscript.exe", "wscript.exe", "cmd.exe" };
        private static readonly string[] aHostOptions = { "//nologo ", "", "/c start \"\" /wait " };

        /// <summary>
        /// An Option Explicit line, then the settings block; only blank space may come between.
        /// </summary>
        private static readonly Regex oSettingsBlock = new Regex(@"\A(?<head>\s*option[ \t]+explicit[ \t]*(\r?\n|\z))?(?<block>\s*'\[VBS2EXE\][ \t]*\r?\n(?<body>([ \t]*'[^\r\n]*\r?\n)*?)[ \t]*'\[/VBS2EXE\][ \t]*(\r?\n|\z))?", RegexOptions.IgnoreCase);
        private static readonly Regex oSetting = new Regex(@"^[ \t]*'(?<name>\w+)=(?<value>[^\r\n]*)", RegexOptions.Multiline);

        /// <summary>
        /// The EXE's source: it writes the script it carries (%SCRIPT%, the file's bytes in Base64)
        /// to a temporary file, runs %HOST% on it after %OPTIONS% and before its own arguments, and
        /// ends with the host's exit code.
        /// </summary>
        private const string sLauncherSource = @"using System;
using System.Diagnostics;
using System.IO;

static class Launcher {
    static int Main(string[] aArgs) {
        string sFile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + "".vbs"");
        File.WriteAllBytes(sFile, Convert.FromBase64String(""%SCRIPT%""));
        string sArgs = ""%OPTIONS%\"""" + sFile + ""\"""";
        foreach (string sArg in aArgs) {
            sArgs += "" \"""" + sArg + ""\"""";
        }
        try {
            Process oHost = Process.Start(new ProcessStartInfo(""%HOST%"", sArgs) { UseShellExecute = false });
            oHost.WaitForExit();
            return oHost.ExitCode;
        } finally {
            File.Delete(sFile);
        }
    }
}
";

        private string sScriptFile;
        private bool bSettingsFromScript;
        private StartType eStart;
        private bool bBatch;
        private string sExeFile;
        private string sIconFile;

        /// <summary>
        /// With bSettingsFromScript, eStart, bBatch, sExeFile and sIconFile are read from the
        /// script; otherwise they are written into it. bReserved is passed as false and not used.
        /// </summary>
        public VBS2EXEFunc(string sScriptFile, bool bSettingsFromScript, StartType eStart, bool bBatch, string sExeFile, string sIconFile, bool bReserved) {
            this.sScriptFile = sScriptFile;
            this.bSettingsFromScript = bSettingsFromScript;
            this.eStart = eStart;
            this.bBatch = bBatch;
            this.sExeFile = sExeFile;
            this.sIconFile = sIconFile;
        }

        /// <summary>
        /// Reads or writes the settings, then writes the EXE. Returns true once the EXE is written;
        /// on failure raises ErrorReadingSettings or ErrorDuringProcessing and returns false.
        /// </summary>
        public bool StartProcessing() {
            if (bSettingsFromScript) {
                if (!ReadSettings()) {
                    ErrorReadingSettings?.Invoke(this, EventArgs.Empty);
                    return false;
                }
            } else {
                try {
                    WriteSettings();
                } catch (Exception e) {
                    return Fail("The settings could not be written to " + sScriptFile + ": " + e.Message, e);
                }
            }

            if (sIconFile != "" && !File.Exists(sIconFile)) {
                return Fail("The icon file " + sIconFile + " does not exist.", null);
            }
            return WriteExe();
        }

        /// <summary>
        /// Takes EXE, ICO, SHO and BTC from the block at the script's top; false when the script
        /// can't be read, holds no block or no EXE, or SHO or BTC is not one of the listed values.
        /// </summary>
        private bool ReadSettings() {
            string sText;
            try {
                sText = File.ReadAllText(sScriptFile, Encoding.Default);
            } catch (Exception) {
                return false;
            }
            Match oBlock = oSettingsBlock.Match(sText);
            if (!oBlock.Groups["block"].Success) {
                return false;
            }

            string sHost = "cscript.exe";
            string sBatch = "0";
            sExeFile = "";
            sIconFile = "";
            foreach (Match oLine in oSetting.Matches(oBlock.Groups["body"].Value)) {
                string sValue = oLine.Groups["value"].Value.Trim();
                switch (Strings.UCase(oLine.Groups["name"].Value)) {
                    case "EXE":
                        sExeFile = sValue;
                        break;
                    case "ICO":
                        sIconFile = sValue;
                        break;
                    case "SHO":
                        sHost = Strings.LCase(sValue);
                        break;
                    case "BTC":
                        sBatch = sValue;
                        break;
                }
            }

            int iHost = Array.IndexOf(aHostNames, sHost);
            if (sExeFile == "" || iHost < 0 || (sBatch != "1" && sBatch != "0")) {
                return false;
            }
            eStart = (StartType)iHost;
            bBatch = sBatch == "1";
            return true;
        }

        /// <summary>
        /// Writes the settings as the block at the script's top, in place of the one there, below an
        /// Option Explicit line if the script starts with one.
        /// </summary>
        private void WriteSettings() {
            string sText = File.ReadAllText(sScriptFile, Encoding.Default);
            string sNewLine = sText.Contains("\r\n") ? "\r\n" : Environment.NewLine;
            Match oBlock = oSettingsBlock.Match(sText);
            string sHead = oBlock.Groups["head"].Success ? oBlock.Groups["head"].Value.Trim() + sNewLine : "";

            string sBlock = "'[VBS2EXE]" + sNewLine +
                "'EXE=" + sExeFile + sNewLine +
                "'ICO=" + sIconFile + sNewLine +
                "'SHO=" + aHostNames[(int)eStart] + sNewLine +
                "'BTC=" + (bBatch ? "1" : "0") + sNewLine +
                "'[/VBS2EXE]" + sNewLine;
            File.WriteAllBytes(sScriptFile, Encoding.Default.GetBytes(sHead + sBlock + sText.Substring(oBlock.Length)));
        }

        /// <summary>
        /// Compiles the EXE with the framework's C# compiler.
        /// </summary>
        private bool WriteExe() {
            string sOptions = aHostOptions[(int)eStart] + (eStart == StartType.CSC && bBatch ? "//B " : "");
            string sSource = sLauncherSource.Replace("%HOST%", aHostPrograms[(int)eStart]).Replace("%OPTIONS%", sOptions.Replace("\"", "\\\""));

            CompilerParameters oParameters = new CompilerParameters(new string[] { "System.dll" }, sExeFile);
            oParameters.GenerateExecutable = true;
            oParameters.CompilerOptions = eStart == StartType.CSC ? "" : "/target:winexe";
            if (sIconFile != "") {
                oParameters.CompilerOptions += " /win32icon:\"" + Path.GetFullPath(sIconFile) + "\"";
            }

            CompilerResults oResults;
            try {
                sSource = sSource.Replace("%SCRIPT%", Convert.ToBase64String(File.ReadAllBytes(sScriptFile)));
                oResults = new CSharpCodeProvider().CompileAssemblyFromSource(oParameters, sSource);
            } catch (Exception e) {
                return Fail("The EXE " + sExeFile + " could not be compiled: " + e.Message, e);
            }
            foreach (CompilerError oError in oResults.Errors) {
                if (!oError.IsWarning) {
                    return Fail("The EXE " + sExeFile + " could not be compiled: " + oError.ErrorText, null);
                }
            }
            return true;
        }

        private bool Fail(string sError, Exception e) {
            ErrorDuringProcessing?.Invoke(this, sError, e);
            return false;
        }
    }
}
