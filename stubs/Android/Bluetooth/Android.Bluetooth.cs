// Stand-in for the Android platform (Mono.Android): Android.Bluetooth and Android.Bluetooth.LE over the host's remote peers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Platform;
using Java.Util;

namespace Android.Bluetooth
{
    /// <summary>
    /// Simulates the Android Bluetooth classes using the host's remote peers, which are looked up
    /// through RemotePeers. Bonded peers act as classic devices, reached through RFCOMM sockets.
    /// Unbonded peers that are in range act as LE devices, reached through GATT and reported by the
    /// scanner. Sockets and GATT clients both open an IPeerLink on the peer. A socket turns the
    /// link's incoming bytes into a blocking stream, while a GATT client passes them to subscribed
    /// characteristics through callbacks that run on background tasks.
    /// </summary>
    internal enum State
    {
        Off = 10,
        TurningOn = 11,
        On = 12,
        TurningOff = 13
    }

    public enum BluetoothDeviceType
    {
        Unknown = 0,
        Classic = 1,
        Le = 2,
        Dual = 3
    }

    public enum GattStatus
    {
        Success = 0,
        Failure = 257
    }

    public enum ProfileState
    {
        Disconnected = 0,
        Connecting = 1,
        Connected = 2,
        Disconnecting = 3
    }

    public sealed class BluetoothAdapter : Java.Lang.Object
    {
        public const string ActionRequestEnable = "android.bluetooth.adapter.action.REQUEST_ENABLE";
        public const string ActionStateChanged = "android.bluetooth.adapter.action.STATE_CHANGED";
        public const string ExtraState = "android.bluetooth.adapter.extra.STATE";

        private static readonly Regex Mac = new Regex("^([0-9A-F]{2}:){5}[0-9A-F]{2}$");
        private readonly Android.Bluetooth.LE.BluetoothLeScanner _scanner = new Android.Bluetooth.LE.BluetoothLeScanner();

        private BluetoothAdapter()
        {
        }

        public static BluetoothAdapter DefaultAdapter { get; } = new BluetoothAdapter();

        public bool IsEnabled { get; internal set; } = true;

        public bool IsDiscovering { get; private set; }

        /// <summary>
        /// This stub always returns true, whereas Android returns false when the adapter is not on.
        /// </summary>
        public bool CancelDiscovery()
        {
            IsDiscovering = false;
            return true;
        }

        public ICollection<BluetoothDevice> BondedDevices =>
            IsEnabled ? RemotePeers.All.Where(p => p.Bonded).Select(p => new BluetoothDevice(p.Address.ToUpperInvariant())).ToList() : new List<BluetoothDevice>();

        public BluetoothDevice GetRemoteDevice(string address)
        {
            if (address == null || !Mac.IsMatch(address))
                throw new Java.Lang.IllegalArgumentException(address + " is not a valid Bluetooth address");
            return new BluetoothDevice(address);
        }

        public Android.Bluetooth.LE.BluetoothLeScanner BluetoothLeScanner => IsEnabled ? _scanner : null;
    }

    public sealed class BluetoothDevice : Java.Lang.Object
    {
        internal BluetoothDevice(string address)
        {
            Address = address;
        }

        public string Address { get; }

        internal IRemotePeer Peer => RemotePeers.Find(Address);

        public string Name => Peer?.Name;

        /// <summary>
        /// This stub derives the type only from whether the peer is bonded, unlike Android, which
        /// reports the type the device itself has.
        /// </summary>
        public BluetoothDeviceType Type => Peer == null ? BluetoothDeviceType.Unknown : Peer.Bonded ? BluetoothDeviceType.Classic : BluetoothDeviceType.Le;

        public BluetoothSocket CreateRfcommSocketToServiceRecord(UUID uuid) => new BluetoothSocket(this, uuid.Value);

        /// <summary>
        /// This stub ignores both context and autoConnect, whereas on Android autoConnect makes the
        /// connection wait until the device becomes available.
        /// </summary>
        public BluetoothGatt ConnectGatt(Context context, bool autoConnect, BluetoothGattCallback callback)
        {
            var gatt = new BluetoothGatt(this, callback);
            gatt.Open();
            return gatt;
        }

        /// <summary>
        /// This stub compares addresses without regard to case, whereas Android compares the
        /// address strings exactly.
        /// </summary>
        public override bool Equals(object obj) => obj is BluetoothDevice other && string.Equals(other.Address, Address, StringComparison.OrdinalIgnoreCase);

        public override int GetHashCode() => Address.ToUpperInvariant().GetHashCode();

        public override string ToString() => Address;
    }

    // An RFCOMM socket: Connect opens the peer's link; the input stream blocks until the peer's bytes arrive.
    public sealed class BluetoothSocket : Java.Lang.Object
    {
        private readonly Guid _service;
        private IPeerLink _link;
        private LinkInput _input;

        internal BluetoothSocket(BluetoothDevice device, Guid service)
        {
            RemoteDevice = device;
            _service = service;
        }

        public BluetoothDevice RemoteDevice { get; }

        public Stream InputStream => _input ?? throw new Java.IO.IOException("socket not connected");

        public Stream OutputStream { get; private set; }

        public void Connect()
        {
            var peer = RemoteDevice.Peer;
            Thread.Sleep(50);
            if (!BluetoothAdapter.DefaultAdapter.IsEnabled || peer == null || !peer.Bonded || !peer.InRange)
                throw new Java.IO.IOException("read failed, socket might closed or timeout, read ret: -1");
            var link = peer.Open(_service) ?? throw new Java.IO.IOException("Service discovery failed");
            _input = new LinkInput();
            link.Received += (characteristic, data) => _input.Add(data);
            link.Closed += () => _input.End();
            OutputStream = new LinkOutput(link, _input);
            _link = link;
        }

        public void Close()
        {
            var link = _link;
            _input?.End();
            if (link != null)
            {
                _link = null;
                link.Close();
            }
        }

        private sealed class LinkInput : Stream
        {
            private readonly Queue<byte> _bytes = new Queue<byte>();

            internal bool Ended { get; private set; }

            internal void Add(byte[] data)
            {
                lock (_bytes)
                {
                    foreach (byte b in data)
                        _bytes.Enqueue(b);
                    Monitor.PulseAll(_bytes);
                }
            }

            internal void End()
            {
                lock (_bytes)
                {
                    Ended = true;
                    Monitor.PulseAll(_bytes);
                }
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                lock (_bytes)
                {
                    while (_bytes.Count == 0 && !Ended)
                        Monitor.Wait(_bytes);
                    if (_bytes.Count == 0)
                        throw new Java.IO.IOException("bt socket closed, read return: -1");
                    int n = 0;
                    while (n < count && _bytes.Count > 0)
                        buffer[offset + n++] = _bytes.Dequeue();
                    return n;
                }
            }

            public override bool CanRead => true;
            public override bool CanSeek => false;
            public override bool CanWrite => false;
            public override long Length => throw new NotSupportedException();
            public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
            public override int ReadTimeout { get; set; }
            public override bool CanTimeout => false;

            public override void Flush()
            {
            }

            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
            public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        }

        private sealed class LinkOutput : Stream
        {
            private readonly IPeerLink _link;
            private readonly LinkInput _input;

            internal LinkOutput(IPeerLink link, LinkInput input)
            {
                _link = link;
                _input = input;
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                if (_input.Ended)
                    throw new Java.IO.IOException("Broken pipe");
                var data = new byte[count];
                Array.Copy(buffer, offset, data, 0, count);
                _link.Write(Guid.Empty, data);
            }

            public override bool CanRead => false;
            public override bool CanSeek => false;
            public override bool CanWrite => true;
            public override long Length => throw new NotSupportedException();
            public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

            public override void Flush()
            {
            }

            public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
        }
    }

    public abstract class BluetoothGattCallback : Java.Lang.Object
    {
        public virtual void OnConnectionStateChange(BluetoothGatt gatt, GattStatus status, ProfileState newState)
        {
        }

        public virtual void OnServicesDiscovered(BluetoothGatt gatt, GattStatus status)
        {
        }

        public virtual void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic)
        {
        }

        public virtual void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status)
        {
        }
    }

    public sealed class BluetoothGattService : Java.Lang.Object
    {
        internal BluetoothGattService(Guid uuid, IEnumerable<Guid> characteristics)
        {
            Uuid = UUID.FromString(uuid.ToString());
            Characteristics = characteristics.Select(c => new BluetoothGattCharacteristic(this, c)).ToList();
        }

        public UUID Uuid { get; }

        public IList<BluetoothGattCharacteristic> Characteristics { get; }

        public BluetoothGattCharacteristic GetCharacteristic(UUID uuid) => Characteristics.FirstOrDefault(c => c.Uuid.Equals(uuid));
    }

    public sealed class BluetoothGattCharacteristic : Java.Lang.Object
    {
        private byte[] _value;

        internal BluetoothGattCharacteristic(BluetoothGattService service, Guid uuid)
        {
            Service = service;
            Uuid = UUID.FromString(uuid.ToString());
        }

        public UUID Uuid { get; }

        public BluetoothGattService Service { get; }

        public byte[] GetValue() => _value;

        public bool SetValue(byte[] value)
        {
            _value = value;
            return true;
        }
    }

    // A GATT client: its callbacks come on a thread of their own, as a phone's binder thread delivers them.
    public sealed class BluetoothGatt : Java.Lang.Object
    {
        private readonly BluetoothGattCallback _callback;
        private readonly HashSet<Guid> _subscribed = new HashSet<Guid>();
        private readonly object _sync = new object();
        private IPeerLink _link;
        private List<BluetoothGattService> _services = new List<BluetoothGattService>();

        internal BluetoothGatt(BluetoothDevice device, BluetoothGattCallback callback)
        {
            Device = device;
            _callback = callback;
        }

        public BluetoothDevice Device { get; }

        private static void Later(Action action) => Task.Run(async () =>
        {
            await Task.Delay(30);
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Phone.Crash(ex);
            }
        });

        internal void Open() => Later(() =>
        {
            var peer = Device.Peer;
            var service = peer?.GattServices.Keys.FirstOrDefault() ?? Guid.Empty;
            IPeerLink link = null;
            if (BluetoothAdapter.DefaultAdapter.IsEnabled && peer != null && !peer.Bonded && peer.InRange)
                link = peer.Open(service);
            if (link == null)
            {
                _callback.OnConnectionStateChange(this, (GattStatus)133, ProfileState.Disconnected);
                return;
            }
            link.Received += OnReceived;
            link.Closed += () =>
            {
                if (Drop(link))
                    _callback.OnConnectionStateChange(this, (GattStatus)8, ProfileState.Disconnected);
            };
            lock (_sync)
                _link = link;
            _callback.OnConnectionStateChange(this, GattStatus.Success, ProfileState.Connected);
        });

        private bool Drop(IPeerLink link)
        {
            lock (_sync)
            {
                if (_link != link)
                    return false;
                _link = null;
                return true;
            }
        }

        private void OnReceived(Guid characteristic, byte[] data)
        {
            lock (_sync)
            {
                if (!_subscribed.Contains(characteristic))
                    return;
            }
            var ch = _services.SelectMany(s => s.Characteristics).FirstOrDefault(c => c.Uuid.Value == characteristic);
            if (ch == null)
                return;
            ch.SetValue(data);
            _callback.OnCharacteristicChanged(this, ch);
        }

        public bool DiscoverServices()
        {
            var peer = Device.Peer;
            if (_link == null || peer == null)
                return false;
            Later(() =>
            {
                _services = peer.GattServices.Select(s => new BluetoothGattService(s.Key, s.Value)).ToList();
                _callback.OnServicesDiscovered(this, GattStatus.Success);
            });
            return true;
        }

        public BluetoothGattService GetService(UUID uuid) => _services.FirstOrDefault(s => s.Uuid.Equals(uuid));

        /// <summary>
        /// In this stub, enabling notification alone is enough for incoming data to reach
        /// OnCharacteristicChanged, whereas on Android the client must also write the
        /// characteristic's configuration descriptor before the peer sends notifications.
        /// </summary>
        public bool SetCharacteristicNotification(BluetoothGattCharacteristic characteristic, bool enable)
        {
            lock (_sync)
            {
                if (enable)
                    _subscribed.Add(characteristic.Uuid.Value);
                else
                    _subscribed.Remove(characteristic.Uuid.Value);
            }
            return true;
        }

        /// <summary>
        /// This stub accepts any number of overlapping writes, unlike Android, which returns false
        /// while another GATT operation is still pending.
        /// </summary>
        public bool WriteCharacteristic(BluetoothGattCharacteristic characteristic)
        {
            IPeerLink link;
            lock (_sync)
                link = _link;
            if (link == null)
                return false;
            var data = characteristic.GetValue() ?? new byte[0];
            Later(() =>
            {
                link.Write(characteristic.Uuid.Value, data);
                _callback.OnCharacteristicWrite(this, characteristic, GattStatus.Success);
            });
            return true;
        }

        public void Disconnect()
        {
            IPeerLink link;
            lock (_sync)
            {
                link = _link;
                _link = null;
            }
            if (link == null)
                return;
            link.Close();
            Later(() => _callback.OnConnectionStateChange(this, GattStatus.Success, ProfileState.Disconnected));
        }

        public void Close()
        {
            IPeerLink link;
            lock (_sync)
            {
                link = _link;
                _link = null;
            }
            link?.Close();
        }
    }
}

namespace Android.Bluetooth.LE
{
    public enum ScanMode
    {
        Opportunistic = -1,
        LowPower = 0,
        Balanced = 1,
        LowLatency = 2
    }

    public enum ScanCallbackType
    {
        AllMatches = 1,
        FirstMatch = 2,
        MatchLost = 4
    }

    public enum BluetoothScanMatchMode
    {
        Aggressive = 1,
        Sticky = 2
    }

    public enum ScanFailure
    {
        AlreadyStarted = 1,
        ApplicationRegistrationFailed = 2,
        InternalError = 3,
        FeatureUnsupported = 4
    }

    public sealed class ScanFilter : Java.Lang.Object
    {
    }

    public sealed class ScanResult : Java.Lang.Object
    {
        internal ScanResult(BluetoothDevice device)
        {
            Device = device;
        }

        public BluetoothDevice Device { get; }
    }

    public abstract class ScanCallback : Java.Lang.Object
    {
        public virtual void OnBatchScanResults(IList<ScanResult> results)
        {
        }

        public virtual void OnScanResult(ScanCallbackType callbackType, ScanResult result)
        {
        }

        public virtual void OnScanFailed([Android.Runtime.GeneratedEnum] ScanFailure errorCode)
        {
        }
    }

    public sealed class ScanSettings : Java.Lang.Object
    {
        private ScanSettings()
        {
        }

        public sealed class Builder : Java.Lang.Object
        {
            /// <summary>
            /// In this stub every setter ignores its argument, so Build produces settings with no
            /// effect, unlike Android, where the scan mode, callback type, match mode and report
            /// delay shape the scan (a report delay above zero, for example, brings batched
            /// results).
            /// </summary>
            public Builder SetScanMode(ScanMode scanMode) => this;

            public Builder SetCallbackType(ScanCallbackType callbackType) => this;

            public Builder SetMatchMode(BluetoothScanMatchMode matchMode) => this;

            public Builder SetReportDelay(long reportDelayMillis) => this;

            public ScanSettings Build() => new ScanSettings();
        }
    }

    // Reports every advertising (unpaired, in range) peer on the UI thread: first after a short delay, then each second, until StopScan.
    public sealed class BluetoothLeScanner : Java.Lang.Object
    {
        private readonly HashSet<ScanCallback> _scans = new HashSet<ScanCallback>();

        internal BluetoothLeScanner()
        {
        }

        /// <summary>
        /// This stub ignores both filters and settings and never calls OnBatchScanResults, unlike
        /// Android, which reports only the devices that match the filters.
        /// </summary>
        public void StartScan(IList<ScanFilter> filters, ScanSettings settings, ScanCallback callback)
        {
            lock (_scans)
            {
                if (!_scans.Add(callback))
                {
                    Phone.Post(() => callback.OnScanFailed(ScanFailure.AlreadyStarted));
                    return;
                }
            }
            Report(callback, 300);
        }

        private void Report(ScanCallback callback, long delay) => Phone.PostDelayed(() =>
        {
            lock (_scans)
            {
                if (!_scans.Contains(callback))
                    return;
            }
            if (!BluetoothAdapter.DefaultAdapter.IsEnabled)
                return;
            foreach (var peer in RemotePeers.All.Where(p => !p.Bonded && p.InRange))
                callback.OnScanResult(ScanCallbackType.AllMatches, new ScanResult(new BluetoothDevice(peer.Address.ToUpperInvariant())));
            Report(callback, 1000);
        }, delay);

        public void StopScan(ScanCallback callback)
        {
            lock (_scans)
                _scans.Remove(callback);
        }
    }
}
