using Microsoft.VisualBasic;
using System;
using System.Runtime.InteropServices;

namespace VBS2EXECommandLine {
    /// <summary>
    /// Resolves mapped drive letters to the share paths they point at, so a script path stays valid
    /// from other machines.
    /// </summary>
    public class GetNetworkPath {
        [DllImport("mpr.dll", EntryPoint="WNetGetConnectionA", CharSet=CharSet.Ansi, ExactSpelling=true, SetLastError=true)]
        private static extern int WNetGetConnection([MarshalAs(UnmanagedType.VBByRefStr)] ref string lpszLocalName,[MarshalAs(UnmanagedType.VBByRefStr)] ref string lpszRemoteName, ref int cbRemoteName);

        /// <summary>
        /// Returns the input unchanged unless it starts with a drive letter, colon and backslash
        /// and that drive is mapped. For example "X:\dir\a.vbs" with X: mapped to "\\srv\share"
        /// gives "\\srv\share\dir\a.vbs". Any exception also falls back to the input.
        /// </summary>
        public string ConvertLocal2NetworkPath(string sPath) {
            string sDrive;
            string sOther;
            string sNetworkPath = "";
            string sResult = "";

            sOther = "";




            sResult = sPath;

            try {
                // Needs at least three characters, so "C:" alone or an empty string is returned as
                // is; a null path throws and is returned as null.
                if ((sPath.Length > 2)) {
                    if ((Strings.Mid(sPath, 2, 2) == @":\")) {
                        sDrive = Strings.Left(sPath, 2);

                        // Keeps the backslash, so the share path is joined without adding a
                        // separator.
                        sOther = Strings.Right(sPath, sPath.Length - 2);

                        sNetworkPath = getNetworkpath(Strings.UCase(sDrive));
                        // An unmapped or local drive yields an empty share name, which leaves the
                        // path untouched.
                        if (sNetworkPath != "") {
                            sResult = sNetworkPath + sOther;
                        }
                    }
                }
            } catch (Exception) {
            }

            return sResult;
        }

        /// <summary>
        /// Returns the remote name for a drive such as "X:", or an empty string when the call
        /// fails, since the buffer then stays all spaces.
        /// </summary>
        public string getNetworkpath(string sDrive) {
            int iRC;
            string SharedName = "";

            // The call writes into this buffer, so it must be pre-sized; 100 characters matches
            // the size passed in dwSize.
            SharedName = Strings.Space((100));

            try {
                string sLocalName = Strings.UCase(sDrive);
                int dwSize = 100;
                iRC = WNetGetConnection(ref sLocalName, ref SharedName, ref dwSize);
            } catch (Exception) {
            }
            // Trim removes the unused padding and the removal of NUL drops the terminator the call
            // writes after the name. Replace gives null for an empty string, which is taken as "".
            return Strings.Replace(Strings.Trim(SharedName), "\0", "", 1, -1, CompareMethod.Text) ?? "";
        }
    }
}
