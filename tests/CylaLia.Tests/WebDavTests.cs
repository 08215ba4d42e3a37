using System.Collections.Generic;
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

        [Fact]
        public void FolderListingParsesIntoFilesAndDirectories()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            string request = null;
            var server = new Thread(() =>
            {
                using (var client = listener.AcceptTcpClient())
                {
                    var stream = client.GetStream();
                    var buffer = new byte[4096];
                    int read = stream.Read(buffer, 0, buffer.Length);
                    request = Encoding.ASCII.GetString(buffer, 0, read);
                    byte[] body = Encoding.UTF8.GetBytes(Listing);
                    byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 207 Multi-Status\r\nContent-Type: text/xml\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                    stream.Write(head, 0, head.Length);
                    stream.Write(body, 0, body.Length);
                }
            });
            server.Start();

            var root = WebDavFile.Create("http://127.0.0.1:" + port + "/dav", null, null);
            var files = new List<NetFile>();
            var done = new ManualResetEvent(false);
            NetEnumResult result = null;
            root.Client.BeginEnumFolder("/docs", er =>
            {
                result = er;
                NetFile f;
                while ((f = er.GetNextFile()) != null)
                    files.Add(f);
                done.Set();
            });

            Assert.True(done.WaitOne(10000));
            listener.Stop();
            Assert.StartsWith("PROPFIND /dav/docs/ ", request);
            Assert.Null(result.Exception);
            Assert.Equal(2, files.Count);
            Assert.Equal("report one.txt", files[0].Name);
            Assert.False(files[0].IsDirectory);
            Assert.Equal(1234, files[0].Size);
            Assert.Equal("sub", files[1].Name);
            Assert.True(files[1].IsDirectory);
        }
    }
}
