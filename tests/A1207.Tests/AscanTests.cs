/*
 * Each test starts its own HostedApp, connects to the first listed gauge and opens the A-scan tab.
 * It then drives the app with scripted Run steps and checks the screen dumps that "show" returns,
 * a screenshot of the plot, or the files saved under the SD card. Run calls on one app continue
 * from the state the earlier calls left, so the steps in a test depend on their order. The tests
 * cover the reading and its unit, freeze, manual mode with gates and gain, the manual thickness
 * and saving a measurement.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using A1207Packet;
using CommunicationCommon;
using SkiaSharp;
using Xunit;

namespace A1207.Tests
{
    public class AscanTests
    {
        /// <summary>
        /// Picks row 0 of the devices list, the paired gauge with serial 10421 in the connectivity
        /// tests.
        /// </summary>
        private const string Connect = "item listview_devices_list 0";

        // Where the thickness marker (colorMarkers) lies across the plot's screenshot, 0..1.
        private static double MarkerAt(string png)
        {
            using var bitmap = SKBitmap.Decode(png);
            // Pixels are walked row by row, so for index i the x is i % Width and the y is i /
            // Width. Only pixels exactly equal to the marker colour are kept. For example, marker
            // pixels at x 480..500 in a 1000 px wide image average 490 and give 0.49.
            var xs = Enumerable.Range(0, bitmap.Width * bitmap.Height)
                .Where(i => bitmap.GetPixel(i % bitmap.Width, i / bitmap.Width) == new SKColor(0xE5, 0x39, 0x35))
                .Select(i => i % bitmap.Width).ToList();
            // Fails the test with a clear message when the marker is missing, instead of letting
            // Average throw on an empty list.
            Assert.NotEmpty(xs);
            return xs.Average() / bitmap.Width;
        }

        private static double Reading(string screen) =>
            double.Parse(Regex.Match(screen, "textResultValue TextView \"([0-9.]+)\"").Groups[1].Value, CultureInfo.InvariantCulture);

        private static BT_Parameters SavedFrame(HostedApp app)
        {
            // Reads the file named first by FilesWritten for the ascans folder and the pattern
            // "1*". Only its first 100 bytes are taken as the BT_Parameters frame.
            string bin = Path.Combine(app.SdCard, "A1207", "ascans", app.FilesWritten("ascans", "1*", 2).First());
            return BinarySerializer<BT_Parameters>.FromByteArray(File.ReadAllBytes(bin).Take(100).ToArray());
        }

        [Fact]
        public void PageShowsTheReadingCentredSwitchesUnitFreezesAndSwitchesMode()
        {
            using var app = new HostedApp();
            string png = Path.Combine(app.DataDir, "plot.png");

            string auto = app.Run(Connect, "wait 800", "tap image_tab_ascan", "wait 500", "show");
            // A long tap on the reading switches mm to inches: 10.01 mm / 25.4 = 0.394 in.
            string inch = app.Run("longtap textResult", "wait 500", "screenshot plot_ascan " + png, "show");
            // The first long tap freezes the display, so the gauge's new thickness of 12 must not
            // change the shown 0.394.
            string frozen = app.Run("longtap ascan_value", "gauge 00:1A:7D:DA:71:01 thickness 12", "wait 400", "show");
            // The second long tap unfreezes the display. 0.473 is 12.01 mm / 25.4, and 12.01 is
            // what the B-scan test shows for a gauge thickness of 12.
            string live = app.Run("longtap ascan_value", "wait 400", "show");
            // The mode icon only shows the mode; the method icon beside it switches it on a long press.
            string stillAuto = app.Run("longtap ImageViewControlIcon", "tap viewPepMethodWrapper", "show");
            string manual = app.Run("longtap viewPepMethodWrapper", "wait 300", "show");

            Assert.Contains("textResultValue TextView \"10.01\"", auto);
            Assert.Contains("textSpeedValue TextView \"5920\"", auto);
            Assert.Contains("textGainValue TextView \"5\"", auto);
            Assert.Contains("imageContact ImageView image=label_strong_contact", auto);
            Assert.Contains("textResultValue TextView \"0.394\"", inch);
            Assert.Contains("TextViewSetUpSpeedUnit TextView \"in/µs\"", inch);
            // The marker must lie near the middle of the plot, between 45% and 52% of the
            // screenshot width.
            Assert.InRange(MarkerAt(png), 0.45, 0.52);
            Assert.Contains("textResultValue TextView \"0.394\"", frozen);
            // The dump puts flags after the image name separated by spaces. Requiring a line end
            // right after icon_freeze proves that no "invisible" flag follows, so the icon is
            // shown.
            Assert.Contains("ImageViewFreezeModeIcon ImageView image=icon_freeze\n", frozen.Replace("\r", ""));
            Assert.Contains("textResultValue TextView \"0.473\"", live);
            Assert.Contains("ImageViewFreezeModeIcon ImageView image=icon_freeze invisible", live);
            // The line end rules out broadcast_transmission_manual: the long tap on the mode icon
            // and the short tap on the method wrapper left auto mode unchanged.
            Assert.Contains("ImageViewControlIcon ImageView image=broadcast_transmission\n", stillAuto.Replace("\r", ""));
            Assert.Contains("ImageViewControlIcon ImageView image=broadcast_transmission_manual", manual);
            Assert.Contains("buttonAlgorithm ImageButton image=icon_menu_algorithm_one_peak\n", manual.Replace("\r", ""));
        }

        [Fact]
        public void AFifthOfAnInchWindowIsDrawn()
        {
            using var app = new HostedApp();
            string png = Path.Combine(app.DataDir, "plot.png");

            // 0.2 in: steps of 0.08 in give too few ticks and 0.02 in too many.
            app.Run(Connect, "wait 800", "tap image_tab_settings", "pref pref_measure_unit 2", "pref pref_ascan_length 0.2",
                "tap image_tab_ascan", "wait 500", "screenshot plot_ascan " + png);

            // The thickness marker must still land near the centre, between 0.45 and 0.52 of the
            // width, with a 0.2 in window.
            Assert.InRange(MarkerAt(png), 0.45, 0.52);
        }

        [Fact]
        public void KeypadAndPlotGesturesInManualModeReachTheGauge()
        {
            using var app = new HostedApp();

            // Switches to manual mode before any gate or keypad step, because the gestures below
            // are checked only in that mode.
            app.Run(Connect, "wait 800", "tap image_tab_ascan", "wait 500", "longtap viewPepMethodWrapper", "wait 300");
            // Without two gates the gate button offers no choice.
            string onePeak = app.Run("longtap buttonGate", "show");
            // 0..10 mm on screen: the press puts gate 1 at 7..12 mm; the drag and arrows move it to 8.2..13.2.
            app.Run("touch plot_ascan longpress 1154 525", "wait 300", "touch plot_ascan drag 600 525 720 525", "tap buttonRight", "tap buttonRight");
            string algorithms = app.Run("tap buttonAlgorithm", "show");
            // Item 1 of the algorithm dialog is chosen first, and only after that does the long
            // tap on the gate button open a dialog.
            string gates = app.Run("dialog item 1", "wait 200", "longtap buttonGate", "show");
            string gate2 = app.Run("dialog item 1", "tap buttonGate", "tap buttonRight", "show");
            string gains = app.Run("longtap buttonZoomGain", "show");
            string gain = app.Run("dialog item 1", "tap buttonZoomGain", "tap buttonZoomGainMinus",
                "tap buttonZoomGainPlus", "tap buttonZoomGainPlus", "tap buttonZoomGainPlus", "wait 400", "show");
            app.Run("tap buttonResetGate", "dialog positive");

            // In one-peak mode the long tap on the gate button must open no dialog at all.
            Assert.DoesNotContain("dialog:", onePeak);
            Assert.Contains("item 1: image=icon_decoration_keypad_pulses_unselected", algorithms);
            Assert.Contains("item 1: image=icon_menu_gate2_unselected", gates);
            Assert.Contains("buttonGate CheckedButton image=icon_menu_gate2_selected checked", gate2);
            Assert.Contains("item 1: image=icon_menu_gain_unselected", gains);
            Assert.Contains("textGainValue TextView \"3\"", gain);
            Assert.Contains("buttonUp ShapedImageButton image=button_keypad_up disabled", gain);
            // The gauge echoes what the app sent: manual mode, gain, both gates (from the probe delay of 26.5 samples).
            BT_Parameters frame = SavedFrame(app);
            Assert.Equal(2, frame.Mode);
            Assert.Equal(3, frame.Gain);
            // The expected start is 26 samples plus 8.2 mm × 1e5 / 5920, which is about 138.5, so
            // about 164.5. A tolerance of ±2 samples allows for rounding.
            Assert.InRange((double)frame.StartFirstGate_samples, 26 + 8.2 * 1e5 / 5920 - 2, 26 + 8.2 * 1e5 / 5920 + 2);
            // The first gate must be 5 mm wide: 5 × 1e5 / 5920 ≈ 84.5 samples, checked within
            // 83..86.
            Assert.InRange(frame.EndFirstGate_samples - frame.StartFirstGate_samples, 83, 86);
            // The second gate starts close to the probe delay of 26.5 samples.
            Assert.InRange((int)frame.StartSecondGate_samples, 27, 30);
        }

        [Fact]
        public void ManualThicknessIsTheEchoDepthWithOneGateAndTheEchoDistanceWithTwo()
        {
            using var app = new HostedApp();

            // A 100 mm window (x = 16 + 11.98 px/mm) from the left edge shows several back-wall echoes.
            app.Run(Connect, "wait 800", "tap image_tab_settings", "pref pref_ascan_length 100", "tap image_tab_ascan",
                "longtap viewPepMethodWrapper", "wait 300");
            // Before any gate is placed on an echo, the reading is 0.
            string outside = app.Run("wait 300", "show");
            // Gate 1 on the second echo (20 mm), then gate 2 on the third (30 mm).
            string oneGate = app.Run("touch plot_ascan longpress 256 406", "wait 400", "show");
            // x 375 is about 30 mm (16 + 11.98 × 30 = 375.4). With two gates the reading is the
            // echo distance, 30 − 20 = 10 mm.
            string twoGates = app.Run("tap buttonAlgorithm", "dialog item 1", "longtap buttonGate", "dialog item 1",
                "tap buttonGate", "touch plot_ascan longpress 375 406", "wait 400", "show");
            // The dual probe, one gate on its first echo, over the full 0..200 mm range.
            string dual = app.Run("tap buttonAlgorithm", "dialog item 0", "tap image_tab_connect", "item listview_devices_list 1",
                "wait 800", "tap image_tab_ascan", "wait 300", "touch plot_ascan doubletap 600 100",
                "touch plot_ascan longpress 159 406", "wait 400", "show");

            // Noise moves the small later echoes by a hundredth or so.
            Assert.Equal(0, Reading(outside));
            // With one gate the reading is the depth of the second echo, 20 mm, within the ±0.05
            // noise margin.
            Assert.InRange(Reading(oneGate), 19.95, 20.05);
            Assert.InRange(Reading(twoGates), 9.95, 10.05);
            Assert.Contains("imagePepMethod ImageView image=pep_rs_method_1", dual);
            // The dual probe must read about 23.8 mm, within 23.75..23.85.
            Assert.InRange(Reading(dual), 23.75, 23.85);
        }

        [Fact]
        public void SavingNamesTheCellAndWritesPacketScreenshotAndCell()
        {
            using var app = new HostedApp();

            app.Run(Connect, "wait 800", "tap image_tab_ascan", "wait 500");
            // Frozen, the display saves nothing.
            string frozen = app.Run("longtap ascan_value", "tap buttonResetGate", "show", "longtap ascan_value", "wait 300");
            // Unfrozen, the same tap asks whether to save, naming the cell after which the
            // measurement goes.
            string first = app.Run("tap buttonResetGate", "show");
            app.Run("dialog positive");
            string[] files = app.FilesWritten("ascans", "1*", 2);
            // After one save the prompt names cell 1. "dialog negative" declines it, so only the
            // first measurement is saved.
            string second = app.Run("wait 200", "tap buttonResetGate", "show", "dialog negative");
            string cells = app.Run("tap image_tab_digit", "wait 300", "show");

            Assert.DoesNotContain("dialog:", frozen);
            Assert.Contains("message=\"Save the measurement after cell 0?\"", first);
            Assert.Contains("message=\"Save the measurement after cell 1?\"", second);
            // Exactly one .bin file is expected, and the screenshot must share its base name.
            string name = Path.GetFileNameWithoutExtension(files.Single(f => f.EndsWith(".bin")));
            Assert.Contains(name + ".png", files);
            Assert.Contains("row 0: \"1\" \"10.01 mm\" image=pep_ie_method_1", cells);
            // The whole .bin file is 3500 bytes, of which SavedFrame reads only the first 100.
            Assert.Equal(3500, new FileInfo(Path.Combine(app.SdCard, "A1207", "ascans", name + ".bin")).Length);
        }
    }
}
