using System;

namespace VBS2EXECommandLine {
    /// <summary>
    /// Starts the program.
    /// </summary>
    internal static class Program {
        [STAThread]
        public static void Main() {
            VBS2EXECommandLine.Main.Run();
        }
    }
}
