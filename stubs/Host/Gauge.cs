// Stand-in for the A1207 gauge: simulated gauges behind the Bluetooth stand-in, one for each line of the gauges file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using A1207Packet;
using Android.Bluetooth;
using CommunicationCommon;

namespace A1207.Host
{
    /// <summary>
    /// Loads the gauges file and runs the host's `gauge` and `bluetooth` commands.
    /// </summary>
    public static class Gauges
    {
        public static string DefaultFile => Path.Combine(AppContext.BaseDirectory, "gauges.txt");

        // The phone's radio, which the enable request may switch back on as well as `bluetooth on`.
        internal static bool BluetoothOn => BluetoothAdapter.DefaultAdapter.IsEnabled;

        /// <summary>
        /// One device a line: name address paired|le thickness_mm velocity_m_s contact(on|off)
        /// battery_% [probe IE|RS]; '#' starts a comment. A null path loads the default file.
        /// </summary>
        public static void Load(string path)
        {
            path ??= DefaultFile;
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Split('#')[0].Trim();
                if (line.Length == 0)
                {
                    continue;
                }

                string[] f = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (f.Length < 7 || (f[2] != "paired" && f[2] != "le") || (f.Length > 7 && f[7] != "IE" && f[7] != "RS"))
                {
                    throw new FormatException(path + ": bad gauge line: " + raw);
                }

                var gauge = new Gauge(f[0], f[1].ToUpperInvariant(), f[2] == "paired")
                {
                    DualProbe = f.Length > 7 && f[7] == "RS",
                };
                gauge.Set("thickness", f[3]);
                gauge.Set("velocity", f[4]);
                gauge.Set("contact", f[5]);
                gauge.Set("battery", f[6]);
                RemotePeers.Attach(gauge);
            }
        }

        /// <summary>
        /// `gauge ADDRESS thickness|velocity|contact|battery|range VALUE` or
        /// `bluetooth on|off|refuse`; returns the line to print.
        /// </summary>
        public static string Command(string[] args)
        {
            try
            {
                if (args.Length == 2 && args[0] == "bluetooth")
                {
                    return Bluetooth(args[1]);
                }
                if (args.Length != 4 || args[0] != "gauge")
                {
                    return "usage: gauge ADDRESS thickness|velocity|contact|battery|range VALUE";
                }
                if (!(RemotePeers.Find(args[1].ToUpperInvariant()) is Gauge gauge))
                {
                    return "no gauge at " + args[1];
                }
                return gauge.Set(args[2], args[3]);
            }
            catch (FormatException e)
            {
                return e.Message;
            }
        }

        private static string Bluetooth(string value)
        {
            switch (value)
            {
                case "on":
                    RemotePeers.SetEnabled(true);
                    break;
                case "off":
                    // The phone's radio goes off, so every open link breaks.
                    foreach (IRemotePeer peer in RemotePeers.All)
                    {
                        (peer as Gauge)?.DropLinks();
                    }
                    RemotePeers.SetEnabled(false);
                    break;
                case "refuse":
                    RemotePeers.RefuseNextEnable = true;
                    break;
                default:
                    return "usage: bluetooth on|off|refuse";
            }
            return "bluetooth " + value;
        }
    }

    /// <summary>
    /// One simulated A1207 gauge and the test block under its probe. A paired one answers RFCOMM,
    /// an unpaired one serves its GATT service. A device not named "A1207:..." opens no link.
    /// </summary>
    public class Gauge : IRemotePeer
    {
        // The same UUIDs as CommunicationService: Serial Port Profile; the gauge's LE service, its
        // write characteristic (app to gauge) and its data characteristic (notifications).
        public static readonly Guid SerialPortService = new Guid("00001101-0000-1000-8000-00805F9B34FB");
        public static readonly Guid GattService = new Guid("6E400001-B5A3-F393-E0A9-E50E24DCCA9E");
        public static readonly Guid WriteCharacteristic = new Guid("6E400002-B5A3-F393-E0A9-E50E24DCCA9E");
        public static readonly Guid DataCharacteristic = new Guid("6E400003-B5A3-F393-E0A9-E50E24DCCA9E");

        private readonly List<GaugeLink> _links = new List<GaugeLink>();
        private int _settingsReceived;

        public Gauge(string name, string address, bool bonded)
        {
            Name = name;
            Address = address;
            Bonded = bonded;
            GattServices = new Dictionary<Guid, Guid[]>();
            if (!bonded)
            {
                GattServices[GattService] = new[] { DataCharacteristic, WriteCharacteristic };
            }
        }

        public string Address { get; }
        public string Name { get; }
        public bool Bonded { get; }
        public bool InRange { get; private set; } = true;
        public IDictionary<Guid, Guid[]> GattServices { get; }

        public double Thickness_mm { get; private set; }
        public double Velocity_m_s { get; private set; } = 5920;
        public bool Contact { get; private set; }
        public int Battery { get; private set; }
        public bool DualProbe { get; init; }

        // Read by tests only: the last settings frame the app wrote on any link, and how many.
        public BT_Parameters LastSettings { get; private set; }
        public int SettingsReceived => _settingsReceived;

        public IPeerLink Open(Guid service)
        {
            if (!InRange || !Gauges.BluetoothOn || !Name.StartsWith("A1207:") || service != (Bonded ? SerialPortService : GattService))
            {
                return null;
            }

            var link = new GaugeLink(this);
            lock (_links)
            {
                _links.Add(link);
            }
            link.Start();
            return link;
        }

        public string Set(string property, string value)
        {
            switch (property)
            {
                case "thickness":
                    Thickness_mm = Number(value, 0);
                    break;
                case "velocity":
                    Velocity_m_s = Number(value, 1);
                    break;
                case "contact":
                    Contact = Switch(value);
                    break;
                case "battery":
                    Battery = (int)Math.Min(Number(value, 0), 100);
                    break;
                case "range":
                    InRange = Switch(value);
                    if (!InRange)
                    {
                        DropLinks();
                    }
                    break;
                default:
                    throw new FormatException("unknown gauge property " + property);
            }
            return Name + " " + Address + " " + property + " " + value;
        }

        internal void Received(BT_Parameters settings)
        {
            LastSettings = settings;
            Interlocked.Increment(ref _settingsReceived);
        }

        internal void Remove(GaugeLink link)
        {
            lock (_links)
            {
                _links.Remove(link);
            }
        }

        internal void DropLinks()
        {
            GaugeLink[] links;
            lock (_links)
            {
                links = _links.ToArray();
            }
            foreach (GaugeLink link in links)
            {
                link.Drop();
            }
        }

        private static double Number(string value, double min)
        {
            if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double number) || number < min)
            {
                throw new FormatException("bad number " + value);
            }
            return number;
        }

        private static bool Switch(string value)
        {
            if (value != "on" && value != "off")
            {
                throw new FormatException("expected on or off, not " + value);
            }
            return value == "on";
        }
    }

    /// <summary>
    /// One open link: keeps the last settings frame the app wrote and sends a measurement frame
    /// about ten times a second until either side closes it.
    /// </summary>
    internal class GaugeLink : IPeerLink
    {
        // Bytes per RFCOMM packet and per LE notification, so frames arrive in pieces as on a phone.
        private const int RfcommChunk = 1008;
        private const int GattChunk = 244;

        private readonly Gauge _gauge;
        private readonly List<byte> _input = new List<byte>();
        private readonly Random _random = new Random();
        private volatile BT_Parameters _settings = GaugeFrames.DefaultSettings();
        private int _closed;

        public GaugeLink(Gauge gauge)
        {
            _gauge = gauge;
        }

        public event Action<Guid, byte[]> Received;
        public event Action Closed;

        public void Start()
        {
            new Thread(Run) { IsBackground = true, Name = "Gauge " + _gauge.Address }.Start();
        }

        /// <summary>
        /// Settings frames: the start flag and a marshalled BT_Parameters; a partial one waits.
        /// </summary>
        public void Write(Guid characteristic, byte[] data)
        {
            if (characteristic != (_gauge.Bonded ? Guid.Empty : Gauge.WriteCharacteristic))
            {
                return;
            }

            lock (_input)
            {
                _input.AddRange(data);
                while (true)
                {
                    int start = IndexOfStartFlag();
                    if (start < 0)
                    {
                        _input.RemoveRange(0, Math.Max(0, _input.Count - (GaugeFrames.StartFlag.Length - 1)));
                        return;
                    }
                    _input.RemoveRange(0, start);
                    if (_input.Count < GaugeFrames.HeaderLength)
                    {
                        return;
                    }
                    _settings = BinarySerializer<BT_Parameters>.FromByteArray(_input.GetRange(0, GaugeFrames.HeaderLength).ToArray());
                    _gauge.Received(_settings);
                    _input.RemoveRange(0, GaugeFrames.HeaderLength);
                }
            }
        }

        public void Close()
        {
            if (Interlocked.Exchange(ref _closed, 1) == 0)
            {
                _gauge.Remove(this);
            }
        }

        // The gauge ends the link itself (out of range, radio off).
        internal void Drop()
        {
            if (Interlocked.Exchange(ref _closed, 1) == 0)
            {
                _gauge.Remove(this);
                Closed?.Invoke();
            }
        }

        private void Run()
        {
            Guid characteristic = _gauge.Bonded ? Guid.Empty : Gauge.DataCharacteristic;
            int chunk = _gauge.Bonded ? RfcommChunk : GattChunk;

            while (true)
            {
                Thread.Sleep(100);
                if (_closed != 0)
                {
                    return;
                }

                byte[] frame = GaugeFrames.Measure(_gauge, _settings, _random);
                for (int i = 0; i < frame.Length && _closed == 0; i += chunk)
                {
                    Received?.Invoke(characteristic, frame.AsSpan(i, Math.Min(chunk, frame.Length - i)).ToArray());
                }
            }
        }

        private int IndexOfStartFlag()
        {
            byte[] flag = GaugeFrames.StartFlag;
            for (int i = 0; i + flag.Length <= _input.Count; i++)
            {
                int j = 0;
                while (j < flag.Length && _input[i + j] == flag[j])
                {
                    j++;
                }
                if (j == flag.Length)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
