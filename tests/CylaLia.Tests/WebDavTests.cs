/*
 * Tests the WebDAV client against a one-request HTTP server on the loopback address: a folder
 * listing answered with a PROPFIND multistatus body, and a file download into local storage.
 * ServeOnce hands the raw request text to the test, sends one answer and stops listening. Each
 * test starts an asynchronous client call, waits on a ManualResetEvent that the callback sets, and
 * then checks the request line and the result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Renvaren.Net;
using Xunit;

namespace CylaLia.Tests
{
    public class WebDavTests
    {
        /// <summary>
        /// There are three entries: the folder itself, a file with a URL-encoded space and a length
        /// of 1234 bytes, and a subfolder given as an absolute URL. The tests expect the folder's
        /// own entry to be left out, leaving two.
        /// </summary>
        const string Listing =
            "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
            "<D:multistatus xmlns:D=\"DAV:\">" +
            "<D:response><D:href>/dav/docs/</D:href><D:propstat><D:status>HTTP/1.1 200 OK</D:status><D:prop>" +
            "<D:creationdate>2026-01-01T10:00:00Z</D:creationdate><D:getlastmodified>Thu, 01 Jan 2026 10:00:00 GMT</D:getlastmodified><D:executable>false</D:executable></D:prop></D:propstat></D:response>" +
            "<D:response><D:href>/dav/docs/report%20one.txt</D:href><D:propstat><D:status>HTTP/1.1 200 OK</D:status><D:prop>" +
            "<D:creationdate>2026-01-02T10:00:00Z</D:creationdate><D:getlastmodified>Fri, 02 Jan 2026 10:00:00 GMT</D:getlastmodified><D:getcontentlength>1234</D:getcontentlength><D:executable>false</D:executable></D:prop></D:propstat></D:response>" +
            "<D:response><D:href>http://127.0.0.1/dav/docs/sub/</D:href><D:propstat><D:status>HTTP/1.1 200 OK</D:status><D:prop>" +
            "<D:creationdate>2026-01-03T10:00:00Z</D:creationdate><D:getlastmodified>Sat, 03 Jan 2026 10:00:00 GMT</D:getlastmodified><D:executable>false</D:executable></D:prop></D:propstat></D:response>" +
            "</D:multistatus>";

        // Answers one request on 127.0.0.1 with the status and body given; returns the port.
        static int ServeOnce(string status, string body, Action<string> onRequest)
        {
            // Port 0 lets the system choose a free port, which is read back from LocalEndpoint
            // once listening has started.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                using (var client = listener.AcceptTcpClient())
                {
                    var stream = client.GetStream();
                    var buffer = new byte[4096];
                    // Only the bytes of this one read go to onRequest; the tests need no more than
                    // the request line at its start.
                    int read = stream.Read(buffer, 0, buffer.Length);
                    onRequest(Encoding.ASCII.GetString(buffer, 0, read));
                    byte[] data = Encoding.UTF8.GetBytes(body);
                    // Content-Length counts the UTF-8 bytes of the body, not its characters, and
                    // Connection: close tells the client this connection ends after the answer.
                    byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Type: text/xml\r\nContent-Length: " + data.Length + "\r\nConnection: close\r\n\r\n");
                    stream.Write(head, 0, head.Length);
                    stream.Write(data, 0, data.Length);
                }
                // Listening stops after the one exchange, so each ServeOnce call answers exactly
                // one request.
                listener.Stop();
            }).Start();
            // The port is known as soon as listening starts, before the thread accepts, so the
            // client can connect right away.
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        [Fact]
        public void FolderListingParsesIntoFilesAndDirectories()
        {
            // No window loop runs here to take the client's callbacks: they come on a pool thread.
            SynchronizationContext.SetSynchronizationContext(null);
            string request = null;
            // The request text is written on the server thread and read only after done is set,
            // once the answer has gone out.
            int port = ServeOnce("207 Multi-Status", Listing, r => request = r);

            // The base URL ends in /dav; the assertion below shows "/docs" is requested as
            // /dav/docs/, with a trailing slash.
            var root = WebDavFile.Create("http://127.0.0.1:" + port + "/dav", null, null);
            var files = new List<NetFile>();
            var done = new ManualResetEvent(false);
            NetEnumResult result = null;
            root.Client.BeginEnumFolder("/docs", er =>
            {
                result = er;
                NetFile f;
                // GetNextFile returns null after the last entry, which ends the loop.
                while ((f = er.GetNextFile()) != null)
                    files.Add(f);
                done.Set();
            });

            Assert.True(done.WaitOne(10000));
            Assert.StartsWith("PROPFIND /dav/docs/ ", request);
            Assert.Null(result.Exception);
            Assert.Equal(2, files.Count);
            // The href "report%20one.txt" comes out decoded as "report one.txt", and the absolute
            // subfolder href ends in "sub/", giving the name "sub" as a directory.
            Assert.Equal("report one.txt", files[0].Name);
            Assert.False(files[0].IsDirectory);
            Assert.Equal(1234, files[0].Size);
            Assert.Equal("sub", files[1].Name);
            Assert.True(files[1].IsDirectory);
        }

        [Fact]
        public void FileDownloadsIntoLocalStorage()
        {
            // No window loop runs here to take the client's callbacks: they come on a pool thread.
            SynchronizationContext.SetSynchronizationContext(null);
            string request = null;
            int port = ServeOnce("200 OK", "hello from webdav", r => request = r);
            var file = WebDavFile.Create("http://127.0.0.1:" + port + "/dav", null, null).CreateFileOffline("report.txt", false);
            var done = new ManualResetEvent(false);
            NetAsyncResult result = null;
            file.Download("report.txt", ar => { result = ar; done.Set(); });

            Assert.True(done.WaitOne(10000));
            // The GET path is the base path /dav plus the file name given to Download.
            Assert.StartsWith("GET /dav/report.txt ", request);
            // The client's Response text is the failure message if the download did not succeed.
            Assert.True(result.Succeeded, result.Response);
            // LocalFile opens the downloaded copy by the same name, so its content must equal the
            // body the server sent.
            using (var reader = new StreamReader(LocalFile.OpenFile("report.txt", FileMode.Open, FileAccess.Read, FileShare.Read)))
                Assert.Equal("hello from webdav", reader.ReadToEnd());
        }
    }
}
