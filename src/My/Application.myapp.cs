namespace VBS2EXECommandLine.My {
}
