/*
 * Keeps app-wide static state: a communication service and the current measurement and B-scan
 * data. The connection properties report false until InitService creates the service, whose
 * handler runs on its own started thread. DisposeService disposes the service and clears it.
 */
using A1207AndroidApp.Communication;
using A1207AndroidApp.Measures;
using A1207AndroidApp.Utils;
using Android.App;
using Android.OS;
using Android.Runtime;
using System;

namespace A1207AndroidApp
{
    [Application(AllowBackup = false)]
    public class ApplicationCore : Android.App.Application
    {
        public ApplicationCore(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }

        public static CommunicationService Service;
        public static MeasureData CurrentData;
        public static MeasureBscan CurrentBscan;

        public static double DeviceDelay_sample;

        public static bool HasService { get { return Service != null; } }
        /// <summary>
        /// True when either the bonded link or the LE link is connected.
        /// </summary>
        public static bool IsServiceConnected { get { return HasService && (Service.StateBonded == CommunicationState.Connected || Service.StateLE == CommunicationState.Connected); } }
        public static bool IsServiceConnectedBonded { get { return HasService && Service.StateBonded == CommunicationState.Connected; } }
        public static void InitService(MainActivity context)
        {
            HandlerThread handlerThread = new HandlerThread("CommunicationHandlerTask");
            // The thread must be started before its Looper is read for the handler.
            handlerThread.Start();
            Service = new CommunicationService(context, new CommunicationHandler(context, handlerThread.Looper));
        }
        public static void DisposeService()
        {
            if (HasService)
            {
                Service.Dispose();
                // Clearing the field makes a repeated call do nothing.
                Service = null;
            }
        }
    }
}
