using System;
using System.Diagnostics;

namespace com.TORDATRA.BrireRen
{
    /// <summary>
    /// Starts the DAXchecker window for the folder being transferred, so the user sees files
    /// waiting there.
    /// </summary>
    class DaxChecker
    {
        /// <summary>
        /// Starts the program at sPath with the folder and the pattern as its two arguments, unless
        /// a DAXchecker process already runs. An empty path starts nothing; a failed start is
        /// written to the log and does not stop the transfer.
        /// </summary>
        public void StartDaxChecker(string sPath, string sFolder, string sPattern)
        {
            try
            {
                if (sPath == string.Empty || Process.GetProcessesByName("DAXchecker").Length > 0)
                    return;
                Process.Start(sPath, string.Format("\"{0}\" \"{1}\"", sFolder, sPattern));
            }
            catch (Exception ex)
            {
                Console.WriteLine("DAXchecker not started: {0}", ex.Message);
            }
        }
    }
}
