using System;
using System.Diagnostics;
using System.IO;

namespace Tests
{
    static class TestUtil
    {
        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "tordatra-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static void Sh(string command)
        {
            using (Process p = Process.Start(new ProcessStartInfo("/bin/sh", "-c \"" + command + "\"") { UseShellExecute = false }))
                p.WaitForExit();
        }

        /// <summary>Moves a machine-wide file aside for the test; Restore puts it back.</summary>
        public static void Backup(string file)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            if (File.Exists(file) && !File.Exists(file + ".testbak"))
                File.Move(file, file + ".testbak");
        }

        public static void Restore(string file)
        {
            File.Delete(file);
            if (File.Exists(file + ".testbak"))
                File.Move(file + ".testbak", file);
        }
    }
}
