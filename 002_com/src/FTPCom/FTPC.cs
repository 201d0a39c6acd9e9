/*
 * FTP client over one control connection. Each command goes through Send, which writes the line
 * with WriteLine and reads the answer with ReadReply. The reply text is kept in m_sLastReply,
 * which the completion and Error events then pass on. Transfer opens a fresh passive data
 * connection for every file or listing, and List turns the LIST bytes into Files and Directories
 * through ParseListLine; Delete later reads Directories. Connect has to succeed first, since Send
 * returns 0 while m_bConnected is false, and any read or write failure closes the connection
 * through Terminated.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

namespace FTPCom
{
    /// <summary>
    /// FTP client (RFC 959, passive mode) over one control connection. Every call works
    /// synchronously and reports through the events: a completion event on success, Error on an
    /// unexpected reply, ConnectionFailure when the server cannot be reached and
    /// ConnectionTerminated when the connection is lost. Files are read from and written to
    /// LocalFolder byte for byte.
    /// </summary>
    public class FTPC
    {
        public string Hostname = "";
        public int Port = 21;
        public string Username = "";
        public string Password = "";
        public string RemoteFolder = "";
        public string LocalFolder = "";
        /// <summary>
        /// Sent as the argument of TYPE right after login; "I" is binary mode, so files cross
        /// unchanged.
        /// </summary>
        public string Type = "I";

        /// <summary>
        /// Filled by List and cleared on each successful listing; Delete looks names up in
        /// Directories.
        /// </summary>
        public List<ServerFileData> Files = new List<ServerFileData>();
        public List<ServerFileData> Directories = new List<ServerFileData>();

        public event EventHandler<FTPEventArgs> Connected;
        public event EventHandler<FTPEventArgs> Logged;
        public event EventHandler<FTPEventArgs> ListFilesCompleted;
        public event EventHandler<FTPEventArgs> ListDirsCompleted;
        public event EventHandler<FTPEventArgs> FileDownloadCompleted;
        public event EventHandler<FTPEventArgs> FileUploadCompleted;
        public event EventHandler<FTPEventArgs> Error;
        public event EventHandler<FTPEventArgs> Message;
        public event EventHandler<FTPEventArgs> FTPCommand;
        public event EventHandler<FTPEventArgs> Transfered;
        public event EventHandler<FTPEventArgs> ConnectionFailure;
        public event EventHandler<FTPEventArgs> ConnectionTerminated;

        /// <summary>
        /// Milliseconds, set as both send and receive timeout on the control and data sockets; a
        /// stalled read throws, and ReadReply turns that into Terminated.
        /// </summary>
        private const int Timeout = 60 * 1000;
        /// <summary>
        /// Encodes command lines and decodes replies and listing bytes.
        /// </summary>
        private static readonly Encoding ControlEncoding = new UTF8Encoding(false);

        private TcpClient m_Control;
        private NetworkStream m_Stream;
        private StreamReader m_Reader;
        /// <summary>
        /// Set only once the socket is open; Terminated reads it so ConnectionTerminated is raised
        /// once per connection.
        /// </summary>
        private bool m_bConnected;
        /// <summary>
        /// Whole text of the latest reply, or an error message put in its place; Fail and the
        /// completion events report it, and Transfer parses the PASV address from it.
        /// </summary>
        private string m_sLastReply = "";

        private void Raise(EventHandler<FTPEventArgs> handler, string function, string message)
        {
            if (handler != null)
                handler(this, new FTPEventArgs(function, message));
        }

        /// <summary>
        /// A socket error raises ConnectionFailure and returns false; a greeting other than 220
        /// raises Error instead, and Close is not called on that path.
        /// </summary>
        public bool Connect()
        {
            try
            {
                m_Control = new TcpClient();
                m_Control.ReceiveTimeout = Timeout;
                m_Control.SendTimeout = Timeout;
                m_Control.Connect(Hostname, Port);
                m_Stream = m_Control.GetStream();
                m_Reader = new StreamReader(m_Stream, ControlEncoding);
                m_bConnected = true;
            }
            catch (Exception ex)
            {
                Close();
                Raise(ConnectionFailure, "Connect", ex.Message);
                return false;
            }
            // The server greets unprompted after the connect, so the reply is read without sending
            // anything.
            if (ReadReply("Connect") != 220)
                return Fail("Connect");
            Raise(Connected, "Connect", m_sLastReply);
            return true;
        }

        public bool Login()
        {
            // A server that needs no password answers USER with 230 at once, and PASS is then
            // skipped: USER→230 goes straight to TYPE, USER→331→PASS→230 also reaches it.
            int iReply = Send(new FTPCommand("USER", 331, Username), "Login");
            if (iReply == 331)
                iReply = Send(new FTPCommand("PASS", 230, Password), "Login");
            // Short-circuit: TYPE is only sent after a 230.
            if (iReply != 230 || !Command("TYPE " + Type, 200))
                return Fail("Login");
            Raise(Logged, "Login", m_sLastReply);
            return true;
        }

        public bool DirChange(string sFolder)
        {
            return Run(new FTPCommand("CWD", 250, sFolder), "DirChange");
        }

        public bool DirCreate(string sFolder)
        {
            return Run(new FTPCommand("MKD", 257, sFolder), "DirCreate");
        }

        /// <summary>
        /// Deletes a file, or a folder that the latest listing named as one.
        /// </summary>
        public bool Delete(string sName)
        {
            // Depends on the latest listing; before any listing, or for a name not listed as a
            // folder, DELE is sent.
            bool bIsDirectory = Directories.Exists(d => d.fileName == sName);
            // Both RMD and DELE are expected to answer 250.
            return Run(new FTPCommand(bIsDirectory ? "RMD" : "DELE", 250, sName), "Delete");
        }

        /// <summary>
        /// Sends one command line and tells whether the reply has the expected code.
        /// </summary>
        public bool Command(string sCommand, int iResponse)
        {
            return Send(new FTPCommand(sCommand, iResponse), "Command") == iResponse;
        }

        public bool ListFiles()
        {
            // ListFiles and ListDirectories run the same LIST and both fill both lists; only the
            // raised event differs.
            if (!List("ListFiles"))
                return false;
            Raise(ListFilesCompleted, "ListFiles", m_sLastReply);
            return true;
        }

        public bool ListDirectories()
        {
            if (!List("ListDirectories"))
                return false;
            Raise(ListDirsCompleted, "ListDirectories", m_sLastReply);
            return true;
        }

        public bool FileDownload(string sName)
        {
            // FileMode.Create truncates a local file of the same name.
            return TransferFile(new FTPCommand("RETR", 150, sName), FileMode.Create, FileDownloadCompleted, "FileDownload");
        }

        public bool FileUpload(string sName, long lSize)
        {
            // A missing local file throws FileNotFoundException, an IOException, which
            // TransferFile raises as Error.
            return TransferFile(new FTPCommand("STOR", 150, sName), FileMode.Open, FileUploadCompleted, "FileUpload");
        }

        /// <summary>
        /// Moves the file named in the command between LocalFolder and the server: read from it
        /// when it is opened (upload), written when it is created (download).
        /// </summary>
        private bool TransferFile(FTPCommand cmd, FileMode mode, EventHandler<FTPEventArgs> completed, string sFunction)
        {
            // The file mode doubles as the direction flag.
            bool bUpload = mode == FileMode.Open;
            try
            {
                // The using block closes the local file before the completion event is raised.
                using (FileStream file = new FileStream(Path.Combine(LocalFolder, cmd.sParam), mode, bUpload ? FileAccess.Read : FileAccess.Write))
                {
                    if (!Transfer(cmd, file, bUpload, sFunction))
                        return false;
                }
            }
            catch (IOException ex)
            {
                Raise(Error, sFunction, ex.Message);
                return false;
            }
            Raise(completed, sFunction, m_sLastReply);
            return true;
        }

        public bool Disconnect()
        {
            // QUIT is sent only while connected and its reply code is not checked; Close always
            // runs, so the result is always true.
            if (m_bConnected)
            {
                try
                {
                    WriteLine(new FTPCommand("QUIT", 221).GetCommandLine(), "Disconnect");
                    ReadReply("Disconnect");
                }
                catch (Exception)
                {
                    // the connection ends either way
                }
            }
            Close();
            return true;
        }

        private void Close()
        {
            // Cleared first, so Send returns 0 from here on without touching the stream.
            m_bConnected = false;
            if (m_Control != null)
                m_Control.Close();
            m_Control = null;
        }

        private bool Run(FTPCommand cmd, string sFunction)
        {
            // Fail raises Error and returns false, so the || runs it only when the code does not
            // match.
            return Send(cmd, sFunction) == cmd.Response || Fail(sFunction);
        }

        private bool Fail(string sFunction)
        {
            Raise(Error, sFunction, m_sLastReply);
            return false;
        }

        /// <summary>
        /// Sends the command and returns the code of its reply, 0 when the connection is gone.
        /// </summary>
        private int Send(FTPCommand cmd, string sFunction)
        {
            if (!m_bConnected)
            {
                // No event here; a later Fail reports this text.
                m_sLastReply = "not connected";
                return 0;
            }
            try
            {
                WriteLine(cmd.GetCommandLine(), sFunction);
            }
            catch (Exception ex)
            {
                // A failed write closes the connection and raises ConnectionTerminated through
                // Terminated.
                Terminated(ex.Message);
                return 0;
            }
            return ReadReply(sFunction);
        }

        private void WriteLine(string sLine, string sFunction)
        {
            // Only the event text masks the password; the bytes written still carry it.
            Raise(FTPCommand, sFunction, sLine.StartsWith("PASS ") ? "PASS ****" : sLine.TrimEnd());
            // The line is written exactly as given, with no terminator added here.
            byte[] line = ControlEncoding.GetBytes(sLine);
            m_Stream.Write(line, 0, line.Length);
        }

        /// <summary>
        /// Reads one reply, all lines of a multi-line one, and returns its code.
        /// </summary>
        private int ReadReply(string sFunction)
        {
            try
            {
                string sLine = m_Reader.ReadLine();
                // Null means the server closed the stream; a line shorter than three characters
                // cannot hold a code.
                if (sLine == null || sLine.Length < 3)
                    return Terminated("Connection closed by the server.");
                string sReply = sLine;
                // A multi-line reply starts "ddd-" and ends at the first line starting with the
                // same code and a space: "211-Features:", " UTF8", "211 End" gives sEnd "211 ",
                // stops at "211 End" and joins the three lines with CRLF.
                if (sLine.Length > 3 && sLine[3] == '-')
                {
                    string sEnd = sLine.Substring(0, 3) + " ";
                    do
                    {
                        sLine = m_Reader.ReadLine();
                        if (sLine == null)
                            return Terminated("Connection closed by the server.");
                        sReply += "\r\n" + sLine;
                    } while (!sLine.StartsWith(sEnd));
                }
                m_sLastReply = sReply;
                Raise(Message, sFunction, sReply);
                int iCode;
                // A non-numeric code yields 0, the same value as a lost connection.
                return int.TryParse(sReply.Substring(0, 3), out iCode) ? iCode : 0;
            }
            catch (Exception ex)
            {
                return Terminated(ex.Message);
            }
        }

        /// <summary>
        /// Returns 0 so callers can hand it back as a reply code; after the first call m_bConnected
        /// is false, so the event is not raised again.
        /// </summary>
        private int Terminated(string sMessage)
        {
            m_sLastReply = sMessage;
            bool bWasConnected = m_bConnected;
            Close();
            if (bWasConnected)
                Raise(ConnectionTerminated, "Connection", sMessage);
            return 0;
        }

        /// <summary>
        /// Opens a passive data connection (PASV), sends the command and moves the data between
        /// the connection and the local stream; true once the server confirms the transfer.
        /// </summary>
        private bool Transfer(FTPCommand cmd, Stream local, bool bUpload, string sFunction)
        {
            // A reply such as "227 Entering Passive Mode (192,168,1,5,195,80)" carries four
            // address bytes and two port bytes.
            if (Send(new FTPCommand("PASV", 227), sFunction) != 227)
                return Fail(sFunction);
            Match m = Regex.Match(m_sLastReply, @"(\d+),(\d+),(\d+),(\d+),(\d+),(\d+)");
            if (!m.Success)
                return Fail(sFunction);
            string sHost = string.Format("{0}.{1}.{2}.{3}", m.Groups[1], m.Groups[2], m.Groups[3], m.Groups[4]);
            // Port is high byte times 256 plus low byte: 195*256+80 = 50000.
            int iPort = int.Parse(m.Groups[5].Value) * 256 + int.Parse(m.Groups[6].Value);

            long lBytes = 0;
            using (TcpClient data = new TcpClient())
            {
                data.ReceiveTimeout = Timeout;
                data.SendTimeout = Timeout;
                try
                {
                    // The data connection is opened before the command is sent, so the server can
                    // start sending as soon as it accepts the command.
                    data.Connect(sHost, iPort);
                }
                catch (SocketException ex)
                {
                    m_sLastReply = ex.Message;
                    return Fail(sFunction);
                }
                int iReply = Send(cmd, sFunction);
                // 125 (connection already open) and 150 (about to open) both come before the data;
                // cmd.Response is not checked here.
                if (iReply != 150 && iReply != 125)
                    return Fail(sFunction);
                try
                {
                    NetworkStream dataStream = data.GetStream();
                    Stream from = bUpload ? local : dataStream;
                    // The cast gives both branches of the conditional a common type.
                    Stream to = bUpload ? (Stream)dataStream : local;
                    byte[] buffer = new byte[16384];
                    int iRead;
                    // A download reads until the server closes the data socket and Read returns 0;
                    // an upload reads the local file to its end.
                    while ((iRead = from.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        to.Write(buffer, 0, iRead);
                        lBytes += iRead;
                    }
                }
                catch (IOException ex)
                {
                    m_sLastReply = ex.Message;
                    Raise(Error, sFunction, ex.Message);
                    // The final reply is still read, so it is not taken as the answer to the next
                    // command; its code is ignored.
                    ReadReply(sFunction);
                    return false;
                }
            }
            // Read after the data client is disposed, because for an upload closing the data
            // socket is what ends the file on the server side.
            int iDone = ReadReply(sFunction);
            // 226 (closing data connection) and 250 (action completed) both count as success.
            if (iDone != 226 && iDone != 250)
                return Fail(sFunction);
            // Message carries the byte count moved.
            Raise(Transfered, sFunction, lBytes.ToString());
            return true;
        }

        /// <summary>
        /// Lists the current folder (LIST) into Files and Directories.
        /// </summary>
        private bool List(string sFunction)
        {
            // The listing is buffered whole, then decoded once.
            MemoryStream listing = new MemoryStream();
            if (!Transfer(new FTPCommand("LIST", 150), listing, false, sFunction))
                return false;
            Files.Clear();
            Directories.Clear();
            // Splits on CRLF and on bare LF; empty lines are dropped.
            foreach (string sLine in ControlEncoding.GetString(listing.ToArray()).Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                ServerFileData entry = ParseListLine(sLine);
                // Lines no pattern matches, such as a "total 12" header, are skipped, as are "."
                // and "..".
                if (entry == null || entry.fileName == "." || entry.fileName == "..")
                    continue;
                (entry.isDirectory ? Directories : Files).Add(entry);
            }
            return true;
        }

        /// <summary>
        /// Reads one line of a LIST reply, in Unix form ("-rw-r--r-- 1 owner group 42 Jan 01 12:00
        /// name") or DOS form ("01-01-20 12:00PM &lt;DIR&gt; name"); null for any other line.
        /// </summary>
        public static ServerFileData ParseListLine(string sLine)
        {
            // Groups: 1 type letter and nine permission characters (\S* allows a trailing mark
            // such as "+"), 2 owner, 3 group, 4 size, 5 date like "Jan 01 12:00" or "Jan 01 2020",
            // 6 name, which may contain spaces.
            Match unix = Regex.Match(sLine, @"^([\-dl][rwxsStT\-]{9})\S*\s+\d+\s+(\S+)\s+(\S+)\s+(\d+)\s+(\w{3}\s+\d+\s+[\d:]+)\s(.+)$");
            if (unix.Success)
            {
                ServerFileData data = new ServerFileData();
                data.permission = unix.Groups[1].Value;
                data.isDirectory = data.permission[0] == 'd';
                data.type = data.isDirectory ? "DIR" : "FILE";
                data.owner = unix.Groups[2].Value;
                data.group = unix.Groups[3].Value;
                // A size above int.MaxValue is clamped to int.MaxValue.
                data.size = (int)Math.Min(long.Parse(unix.Groups[4].Value), int.MaxValue);
                data.date = unix.Groups[5].Value;
                data.fileName = unix.Groups[6].Value;
                // "docs -> /srv/docs" keeps "docs"; links have isDirectory false, so they land in
                // Files.
                if (data.permission[0] == 'l' && data.fileName.Contains(" -> "))
                    data.fileName = data.fileName.Substring(0, data.fileName.IndexOf(" -> "));
                return data;
            }
            // Date and time as "01-01-20 12:00PM", then "<DIR>" or a byte count, then the name.
            Match dos = Regex.Match(sLine, @"^(\d{2}-\d{2}-\d{2,4}\s+\d{2}:\d{2}[AP]M)\s+(<DIR>|\d+)\s+(.+)$");
            if (dos.Success)
            {
                ServerFileData data = new ServerFileData();
                data.date = dos.Groups[1].Value;
                data.isDirectory = dos.Groups[2].Value == "<DIR>";
                data.type = data.isDirectory ? "DIR" : "FILE";
                // Folders get size 0.
                data.size = data.isDirectory ? 0 : (int)Math.Min(long.Parse(dos.Groups[2].Value), int.MaxValue);
                data.fileName = dos.Groups[3].Value;
                return data;
            }
            // Null lets List skip the line.
            return null;
        }
    }
}
