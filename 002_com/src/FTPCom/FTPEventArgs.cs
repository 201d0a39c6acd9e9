using System;

namespace FTPCom
{
    /// <summary>
    /// What an FTPC event tells: the function that raised it and the message, a server reply, the
    /// command line sent or an error text.
    /// </summary>
    public class FTPEventArgs : EventArgs
    {
        public string FunctionName = "";
        public string Message = "";

        public FTPEventArgs(string functionName, string message)
        {
            FunctionName = functionName;
            Message = message;
        }
    }
}
