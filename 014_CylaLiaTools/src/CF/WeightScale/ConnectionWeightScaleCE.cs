/*
 * Each scale operation is an HTTP request to the gateway's WeightService, built from the
 * configured service address and scale id. Get treats a 401 as an expired session: it reconnects
 * once and repeats the request. Connect uses a separate reader that looks only at the status code.
 * Control commands are sent as GET query strings and their replies are discarded. GetStableWeight
 * runs on a pool thread and reports through the events.
 */
using System;
using CylaLia.Gateway.Plugin.Interfaces.Models.Weight;
using CylaLia.Tools.Common.WeightScale;
using System.Net;
using System.IO;
using NLog;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Text;
using System.Threading;

namespace CylaLia.Tools.CF.WeightScale
{
    /// <summary>
    /// Talks to a weighing scale through the gateway's ProxyPlugin/WeightService HTTP endpoints;
    /// construction performs a network call. Readings come back through the events, from a worker thread.
    /// </summary>
    public class ConnectionWeightScaleCE : IWeightScaleService
    {
        /// <summary>
        /// Raised only by GetStableWeight, with the same measurement that WeightStableReaded then
        /// receives.
        /// </summary>
        public event WeightMeasurmentReaded WeightReaded;
        public event WeightMeasurmentReaded WeightStableReaded;

        Logger _log = LogManager.GetLogger("ConnectionWeightScaleCE");

        public ConnectionWeightScaleCE()
        {
            // Web errors are logged, not thrown, so an unreachable gateway leaves Connected false.
            Connect();
        }

        public bool Connected { get; set; }

        public void Connect()
        {
            // A 200 reply becomes the JSON literal "OK", which deserializes to a non-null string
            // and sets Connected true. A 401, another status, or an address not starting with http
            // gives null.
            var result = Connect<string>(WeightScaleSettings.Manager.ServiceAdressIP + @"/api/ProxyPlugin/WeightService/" + "Connect");
            Connected = result != null;
        }

        public void Disconnect()
        {
            // The reply body is read and discarded. Errors while opening the request stream reach
            // the caller, while response errors are logged inside ReadResponse.
            Post(WeightScaleSettings.Manager.ServiceAdressIP + @"/api/ProxyPlugin/WeightService/" + "Disconnect");
        }

        public List<WeightDefinition> GetDevices()
        {
            return Get<List<WeightDefinition>>(WeightScaleSettings.Manager.ServiceAdressIP + @"/api/ProxyPlugin/WeightService/" + "GetDevices");
        }

        public void GetStableWeight()
        {
            // The gateway answers a JSON string holding the reading; it is raised as the shown reading and
            // as the stable one. Nothing is raised when no reading comes back.
            string weightScaleId = WeightScaleSettings.Manager.WeightScaleId;
            // Returns at once. Handlers run on a thread-pool thread, not the caller's thread.
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    var reading = Get<string>(WeightScaleSettings.Manager.ServiceAdressIP + string.Format(@"/api/ProxyPlugin/WeightService/GetStableWeight?weightId={0}", weightScaleId));
                    if (string.IsNullOrEmpty(reading))
                        return;
                    var measurement = JsonConvert.DeserializeObject<WeightMeasurement>(reading);
                    if (WeightReaded != null)
                        WeightReaded(weightScaleId, measurement);
                    if (WeightStableReaded != null)
                        WeightStableReaded(weightScaleId, measurement);
                }
                catch (Exception ex)
                {
                    // Network and JSON errors are logged here, so nothing escapes the worker
                    // thread.
                    _log.Error(ex);
                }
            });
        }

        public void StartRead()
        {
            // The whole URL goes through string.Format, so {0} becomes the configured scale id.
            Get<string>(string.Format(WeightScaleSettings.Manager.ServiceAdressIP + @"/api/ProxyPlugin/WeightService/SendControlInstruction?weightId={0}&controlInstruction=StartContinous", WeightScaleSettings.Manager.WeightScaleId));
        }

        public void StopRead()
        {
            StopReading(WeightScaleSettings.Manager.WeightScaleId);
        }

        /// <summary>
        /// Lets a caller stop a scale other than the configured one.
        /// </summary>
        public void StopReading(string weightScaleId)
        {
            Get<string>(string.Format(WeightScaleSettings.Manager.ServiceAdressIP + @"/api/ProxyPlugin/WeightService/SendControlInstruction?weightId={0}&controlInstruction=StopContinous", weightScaleId));
        }

        public void Tare()
        {
            Get<string>(string.Format(WeightScaleSettings.Manager.ServiceAdressIP + @"/api/ProxyPlugin/WeightService/SendControlInstruction?weightId={0}&controlInstruction=Tare", WeightScaleSettings.Manager.WeightScaleId));
        }

        public void Zero()
        {
            Get<string>(string.Format(WeightScaleSettings.Manager.ServiceAdressIP + @"/api/ProxyPlugin/WeightService/SendControlInstruction?weightId={0}&controlInstruction=Zero", WeightScaleSettings.Manager.WeightScaleId));
        }

        /// <summary>
        /// Sends an empty chunked JSON body with no proxy and a 5-second timeout, and ignores the
        /// reply text.
        /// </summary>
        private void Post(string url)
        {
            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url);
            request.Method = "POST";
            request.UserAgent = "CylaliaWMS";
            request.Proxy = GlobalProxySelection.GetEmptyWebProxy();
            request.Timeout = 5000;
            request.ReadWriteTimeout = 5000;
            request.ContentType = "application/json";
            request.SendChunked = true;

            using (Stream requestStream = request.GetRequestStream())
            {
                using (StreamWriter sw = new StreamWriter(requestStream, Encoding.UTF8))
                {
                    sw.Write("");
                }
            }
            ReadResponse(request);
        }

        /// <summary>
        /// The reconnected flag limits the retry to a single recursive call.
        /// </summary>
        private T Get<T>(string url, bool reconnected = false)
        {
            var result = default(T);
            // For example, an empty service address makes the URL relative, and default(T) is
            // returned without any request.
            if (!url.StartsWith("http", StringComparison.CurrentCultureIgnoreCase))
                return result;
            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url);
            request.Method = "GET";
            request.UserAgent = "CylaliaWMS";
            request.Timeout = 5000;
            request.ReadWriteTimeout = 5000;
            // The reply is "" after any failure other than a 401, and that empty text still
            // reaches the deserializer below.
            var responce = ReadResponse(request);
            // ReadResponse signals a 401 with the literal "Unauthorized"; one reconnect is tried
            // and the request repeated once, returning the default if the new session is also refused.
            if (responce.Equals(HttpStatusCode.Unauthorized.ToString()))
            {
                if (reconnected)
                    return result;
                Connect();
                if (!Connected)
                    return result;
                // A second 401 on this call returns default(T) instead of reconnecting again.
                return Get<T>(url, true);
            }
            return JsonConvert.DeserializeObject<T>(responce);
        }

        /// <summary>
        /// Unlike Get, this never retries, because it is the reconnect step itself.
        /// </summary>
        private T Connect<T>(string url)
        {
            var result = default(T);
            if (!url.StartsWith("http", StringComparison.CurrentCultureIgnoreCase))
                return result;
            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url);
            request.Method = "GET";
            request.UserAgent = "CylaliaWMS";
            request.Timeout = 5000;
            request.ReadWriteTimeout = 5000;
            var responce = ReadResponseConnect(request);
            if (responce.Equals(HttpStatusCode.Unauthorized.ToString()))
            {
                return result;
            }
            return JsonConvert.DeserializeObject<T>(responce);
        }

        #region read response
        /// <summary>
        /// Returns the body text. Returns "" on any failure, or the literal Unauthorized when the
        /// web error's message contains 401.
        /// </summary>
        private string ReadResponse(HttpWebRequest req)
        {
            string result = "";
            try
            {
                using (HttpWebResponse response = req.GetResponse() as HttpWebResponse)
                {
                    using (Stream s = response.GetResponseStream())
                    {
                        using (StreamReader sr = new StreamReader(s))
                        {
                            result = sr.ReadToEnd();
                            sr.Close();
                            sr.Dispose();
                        }
                        s.Close();
                        s.Dispose();
                    }
                    response.Close();
                }
            }
            catch (WebException ex)
            {
                _log.Error(ex);
                _log.Error("Weight: " + req.RequestUri.ToString());
                // A 401 is recognised from the exception message text, not from a status property.
                if (ex.Message.Contains("401"))
                {
                    result = HttpStatusCode.Unauthorized.ToString();
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
            return result;
        }


        /// <summary>
        /// Only the status matters. A 200 gives the quoted JSON string "OK", any other completed
        /// status gives "", and the body is never read.
        /// </summary>
        private string ReadResponseConnect(HttpWebRequest req)
        {
            string result = "";
            try
            {
                using (HttpWebResponse response = req.GetResponse() as HttpWebResponse)
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        // The quotes make it valid JSON, so DeserializeObject<string> yields OK
                        // instead of failing.
                        result = "\"OK\"";
                    }
                    response.Close();
                }
            }
            catch (WebException ex)
            {
                _log.Error(ex);
                _log.Error("Weight: " + req.RequestUri.ToString());
                if (ex.Message.Contains("401"))
                {
                    result = HttpStatusCode.Unauthorized.ToString();
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
            return result;
        }
        #endregion
    }
}
