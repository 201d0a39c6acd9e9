/*
 * Holds one FTP command with its expected reply code and optional parameters, and builds the
 * CRLF-terminated line sent to the server.
 */
namespace FTPCom
{
	public class FTPCommand
	{
		private const string CRLF = "\r\n";

		public string Command = "";
		public int Response;

		public string sParam = "";
		public int iParam;

		public FTPCommand(string cmd, int response)
		{
			Command = cmd;
			Response = response;
		}

		public FTPCommand(string cmd, int response, string sparam)
		{
			Command = cmd;
			Response = response;
			sParam = sparam;
		}

		public FTPCommand(string cmd, int response, string sparam, int iparam)
		{
			Command = cmd;
			Response = response;
			sParam = sparam;
			iParam = iparam;
		}

		public string GetCommandLine()
		{
			string sCmd = Command;
			// An empty sParam drops the separating space: "PWD" gives "PWD\r\n", while "CWD" with
			// "docs" gives "CWD docs\r\n"; iParam never enters the line.
			if ("" != sParam)
			{
				sCmd += ' ' + sParam;
			}
			sCmd += CRLF;
			return sCmd;
		}
	}
}
