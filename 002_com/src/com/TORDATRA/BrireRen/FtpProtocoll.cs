using System;
using System.Collections;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.IO;

using zlib;

namespace com.TORDATRA.BrireRen
{
    class FtpProtocoll : IServerProtocoll
    {

        public bool SetServerSubDirectory(string sDirectory)
        {
            m_Settings.SetURI( sDirectory );
            return true;
        }

        private ServerFileInfo[] m_sFiles = null;

        private string m_sLastError = String.Empty;

        public Settings m_Settings = null;

        private bool m_bIsInProgress = false;
        private bool m_bIsConnected = false;

        private FTPCom.FTPC m_FTPC = null;

        /// <summary>
        /// This one event is shared by every operation: each command resets it, and any completion,
        /// error, 421 reply or dropped connection sets it. A true wait only means the component
        /// reported back, so LastError tells success from failure.
        /// </summary>
        private AutoResetEvent m_CurrentEvent = new AutoResetEvent(false);
        /// <summary>
        /// Limit in milliseconds for each single wait on a server reply (30 s).
        /// </summary>
        private static readonly int g_iTimeout = 30*1000;

        public FtpProtocoll( Settings settings )
        {
            m_Settings = settings;
        }

        public string LastError
        {
            get { return m_sLastError; }
            set {
                if (value == String.Empty)
                {
                    m_sLastError = String.Empty;
                }
                else
                {
                    // Any non-empty value is appended as a new timestamped line. Public calls
                    // clear the log first, so it holds only the errors of the latest call.
                    m_sLastError += String.Format("\r\n[{0}] {1}", DateTime.Now.ToLongTimeString(), value);
                }
            }
        }

        public bool IsConnected
        {
            get { return m_bIsConnected; }
        }

        public bool IsInProgress
        {
            get { return m_bIsInProgress; }
        }

        private bool RecursiveDirChange(string sPath)
        {
            bool bRes = false;

            // Walks the path one segment at a time and lists the folder before each change. For
            // "/a/b/", the empty first segment is skipped, then "a" and "b" are entered, and the
            // empty rest returns true.
            int iSlashPos = sPath.IndexOf( '/' );
            string sCurDir;

            if( iSlashPos < 0 )
                sCurDir = sPath;
            else
                sCurDir = sPath.Substring( 0, iSlashPos );

            if( sCurDir != String.Empty )
            {
                m_CurrentEvent.Reset();
                m_FTPC.ListFiles();
                bRes = m_CurrentEvent.WaitOne(g_iTimeout, false);
                
                if( !bRes )
                    return false;

                bRes = m_FTPC.DirChange( sCurDir );

                if( !bRes )
                    return false;

            }

            if( iSlashPos < 0 )
                return true;

            string sRest = sPath.Substring( iSlashPos + 1, sPath.Length - iSlashPos - 1 );

            if( sRest.Length <= 0 )
                return true;

            return RecursiveDirChange( sRest );
        }

        public bool Connect()
        {
            // Each connect builds a fresh component and subscribes to its events. m_bIsConnected
            // becomes true only if connect, login and the folder walk all succeed. An earlier
            // component is disconnected first.
            if (m_FTPC != null)
                m_FTPC.Disconnect();
            m_FTPC = new FTPCom.FTPC();

            m_FTPC.Hostname = m_Settings.ServerUri.Host;
            m_FTPC.LocalFolder = m_Settings.Directory.FullName;
            m_FTPC.Password = m_Settings.Password;
            m_FTPC.Port = m_Settings.ServerUri.Port;
            m_FTPC.RemoteFolder = Uri.UnescapeDataString( m_Settings.ServerUri.AbsolutePath );
            m_FTPC.Type = "I"; // connection type is binary (image) mode fixed
            m_FTPC.Username = m_Settings.Login;

            // connect self event handler functions to FTPC events
            m_FTPC.Connected += m_FTPC_Connected;
            m_FTPC.ConnectionFailure += m_FTPC_ConnectionFailure;
            m_FTPC.ConnectionTerminated += m_FTPC_ConnectionTerminated;
            m_FTPC.FTPCommand += m_FTPC_FTPCommand;
            m_FTPC.Error += m_FTPC_Error;
            m_FTPC.FileDownloadCompleted += m_FTPC_FileDownloadCompleted;
            m_FTPC.ListFilesCompleted += m_FTPC_ListFilesCompleted;
            m_FTPC.ListDirsCompleted += m_FTPC_ListDirsCompleted;
            m_FTPC.Logged += m_FTPC_Logged;
            m_FTPC.Message += m_FTPC_Message;
            m_FTPC.FileUploadCompleted += m_FTPC_FileUploadCompleted;
            m_FTPC.Transfered += m_FTPC_Transfered;


            m_bIsInProgress = true;
            LastError = String.Empty;

            m_CurrentEvent.Reset();
            bool bRes = m_FTPC.Connect();
                
            // The "starved" messages below mean the call was accepted but no event arrived within
            // g_iTimeout, or the event came with an error in LastError.
            if( bRes )
                bRes = m_CurrentEvent.WaitOne(g_iTimeout, false) && LastError == String.Empty;
            else
                LastError = "Connect call failed.";

            if( bRes )
            {
                m_CurrentEvent.Reset();

                bRes = m_FTPC.Login();

                if( bRes )
                    bRes = m_CurrentEvent.WaitOne(g_iTimeout, false) && LastError == String.Empty;
                else
                    LastError = "Login call failed.";

                if( bRes )
                {
                    // AbsolutePath is percent-escaped and starts with "/", so it is unescaped and
                    // the leading empty segment is skipped while walking.
                    bRes = RecursiveDirChange( Uri.UnescapeDataString( m_Settings.ServerUri.AbsolutePath ) );

                    if( !bRes )
                        LastError = "Changing to directory failed.";
                }
                else
                    LastError = "Login call starved.";
            }
            else
                LastError = "Connect call starved.";

            m_bIsConnected = bRes;
            m_bIsInProgress = false;
            
            return bRes;
        }

        public bool Disconnect()
        {
            m_bIsInProgress = true;
            LastError = String.Empty;
            m_FTPC.Disconnect();
            m_bIsConnected = false;
            m_bIsInProgress = false;
            return true;
        }

        public bool ListFiles(out ServerFileInfo[] files)
        {
            files = null;
            if (!m_bIsConnected)
                return false;

            m_bIsInProgress = true;
            LastError = String.Empty;

            m_CurrentEvent.Reset();
            m_FTPC.ListFiles();

            bool bRes = m_CurrentEvent.WaitOne(g_iTimeout, false) && LastError == String.Empty;

            if (bRes)
                files = m_sFiles;
            else
            {
                files = null;
                LastError = "List files call failed.";
            }

            m_bIsInProgress = false;
            return bRes;
        }

        public bool ListDirectories(out ServerFileInfo[] dirs)
        {
            dirs = null;
            if (!m_bIsConnected)
                return false;

            m_bIsInProgress = true;
            LastError = String.Empty;

            m_CurrentEvent.Reset();
            m_FTPC.ListDirectories();

            bool bRes = m_CurrentEvent.WaitOne(g_iTimeout, false) && LastError == String.Empty;

            if (bRes)
                dirs = m_sFiles;
            else
            {
                dirs = null;
                LastError = "List directories call failed.";
            }

            m_bIsInProgress = false;
            return bRes;
        }

        public bool MakeDirectory(string sColName)
        {
            if (!m_bIsConnected)
                return false;

            m_bIsInProgress = true;
            LastError = String.Empty;

            bool bRes = m_FTPC.DirCreate(sColName);

            m_bIsInProgress = false;
            return bRes;
        }

        /// <summary>
        /// copying on the server is not supported over FTP,
        /// hence this method is unimplemented and will always fail.  
        /// </summary>
        /// <param name="sFrom">Source file to copy.</param>
        /// <param name="sTo">Destination for the copy process.</param>
        /// <returns></returns>
        public bool Copy(string sFrom, string sTo)
        {
            return false;
        }


        /// <summary>
        /// moving on the server is not supported over FTP,
        /// hence this method is unimplemented and will always fail.  
        /// </summary>
        /// <param name="sFrom">Source file to move.</param>
        /// <param name="sTo">Destination for the move process.</param>
        /// <returns></returns>
        public bool Move(string sFrom, string sTo)
        {
            return false;
        }
        
        /// <summary>
        /// in FTPs there are no such things as Locking and Unlocking files,
        /// hence this method is unimplemented and will always succeed.  
        /// </summary>
        /// <param name="file">File to lock.</param>
        /// <returns></returns>
        public bool Lock(ServerFileInfo file)
        {
            return true;
        }

        /// <summary>
        /// in FTPs there are no such things as Locking and Unlocking files,
        /// hence this method is unimplemented and will always succeed.  
        /// </summary>
        /// <param name="file">File to unlock.</param>
        /// <returns></returns>
        public bool Unlock(ServerFileInfo file)
        {
            return true;
        }

        public bool Get(ServerFileInfo file)
        {
            if (!m_bIsConnected)
                return false;

            m_bIsInProgress = true;
            LastError = String.Empty;

            m_CurrentEvent.Reset();
            // The component downloads into LocalFolder, so it is pointed at the target file's
            // directory first.
            m_FTPC.LocalFolder = Path.GetDirectoryName(file.LocalName);

            bool bRes = m_FTPC.FileDownload(file.ServerName);

            if (bRes)
            {
                bRes = false;

                // Waits in 30 s slices and sends NOOP after each slice, so a long download keeps
                // the session alive. The loop ends only when an event arrives or a connection
                // handler clears m_bIsConnected.
                while (!bRes && m_bIsConnected)
                {
                    bRes = m_CurrentEvent.WaitOne(g_iTimeout, false);
                    m_FTPC.Command("NOOP",200); // FTP noop command to keep connection open
                }
                // A compressed file arrives as its zlib stream under the server name and is
                // inflated into the local name. A failed inflation leaves no local file, so the
                // download fails.
                string sCompressed = Path.Combine(m_FTPC.LocalFolder, file.ServerName);
                long lReceived = -1;
                if (file.Compress && File.Exists(sCompressed))
                {
                    lReceived = new FileInfo(sCompressed).Length;
                    try
                    {
                        using (FileStream input = File.OpenRead(sCompressed))
                        using (ZOutputStream unzip = new ZOutputStream(File.Create(file.LocalName)))
                            if (!WorkerClass.CopyStream(input, unzip))
                                throw new InvalidDataException("decompression failed.");
                    }
                    catch (Exception ex)
                    {
                        LastError = ex.Message;
                        File.Delete(file.LocalName);
                    }
                    File.Delete(sCompressed);
                }
                bRes = false;

                // Success also needs a name and size match in m_sFiles, which holds whatever the
                // latest file or directory listing put there.
                if (file.Exists)
                {
                    // find his file in server file list to make sure it really exists
                    foreach (ServerFileInfo curFile in m_sFiles)
                    {
                        if (curFile.ServerName == file.ServerName && curFile.Size == file.Size)
                        {
                            bRes = true;
                            break;
                        }
                    }
                }

                if (!bRes)
                    LastError = String.Format("file {0} not found or filesize missmatched.", file.ServerName);
                // A complete compressed download takes the size of the inflated file, as the
                // caller compares it with the local file.
                else if (lReceived == file.Size)
                    file.Size = new FileInfo(file.LocalName).Length;
            }
            else
                LastError = "get command failed.";

            m_bIsInProgress = false;
            return bRes;
        }

        public bool Exists(ServerFileInfo file)
        {
            // Refreshes m_sFiles as a side effect. This method does not check m_bIsConnected or
            // set the in-progress flag.
            m_CurrentEvent.Reset();
            m_FTPC.ListFiles();

            bool bRes = m_CurrentEvent.WaitOne(g_iTimeout, false);

            if (!bRes)
                return false;
            
            foreach( ServerFileInfo curFile in m_sFiles )
                if( curFile.ServerName == file.ServerName )
                    return true;

            return false;
        }

        public bool Put(ServerFileInfo file)
        {
            if (!m_bIsConnected)
                return false;

            m_bIsInProgress = true;
            LastError = String.Empty;

            m_CurrentEvent.Reset();
            // The component sends files as they are: a compressed one goes as its zlib copy,
            // written to the temp folder under its server name.
            string sLocalFolder = m_FTPC.LocalFolder;
            if (file.Compress)
            {
                m_FTPC.LocalFolder = Path.GetTempPath();
                using (FileStream input = File.OpenRead(file.LocalName))
                using (ZOutputStream zip = new ZOutputStream(File.Create(Path.Combine(m_FTPC.LocalFolder, file.ServerName)), zlibConst.Z_BEST_COMPRESSION))
                    WorkerClass.CopyStream(input, zip);
            }
            // There is no timeout here, so an accepted upload returns only once the component
            // signals.
            bool bRes = m_FTPC.FileUpload(file.ServerName, file.Size) && m_CurrentEvent.WaitOne() && LastError == String.Empty;
            if (file.Compress)
            {
                File.Delete(Path.Combine(m_FTPC.LocalFolder, file.ServerName));
                m_FTPC.LocalFolder = sLocalFolder;
            }

            m_bIsInProgress = false;
            return bRes;
        }

        public bool Delete(ServerFileInfo file)
        {
            m_bIsInProgress = true;
            LastError = String.Empty;
            bool bRes = m_FTPC.Delete(file.ServerName);

            m_bIsInProgress = false;
            return bRes;
        }

              

        /** 
         * FTP component events
         */

        // called when a FTP command is sent to the server.
        void m_FTPC_FTPCommand(object sender, FTPCom.FTPEventArgs e)
        {
        }
        
        // called when the FTP component receives message from the server
        void m_FTPC_Message(object sender, FTPCom.FTPEventArgs e)
        {
            // Passes a 421 reply to the error handler so it is logged and any waiting call wakes
            // up instead of running into the timeout.
            if( e.Message.StartsWith( "421" ) ) // connection timed out due to inactivity
                this.m_FTPC_Error( sender, e );
        }

        // called when the component encounters an error
        void m_FTPC_Error(object sender, FTPCom.FTPEventArgs e)
        {
            LastError = String.Format("err: {1} ({0})", e.FunctionName, e.Message);
            m_CurrentEvent.Set();
        }

        // connection to the FTP server has been established
        void m_FTPC_Connected(object sender, FTPCom.FTPEventArgs e)
        {
            m_CurrentEvent.Set();
        }

        void m_FTPC_FileDownloadCompleted(object sender, FTPCom.FTPEventArgs e)
        {
            m_CurrentEvent.Set();
        }

        void m_FTPC_ListFilesCompleted(object sender, FTPCom.FTPEventArgs e)
        {
            // the returned data is in m_FTPC.Files
            // convert them into our format
            FTPCom.ServerFileData[] fileData = m_FTPC.Files.ToArray();
            ArrayList sFiles = new ArrayList( fileData.Length );

            foreach( FTPCom.ServerFileData curFile in fileData )
            {
                ServerFileInfo sserverdata = ServerFileInfo.CreateFromServer(curFile.fileName, m_Settings.Directory.FullName );
                sserverdata.Size = curFile.size;

                sFiles.Add( sserverdata );
            }

            m_sFiles = sFiles.ToArray( typeof( ServerFileInfo ) ) as ServerFileInfo[];
            
            m_CurrentEvent.Set();
        }

        void m_FTPC_ListDirsCompleted( object sender, FTPCom.FTPEventArgs e )
        {
            // the returned data is in m_FTPC.Directories
            // convert them into our format
            FTPCom.ServerFileData[] dirData = m_FTPC.Directories.ToArray();
            ArrayList sDirs = new ArrayList(dirData.Length);

            foreach (FTPCom.ServerFileData curDir in dirData)
            {
                ServerFileInfo sserverdata = ServerFileInfo.CreateFromServer(curDir.fileName, m_Settings.Directory.FullName);

                sDirs.Add(sserverdata);
            }

            // Directory listings share m_sFiles with file listings and leave Size unset, so each
            // listing replaces the other's result.
            m_sFiles = sDirs.ToArray( typeof( ServerFileInfo ) ) as ServerFileInfo[];
            
            m_CurrentEvent.Set();
        }

        void m_FTPC_Logged(object sender, FTPCom.FTPEventArgs e)
        {
            m_CurrentEvent.Set();
        }

        void m_FTPC_FileUploadCompleted(object sender, FTPCom.FTPEventArgs e)
        {
            m_CurrentEvent.Set();
        }

        void m_FTPC_Transfered(object sender, FTPCom.FTPEventArgs e)
        {
        }

        void m_FTPC_ConnectionFailure(object sender, FTPCom.FTPEventArgs e)
        {
            // Clearing m_bIsConnected here also ends the wait loop in Get, and Set releases any
            // caller still blocked on the event. The message is kept after Disconnect cleared
            // the log.
            Disconnect();
            if (e.Message != String.Empty)
                LastError = e.Message;
            m_CurrentEvent.Set();
        }

        void m_FTPC_ConnectionTerminated(object sender, FTPCom.FTPEventArgs e)
        {
            Disconnect();
            if (e.Message != String.Empty)
                LastError = e.Message;
            m_CurrentEvent.Set();
        }
    }
}
