/*
 * Drives the BrireRen service object through reflection, calling its non-public OnStart, OnStop,
 * OnPause, OnContinue and OnCustomCommand the way a service host would. Each test then watches the
 * effect through upload markers in the FTP server folder and through the worker thread read from
 * the private m_WorkThread field. The constructor puts WorkerClass into service mode and writes
 * settings with a small MaxLogLength, so the log rolls over during a test; Dispose clears service
 * mode again. The last test runs the installer's after-install step against the registry instead.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using com.TORDATRA.BrireRen;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    /// <summary>BrireRen as the service host drives it: OnStart, OnStop, OnPause, OnContinue, custom commands.</summary>
    public class BrireRenServiceTests : IDisposable
    {
        readonly string local = TestUtil.NewFolder();
        readonly string server;
        readonly string log = Path.Combine(BrireRenRun.ExeDir, "BrireRen.log");
        /// <summary>
        /// Created by name from the worker's assembly; xunit builds a new test class object for
        /// each test, so every test gets its own service instance.
        /// </summary>
        readonly object service = Activator.CreateInstance(typeof(WorkerClass).Assembly.GetType("com.TORDATRA.BrireRen.BrireRen"));

        public BrireRenServiceTests()
        {
            string url;
            server = FtpServer.NewFolder(out url);
            // As Main does before ServiceBase.Run.
            WorkerClass.DoLog = false;
            WorkerClass.ModeService = true;
            BrireRenRun.WriteSettings("ftp", url, local, "<usesizecheck>true</usesizecheck>");
            // The settings are written with MaxLogLength 0 and raised to 400 here by text
            // replacement, so a short run passes the limit and BrireRen.log is moved to
            // BrireRen.log.bak, which the first test waits for.
            File.WriteAllText(BrireRenRun.SettingsFile, File.ReadAllText(BrireRenRun.SettingsFile).Replace("<MaxLogLength>0<", "<MaxLogLength>400<"));
            // Deleting both log files first means a .bak found later can only come from this
            // test's run.
            File.Delete(log);
            File.Delete(log + ".bak");
        }

        public void Dispose()
        {
            WorkerClass.ModeService = false;
        }

        object Call(string method, params object[] args)
        {
            return service.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, args);
        }

        /// <summary>
        /// Read again on every access, so after a restart or continue it gives the current thread,
        /// not the one seen earlier.
        /// </summary>
        Thread Worker { get { return (Thread)service.GetType().GetField("m_WorkThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(service); } }

        /// <summary>
        /// Writes a file whose content is its own name into the watched folder, then polls every
        /// 100 ms for up to 20 s for the NAME.lock marker that a finished upload leaves on the
        /// server; the result is whether the marker exists when the polling ends.
        /// </summary>
        bool Sent(string name)
        {
            File.WriteAllText(Path.Combine(local, name), name);
            DateTime end = DateTime.Now.AddSeconds(20);
            while (!File.Exists(Path.Combine(server, name + ".lock")) && DateTime.Now < end)
                Thread.Sleep(100);
            return File.Exists(Path.Combine(server, name + ".lock"));
        }

        TimeSpan Timed(Action action)
        {
            Stopwatch watch = Stopwatch.StartNew();
            action();
            return watch.Elapsed;
        }

        [Fact]
        public void StartRunsTheWorkerAndStopEndsItWithinTheWait()
        {
            Call("OnStart", new object[] { null });
            Assert.True(Sent("a.txt"));
            DateTime end = DateTime.Now.AddSeconds(10);
            // Waits up to 10 s for the roll-over; if it never comes, the assert after the stop
            // reports it.
            while (!File.Exists(log + ".bak") && DateTime.Now < end)
                Thread.Sleep(100);

            // OnStop has to return within 5 s and leave the worker thread ended, and the current
            // log then ends with the worker's exit line.
            Assert.True(Timed(() => Call("OnStop")) < TimeSpan.FromSeconds(5));
            Assert.False(Worker.IsAlive);
            Assert.True(File.Exists(log + ".bak"), "the log moves to .bak past MaxLogLength");
            Assert.EndsWith("####### DoWork exiting #######", File.ReadAllText(log).TrimEnd());
        }

        [Fact]
        public void PauseEndsTheWorkerAndContinueStartsANewOne()
        {
            Call("OnStart", new object[] { null });
            Assert.True(Sent("p1.txt"));
            // Pausing ends the worker as a stop does; OnContinue then has to start a new one that
            // uploads again.
            Assert.True(Timed(() => Call("OnPause")) < TimeSpan.FromSeconds(5));
            Assert.False(Worker.IsAlive);

            Call("OnContinue");
            Assert.True(Sent("p2.txt"));
            Call("OnStop");
        }

        [Fact]
        public void RestartCommandStopsAndStartsTheWorker()
        {
            Call("OnStart", new object[] { null });
            Thread first = Worker;
            Assert.True(Sent("c1.txt"));
            // Sent with TT_STOP as a custom command, the service ends the running worker and
            // starts another one: the old thread is dead, the field holds a different thread, and
            // uploads go on.
            Call("OnCustomCommand", com.TORDATRA.BrireRen.BrireRen.TT_STOP);
            Assert.False(first.IsAlive);
            Assert.NotSame(first, Worker);
            Assert.True(Sent("c2.txt"));
            Call("OnStop");
        }

        [Fact]
        public void InstallerMarksTheServiceInteractiveOnce()
        {
            // The key is seeded with Type 0x10. After two after-install calls it must read 0x110,
            // so the step adds 0x100 only once and does not add it a second time.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Services\BrireRen"))
                key.SetValue("Type", 0x10);
            ProjectInstaller installer = new ProjectInstaller();
            MethodInfo after = typeof(ProjectInstaller).GetMethod("OnAfterInstall", BindingFlags.NonPublic | BindingFlags.Instance);
            after.Invoke(installer, new object[] { new Hashtable() });
            after.Invoke(installer, new object[] { new Hashtable() });
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\BrireRen"))
                Assert.Equal(0x110, (int)key.GetValue("Type"));
            Registry.LocalMachine.DeleteSubKeyTree(@"SYSTEM\CurrentControlSet\Services\BrireRen");
        }
    }
}
