/*
 * Checks the first start and a restart of the hosted app: the page shown first, default settings
 * written on first start and kept on a second start in the same data folder, and a first-start
 * language taken from the phone's locale.
 */
using Android.Platform;
using Xunit;

namespace A1207.Tests
{
    public class StartTests
    {
        [Fact]
        public void FirstStartShowsTheDevicesPageWithTitleAndBattery()
        {
            using var app = new HostedApp();

            string screen = app.Run("show");

            Assert.Contains("activity: MainActivity", screen);
            Assert.Contains("text_current_page TextView \"Devices\"", screen);
            // Only the image name prefix is checked, not the battery level.
            Assert.Contains("image_battery ImageView image=battery_", screen);
        }

        [Fact]
        public void FirstStartWritesTheDefaultsAndASecondStartKeepsTheSettings()
        {
            string data;
            using (var app = new HostedApp())
            {
                data = app.DataDir;
                string settings = app.Run("tap image_tab_settings", "show");

                Assert.Contains("\"Language\" = \"en_US (English)\"", settings);
                // First-start defaults: English, millimetres, 0 dB gain, a 10 mm A-scan and 4 mm/s
                // recording.
                Assert.Contains("\"Units\" = \"1 (Millimetres)\"", settings);
                Assert.Contains("\"Gain\" = \"0\" : \"0 dB\"", settings);
                Assert.Contains("\"A-scan length\" = \"10.0\" : \"10.0 mm\"", settings);
                Assert.Contains("\"Recording speed\" = \"4 (4 mm/s)\"", settings);
                app.Run("pref pref_measure_unit 2", "pref pref_gain 30");
            }

            using var again = new HostedApp(data);
            // A restart opens on Devices again, while the changed settings remain.
            string screen = again.Run("show", "tap image_tab_settings", "show");

            Assert.Contains("text_current_page TextView \"Devices\"", screen);
            Assert.Contains("\"Units\" = \"2 (Inches)\"", screen);
            Assert.Contains("\"Gain\" = \"30\" : \"30 dB\"", screen);
        }

        [Fact]
        public void FirstStartOnARussianPhoneTakesRussian()
        {
            // The locale is set before the app starts, because only a first start takes it.
            Phone.SystemLocale = new Java.Util.Locale("ru", "RU");
            try
            {
                using var app = new HostedApp();

                string screen = app.Run("show", "tap image_tab_settings", "show");

                Assert.Contains("text_current_page TextView \"Устройства\"", screen);
                Assert.Contains("\"ru_RU (Русский)\"", screen);
            }
            finally
            {
                // Restored in finally so that later tests start in English even when an assertion
                // fails.
                Phone.SystemLocale = new Java.Util.Locale("en", "US");
            }
        }
    }
}
