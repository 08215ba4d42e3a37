// Stand-in for the WMS web API server that the handheld client talks to (and, on the same listener, for the
// weight gateway's HTTP API). An HttpListener bound to 127.0.0.1 at a given port; it answers from the JSON
// files of its Data folder and does the server's work on them: sign-in with passwords or badge codes and
// session tokens, the application description and its images, filtered and paged lists, workflows and the
// actions of their steps, file uploads. The addresses and shapes are the ones the client's code reads.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WmsServer
{
    public class Server : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();
        readonly object _lock = new object();
        readonly Store _store;
        readonly Jobs _jobs;
        readonly WeightGateway _weights;
        readonly string _attachments;

        /// <summary>The address the server listens on, e.g. "http://127.0.0.1:5080/".</summary>
        public string Address { get; private set; }

        /// <summary>Where each request is logged (method, address, status); TextWriter.Null keeps quiet.</summary>
        public TextWriter Log = Console.Out;

        public Server(int port, string dataFolder)
        {
            Address = string.Format("http://127.0.0.1:{0}/", port);
            _listener.Prefixes.Add(Address);
            _store = new Store(dataFolder);
            _jobs = new Jobs(_store);
            _weights = new WeightGateway(_store.Scales);
            _attachments = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Attachments");
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Listen) { IsBackground = true, Name = "WmsServer" }.Start();
        }

        public void Stop()
        {
            if (_listener.IsListening)
                _listener.Stop();
            _listener.Close();
        }

        public void Dispose()
        {
            Stop();
        }

        void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    break;
                }
                ThreadPool.QueueUserWorkItem(_ => Serve(context));
            }
        }

        void Serve(HttpListenerContext context)
        {
            Reply reply;
            var request = context.Request;
            // The listener itself refuses a PUT or POST that has neither a length nor chunks (411
            // Length Required): a client must send "Content-Length: 0" with an empty body.
            if ((request.HttpMethod == "PUT" || request.HttpMethod == "POST") && request.ContentLength64 < 0
                && !string.Equals(request.Headers["Transfer-Encoding"], "chunked", StringComparison.OrdinalIgnoreCase))
            {
                Log.WriteLine("{0} {1} -> 411 (no Content-Length)", request.HttpMethod, request.RawUrl);
                return;
            }
            try
            {
                var call = Call.From(request);
                lock (_lock)
                    reply = Dispatch(call);
                Log.WriteLine("{0} {1} -> {2}", context.Request.HttpMethod, context.Request.RawUrl, reply.Status);
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex);
                reply = Reply.Error("Server error: " + ex.Message);
            }
            try
            {
                reply.Send(context.Response);
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.Message);
            }
        }

        Reply Dispatch(Call c)
        {
            var s = c.Segments;
            if (s.Length < 2 || s[0] != "api")
                return Reply.Text(404, "Not found");
            string route = string.Join("/", s);

            // The weight gateway keeps its own connection state and takes no token.
            if (s.Length == 4 && s[1] == "proxyplugin" && s[2] == "weightservice")
                return _weights.Handle(c, s[3]);

            // Public addresses.
            switch (route)
            {
                case "api/identity/identify":
                    return Identify(c);
                case "api/settings/ismultitenant":
                    return Reply.Json(Bi.Bool(_store.Settings["MultiTenant"]));
                case "api/settings/serverinfo":
                    return ServerInfo();
                case "api/companylist":
                    return CompanyList(c);
                case "api/printer/getallprintername":
                    return Reply.Json(_store.Printers);
            }

            // Everything else needs the token of a live session.
            if (!Authorize(c))
                return Reply.Text(401, "Unauthorized");

            if (route == "api/identity/logout")
            {
                _store.Sessions.Remove(c.Session.Token);
                return Reply.Json(true);
            }
            if (route == "api/settings/wmssettings")
                return WmsSettings();
            if (route == "api/initializations")
                return Initializations(c);
            if (s.Length == 5 && route.StartsWith("api/resources/images/png/"))
                return Image(c.Path.Split('/')[4]);
            if (route == "api/items/uoms")
                return Uoms(c);
            if (route == "api/attachments/loafile" && c.Method == "POST")
                return Upload(c);

            // Warehouse work needs the server's licence.
            if (!_store.ServerLicenseValid)
                return c.Method == "GET" ? Reply.Text(200, "WMSServerNoValidLicense") : Reply.Error("WMSServerNoValidLicense");
            if (s.Length == 3 && s[1] == "lists")
                return _jobs.List(c, s[2]);
            if (s.Length == 3 && s[1] == "workflows")
                return _jobs.LoadWorkflow(c, s[2]);
            return _jobs.Action(c, route);
        }

        bool Authorize(Call c)
        {
            Session session;
            if (string.IsNullOrEmpty(c.Token) || !_store.Sessions.TryGetValue(c.Token, out session))
                return false;
            // A session ends after the idle time the settings give.
            if (DateTime.Now - session.LastSeen > TimeSpan.FromMinutes(_store.Int("SessionTimeoutMinutes", 30)))
            {
                _store.Sessions.Remove(c.Token);
                return false;
            }
            session.LastSeen = DateTime.Now;
            c.Session = session;
            return true;
        }

        /// <summary>
        /// Sign-in by user and password, or by badge code (ScanCode). With Confirmation a responsible
        /// person's password is checked and no session is opened.
        /// </summary>
        Reply Identify(Call c)
        {
            JObject body;
            try
            {
                body = JObject.Parse(c.Body);
            }
            catch (Exception)
            {
                return Reply.Text(400, "Identify expects a JSON body");
            }
            string scan = Bi.Str(body["ScanCode"]);
            JObject user;
            string error;
            if (scan.Length > 0)
            {
                user = _store.UserByBadge(scan);
                error = "Unknown badge code";
            }
            else
            {
                user = _store.CheckPassword(Bi.Str(body["UserName"]), Bi.Str(body["Password"]));
                error = "Wrong user name or password";
            }
            var result = new JObject { ["Token"] = null, ["UserNameWMS"] = null, ["UserNameSAP"] = null, ["ErrorMessage"] = null };
            if (user == null)
            {
                result["ErrorMessage"] = error;
                return Reply.Json(result);
            }
            result["UserNameWMS"] = user["UserName"];
            result["UserNameSAP"] = user["UserNameSAP"];
            if (!Bi.Bool(body["Confirmation"]))
            {
                var session = new Session
                {
                    Token = Guid.NewGuid().ToString("N"),
                    UserName = (string)user["UserName"],
                    LastSeen = DateTime.Now,
                    Width = _store.Int("DesignWidth", 240),
                    Height = _store.Int("DesignHeight", 323),
                };
                _store.Sessions[session.Token] = session;
                result["Token"] = session.Token;
            }
            return Reply.Json(result);
        }

        Reply ServerInfo()
        {
            var company = _store.Company(_store.Str("DefaultCompanyDB"));
            return Reply.Json(new JObject
            {
                ["ServerVersion"] = _store.Str("ServerVersion"),
                ["CompanyName"] = company == null ? "" : company["CompanyName"],
                ["CompanyDB"] = company == null ? "" : company["DatabaseName"],
                ["ServerName"] = _store.Str("ServerName"),
            });
        }

        /// <summary>The licence day counts are counted from the expiry dates in the settings.</summary>
        Reply WmsSettings()
        {
            return Reply.Json(new JObject
            {
                ["TrialTerminalLicense"] = Bi.Bool(_store.Settings["TrialTerminalLicense"]),
                ["DayLeftTerminalLicense"] = _store.DaysLeft("TerminalLicenseExpires"),
                ["DayLeftPluginLicencse"] = _store.DaysLeft("ServerLicenseExpires"),
                ["ChoosePrinterEachTimeNewUserLogin"] = Bi.Bool(_store.Settings["ChoosePrinterEachTimeNewUserLogin"]),
            });
        }

        /// <summary>
        /// Companies a user may sign in to. With credentials (always on a multi-tenant server) they must be
        /// a user's, and the list holds that user's companies; without them, every company.
        /// </summary>
        Reply CompanyList(Call c)
        {
            string user = c.Q("userNameWMS") ?? "";
            string password = c.Q("passwordWMS") ?? "";
            IEnumerable<JObject> companies = _store.Companies.OfType<JObject>();
            if (user.Length > 0 || Bi.Bool(_store.Settings["MultiTenant"]))
            {
                var u = _store.CheckPassword(user, password);
                if (u == null)
                    return Reply.Text(401, "Unauthorized");
                var allowed = u["Companies"] as JArray;
                if (allowed != null)
                    companies = companies.Where(co => allowed.Any(a => ((string)a).Equals((string)co["DatabaseName"], StringComparison.OrdinalIgnoreCase)));
            }
            return Lists.Reply(c, companies, _store.Int("PageSize", 20));
        }

        /// <summary>
        /// The application description for the asked screen size: the layout is drawn for the design size
        /// in the settings and scaled to the asked one; the session keeps the size for its workflows.
        /// </summary>
        Reply Initializations(Call c)
        {
            c.Session.Width = Math.Max(1, c.Int("width", _store.Int("DesignWidth", 240)));
            c.Session.Height = Math.Max(1, c.Int("height", _store.Int("DesignHeight", 323)));
            var app = (JObject)_store.Application.DeepClone();
            _jobs.Scale(app, c.Session);
            return Reply.Json(new JArray(app));
        }

        /// <summary>
        /// An image of the description as a JSON string of base64 PNG: the file Data/Images/NAME.png when
        /// there is one, else a placeholder drawn here (grey for the "_grey" pressed variants).
        /// </summary>
        Reply Image(string name)
        {
            var titles = _store.Application["Initialization"]["Images"].Select(i => Path.GetFileNameWithoutExtension((string)i["Title"]));
            string file = Path.Combine(_store.Folder, "Images", name + ".png");
            byte[] png;
            if (File.Exists(file))
                png = File.ReadAllBytes(file);
            else if (titles.Contains(name, StringComparer.OrdinalIgnoreCase))
                png = Placeholder(name);
            else
                return Reply.Text(404, "No image " + name);
            return Reply.Json(Convert.ToBase64String(png));
        }

        static byte[] Placeholder(string name)
        {
            bool pressed = name.EndsWith("_grey", StringComparison.OrdinalIgnoreCase);
            string label = pressed ? name.Substring(0, name.Length - 5) : name;
            int hash = label.Aggregate(17, (h, ch) => h * 31 + char.ToLowerInvariant(ch)) & 0xFFFFFF;
            var fill = pressed ? Color.FromArgb(150, 150, 150) : Color.FromArgb(60 + (hash & 0x7F), 60 + ((hash >> 8) & 0x7F), 60 + ((hash >> 16) & 0x7F));
            using (var bmp = new Bitmap(64, 64))
            {
                using (var g = Graphics.FromImage(bmp))
                {
                    g.Clear(Color.White);
                    using (var brush = new SolidBrush(fill))
                        g.FillRectangle(brush, 4, 4, 56, 56);
                    using (var pen = new Pen(Color.Black, 2))
                        g.DrawRectangle(pen, 4, 4, 56, 56);
                    try
                    {
                        using (var font = new Font(FontFamily.GenericSansSerif, 11, FontStyle.Bold))
                        using (var format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
                            g.DrawString(label.Length > 4 ? label.Substring(0, 4) : label, font, Brushes.White, new RectangleF(4, 4, 56, 56), format);
                    }
                    catch (Exception)
                    {
                        // Without fonts the placeholder stays a plain tile.
                    }
                }
                using (var ms = new MemoryStream())
                {
                    bmp.Save(ms, ImageFormat.Png);
                    return ms.ToArray();
                }
            }
        }

        /// <summary>
        /// Units of measure of an item as list rows {UomEntry, UomCode, UomName, BaseQty}, followed by the
        /// item's default units under negative entries: -1 sales, -2 purchasing, -3 inventory.
        /// </summary>
        Reply Uoms(Call c)
        {
            var item = _store.Item(c.Q("itemCode"));
            if (item == null)
                return Reply.Text(404, "Item not found");
            var rows = item["UoMs"].OfType<JObject>().Select(u => (JObject)u.DeepClone()).ToList();
            var defaults = new[] { new { Entry = -1, Key = "SalesUoM" }, new { Entry = -2, Key = "PurchaseUoM" }, new { Entry = -3, Key = "InventoryUoM" } };
            foreach (var d in defaults)
            {
                var uom = _store.Uom(item, (string)item[d.Key]);
                if (uom == null)
                    continue;
                var row = (JObject)uom.DeepClone();
                row["UomEntry"] = d.Entry;
                rows.Add(row);
            }
            return Lists.Reply(c, rows, 100);
        }

        /// <summary>A multipart upload: the "file" part is stored in the Attachments folder beside the
        /// server, and the reply is the stored file's name.</summary>
        Reply Upload(Call c)
        {
            var m = System.Text.RegularExpressions.Regex.Match(c.ContentType, "boundary=\"?([^\";]+)\"?");
            if (!m.Success)
                return Reply.Text(400, "Expected multipart/form-data");
            // Latin-1 maps every byte to one character, so the file's bytes survive the text search.
            var latin1 = Encoding.GetEncoding(28591);
            string body = latin1.GetString(c.BodyBytes);
            string delimiter = "--" + m.Groups[1].Value;
            foreach (var part in body.Split(new[] { delimiter }, StringSplitOptions.None))
            {
                int split = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                if (split < 0)
                    continue;
                string headers = part.Substring(0, split);
                var fileName = System.Text.RegularExpressions.Regex.Match(headers, "name=\"file\"; filename=\"([^\"]*)\"");
                if (!fileName.Success)
                    continue;
                string content = part.Substring(split + 4);
                if (content.EndsWith("\r\n"))
                    content = content.Substring(0, content.Length - 2);
                string original = fileName.Groups[1].Value.Replace('\\', '/');
                original = original.Substring(original.LastIndexOf('/') + 1);
                if (original.Length == 0)
                    original = "upload.bin";
                string stored = DateTime.Now.ToString("yyyyMMddHHmmssfff") + "_" + original;
                Directory.CreateDirectory(_attachments);
                File.WriteAllBytes(Path.Combine(_attachments, stored), latin1.GetBytes(content));
                return Reply.Text(200, stored);
            }
            return Reply.Text(400, "No file part");
        }
    }
}
