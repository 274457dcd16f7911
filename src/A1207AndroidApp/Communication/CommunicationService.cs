/*
 * Keeps at most one link to a gauge. ConnectBonded starts a thread that opens an RFCOMM socket and
 * then loops reading it; ConnectLE opens a GATT connection whose callback discovers the service
 * and turns on notifications. Both links feed raw bytes to Receive, which appends them to a
 * circular queue; TakeFrame cuts whole frames from that queue, and each is posted to the handler.
 * The address, socket, thread, GATT objects and both states change only under _lock, and every
 * connect calls CloseLinks first; a read thread or callback that is no longer the current one then
 * returns without messages. SendParameters writes the packet for PacketType on whichever link is
 * up.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using A1207AndroidApp.Utils;
using A1207Packet;
using Android.Bluetooth;
using Android.Runtime;
using CommunicationCommon;
using Java.Util;

namespace A1207AndroidApp.Communication
{
    /// <summary>
    /// The link to one A1207 gauge: a paired device over RFCOMM, any other over Bluetooth LE. Bytes
    /// from either link are cut into frames, and each frame and each link event goes to the
    /// handler as a MsgConstant message (Obj: the frame bytes, or the device address).
    /// </summary>
    public class CommunicationService : IDisposable
    {
        // RFCOMM: the Serial Port Profile service record.
        private static readonly UUID SerialPortUuid = UUID.FromString("00001101-0000-1000-8000-00805F9B34FB");
        // LE: the gauge's serial service, its notifying data characteristic and its write
        // characteristic.
        private static readonly UUID GaugeServiceUuid = UUID.FromString("6E400001-B5A3-F393-E0A9-E50E24DCCA9E");
        private static readonly UUID GaugeWriteUuid = UUID.FromString("6E400002-B5A3-F393-E0A9-E50E24DCCA9E");
        private static readonly UUID GaugeDataUuid = UUID.FromString("6E400003-B5A3-F393-E0A9-E50E24DCCA9E");

        private readonly MainActivity _context;
        private readonly CommunicationHandler _handler;
        // Guards the links and states; _readLock guards the queue of received bytes.
        private readonly object _lock = new object();
        /// <summary>
        /// Receive runs on the read thread and in GATT callbacks and takes only _readLock.
        /// ClearQueue takes _readLock inside _lock, and no code here takes _lock while holding
        /// _readLock.
        /// </summary>
        private readonly object _readLock = new object();
        private readonly CircularQueue<byte> _queue = new CircularQueue<byte>();
        private readonly StartFlagParser _startFlagParser = new StartFlagParser { StartPosition = A1207PacketParser.StartFlag_pos, Length = A1207PacketParser.StartFlag_len };
        private readonly PacketSizeParser _sizeParser = new PacketSizeParser { StartPosition = A1207PacketParser.Size_pos, Length = A1207PacketParser.Size_len };

        /// <summary>
        /// Address of the current or pending link; IsConnectedTo compares against it.
        /// </summary>
        private string _address;
        private BluetoothSocket _socket;
        /// <summary>
        /// Marks which RFCOMM attempt is current: CloseLinks sets it to null, and a thread that
        /// finds another value here knows it was superseded.
        /// </summary>
        private Thread _readThread;
        private BluetoothGatt _gatt;
        /// <summary>
        /// Likewise marks the current LE connection for its callbacks.
        /// </summary>
        private GattCallback _gattCallback;
        private BluetoothGattCharacteristic _writeCharacteristic;
        /// <summary>
        /// True from a started characteristic write until OnCharacteristicWrite; _gattPending then
        /// holds the newest write asked for meanwhile.
        /// </summary>
        private bool _gattWriting;
        private byte[] _gattPending;

        public CommunicationService(MainActivity context, CommunicationHandler handler)
        {
            _context = context;
            _handler = handler;
            StateBonded = CommunicationState.None;
            StateLE = CommunicationState.None;
        }

        public CommunicationState StateBonded { get; private set; }
        public CommunicationState StateLE { get; private set; }
        /// <summary>
        /// Chooses which packet SendParameters builds from the settings.
        /// </summary>
        public PacketTypeEnum PacketType { get; set; }

        public bool IsConnectedTo(string address)
        {
            lock (_lock)
            {
                return address == _address && (StateBonded == CommunicationState.Connected || StateLE == CommunicationState.Connected);
            }
        }

        /// <summary>
        /// Closes any link, then connects and reads on a thread of its own, since Connect and Read
        /// block.
        /// </summary>
        public void ConnectBonded(string address)
        {
            // A running discovery slows the connection down.
            MiscHelper.CancelBluetoothDiscovering(_context);

            lock (_lock)
            {
                // Closing first turns any previous read thread or GATT callback into a superseded
                // one before the new one is recorded.
                CloseLinks();
                _address = address;
                StateBonded = CommunicationState.Connecting;
                // The address goes to the thread as its argument, so a later connect that changes
                // _address does not affect it.
                _readThread = new Thread(ReadBonded) { IsBackground = true, Name = "CommunicationReadTask" };
                _readThread.Start(address);
            }
        }

        public void ConnectLE(string address)
        {
            lock (_lock)
            {
                CloseLinks();
                _address = address;
                StateLE = CommunicationState.Connecting;
                try
                {
                    _gattCallback = new GattCallback(this, address);
                    // With autoConnect false this is a direct attempt; the outcome arrives in
                    // OnConnectionStateChange.
                    _gatt = BluetoothAdapter.DefaultAdapter.GetRemoteDevice(address).ConnectGatt(_context, false, _gattCallback);
                }
                catch (Java.Lang.IllegalArgumentException)
                {
                    // An invalid address throws here; CloseLinks drops the Connecting state before
                    // the failure is reported.
                    CloseLinks();
                    Send(MsgConstant.MESSAGE_OPEN_FAILED, address);
                }
            }
        }

        public void Disconnect()
        {
            lock (_lock)
            {
                // No message follows; the read thread and the callback find they are no longer
                // current.
                CloseLinks();
            }
        }

        /// <summary>
        /// Writes the current settings on the open link; does nothing without one. Called from the
        /// UI thread and the handler thread.
        /// </summary>
        public void SendParameters()
        {
            lock (_lock)
            {
                if (StateBonded != CommunicationState.Connected && StateLE != CommunicationState.Connected)
                {
                    return;
                }

                byte[] bytes = BinarySerializer<BT_Parameters>.ToByteArray(A1207PacketCreator.CreatePacket(PacketType));

                if (StateBonded == CommunicationState.Connected)
                {
                    try
                    {
                        _socket.OutputStream.Write(bytes, 0, bytes.Length);
                        // On RFCOMM the written bytes are echoed to the handler at once; on LE,
                        // only when OnCharacteristicWrite reports the write.
                        Send(MsgConstant.MESSAGE_WRITE, bytes);
                    }
                    catch (Exception e) when (e is Java.IO.IOException || e is IOException)
                    {
                        // A broken link is reported by the reading thread.
                    }
                }
                else
                {
                    WriteLE(bytes);
                }
            }
        }

        public void Dispose()
        {
            Thread thread;
            lock (_lock)
            {
                // The thread is taken before CloseLinks clears the field, and it is joined after
                // the lock is released because the thread must take _lock itself to finish.
                // Closing the socket makes its blocking Connect or Read throw; the wait ends after
                // one second either way.
                thread = _readThread;
                CloseLinks();
            }
            thread?.Join(1000);
        }

        // Must hold _lock. Closes both links without a message, since the app asked for it.
        private void CloseLinks()
        {
            _readThread = null;
            if (_socket != null)
            {
                try
                {
                    _socket.Close();
                }
                catch (Java.IO.IOException)
                {
                }
                _socket = null;
            }

            _gattCallback = null;
            if (_gatt != null)
            {
                _gatt.Disconnect();
                _gatt.Close();
                _gatt = null;
            }
            _writeCharacteristic = null;
            _gattWriting = false;
            // A write waiting for the GATT queue is dropped with the link.
            _gattPending = null;

            StateBonded = CommunicationState.None;
            StateLE = CommunicationState.None;
        }

        private void ReadBonded(object state)
        {
            string address = (string)state;
            bool opened = false;
            try
            {
                BluetoothSocket socket = BluetoothAdapter.DefaultAdapter.GetRemoteDevice(address).CreateRfcommSocketToServiceRecord(SerialPortUuid);
                // A Disconnect or a new connect may have come while the socket was being created.
                // CloseLinks could not see this socket then, so the thread closes it itself.
                lock (_lock)
                {
                    if (_readThread != Thread.CurrentThread)
                    {
                        socket.Close();
                        return;
                    }
                    _socket = socket;
                }

                // Connect blocks outside the lock, so CloseLinks can close _socket meanwhile and
                // make it throw.
                socket.Connect();

                lock (_lock)
                {
                    // Superseded after connecting: CloseLinks has already closed the socket, so
                    // the thread just leaves.
                    if (_readThread != Thread.CurrentThread)
                    {
                        return;
                    }
                    StateBonded = CommunicationState.Connected;
                    opened = true;
                    // Bytes left from an earlier link could be read as the start of a frame, so
                    // the queue is emptied before reading.
                    ClearQueue();
                    Send(MsgConstant.MESSAGE_DEVICE_NAME, address);
                }

                Stream input = socket.InputStream;
                byte[] buffer = new byte[1024];
                int count;
                // A read of zero or fewer bytes ends the loop just as an exception does; both
                // reach the check below.
                while ((count = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    Receive(buffer, count);
                }
            }
            catch (Exception e) when (e is Java.IO.IOException || e is IOException || e is Java.Lang.IllegalArgumentException)
            {
            }

            // The link ended by itself only when no Disconnect or new connection came first.
            lock (_lock)
            {
                if (_readThread != Thread.CurrentThread)
                {
                    return;
                }
                CloseLinks();
                // For example, a failed Connect leaves opened false and reports
                // MESSAGE_OPEN_FAILED, while a Read that throws after connecting reports
                // MESSAGE_CONNECTION_LOST.
                Send(opened ? MsgConstant.MESSAGE_CONNECTION_LOST : MsgConstant.MESSAGE_OPEN_FAILED, address);
            }
        }

        // Must hold _lock. GATT runs one operation at a time, so a write asked for during another
        // waits for OnCharacteristicWrite, and only the newest waits.
        private void WriteLE(byte[] bytes)
        {
            if (_gattWriting)
            {
                _gattPending = bytes;
                return;
            }

            _writeCharacteristic.SetValue(bytes);
            // WriteCharacteristic returns whether the write started; when it did not, _gattWriting
            // stays false and the next write goes out at once.
            _gattWriting = _gatt.WriteCharacteristic(_writeCharacteristic);
        }

        private void ClearQueue()
        {
            lock (_readLock)
            {
                _queue.Clean();
            }
        }

        private void Receive(byte[] data, int count)
        {
            byte[] bytes = new byte[count];
            // Copied into an array of exactly count bytes, since the caller reuses its buffer for
            // the next Read.
            Buffer.BlockCopy(data, 0, bytes, 0, count);

            lock (_readLock)
            {
                if (!_queue.CanEnqueue(bytes))
                {
                    // When the new bytes do not fit, everything queued is dropped, a partial frame
                    // included, and the new bytes start a fresh queue.
                    _queue.Clean();
                }
                _queue.Enqueue(bytes);

                byte[] frame;
                // One chunk can complete several frames; each is posted in order.
                while ((frame = TakeFrame()) != null)
                {
                    Send(MsgConstant.MESSAGE_READ, frame);
                }
            }
        }

        /// <summary>
        /// Takes one whole frame off the queue: the start flag, then Size bytes counted from it.
        /// Bytes before a start flag are dropped; a partial frame stays until the rest arrives.
        /// </summary>
        private byte[] TakeFrame()
        {
            // The header read is the first Version_pos bytes; the start flag and the size are
            // parsed from it.
            int headerLength = A1207PacketParser.Version_pos;

            while (_queue.Used() >= headerLength)
            {
                _queue.Read(0, headerLength, out byte[] header);
                if (_startFlagParser.Parse(header).SequenceEqual(A1207PacketParser.StartFlag_bytes))
                {
                    int size = _sizeParser.Parse(header);
                    // A size below VectorBytes_pos cannot be a frame, so such a match is a false
                    // start and falls through to dropping one byte.
                    if (size >= A1207PacketParser.VectorBytes_pos)
                    {
                        // A valid header whose frame is not yet fully queued returns null and
                        // keeps the bytes. Size counts from the start flag, so Dequeue(size) takes
                        // the whole frame.
                        return _queue.CanDequeue(size) ? _queue.Dequeue(size) : null;
                    }
                }
                // Not a frame start here, so one byte is dropped and the next offset is tested.
                // For example, two junk bytes before a flag cost two passes.
                _queue.Dequeue(1);
            }

            return null;
        }

        private void Send(int what, Java.Lang.Object obj)
        {
            // Posts to the handler's thread and returns without waiting, so callers holding a lock
            // do not wait on the handler.
            _handler.ObtainMessage(what, obj).SendToTarget();
        }

        /// <summary>
        /// One callback per LE connection, so events of a link closed since are recognised and
        /// ignored.
        /// </summary>
        private class GattCallback : BluetoothGattCallback
        {
            private readonly CommunicationService _service;
            private readonly string _address;

            public GattCallback(CommunicationService service, string address)
            {
                _service = service;
                _address = address;
            }

            public override void OnConnectionStateChange(BluetoothGatt gatt, [GeneratedEnum] GattStatus status, [GeneratedEnum] ProfileState newState)
            {
                lock (_service._lock)
                {
                    if (_service._gattCallback != this)
                    {
                        return;
                    }

                    if (newState == ProfileState.Connected && status == GattStatus.Success)
                    {
                        // StateLE stays Connecting until OnServicesDiscovered finds the gauge's
                        // characteristics.
                        gatt.DiscoverServices();
                        return;
                    }

                    // Only a link that finished service discovery counts as opened, so a drop
                    // during discovery reports MESSAGE_OPEN_FAILED.
                    bool opened = _service.StateLE == CommunicationState.Connected;
                    _service.CloseLinks();
                    _service.Send(opened ? MsgConstant.MESSAGE_CONNECTION_LOST : MsgConstant.MESSAGE_OPEN_FAILED, _address);
                }
            }

            public override void OnServicesDiscovered(BluetoothGatt gatt, [GeneratedEnum] GattStatus status)
            {
                lock (_service._lock)
                {
                    if (_service._gattCallback != this)
                    {
                        return;
                    }

                    // A failed discovery leaves both characteristics null and so fails below.
                    BluetoothGattService service = (status == GattStatus.Success) ? gatt.GetService(GaugeServiceUuid) : null;
                    BluetoothGattCharacteristic dataCharacteristic = service?.GetCharacteristic(GaugeDataUuid);
                    BluetoothGattCharacteristic writeCharacteristic = service?.GetCharacteristic(GaugeWriteUuid);

                    // Without the gauge's service it is not a gauge.
                    if (dataCharacteristic == null || writeCharacteristic == null || !gatt.SetCharacteristicNotification(dataCharacteristic, true))
                    {
                        _service.CloseLinks();
                        _service.Send(MsgConstant.MESSAGE_OPEN_FAILED, _address);
                        return;
                    }

                    _service._writeCharacteristic = writeCharacteristic;
                    // Only now is the LE link Connected, so SendParameters can write through
                    // _writeCharacteristic.
                    _service.StateLE = CommunicationState.Connected;
                    _service.ClearQueue();
                    _service.Send(MsgConstant.MESSAGE_DEVICE_NAME, _address);
                }
            }

            public override void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic)
            {
                // Checked without _lock; Receive takes only _readLock.
                if (_service._gattCallback != this)
                {
                    return;
                }

                byte[] value = characteristic.GetValue();
                if (value != null)
                {
                    _service.Receive(value, value.Length);
                }
            }

            public override void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, [GeneratedEnum] GattStatus status)
            {
                lock (_service._lock)
                {
                    if (_service._gattCallback != this)
                    {
                        return;
                    }

                    // Cleared before the pending write is handled, so WriteLE below starts it
                    // instead of holding it again.
                    _service._gattWriting = false;
                    // Reported whatever the status, with the value the characteristic holds.
                    _service.Send(MsgConstant.MESSAGE_WRITE, characteristic.GetValue());

                    if (_service._gattPending != null)
                    {
                        byte[] pending = _service._gattPending;
                        _service._gattPending = null;
                        _service.WriteLE(pending);
                    }
                }
            }
        }
    }
}
