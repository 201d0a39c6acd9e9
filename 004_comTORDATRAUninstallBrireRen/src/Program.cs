/*
 * Stops and removes an installed file-transfer service and its helper program, then deletes their
 * program folders. With the argument "-I", it also moves saved user data from a Data folder back
 * into the program folders it has just rebuilt. The steps run in a fixed order. The service
 * "BrireRen" is stopped first. Next, the old "Velbevex Filetransfer" service is stopped and
 * unregistered through a generated batch script that calls InstallUtil /u. Then DAXchecker
 * processes are killed, folders are deleted, and the optional data move and autostart cleanup
 * follow. Nearly every path is built on the root returned by ProgramFilesx86, and only an
 * exception changes the exit code from 0.
 */
using System;
using System.ServiceProcess;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Diagnostics;
using System.Threading;


namespace com.TORDATRA.UninstallBrireRen
{

    internal static class Program
    {
        /// <summary>
        /// Der Haupteinstiegspunkt für die Anwendung.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Any exception ends all remaining steps at once and is caught below, so a failure
            // in one step skips every later one, and the exit code becomes 1.
            try
            {
                System.Windows.Forms.Application.EnableVisualStyles();
                System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);

                // Each path re-reads the environment through ProgramFilesx86, but all calls return
                // the same root during one run.
                string ProgramFilesX86FileTransfer_de = ProgramFilesx86() + "\\TORDATRA-Medical\\TORDATRA-Filetransfer\\de-DE"; //x86
                string ProgramFilesX86FileTransfer_en = ProgramFilesx86() + "\\TORDATRA-Medical\\TORDATRA-Filetransfer\\en-GB"; //x86
                string ProgramFilesX86FileTransfer_es = ProgramFilesx86() + "\\TORDATRA-Medical\\TORDATRA-Filetransfer\\es-ES"; //x86
                string ProgramFilesX86FileTransfer_fr = ProgramFilesx86() + "\\TORDATRA-Medical\\TORDATRA-Filetransfer\\fr-FR"; //x86
                string ProgramFilesX86FileTransfer_it = ProgramFilesx86() + "\\TORDATRA-Medical\\TORDATRA-Filetransfer\\it-IT"; //x86
                // This top folder is the parent of the five language folders and the configuration
                // folder built around it.
                string ProgramFilesX86FileTransferTop = ProgramFilesx86() + "\\TORDATRA-Medical\\TORDATRA-Filetransfer"; //x86
                string ProgramFilesX86FileTransferConfig = ProgramFilesx86() + "\\TORDATRA-Medical\\TORDATRA-Filetransfer\\configuration"; //x86
                // Unlike the x86 paths, the x64 root is a fixed literal and is not read from the
                // environment.
                string ProgramFilesFileTransfer = "C:\\Programme"; //x64
                string ProgramFilesDAXchecker_x64 = ProgramFilesFileTransfer + "\\TORDATRA-Medical\\DAX";
                string ProgramFilesDAXchecker_x86 = ProgramFilesx86() + "\\TORDATRA-Medical\\DAX";
                string ProgramFilesFileTransferTop = ProgramFilesFileTransfer + "\\TORDATRA-Medical\\TORDATRA-Filetransfer";

                // The service list is read once, and both loops below go over this same snapshot.
                ServiceController[] serviceControllerForStopping = ServiceController.GetServices();


                //save user setting: [DATA]
                bool doDataMove = false;
                // Every argument is checked, so a repeated flag is harmless and the position of
                // "-I" does not matter.
                foreach (string arg in args)
                {
                    // Trimming and upper-casing the argument means " -i " and "-I" both turn the
                    // data move on.
                    if (arg.Trim().ToUpper() == "-I") //initial context
                    {
                        doDataMove = true;
                    }
                }

                // check for running TORDATRA-Filetransfer service

                foreach (ServiceController fileTransferServiceSearch in serviceControllerForStopping)
                {
                    // The match is on the internal service name, and the status is compared by its
                    // enum name, "Running".
                    if (fileTransferServiceSearch.ServiceName == "BrireRen" && fileTransferServiceSearch.Status.ToString() == "Running")
                    {
                        fileTransferServiceSearch.Stop();
                        // WaitForStatus without a timeout blocks until the service reports
                        // Stopped, so a service that never stops halts the whole program here.
                        fileTransferServiceSearch.WaitForStatus(ServiceControllerStatus.Stopped);
                        fileTransferServiceSearch.Close();
                    }
                }

                foreach (ServiceController oldFileTransferService in serviceControllerForStopping)
                {
                    // Unlike the loop above, this service is found by its display name, not its
                    // service name.
                    if (oldFileTransferService.DisplayName == "Velbevex Filetransfer")                   // find Uninstall Service
                    {

                        {
                            //stop running uninstall-Services
                            bool isTempPathCreated = false;

                            {
                                // Stopping first means the service is not running when the script
                                // below unregisters it.
                                if (oldFileTransferService.Status.ToString() == "Running")
                                {
                                    oldFileTransferService.Stop();
                                    oldFileTransferService.WaitForStatus(ServiceControllerStatus.Stopped);
                                    oldFileTransferService.Close();
                                }
                            }

                            //delete service from system
                            string innoFileName = ProgramFilesx86() + "\\TORDATRA-Medical\\TORDATRAUninstallService.cmd";

                            // TempPath is the folder that holds the script, and it must exist
                            // before the FileStream can create the file in it.
                            string TempPath = ProgramFilesx86() + "\\TORDATRA-Medical";

                            // Any script left over from an earlier run is removed before a new one
                            // is written.
                            if (File.Exists(innoFileName))
                            {
                                File.Delete(innoFileName);
                            }

                            // This records whether the folder was made here, so that the cleanup
                            // later removes only a folder this code created.
                            if (!Directory.Exists(TempPath))
                            {
                                isTempPathCreated = true;
                                Directory.CreateDirectory(TempPath);
                            }

                            FileStream objFileStream = new FileStream(innoFileName, FileMode.Create);
                            // Each line of the batch file is written as ASCII text for cmd to run.
                            StreamWriter objStreamWriter = new StreamWriter(objFileStream, System.Text.Encoding.ASCII);
                                                                                                                        //try out all possible compbinations, because of differences in the installation
                            try
                            {
                                // There are four lines, covering two .NET Framework InstallUtil
                                // versions times two install paths. cmd goes on to the next line
                                // when one fails, so whichever combination exists does the
                                // unregistering.
                                objStreamWriter.WriteLine("\"%SystemRoot%\\Microsoft.NET\\Framework\\v1.1.4322\\InstallUtil.exe\" /u \"C:\\programme\\TORDATRA-Medical\\TORDATRA-Filetransfer\\VelbevexFiletransfer.exe\"");
                                objStreamWriter.WriteLine("\"%SystemRoot%\\Microsoft.NET\\Framework\\v1.1.4322\\InstallUtil.exe\" /u \"%programfiles%\\TORDATRA-Medical\\TORDATRA-Filetransfer\\VelbevexFiletransfer.exe\"");
                                objStreamWriter.WriteLine("\"%SystemRoot%\\Microsoft.NET\\Framework\\v2.0.50727\\InstallUtil.exe\" /u \"C:\\programme\\TORDATRA-Medical\\TORDATRA-Filetransfer\\VelbevexFiletransfer.exe\"");
                                objStreamWriter.WriteLine("\"%SystemRoot%\\Microsoft.NET\\Framework\\v2.0.50727\\InstallUtil.exe\" /u \"%programfiles%\\TORDATRA-Medical\\TORDATRA-Filetransfer\\VelbevexFiletransfer.exe\"");

                                objStreamWriter.Flush();
                                objStreamWriter.Close();
                            }
                            finally
                            {
                                if (objStreamWriter != null)
                                    objStreamWriter.Dispose();
                            }

                            // Closing the stream releases the file handle, so cmd can run the
                            // script and File.Delete can remove it afterwards.
                            objFileStream.Close();

                            System.Diagnostics.Process proUnInstallService = new System.Diagnostics.Process();
                            proUnInstallService.StartInfo.CreateNoWindow = false;
                            proUnInstallService.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                            proUnInstallService.StartInfo.FileName = innoFileName;
                            proUnInstallService.Start();
                            // The script's exit code is not read. WaitForExit only makes sure the
                            // script has finished before it is deleted.
                            proUnInstallService.WaitForExit();

                            if (File.Exists(innoFileName))
                            {
                                File.Delete(innoFileName);
                            }
                            if (isTempPathCreated)
                            {
                                // The delete is not recursive, so it succeeds only if the folder
                                // is empty again after the script was deleted above.
                                Directory.Delete(TempPath);
                            }
                        }
                    }
                }


                //kill running services
                   {
                       //kill running DAXchecker
                       Process[] process = Process.GetProcessesByName("DAXchecker");
                       // Each process named DAXchecker is killed, and the loop does nothing if
                       // none is running.
                       foreach (Process procToKill in process)
                       {
                           procToKill.Kill();
                       }

                       // The fixed two-second pause gives the killed processes time to release
                       // their files before the folders are deleted. Nothing checks that they have
                       // actually exited.
                       System.Threading.Thread.Sleep(2000);
                    //delete from directory
                    if (Directory.Exists(ProgramFilesX86FileTransferTop))
                    {
                        // The recursive delete of the top folder also removes its language
                        // subfolders, so the checks that follow usually find nothing and skip.
                        Directory.Delete(ProgramFilesX86FileTransferTop, true);
                    }
                    if (Directory.Exists(ProgramFilesX86FileTransfer_de))
                    {
                        Directory.Delete(ProgramFilesX86FileTransfer_de, true);
                    }
                    if (Directory.Exists(ProgramFilesX86FileTransfer_en))
                    {
                        Directory.Delete(ProgramFilesX86FileTransfer_en, true);
                    }
                    if (Directory.Exists(ProgramFilesX86FileTransfer_es))
                    {
                        Directory.Delete(ProgramFilesX86FileTransfer_es, true);
                    }
                    if (Directory.Exists(ProgramFilesX86FileTransfer_fr))
                    {
                        Directory.Delete(ProgramFilesX86FileTransfer_fr, true);
                    }
                    if (Directory.Exists(ProgramFilesX86FileTransfer_it))
                    {
                        Directory.Delete(ProgramFilesX86FileTransfer_it, true);
                    }
                    if (Directory.Exists(ProgramFilesFileTransferTop))
                    {
                        Directory.Delete(ProgramFilesFileTransferTop, true);
                    }
                    // The DAX folder is removed under both the fixed x64 root and the x86 root.
                    if (Directory.Exists(ProgramFilesDAXchecker_x64))
                    {
                        Directory.Delete(ProgramFilesDAXchecker_x64, true);
                    }
                    if (Directory.Exists(ProgramFilesDAXchecker_x86))
                    {
                        Directory.Delete(ProgramFilesDAXchecker_x86, true);
                    }


                    // set User-depending data
                    if(doDataMove) // only for upgrade     
                    {
                        Microsoft.Win32.RegistryKey regKey;
                        // The Run key under HKLM is opened writable, and the result is null when
                        // the key does not exist.
                        regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);

                        if (regKey != null)
                        {
                            string lRegResult = (string)regKey.GetValue("Tordatra-DAXchecker");
                            // The autostart entry is deleted only when it holds a non-empty
                            // string.
                            if (lRegResult != null && lRegResult != "")
                            {
                                regKey.DeleteValue("Tordatra-DAXchecker");
                            }
                        }

                        // These source folders mirror the program layout under
                        // TORDATRA-Medical\Data, so each file returns to the matching program
                        // subfolder.
                        string gstrDataPath = ProgramFilesx86() + "\\TORDATRA-Medical\\Data\\TORDATRA-Filetransfer";
                        string gstrDataPathFiletransfer_de = ProgramFilesx86() + "\\TORDATRA-Medical\\Data\\TORDATRA-Filetransfer\\de-DE";
                        string gstrDataPathFiletransfer_en = ProgramFilesx86() + "\\TORDATRA-Medical\\Data\\TORDATRA-Filetransfer\\en-GB";
                        string gstrDataPathFiletransfer_es = ProgramFilesx86() + "\\TORDATRA-Medical\\Data\\TORDATRA-Filetransfer\\es-ES";
                        string gstrDataPathFiletransfer_fr = ProgramFilesx86() + "\\TORDATRA-Medical\\Data\\TORDATRA-Filetransfer\\fr-FR";
                        string gstrDataPathFiletransfer_it = ProgramFilesx86() + "\\TORDATRA-Medical\\Data\\TORDATRA-Filetransfer\\it-IT";
                        string gstrDataPathFiletransfer_configuration = ProgramFilesx86() + "\\TORDATRA-Medical\\Data\\TORDATRA-Filetransfer\\configuration";
                        string gstrDataPathRoot = ProgramFilesx86() + "\\TORDATRA-Medical\\Data\\";

                        // The program folders deleted above are created again, so each move target
                        // starts empty. CreateDirectory does nothing to a folder that already
                        // exists.
                        System.IO.Directory.CreateDirectory(ProgramFilesX86FileTransferTop);
                        System.IO.Directory.CreateDirectory(ProgramFilesX86FileTransfer_de);
                        System.IO.Directory.CreateDirectory(ProgramFilesX86FileTransfer_en);
                        System.IO.Directory.CreateDirectory(ProgramFilesX86FileTransfer_es);
                        System.IO.Directory.CreateDirectory(ProgramFilesX86FileTransfer_fr);
                        System.IO.Directory.CreateDirectory(ProgramFilesX86FileTransfer_it);
                        System.IO.Directory.CreateDirectory(ProgramFilesX86FileTransferConfig);
                        string[] allFiles;

                        #region move data
                        //mind the Data
                        allFiles = Directory.GetFiles(gstrDataPath);
                        foreach (string file in allFiles)
                        {
                            // Only the file name is kept. For example,
                            // Data\TORDATRA-Filetransfer\de-DE\a.txt moves to
                            // TORDATRA-Filetransfer\de-DE\a.txt under the same x86 root.
                            System.IO.File.Move(file, ProgramFilesX86FileTransferTop + "\\" + System.IO.Path.GetFileName(file));
                        }
                        allFiles = Directory.GetFiles(gstrDataPathFiletransfer_de);
                        foreach (string file in allFiles)
                        {
                            System.IO.File.Move(file, ProgramFilesX86FileTransfer_de + "\\" + System.IO.Path.GetFileName(file));
                        }
                        allFiles = Directory.GetFiles(gstrDataPathFiletransfer_en);
                        foreach (string file in allFiles)
                        {
                            System.IO.File.Move(file, ProgramFilesX86FileTransfer_en + "\\" + System.IO.Path.GetFileName(file));
                        }
                        allFiles = Directory.GetFiles(gstrDataPathFiletransfer_es);
                        foreach (string file in allFiles)
                        {
                            System.IO.File.Move(file, ProgramFilesX86FileTransfer_es + "\\" + System.IO.Path.GetFileName(file));
                        }
                        allFiles = Directory.GetFiles(gstrDataPathFiletransfer_fr);
                        foreach (string file in allFiles)
                        {
                            System.IO.File.Move(file, ProgramFilesX86FileTransfer_fr + "\\" + System.IO.Path.GetFileName(file));
                        }
                        allFiles = Directory.GetFiles(gstrDataPathFiletransfer_it);
                        foreach (string file in allFiles)
                        {
                            System.IO.File.Move(file, ProgramFilesX86FileTransfer_it + "\\" + System.IO.Path.GetFileName(file));
                        }
                        allFiles = Directory.GetFiles(gstrDataPathFiletransfer_configuration);
                        foreach (string file in allFiles)
                        {
                            System.IO.File.Move(file, ProgramFilesX86FileTransferConfig + "\\" + System.IO.Path.GetFileName(file));
                        }
                        // This deletes the whole Data folder, not just Data\TORDATRA-Filetransfer,
                        // and runs only after every move above has succeeded.
                        Directory.Delete(gstrDataPathRoot, true);

                        #endregion move data

                    }

                }
            }
            catch (Exception)
            {
                // The installer learns from the exit code that the steps did not all run.
                Environment.ExitCode = 1;
            }
        }
        // get right Program Files Directory
        private static string ProgramFilesx86()
        {
            // A pointer size of 8 means the process is 64-bit. PROCESSOR_ARCHITEW6432 is set only
            // for a 32-bit process under WOW64. Either way the OS is 64-bit, so the x86 folder
            // lives in ProgramFiles(x86).
            if (8 == IntPtr.Size
                || (!String.IsNullOrEmpty(System.Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"))))
            {
                return System.Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            }

            // This branch covers a 32-bit process on 32-bit Windows, where ProgramFiles is itself
            // the x86 root. For example, IntPtr.Size 4 with no WOW64 variable ends up here.
            return System.Environment.GetEnvironmentVariable("ProgramFiles");
        }

    }
}
