// Stand-in for the WMS web API server: the warehouse work behind the workflows of its Data folder - lists,
// workflow loading, item lookup by scanned code, goods receipt posting and picking - answered with each reply
// kind the client handles (business item, nested workflow, question, options, action response, show message
// and continue, 201 with a message, 204, 500 with an error text).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WmsServer
{
    public class Jobs
    {
        readonly Store _store;

        public Jobs(Store store)
        {
            _store = store;
        }

        static string N(double value)
        {
            return Bi.Round(value).ToString("0.###", CultureInfo.InvariantCulture);
        }

        #region lists

        /// <summary>
        /// Lists for the remote lists and combos: the ones of lists.json and those computed from the
        /// warehouse data (items, uoms, stock, pickorders). GET, or PUT with business items as content.
        /// </summary>
        public Reply List(Call c, string name)
        {
            IEnumerable<JObject> rows;
            IEnumerable<string> keys;
            switch (name)
            {
                case "items":
                    rows = _store.Items.OfType<JObject>().Select(i => new JObject
                    {
                        ["ItemCode"] = i["ItemCode"],
                        ["ItemName"] = i["ItemName"],
                        ["Barcode"] = i["Barcodes"].FirstOrDefault() ?? "",
                        ["InventoryUoM"] = i["InventoryUoM"],
                    });
                    keys = new string[0];
                    break;
                case "uoms":
                    rows = _store.Items.OfType<JObject>().SelectMany(i => i["UoMs"].OfType<JObject>().Select(u => new JObject
                    {
                        ["ItemCode"] = i["ItemCode"],
                        ["UomCode"] = u["UomCode"],
                        ["UomName"] = u["UomName"],
                        ["BaseQty"] = u["BaseQty"],
                    }));
                    keys = new[] { "ItemCode" };
                    break;
                case "stock":
                    rows = _store.Stock.OfType<JObject>().Where(s => (double)s["Quantity"] > 0).Select(s => new JObject
                    {
                        ["ItemCode"] = s["ItemCode"],
                        ["ItemName"] = _store.Item((string)s["ItemCode"])?["ItemName"] ?? "",
                        ["WhsCode"] = s["WhsCode"],
                        ["BinCode"] = s["BinCode"],
                        ["Quantity"] = s["Quantity"],
                    });
                    keys = new[] { "ItemCode", "WhsCode" };
                    break;
                case "pickorders":
                    rows = _store.PickOrders.OfType<JObject>().Where(o => !Bi.Bool(o["Closed"])).Select(o => new JObject
                    {
                        ["DocEntry"] = o["DocEntry"],
                        ["DocNum"] = Bi.Str(o["DocNum"]),
                        ["CardName"] = o["CardName"],
                        ["DocDate"] = o["DocDate"],
                        ["WhsCode"] = o["WhsCode"],
                        ["OpenLines"] = o["Lines"].Count(l => Open((JObject)l) > 0),
                    });
                    keys = new[] { "WhsCode" };
                    break;
                default:
                    var list = _store.Lists[name] as JObject;
                    if (list == null)
                        return Reply.Text(404, "No list " + name);
                    rows = list["Rows"].OfType<JObject>();
                    keys = list["KeyFields"] == null ? new string[0] : list["KeyFields"].Select(k => (string)k);
                    break;
            }
            return Lists.Reply(c, rows, _store.Int("PageSize", 20), c.Method == "GET" ? null : keys);
        }

        #endregion

        #region workflows

        /// <summary>
        /// Scales a layout drawn for the design size of the settings to the session's screen size: item
        /// places and sizes, list row heights and the "x,y,w,h" bounds of columns and tool tips.
        /// </summary>
        public void Scale(JToken token, Session session)
        {
            double fx = (double)session.Width / _store.Int("DesignWidth", 240);
            double fy = (double)session.Height / _store.Int("DesignHeight", 323);
            if (Math.Abs(fx - 1) > 1e-9 || Math.Abs(fy - 1) > 1e-9)
                Scale(token, fx, fy);
        }

        static void Scale(JToken token, double fx, double fy)
        {
            var obj = token as JObject;
            if (obj != null)
            {
                foreach (var p in obj.Properties().ToList())
                {
                    bool number = p.Value.Type == JTokenType.Integer || p.Value.Type == JTokenType.Float;
                    if (number && (p.Name == "Left" || p.Name == "Width"))
                        p.Value = (int)Math.Round((double)p.Value * fx);
                    else if (number && (p.Name == "Top" || p.Name == "Height" || p.Name == "RowHeight"))
                        p.Value = (int)Math.Round((double)p.Value * fy);
                    else if (p.Name == "Bounds" && p.Value.Type == JTokenType.String)
                        p.Value = ScaleBounds((string)p.Value, fx, fy);
                    else if (p.Value.HasValues)
                        Scale(p.Value, fx, fy);
                }
            }
            else if (token is JArray)
            {
                foreach (var t in token)
                    Scale(t, fx, fy);
            }
        }

        static string ScaleBounds(string bounds, double fx, double fy)
        {
            var v = bounds.Split(',').Select(x => int.Parse(x.Trim(), CultureInfo.InvariantCulture)).ToArray();
            if (v.Length != 4)
                return bounds;
            // Sizes of zero or less mean "to the edge" and stay as they are.
            return string.Join(",", (int)Math.Round(v[0] * fx), (int)Math.Round(v[1] * fy),
                v[2] > 0 ? (int)Math.Round(v[2] * fx) : v[2], v[3] > 0 ? (int)Math.Round(v[3] * fy) : v[3]);
        }

        /// <summary>
        /// A workflow from its template: the template's Object gives the bound business item's header and
        /// children; values given here replace header values of the same name; the item gets a new Guid.
        /// </summary>
        JObject Workflow(string uid, Session session, JObject values, JArray childs)
        {
            var w = (JObject)_store.Workflows[uid].DeepClone();
            var template = (JObject)w["Object"];
            w.Remove("Object");
            w.Remove("Nested");
            var header = (JObject)template["Header"];
            if (values != null)
                foreach (var p in values.Properties())
                {
                    var own = header.Properties().FirstOrDefault(h => h.Name.Equals(p.Name, StringComparison.OrdinalIgnoreCase));
                    if (own != null)
                        own.Value = p.Value.DeepClone();
                }
            header["Guid"] = Guid.NewGuid().ToString();
            if (childs == null)
            {
                childs = new JArray();
                var templateChilds = template["Childs"] as JObject;
                if (templateChilds != null)
                    foreach (var ch in templateChilds.Properties())
                        childs.Add(Bi.Child(ch.Name, ch.Value.OfType<JObject>()));
            }
            w["DataBinding"] = new JObject { ["Object"] = Bi.Item(uid, header, childs) };
            Scale(w, session);
            return w;
        }

        /// <summary>
        /// api/Workflows/{uid}: GET loads the workflow; PUT takes business items as content whose header
        /// values seed the new one. A user's unfinished goods receipt is offered back by a question first.
        /// </summary>
        public Reply LoadWorkflow(Call c, string uid)
        {
            JObject template;
            if (!_store.Workflows.TryGetValue(uid, out template) || Bi.Bool(template["Nested"]))
                return Reply.Text(404, "No workflow " + uid);
            uid = (string)template["Uid"];
            if (c.Method == "GET")
                return Reply.Kind("Workflow", Workflow(uid, c.Session, null, null));

            var values = new JObject();
            foreach (var item in Bi.Content(c.Body))
                values.Merge(Bi.Flat(item["Header"]));
            JObject draft;
            if (uid == "receipt" && _store.ReceiptDrafts.TryGetValue(c.Session.UserName, out draft))
            {
                if (!c.Flag("ignoreQuestion"))
                    return Reply.Kind("Question", new JObject
                    {
                        ["Message"] = string.Format("You have an unfinished receipt of item {0}. Continue it?", Bi.Str(draft["ItemCode"])),
                        ["ApproveText"] = "Continue",
                        ["DenialText"] = "Cancel",
                        ["ResponsiblePerson"] = "",
                    });
                values.Merge(draft);
            }
            return Reply.Kind("Workflow", Workflow(uid, c.Session, values, null));
        }

        #endregion

        #region step actions

        public Reply Action(Call c, string route)
        {
            var content = Bi.Content(c.Body);
            var bi = content.FirstOrDefault();
            switch (route)
            {
                case "api/items/lookup":
                    return bi == null ? BadContent() : Lookup(c, bi);
                case "api/receipt/post":
                    return bi == null ? BadContent() : PostReceipt(c, bi);
                case "api/picking/open":
                    return OpenPickList(c);
            }
            if (!route.StartsWith("api/picking/"))
                return Reply.Text(404, "Not found");
            if (bi == null)
                return BadContent();
            var order = _store.PickOrder((int)Bi.Num(Bi.Get(bi, "DocEntry")));
            if (order == null || Bi.Bool(order["Closed"]))
                return Reply.Error(string.Format("Pick list {0} is not open", Bi.GetString(bi, "DocNum")));
            switch (route)
            {
                case "api/picking/reload":
                    return Reply.Json(OrderItem(order, bi, SelectedLine(order, bi), Bi.Get(bi, "PickQty")));
                case "api/picking/selectline":
                    return SelectLine(c, order, bi);
                case "api/picking/confirm":
                    return ConfirmPick(c, order, bi);
                case "api/picking/short":
                    return ShortPick(c, order, bi);
                case "api/picking/printlabel":
                    return PrintLabel(c, order, bi);
                case "api/picking/close":
                    return ClosePickList(order);
            }
            return Reply.Text(404, "Not found");
        }

        static Reply BadContent()
        {
            return Reply.Text(400, "The action's content must be the workflow's business item");
        }

        /// <summary>
        /// Looks up a scanned or typed code (the "code" parameter, else the header's ScanCode) among item
        /// codes and barcodes and fills the item's fields the business item has.
        /// </summary>
        Reply Lookup(Call c, JObject bi)
        {
            string code = c.Q("code");
            if (string.IsNullOrEmpty(code))
                code = Bi.GetString(bi, "ScanCode");
            code = (code ?? "").Trim();
            if (code.Length == 0)
                return Reply.Error("Scan or type an item code");
            var item = _store.Item(code);
            if (item == null)
                return Reply.Error(string.Format("Item '{0}' not found", code));

            bool receipt = Bi.Str(bi["WorkflowID"]).Equals("receipt", StringComparison.OrdinalIgnoreCase);
            string whs = Bi.GetString(bi, "WhsCode");
            string itemCode = (string)item["ItemCode"];
            Bi.SetIfPresent(bi, "ScanCode", code);
            Bi.SetIfPresent(bi, "ItemCode", itemCode);
            Bi.SetIfPresent(bi, "ItemName", item["ItemName"]);
            Bi.SetIfPresent(bi, "Barcode", item["Barcodes"].Any(b => (string)b == code) ? code : Bi.Str(item["Barcodes"].FirstOrDefault()));
            Bi.SetIfPresent(bi, "UomCode", item[receipt ? "PurchaseUoM" : "InventoryUoM"]);
            Bi.SetIfPresent(bi, "InventoryUoM", item["InventoryUoM"]);
            Bi.SetIfPresent(bi, "StockQty", Bi.Round(_store.StockOf(itemCode, whs)));
            Bi.SetIfPresent(bi, "OpenQty", Bi.Round(OpenOnPurchaseOrders(itemCode, whs)));
            if (receipt)
                _store.ReceiptDrafts[c.Session.UserName] = Bi.Flat(bi["Header"]);
            return Reply.Json(bi);
        }

        double OpenOnPurchaseOrders(string itemCode, string whs)
        {
            return PurchaseLines(itemCode, whs).Sum(l => (double)l["OpenQty"]);
        }

        IEnumerable<JObject> PurchaseLines(string itemCode, string whs)
        {
            return _store.PurchaseOrders.OfType<JObject>()
                .Where(o => ((string)o["WhsCode"]).Equals(whs ?? "", StringComparison.OrdinalIgnoreCase))
                .OrderBy(o => (int)o["DocEntry"])
                .SelectMany(o => o["Lines"].OfType<JObject>())
                .Where(l => ((string)l["ItemCode"]).Equals(itemCode, StringComparison.OrdinalIgnoreCase) && (double)l["OpenQty"] > 0);
        }

        /// <summary>
        /// Posts a goods receipt: checks the item, quantity, unit, bin, expiry date and quality check;
        /// a quantity above what purchase orders still expect needs the approver's yes (question, then
        /// the resend with ignoreQuestion=true). Stock goes up, the orders' open quantities down.
        /// </summary>
        Reply PostReceipt(Call c, JObject bi)
        {
            var item = _store.Item(Bi.GetString(bi, "ItemCode"));
            if (item == null)
                return Reply.Error("Scan an item first");
            string itemCode = (string)item["ItemCode"];
            double qty = Bi.Num(Bi.Get(bi, "Quantity"));
            if (qty <= 0)
                return Reply.Error("Quantity must be greater than zero");
            string uomCode = Bi.GetString(bi, "UomCode");
            var uom = _store.Uom(item, uomCode.Length == 0 ? (string)item["InventoryUoM"] : uomCode);
            if (uom == null)
                return Reply.Error(string.Format("Item {0} has no unit {1}", itemCode, uomCode));
            string whs = Bi.GetString(bi, "WhsCode");
            string bin = Bi.GetString(bi, "BinCode");
            if (bin.Length == 0)
                return Reply.Error("Choose a bin location");
            if (!_store.Bins(whs).Any(b => ((string)b["BinCode"]).Equals(bin, StringComparison.OrdinalIgnoreCase)))
                return Reply.Error(string.Format("Bin {0} is not in warehouse {1}", bin, whs));
            if (Bi.Bool(item["ManageExpiry"]) && Bi.GetString(bi, "ExpiryDate").Length == 0)
                return Reply.Error(string.Format("Item {0} needs an expiry date", itemCode));
            if (Bi.Bool(item["QualityCheck"]) && !Bi.Bool(Bi.Get(bi, "QualityOk")))
                return Reply.Error(string.Format("Item {0} must pass the quality check before it is received", itemCode));

            double baseQty = qty * (double)uom["BaseQty"];
            string inv = (string)item["InventoryUoM"];
            double open = OpenOnPurchaseOrders(itemCode, whs);
            if (baseQty > open + 1e-9 && !c.Flag("ignoreQuestion"))
                return Reply.Kind("Question", new JObject
                {
                    ["Message"] = string.Format("Receiving {0} {1} exceeds the {2} {1} open on purchase orders. Accept the over-receipt?", N(baseQty), inv, N(open)),
                    ["ApproveText"] = "Accept",
                    ["DenialText"] = "Cancel",
                    ["ResponsiblePerson"] = _store.Str("OverReceiptApprover"),
                });

            var row = _store.StockRow(itemCode, whs, bin, true);
            row["Quantity"] = Bi.Round((double)row["Quantity"] + baseQty);
            double rest = baseQty;
            foreach (var line in PurchaseLines(itemCode, whs).ToList())
            {
                double take = Math.Min(rest, (double)line["OpenQty"]);
                line["OpenQty"] = Bi.Round((double)line["OpenQty"] - take);
                rest -= take;
                if (rest <= 0)
                    break;
            }
            int number = _store.NextReceiptNumber++;
            _store.ReceiptDrafts.Remove(c.Session.UserName);
            return Reply.Text(201, string.Format("Receipt {0} posted: {1} {2} ({3} {4}) of {5} into {6}", number, N(qty), uom["UomCode"], N(baseQty), inv, itemCode, bin));
        }

        static double Open(JObject line)
        {
            return Bi.Round((double)line["Quantity"] - (double)line["PickedQty"] - Bi.Num(line["ShortQty"]));
        }

        JObject LineByNum(JObject order, int lineNum)
        {
            return order["Lines"].OfType<JObject>().FirstOrDefault(l => (int)l["LineNum"] == lineNum);
        }

        JObject SelectedLine(JObject order, JObject bi)
        {
            var line = LineByNum(order, (int)Bi.Num(Bi.Get(bi, "LineNum")));
            return line != null && Open(line) > 0 ? line : null;
        }

        /// <summary>The bins of the order's warehouse holding the item, fullest first.</summary>
        List<JObject> StockBins(JObject order, string itemCode)
        {
            return _store.Stock.OfType<JObject>()
                .Where(s => ((string)s["ItemCode"]).Equals(itemCode, StringComparison.OrdinalIgnoreCase)
                    && ((string)s["WhsCode"]).Equals((string)order["WhsCode"], StringComparison.OrdinalIgnoreCase)
                    && (double)s["Quantity"] > 0)
                .OrderByDescending(s => (double)s["Quantity"])
                .ToList();
        }

        /// <summary>
        /// The pick list's business item as the server holds it: the order's header, the selected line's
        /// fields (or none), the lines as the "Lines" child. Values the client's item holds under the
        /// template's other header names are kept.
        /// </summary>
        JObject OrderItem(JObject order, JObject clientItem, JObject line, JToken pickQty)
        {
            var header = (JObject)_store.Workflows["pickorder"]["Object"]["Header"].DeepClone();
            if (clientItem != null)
                foreach (var p in header.Properties())
                    if (Bi.Has(clientItem, p.Name))
                        p.Value = Bi.Get(clientItem, p.Name).DeepClone();
            var lines = order["Lines"].OfType<JObject>().ToList();
            header["DocEntry"] = order["DocEntry"];
            header["DocNum"] = Bi.Str(order["DocNum"]);
            header["CardName"] = order["CardName"];
            header["WhsCode"] = order["WhsCode"];
            header["Progress"] = string.Format("{0} of {1} lines done", lines.Count(l => Open(l) <= 0), lines.Count);
            if (line != null)
            {
                var item = _store.Item((string)line["ItemCode"]);
                var bins = StockBins(order, (string)line["ItemCode"]);
                header["LineNum"] = line["LineNum"];
                header["ItemCode"] = line["ItemCode"];
                header["ItemName"] = item["ItemName"];
                header["UomCode"] = line["UomCode"];
                header["OpenQty"] = Open(line);
                header["PickQty"] = pickQty != null && Bi.Num(pickQty) > 0 ? Bi.Num(pickQty) : Open(line);
                header["BinCode"] = bins.Count > 0 ? (string)bins[0]["BinCode"] : "";
                header["LineSelected"] = true;
            }
            else
            {
                header["LineNum"] = -1;
                header["ItemCode"] = "";
                header["ItemName"] = "";
                header["UomCode"] = "";
                header["OpenQty"] = 0.0;
                header["PickQty"] = 0.0;
                header["BinCode"] = "";
                header["LineSelected"] = false;
            }
            var rows = lines.Select(l => new JObject
            {
                ["LineNum"] = l["LineNum"],
                ["ItemCode"] = l["ItemCode"],
                ["ItemName"] = _store.Item((string)l["ItemCode"])["ItemName"],
                ["Quantity"] = l["Quantity"],
                ["PickedQty"] = l["PickedQty"],
                ["OpenQty"] = Open(l),
                ["UomCode"] = l["UomCode"],
                ["CTListTemplate"] = Open(l) <= 0 ? "completed" : "standard",
            });
            return Bi.Item("pickorder", header, new JArray(Bi.Child("Lines", rows)));
        }

        /// <summary>
        /// Opens a pick list as a nested workflow (reply kind Workflow): the docEntry's, or the one whose
        /// number was scanned (ScanCode, from the description's scanner action).
        /// </summary>
        Reply OpenPickList(Call c)
        {
            int docEntry = c.Int("docEntry", -1);
            string number = c.Q("ScanCode")?.Trim();
            var order = number == null ? _store.PickOrder(docEntry) : _store.PickOrders.OfType<JObject>().FirstOrDefault(o => Bi.Str(o["DocNum"]) == number);
            if (order == null || Bi.Bool(order["Closed"]))
                return Reply.Error(string.Format("Pick list {0} is not open", number ?? docEntry.ToString()));
            var bi = OrderItem(order, null, null, null);
            var w = Workflow("pickorder", c.Session, Bi.Flat(bi["Header"]), (JArray)bi["Childs"]);
            // The client keys a workflow's screens by its Uid: each opening gets one of its own, so a list
            // opened on another list's screen (its number scanned there) has screens of its own.
            w["Uid"] = "pickorder" + Guid.NewGuid().ToString("N");
            return Reply.Kind("Workflow", w);
        }

        /// <summary>A row of the lines list was tapped: that line becomes the one to pick.</summary>
        Reply SelectLine(Call c, JObject order, JObject bi)
        {
            int row = c.Int("row", -1);
            var lines = order["Lines"].OfType<JObject>().ToList();
            if (row < 0 || row >= lines.Count)
                return Reply.Error(string.Format("Pick list {0} has no row {1}", order["DocNum"], row));
            var line = lines[row];
            if (Open(line) <= 0)
                return Reply.Error(string.Format("Line {0} ({1}) is already done", line["LineNum"], line["ItemCode"]));
            return Reply.Json(OrderItem(order, bi, line, null));
        }

        /// <summary>
        /// Confirms the picked quantity of the selected line. With stock in several bins the user chooses
        /// the bin (reply kind Options, resent with fromBin); the bin's stock and the line's open quantity go
        /// down. Errors are 500 with their text.
        /// </summary>
        Reply ConfirmPick(Call c, JObject order, JObject bi)
        {
            var line = SelectedLine(order, bi);
            if (line == null)
                return Reply.Error("Select a line to pick first");
            string itemCode = (string)line["ItemCode"];
            var item = _store.Item(itemCode);
            var uom = _store.Uom(item, (string)line["UomCode"]);
            string inv = (string)item["InventoryUoM"];
            double qty = Bi.Num(Bi.Get(bi, "PickQty"));
            if (qty <= 0)
                return Reply.Error("Quantity must be greater than zero");
            if (qty > Open(line) + 1e-9)
                return Reply.Error(string.Format("Quantity {0} exceeds the open quantity {1} {2}", N(qty), N(Open(line)), line["UomCode"]));
            double baseQty = qty * (double)uom["BaseQty"];

            string fromBin = c.Q("fromBin");
            if (string.IsNullOrEmpty(fromBin))
            {
                var bins = StockBins(order, itemCode);
                if (bins.Count == 0)
                    return Reply.Error(string.Format("No stock of {0} in warehouse {1}", itemCode, order["WhsCode"]));
                if (bins.Count > 1)
                    return Reply.Kind("Options", new JObject
                    {
                        ["Title"] = string.Format("Pick {0} {1} of {2} from", N(qty), line["UomCode"], itemCode),
                        ["KeyName"] = "fromBin",
                        ["Options"] = new JArray(bins.Select(b => new JObject { ["Key"] = b["BinCode"], ["Value"] = string.Format("{0} ({1} {2})", b["BinCode"], N((double)b["Quantity"]), inv) })),
                    });
                fromBin = (string)bins[0]["BinCode"];
            }
            var stock = _store.StockRow(itemCode, (string)order["WhsCode"], fromBin, false);
            double inBin = stock == null ? 0 : (double)stock["Quantity"];
            if (inBin + 1e-9 < baseQty)
                return Reply.Error(string.Format("Bin {0} holds only {1} {2} of {3}", fromBin, N(inBin), inv, itemCode));
            stock["Quantity"] = Bi.Round(inBin - baseQty);
            line["PickedQty"] = Bi.Round((double)line["PickedQty"] + qty);
            return Reply.Json(OrderItem(order, bi, null, null));
        }

        /// <summary>
        /// Closes the selected line short. Without a reason the server asks for one: an action response
        /// whose content is a business item of the fields to fill (Reason, Comment), resent as uri
        /// parameters. With a known reason the line closes and the reply reports it and asks for a refresh.
        /// </summary>
        Reply ShortPick(Call c, JObject order, JObject bi)
        {
            var line = SelectedLine(order, bi);
            if (line == null)
                return Reply.Error("Select a line to pick first");
            var reasons = _store.Lists["reasons"]["Rows"].OfType<JObject>().ToList();
            string reason = c.Q("Reason");
            if (reason == null)
            {
                var input = Bi.Item("", new JObject { ["Reason"] = "", ["Comment"] = "" });
                ((JObject)input["Header"][0])["Required"] = true;
                return Reply.Kind("ActionResponse", new JObject
                {
                    ["Status"] = 1,
                    ["ShowMessage"] = false,
                    ["Message"] = "",
                    ["RefreshUI"] = false,
                    ["ContentType"] = 2,
                    // The content travels as JSON text; the client reads it back with Content.ToString().
                    ["Content"] = input.ToString(Formatting.None),
                });
            }
            var known = reasons.FirstOrDefault(r => ((string)r["Code"]).Equals(reason.Trim(), StringComparison.OrdinalIgnoreCase)
                || ((string)r["Name"]).Equals(reason.Trim(), StringComparison.OrdinalIgnoreCase));
            if (known == null)
                return Reply.Error(string.Format("Unknown reason '{0}'. Reasons: {1}", reason,
                    string.Join(", ", reasons.Select(r => string.Format("{0} ({1})", r["Code"], r["Name"])))));
            double open = Open(line);
            line["ShortQty"] = Bi.Round(Bi.Num(line["ShortQty"]) + open);
            line["ShortReason"] = known["Code"];
            line["Comment"] = c.Q("Comment") ?? "";
            return Reply.Kind("ActionResponse", new JObject
            {
                ["Status"] = 1,
                ["ShowMessage"] = true,
                ["Message"] = string.Format("Line {0} closed short by {1} {2}: {3}", line["LineNum"], N(open), line["UomCode"], known["Name"]),
                ["RefreshUI"] = true,
                ["ContentType"] = 0,
                ["Content"] = null,
            });
        }

        /// <summary>
        /// Prints the selected line's label on the "printer" parameter's printer (else the default one).
        /// The first request sends the job and answers show-message-and-continue; the client sends the same
        /// request again, and the finished job answers 204.
        /// </summary>
        Reply PrintLabel(Call c, JObject order, JObject bi)
        {
            var line = SelectedLine(order, bi);
            if (line == null)
                return Reply.Error("Select a line to pick first");
            string printer = c.Q("printer");
            if (string.IsNullOrEmpty(printer))
                printer = _store.Str("DefaultPrinter");
            var name = _store.Printers.Properties().FirstOrDefault(p => p.Name.Equals(printer, StringComparison.OrdinalIgnoreCase));
            if (name == null)
                return Reply.Error(string.Format("Unknown printer '{0}'", printer));
            string job = string.Join("|", c.Session.Token, order["DocEntry"], line["LineNum"], name.Name);
            if (_store.LabelJobs.Remove(job))
                return Reply.NoContent();
            _store.LabelJobs.Add(job);
            var reply = Reply.Text(200, string.Format("Label for {0} (line {1}) sent to printer {2} ({3})", line["ItemCode"], line["LineNum"], name.Name, name.Value));
            reply.Headers["WMSContentType"] = "ShowMessageAndContinue";
            return reply;
        }

        /// <summary>Closes the pick list (201 with the result), or 500 when nothing was picked.</summary>
        Reply ClosePickList(JObject order)
        {
            var lines = order["Lines"].OfType<JObject>().ToList();
            if (lines.All(l => (double)l["PickedQty"] <= 0))
                return Reply.Error(string.Format("Nothing has been picked on pick list {0}", order["DocNum"]));
            order["Closed"] = true;
            return Reply.Text(201, string.Format("Pick list {0} closed: {1} of {2} lines picked in full", order["DocNum"], lines.Count(l => Open(l) <= 0 && Bi.Num(l["ShortQty"]) <= 0), lines.Count));
        }

        #endregion
    }
}
