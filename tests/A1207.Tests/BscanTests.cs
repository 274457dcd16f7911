/*
 * Each test connects to the first listed gauge, opens the B-scan tab and confirms its opening
 * dialog, then drives recording with scripted Run steps. The first test checks that recording
 * needs contact and follows the speed set, that stop ends recording, and how the cursor moves and
 * reads. It also checks that recreating the page ends recording. The second test checks that an
 * empty scan is not saved, and follows a saved scan through clearing, the viewer, its preview and
 * its deletion.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace A1207.Tests
{
    public class BscanTests
    {
        /// <summary>
        /// A command prefix for the simulated paired gauge; each step appends a command such as
        /// "contact off" or "thickness 12".
        /// </summary>
        private const string Gauge = "gauge 00:1A:7D:DA:71:01 ";

        [Fact]
        public void PlayRecordsAtTheSpeedSetStopEndsItAndTheCursorShowsItsReading()
        {
            using var app = new HostedApp();

            // Sets the B-scan speed to 10 before opening the tab, which is the ten readings a
            // second that the cursor steps below rely on.
            app.Run("item listview_devices_list 0", "wait 800", "tap image_tab_settings", "pref pref_bscan_speed 10",
                "tap image_tab_bscan", "dialog positive");
            // Without contact nothing is recorded.
            string noContact = app.Run(Gauge + "contact off", "tap button_bscan_startstop", "wait 300", "show");
            // Recording gets about 1 s of the default thickness, then 1 s of thickness 12, before
            // stop.
            app.Run(Gauge + "contact on", "wait 1000", Gauge + "thickness 12", "wait 1000", "tap button_bscan_startstop");
            // The thickness of 8 set after stop must not be recorded: the minimum stays 10.01 and
            // the maximum 12.01.
            string stopped = app.Run(Gauge + "thickness 8", "wait 400", "show");
            // Ten readings a second: reading 5 (x = 91 + 11.6 px a reading) is still 10 mm, reading 15 is 12 mm.
            string cursor = app.Run("touch bscan_plot longpress 149 400", "show");
            // Ten taps on the right arrow move the cursor from reading 5 to reading 15, which is
            // 12 mm.
            string moved = app.Run(Enumerable.Repeat("tap button_bscan_right", 10).Append("show").ToArray());
            // A press released off the arrow ends there: the cursor does not run on to the scan's start.
            string released = app.Run("touch button_bscan_left drag 48 48 400 48", "wait 1000", "show");
            // A language change recreates the page while it records: recording ends with the old page.
            string recreated = app.Run("tap button_bscan_startstop", "tap image_tab_settings", "pref pref_app_language ru_RU",
                "wait 500", "tap image_tab_bscan", "show");

            Assert.Contains("label_bscan_max_value TextView \"0.00\"", noContact);
            Assert.Contains("button_bscan_startstop ImageButton image=button_keypad_pause", noContact);
            Assert.Contains("label_bscan_min_value TextView \"10.01\"", stopped);
            Assert.Contains("label_bscan_max_value TextView \"12.01\"", stopped);
            Assert.Contains("button_bscan_startstop ImageButton image=button_keypad_play", stopped);
            Assert.Contains("button_bscan_cursor CheckedButton image=button_keypad_cursor_on checked", cursor);
            Assert.Contains("label_bscan_result_value TextView \"10.01\"", cursor);
            Assert.Contains("label_bscan_result_value TextView \"12.01\"", moved);
            Assert.Contains("label_bscan_result_value TextView \"12.01\"", released);
            Assert.Contains("button_bscan_startstop ImageButton image=button_keypad_play", recreated);
        }

        [Fact]
        public void SavedScanIsListedShownAndDeletedAndClearEmptiesThePage()
        {
            using var app = new HostedApp();
            string bscans = Path.Combine(app.SdCard, "A1207", "bscans");

            // Opening the B-scan tab shows a dialog, confirmed here before any recording.
            app.Run("item listview_devices_list 0", "wait 800", "tap image_tab_bscan", "dialog positive");
            // An empty scan is not saved.
            app.Run("tap button_bscan_write", "wait 300");
            // Writing an empty scan must not even create the bscans folder.
            Assert.False(Directory.Exists(bscans));
            app.Run("tap button_bscan_startstop", "wait 800", "tap button_bscan_startstop", "tap button_bscan_write");
            // Waits for two files, the .csv and the .png, in that order as asserted below.
            string[] saved = app.FilesWritten("bscans", "*", 2);
            // Item 0 of the write button's long-press dialog clears the page, so the maximum goes
            // back to 0.00.
            string cleared = app.Run("longtap button_bscan_write", "dialog item 0", "show");
            // Item 1 opens the viewer. Tapping delete there before any row is picked must show no
            // dialog.
            string viewer = app.Run("longtap button_bscan_write", "dialog item 1", "tap button_delete_bscan", "show");
            // After row 0 is picked, the preview shows and delete asks for confirmation.
            string shown = app.Run("item listview_bscans 0", "tap button_delete_bscan", "show");
            string deleted = app.Run("dialog positive", "show");

            string name = Path.GetFileNameWithoutExtension(saved[0]);
            Assert.Equal(new[] { name + ".csv", name + ".png" }, saved);
            Assert.Contains("label_bscan_max_value TextView \"0.00\"", cleared);
            Assert.Contains("activity: BscanViewActivity", viewer);
            // The viewer row shows a date and time, then Min and Max, both 10.01 mm because only
            // the default thickness was recorded.
            Assert.Matches("row 0: \"\\d{4}-\\d\\d-\\d\\d \\d\\d:\\d\\d:\\d\\d\" \"Min\" \"10.01 mm\" \"Max\" \"10.01 mm\"", viewer);
            Assert.DoesNotContain("dialog:", viewer);
            Assert.Contains("image_bscan_preview ImageView image=bitmap", shown);
            Assert.Contains("dialog: message=\"Delete the selected B-scan?\"", shown);
            Assert.DoesNotContain("row 0", deleted);
            Assert.Empty(Directory.GetFiles(bscans));
        }
    }
}
