/*
 * Runs a polling worker that moves files between a local directory and one or more remote servers
 * over sftp, ftp or webdav, and writes a timestamped console log that can be redirected to a file.
 * DoWork loads the settings and then waits on a terminate event with a timeout. Each timeout walks
 * every configured server and either uploads (SendDirectory) or downloads (ReceiveDirectory),
 * depending on the service flag. Files are guarded by a local lock file and, on the server, by a
 * companion lock entry that marks an upload as complete. In directory-size-check mode, a download
 * waits until a .3OX group or server subdirectory shows the same total size on two polls in a row,
 * keeping the last sizes in a static per-URI map, and then zips what was fetched. All state is
 * static and shared: the current protocol, the stop and restart flags, the log streams and that
 * map, while DoTerminate and DoRestart set flags that the loops check between files and between
 * servers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.IO;
using System.Reflection;			 /// Assembly
using System.ComponentModel;		 /// Component
using System.Diagnostics;
using System.Xml.Serialization;

using System.Text.RegularExpressions;	 /// Regex
using System.Threading;			 /// AutoResetEvent
using System.ServiceProcess;

using System.Security;

using System.Security.Principal;	/// for WindowsIdentity
using System.Security.AccessControl;	/// for FileSecurity

using ICSharpCode.SharpZipLib.Zip;	   /// FastZip
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using ICSharpCode.SharpZipLib.Zip.Compression;

namespace com.TORDATRA.BrireRen
{
	/// <summary>
	/// Static holder for all worker state, so the flags, the protocol object and the log streams
	/// are shared by DoWork, DoTerminate, DoRestart and readers of IsBusy or CurrentLockFile.
	/// </summary>
	static class WorkerClass
	{
        public static readonly String CompressedExtension = ".sks";
        /// <summary>
        /// Set when a protocol error text contains RequestCanceled during an upload or a file
        /// listing; DoWork then builds and initializes a new Settings before its next wait and
        /// clears the flag.
        /// </summary>
        private static bool bRequestCanceled = false;
        

        
        /// <summary>
        /// Copies input to its end into output and flushes, returning true on success. A failed
        /// attempt writes its message to the console and is retried with a doubled buffer, starting
        /// at buffsize: 16384, 32768, 65536, 131072 and 262144 bytes, so at most five attempts. An
        /// empty input reads 0 at once and still returns true. Neither stream is closed here;
        /// callers close them.
        /// </summary>
        public static bool CopyStream( Stream input, Stream output)
        {
            int bsize = buffsize;
            // A copy is tried again with a bigger buffer only while nothing has been read, since
            // a read part of the input cannot be read again.
            bool bConsumed = false;
            while (bsize <= 256 * 1024 && bConsumed == false)
            {
                try
                {
                    byte[] buffer = new byte[bsize];
                    int read = input.Read(buffer, 0, bsize);
                    // Only the first read sets this, so a failure after any data was read ends the
                    // retries and the method returns false.
                    bConsumed = read > 0;
                    while (read > 0)
                    {
                        output.Write(buffer, 0, read);
                        read = input.Read(buffer, 0, bsize);
                    }//while

                    // The flush is inside the try, so a failing flush also counts as a failed
                    // attempt and may trigger a retry.
                    output.Flush();
                    return true;
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    // After the 262144-byte attempt fails, bsize becomes 524288, the loop
                    // condition fails and false is returned.
                    bsize *= 2;
                }
            }//while
            return false;
        }//CopyStream()
        
		// Private member variables
		private static int buffsize = 16384;
        /// <summary>
        /// Milliseconds DoWork waits between polls: 4192 unless Settings.TimeoutInterval is above
        /// zero, which replaces it once when DoWork starts.
        /// </summary>
        private static int TimeoutInterval = 4192;
        /// <summary>
        /// For each server URI, the total size last seen for each pending .3OX group or
        /// subdirectory name. A group is fetched only when a poll finds the same total as the poll
        /// before. Seen first at 5000 bytes, it is added and postponed; seen again at 5000, it is
        /// downloaded and removed; seen instead at 6000, the entry is updated and it waits another
        /// poll. DoWork creates the entries for configured URIs, and ReceiveFTPDirectoryStructure
        /// creates them for subdirectory URIs.
        /// </summary>
        private static Dictionary<Uri, Dictionary<String, long>> filesPendingForDownload = new Dictionary<Uri, Dictionary<string, long>>();
        /// <summary>
        /// Reports whether the protocol created by the latest send or receive pass has a transfer
        /// in progress, and false before any pass has created one.
        /// </summary>
        public static Boolean IsBusy
        {
            get
            {
                if (serverprotocol == null)
                {
                    return false;
                }
                else
                {
                    return serverprotocol.IsInProgress;
                }
            }
        }
		/// <summary>
		/// Sets the terminate flag, which the per-file and per-server loops check, and signals the
		/// event at index 0. The wait in DoWork then returns Terminate at once, or on its next wait
		/// if a pass is running, since an AutoResetEvent stays set until a wait consumes it.
		/// </summary>
		public static void DoTerminate()
		{
			m_bDoTerminate = true;
			m_Events[(int)ThreadCommand.Terminate].Set();
		}

		/// <summary>
		/// Sets the restart flag, which stops the current file and server loops, and sends the
		/// custom command BrireRen.TT_STOP to the Windows service named BrireRen when its
		/// controller reports that it can stop. The wait event is not signalled here.
		/// </summary>
		public static void DoRestart()
		{
			m_bDoRestart = true;
			ServiceController sc = new ServiceController("BrireRen");
			if (sc.CanStop == true)
			{
				sc.ExecuteCommand(BrireRen.TT_STOP);
			}	  
		}
		/// <summary>
		/// Maps the return of WaitHandle.WaitAny onto commands. Terminate is 0, the index of the
		/// only event in m_Events, and Timeout equals WaitHandle.WaitTimeout, so the returned int
		/// can be cast straight to this enum.
		/// </summary>
		enum ThreadCommand : int
		{
            Terminate = 0,
			Timeout   = WaitHandle.WaitTimeout,
            Restart = 259,
		}
		
		/// <summary>
		/// Checked between files and between servers; DoWork clears both when it starts.
		/// </summary>
		private static Boolean m_bDoTerminate = false;
		private static Boolean m_bDoRestart   = false;

        /// <summary>
        /// Holds a single event, whose index must stay equal to ThreadCommand.Terminate because
        /// DoTerminate and DoWork index the array with that value.
        /// </summary>
        private static AutoResetEvent[] m_Events   = {new AutoResetEvent(false) };

        /// <summary>
        /// Protocol of the current pass; SendDirectory and ReceiveDirectory replace it on each pass
        /// according to Settings.ServerType, and IsBusy reads it.
        /// </summary>
        private static IServerProtocoll serverprotocol = null;
        /// <summary>
        /// File stream and writer behind the redirected console; both are null while logging goes
        /// to the original output.
        /// </summary>
        private static FileStream ostrm = null;
        private static StreamWriter writer = null;
        /// <summary>
        /// Console output saved by RedirectLog and put back by ResetLog; it starts as the process
        /// console.
        /// </summary>
        private static TextWriter oldOut = Console.Out;


        /// <summary>
        /// True when the last log write ended a line, so the next write starts with date and time.
        /// Log followed by LogLn therefore yields one line with one timestamp, for example
        /// "attempting to lock x ... done.".
        /// </summary>
        private static Boolean m_bHasNewLine = true;


        /// <summary>
        /// Gates every log write; RedirectLog or the DoLog property turns it on.
        /// </summary>
        private static Boolean m_bDoLog = false;
		/// <summary>
		/// Set from outside through ModeService; the log file and its rotation are used only when
		/// this is true.
		/// </summary>
		private static Boolean m_bModeService = false;

		/// <summary>
		/// Lock info of the file being uploaded, exposed through CurrentLockFile.
		/// </summary>
		private static ServerFileInfo m_sCurrentLockFile = null;	   

		/// <summary>
		/// Turns logging on and sends console output to BrireRen.log in the folder of the executing
		/// assembly, but only in service mode with a positive Settings.MaxLogLength; otherwise
		/// nothing changes. The file is opened for appending and shared for reading, so it can be
		/// read while it grows.
		/// </summary>
		public static void RedirectLog()
		{
			if (Settings.MaxLogLength > 0 && ModeService)
			{
				DoLog = true;

				//	Opens the file
                try
				{
				    // Saved before SetOut so that ResetLog restores the stream that was active,
				    // not the writer installed here.
				    oldOut = Console.Out;
                    ostrm = new FileStream(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\BrireRen.log", FileMode.Append, FileAccess.Write, FileShare.Read);
                    writer = new StreamWriter(ostrm);
				    // Redirect the out Console stream
				    Console.SetOut(writer);
				}
				catch (Exception e)
				{
					// On failure DoLog stays on, and messages keep going to the earlier console
					// output.
					Console.WriteLine("Cannot open outfile for writing");
					Console.WriteLine(e.Message);
					return ;
				}			
			}
		}

		/// <summary>
		/// Rotates the log once its length passes Settings.MaxLogLength. The file is closed first,
		/// because it is held open and shared only for reading. It is then renamed with .bak
		/// appended, after any older .bak is deleted, and a new log is opened, so only one backup
		/// is kept. With MaxLogLength at 1000000, a 1000001-byte log is rotated at the next check.
		/// Errors go to the console, and the worker keeps running.
		/// </summary>
		static private void CheckLogAndReset()
		{
			if (Settings.MaxLogLength > 0 && ModeService)
			{
				try
				{
					if (Settings.MaxLogLength > 0 && ostrm != null && ostrm.Length > Settings.MaxLogLength)
					{
						ResetLog();

						string sLogFileName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\BrireRen.log";
						if (File.Exists(sLogFileName + ".bak"))
							File.Delete(sLogFileName + ".bak");
						File.Move(sLogFileName, sLogFileName + ".bak");

						// Opens the same path again; since the old file was moved away, logging
						// continues in a new file.
						RedirectLog();
					}
				}
				catch(Exception e)
				{
					Console.WriteLine("Cannot move outfile to bak file");
					Console.WriteLine(e.Message);
				}
			}
		}

        /// <summary>
        /// Restores the console output saved by RedirectLog, then closes the log writer and stream
        /// and sets them to null so a later RedirectLog can open them again. It acts only under the
        /// same condition as RedirectLog: service mode and a positive MaxLogLength.
        /// </summary>
        public static void ResetLog()
        {
            if (Settings.MaxLogLength > 0 && ModeService)
            {
                // Flush before reset the Console
                Console.Out.Flush();

                // Reset the Console
                Console.SetOut(oldOut);
                // The null checks cover a reset after RedirectLog failed to open the file, when
                // both fields are still null.
                if (writer != null)
                {
                    writer.Close();
                    writer.Dispose();
                    writer = null;
                }
                if (ostrm != null)
                {
                    ostrm.Close();
                    ostrm.Dispose();
                    ostrm = null;
                }
            }
        }
		/// <summary>
		/// Writes a composite format string and its arguments to the console, which may be the log
		/// file. A date and time prefix is added only when the previous write ended a line. Output
		/// is flushed at once, so the file stays current even if the process stops.
		/// </summary>
		private static void WriteToLog(string sText, Boolean newLine, params object[] parameter)
		{
			if(m_bDoLog == true)
			{
			    if (m_bHasNewLine == true)
			    {
				    Console.Write ("{0} {1} ", DateTime.Now.ToShortDateString(), DateTime.Now.ToLongTimeString());
			    }
			    if (newLine == true)
			    {
				    Console.WriteLine(sText , parameter);
			    }
			    else
			    {
				    Console.Write(sText, parameter);
			    }
                Console.Out.Flush();
                // Remembered so the next call knows whether to add a timestamp.
                m_bHasNewLine = newLine;
			}
		}
		
		/// <summary>
		/// Writes without ending the line; it is used before an operation whose outcome LogLn then
		/// appends.
		/// </summary>
		private static void Log(string sText, params object[] parameter)
		{
			WriteToLog(sText, false, parameter);
		}
		
		/// <summary>
		/// Writes and ends the line, so the next write gets a fresh timestamp.
		/// </summary>
		private static void LogLn(string sText, params object[] parameter)
		{
			WriteToLog(sText, true, parameter);
		}

		/// <summary>
		/// Writes the exception message and its stack trace, followed by the file, method, line and
		/// column of the last frame of the trace, using the same timestamp rule as WriteToLog.
		/// File, line and column come from symbol information, requested with the true argument;
		/// without symbols the file name is empty and line and column show 0. If building the text
		/// throws, only the timestamp and an empty line are written.
		/// </summary>
		public static void ExceptionLogging(Exception ex)
		{
			if (m_bDoLog == true)
			{
				String errinfo = "";

				try
				{
					StackTrace trace = new StackTrace(ex, true);
					string filename = "";
					string methode = "";
					string sline = "";
					string scol = "";
					if (trace.FrameCount > 0)
					{
						StackFrame frame = trace.GetFrame(trace.FrameCount - 1);

						filename = frame.GetFileName();
						methode = frame.GetMethod().ToString();
						int line = frame.GetFileLineNumber();
						sline = line.ToString();

						int col = frame.GetFileColumnNumber();
						scol = col.ToString();
					}

					errinfo = ex.Message + "\n\r" + ex.StackTrace +
								"\n\rFileName: " + filename +
								"\n\rMethod  : " + methode +
								"\n\rLine    : " + sline +
								"\n\rColumn  : " + scol;
				}
				catch (Exception)
				{
				}

				if (m_bHasNewLine == true)
				{
					Console.Write("{0} {1} ", DateTime.Now.ToShortDateString(), DateTime.Now.ToLongTimeString());
				}
                Console.WriteLine(errinfo);
                Console.Out.Flush();
                // An exception entry always ends its line, so the next write starts with a
                // timestamp.
                m_bHasNewLine = true;
			}
		}

		/// <summary>
		/// Reads or sets m_bDoLog directly; setting it to true logs to the current console without
		/// opening a file.
		/// </summary>
		public static Boolean DoLog
		{
			get
			{
				return m_bDoLog;
			}
			set
			{
				m_bDoLog = value;
			}
		}

		/// <summary>
		/// Must be set before RedirectLog for the log file to be used; it also gates
		/// CheckLogAndReset and ResetLog.
		/// </summary>
		public static Boolean ModeService
		{
			get
			{
				return m_bModeService;
			}
			set
			{
				m_bModeService = value;
			}
		}

		/// <summary>
		/// Lock info of the file SendDirectory is handling, or null between files; there is no
		/// setter.
		/// </summary>
		public static ServerFileInfo CurrentLockFile
		{
			get
			{
				return m_sCurrentLockFile;
			}
		}

        /// <summary>
        /// Uploads the files of the configured local directory that match the search pattern, one
        /// at a time. Each file gets a local FileLock and is Put to the server, then its lock entry
        /// is Put too. Only when both succeed is the local file deleted. When size checking is off,
        /// ReceiveFilesOfDirectory skips server files that have no lock entry, so the entry is
        /// written after the data. A failed upload keeps the local file for the next poll.
        /// </summary>
        static private void SendDirectory(Settings settings)
        {
            // A null result means the directory was not found, as the else branch logs; an empty
            // array ends the method with no connection made.
            ServerFileInfo[] serverFiles = ServerFileInfo.CreateFromDirectory(settings.Directory, settings.SearchPattern, settings.UseCompression);
			
			if (serverFiles != null)
            {
                if (serverFiles.Length > 0)
                {
                    LogLn("found {0} files in directory {1}", serverFiles.Length, settings.Directory.Name);
                    // Any other ServerType leaves serverprotocol as it was.
                    switch (settings.ServerType)
                    {
                        case ServerType.sftp: serverprotocol = new SftpProtocoll(settings); break;
                        case ServerType.ftp: serverprotocol = new FtpProtocoll(settings); break;
                        case ServerType.webdav: serverprotocol = new WebdavProtocoll(settings); break;
                    }
                    // Cleared so that the error check at the end reflects only this pass.
                    serverprotocol.LastError = "";

                    Log("connecting to '{0}' with {1} for upload... ", settings.ServerUri, settings.ServerType);

                    if (serverprotocol.Connect() == true)
                    {
                        LogLn("done:" + serverprotocol.LastError);

                        foreach (ServerFileInfo file in serverFiles)
                        {
                            // Checked before each file, so a terminate or restart request stops
                            // the batch between files, not during one.
                            if (m_bDoTerminate == true)
                                break;
                            if (m_bDoRestart == true)
                                break;

                            // Lock markers (.lock) and .tem files are never uploaded.
                            if (file.LocalName.EndsWith(".lock") == true)
                                continue;

                            if (file.LocalName.EndsWith(".tem") == true)
                                continue;

                            // If another holder has the local lock on this file, it is skipped
                            // until the next poll.
                            FileLock flock = new FileLock(file.LocalName);
                            Log("attempting to lock {0} ... ", file.LocalName);
                            if (flock.CreateLock() == true)
                            {
                                LogLn("done.");														   

                                // DaxChecker is started for each locked file with the checker
                                // setting, the directory path and the search pattern.
                                DaxChecker dax = new DaxChecker();
                                dax.StartDaxChecker(settings.DaxChecker, settings.Directory.FullName, settings.SearchPattern);

                                // send
                                ServerFileInfo serverFileLock = file.CreateLockInfo();
                                bool result;

                                // Published before any server access for this file and cleared on
                                // each handled outcome below.
                                m_sCurrentLockFile = serverFileLock;
                                Log("testing server for lock file {0} ... ", serverFileLock.ServerName);
                                // An existing lock entry would mark an older copy as complete, so
                                // it is deleted before the new data is sent. If that delete fails,
                                // the local lock is released, the connection closed, and the rest
                                // of the batch left for the next poll.
                                if (serverprotocol.Exists(serverFileLock) == true)
                                {
                                    LogLn("found.");
                                    Log("deleting lock file {0} on server ... ", serverFileLock.ServerName);
                                    result = serverprotocol.Delete(serverFileLock);
                                    if (result == false)
                                    {
                                        LogLn("failed: " + serverprotocol.LastError);
                                        Log("removing lock and disconnecting ...");
                                        if (flock.RemoveLock() == true)
                                        {
                                            LogLn("done.");
                                        }
                                        else
                                        {
                                            LogLn("failed: " + flock.sError);
                                        }
                                        m_sCurrentLockFile = null;

                                        serverprotocol.Disconnect();
                                        break;
                                    }
                                    LogLn("done.");
                                }
                                else
                                {
                                    LogLn("not found: " + serverprotocol.LastError);
                                }

                                Log("sending file {0} to server ... ", file.LocalName);
                                // On failure the local lock is removed and the local file kept, so
                                // it is sent again on the next poll.
                                result = serverprotocol.Put(file);
                                if (result == true)
                                {
                                    LogLn("done.");

                                    Log("marking file {0} on server as locked ... ", file.ServerName);
                                    // The lock entry is written only after the data has arrived;
                                    // if this Put fails, the local file is kept for the next poll.
                                    result = serverprotocol.Put(serverFileLock);
                                    if (result == true)
                                    {
                                        LogLn("done");
                                    }
                                    else
                                    {
                                        LogLn("failed: " + serverprotocol.LastError);

                                        Log("removing lock and skipping ... ");
                                        if (flock.RemoveLock() == true)
                                        {
                                            LogLn("done");
                                        }
                                        else
                                        {
                                            LogLn("failed: " + flock.sError);
                                        }
                                        m_sCurrentLockFile = null;
                                        continue;
                                    }
                                }
                                else
                                {
                                    LogLn("failed: " + serverprotocol.LastError);

                                    Log("removing lock and skipping... ");
                                    if (flock.RemoveLock() == true)
                                    {
                                        LogLn("done.");
                                    }
                                    else
                                    {
                                        LogLn("failed: " + flock.sError);
                                    }
                                    m_sCurrentLockFile = null;
                                    // A RequestCanceled error makes DoWork rebuild its settings
                                    // before the next poll.
                                    if (serverprotocol.LastError.Contains("RequestCanceled"))
                                    {
                                        bRequestCanceled = true;
                                    }
                                    continue;
                                }

                                Log("deleting local file and removing lock ... ");
                                // The local file is deleted only after both Puts succeeded, and
                                // the finally releases the local lock whether or not the delete
                                // worked.
                                try
                                {
                                    File.Delete(file.LocalName);
                                    LogLn("done");
                                }
                                catch (Exception e)
                                {
                                    LogLn(e.Message);
                                }
                                finally
                                {
                                    flock.RemoveLock();
                                    m_sCurrentLockFile = null;
                                }
                            }
                            else
                            {
                                LogLn("failed: {0}", flock.sError);
                                LogLn("skipping");
                            }
                        }
                        // Closed here unless the failed lock-entry delete already disconnected.
                        if (serverprotocol.IsConnected == true)
                        {
                            serverprotocol.Disconnect();
                        }
                    }
                    else
                    {
                        LogLn("error:" + serverprotocol.LastError);
                    }

                    if (serverprotocol.LastError != "")
                    {
                        return;
                    }
                }
            }
			else 
			{
				LogLn("The directory '{0}' doesn't exist.", settings.Directory.FullName);
			}
        }

        /// <summary>
        /// Downloads from the configured server URI into the local directory. Without directory
        /// size checking, every file that has a server lock entry is fetched. With it, the .3OX
        /// groups in the root and then the subdirectory tree are fetched once their total size is
        /// stable over two polls, and each ends up as a zip in the local directory.
        /// </summary>
        static private void ReceiveDirectory(Settings settings)
        {
            switch (settings.ServerType)
            {
                case ServerType.sftp: serverprotocol = new SftpProtocoll(settings); break;
                case ServerType.ftp: serverprotocol = new FtpProtocoll(settings); break;
                case ServerType.webdav: serverprotocol = new WebdavProtocoll(settings); break;
            }
            serverprotocol.LastError = "";
            if (serverprotocol.Connect() == true)
            {
                if (settings.UseDirectorySizeCheck)
                {
                    ServerFileInfo[] subfiles = null;
                    long totalFileSize = 0;
                    bool result = false;

                    try
                    {
                        // A throw here is logged and treated like a failed listing: the group pass
                        // is skipped, but the subdirectory walk below still runs.
                        result = serverprotocol.ListFiles(out subfiles);

                    }
                    catch (Exception ex)
                    {
                        LogLn("Exception in ReceiveDirectory 1 : " + ex.Message);
                        ExceptionLogging(ex);
                    }

                    if (result && subfiles != null && subfiles.Length > 0)
                    {
                        LogLn("processing root directory {0} for 3OX files: ", settings.ServerUri.AbsoluteUri);
                        string directory = settings.Directory.FullName;
                        // Names are compared in upper case, so both .3ox and .3OX match.
                        ServerFileInfo[] files3Ox = subfiles.Where(f => f.ServerName.ToUpper().EndsWith(".3OX")).ToArray();
                        // The map for this URI must already exist; DoWork creates one for each
                        // configured server URI before polling starts.
                        Dictionary<String, long> dict = filesPendingForDownload[settings.ServerUri];

                        foreach (ServerFileInfo file3Ox in files3Ox)
                        {
                            String file3oxNameWithoutExtension = Path.GetFileNameWithoutExtension(file3Ox.ServerName);
                            // The base name becomes a local folder, so names that are empty, made
                            // only of dots or spaces, or hold characters invalid in file names are
                            // rejected.
                            if (!IsPlainDirectoryName(file3oxNameWithoutExtension))
                            {
                                LogLn("skipping {0} (invalid directory name).", file3Ox.ServerName);
                                continue;
                            }
                            // The group total sums every listed file whose name starts with the
                            // base name, the .3OX file included. For A.3OX at 100 bytes and
                            // A_1.dat at 400 bytes, the total is 500.
                            totalFileSize = subfiles.Where(f => f.ServerName.IndexOf(file3oxNameWithoutExtension, 0) == 0).Select(f => f.Size).Sum();

                            if (dict.ContainsKey(file3Ox.ServerName))
                            {
                                // The same total as the last poll means the group is treated as
                                // finished uploading.
                                if (dict[file3Ox.ServerName] == totalFileSize)
                                {
                                    if (!Directory.Exists(directory + @"\" + file3oxNameWithoutExtension))
                                    {
                                        Directory.CreateDirectory(directory + @"\" + file3oxNameWithoutExtension);
                                    }
                                    // Settings.Directory points at the group folder while its
                                    // files are fetched, then is set back right after.
                                    settings.SetDirectory(directory + @"\" + file3oxNameWithoutExtension);
                    
                                    // The base name is passed as a pattern, and
                                    // ReceiveFilesOfDirectory keeps only server names that contain
                                    // it.
                                    ReceiveFilesOfDirectory(settings, file3oxNameWithoutExtension);

                                    settings.SetDirectory(directory);
                                    // Removed so that a later group with the same name starts a
                                    // new two-poll check.
                                    dict.Remove(file3Ox.ServerName);

                                    // The files now in the group folder are packed into a zip
                                    // named after the base name, beside the folder, with flat
                                    // entry names, and the folder is then deleted. An existing zip
                                    // with that name is overwritten. If zipping fails, the folder
                                    // is kept and the error logged.
                                    String[] extractedFiles3OxNames = Directory.GetFiles(directory + @"\" + file3oxNameWithoutExtension);
                                    if (extractedFiles3OxNames.Length > 0)
                                    {
                                        try
                                        {
                                            String zipFileName3Ox = directory + @"\" + file3oxNameWithoutExtension + ".zip";
                                            FileStream zipFileStream3Ox = new FileStream(zipFileName3Ox, FileMode.Create);
                                            // The streams are closed also when a file cannot be read.
                                            using (ZipOutputStream zipStream3Ox = new ZipOutputStream(zipFileStream3Ox))
                                            {
                                                foreach (String extractedFile3OxName in extractedFiles3OxNames)
                                                {
                                                    zipStream3Ox.PutNextEntry(new ZipEntry(Path.GetFileName(extractedFile3OxName)));
                                                    byte[] buffer = new byte[1024];
                                                    using (FileStream fileStream = new FileStream(extractedFile3OxName, FileMode.Open))
                                                    {
                                                        int readLocal;
                                                        while ((readLocal = fileStream.Read(buffer, 0, buffer.Length)) > 0)
                                                        {
                                                            zipStream3Ox.Write(buffer, 0, readLocal);
                                                        }
                                                    }
                                                }
                                                zipStream3Ox.Finish();
                                                zipStream3Ox.Close();
                                            }
                                            Directory.Delete(directory + @"\" + file3oxNameWithoutExtension, true);
                                        }
                                        catch (Exception ex)
                                        {
                                            LogLn("failed to zip received files in {0} /err: {1}", directory + @"\" + file3oxNameWithoutExtension, ex.Message);
                                        }
                                    }
                                }
                                else
                                {
                                    LogLn("download postponed {0} (files are being uploaded).", file3oxNameWithoutExtension);
                                    // A different total is stored, and the group waits another
                                    // poll.
                                    dict[file3Ox.ServerName] = totalFileSize;
                                }
                            }
                            else
                            {
                                LogLn("download postponed {0} (files are being uploaded).", file3oxNameWithoutExtension);
                                // First sighting: the total is recorded and the group waits.
                                dict.Add(file3Ox.ServerName, totalFileSize);
                            }
                        }
                    }
 
                    // The subdirectory walk runs after the groups on every size-check pass,
                    // starting at the root level.
                    ReceiveFTPDirectoryStructure(serverprotocol, settings, totalFileSize, subfiles, true);
                }
                else
                {
                    // An empty pattern makes every file at the URI a candidate.
                    ReceiveFilesOfDirectory(settings, ""); 
                }
                if (serverprotocol.IsConnected == true)
                {
                    serverprotocol.Disconnect();
                }
            }
            else
            {
                LogLn("connecting to '{0}' with {1} for download failed: {2}", settings.ServerUri, settings.ServerType, serverprotocol.LastError);
            }
        }

        /// <summary>
        /// Accepts a name only if it can serve as a single local folder name. For example,
        /// "Batch01" passes, while "", "..", ". ", "a/b" and names with any other character from
        /// Path.GetInvalidFileNameChars fail.
        /// </summary>
        private static bool IsPlainDirectoryName(String name)
        {
            if (String.IsNullOrEmpty(name))
                return false;
            if (name.TrimEnd('.', ' ').Length == 0)
                return false;
            return name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        /// <summary>
        /// Walks the server directory tree below the current settings URI, depth first. For each
        /// valid subdirectory it reconnects the shared protocol at the child URI, recurses into it,
        /// and then applies the two-poll size check to the child's files. When the total is stable
        /// it fetches them; once the server child is empty, it deletes the child on the server and
        /// zips the local copy. Settings URI and directory change along the way and are restored
        /// after the loop. Exceptions are logged and end the walk at this level.
        /// </summary>
        static private void ReceiveFTPDirectoryStructure(IServerProtocoll serverprotocol, Settings settings, long totalFileSize, ServerFileInfo[] subfiles, Boolean bRootDir)
        {
            try
            {
                ServerFileInfo[] subdirectories = null;

                // When the directory listing fails, nothing is done at this level.
                if (serverprotocol.ListDirectories(out subdirectories) == true)
                {
                    bool isDontFetch = false;

                    if (subdirectories.Length > 0)
                    {
                        LogLn("found {0} directories at {1}", subdirectories.Length, settings.ServerUri.AbsoluteUri);
                        foreach (ServerFileInfo subdirectory in subdirectories)
                        {
                            LogLn("# {0}", subdirectory.ServerName);
                        }
                    }
                    else
                    {
                        isDontFetch = true;
                    }

                    if (isDontFetch == false)
                    {
                        String serverAbsoluteUri = settings.ServerUri.OriginalString;
                        String directory = settings.Directory.FullName;
                        Dictionary<String, long> dict = filesPendingForDownload[settings.ServerUri];

                        String subdirname;
                        foreach (ServerFileInfo subdirectory in subdirectories)
                        {
                            if (!IsPlainDirectoryName(subdirectory.ServerName))
                            {
                                LogLn("skipping directory {0} (invalid directory name).", subdirectory.ServerName);
                                continue;
                            }

                            // Only the first level nests under the local folder; deeper levels
                            // become siblings joined with an underscore. With local C:\in, server
                            // directory A gives C:\in\A, and A's child B gives C:\in\A_B.
                            if (bRootDir == true)
                                subdirname = directory + @"\" + subdirectory.ServerName;
                            else
                                subdirname = directory + @"_" + subdirectory.ServerName;

                            // One protocol object serves every level, so it is disconnected here
                            // and connected again after the settings point at the child.
                            if (serverprotocol.IsConnected)
                            {
                                serverprotocol.Disconnect();
                            }

                            // The child URI is the parent string without trailing slashes, then a
                            // slash and the name; for example, "/in/" and "A" give "/in/A".
                            settings.SetURI(serverAbsoluteUri.TrimEnd('/') + @"/" + subdirectory.ServerName);
                            settings.SetDirectory(subdirname);

                            if (serverprotocol.Connect() == true)
                            {
                                // Each child URI gets its own pending map before the recursion
                                // needs it.
                                if (filesPendingForDownload.ContainsKey(settings.ServerUri) == false)
                                {
                                    filesPendingForDownload.Add(settings.ServerUri, new Dictionary<string, long>());
                                }

                                // Deeper levels are handled first, so a child's own subdirectories
                                // can be fetched and removed before the child itself is checked.
                                ReceiveFTPDirectoryStructure(serverprotocol, settings, totalFileSize, subfiles, false);
                                totalFileSize = 0;
                                if (serverprotocol.ListFiles(out subfiles) == true)
                                {
                                    // The child total is the sum of the sizes of its files, listed
                                    // after the recursion; a failed listing counts as 0.
                                    totalFileSize = subfiles.Select(f => f.Size).Sum();
                                }

                                if (dict.ContainsKey(subdirectory.ServerName))
                                {
                                    // A total that is stable since the last poll means the child
                                    // is fetched now.
                                    if (dict[subdirectory.ServerName] == totalFileSize)
                                    {
                                        if (!Directory.Exists(subdirname))
                                        {
                                            Directory.CreateDirectory(subdirname);
                                        }
                                        if (subfiles != null && subfiles.Length > 0)
                                        {
                                            // An empty pattern makes all files of the child
                                            // candidates.
                                            ReceiveFilesOfDirectory(settings, "");
                                        }

                                        ServerFileInfo[] subdirectoriesOfSubDirectory = null;
                                        // Listing again after the fetch shows whether the server
                                        // child is now empty.
                                        if (serverprotocol.ListDirectories(out subdirectoriesOfSubDirectory) == true
                                            && serverprotocol.ListFiles(out subfiles) == true)
                                        {
                                            // Only an empty child is deleted on the server; for
                                            // that, the protocol reconnects at the parent URI with
                                            // the parent settings.
                                            if (subdirectoriesOfSubDirectory.Length == 0 && subfiles.Length == 0)
                                            {
                                                if (serverprotocol.IsConnected)
                                                {
                                                    serverprotocol.Disconnect();
                                                }
                                                // The child URI is kept so its pending map can be
                                                // dropped after the deletion.
                                                Uri uri = settings.ServerUri;
                                                settings.SetURI(serverAbsoluteUri);
                                                settings.SetDirectory(directory);
                                                if (serverprotocol.Connect() == true)
                                                {
                                                    serverprotocol.ListFiles(out subfiles);

                                                    Log("deleting directory {0} at {1} ... ", subdirectory.ServerName, settings.ServerUri.AbsoluteUri);
                                                    if (serverprotocol.Delete(subdirectory))
                                                    {
                                                        LogLn("done");
                                                        // Both the parent's entry for this child and the
                                                        // child's own map are removed, so a later directory
                                                        // with the same name starts fresh.
                                                        dict.Remove(subdirectory.ServerName);
                                                        if (filesPendingForDownload.ContainsKey(uri))
                                                        {
                                                            filesPendingForDownload.Remove(uri);
                                                        }
                                                        else
                                                        {
                                                            Log("Remove from filesPendingForDownload failed for {0}", uri);
                                                        }
                                                    }
                                                    else 
                                                    {
                                                        LogLn("error");
                                                    }

                                                    if (serverprotocol.IsConnected)
                                                    {
                                                        serverprotocol.Disconnect();
                                                    }
                                                }

                                                // The zip is placed next to the local folder: for a
                                                // file in C:\in\A, Path.GetDirectoryName gives
                                                // C:\in\A, so the zip is C:\in\A.zip. It is
                                                // overwritten if it exists, and the folder is
                                                // deleted after packing.
                                                string[] subfilenamesfordirectory = Directory.GetFiles(subdirname);
                                                if (subfilenamesfordirectory.Length > 0)
                                                {
                                                    try
                                                    {
                                                        String zipfilename = Path.GetDirectoryName(subfilenamesfordirectory[0]) + ".zip";
                                                        FileStream zipfilestream = new FileStream(zipfilename, FileMode.Create);
                                                        // The streams are closed also when a file cannot be read.
                                                        using (ZipOutputStream zipstream = new ZipOutputStream(zipfilestream))
                                                        {
                                                            foreach (String subfilenamefordirectory in subfilenamesfordirectory)
                                                            {
                                                                zipstream.PutNextEntry(new ZipEntry(Path.GetFileName(subfilenamefordirectory)));
                                                                byte[] buffer = new byte[1024];
                                                                using (FileStream subfilestream = new FileStream(subfilenamefordirectory, FileMode.Open))
                                                                {
                                                                    int read;
                                                                    while ((read = subfilestream.Read(buffer, 0, buffer.Length)) > 0)
                                                                    {
                                                                        zipstream.Write(buffer, 0, read);
                                                                    }
                                                                }
                                                            }
                                                            zipstream.Finish();
                                                            zipstream.Close();
                                                        }
                                                        Directory.Delete(subdirname, true);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        LogLn("failed to zip received files in {0} /err: {1}", subdirname, ex.Message);
                                                    }
                                                }
                                                else
                                                {
                                                    // Nothing was received locally, so the empty folder
                                                    // is removed.
                                                    Directory.Delete(subdirname);
                                                }
                                            }
                                            else
                                            {
                                                // The child still has content, so its current total
                                                // is stored, and it needs another stable poll before
                                                // it is fetched again.
                                                totalFileSize = subfiles.Select(f => f.Size).Sum();
                                                dict[subdirectory.ServerName] = totalFileSize;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        LogLn("download postponed {0} (directory is being modified).", subdirectory.ServerName);
                                        // A changed total is stored, and the disconnect below is
                                        // skipped; the next turn of the loop disconnects first.
                                        dict[subdirectory.ServerName] = totalFileSize;
                                        continue;
                                    }
                                }
                                else
                                {
                                    LogLn("download postponed {0} (directory is being modified).", subdirectory.ServerName);
                                    // First sighting: the total is recorded and the child waits
                                    // for the next poll.
                                    dict.Add(subdirectory.ServerName, totalFileSize);
                                    continue;
                                }
                                if (serverprotocol.IsConnected == true)
                                {
                                    serverprotocol.Disconnect();
                                }
                            }
                            else
                            {
                                LogLn("connecting to subdirectory {0} failed: {1} ", subdirectory.ServerName, serverprotocol.LastError);
                            }
                        }

                        // Restored so the caller continues with its own URI and folder.
                        settings.SetURI(serverAbsoluteUri);
                        settings.SetDirectory(directory);
                    }
                }
            }
            catch (Exception ex)
            {
                LogLn("Exception in ReceiveFTPDirectoryStructure : " + ex.Message);
                ExceptionLogging(ex);
            }
        }

        /// <summary>
        /// Fetches files at the current settings URI into the local directory. Each file needs a
        /// local lock and, unless size checking is on, a lock entry on the server. A download
        /// counts only when the local length equals the server size: then the server file and its
        /// lock entry are deleted. Otherwise the local copy is removed and the server file stays
        /// for the next poll. A received file is then either copied on to a target directory or
        /// opened for reading by everyone.
        /// </summary>
        static private void ReceiveFilesOfDirectory(Settings settings, string strFileNamePattern)
        {
            try
            {
                ServerFileInfo[] files = null;
                bool result = false;

                try
                {
                    // A throwing listing is logged and leaves result false, which leads to the
                    // protocol error branch below.
                    result = serverprotocol.ListFiles(out files) ;

                }
                catch (Exception ex)
                {
                    LogLn("Exception in ReceiveFilesOfDirectory 1 : " + ex.Message);
                    ExceptionLogging(ex);
                }

                if (result == true)
                {
                    if (files != null && files.Length > 0)
                    {

                        if (String.IsNullOrEmpty(strFileNamePattern))
                        {
                            LogLn("found {0} files at {1}", files.Length, settings.ServerUri.AbsoluteUri);
                        }
                        else
                        {
                            LogLn("found {0} files at {1} for {2}.3OX", files.Length, settings.ServerUri.AbsoluteUri, strFileNamePattern);
                        }

                        foreach (ServerFileInfo file in files)
                        {
                            LogLn("# {0}", file.ServerName);
                        }
                        foreach (ServerFileInfo file in files)
                        {
                            // Stops between files on terminate or restart.
                            if (m_bDoTerminate == true)
                                break;
                            if (m_bDoRestart == true)
                                break;

                            // filter .lock file
                            if (file.ServerName.EndsWith(".lock") == true)
                                continue;

                            // filter pattern
                            if ((strFileNamePattern != "") && (file.ServerName.Contains(strFileNamePattern) == false))
                                continue;


                            // If another holder has the lock on the local name, the file is
                            // skipped until the next poll.
                            FileLock flock = new FileLock(file.LocalName);


                            // Server lock entry for this file: when size checking is off, its
                            // presence marks the upload as complete, and it is deleted after a
                            // good download.
                            ServerFileInfo lockinfo = file.CreateLockInfo();

                            // In size-check mode, completeness comes from the two-poll size check,
                            // so the server lock entry is neither required nor deleted.
                            Boolean isSizeCheckMode = settings.UseDirectorySizeCheck;

                            // skip files without a lock file on the remote server
                            if (isSizeCheckMode == false && serverprotocol.Exists(lockinfo) == false)
                            {
                                LogLn("skipping unlocked file {0}", lockinfo.ServerName);
                                continue;
                            }

                            Log("attempting to lock {0} ... ", file.LocalName);
                            if (flock.CreateLock() == true)
                            {
                                LogLn("done.");

                                // DaxChecker is started for each locked file with the current
                                // Settings.Directory, which may be a group or child folder.
                                DaxChecker dax = new DaxChecker();
                                dax.StartDaxChecker(settings.DaxChecker, settings.Directory.FullName, settings.SearchPattern);
                            }
                            else
                            {
                                LogLn("failed: {0} - Skipping.", flock.sError);
                                continue;
                            }

                            Log("receiving {0} ... ", file.ServerName);
                            if (serverprotocol.Get(file) == true)
                            {
                                LogLn("done.");
                                if (file.Exists == true)
                                {
                                    FileInfo fileLocal = new FileInfo(file.LocalName);

                                    // The length check catches a partial transfer. For example,
                                    // with 2048 bytes on the server and 1024 locally, the local
                                    // file is deleted and the server copy left for a retry.
                                    if (file.Size == fileLocal.Length)
                                    {
                                        Log("deleting {0} on server ... ", file.ServerName);
                                        // The lock entry is deleted only after the data file, so a
                                        // failed data delete leaves both on the server, and the
                                        // file is fetched again on the next poll.
                                        if (serverprotocol.Delete(file) == true)
                                        {
                                            LogLn("done.");

                                            if (isSizeCheckMode == false)
                                            {
                                                Log("deleting lockfile {0} on server ... ", lockinfo.ServerName);
                                            }
                                            if (isSizeCheckMode == false)
                                            {
                                                LogLn(serverprotocol.Delete(lockinfo) == true ? "done." : "failed: " + serverprotocol.LastError);
                                            }
                                        }
                                        else
                                        {
                                            LogLn("failed " + serverprotocol.LastError);
                                        }
                                    }
                                    else
                                    {
                                        LogLn("filesize missmatch: server={0}b local={1} - Deleting local file.", file.Size, fileLocal.Length);
                                        File.Delete(file.LocalName);
                                    }
                                }
                                else
                                {
                                    LogLn("file {0} not found!", file.ServerName);
                                }
                            }
                            else
                            {
                                LogLn("failed: " + serverprotocol.LastError);
                            }

                            Log("removing lock ... ");
                            // The local lock is removed on every path past CreateLock, failed
                            // downloads included.
                            LogLn(flock.RemoveLock() == true ? "done" : "error: " + flock.sError);
                            m_sCurrentLockFile = null;

                            try
                            {
                                // A TargetDir that is set and exists takes the file. Otherwise,
                                // including when TargetDir is set but missing, everyone is granted
                                // read and execute on the received file.
                                if (settings.TargetDir != null && Directory.Exists(settings.TargetDir.FullName) == true)
                                {
                                    string fn = Path.GetFileName(file.LocalName);
                                    // Only names that start with any one character followed by 5
                                    // digits, an underscore, 8 digits, an underscore, 3 digits, an
                                    // underscore and 5 digits are moved; other names stay in the
                                    // receive folder.
                                    Regex rex = new Regex(@"\A.\d{5}_\d{8}_\d{3}_\d{5}");
                                    if (rex.IsMatch(fn))
                                    {
                                        fn = settings.TargetDir.FullName + @"\" + Path.GetFileName(file.LocalName);
                                        // An older target with the same name is replaced.
                                        if (File.Exists(fn) == true)
                                        {
                                            File.Delete(fn);
                                        }
                                        // The copy is opened with read-write sharing; the length
                                        // comparison below decides whether it counts.
                                        FileStream output = new FileStream(fn, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite, System.IO.FileShare.ReadWrite);
                                        try
                                        {
                                            FileStream input = new FileStream(file.LocalName, System.IO.FileMode.Open);
                                            CopyStream(input, output);
                                            output.Close();
                                            input.Close();
                                        }
                                        finally
                                        {
                                            if(output != null)
                                               output.Dispose();
                                        }
                                        // Waits up to 10 checks one second apart, about 10
                                        // seconds, until the target exists with the received
                                        // file's length; both lengths are read again on each
                                        // check.
                                        int steps = 10;
                                        FileInfo receivedFile = new FileInfo(file.LocalName);
                                        FileInfo targetFile = new FileInfo(fn);
                                        while (steps > 0 && (File.Exists(fn) == false || (targetFile == null || receivedFile.Length != targetFile.Length)))
                                        {
                                            Thread.Sleep(1000);
                                            receivedFile = new FileInfo(file.LocalName);
                                            targetFile = new FileInfo(fn);
                                            steps--;
                                        }
                                        // On a match, the received file is deleted and a copy of
                                        // the target is written under the target name with .lock
                                        // appended, opened with read sharing.
                                        if (File.Exists(fn) == true && receivedFile.Length == targetFile.Length)
                                        {
                                            File.Delete(file.LocalName);
                                            FileStream outputDummy = new FileStream(fn + ".lock", System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite, System.IO.FileShare.Read);
                                            try
                                            {
                                                FileStream inputDummy = new FileStream(fn, System.IO.FileMode.Open);
                                                CopyStream(inputDummy, outputDummy);
                                                outputDummy.Close();
                                                inputDummy.Close();
                                            }
                                            finally
                                            {
                                                if (outputDummy != null)
                                                   outputDummy.Dispose();
                                            }
                                            LogLn("Moved to target : {0}", fn);
                                        }
                                        else
                                        {
                                            LogLn("failed to move to target file: {0}", fn);
                                        }
                                    }
                                }
                                else
                                {
                                    // Adds an allow rule giving the world SID (Everyone)
                                    // ReadAndExecute, on top of the file's existing rules.
                                    FileSecurity fSecurity = File.GetAccessControl(file.LocalName);
                                    SecurityIdentifier sid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                                    FileSystemAccessRule acl = new FileSystemAccessRule(sid, FileSystemRights.ReadAndExecute, AccessControlType.Allow);

                                    fSecurity.AddAccessRule(acl);

                                    File.SetAccessControl(file.LocalName, fSecurity);
                                }
                            }
                            catch (Exception ex)
                            {
                                if(settings.TargetDir != null)
                                {
                                  LogLn("failed to move to target directory: {0}", ex.Message);
                                }
                                else
                                {
                                  LogLn("failed to grant read rights for file: {0}: ({1})", file.LocalName, ex.Message);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // A failed listing disconnects, and RequestCanceled in the error text makes
                    // DoWork rebuild its settings.
                    LogLn("Protocol Error: " + serverprotocol.LastError);
                    serverprotocol.Disconnect();
                    if (serverprotocol.LastError.Contains("RequestCanceled"))
                    {
                        bRequestCanceled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                LogLn("Exception in ReceiveFilesOfDirectory : " + ex.Message);
                ExceptionLogging(ex);
            }
        }
		   
		/// <summary>
		/// Entry point of the worker; it returns only after a terminate, a restart, a
		/// ThreadAbortException or another exception. It clears the flags and the event, loads the
		/// settings, makes a fresh pending map for each server URI in size-check mode, and opens
		/// the log. It then loops: each wait that times out runs one pass over all servers, sending
		/// in client mode and receiving in service mode, and a signal on the event ends the loop.
		/// The log is checked for rotation after each pass and closed on exit.
		/// </summary>
		public static void DoWork()
		{
			m_bDoTerminate = false;
			m_bDoRestart   = false;

			// Clears a signal left over from an earlier run, which would otherwise end this run at
			// its first wait.
			m_Events[(int) ThreadCommand.Terminate].Reset();
			
			Settings settings = new Settings();
			if (settings.Initialize() == true)
			{
                // Iterates the configured servers: ResetServer selects the first one, and
                // NextServer moves on until it returns false.
                if (settings.ResetServer() == true)
                {
                    do
                    {
                        LogLn("found configuration for '{0}' of type {1} in {2}.",
                            settings.ServerUri, settings.ServerType, settings.IsTordatraService ? "servermode" : "clientmode");

                        if (settings.UseDirectorySizeCheck)
                        {
                            // A worker started again in the same process (continue, restart)
                            // starts with an empty list.
                            filesPendingForDownload[settings.ServerUri] = new Dictionary<String, long>();
                        }
                    } while (settings.NextServer() == true);
                }

				// Logging starts after the server walk, so the configuration lines above appear
				// only if DoLog was already on.
				RedirectLog();
                
                LogLn("####### DoWork starting #######");
                try
                {
                    // A zero or negative setting keeps the current interval.
                    if (settings.TimeoutInterval > 0)
                    {
                        TimeoutInterval = settings.TimeoutInterval;
                    }
                    LogLn("Timeout interval is {0} milliseconds", TimeoutInterval);

                    // The loop ends once it has handled terminate or restart.
                    ThreadCommand cmdEvent = ThreadCommand.Timeout;
                    while (cmdEvent == ThreadCommand.Timeout)
                    {
                        // After a RequestCanceled error, a new Settings object replaces the old
                        // one before the next wait.
                        if (bRequestCanceled)
                        {
                            settings = new Settings();
                            settings.Initialize();
                            bRequestCanceled = false;
                            LogLn("####### Settings reinitialized #######");
                        }
                        // Returns 0 when the terminate event is set, or WaitHandle.WaitTimeout
                        // after TimeoutInterval milliseconds; both values cast onto ThreadCommand.
                        cmdEvent = (ThreadCommand) WaitHandle.WaitAny(m_Events, TimeoutInterval, true);
                        switch (cmdEvent)
                        {
                            case ThreadCommand.Timeout:
                                // When no server can be selected, DoTerminate signals the event,
                                // so the next wait returns Terminate at once and the loop ends.
                                if (settings.ResetServer() == true)
                                {
                                    do
                                    {
                                        // An exception in one server is logged, and the loop moves
                                        // on to the next server.
                                        try
                                        {
                                            switch (settings.IsTordatraService)
                                            {
                                                case false:
                                                    SendDirectory(settings);
                                                    break;
                                                case true:
                                                    ReceiveDirectory(settings);
                                                    break;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            LogLn("Exception in DoWork : " + ex.Message);
                                            ExceptionLogging(ex);
                                        }

                                        // Stops after the last server, or early on terminate or
                                        // restart; those flags are checked only after a server
                                        // finishes.
                                        if (settings.NextServer() == false)
                                        {
                                            break;
                                        }

                                        if (m_bDoTerminate == true)
                                        {
                                            break;
                                        }

                                        if (m_bDoRestart == true)
                                        {
                                            break;
                                        }
                                    } while (true);
                                }
                                else
                                {
                                    DoTerminate();
                                }
                                break;

                            case ThreadCommand.Terminate:
                                LogLn("####### DoWork terminating #######");
                                // The outer loop ends here because cmdEvent is no longer Timeout.
                                m_bDoTerminate = true;
                                break;

                            case ThreadCommand.Restart:
                                LogLn("####### DoWork restarting #######");
                                m_bDoRestart = true;
                                break;
                        }
                        // Log rotation runs only while the worker keeps going.
                        if (m_bDoTerminate == false)
                        {
                            if (m_bDoRestart == false)
                            {
                                CheckLogAndReset();
                            }
                        }
                    }
                }
                catch (ThreadAbortException tae)
                {
                    LogLn("DoWork - abort signaled / state = " + tae.Message);
                }
                catch (Exception ex)
                {
                    LogLn("DoWork leaving after exception : " + ex.Message);
                }
            }
            else
            {
                LogLn("settings couldn't initialize");
            }

            LogLn("####### DoWork exiting #######");
            // The log is closed once the worker has written its last line.
            ResetLog();
        } // DoWork

    } // class 
} // namespace 
