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
            Assert.Contains("image_battery ImageView image=battery_", screen);
        }
    }
}
