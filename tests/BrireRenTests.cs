/*
 * Runs BrireRen's jobs end to end against a loopback FTP server, and in one theory case a WebDAV
 * server. Each test puts files into a fresh local folder or the server folder, writes settings.xml
 * through BrireRenRun, and runs the /app loop until a condition on the files holds; it then checks
 * file contents, lock markers and the returned log. Uploads leave a NAME.lock marker on the
 * server, and downloads (servermode true) take only files that have such a marker.
 * BrireRenRuleTests checks the smaller rules the jobs rest on: local locks, mapping of server
 * names, settings loading and FTP error replies.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using com.TORDATRA.BrireRen;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace Tests
{
    /// <summary>BrireRen's jobs through Main and WorkerClass against vsftpd on loopback.</summary>
    public class BrireRenTests
    {
        readonly string local = TestUtil.NewFolder();
        string url;
        string server;

        public BrireRenTests()
        {
            // Every test gets its own server folder and URL; the webdav case of the theory
            // replaces both.
            server = FtpServer.NewFolder(out url);
        }

        string Server(string name) { return Path.Combine(server, name); }
        string Local(string name) { return Path.Combine(local, name); }

        [Fact]
        public void UploadSendsFilesWithLockMarkersAndRemovesThemLocally()
        {
            byte[] a = TestUtil.Bytes(5000, 1), b = TestUtil.Bytes(70000, 2);
            File.WriteAllBytes(Local("a.bin"), a);
            File.WriteAllBytes(Local("b.txt"), b);
            BrireRenRun.WriteSettings("FTP", url, local, "<servermode>false</servermode>");

            bool ok;
            // Done once both markers exist on the server and the local folder is empty, meaning
            // each file was sent and then removed.
            string log = BrireRenRun.App(() => File.Exists(Server("a.bin.lock")) && File.Exists(Server("b.txt.lock")) && Directory.GetFiles(local).Length == 0, out ok);

            Assert.True(ok, log);
            Assert.Equal(a, File.ReadAllBytes(Server("a.bin")));
            Assert.Equal(b, File.ReadAllBytes(Server("b.txt")));
            Assert.Contains("DoWork exiting", log);
            // The pass ended its session: no connection to the server is left open.
            Assert.DoesNotContain(File.ReadAllLines("/proc/net/tcp").Concat(File.ReadAllLines("/proc/net/tcp6")).Select(l => l.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)),
                f => f[2].EndsWith(":" + FtpServer.Port.ToString("X4")) && f[3] == "01");
        }

        [Fact]
        public void CompressedUploadGivesSksFilesThatDecompressBack()
        {
            byte[] a = TestUtil.Bytes(40000, 3);
            File.WriteAllBytes(Local("scan.stl"), a);
            BrireRenRun.WriteSettings("ftp", url, local, "<compress>true</compress>");

            bool ok;
            // Compressed uploads go to the server as NAME.sks, with NAME.sks.lock as their marker;
            // the plain name must not appear there.
            string log = BrireRenRun.App(() => File.Exists(Server("scan.stl.sks.lock")) && !File.Exists(Local("scan.stl")), out ok);

            Assert.True(ok, log);
            Assert.False(File.Exists(Server("scan.stl")));
            string copy = Local("copy.stl.sks");
            File.Copy(Server("scan.stl.sks"), copy);
            // /decompress writes next to the .sks file under the name without .sks, so
            // copy.stl.sks gives copy.stl.
            BrireRenRun.Main("/decompress", copy);
            Assert.Equal(a, File.ReadAllBytes(Local("copy.stl")));
        }

        [Fact]
        public void DownloadFetchesLockedFilesAndDeletesThemOnTheServer()
        {
            byte[] a = TestUtil.Bytes(30000, 4);
            File.WriteAllBytes(Server("order.bin"), a);
            File.WriteAllText(Server("order.bin.lock"), "1");
            File.WriteAllText(Server("unlocked.txt"), "still uploading");
            // A compressed file (as a client with compress true sends it) arrives inflated.
            File.WriteAllBytes(Local("packed.bin"), a);
            // /compress writes packed.bin.sks beside its input; that file is moved to the server
            // with a marker, as an upload with compress would leave it.
            BrireRenRun.Main("/compress", Local("packed.bin"));
            File.Move(Local("packed.bin.sks"), Server("packed.bin.sks"));
            File.Delete(Local("packed.bin"));
            File.WriteAllText(Server("packed.bin.sks.lock"), "1");
            // A compressed file that does not inflate is not taken as received.
            File.WriteAllBytes(Server("broken.bin.sks"), a);
            File.WriteAllText(Server("broken.bin.sks.lock"), "1");
            BrireRenRun.WriteSettings("ftp", url, local, "<servermode>true</servermode>");

            bool ok;
            // Only the two good files decide when the run ends; the unlocked and broken files are
            // checked after it.
            string log = BrireRenRun.App(() => !File.Exists(Server("order.bin.lock")) && !File.Exists(Server("packed.bin.sks.lock")), out ok);

            Assert.True(ok, log);
            Assert.Equal(a, File.ReadAllBytes(Local("order.bin")));
            Assert.Equal(a, File.ReadAllBytes(Local("packed.bin")));
            Assert.False(File.Exists(Server("order.bin")));
            // A plain download does not bring the marker into the local folder.
            Assert.False(File.Exists(Local("order.bin.lock")));
            // Without a .lock file, a server file counts as still being written, so it is neither
            // fetched nor deleted.
            Assert.True(File.Exists(Server("unlocked.txt")));
            Assert.False(File.Exists(Local("unlocked.txt")));
            Assert.True(File.Exists(Server("broken.bin.sks")));
        }

        [Fact]
        public void DownloadMovesPatternNamesToTheTargetFolder()
        {
            string target = TestUtil.NewFolder();
            // Only a name of this shape is placed in target_dir together with a lock file;
            // other.xml lands in the local folder as usual and never reaches the target.
            const string name = "A12345_20261213_001_00001.xml";
            File.WriteAllText(Server(name), "<order/>");
            File.WriteAllText(Server(name + ".lock"), "1");
            File.WriteAllText(Server("other.xml"), "<other/>");
            File.WriteAllText(Server("other.xml.lock"), "1");
            BrireRenRun.WriteSettings("ftp", url, local, "<servermode>true</servermode><target_dir>" + target + "</target_dir>");

            bool ok;
            string log = BrireRenRun.App(() => File.Exists(Path.Combine(target, name + ".lock")) && File.Exists(Local("other.xml")), out ok);

            Assert.True(ok, log);
            Assert.Equal("<order/>", File.ReadAllText(Path.Combine(target, name)));
            // The lock file in the target folder holds the file's own text, not the "1" of the
            // server marker.
            Assert.Equal("<order/>", File.ReadAllText(Path.Combine(target, name + ".lock")));
            Assert.False(File.Exists(Local(name)));
            Assert.False(File.Exists(Path.Combine(target, "other.xml")));
        }

        [Theory]
        [InlineData("ftp")]
        [InlineData("webdav")]
        public void SizeCheckFetches3OxOrdersAndFoldersOnceTheirSizeStaysAndZipsThem(string type)
        {
            // The webdav case swaps in a WebDAV server folder and URL before any file is written,
            // so every path below points to it.
            if (type == "webdav")
                server = DavServer.NewFolder(out url);
            File.WriteAllText(Server("CASE1.3OX"), "<order/>");
            File.WriteAllBytes(Server("CASE1_upper.stl"), TestUtil.Bytes(2000, 5));
            string folder = Server("scans");
            Directory.CreateDirectory(folder);
            // The subfolder has to be removed through the server, and the done condition waits
            // until it no longer exists.
            TestUtil.Sh("chmod 777 " + folder);
            File.WriteAllBytes(Path.Combine(folder, "s1.stl"), TestUtil.Bytes(1000, 6));
            BrireRenRun.WriteSettings(type, url, local, "<servermode>true</servermode><usesizecheck>true</usesizecheck>");

            bool ok;
            // An order named by its .3OX file is fetched with the file that shares its stem into
            // CASE1.zip, and the server folder into scans.zip. The log must show that one pass
            // postponed CASE1 while its size was not yet known to stay the same.
            string log = BrireRenRun.App(() => File.Exists(Local("CASE1.zip")) && File.Exists(Local("scans.zip")) && !Directory.Exists(folder), out ok);

            Assert.True(ok, log);
            Assert.Contains("download postponed CASE1", log);
            using (ZipFile zip = new ZipFile(Local("CASE1.zip")))
                Assert.Equal(new[] { "CASE1.3OX", "CASE1_upper.stl" }, zip.Cast<ZipEntry>().Select(e => e.Name).OrderBy(n => n).ToArray());
            using (ZipFile zip = new ZipFile(Local("scans.zip")))
                Assert.Equal("s1.stl", zip.Cast<ZipEntry>().Single().Name);
            // Nothing unpacked stays behind locally, and the server folder ends with no files at
            // all.
            Assert.False(Directory.Exists(Local("CASE1")));
            Assert.Empty(Directory.GetFiles(server));
        }

        [Fact]
        public void CompressAndDecompressOptions()
        {
            byte[] a = TestUtil.Bytes(10000, 7);
            File.WriteAllBytes(Local("f.bin"), a);
            BrireRenRun.Main("/compress", Local("f.bin"));
            // A second /compress does not overwrite f.bin.sks; it writes f.bin.sks.000 beside it,
            // and the first .sks file still decompresses to the original bytes.
            BrireRenRun.Main("/compress", Local("f.bin"));
            Assert.True(File.Exists(Local("f.bin.sks")));
            Assert.True(File.Exists(Local("f.bin.sks.000")));
            File.Delete(Local("f.bin"));
            BrireRenRun.Main("/decompress", Local("f.bin.sks"));
            Assert.Equal(a, File.ReadAllBytes(Local("f.bin")));

            // A missing input file and an unknown switch are both reported on standard output,
            // which Main captures.
            Assert.Contains("not found. Terminating.", BrireRenRun.Main("/compress", Local("none.bin")));
            Assert.Contains("unknown commandline parameter '/bogus'", BrireRenRun.Main("/bogus"));
        }

        [Fact]
        public void CryptedPasswordsStillLogIn()
        {
            BrireRenRun.WriteSettings("ftp", url, local);
            // /cryptpwd rewrites settings.xml in place: the password gets encrypted="true" and
            // different text, and the /app run below must still log in with it.
            BrireRenRun.Main("/cryptpwd");
            XmlDocument doc = new XmlDocument();
            doc.Load(BrireRenRun.SettingsFile);
            XmlElement password = (XmlElement)doc.SelectSingleNode("root/datatransfer/settings/server/password");
            Assert.Equal("true", password.GetAttribute("encrypted"));
            Assert.NotEqual(FtpServer.Password, password.InnerText);

            File.WriteAllText(Local("c.txt"), "crypt");
            bool ok;
            string log = BrireRenRun.App(() => File.Exists(Server("c.txt.lock")), out ok);
            Assert.True(ok, log);
        }

        /// <summary>
        /// The command lines of running DAXchecker programs; Mono names every mono process
        /// "mono-sgen", so they are found by their command line.
        /// </summary>
        static string[] DaxCheckers(bool kill)
        {
            // Each /proc entry whose name begins with a digit is a process. Its cmdline holds the
            // arguments separated by NUL bytes and is prefixed here with the pid and a space. A
            // process that ends while being read gives an empty string and drops out of the
            // filter.
            string[] found = Directory.GetDirectories("/proc").Where(d => char.IsDigit(Path.GetFileName(d)[0]))
                .Select(d => { try { return Path.GetFileName(d) + " " + File.ReadAllText(d + "/cmdline"); } catch (Exception) { return ""; } })
                .Where(c => c.Contains("DAXchecker.exe")).ToArray();
            if (kill)
                foreach (string c in found)
                    Process.GetProcessById(int.Parse(c.Split(' ')[0])).Kill();
            return found;
        }

        [Fact]
        public void TransferStartsDaxCheckerWithFolderAndPattern()
        {
            // Kills checkers left over from earlier runs, so that exactly one newly started one
            // can be counted afterwards.
            DaxCheckers(true);
            File.WriteAllText(Local("d.txt"), "dax");
            string dax = Path.Combine(BrireRenRun.ExeDir, "DAXchecker.exe");
            BrireRenRun.WriteSettings("ftp", url, local, "<searchpattern>*.txt</searchpattern>", daxChecker: dax);

            bool ok;
            string log = BrireRenRun.App(() => File.Exists(Server("d.txt.lock")), out ok);
            string[] started = DaxCheckers(true);
            Assert.True(started.Length == 1, log);
            // Since cmdline separates arguments with NUL, this checks that the exe path, the local
            // folder and the search pattern were passed as three consecutive arguments.
            Assert.Contains(dax + "\0" + local + "\0*.txt", started[0]);
        }
    }

    /// <summary>The rules BrireRen's jobs rest on.</summary>
    public class BrireRenRuleTests
    {
        [Fact]
        public void LocalLockIsExclusiveUntilRemoved()
        {
            string file = Path.Combine(TestUtil.NewFolder(), "a.txt");
            // Two FileLock objects on one path: the second cannot take the lock while the first
            // holds it and gives the reason in sError, and it succeeds once RemoveLock has run.
            FileLock first = new FileLock(file), second = new FileLock(file);
            Assert.True(first.CreateLock());
            Assert.False(second.CreateLock());
            Assert.Equal("Lock file already exists", second.sError);
            Assert.True(first.RemoveLock());
            Assert.True(second.CreateLock());
        }

        [Fact]
        public void ServerNamesMapToLocalNamesInsideTheFolderOnly()
        {
            string folder = TestUtil.NewFolder();
            // A server name ending in .sks is marked compressed and maps to the local name without
            // .sks inside the folder. Its lock is the server name plus .lock, and a local name
            // with compress true gains .sks.
            ServerFileInfo packed = ServerFileInfo.CreateFromServer("a.xml.sks", folder);
            Assert.True(packed.Compress);
            Assert.Equal(Path.Combine(folder, "a.xml"), packed.LocalName);
            Assert.Equal("a.xml.sks.lock", packed.CreateLockInfo().ServerName);
            Assert.Equal("b.xml.sks", ServerFileInfo.CreateFromLocal(Path.Combine(folder, "b.xml"), true).ServerName);

            // A server name that reaches outside the folder through .. throws ArgumentException
            // instead of mapping to a path.
            Assert.Throws<ArgumentException>(() => ServerFileInfo.CreateFromServer("../evil.txt", folder));
        }

        [Fact]
        public void SettingsNeedTheirBlockAndAKnownType()
        {
            string folder = TestUtil.NewFolder();
            BrireRenRun.WriteSettings("webdav", "http://localhost/x/", folder);
            // A sendtype that names no settings block makes Initialize return false, and so does
            // an unknown server type.
            File.WriteAllText(BrireRenRun.SettingsFile, File.ReadAllText(BrireRenRun.SettingsFile).Replace("<sendtype>test</sendtype>", "<sendtype>other</sendtype>"));
            Assert.False(new Settings().Initialize());

            BrireRenRun.WriteSettings("gopher", "http://localhost/x/", folder);
            Assert.False(new Settings().Initialize());

            // A bad second block fails the whole load, though the first one was good.
            BrireRenRun.WriteSettings("webdav", "http://localhost/x/", folder);
            // Adds a second sendtype and a second block with an unknown type; Initialize fails
            // even though the first block is valid.
            File.WriteAllText(BrireRenRun.SettingsFile, File.ReadAllText(BrireRenRun.SettingsFile)
                .Replace("<sendtype>test</sendtype>", "<sendtype>test</sendtype><sendtype>b</sendtype>").Replace("</datatransfer>", "<settings name=\"b\" type=\"gopher\"/></datatransfer>"));
            Assert.False(new Settings().Initialize());

            BrireRenRun.WriteSettings("WebDav", "http://localhost/x/", folder,
                password: new RijndaelEnhanced("ENCRYPTION_PASSPHRASE_PLACEHOLDER", "SALT_PLACEHOLDER").Encrypt("secret"));
            // The type (WebDav) and the encrypted attribute (TRUE) are both accepted in another
            // case. The password comes back decrypted, and with no searchpattern element the
            // pattern is *.*.
            File.WriteAllText(BrireRenRun.SettingsFile, File.ReadAllText(BrireRenRun.SettingsFile).Replace("<password>", "<password encrypted=\"TRUE\">"));
            Settings settings = new Settings();
            Assert.True(settings.Initialize());
            Assert.Equal(ServerType.webdav, settings.ServerType);
            Assert.Equal("secret", settings.Password);
            Assert.Equal("*.*", settings.SearchPattern);
            Assert.False(settings.IsTordatraService);
        }

        [Fact]
        public void FtpErrorRepliesRaiseErrorAndFail()
        {
            string url;
            FtpServer.NewFolder(out url);
            // Connect succeeds before login. A wrong password makes Login return false, and the
            // Error event carries the server's 530 reply.
            FTPCom.FTPC ftp = new FTPCom.FTPC { Hostname = "localhost", Port = FtpServer.Port, Username = FtpServer.User, Password = "wrong", Type = "A" };
            string error = null;
            ftp.Error += (s, e) => error = e.Message;
            Assert.True(ftp.Connect());
            Assert.False(ftp.Login());
            Assert.StartsWith("530", error);
            ftp.Disconnect();

            ftp = new FTPCom.FTPC { Hostname = "localhost", Port = FtpServer.Port, Username = FtpServer.User, Password = FtpServer.Password, Type = "A" };
            ftp.Error += (s, e) => error = e.Message;
            Assert.True(ftp.Connect() && ftp.Login());
            // Changing into a folder that does not exist returns false, and the Error event
            // carries a 550 reply.
            Assert.False(ftp.DirChange("no-such-folder"));
            Assert.StartsWith("550", error);
            ftp.Disconnect();
        }
    }
}
