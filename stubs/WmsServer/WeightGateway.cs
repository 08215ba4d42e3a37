// Stand-in for the weight gateway's HTTP API (api/ProxyPlugin/WeightService/...): a simulated scale per
// device of weights.json. Each scale has a dead weight (its empty pan) and a queue of loads that are put on
// it one after another; a stable reading reports the load on the pan and then the next load comes on.
// Zero makes the present reading the zero point, Tare takes the present gross weight off the net weight.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WmsServer
{
    public class WeightGateway
    {
        class Scale
        {
            public string Id;
            public string Name;
            public string UoM;
            public double DeadWeight;
            public double[] Loads;
            public int Current;
            public double ZeroPoint;
            public double Tare;
            public bool Continuous;

            public double Raw
            {
                get { return DeadWeight + (Loads.Length == 0 ? 0 : Loads[Current % Loads.Length]); }
            }

            public double Gross
            {
                get { return Bi.Round(Raw - ZeroPoint); }
            }
        }

        readonly List<Scale> _scales;
        bool _connected;

        public WeightGateway(JArray devices)
        {
            _scales = devices.OfType<JObject>().Select(d => new Scale
            {
                Id = (string)d["ID"],
                Name = (string)d["Name"],
                UoM = (string)d["UoM"],
                DeadWeight = (double)d["DeadWeight"],
                Loads = d["Loads"].Select(l => (double)l).ToArray(),
            }).ToList();
        }

        /// <summary>
        /// Connect opens the gateway session; until then, and after Disconnect, the other calls answer
        /// 401. GetStableWeight answers a JSON string holding the reading's JSON; SendControlInstruction
        /// answers the JSON string "OK".
        /// </summary>
        public Reply Handle(Call c, string operation)
        {
            switch (operation)
            {
                case "connect":
                    _connected = true;
                    return Reply.Json("OK");
                case "disconnect":
                    _connected = false;
                    foreach (var s in _scales)
                        s.Continuous = false;
                    return Reply.Json("OK");
            }
            if (!_connected)
                return Reply.Text(401, "Unauthorized");
            if (operation == "getdevices")
                return Reply.Json(new JArray(_scales.Select(s => new JObject { ["ID"] = s.Id, ["Name"] = s.Name })));

            var scale = _scales.FirstOrDefault(s => s.Id.Equals(c.Q("weightId") ?? "", StringComparison.OrdinalIgnoreCase));
            if (operation != "getstableweight" && operation != "sendcontrolinstruction")
                return Reply.Text(404, "Not found");
            if (scale == null)
                return Reply.Text(404, "Unknown scale " + c.Q("weightId"));

            if (operation == "getstableweight")
            {
                var reading = new JObject
                {
                    ["WeightId"] = scale.Id,
                    ["NetWeight"] = Bi.Round(scale.Gross - scale.Tare),
                    ["GrossWeight"] = scale.Gross,
                    ["TareWeight"] = scale.Tare,
                    ["UoM"] = scale.UoM,
                    ["Stable"] = true,
                };
                scale.Current++;
                return Reply.Json(reading.ToString(Formatting.None));
            }

            switch ((c.Q("controlInstruction") ?? "").ToLowerInvariant())
            {
                case "startcontinous":
                    scale.Continuous = true;
                    break;
                case "stopcontinous":
                    scale.Continuous = false;
                    break;
                case "tare":
                    scale.Tare = scale.Gross;
                    break;
                case "zero":
                    scale.ZeroPoint = scale.Raw;
                    scale.Tare = 0;
                    break;
                default:
                    return Reply.Text(400, "Unknown control instruction " + c.Q("controlInstruction"));
            }
            return Reply.Json("OK");
        }
    }
}
