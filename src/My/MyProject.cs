namespace VBS2EXECommandLine.My {
    /// <summary>
    /// Hands out the program's one MyApplication, whose command line Main.Run reads.
    /// </summary>
    internal static class MyProject {
        private static readonly MyApplication oApplication = new MyApplication();

        internal static MyApplication Application {
            get { return oApplication; }
        }
    }
}
