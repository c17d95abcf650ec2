using Microsoft.VisualBasic;
using System;

namespace VBS2EXECommandLine {
    /// <summary>
    /// Entry point: parses the arguments, checks them, then hands the work to the converter and
    /// turns its outcome into the process exit code.
    /// </summary>
    internal sealed class Main {
        public static VBS2EXE.VBS2EXEFunc oVBS2EXE;
        public static GetNetworkPath oNet = new GetNetworkPath();
        /// <summary>
        /// Kept in step with eStart by the /mode: parsing.
        /// </summary>
        public static string sScriptHost = "cscript.exe";

        [STAThread]
        public static void Run() {
            int i;
            bool bUseDefaultOuputFilename;
            bool bModeViaHelp;
            bool bIsOption;
            string s;
            string sArg;
            int iParam;
            string sArgValue;
            string sOutFile;
            string sScriptFile;
            string sIconFile;
            VBS2EXE.VBS2EXEFunc.StartType eStart;
            bool bBatch;

            int iArgCnt = My.MyProject.Application.CommandLineArgs.Count;

            s = "";
            bIsOption = false;
            sArg = "";
            bModeViaHelp = false;
            iParam = 0;
            sOutFile = "";
            sScriptFile = "";
            sIconFile = "";

            // Console host is the default when /mode: is absent or has an unknown value.
            eStart = VBS2EXE.VBS2EXEFunc.StartType.CSC;
            bBatch = false;
            bUseDefaultOuputFilename = true;


            // at least one argument. The script
            if ((iArgCnt == 0)) {
                bModeViaHelp = true;
            } else {
                for (i = 0; i < iArgCnt; i++) {
                    sArgValue = My.MyProject.Application.CommandLineArgs[i];
                    // Marks an argument of the form "/name:value"; reset for every argument.
                    bIsOption = false;

                    // The colon must come after at least two characters, so "/:x" and "/a:x" count
                    // as plain arguments, not options.
                    if ((((Strings.Left(sArgValue, 1) == "/") & (Strings.InStr(sArgValue, ":", CompareMethod.Text) > 2)))) {
                        sArg = Strings.Left(sArgValue, Strings.InStr(sArgValue, ":", CompareMethod.Text));
                        bIsOption = true;
                    }

                    if (bIsOption) {
                        // Unknown "/name:" options are ignored without error.
                        switch (Strings.LCase(sArg)) {
                            case "/icon:":
                                sIconFile = Strings.Right(sArgValue, (sArgValue.Length - sArg.Length));
                                break;
                            case "/mode:":
                                s = Strings.Right(sArgValue, (sArgValue.Length - sArg.Length));
                                string sMode = s.Trim().ToLower();
                                if (sMode == "w" || sMode == "wscript" || sMode == "wscript.exe") {
                                    eStart = VBS2EXE.VBS2EXEFunc.StartType.WSC;
                                    sScriptHost = "wscript.exe";
                                } else {
                                    if (sMode == "c" || sMode == "cscript" || sMode == "cscript.exe") {
                                        eStart = VBS2EXE.VBS2EXEFunc.StartType.CSC;
                                        sScriptHost = "cscript.exe";
                                    } else {
                                        // An unrecognised mode value leaves the previous setting
                                        // in place, so a later valid /mode: wins and an invalid
                                        // one is ignored.
                                        if (sMode == "s" || sMode == "start" || sMode == "direct" || sMode == "call") {
                                            eStart = VBS2EXE.VBS2EXEFunc.StartType.Start;
                                            sScriptHost = "start";
                                        }
                                    }
                                }
                                break;
                            default:
                                break;
                        }
                    } else {
                        switch (Strings.LCase(sArgValue)) {
                            case "/?":
                                bModeViaHelp = true;
                                break;
                            case "/h":
                                bModeViaHelp = true;
                                break;
                            case "/batch":
                                bBatch = true;
                                break;
                            default:
                                // Plain arguments are positional: first the script, then the
                                // output name; any further ones are dropped.
                                iParam = iParam + 1;
                                switch (iParam) {
                                    case 1:
                                        sScriptFile = sArgValue;
                                        break;
                                    case 2:
                                        sOutFile = sArgValue;
                                        // Giving an output name switches off reading settings from
                                        // the script, so the other options are checked below only
                                        // in this case.
                                        bUseDefaultOuputFilename = false;
                                        break;
                                    default:
                                        break;
                                }
                                break;
                        }
                    }
                }
            }



            if ((bModeViaHelp)) {
                ShowHelp();
                Environment.Exit(0);
            } else {
                // local path
                // cannot be empty and must exist
                if (sScriptFile == "" | !System.IO.File.Exists(sScriptFile)) {
                    bModeViaHelp = true;
                } else {
                    sScriptFile = oNet.ConvertLocal2NetworkPath(sScriptFile);
                }

                // When settings come from the script, a bad script path is not reported here and
                // is left to the converter.
                if (!bUseDefaultOuputFilename) {
                    // Batch mode applies only to the console host, so it is cleared for the
                    // windowed and direct modes.
                    if (eStart != VBS2EXE.VBS2EXEFunc.StartType.CSC) {
                        bBatch = false;
                    }
                    if (sOutFile == "") {
                        bModeViaHelp = true;
                    }
                    if (sIconFile != "") {
                        if (!System.IO.File.Exists(sIconFile)) {
                            bModeViaHelp = true;
                        }
                    }

                    // Exit code 1 means the command line failed validation.
                    if (bModeViaHelp) {
                        ShowHelp();
                        Environment.Exit(1);
                    }
                }

                oVBS2EXE = new VBS2EXE.VBS2EXEFunc(sScriptFile, bUseDefaultOuputFilename, eStart, bBatch, sOutFile, sIconFile, false);
                oVBS2EXE.ErrorReadingSettings += ErrorReadingSettings;
                oVBS2EXE.ErrorDuringProcessing += ErrorDuringProcessing;

                // With settings read from the script, sOutFile is still empty, so the message
                // names no file.
                if (oVBS2EXE.StartProcessing()) {
                    Console.WriteLine(sOutFile + " successfully generated.");
                    oVBS2EXE = null;
                    Environment.Exit(0);

                } else {
                    ShowHelp();
                    oVBS2EXE = null;
                    // Exit code 4: processing reported failure without raising either error event.
                    Environment.Exit(4);
                }

            }

        }

        /// <summary>
        /// Exit code 2: the script's settings block was missing or unreadable.
        /// </summary>
        private static void ErrorReadingSettings(object sender, EventArgs e) {
            oVBS2EXE = null;

            Console.Error.WriteLine("An Error Occured during processing:");
            Console.Error.WriteLine("Settings in Script file are missing or incorrect.");
            Console.Error.WriteLine("");

            ShowHelp();
            Environment.Exit(2);
        }

        /// <summary>
        /// Exit code -1: the converter raised an error during processing; the exception itself is
        /// not printed.
        /// </summary>
        private static void ErrorDuringProcessing(object Sender, string sError, Exception e) {
            Console.Error.WriteLine("An Error Occured during processing:");
            Console.Error.WriteLine(sError);

            oVBS2EXE = null;

            Environment.Exit(-1);
        }

        private static void ShowHelp() {
            Console.WriteLine("");
            Console.WriteLine("VBS2EXE Command Line by Zendedex/QXT ");
            Console.WriteLine("");
            Console.WriteLine("------------------------------");
            Console.WriteLine("Usage:");
            Console.WriteLine("------------------------------");
            Console.WriteLine("VBS2EXECommandLine.exe <SCRIPT> <EXE> [/mode:w|c|s] [/batch]");
            Console.WriteLine("                                      [/icon:<ICON>] [/h|/?]");
            Console.WriteLine("");
            Console.WriteLine("------------------------------");
            Console.WriteLine("Basic:");
            Console.WriteLine("------------------------------");
            Console.WriteLine("VBS2EXECommandLine.exe <SCRIPT>");
            Console.WriteLine(@"<SCRIPT> = the script file to process for example c:\temp\myscript.vbs ");
            Console.WriteLine("");
            Console.WriteLine("------------------------------");
            Console.WriteLine("Parameters:");
            Console.WriteLine("------------------------------");
            Console.WriteLine("");
            Console.WriteLine("<EXE> = The Output EXE File Name*");
            Console.WriteLine("");
            Console.WriteLine("* If suppressed, read settings from script file is assumed.");
            Console.WriteLine("  See 'Settings from Script' below.");
            Console.WriteLine("");
            Console.WriteLine("/mode: c|w|s = Script Execution Mode (Default: c)");
            Console.WriteLine("   'c' (or 'cscript' or 'cscript.exe') = Use CScript");
            Console.WriteLine("   'w' (or 'wscript' or 'wscript.exe') = Use WScript");
            Console.WriteLine("   's' (or 'start' or 'direct') = Call Directly");
            Console.WriteLine("");
            Console.WriteLine("/icon:<ICON> = Optional, Path to .ICO Icon File to Include");
            Console.WriteLine("");
            Console.WriteLine("------------------------------");
            Console.WriteLine("Switches:");
            Console.WriteLine("------------------------------");
            Console.WriteLine("");
            Console.WriteLine("/batch = Use Batch mode. Only valid for CScript to enabled /b Option");
            Console.WriteLine("");
            Console.WriteLine("/? or /h  = This help screen");
            Console.WriteLine("");
            Console.WriteLine("------------------------------");
            Console.WriteLine("Settings from Script:");
            Console.WriteLine("------------------------------");
            Console.WriteLine("");
            Console.WriteLine("Conversion options are automatically added to <SCRIPT> Source.");
            Console.WriteLine("This allows the simple execution of this tool the next time");
            Console.WriteLine("You only need to pass on the <SCRIPT> file as the only parameter.");
            Console.WriteLine("You can also add the settings yourself before hand, if you wish.");
            Console.WriteLine("");
            Console.WriteLine("The Settings are stored as Script Comments at the beginning of the");
            Console.WriteLine("Script. Nothing else except an 'Options Explicit' statement is allowed");
            Console.WriteLine("before it (including other comments)");
            Console.WriteLine("");
            Console.WriteLine("'[VBS2EXE]");
            Console.WriteLine("'EXE=<EXE>");
            Console.WriteLine("'ICO=<ICON>");
            Console.WriteLine("'SHO=cscript.exe|wscript.exe|start");

            Console.WriteLine("'BTC=1|0");
            Console.WriteLine("'[/VBS2EXE]");
            Console.WriteLine("");
            Console.WriteLine("Notes: Use full paths for <EXE> and <ICON>");
            Console.WriteLine("BTC=Batch, 1 = True, 0 = False");
            Console.WriteLine("");
        }
    }
}
