/*
 * Starts one Apache httpd with WebDAV for the whole test run, the first time the class is used.
 * The static initialisers run in textual order, so Root exists before Start writes the config,
 * password file and lock folder into it. NewFolder then gives each test a new subfolder under the
 * document root together with its URL.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Tests
{
    /// <summary>
    /// Apache httpd (Debian apache2) with mod_dav and mod_dav_fs on a free loopback port, started once
    /// for the test run with its own small config; basic authentication as brireren/brireren.
    /// </summary>
    static class DavServer
    {
        public static readonly string Root = TestUtil.NewFolder();
        /// <summary>
        /// Declared after Root because its initialiser calls Start, which needs Root.
        /// </summary>
        public static readonly int Port = Start();

        /// <summary>A new empty folder on the server; its URL ends with '/'.</summary>
        public static string NewFolder(out string url)
        {
            string name = Guid.NewGuid().ToString("N");
            string folder = Path.Combine(Root, "dav", name);
            Directory.CreateDirectory(folder);
            // The server runs as www-data and must be able to write into a folder created by the
            // test user.
            TestUtil.Sh("chmod 777 " + folder);
            // Because DocumentRoot is Root/dav, the URL path is just the folder name.
            url = string.Format("http://localhost:{0}/{1}/", Port, name);
            return folder;
        }

        static int Start()
        {
            const string modules = "/usr/lib/apache2/modules/";
            foreach (string dir in new[] { "dav", "lock" })
                Directory.CreateDirectory(Path.Combine(Root, dir));
            // FtpServer.User and Password are constants compiled into this line, so reading them
            // does not start the FTP server. htpasswd -c creates the password file anew each run.
            TestUtil.Sh("chmod 777 " + Root + "/dav " + Root + "/lock; htpasswd -cb " + Root + "/htpasswd " + FtpServer.User + " " + FtpServer.Password + " 2>/dev/null");
            int port = TestUtil.FreePort();
            string conf = Path.Combine(Root, "httpd.conf");
            string load = "";
            // The config is standalone rather than the system one, so every module it needs is
            // loaded by its full path.
            foreach (string module in new[] { "mpm_event", "authz_core", "authz_user", "authn_core", "authn_file", "auth_basic", "dav", "dav_fs", "mime" })
                load += "LoadModule " + module + "_module " + modules + "mod_" + module + ".so\n";
            // The If block serves every regular file as application/octet-stream whatever its
            // extension, so only directories report a different content type in listings.
            File.WriteAllText(conf, load +
                "ServerRoot " + Root + "\nServerName localhost\nListen 127.0.0.1:" + port + "\nPidFile " + Root + "/httpd.pid\n" +
                "ErrorLog " + Root + "/error.log\nUser www-data\nGroup www-data\nTypesConfig /etc/mime.types\n" +
                "DAVLockDB " + Root + "/lock/db\nDocumentRoot " + Root + "/dav\n" +
                "<Directory " + Root + "/dav>\n Dav On\n <If \"-f %{REQUEST_FILENAME}\">\n  ForceType application/octet-stream\n </If>\n" +
                " AuthType Basic\n AuthName dav\n AuthUserFile " + Root + "/htpasswd\n Require valid-user\n</Directory>\n");
            // -DFOREGROUND keeps httpd in the started process, so the kill that StartServer
            // registers at exit reaches the server.
            return TestUtil.StartServer(port, new ProcessStartInfo("/usr/sbin/apache2", "-f " + conf + " -DFOREGROUND") { UseShellExecute = false });
        }
    }
}
