using System;
using System.Diagnostics;
using System.IO;

namespace Tests
{
    /// <summary>
    /// vsftpd (Debian) on a free loopback port, started once for the test run, with a local user
    /// brireren/brireren; it converts line ends in ASCII mode (TYPE A), as servers may.
    /// </summary>
    static class FtpServer
    {
        public const string User = "brireren";
        public const string Password = "brireren";
        public static readonly string Root = TestUtil.NewFolder();
        public static readonly int Port = Start();

        /// <summary>A new empty folder on the server, writable by the FTP user; its URL ends with '/'.</summary>
        public static string NewFolder(out string url)
        {
            string name = Guid.NewGuid().ToString("N");
            string folder = Path.Combine(Root, name);
            Directory.CreateDirectory(folder);
            TestUtil.Sh("chmod 777 " + folder);
            url = string.Format("ftp://localhost:{0}/{1}/", Port, name);
            return folder;
        }

        static int Start()
        {
            TestUtil.Sh("id " + User + " >/dev/null 2>&1 || useradd -M -d /tmp -s /bin/sh " + User + "; echo " + User + ":" + Password + " | chpasswd; mkdir -p /var/run/vsftpd/empty");
            int port = TestUtil.FreePort();
            string conf = Path.Combine(TestUtil.NewFolder(), "vsftpd.conf");
            File.WriteAllText(conf, string.Join("\n", new[] {
                "listen=YES", "listen_address=127.0.0.1", "listen_port=" + port, "background=NO",
                "anonymous_enable=NO", "local_enable=YES", "write_enable=YES", "local_umask=022",
                "local_root=" + Root, "pam_service_name=vsftpd", "seccomp_sandbox=NO",
                "secure_chroot_dir=/var/run/vsftpd/empty", "pasv_address=127.0.0.1", "xferlog_enable=NO",
                "ascii_upload_enable=YES", "ascii_download_enable=YES", "" }));
            return TestUtil.StartServer(port, new ProcessStartInfo("/usr/sbin/vsftpd", conf) { UseShellExecute = false });
        }
    }
}
