/*
 * Exercises ServerConnection against a local HttpListener that answers exactly one request and
 * records its method, path with query, token header, content type and body. Each test builds a
 * OneRequestServer, makes one call, waits in Served for the handler to finish, and then compares
 * what was sent with what came back. The token header comes from a ConnectionToken registered in
 * RootWorkItem.Services, so the test that adds one removes it in a finally block; the other tests
 * expect no token. The last test closes its server before connecting, so its address has nothing
 * listening.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using CylaLia.Connection;
using CylaLia.WebAPI.Model.UI.AppDescription;
using OpenNETCF.IoC;
using Xunit;

namespace CylaLia.Tests
{
    public class ConnectionTests
    {
        /// <summary>
        /// Serves one request on 127.0.0.1 and records it.
        /// </summary>
        class OneRequestServer : IDisposable
        {
            readonly HttpListener _listener = new HttpListener();
            readonly Task _serving;
            /// <summary>
            /// The serving task writes these fields, and the test reads them only after Served has
            /// confirmed that the task finished.
            /// </summary>
            public string Method, PathAndQuery, Token, ContentType, Body;

            public OneRequestServer(int status, string reply, string contentTypeHeader)
            {
                // FreePort picks the port, and the prefix has to end with a slash for HttpListener
                // to accept it.
                Address = "http://127.0.0.1:" + ProgramHost.FreePort() + "/";
                _listener.Prefixes.Add(Address);
                _listener.Start();
                // GetContext is called once, so only the first request is read and answered.
                _serving = Task.Run(() =>
                {
                    var context = _listener.GetContext();
                    Method = context.Request.HttpMethod;
                    PathAndQuery = context.Request.Url.PathAndQuery;
                    Token = context.Request.Headers["token"];
                    ContentType = context.Request.ContentType;
                    using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                        Body = reader.ReadToEnd();
                    context.Response.StatusCode = status;
                    // A null header value leaves WMSContentType out of the response, which lets
                    // the error test check how a missing header is reported.
                    if (contentTypeHeader != null)
                        context.Response.Headers.Add("WMSContentType", contentTypeHeader);
                    byte[] bytes = Encoding.UTF8.GetBytes(reply);
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    // Closing the response completes it and sends it to the client.
                    context.Response.Close();
                });
            }

            public string Address { get; private set; }

            public void Served()
            {
                // Fails the test if the handler has not finished within ten seconds (10000 ms).
                Assert.True(_serving.Wait(10000));
            }

            public void Dispose()
            {
                _listener.Close();
            }
        }

        /// <summary>
        /// Two uri parameters go into the query and one content parameter goes into the body. The
        /// values contain a space and an ampersand so the tests can see them escaped, and the
        /// content parameter's name never appears in the request.
        /// </summary>
        static ActionDescription SaveAction()
        {
            return new ActionDescription()
            {
                Url = "api/Documents/Receipt",
                Parameters = new[]
                {
                    new ActionParameter() { Name = "whs", Type = "uri", Value = "01 Main" },
                    new ActionParameter() { Name = "terefere", Type = "content", Value = "{\"BusinessItems\":[]}" },
                    new ActionParameter() { Name = "ignoreQuestion", Type = "uri", Value = "true&x" }
                }
            };
        }

        [Fact]
        public void ActionParametersGoIntoTheQueryStringAndTheBody()
        {
            using (var server = new OneRequestServer(200, "{}", "Workflow"))
            {
                RootWorkItem.Services.Add<ConnectionToken>(new ConnectionToken("T-1"));
                try
                {
                    // Even with an empty first argument, the request goes to the action's Url
                    // relative to the server address.
                    var result = new ServerConnection(server.Address).Post("", SaveAction());
                    server.Served();

                    Assert.Equal("POST", server.Method);
                    // Worked case: "01 Main" becomes 01%20Main and "true&x" becomes true%26x, so a
                    // value cannot split into a second query parameter. The content parameter is
                    // absent from the query.
                    Assert.Equal("/api/Documents/Receipt?whs=01%20Main&ignoreQuestion=true%26x", server.PathAndQuery);
                    Assert.Equal("{\"BusinessItems\":[]}", server.Body);
                    Assert.StartsWith("application/json", server.ContentType);
                    Assert.Equal("T-1", server.Token);
                    Assert.Equal("Workflow", result.GetHeaderValue("WMSContentType"));
                }
                finally
                {
                    RootWorkItem.Services.Remove<ConnectionToken>();
                }
            }
        }

        [Fact]
        public void AnErrorReplyComesBackWithItsStatusAndText()
        {
            using (var server = new OneRequestServer(500, "WMSServerNoValidLicense", null))
            {
                // No token is registered here, and Put returns the 500 reply as a result instead
                // of throwing.
                var result = new ServerConnection(server.Address).Put("", SaveAction());
                server.Served();

                Assert.Equal("PUT", server.Method);
                // With no ConnectionToken registered, no token header is sent.
                Assert.Null(server.Token);
                Assert.Equal(HttpStatusCode.InternalServerError, result.StatusCode);
                Assert.Equal("WMSServerNoValidLicense", result.ResponseContent);
                // WorkflowManager compares the reply kind without a null check.
                Assert.Equal("", result.GetHeaderValue("WMSContentType"));
            }
        }

        [Fact]
        public void AWorkflowIsLoadedWithGetWhenTheActionHasNoContent()
        {
            using (var server = new OneRequestServer(200, "{\"Uid\":\"receive\"}", null))
            {
                var action = new ActionDescription() { Url = "api/Workflows/Receive", Parameters = new[] { new ActionParameter() { Name = "doc", Type = "uri", Value = "7" } } };
                // Get returns the reply body as a string, not as a result object.
                string body = new ServerConnection(server.Address).Get(action.Url, action);
                server.Served();

                Assert.Equal("GET", server.Method);
                Assert.Equal("/api/Workflows/Receive?doc=7", server.PathAndQuery);
                Assert.Equal("{\"Uid\":\"receive\"}", body);
            }
        }

        [Fact]
        public void SignInSendsTheCredentialsAndReadsTheSession()
        {
            using (var server = new OneRequestServer(200, "{\"Token\":\"T-9\",\"UserNameWMS\":\"anna\",\"UserNameSAP\":\"manager\",\"ErrorMessage\":null}", null))
            {
                // Identify posts the credentials as JSON to api/Identity/Identify, whatever action
                // Url exists, and parses the reply into the returned identity.
                var identity = new ServerConnection(server.Address).Identify(false, "dev1", "term01\\wms", "anna", "secret", "");
                server.Served();

                Assert.Equal("POST", server.Method);
                Assert.Equal("/api/Identity/Identify", server.PathAndQuery);
                var sent = Newtonsoft.Json.Linq.JObject.Parse(server.Body);
                Assert.Equal("anna", (string)sent["UserName"]);
                Assert.Equal("secret", (string)sent["Password"]);
                // The empty last argument arrives as ScanCode, and the leading false arrives as
                // Confirmation.
                Assert.Equal("", (string)sent["ScanCode"]);
                Assert.False((bool)sent["Confirmation"]);
                Assert.Equal("T-9", identity.Token);
                Assert.Equal("manager", identity.UserNameSAP);
            }
        }

        [Fact]
        public void AnUnreachableServerGivesAnEmptyServerInfoAndFailsRequests()
        {
            string address;
            // Disposing the server at once closes its listener, so the saved address points at a
            // port where nothing listens.
            using (var server = new OneRequestServer(200, "", null))
                address = server.Address;

            var connection = new ServerConnection(address);
            // CompanyTools reads an empty version as "Connection server error".
            Assert.True(string.IsNullOrEmpty(connection.GetServerInfo().ServerVersion));
            // These two calls report the failure through their return values, while Put throws.
            Assert.False(connection.GetIsMultiTenant());
            Assert.Throws<WebException>(() => connection.Put("", SaveAction()));
        }
    }
}
