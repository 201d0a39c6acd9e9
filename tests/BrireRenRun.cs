using System;
using System.IO;
using System.Reflection;
using System.Threading;
using com.TORDATRA.BrireRen;

namespace Tests
{
    /// <summary>Runs BrireRen.Main as its command line does, with settings.xml beside the exe.</summary>
    static class BrireRenRun
    {
        public static readonly string ExeDir = Path.GetDirectoryName(typeof(WorkerClass).Assembly.Location);
        public static readonly string SettingsFile = Path.Combine(ExeDir, "configuration", "settings.xml");

        public static void WriteSettings(string type, string url, string directory, string extra = "", string password = FtpServer.Password, string daxChecker = "")
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile));
            File.WriteAllText(SettingsFile,
                "<root><datatransfer><MaxLogLength>0</MaxLogLength><TimeoutInterval>300</TimeoutInterval>" +
                "<DaxChecker>" + daxChecker + "</DaxChecker><sendtype>test</sendtype>" +
                "<settings name=\"test\" type=\"" + type + "\"><server><urn>" + url + "</urn>" +
                "<login>" + FtpServer.User + "</login><password>" + password + "</password></server>" +
                "<directory>" + directory + "</directory>" + extra + "</settings></datatransfer></root>");
        }

        /// <summary>Calls Main with the arguments and returns what it wrote.</summary>
        public static string Main(params string[] args)
        {
            TextWriter old = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(TextWriter.Synchronized(output));
            try
            {
                typeof(WorkerClass).Assembly.GetType("com.TORDATRA.BrireRen.BrireRen")
                    .GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });
            }
            finally
            {
                Console.SetOut(old);
            }
            return output.ToString();
        }

        /// <summary>
        /// Runs "/app" until done() holds (or 30 s pass), then terminates the worker as a stop does
        /// and returns the log; done() is checked once more after the worker ended.
        /// </summary>
        public static string App(Func<bool> done, out bool ok)
        {
            string log = null;
            Thread worker = new Thread(() => log = Main("/app"));
            worker.Start();
            DateTime end = DateTime.Now.AddSeconds(30);
            while (!done() && DateTime.Now < end)
                Thread.Sleep(100);
            WorkerClass.DoTerminate();
            if (!worker.Join(15000))
                worker.Abort();
            ok = done();
            return log;
        }
    }
}
