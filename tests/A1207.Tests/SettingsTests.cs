/*
 * End-to-end tests of the Settings page in the hosted app. They cover how preferences are shown in
 * each unit, how values reach the gauge (checked by reading back a saved A-scan frame), the
 * material velocity list and its validation, language, persistence across restarts, the developer
 * section behind seven taps on the version plus a code, and debug replay of a picked file.
 */
using System.IO;
using System.Linq;
using A1207Packet;
using CommunicationCommon;
using Xunit;

namespace A1207.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// Waits for the device list to fill before picking row 0, then waits for frames.
        /// </summary>
        private static readonly string[] Connect = { "wait 800", "item listview_devices_list 0", "wait 800" };

        /// <summary>
        /// Seven taps on the version preference unlock the developer section.
        /// </summary>
        private static readonly string[] SevenVersionTaps = Enumerable.Repeat("pref pref_version", 7).ToArray();

        // Saves the A-scan measurement shown now; returns the saved frame's path relative to the sdcard.
        private static string SaveAscan(HostedApp app)
        {
            app.Run("tap image_tab_ascan", "wait 400", "tap buttonResetGate", "dialog positive");
            // Single fails if more than one .bin was saved.
            return Path.Combine("A1207", "ascans", app.FilesWritten("ascans", "*.bin", 1).Single());
        }

        [Fact]
        public void SettingsAreStoredAndReachTheConnectedGauge()
        {
            using var app = new HostedApp();
            app.Run(Connect);

            string settings = app.Run("tap image_tab_settings", "pref pref_measure_unit 2", "pref pref_tact_mode 2",
                "pref pref_gain 30", "pref pref_ascan_type 2", "pref pref_ascan_rectified on", "pref pref_ascan_length 0.5",
                "pref pref_bscan_type 1", "pref pref_bscan_speed 8", "show");

            Assert.Contains("\"Units\" = \"2 (Inches)\"", settings);
            // 5920 m/s is 5.92 mm/µs, and 5.92 / 25.4 = 0.2331 in/µs.
            Assert.Contains("\"Velocity\" : \"0.2331 in/µs\"", settings);
            Assert.Contains("\"Version\" : \"1.0\"", settings);
            Assert.Contains("\"Gain\" = \"30\" : \"30 dB\"", settings);
            Assert.Contains("\"Mode\" = \"2 (Manual)\"", settings);
            Assert.Contains("\"A-scan view\" = \"2 (Filled)\"", settings);
            Assert.Contains("\"Rectified signal\" = \"on\"", settings);
            Assert.Contains("\"A-scan length\" = \"0.50\" : \"0.50 in\"", settings);
            Assert.Contains("\"B-scan view\" = \"1 (Line)\"", settings);
            // Speed 8 is 8 mm/s, and 8 / 25.4 = 0.315, shown as 0.31 in/s.
            Assert.Contains("\"Recording speed\" = \"8 (0.31 in/s)\"", settings);

            // The saved measurement holds the gauge's frame, which echoes the settings it was sent.
            byte[] bytes = File.ReadAllBytes(Path.Combine(app.SdCard, SaveAscan(app)));
            // The first 100 bytes of the saved file are one BT_Parameters frame.
            var frame = BinarySerializer<BT_Parameters>.FromByteArray(bytes.Take(100).ToArray());
            // Units set to Inches (2) come back from the gauge as Metric 0.
            Assert.Equal(0, frame.Metric);
            Assert.Equal(2, frame.Mode);
            Assert.Equal(30, frame.Gain);
        }

        [Fact]
        public void VelocityListAddsEditsAndAppliesAMaterialAndTheGaugeFollows()
        {
            using var app = new HostedApp();
            app.Run(Connect);

            string noName = app.Run("tap image_tab_settings", "pref pref_velocity", "tap imageMenu", "tap save",
                "type editMaterialValue 3000", "dialog positive", "show");
            // Saving without a name marks the name field, and the dialog stays open for
            // correction.
            Assert.Contains("editMaterialName EditText error=\"This field is required\"", noName);

            string outOfRange = app.Run("type editMaterialName lead", "type editMaterialValue 12000", "dialog positive", "show");
            // 12000 lies outside the accepted 1000 to 9999 m/s.
            Assert.Contains("editMaterialValue EditNumber \"12000\" error=\"Velocity must be from 1000 to 9999 m/s\"", outOfRange);

            // A zero typed after the point stays, on the way to a value such as 2160.05.
            string decimals = app.Run("type editMaterialValue 2160.0", "show");
            Assert.Contains("editMaterialValue EditNumber \"2160.0\"", decimals);

            // The nine default materials fill rows 0 to 8, so the new material lands at row 9. It
            // is edited to 2200 and then applied.
            string list = app.Run("type editMaterialValue 2160", "dialog positive", "item listMaterial 9", "tap imageMenu",
                "tap edit", "type editMaterialValue 2200", "dialog positive", "tap imageMenu", "tap apply", "show");
            // The typed name "lead" is listed as "Lead".
            Assert.Contains("row 9: \"Lead\" \"2200 m/s\" (highlighted)", list);
            Assert.Contains("textMaterialValue TextView \"2200\"", list);

            // Leaving the list shows the applied velocity in the settings, and the Digital page's
            // velocity follows.
            string shown = app.Run("back", "show", "tap image_tab_digit", "wait 400", "show");
            Assert.Contains("\"Velocity\" : \"2200 m/s\"", shown);
            Assert.Contains("speed_value TextView \"2200\"", shown);
        }

        [Fact]
        public void MaterialListSurvivesARestartAndResetBringsBackTheDefaults()
        {
            string data;
            using (var app = new HostedApp())
            {
                data = app.DataDir;
                // Deletes the highlighted first material, "Steel", after confirming.
                app.Run("tap image_tab_settings", "pref pref_velocity", "tap imageMenu", "tap delete", "dialog positive", "back");
            }

            using var again = new HostedApp(data);
            string kept = again.Run("tap image_tab_settings", "pref pref_velocity", "show");
            // After the restart the list still lacks Steel, and the next material is first and
            // highlighted.
            Assert.Contains("row 0: \"Stainless steel\" \"5740 m/s\" (highlighted)", kept);
            Assert.DoesNotContain("\"Steel\"", kept);

            string reset = again.Run("tap imageMenu", "tap reset", "dialog positive", "show");
            // Reset restores the default list with Steel first again, through Acrylic at row 8.
            Assert.Contains("row 0: \"Steel\" \"5920 m/s\" (highlighted)", reset);
            Assert.Contains("row 8: \"Acrylic\"", reset);
        }

        [Fact]
        public void LanguageChosenInSettingsChangesTheTexts()
        {
            using var app = new HostedApp();

            // Tapping the tab again redraws the page in the new language.
            string russian = app.Run("tap image_tab_settings", "pref pref_app_language ru_RU", "tap image_tab_settings", "show");
            Assert.Contains("text_current_page TextView \"Настройки\"", russian);
            Assert.Contains("pref_app_language ListPreference \"Язык\" = \"ru_RU (Русский)\"", russian);

            string english = app.Run("pref pref_app_language en_US", "tap image_tab_settings", "show");
            Assert.Contains("text_current_page TextView \"Settings\"", english);
            Assert.Contains("pref_app_language ListPreference \"Language\" = \"en_US (English)\"", english);
        }

        [Fact]
        public void SevenTapsOnTheVersionShowDeveloperModeWhichTakesTheCode()
        {
            using var app = new HostedApp();

            // Only six taps on the version, which do not yet show the section.
            string six = app.Run(SevenVersionTaps.Skip(1).Prepend("tap image_tab_settings").Append("show").ToArray());
            Assert.DoesNotContain("pref_section_developer", six);

            string seven = app.Run("pref pref_version", "show");
            Assert.Contains("[Developer] pref_section_developer", seven);
            Assert.Contains("\"Developer mode\" = \"off\"", seven);

            // Switching developer mode on opens the code screen, and a wrong code stays there with
            // an error.
            string wrong = app.Run("pref pref_developer_enabled on", "type code_field 1111", "tap button_start", "show");
            Assert.Contains("activity: CodeScreenActivity", wrong);
            Assert.Contains("code_field AppCompatEditText \"1111\" error=\"Incorrect code\"", wrong);

            // Going back without the right code leaves developer mode off.
            Assert.Contains("\"Developer mode\" = \"off\"", app.Run("back", "show"));

            // Submitting the right code with the keyboard's done action returns to the main screen
            // with the mode on.
            string right = app.Run("pref pref_developer_enabled on", "type code_field 1234", "done code_field", "show");
            Assert.Contains("activity: MainActivity", right);
            Assert.Contains("\"Developer mode\" = \"on\"", right);
        }

        [Fact]
        public void DebugModeReplaysThePickedFileAndOffMeasuresAgain()
        {
            using var app = new HostedApp();
            app.Run(Connect);
            string saved = SaveAscan(app);
            File.WriteAllText(Path.Combine(app.SdCard, "notes.txt"), "notes");
            // A text file and a 50-byte copy of a saved frame, shorter than its 100-byte header,
            // for the two rejection toasts.
            File.WriteAllBytes(Path.Combine(app.SdCard, "damaged.bin"), File.ReadAllBytes(Path.Combine(app.SdCard, saved)).Take(50).ToArray());
            app.Run(SevenVersionTaps.Prepend("tap image_tab_settings").ToArray());

            Assert.Contains("toast: \"Wrong file type\"", app.Run("pref pref_debug_data", "pick notes.txt", "show"));
            Assert.Contains("toast: \"The file seems to be corrupted\"", app.Run("pref pref_debug_data", "pick damaged.bin", "show"));
            string picked = app.Run("pref pref_debug_data", "pick " + saved, "show");
            // A valid pick is shown as a path from the sdcard root.
            Assert.Contains("\"Debug data file\" : \"/" + saved + "\"", picked);

            string live = app.Run("gauge 00:1A:7D:DA:71:01 thickness 20", "tap image_tab_digit", "wait 400", "show");
            Assert.Contains("counter TextView \"20.01\"", live);

            string replay = app.Run("tap image_tab_settings", "pref pref_developer_enabled on", "type code_field 1234",
                "done code_field", "pref pref_debug_enabled on", "tap image_tab_digit", "wait 400", "show");
            // With debug on, the Digital page shows the replayed file's 10.01 instead of the live
            // 20.01.
            Assert.Contains("counter TextView \"10.01\"", replay);

            // Off starts measuring again: with no gauge pending, on the Devices page, where one is picked.
            string off = app.Run("tap image_tab_settings", "pref pref_debug_enabled off", "show");
            Assert.Contains("text_current_page TextView \"Devices\"", off);
            string measuring = app.Run(Connect.Append("tap image_tab_digit").Append("wait 400").Append("show").ToArray());
            // Reconnecting brings back the live reading.
            Assert.Contains("counter TextView \"20.01\"", measuring);
        }
    }
}
