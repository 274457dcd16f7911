/*
 * Turns messages posted to a Looper into calls on MainActivity, choosing the action from msg.What.
 * Received bytes are parsed into a Packet; its sample delay is stored in ApplicationCore before
 * the activity updates its display. Open-failed, connection-lost and connected messages carry a
 * device address string in msg.Obj. Write notifications are accepted and ignored.
 */
using System;
using A1207AndroidApp.Utils;
using Android.OS;
using Android.Util;
using Android.Widget;
using Java.Util;
using static Android.Resource;
using static System.Net.Mime.MediaTypeNames;

namespace A1207AndroidApp.Communication
{
    public class CommunicationHandler : Handler
    {
        private readonly MainActivity _activity;

        /// <summary>
        /// Android's parameterless Handler constructor binds to the looper of the thread that
        /// creates the handler.
        /// </summary>
        public CommunicationHandler(MainActivity activity) 
        {
            _activity = activity;
        }

        public CommunicationHandler(MainActivity activity, Looper looper) : base(looper)
        {
            _activity = activity;
        }


        public override void HandleMessage(Message msg)
        {
            switch (msg.What)
            {
                case MsgConstant.MESSAGE_READ:
                    // The cast requires msg.Obj to be a byte array for this message type; any
                    // other object throws InvalidCastException.
                    byte[] readBuf = (byte[])msg.Obj;
                    Packet packet = Packet.CreateFromBytes(readBuf);
                    // The delay is stored before UpdateParameters runs, so code reading
                    // ApplicationCore during the update already sees the new packet's value.
                    ApplicationCore.DeviceDelay_sample = packet.Delay_samples;
                    _activity.UpdateParameters(packet);
                    break;
                case MsgConstant.MESSAGE_OPEN_FAILED:
                    // For this and the next two cases, msg.Obj must be the device address as a
                    // string.
                    string failedAddress = (string)msg.Obj;
                    _activity.HandleDeviceFailed(failedAddress);
                    break;
                case MsgConstant.MESSAGE_CONNECTION_LOST:
                    string lostAddress = (string)msg.Obj;
                    LogHelper.Debug(_activity.GetText(Resource.String.device_disconnected) + ": " + lostAddress);
                    _activity.HandleDeviceLost(lostAddress);
                    break;
                case MsgConstant.MESSAGE_DEVICE_NAME:
                    string deviceAddress = (string)msg.Obj;
                    LogHelper.Debug(_activity.GetText(Resource.String.device_connected) + ": " + deviceAddress);
                    _activity.HandleDeviceConnected(deviceAddress);
                    break;
                case MsgConstant.MESSAGE_WRITE:
                    break;
            }

            // The base handler runs after the switch for every message, including codes not listed
            // above.
            base.HandleMessage(msg);
        }




    }
}
