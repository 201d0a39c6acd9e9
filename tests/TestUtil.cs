/*
 * Helpers shared by the test classes: fresh temp folders, shell commands, byte data that exposes
 * text-mode transfers, and starting a loopback server and waiting until it listens. Backup and
 * Restore form a pair that the test constructors and Dispose methods call around each test.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Tests
{
    static class TestUtil
    {
        public static string NewFolder()
        {
            // The GUID in N format is 32 hex digits, so folders from different tests and runs do
            // not clash.
            string folder = Path.Combine(Path.GetTempPath(), "tordatra-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static void Sh(string command)
        {
            // The command is wrapped in double quotes, so it must not contain any of its own; the
            // exit code is not checked.
            using (Process p = Process.Start(new ProcessStartInfo("/bin/sh", "-c \"" + command + "\"") { UseShellExecute = false }))
                p.WaitForExit();
        }

        /// <summary>Random bytes that start with a line feed and a carriage return, which a text-mode transfer would change.</summary>
        public static byte[] Bytes(int n, int seed)
        {
            byte[] data = new byte[n];
            new Random(seed).NextBytes(data);
            // The first two bytes are overwritten whatever the seed, so n must be at least 2.
            data[0] = (byte)'\n';
            data[1] = (byte)'\r';
            return data;
        }

        public static int FreePort()
        {
            // Port 0 lets the system pick a free port, which is freed again by Stop so the server
            // can bind it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>Starts a test server, ended with the test run, and waits until it listens on the port.</summary>
        public static int StartServer(int port, ProcessStartInfo start)
        {
            Process server = Process.Start(start);
            // Errors from Kill are ignored, as the server may already have ended.
            AppDomain.CurrentDomain.ProcessExit += (s, e) => { try { server.Kill(); } catch (Exception) { } };
            // 50 attempts 100 ms apart give the server about five seconds to start listening.
            for (int i = 0; i < 50; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port))
                        return port;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new Exception(start.FileName + " did not start");
        }

        /// <summary>Moves a machine-wide file aside for the test; Restore puts it back.</summary>
        public static void Backup(string file)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // An existing .testbak is kept, so a backup left by an interrupted run is not replaced
            // by a test's version.
            if (File.Exists(file) && !File.Exists(file + ".testbak"))
                File.Move(file, file + ".testbak");
        }

        public static void Restore(string file)
        {
            // File.Delete does not throw for a missing file, and Backup has already created the
            // folder.
            File.Delete(file);
            if (File.Exists(file + ".testbak"))
                File.Move(file + ".testbak", file);
        }
    }
}
