/*
 * Tests the link between the app and the simulated gauges found by address through RemotePeers.
 * The tests cover scanning and listing only A1207 gauges, an LE gauge that connects and then drops
 * or fails out of range, and Bluetooth being switched off, re-enabled or refused. They also check
 * that settings changed in the app reach the gauge. Steps starting with "gauge ADDRESS" or
 * "bluetooth" change the simulated side, and the checks read both the screen dump and what the
 * gauge recorded.
 */
using A1207.Host;
using Android.Bluetooth;
using Xunit;

namespace A1207.Tests
{
    public class ConnectivityTests
    {
        /// <summary>
        /// The paired gauge, shown as row 0 with serial 10421.
        /// </summary>
        private const string Paired = "00:1A:7D:DA:71:01";
        /// <summary>
        /// The LE gauge, which appears as row 2 with serial 20117 only when in range.
        /// </summary>
        private const string Le = "C4:4F:33:12:20:01";

        /// <summary>
        /// Gives the simulated gauge at an address so that tests can read the settings it received.
        /// </summary>
        private static Gauge GaugeAt(string address) => (Gauge)RemotePeers.Find(address);

        [Fact]
        public void DevicesPageListsOnlyA1207GaugesAndMarksTheConnectedOne()
        {
            using var app = new HostedApp();

            // With the LE gauge out of range, the scan lists only rows 0 and 1. Other devices,
            // such as a headset, are left out.
            string screen = app.Run("gauge " + Le + " range off", "tap image_refresh", "wait 1500", "show");

            Assert.Contains("row 1: \"A1207\" \"SN 10422\"", screen);
            Assert.DoesNotContain("row 2:", screen);
            Assert.DoesNotContain("Headset", screen);

            // With the LE gauge back in range, the scan adds row 2. Picking row 1 connects the
            // second paired gauge.
            screen = app.Run("gauge " + Le + " range on", "tap image_refresh", "wait 1500", "item listview_devices_list 1", "wait 600", "show");

            Assert.Contains("row 1: \"A1207\" \"SN 10422\" \"Device connected\"", screen);
            // The line end after the serial proves that row 2 carries no "Device connected" text.
            Assert.Contains("row 2: \"A1207\" \"SN 20117\"\n", screen);
        }

        [Fact]
        public void LeGaugeConnectsDropsAndFailsOutOfRange()
        {
            using var app = new HostedApp();

            // Row 2 is the LE gauge. Its connect shows a loading text, then its serial and a
            // reading of 05.00.
            string screen = app.Run("wait 1500", "item listview_devices_list 2", "wait 600", "tap image_tab_digit", "wait 400", "show");

            Assert.Contains("loading: \"Connecting…\"", screen);
            Assert.Contains("text_serial_number TextView \"SN 20117\"", screen);
            Assert.Contains("counter TextView \"05.00\"", screen);

            // The link drops: serial cleared, back on the Devices page.
            screen = app.Run("gauge " + Le + " range off", "wait 400", "show");

            Assert.Contains("text_current_page TextView \"Devices\"", screen);
            // An empty serial adds no flag, so the line ends right after "TextView".
            Assert.Contains("text_serial_number TextView\n", screen);

            // Tapped when out of range: the error toast, and the cleared target is not kept over
            // the rescan that follows.
            screen = app.Run("gauge " + Le + " range on", "tap image_refresh", "wait 1500", "gauge " + Le + " range off",
                "item listview_devices_list 2", "wait 600", "show");

            Assert.Contains("toast: \"Connection to the gauge failed\"", screen);
            // Row 2 must not remain listed once the failed target is dropped and the scan reruns.
            Assert.DoesNotContain("row 2:", screen);
        }

        [Fact]
        public void BluetoothOffAsksToEnableAndARefusalIsToldOf()
        {
            using var app = new HostedApp();

            // Bluetooth is switched off after the paired gauge has connected.
            string screen = app.Run("item listview_devices_list 0", "wait 600", "bluetooth off", "wait 400", "show");

            Assert.Contains("toast: \"Please turn Bluetooth on\"", screen);
            // The enable request is not refused here, so only the first toast appears.
            Assert.DoesNotContain("The app cannot work without Bluetooth", screen);
            Assert.Contains("text_serial_number TextView\n", screen);

            // The enable request was granted: a paired gauge connects again.
            screen = app.Run("item listview_devices_list 0", "wait 600", "show");

            Assert.Contains("text_serial_number TextView \"SN 10421\"", screen);

            // "bluetooth refuse" makes the next enable request fail, so both toasts are shown.
            screen = app.Run("bluetooth refuse", "bluetooth off", "wait 400", "show");

            Assert.Contains("toast: \"Please turn Bluetooth on\"", screen);
            Assert.Contains("toast: \"The app cannot work without Bluetooth\"", screen);
        }

        [Fact]
        public void SettingsChangedInTheAppReachTheGauge()
        {
            using var app = new HostedApp();

            // pref_measure_unit 2 is the inch unit: the gauge then gets Metric 0, and 10.01 mm
            // shows as 0.394.
            string screen = app.Run("item listview_devices_list 0", "wait 600", "tap image_tab_settings",
                "pref pref_measure_unit 2", "pref pref_gain 20", "wait 300", "tap image_tab_digit", "wait 400", "show");

            Assert.Equal(0, GaugeAt(Paired).LastSettings.Metric);
            Assert.Equal(20, GaugeAt(Paired).LastSettings.Gain);
            Assert.Contains("counter TextView \"0.394\"", screen);
            Assert.Contains("TextViewSignalLengthUnit TextView \"in\"", screen);
        }

        [Fact]
        public void PairedLinkResendsSettingsEachSeventhFrameSendsTheTabsTypeAndShowsTheBattery()
        {
            using var app = new HostedApp();
            Gauge gauge = GaugeAt(Paired);

            app.Run("item listview_devices_list 0", "wait 600");
            // The count is taken after the connect, so any later increase is a resend.
            int sent = gauge.SettingsReceived;
            string screen = app.Run("gauge " + Paired + " battery 20", "wait 1500", "show");

            // At least one more settings frame must arrive during the 1.5 s wait.
            Assert.True(gauge.SettingsReceived >= sent + 1, "no resend in 15 frames");
            Assert.Contains("image_battery ImageView image=battery_20", screen);

            // The A-scan tab must send a compression factor of 1, and the digit tab must send 0.
            app.Run("tap image_tab_ascan", "wait 100");
            Assert.Equal(1, gauge.LastSettings.VectorCompressionFactor);
            app.Run("tap image_tab_digit", "wait 100");
            Assert.Equal(0, gauge.LastSettings.VectorCompressionFactor);
        }
    }
}
