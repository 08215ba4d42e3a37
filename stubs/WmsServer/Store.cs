// Stand-in for the WMS web API server: its data, read from the JSON files of its Data folder at start and
// kept in memory (postings change stock and documents until the server stops; the files stay as they are).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace WmsServer
{
    /// <summary>A signed-in user's session, keyed by its token.</summary>
    public class Session
    {
        public string Token;
        public string UserName;
        public DateTime LastSeen;
        /// <summary>The screen layout size the client last asked for (api/Initializations).</summary>
        public int Width;
        public int Height;
    }

    public class Store
    {
        public readonly string Folder;
        public readonly JObject Settings;
        public readonly JArray Users;
        public readonly JArray Companies;
        public readonly JObject Printers;
        public readonly JArray Items;
        public readonly JArray Stock;
        public readonly JObject Lists;
        public readonly JArray PurchaseOrders;
        public readonly JArray PickOrders;
        public readonly JArray Scales;
        public readonly JObject Application;
        public readonly Dictionary<string, JObject> Workflows = new Dictionary<string, JObject>(StringComparer.OrdinalIgnoreCase);

        public readonly Dictionary<string, Session> Sessions = new Dictionary<string, Session>();
        /// <summary>Unfinished goods receipts by user: the header at the last item lookup.</summary>
        public readonly Dictionary<string, JObject> ReceiptDrafts = new Dictionary<string, JObject>(StringComparer.OrdinalIgnoreCase);
        /// <summary>Label print jobs sent and not yet reported done.</summary>
        public readonly HashSet<string> LabelJobs = new HashSet<string>();
        public int NextReceiptNumber;

        public Store(string folder)
        {
            Folder = folder;
            Settings = (JObject)Load("settings.json");
            Users = (JArray)Load("users.json");
            Companies = (JArray)Load("companies.json");
            Printers = (JObject)Load("printers.json");
            Items = (JArray)Load("items.json");
            Stock = (JArray)Load("stock.json");
            Lists = (JObject)Load("lists.json");
            PurchaseOrders = (JArray)Load("purchaseorders.json");
            PickOrders = (JArray)Load("pickorders.json");
            Scales = (JArray)Load("weights.json");
            Application = (JObject)Load("application.json");
            foreach (var file in Directory.GetFiles(Path.Combine(folder, "Workflows"), "*.json"))
            {
                var w = JObject.Parse(File.ReadAllText(file));
                Workflows[(string)w["Uid"]] = w;
            }
            NextReceiptNumber = Int("FirstReceiptNumber", 1001);
        }

        JToken Load(string name)
        {
            return JToken.Parse(File.ReadAllText(Path.Combine(Folder, name)));
        }

        public string Str(string key)
        {
            return Bi.Str(Settings[key]);
        }

        public int Int(string key, int fallback)
        {
            var v = Settings[key];
            return v != null && v.Type == JTokenType.Integer ? (int)v : fallback;
        }

        /// <summary>Days from today to a date setting ("yyyy-MM-dd"); negative once it has passed.</summary>
        public int DaysLeft(string key)
        {
            var text = Str(key);
            DateTime date;
            if (!DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                return 0;
            return (int)(date.Date - DateTime.Today).TotalDays;
        }

        /// <summary>The server's own licence: valid up to and including its expiry day.</summary>
        public bool ServerLicenseValid
        {
            get { return DaysLeft("ServerLicenseExpires") >= 0; }
        }

        public JObject User(string name)
        {
            return Users.OfType<JObject>().FirstOrDefault(u => ((string)u["UserName"] ?? "").Equals(name ?? "", StringComparison.OrdinalIgnoreCase));
        }

        public JObject UserByBadge(string badge)
        {
            badge = (badge ?? "").Trim();
            return Users.OfType<JObject>().FirstOrDefault(u => ((string)u["BadgeCode"] ?? "") == badge && badge.Length > 0);
        }

        /// <summary>User names ignore case, passwords do not.</summary>
        public JObject CheckPassword(string user, string password)
        {
            var u = User(user);
            return u != null && (string)u["Password"] == (password ?? "") ? u : null;
        }

        public JObject Company(string databaseName)
        {
            return Companies.OfType<JObject>().FirstOrDefault(c => ((string)c["DatabaseName"]).Equals(databaseName ?? "", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>An item by its code or one of its barcodes.</summary>
        public JObject Item(string code)
        {
            code = (code ?? "").Trim();
            if (code.Length == 0)
                return null;
            return Items.OfType<JObject>().FirstOrDefault(i => ((string)i["ItemCode"]).Equals(code, StringComparison.OrdinalIgnoreCase)
                || (i["Barcodes"] is JArray && ((JArray)i["Barcodes"]).Any(b => (string)b == code)));
        }

        /// <summary>The unit of measure of an item by code, or null.</summary>
        public JObject Uom(JObject item, string uomCode)
        {
            return item["UoMs"].OfType<JObject>().FirstOrDefault(u => ((string)u["UomCode"]).Equals(uomCode ?? "", StringComparison.OrdinalIgnoreCase));
        }

        public IEnumerable<JObject> Bins(string whsCode)
        {
            return ((JArray)Lists["bins"]["Rows"]).OfType<JObject>().Where(b => ((string)b["WhsCode"]).Equals(whsCode ?? "", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The stock row of an item in a bin, created empty when asked to.</summary>
        public JObject StockRow(string itemCode, string whsCode, string binCode, bool create)
        {
            var row = Stock.OfType<JObject>().FirstOrDefault(s => ((string)s["ItemCode"]).Equals(itemCode, StringComparison.OrdinalIgnoreCase)
                && ((string)s["WhsCode"]).Equals(whsCode, StringComparison.OrdinalIgnoreCase)
                && ((string)s["BinCode"]).Equals(binCode, StringComparison.OrdinalIgnoreCase));
            if (row == null && create)
            {
                row = new JObject { ["ItemCode"] = itemCode, ["WhsCode"] = whsCode, ["BinCode"] = binCode, ["Quantity"] = 0.0 };
                Stock.Add(row);
            }
            return row;
        }

        public double StockOf(string itemCode, string whsCode)
        {
            return Stock.OfType<JObject>()
                .Where(s => ((string)s["ItemCode"]).Equals(itemCode, StringComparison.OrdinalIgnoreCase) && ((string)s["WhsCode"]).Equals(whsCode ?? "", StringComparison.OrdinalIgnoreCase))
                .Sum(s => (double)s["Quantity"]);
        }

        public JObject PickOrder(int docEntry)
        {
            return PickOrders.OfType<JObject>().FirstOrDefault(o => (int)o["DocEntry"] == docEntry);
        }
    }
}
