// Stand-in for the Android platform: what the host puts behind Bluetooth addresses (the devices this machine lacks).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;

namespace Android.Bluetooth
{
    // What the host puts behind a Bluetooth address (a device this machine lacks).
    public interface IRemotePeer
    {
        string Address { get; }

        string Name { get; }

        // Paired: listed in BluetoothAdapter.BondedDevices, answers RFCOMM; else advertises over LE and answers GATT.
        bool Bonded { get; }

        // False: connecting fails; an open link is dropped by the peer itself (IPeerLink.Closed).
        bool InRange { get; }

        // GATT only: service uuid -> characteristic uuids (empty for a bonded RFCOMM peer).
        IDictionary<Guid, Guid[]> GattServices { get; }

        // Opens a link to service (RFCOMM service record UUID, or the GATT service UUID); null when refused.
        IPeerLink Open(Guid service);
    }

    public interface IPeerLink
    {
        // app -> peer. characteristic is Guid.Empty on RFCOMM, the written characteristic on GATT.
        void Write(Guid characteristic, byte[] data);

        // peer -> app: RFCOMM raw bytes (Guid.Empty), or a GATT notification of that characteristic. Raised on the peer's own thread.
        event Action<Guid, byte[]> Received;

        // Raised when the peer drops the link (range off).
        event Action Closed;

        // The app closed the link.
        void Close();
    }

    public static class RemotePeers
    {
        private static readonly Dictionary<string, IRemotePeer> Peers = new Dictionary<string, IRemotePeer>(StringComparer.OrdinalIgnoreCase);

        public static void Attach(IRemotePeer peer)
        {
            lock (Peers)
                Peers[peer.Address] = peer;
        }

        public static IRemotePeer Find(string address)
        {
            lock (Peers)
                return address != null && Peers.TryGetValue(address, out var peer) ? peer : null;
        }

        public static IEnumerable<IRemotePeer> All
        {
            get
            {
                lock (Peers)
                    return Peers.Values.ToList();
            }
        }

        public static bool RefuseNextEnable { get; set; }

        // The phone's Bluetooth switch: the adapter's state, and STATE_CHANGED to the registered receivers.
        public static void SetEnabled(bool enabled)
        {
            var adapter = BluetoothAdapter.DefaultAdapter;
            if (adapter.IsEnabled == enabled)
                return;
            adapter.IsEnabled = enabled;
            Broadcast(enabled ? State.TurningOn : State.TurningOff);
            Broadcast(enabled ? State.On : State.Off);
        }

        private static void Broadcast(State state)
        {
            var intent = new Intent(BluetoothAdapter.ActionStateChanged);
            intent.PutExtra(BluetoothAdapter.ExtraState, (int)state);
            Android.Platform.Phone.Broadcast(intent);
        }
    }
}
