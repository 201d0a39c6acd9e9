/*
 * Runs the transfer program against the WebDAV server. Each instance gets a new local folder and a
 * new server folder with its URL, and Server and Local join names onto them, so assertions read
 * the server's disk directly. The upload and download tests write settings, run the app until a
 * condition on the files holds, then compare bytes. The other two tests call the protocol class
 * directly, one through reflection on a hand-built multistatus document.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using com.TORDATRA.BrireRen;
using Xunit;

namespace Tests
{
    /// <summary>BrireRen's transfers with type="webdav" through WorkerClass against Apache mod_dav.</summary>
    public class WebDavTests
    {
        readonly string local = TestUtil.NewFolder();
        string url;
        readonly string server;

        public WebDavTests()
        {
            // The URL comes back through the out parameter, so it is set together with the server
            // folder.
            server = DavServer.NewFolder(out url);
        }

        string Server(string name) { return Path.Combine(server, name); }
        string Local(string name) { return Path.Combine(local, name); }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void UploadSendsFilesAndLockMarkers(bool compress)
        {
            // The data begins with a line feed and a carriage return, so any text-mode conversion
            // would show in the byte comparison.
            byte[] a = TestUtil.Bytes(20000, 1);
            File.WriteAllBytes(Local("a.bin"), a);
            File.WriteAllText(Local("b.txt"), "b");
            // Compressed uploads get .sks appended to the file name on the server.
            string ext = compress ? ".sks" : "";
            BrireRenRun.WriteSettings("webdav", url, local, "<compress>" + (compress ? "true" : "false") + "</compress>");

            bool ok;
            // The run ends once both lock markers exist on the server and the local folder is
            // empty, because uploaded files are removed locally.
            string log = BrireRenRun.App(() => File.Exists(Server("a.bin" + ext + ".lock")) && File.Exists(Server("b.txt" + ext + ".lock")) && Directory.GetFiles(local).Length == 0, out ok);

            Assert.True(ok, log);
            if (!compress)
                Assert.Equal(a, File.ReadAllBytes(Server("a.bin")));
            else
            {
                // The server holds compressed bytes, so a copy is inflated locally with
                // /decompress, which writes a.bin beside the .sks file.
                File.Copy(Server("a.bin.sks"), Local("a.bin.sks"));
                BrireRenRun.Main("/decompress", Local("a.bin.sks"));
                Assert.Equal(a, File.ReadAllBytes(Local("a.bin")));
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void DownloadFetchesLockedFilesAndDeletesThemOnTheServer(bool compress)
        {
            byte[] a = TestUtil.Bytes(30000, 2);
            string name = "order.bin";
            if (compress)
            {
                File.WriteAllBytes(Local("order.bin"), a);
                // /compress writes order.bin.sks beside the original, which is then moved onto the
                // server.
                BrireRenRun.Main("/compress", Local("order.bin"));
                File.Delete(Local("order.bin"));
                File.Move(Local("order.bin.sks"), Server("order.bin.sks"));
                name = "order.bin.sks";
                // A compressed file that does not inflate leaves the local copy as it was.
                File.WriteAllBytes(Server("broken.bin.sks"), a);
                File.WriteAllText(Server("broken.bin.sks.lock"), "1");
                File.WriteAllText(Local("broken.bin"), "older copy");
            }
            else
                File.WriteAllBytes(Server(name), a);
            // A file is fetched only when its .lock marker exists; open.txt has none and must stay
            // on the server.
            File.WriteAllText(Server(name + ".lock"), "1");
            File.WriteAllText(Server("open.txt"), "no marker");
            // Server mode selects the download direction.
            BrireRenRun.WriteSettings("webdav", url, local, "<servermode>true</servermode>");

            bool ok;
            // Even the compressed download must arrive as order.bin, inflated on the way.
            string log = BrireRenRun.App(() => !File.Exists(Server(name + ".lock")) && File.Exists(Local("order.bin")), out ok);

            Assert.True(ok, log);
            Assert.Equal(a, File.ReadAllBytes(Local("order.bin")));
            // After a download, both the file and its marker are gone from the server.
            Assert.False(File.Exists(Server(name)));
            Assert.True(File.Exists(Server("open.txt")));
            if (compress)
            {
                Assert.Equal("older copy", File.ReadAllText(Local("broken.bin")));
                Assert.True(File.Exists(Server("broken.bin.sks")));
            }
        }

        [Fact]
        public void ListingLeavesOutFoldersAndOutsideNamesAndPutsInfFilesLast()
        {
            BrireRenRun.WriteSettings("webdav", url, local);
            Settings settings = new Settings();
            Assert.True(settings.Initialize());
            // AbsolutePath gives "/name/", so the hrefs below are server-relative.
            string path = new Uri(url).AbsolutePath;
            XmlDocument dom = new XmlDocument();
            // Six entries: the folder itself, a subfolder, job.inf, a.stl, a name reaching outside
            // the folder, and b.stl given as a full URL.
            dom.LoadXml("<D:multistatus xmlns:D='DAV:'>" +
                Response(path, "httpd/unix-directory", null) +
                Response(path + "sub/", "httpd/unix-directory", null) +
                Response(path + "job.inf", "application/octet-stream", "3") +
                Response(path + "a.stl", "application/octet-stream", "10") +
                Response(path + "..%2Fevil.txt", "application/octet-stream", "4").Replace("%2F", "/") +
                Response(url + "b.stl", "application/octet-stream", "20") +
                "</D:multistatus>");

            MethodInfo extract = typeof(WebdavProtocoll).GetMethod("ExtractFileList", BindingFlags.NonPublic | BindingFlags.Instance);
            ServerFileInfo[] files = (ServerFileInfo[])extract.Invoke(new WebdavProtocoll(settings), new object[] { dom, false });

            // Both folders and the outside name are dropped, the full URL is accepted, and the
            // .inf file comes last.
            Assert.Equal(new[] { "b.stl", "a.stl", "job.inf" }, files.Select(f => f.ServerName).ToArray());
            // The size comes from getcontentlength.
            Assert.Equal(20, files[0].Size);
        }

        [Fact]
        public void FolderCopyAndPropertyRequestsSucceedOnTheServer()
        {
            File.WriteAllText(Server("a.txt"), "a");
            BrireRenRun.WriteSettings("webdav", url, local);
            Settings settings = new Settings();
            Assert.True(settings.Initialize());
            WebdavProtocoll dav = new WebdavProtocoll(settings);

            // LastError serves as the assertion message when a request fails.
            Assert.True(dav.MakeDirectory("made"), dav.LastError);
            Assert.True(Directory.Exists(Server("made")));
            ServerFileInfo[] dirs;
            Assert.True(dav.ListDirectories(out dirs));
            // Only the new folder is listed, not the file a.txt or the listed folder itself.
            Assert.Equal(new[] { "made" }, dirs.Select(d => d.ServerName).ToArray());
            Assert.True(dav.Copy("a.txt", "b.txt"), dav.LastError);
            Assert.Equal("a", File.ReadAllText(Server("b.txt")));
            Assert.True(dav.DoPROPPATCH("a.txt"), dav.LastError);
        }

        /// <summary>
        /// A null length leaves out getcontentlength, as the folder entries above need.
        /// </summary>
        static string Response(string href, string type, string length)
        {
            return "<D:response><D:href>" + href + "</D:href><D:propstat><D:prop><D:getcontenttype>" + type + "</D:getcontenttype>" +
                (length == null ? "" : "<D:getcontentlength>" + length + "</D:getcontentlength>") + "</D:prop></D:propstat></D:response>";
        }
    }
}
