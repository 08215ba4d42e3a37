// Stand-in for the Symbol (Motorola) Barcode2 managed scanner SDK (namespace Symbol.Barcode2), with only
// the members the program calls. A plain stand-in for a scanner device: it lists two devices, keeps each
// device's decoder settings, and raises OnScan with a ScanDataCollection while a Scan is pending. Each
// barcode is one line sent to 127.0.0.1 on the port of the app.config key "barcode2ScanPort" (default 9101):
//   printf 'CODE\n' | nc 127.0.0.1 9101
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ScannerStandIns;

namespace Symbol.Barcode2
{
    public enum Results
    {
        SUCCESS
    }

    public enum PICKLIST_MODE
    {
        HARDWARE
    }

    public enum VIEWFINDER_MODE
    {
        ON_CONTINUOUS
    }

    public enum ScanDataFormats
    {
        TEXT
    }

    /// <summary>
    /// The decoders the devices know; the names are also the property names of Decoders.
    /// </summary>
    public enum DECODER
    {
        UPCA, UPCE0, EAN8, EAN13, CODE39, CODE128, I2OF5, CODABAR, PDF417, QRCODE, DATAMATRIX
    }

    /// <summary>
    /// A scanner device of the terminal.
    /// </summary>
    public class Device
    {
        internal Device(string deviceName, string friendlyName, DECODER[] supported, DECODER[] enabled)
        {
            DeviceName = deviceName;
            FriendlyName = friendlyName;
            Supported = supported;
            Enabled = new List<DECODER>(enabled);
        }

        public string DeviceName { get; private set; }

        public string FriendlyName { get; private set; }

        internal DECODER[] Supported { get; private set; }

        /// <summary>
        /// The decoders the device has switched on; changed by Decoders.Set.
        /// </summary>
        internal List<DECODER> Enabled { get; private set; }
    }

    public static class Devices
    {
        private static readonly DECODER[] s_linear = { DECODER.UPCA, DECODER.UPCE0, DECODER.EAN8, DECODER.EAN13, DECODER.CODE39, DECODER.CODE128, DECODER.I2OF5, DECODER.CODABAR };

        /// <summary>
        /// Unlike the real SDK, which lists the scanners the terminal actually has, this stub
        /// always offers the same two devices, SCN1: and SCN2:, whatever hardware is present.
        /// </summary>
        private static readonly Device[] s_devices =
        {
            new Device("SCN1:", "2D imager", (DECODER[])Enum.GetValues(typeof(DECODER)), s_linear.Take(6).ToArray()),
            new Device("SCN2:", "Laser scanner", s_linear, s_linear.Take(6).ToArray())
        };

        public static Device[] SupportedDevices
        {
            get { return (Device[])s_devices.Clone(); }
        }

        internal static Device Find(string deviceName)
        {
            Device device = s_devices.FirstOrDefault(d => string.Equals(d.DeviceName, deviceName, StringComparison.OrdinalIgnoreCase));
            if (device == null)
                throw new ArgumentException("No scanner device " + deviceName + ".", "deviceName");
            return device;
        }
    }

    /// <summary>
    /// One decoder's settings; Enabled takes effect on the device at Decoders.Set.
    /// </summary>
    public class Decoder
    {
        internal Decoder(bool isSupported, bool enabled)
        {
            IsSupported = isSupported;
            Enabled = enabled;
        }

        public bool IsSupported { get; private set; }

        public bool Enabled { get; set; }
    }

    public class Decoders
    {
        private readonly Device m_device;
        private readonly Dictionary<DECODER, Decoder> m_decoders = new Dictionary<DECODER, Decoder>();

        internal Decoders(Device device)
        {
            m_device = device;
            foreach (DECODER name in Enum.GetValues(typeof(DECODER)))
                m_decoders[name] = new Decoder(device.Supported.Contains(name), device.Enabled.Contains(name));
        }

        public Decoder UPCA { get { return m_decoders[DECODER.UPCA]; } }
        public Decoder UPCE0 { get { return m_decoders[DECODER.UPCE0]; } }
        public Decoder EAN8 { get { return m_decoders[DECODER.EAN8]; } }
        public Decoder EAN13 { get { return m_decoders[DECODER.EAN13]; } }
        public Decoder CODE39 { get { return m_decoders[DECODER.CODE39]; } }
        public Decoder CODE128 { get { return m_decoders[DECODER.CODE128]; } }
        public Decoder I2OF5 { get { return m_decoders[DECODER.I2OF5]; } }
        public Decoder CODABAR { get { return m_decoders[DECODER.CODABAR]; } }
        public Decoder PDF417 { get { return m_decoders[DECODER.PDF417]; } }
        public Decoder QRCODE { get { return m_decoders[DECODER.QRCODE]; } }
        public Decoder DATAMATRIX { get { return m_decoders[DECODER.DATAMATRIX]; } }

        public DECODER[] SupportedDecoders
        {
            get { return (DECODER[])m_device.Supported.Clone(); }
        }

        public List<DECODER> EnabledDecoders
        {
            get { lock (m_device) return new List<DECODER>(m_device.Enabled); }
        }

        public void DisableAll()
        {
            foreach (Decoder decoder in m_decoders.Values)
                decoder.Enabled = false;
        }

        /// <summary>
        /// Writes the enabled flags of the supported decoders to the device.
        /// </summary>
        public void Set()
        {
            lock (m_device)
            {
                m_device.Enabled.Clear();
                m_device.Enabled.AddRange(m_decoders.Where(d => d.Value.IsSupported && d.Value.Enabled).Select(d => d.Key));
            }
        }
    }

    public class ImagerSpecific
    {
        /// <summary>
        /// These two modes are only stored in this stub and change no read, whereas on a real
        /// imager they switch picklist decoding and the aiming viewfinder.
        /// </summary>
        public PICKLIST_MODE PicklistMode { get; set; }

        public VIEWFINDER_MODE VFMode { get; set; }
    }

    public class ReaderSpecific
    {
        private readonly ImagerSpecific m_imagerSpecific = new ImagerSpecific();

        public ImagerSpecific ImagerSpecific
        {
            get { return m_imagerSpecific; }
        }
    }

    public class Reader
    {
        private readonly ReaderSpecific m_readerSpecific = new ReaderSpecific();

        public ReaderSpecific ReaderSpecific
        {
            get { return m_readerSpecific; }
        }
    }

    public class Config
    {
        private readonly Reader m_reader = new Reader();

        internal Config(Device device)
        {
            Decoders = new Decoders(device);
            ScanDataSize = 55;
        }

        public Decoders Decoders { get; private set; }

        /// <summary>
        /// The most bytes of a barcode a read returns.
        /// </summary>
        public int ScanDataSize { get; set; }

        public Reader Reader
        {
            get { return m_reader; }
        }

        public ScanDataFormats ScanDataFormat { get; set; }
    }

    public class ScanData
    {
        internal ScanData(byte[] rawData)
        {
            Result = Results.SUCCESS;
            RawData = rawData;
            Length = rawData.Length;
        }

        public Results Result { get; private set; }

        public int Length { get; private set; }

        public byte[] RawData { get; private set; }
    }

    public class ScanDataCollection
    {
        private readonly List<ScanData> m_items = new List<ScanData>();

        internal ScanDataCollection(ScanData scanData)
        {
            m_items.Add(scanData);
        }

        public ScanData GetFirst
        {
            get { return m_items[0]; }
        }
    }

    /// <summary>
    /// The scanner of one device. Each Scan posts one read; the next barcode completes it.
    /// </summary>
    public class Barcode2 : IDisposable
    {
        /// <summary>
        /// How long a barcode waits for the program to post a read before it is lost.
        /// </summary>
        private const int ReadWaitMilliseconds = 10000;

        private readonly object m_sync = new object();
        private readonly SynchronizationContext m_context;
        private readonly LoopbackScanPort m_port;
        private bool m_enabled;
        private bool m_scanPending;

        public delegate void OnScanHandler(ScanDataCollection scanDataCollection);

        public event OnScanHandler OnScan;

        public Barcode2()
            : this(Devices.SupportedDevices[0].DeviceName)
        {
        }

        public Barcode2(string deviceName)
        {
            Config = new Config(Devices.Find(deviceName));
            m_context = LoopbackScanPort.UiContext();
            m_port = LoopbackScanPort.Open("barcode2ScanPort", 9101);
            m_port.Attach(Read);
        }

        public Config Config { get; private set; }

        public bool IsEnabled
        {
            get { lock (m_sync) return m_enabled; }
        }

        public bool IsScanPending
        {
            get { lock (m_sync) return m_scanPending; }
        }

        public void Enable()
        {
            lock (m_sync) m_enabled = true;
        }

        public void Disable()
        {
            lock (m_sync)
            {
                m_enabled = false;
                m_scanPending = false;
                Monitor.PulseAll(m_sync);
            }
        }

        public void Scan()
        {
            lock (m_sync)
            {
                if (!m_enabled)
                    throw new InvalidOperationException("The scanner is not enabled.");
                m_scanPending = true;
                Monitor.PulseAll(m_sync);
            }
        }

        public void ScanCancel()
        {
            lock (m_sync) m_scanPending = false;
        }

        public void Dispose()
        {
            m_port.Detach(Read);
            Disable();
        }

        /// <summary>
        /// Every line from the port is delivered here whatever decoders Decoders.Set left enabled,
        /// while a real device only reads barcodes of the symbologies that are enabled on it.
        /// </summary>
        private void Read(byte[] barcode)
        {
            lock (m_sync)
            {
                DateTime until = DateTime.Now.AddMilliseconds(ReadWaitMilliseconds);
                while (m_enabled && !m_scanPending)
                {
                    int left = (int)(until - DateTime.Now).TotalMilliseconds;
                    if (left <= 0 || !Monitor.Wait(m_sync, left))
                        return;
                }
                if (!m_enabled)
                    return;
                m_scanPending = false;
            }
            byte[] rawData = barcode.Take(Config.ScanDataSize).ToArray();
            var scanDataCollection = new ScanDataCollection(new ScanData(rawData));
            LoopbackScanPort.Raise(m_context, () =>
            {
                OnScanHandler onScan = OnScan;
                if (IsEnabled && onScan != null)
                    onScan(scanDataCollection);
            });
        }
    }
}
