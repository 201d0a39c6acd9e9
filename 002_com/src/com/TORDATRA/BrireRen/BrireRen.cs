/*
 * Runs either as a Windows service or as a console tool. Main reads its arguments in order. /app
 * runs WorkerClass.DoWork on the console thread. compress or decompress followed by a path packs
 * or unpacks that one file with zlib. cryptpwd rewrites the passwords in settings.xml in encrypted
 * form. With no arguments the service is handed to the service control manager. In service mode
 * the start, continue, pause, stop, shutdown and custom-command handlers share the worker thread
 * in m_WorkThread, which StartWorker creates and StopWorker ends.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Threading;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using zlib;

namespace com.TORDATRA.BrireRen
{
    /// <summary>
    /// TeleCrown file transfer (TeleGatewayTransfer)
    /// 
    /// Get files from a predifined directory, compress them
    /// and send them to a predefiend FTP server.
    /// </summary>
    class BrireRen : System.ServiceProcess.ServiceBase
    {
        /// <summary>
        /// Status block passed by reference to SetServiceStatus; in this class only its
        /// currentState is changed, and only in OnStart.
        /// </summary>
        SERVICE_STATUS myServiceStatus;
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// The worker thread running WorkerClass.DoWork. It is null until the first StartWorker,
        /// then replaced by a fresh thread on each start, because a finished thread cannot be
        /// started again.
        /// </summary>
        private Thread m_WorkThread;
        [DllImport("ADVAPI32.DLL", EntryPoint = "SetServiceStatus")]
        public static extern bool SetServiceStatus(IntPtr hServiceStatus, ref SERVICE_STATUS lpServiceStatus);
        /// <summary>
        /// Milliseconds StopWorker waits for the worker to end by itself before aborting it; 12000
        /// ms is 12 seconds.
        /// </summary>
        static readonly int WAITTIMEOUT = 12000;

        /// <summary>
        /// Custom control codes handled by OnCustomCommand. The service control manager passes
        /// user-defined codes only in the range 128 to 255, so these start at 128.
        /// </summary>
        const int GB_STOP = 128;
        internal const int TT_STOP = 129;
        const int TEST_STUFF = 130;

        public BrireRen()
        {
            //Der folgende Aufruf ist für den Windows.Forms-Komponenten-Designer erforderlich.
            InitializeComponent();
        }

        /// <summary>
        /// Can be invoked in the same 
        /// Thread from within
        /// the WorkerClass or in another
        /// Thread
        /// </summary>
        /// <param name="message"></param>
        /// <param name="type"></param>
        /// <param name="EventID"> identifies the message</param>
        public void WriteEventLogEntry(string message, EventLogEntryType type, int EventID)
        {
            // Any failure to write, such as a full log, is swallowed. The log is then switched to
            // overwrite old entries as needed so later writes can succeed, but this message is not
            // written again.
            try
            {
                EventLog.WriteEntry(message, type, EventID);
            }
            catch (Exception)
            {
                EventLog.ModifyOverflowPolicy(OverflowAction.OverwriteAsNeeded, 7);
            }
        }

        /// <summary>
        /// Der Haupteinstiegspunkt für den Prozess
        /// </summary>
        static void Main(string[] args)
        {
            Console.WriteLine("This application is a window service.");
            Console.WriteLine("Commandline parameters:");
            Console.WriteLine("To start in application mode use '/app'.");

            //Hauptprozess für das Dienstprozess zuordnen
            BrireRen service = new BrireRen();

            // The mode flags only take effect on the next argument, which must be the file path.
            // For example, 'compress data.txt' sets bCompress, then processes data.txt and
            // returns.
            bool bCompress = false;
            bool bDecompress = false;
            // The default is service mode without console logging; only /app changes it.
            WorkerClass.DoLog = false;
            WorkerClass.ModeService = true;
            foreach (string arg in args)
            {
                // Options match in any case and with any number of leading slashes, so '/APP',
                // 'app' and '//app' are the same. File paths below use the raw arg, not option.
                string option = arg.TrimStart('/').ToLower();
                if (option == "app")
                {
                    WorkerClass.DoLog = true;
                    WorkerClass.ModeService = false;
                    Console.WriteLine("[starting in application mode]");
                    Console.WriteLine("Terminate with CTRL-C !!!");
                    // DoWork runs on this thread, and Main returns only when it does. The service
                    // instance created above is not used in this mode.
                    WorkerClass.DoWork();
                    return;
                }
                else if (option == "compress")
                {
                    Console.WriteLine("[starting in compression mode]");
                    bCompress = true;
                }
                else if (option == "decompress")
                {
                    Console.WriteLine("[starting in decompression mode]");
                    bDecompress = true;
                }
                else if (option == "cryptpwd")
                {
                    Console.WriteLine("[starting in encrypting passwords in settings mode]");
                    // Passwords written here can only be read back with the same passphrase and
                    // vector, so these two values are the ones Settings uses to load them.
                    RijndaelEnhanced rijndael = new RijndaelEnhanced("ENCRYPTION_PASSPHRASE_PLACEHOLDER", "SALT_PLACEHOLDER");
                    // settings.xml is looked up in a configuration folder beside the executable,
                    // not in the current directory.
                    string sFile = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\configuration\\settings.xml";
                    if (File.Exists(sFile))
                    {
                        XmlDocument xmlDoc = new XmlDocument();
                        // With no resolver, loading does not fetch external DTDs or entities
                        // referenced by the file.
                        xmlDoc.XmlResolver = null;
                        try
                        {
                            Console.WriteLine("Loading {0} ...", sFile);
                            xmlDoc.Load(sFile);
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex.Message);
                            return;
                        }
                        // Matches the password element of every child of
                        // root/datatransfer/settings, so all configured entries are handled in one
                        // pass.
                        XmlNodeList list = xmlDoc.SelectNodes("root/datatransfer/settings/*/password");
                        foreach (XmlNode node in list)
                        {
                            string sPassword = node.InnerText;
                            Console.WriteLine("Reading password");
                            string sEncrypted = Settings.GetStringAttribute(node, "encrypted");
                            // Values already marked encrypted are decrypted first. Running
                            // cryptpwd again therefore re-encrypts the plain text instead of
                            // encrypting ciphertext a second time.
                            if (sEncrypted.ToLower() == "true")
                            {
                                sPassword = rijndael.Decrypt(sPassword);
                                Console.WriteLine("Decrypting password");
                            }
                            // An empty password stays empty and is flagged as not encrypted
                            // instead of being encrypted.
                            if (sPassword == string.Empty)
                            {
                                Console.WriteLine("Skipping empty password.");
                                Settings.SetStringAttribute(node, "encrypted", "false");
                            }
                            else
                            {
                                sPassword = rijndael.Encrypt(sPassword);
                                Console.WriteLine("Encrypting password to '{0}'", sPassword);
                                Settings.SetStringAttribute(node, "encrypted", "true");
                            }
                            node.InnerText = sPassword;
                        }
                        Console.WriteLine("Saving {0} ...", sFile);
                        // The whole document is written back over the original file, even when no
                        // password node was found.
                        xmlDoc.Save(sFile);
                    }
                    // cryptpwd ends the program whether or not settings.xml exists; a missing file
                    // gives no message.
                    return;
                }
                else if (bCompress || bDecompress)
                {
                    // The existence test uses the argument as given; surrounding quotes are
                    // trimmed only afterwards, for the names used below. Only this one file is
                    // processed before returning.
                    if (File.Exists(arg))
                    {
                        Console.WriteLine(string.Format("processing file {0}", arg));
                        string theFile = arg.Trim('"');
                        string theNewFile = theFile;
                        if (bCompress)
                        {
                            // The output name is the input name plus the compressed extension. If
                            // that is taken, '.000' is appended, and ChangeExtension then swaps
                            // only that suffix for .001, .002 and so on. For example, with
                            // a.txt<ext> and a.txt<ext>.000 both taken, the result is
                            // a.txt<ext>.001.
                            theNewFile += WorkerClass.CompressedExtension;
                            if (File.Exists(theNewFile))
                            {
                                // avoid errors when destination file exists
                                theNewFile += ".000";
                                int i = 1;
                                while (File.Exists(theNewFile))
                                {
                                    theNewFile = Path.ChangeExtension(theNewFile, "." + i.ToString("000"));
                                    i++;
                                }
                            }
                            // The input is opened first, so an input that cannot be read leaves
                            // no empty output behind.
                            FileStream inputStream = new FileStream(theFile, FileMode.Open);
                            FileStream fileStream = new FileStream(theNewFile, FileMode.Create);
                            // Passing a compression level makes ZOutputStream deflate what is
                            // written to it; Z_BEST_COMPRESSION aims for the smallest output.
                            ZOutputStream zipStream = new ZOutputStream(fileStream, zlib.zlibConst.Z_BEST_COMPRESSION);	// encoding stream
                            try
                            {
                                WorkerClass.CopyStream(inputStream, zipStream);
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(ex.Message);
                            }
                            finally
                            {
                                // zipStream is closed before fileStream so its last compressed
                                // block reaches the file while the file is still open. A copy
                                // error is only printed, so a partly written output can remain.
                                zipStream.Close();
                                fileStream.Close();
                                inputStream.Close();
                            }
                        }
                        else if (bDecompress)
                        {
                            // A name ending in the compressed extension loses it, so a.txt<ext>
                            // becomes a.txt. Any other name gets '.new' appended, so the input
                            // itself is not the target. Collisions are then numbered as in
                            // compress mode.
                            if (theNewFile.EndsWith(WorkerClass.CompressedExtension))
                                theNewFile = theNewFile.Remove(theNewFile.Length - WorkerClass.CompressedExtension.Length, WorkerClass.CompressedExtension.Length);
                            else
                                theNewFile += ".new";
                            if (File.Exists(theNewFile))
                            {
                                // avoid errors when destination file exists
                                theNewFile += ".000";
                                int i = 1;
                                while (File.Exists(theNewFile))
                                {
                                    theNewFile = Path.ChangeExtension(theNewFile, "." + i.ToString("000"));
                                    i++;
                                }
                            }
                            // As in compress mode, the input is opened first.
                            FileStream inputStream = new FileStream(theFile, FileMode.Open);
                            FileStream fileStream = new FileStream(theNewFile, FileMode.Create);
                            // Without a level, ZOutputStream inflates instead, so writing
                            // compressed bytes to it yields the original data.
                            ZOutputStream zipStream = new ZOutputStream(fileStream);	// decoding stream
                            try
                            {
                                WorkerClass.CopyStream(inputStream, zipStream);
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(ex.Message);
                            }
                            finally
                            {
                                zipStream.Close();
                                fileStream.Close();
                                inputStream.Close();
                            }
                        }
                        return;
                    }
                    else
                    {
                        Console.WriteLine(string.Format("file '{0}' not found. Terminating.", arg));
                        return;
                    }
                }
                else
                {
                    // Any unrecognised argument ends the program without starting the service.
                    Console.WriteLine(string.Format("unknown commandline parameter '{0}' received. Terminating.", arg));
                    return;
                }
            }

            // Reached only when there are no arguments.
            Console.WriteLine("[starting as a windows service]");
            try
            {
                // Event log failures, such as an unregistered event source, are ignored here so
                // that logging cannot prevent the service from running.
                service.EventLog.WriteEntry("Main - Service starting", System.Diagnostics.EventLogEntryType.Information, 0);
            }
            catch (Exception)
            {
            }


            ServiceBase[] ServicesToRun;

            // A second instance is handed to the service control manager; the one created at the
            // top of Main only writes the start and exit entries. Run blocks until the service has
            // stopped.
            ServicesToRun = new System.ServiceProcess.ServiceBase[] { new BrireRen() };

            System.ServiceProcess.ServiceBase.Run(ServicesToRun);
            try
            {
                service.EventLog.WriteEntry("Main - Service exiting", System.Diagnostics.EventLogEntryType.Information, 0);
            }
            catch (Exception)
            {
            }
        }

        #region Component Designer generated code
        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung. Der Inhalt der Methode darf nicht
        /// mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.CanHandlePowerEvent = true;
            this.CanPauseAndContinue = true;
            this.CanShutdown = true;
            this.ServiceName = "BrireRen";
        }

        /// <summary>
        /// Die verwendeten Ressourcen bereinigen.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Service exclusive methods
        #region Working with the file
        /// <summary>
        /// Creates and starts a fresh thread for WorkerClass.DoWork on every call. Callers check
        /// the thread state first so that a running worker is not duplicated. An exception from
        /// Start reaches the caller.
        /// </summary>
        bool StartWorker()
        {
            m_WorkThread = new Thread(new ThreadStart(WorkerClass.DoWork));
            m_WorkThread.Start();
            if (m_WorkThread != null)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Asks the worker to end through WorkerClass.DoTerminate. It then either aborts the thread
        /// at once (bQuick) or waits up to WAITTIMEOUT and aborts only if the thread is still
        /// alive. It returns false only when that wait ran out; the quick path returns true.
        /// </summary>
        bool StopWorker(bool bQuick)
        {
            bool result = true;
            WorkerClass.DoTerminate();
            if (bQuick == true)
                m_WorkThread.Abort();
            else
            {
                // Join returns false if the thread is still alive after 12 seconds.
                if (m_WorkThread.Join(WAITTIMEOUT) == false) // wait nn seconds
                {
                    m_WorkThread.Abort();
                    result = false;
                }
            }
            // delete an existing lock, so operator gets to know about incomplete transfer
            if (
                WorkerClass.CurrentLockFile != null &&
                  WorkerClass.CurrentLockFile.Exists
                )
            {
                // A failed delete is only printed and does not change the returned result.
                try
                {
                    Console.WriteLine("Lockfile {0} present. Deleting.", WorkerClass.CurrentLockFile.LocalName);
                    File.Delete(WorkerClass.CurrentLockFile.LocalName);
                }
                catch (Exception exception)
                {
                    Console.WriteLine(exception.Message);
                }
            }
            return result;
        }
        #endregion

        #region ServiceManager and User FunctionCalls
        /// <summary>
        ///  OnStart get called through a ServiceManager Call and a User Call through the ServExplorer
        /// </summary>
        /// <param name="args"></param>
        protected override void OnStart(string[] args)
        {
            // The service control manager is told the start is pending before the worker starts,
            // and told running only afterwards.
            IntPtr handle = this.ServiceHandle;
            this.myServiceStatus.currentState = (int)State.SERVICE_START_PENDING;
            SetServiceStatus(handle, ref this.myServiceStatus);
            // A worker is started only if none exists, or the previous one never started or has
            // finished, so a repeated start while running creates no second thread.
            if (m_WorkThread == null || (m_WorkThread.ThreadState & (System.Threading.ThreadState.Unstarted | System.Threading.ThreadState.Stopped)) != 0)
            {
                WriteEventLogEntry("OnStart - Attempting start", System.Diagnostics.EventLogEntryType.Information, 1);

                StartWorker();
            }


            if (m_WorkThread != null)
            {
                WriteEventLogEntry("OnStart - Service started / state = " + m_WorkThread.ThreadState.ToString(), System.Diagnostics.EventLogEntryType.SuccessAudit, 1);
                this.myServiceStatus.currentState = (int)State.SERVICE_RUNNING;
                SetServiceStatus(handle, ref this.myServiceStatus);
            }
            else
            {
                this.myServiceStatus.currentState = (int)State.SERVICE_STOPPED;
                SetServiceStatus(handle, ref this.myServiceStatus);
                WriteEventLogEntry("OnStart - Service NOT started / state = " + m_WorkThread.ThreadState.ToString(), System.Diagnostics.EventLogEntryType.SuccessAudit, 1);
            }

        }

        /// <summary>
        /// OnStop get called through ServiceManager Call or Shutdown and User Call through ServExplorer
        /// </summary>
        protected override void OnStop()
        {
            try
            {
                // Asks the service control manager for 4000 ms more before it treats the stop as
                // hung. The call throws when no stop is pending, as when OnCustomCommand calls
                // OnStop, and that exception is ignored.
                this.RequestAdditionalTime(4000);
            }
            catch (Exception)
            {
            }
            if ((m_WorkThread != null) && m_WorkThread.IsAlive)
            {
                WriteEventLogEntry("OnStop - Attempting stop", System.Diagnostics.EventLogEntryType.Information, 2);
                // A graceful stop: the worker gets up to 12 seconds to end before it is aborted.
                StopWorker(false);
            }

            if (m_WorkThread != null)
            {
                WriteEventLogEntry("OnStop - Service stopped / state = " + m_WorkThread.ThreadState.ToString(), System.Diagnostics.EventLogEntryType.SuccessAudit, 2);
            }
            // Indicate success to the SCM.
            ExitCode = 0;


        }
        /// <summary>
        /// OnContinue only get called throug ServiceManager Call ( because if the Pause Method is called this service just gets suspended)
        /// </summary>
        protected override void OnContinue()
        {
            // OnPause ends the worker thread instead of suspending it, so continuing means
            // starting a new thread; the state test is the same as in OnStart.
            if (m_WorkThread == null || (m_WorkThread.ThreadState & (System.Threading.ThreadState.Unstarted | System.Threading.ThreadState.Stopped)) != 0)
            {
                WriteEventLogEntry("OnContinue - Attempting continue", System.Diagnostics.EventLogEntryType.Information, 3);

                StartWorker();

            }
            if (m_WorkThread != null)
            {
                WriteEventLogEntry("OnContinue - Service continued / state = " + m_WorkThread.ThreadState.ToString(), System.Diagnostics.EventLogEntryType.SuccessAudit, 3);
            }
        }

        /// <summary>
        /// OnPause only get called throug ServiceManager Call ( because if the Pause Method is called this service just gets suspended)
        /// </summary>
        protected override void OnPause()
        {
            // Acts only on a live worker that is neither suspended nor being suspended. Pausing
            // ends the thread through StopWorker.
            if ((m_WorkThread != null) && m_WorkThread.IsAlive && ((m_WorkThread.ThreadState & (System.Threading.ThreadState.SuspendRequested | System.Threading.ThreadState.Suspended)) == 0))
            {
                WriteEventLogEntry("OnPause - Attempting pause", System.Diagnostics.EventLogEntryType.Information, 4);
                // StopWorker returns false when the worker had to be aborted after the timeout,
                // which is logged as a forced pause.
                if (StopWorker(false))
                {
                    WriteEventLogEntry("OnPause - Service paused / state = " + m_WorkThread.ThreadState.ToString(), System.Diagnostics.EventLogEntryType.SuccessAudit, 4);
                }
                else
                {
                    WriteEventLogEntry("OnPause - Service paused forcefully / state = " + m_WorkThread.ThreadState.ToString(), System.Diagnostics.EventLogEntryType.FailureAudit, 4);

                }
            }
        }

        protected override bool OnPowerEvent(System.ServiceProcess.PowerBroadcastStatus powerStatus)
        {
            WriteEventLogEntry("OnPowerEvent " + powerStatus.ToString(), EventLogEntryType.Information, 5);
            return base.OnPowerEvent(powerStatus);
        }

        /// <summary>
        /// OnShoutdown get called when the Shoutdown command was send while the Service was in the RUNNING State
        /// </summary>
        protected override void OnShutdown()
        {
            base.OnShutdown();
            WriteEventLogEntry("OnShutdown - Attempting Shutdown", System.Diagnostics.EventLogEntryType.Information, 6);
            // Shutdown takes the quick path: the worker is told to terminate and is aborted at
            // once, without waiting.
            if (StopWorker(true))
            {
                WriteEventLogEntry("OnShutdown - Service Shutdown / state = " + m_WorkThread.ThreadState.ToString(), System.Diagnostics.EventLogEntryType.SuccessAudit, 6);
            }
            else
            {
                WriteEventLogEntry("OnShutdown - Service Shutdown forcefully / state = " + m_WorkThread.ThreadState.ToString(), System.Diagnostics.EventLogEntryType.FailureAudit, 6);
            }
        }
        /// <summary>
        /// handles the custom commands sent to the service
        /// </summary>
        /// <param name="command"></param>
        protected override void OnCustomCommand(int command)
        {
            WriteEventLogEntry("OnCustomCommand - Custom command received: " + command.ToString(), System.Diagnostics.EventLogEntryType.Information, 7);
            // Make use of our defined commands. Start off with 128
            switch (command)
            {
                // Runs the stop logic directly. The service control manager is not notified, so it
                // keeps reporting the state it had.
                case GB_STOP:
                    OnStop();
                    break;

                // A restart: stop the worker, wait until it has ended, then run OnStart with no
                // arguments so that a fresh worker thread is created.
                case TT_STOP:
                    OnStop();
                    // Spins without sleeping until the worker ends, so that OnStart finds a
                    // Stopped thread and starts a new one.
                    do
                    {
                    } while (m_WorkThread.IsAlive);
                    OnStart(null);
                    break;

                case TEST_STUFF:
                    // Only logs the worker's current state; unknown codes below do the same.
                    WriteEventLogEntry("OnCustomCommand / state = " + m_WorkThread.ThreadState.ToString(), System.Diagnostics.EventLogEntryType.FailureAudit, 6);
                    break;

                default:
                    WriteEventLogEntry("OnCustomCommand / state = " + m_WorkThread.ThreadState.ToString(), System.Diagnostics.EventLogEntryType.FailureAudit, 6);
                    break;
            }
        }


        #endregion

        #endregion
    }

}
