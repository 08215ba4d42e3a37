using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using CylaLia.Connection.DTO;
using CylaLia.WebAPI.Model.UI.AppDescription;
using Newtonsoft.Json;
using OpenNETCF.IoC;

namespace CylaLia.Connection
{
    /// <summary>
    /// HTTP client of the WMS server. Addresses are relative to the "serverAddress" app.config
    /// setting, read at each request so a changed setting applies at once. While a
    /// ConnectionToken service is registered its token goes in the "token" header. Replies of
    /// any status come back as a ConnectionResult (a lost session is first signed in again);
    /// only a failed connection throws (WebException).
    /// </summary>
    public class ServerConnection
    {
        private const string ServerAddressKey = "serverAddress";

        /// <summary>
        /// Set only when the connection was made for a given server.
        /// </summary>
        private readonly string _serverAddress;

        /// <summary>
        /// HttpWebRequest's own default, 100 seconds, until SetTimeOut.
        /// </summary>
        private int _timeout = 100000;

        public ServerConnection()
        {
        }

        internal ServerConnection(string serverAddress)
        {
            _serverAddress = serverAddress;
        }

        /// <summary>
        /// The server's address as configured, without a closing '/', e.g.
        /// "http://127.0.0.1:8080".
        /// </summary>
        public string ServerAddress
        {
            get
            {
                string address = _serverAddress ?? new PelvoTec.ConfigurationManager().GetAppSetting(ServerAddressKey);
                return address.TrimEnd('/');
            }
        }

        /// <summary>
        /// Timeout of every later request, in seconds; 0 or less keeps the current one.
        /// </summary>
        public void SetTimeOut(int seconds)
        {
            if (seconds > 0)
                _timeout = seconds * 1000;
        }

        public ConnectionResult Get(string url)
        {
            return Send("GET", url, null);
        }

        /// <summary>
        /// GET of url followed by address, e.g. ("", "api/Resources/Images/png/logo"); returns the
        /// reply's body.
        /// </summary>
        public string Get(string url, string address)
        {
            return Send("GET", url + address, null).ResponseContent;
        }

        /// <summary>
        /// GET of url (the action's Url when url is empty) with the action's "uri" parameters in
        /// the query string; returns the reply's body.
        /// </summary>
        public string Get(string url, ActionDescription action)
        {
            return Send("GET", GetActionAddress(url, action), null).ResponseContent;
        }

        /// <summary>
        /// PUT of url (the action's Url when url is empty) with the action's "uri" parameters in
        /// the query string and its "content" parameter as the JSON body.
        /// </summary>
        public ConnectionResult Put(string url, ActionDescription action)
        {
            return Send("PUT", GetActionAddress(url, action), GetContent(action));
        }

        /// <summary>
        /// As Put, with POST.
        /// </summary>
        public ConnectionResult Post(string url, ActionDescription action)
        {
            return Send("POST", GetActionAddress(url, action), GetContent(action));
        }

        /// <summary>
        /// Signs in with user and password, or with a badge when scanCode is not empty. With
        /// confirmation the server only checks the password of a person confirming a question.
        /// A refused request gives an IdentityModel whose ErrorMessage is the reply's text.
        /// </summary>
        public IdentityModel Identify(bool confirmation, string deviceId, string devicePC, string userName, string password, string scanCode)
        {
            string body = JsonConvert.SerializeObject(new
            {
                Confirmation = confirmation,
                DeviceId = deviceId,
                DevicePC = devicePC,
                UserName = userName,
                Password = password,
                ScanCode = scanCode
            });
            var result = Send("POST", "api/Identity/Identify", body);
            if (!IsSuccess(result))
                return new IdentityModel() { ErrorMessage = result.ResponseContent };
            return JsonConvert.DeserializeObject<IdentityModel>(result.ResponseContent);
        }

        /// <summary>
        /// The signed-in user's settings; throws WebException with the reply's text when refused.
        /// </summary>
        public WMSSettings GetWMSSettings()
        {
            var result = Send("GET", "api/Settings/WMSSettings", null);
            EnsureSuccess(result);
            return JsonConvert.DeserializeObject<WMSSettings>(result.ResponseContent);
        }

        /// <summary>
        /// Whether the server serves several companies (so a database is chosen after
        /// credentials). False when the server cannot tell, so the caller's own server check
        /// reports the failure.
        /// </summary>
        public bool GetIsMultiTenant()
        {
            try
            {
                var result = Send("GET", "api/Settings/IsMultiTenant", null);
                EnsureSuccess(result);
                return JsonConvert.DeserializeObject<bool>(result.ResponseContent);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The server's version and company; an empty ServerInfo when the server cannot be
        /// reached or refuses.
        /// </summary>
        public ServerInfo GetServerInfo()
        {
            try
            {
                var result = Send("GET", "api/Settings/ServerInfo", null);
                EnsureSuccess(result);
                return JsonConvert.DeserializeObject<ServerInfo>(result.ResponseContent) ?? new ServerInfo();
            }
            catch (Exception)
            {
                return new ServerInfo();
            }
        }

        /// <summary>
        /// Ends the session on the server, then drops the token so later requests go without it.
        /// </summary>
        public ConnectionResult LogOut()
        {
            var result = Send("GET", "api/Identity/Logout", null);
            RootWorkItem.Services.Remove<ConnectionToken>();
            return result;
        }

        /// <summary>
        /// The session token, null when nobody is signed in.
        /// </summary>
        public string GetToken()
        {
            var token = RootWorkItem.Services.Get<ConnectionToken>();
            return token == null ? null : token.Token;
        }

        /// <summary>
        /// "uri" parameters are added as name=value pairs, e.g. "api/Bins" with Whs=01 gives
        /// "api/Bins?Whs=01", and "api/Bins?x=1" gives "api/Bins?x=1&amp;Whs=01".
        /// </summary>
        private static string GetActionAddress(string url, ActionDescription action)
        {
            var address = new StringBuilder(string.IsNullOrEmpty(url) ? action.Url : url);
            if (action.Parameters != null)
            {
                foreach (var parameter in action.Parameters.Where(p => "uri".Equals(p.Type, StringComparison.OrdinalIgnoreCase)))
                {
                    address.Append(address.ToString().Contains("?") ? "&" : "?");
                    address.Append(Uri.EscapeDataString(parameter.Name ?? ""));
                    address.Append('=');
                    address.Append(Uri.EscapeDataString(parameter.Value ?? ""));
                }
            }
            return address.ToString();
        }

        /// <summary>
        /// Value of the action's "content" parameter, null when it has none.
        /// </summary>
        private static string GetContent(ActionDescription action)
        {
            if (action.Parameters == null)
                return null;
            var content = action.Parameters.FirstOrDefault(p => "content".Equals(p.Type, StringComparison.OrdinalIgnoreCase));
            return content == null ? null : content.Value ?? "";
        }

        private static bool IsSuccess(ConnectionResult result)
        {
            return (int)result.StatusCode >= 200 && (int)result.StatusCode < 300;
        }

        private static void EnsureSuccess(ConnectionResult result)
        {
            if (!IsSuccess(result))
                throw new WebException(string.IsNullOrEmpty(result.ResponseContent) ? result.StatusCode.ToString() : result.ResponseContent);
        }

        /// <summary>
        /// Sends the request. A 401 to a request that carried a session's token means the server
        /// lost the session: the sign-in is asked for again (LoginFormLoadAgainEvent, through the
        /// exception manager), and with a new token the request goes once more.
        /// </summary>
        private ConnectionResult Send(string method, string address, string body)
        {
            string token = GetToken();
            ConnectionResult result = SendOnce(method, address, body);
            if (result.StatusCode != HttpStatusCode.Unauthorized || token == null)
                return result;
            CylaLia.Tools.Desktop.ExceptionManager.ExceptionManager.Manager.CatchException(new Exception("ErrorConnection"), null);
            string newToken = GetToken();
            return newToken == null || newToken == token ? result : SendOnce(method, address, body);
        }

        /// <summary>
        /// Sends one request; body, when not null, goes as JSON. A reply with an error status is
        /// returned like any other.
        /// </summary>
        private ConnectionResult SendOnce(string method, string address, string body)
        {
            var baseUri = new Uri(ConnectionTools.CorrectServerAddress(ServerAddress));
            var request = (HttpWebRequest)WebRequest.Create(new Uri(baseUri, address));
            request.Method = method;
            request.Timeout = _timeout;
            request.ReadWriteTimeout = _timeout;
            string token = GetToken();
            if (token != null)
                request.Headers.Add("token", token);

            if (body != null)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                request.ContentType = "application/json; charset=utf-8";
                request.ContentLength = bytes.Length;
                using (Stream stream = request.GetRequestStream())
                    stream.Write(bytes, 0, bytes.Length);
            }
            else if (method != "GET")
            {
                request.ContentLength = 0;
            }

            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex)
            {
                response = ex.Response as HttpWebResponse;
                if (response == null)
                    throw;
            }

            using (response)
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return new ConnectionResult(response.StatusCode, reader.ReadToEnd(), response.Headers);
            }
        }
    }
}
