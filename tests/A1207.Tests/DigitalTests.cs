/*
 * Tests of the Digital page, run as command scripts in the hosted app. Each test starts the app,
 * connects a device from the list, changes what the simulated gauge reports with "gauge" commands
 * and checks the text that "show" prints. One test quits and then starts a second app on the same
 * data folder, to check that readings are written to a CSV and read back. Another test saves
 * A-scans, opens them in the viewer and checks its screenshots with Plot, which counts the pixels
 * of the trace colour and finds where the marker lies.
 */
using System.IO;
using System.Linq;
using SkiaSharp;
using Xunit;

namespace A1207.Tests
{
    public class DigitalTests
    {
        /// <summary>
        /// Address used by the "gauge" commands to pick the simulated gauge whose readings change.
        /// </summary>
        private const string Gauge = "00:1A:7D:DA:71:01";

        /// <summary>
        /// Starts a fresh app, picks device row 0, waits for frames to arrive and opens the Digital
        /// tab. The caller disposes the app, which quits it.
        /// </summary>
        private static HostedApp ConnectedOnDigital()
        {
            var app = new HostedApp();
            app.Run("item listview_devices_list 0", "wait 800", "tap image_tab_digit", "wait 400");
            return app;
        }

        [Fact]
        public void DigitalPageFollowsTheGaugeAndLongPressOnTheTitleSwitchesMmAndInch()
        {
            using var app = ConnectedOnDigital();

            // The gauge's thickness is shown with two decimals, and its velocity and gain come
            // from the same frame.
            string screen = app.Run("gauge " + Gauge + " thickness 12.5", "wait 400", "show");
            Assert.Contains("counter TextView \"12.50\"", screen);
            Assert.Contains("speed_value TextView \"5920\"", screen);
            Assert.Contains("gain_value TextView \"5\"", screen);
            Assert.Contains("image_pep_method ImageView image=pep_ie_method_1", screen);
            Assert.Contains("image_contact ImageView image=label_strong_contact", screen);

            // A long press toggles to inches: 12.5 mm / 25.4 = 0.4921..., shown with three
            // decimals as "0.492".
            screen = app.Run("longtap text_counter", "wait 400", "show");
            Assert.Contains("counter TextView \"0.492\"", screen);
            Assert.Contains("TextViewSignalLengthUnit TextView \"in\"", screen);

            screen = app.Run("gauge " + Gauge + " contact off", "wait 400", "show");
            // Without contact the counter shows zeros rather than the last thickness.
            Assert.Contains("counter TextView \"00.00\"", screen);
            Assert.Contains("image_contact ImageView image=label_no_contact", screen);

            // The second long press returns to mm, and the unit stays mm after reconnecting to
            // device row 1, whose frames show the rs probe image instead of ie.
            screen = app.Run("longtap text_counter", "tap image_tab_connect", "item listview_devices_list 1", "wait 800",
                "tap image_tab_digit", "wait 400", "show");
            Assert.Contains("TextViewSignalLengthUnit TextView \"mm\"", screen);
            Assert.Contains("image_pep_method ImageView image=pep_rs_method_1", screen);
        }

        [Fact]
        public void MeasureSavesCellsAndTheMenusEditAndDeleteAfterConfirmation()
        {
            using var app = ConnectedOnDigital();

            // Two readings, then the first overwritten in edit mode.
            string screen = app.Run("tap measure_button_measure", "gauge " + Gauge + " thickness 12.5", "wait 300",
                "tap measure_button_measure", "item listview_cells 0", "tap image_menu_cell", "tap button_edit",
                "gauge " + Gauge + " thickness 7.5", "wait 300", "tap measure_button_measure", "show");
            // The trailing newline makes the match exact, so a longer image name would not pass.
            // The cell stays in edit mode after the measurement.
            Assert.Contains("image_cell_edit ImageView image=icon_edit\n", screen);
            // In edit mode the measurement overwrites the selected row 0 instead of adding a row,
            // and that row stays highlighted.
            Assert.Contains("row 0: \"1\" \"7.50 mm\" image=pep_ie_method_1 (highlighted)", screen);
            Assert.Contains("row 1: \"2\" \"12.50 mm\"", screen);

            // Delete the cell: No keeps it, Yes removes it.
            screen = app.Run("tap image_menu_cell", "tap button_edit", "tap image_menu_cell", "tap button_delete",
                "dialog negative", "show");
            // Answering No leaves both rows in place.
            Assert.Contains("row 1: \"2\" \"12.50 mm\"", screen);
            screen = app.Run("tap image_menu_cell", "tap button_delete", "dialog positive", "show");
            // Deleting row 0 renumbers the remaining cell as "1" and highlights it.
            Assert.Contains("row 0: \"1\" \"12.50 mm\" image=pep_ie_method_1 (highlighted)", screen);
            Assert.DoesNotContain("7.50 mm", screen);

            // A second group, selected by its row, takes the next reading.
            screen = app.Run("tap image_menu_group", "tap button_add_group", "item listview_groups 1",
                "tap measure_button_measure", "show");
            // The second column is the group's cell count. The newline shows that group 1 is no
            // longer highlighted.
            Assert.Contains("row 0: \"1\" \"1\"\n", screen);
            Assert.Contains("row 1: \"2\" \"1\" (highlighted)", screen);

            screen = app.Run("tap image_menu_group", "tap button_delete_group", "dialog positive", "show");
            // Deleting the selected group 2 moves the selection back to group 1.
            Assert.Contains("row 0: \"1\" \"1\" (highlighted)", screen);
            Assert.DoesNotContain("row 1:", screen);

            screen = app.Run("tap image_menu_cell", "tap button_delete_all_cell", "dialog positive", "show");
            // Deleting every cell keeps the group, now holding 0 cells.
            Assert.Contains("row 0: \"1\" \"0\" (highlighted)", screen);

            screen = app.Run("tap image_menu_group", "tap button_delete_all_group", "dialog positive", "show");
            Assert.DoesNotContain("row 0:", screen);
        }

        [Fact]
        public void ReadingsAreWrittenOnQuitAndReadBackOnTheNextStart()
        {
            string dataDir;
            using (var app = ConnectedOnDigital())
            {
                app.Run("tap measure_button_measure", "tap image_menu_group", "tap button_add_group", "item listview_groups 1",
                    "gauge " + Gauge + " thickness 12.5", "wait 300", "tap measure_button_measure");
                dataDir = app.DataDir;
            }
            // Readings are stored under the app's sdcard folder in the data folder, which outlives
            // the first app.
            string csv = Path.Combine(dataDir, "sdcard", "A1207", "ascans", "data_v3.csv");
            string[] lines = File.ReadAllLines(csv);
            // Three lines, the last holding the one reading of group 2, followed by velocity and
            // unit.
            Assert.Equal(3, lines.Length);
            Assert.StartsWith("2;1;12.5;5920;mm;", lines[2]);
            // A line of too few fields is skipped on reading.
            File.AppendAllText(csv, "3;1;9\n");

            // A second app on the same data folder reads the CSV back at start, without connecting
            // a gauge.
            using var again = new HostedApp(dataDir);
            string screen = again.Run("tap image_tab_digit", "item listview_groups 1", "show");
            Assert.Contains("row 0: \"1\" \"1\"\n", screen);
            Assert.Contains("row 1: \"2\" \"1\" (highlighted)", screen);
            // The appended short line "3;1;9" would have made a third group, but it is skipped.
            Assert.DoesNotContain("row 2:", screen);
            Assert.Contains("row 0: \"1\" \"12.50 mm\" image=pep_ie_method_1 (highlighted)", screen);
        }

        [Fact]
        public void CellMenuOpensTheAscanViewerOnTheSelectedCellsSavedAscan()
        {
            using var app = new HostedApp();
            string png = Path.Combine(app.DataDir, "plot.png");
            // Resetting the gate on the A-scan tab and confirming saves the current A-scan, and
            // FilesWritten waits until its PNG exists.
            app.Run("item listview_devices_list 0", "wait 800", "tap image_tab_ascan", "wait 400",
                "tap buttonResetGate", "dialog positive");
            app.FilesWritten("ascans", "*.png", 1);
            // File names are seconds: the second save is a second later.
            app.Run("gauge " + Gauge + " thickness 30", "wait 1000", "tap buttonResetGate", "dialog positive");
            app.FilesWritten("ascans", "*.png", 2);
            app.Run("tap image_tab_digit");

            // The cell menu opens the viewer on the highlighted cell, which is the latest reading
            // of 30.
            string screen = app.Run("tap image_menu_cell", "tap button_ascan", "show", "screenshot plot_ascan " + png);
            Assert.Contains("activity: AscanViewActivity", screen);
            Assert.Contains("textResultValue TextView \"30.01\"", screen);
            var (trace30, marker30) = Plot(png);

            // Picking row 0 in the viewer switches to the first saved scan, whose result is 10.01.
            screen = app.Run("item listview_cells 0", "show", "screenshot plot_ascan " + png);
            Assert.Contains("textResultValue TextView \"10.01\"", screen);
            var (trace10, marker10) = Plot(png);
            Assert.True(trace30 > 500 && trace10 > 500, $"trace pixels {trace30}, {trace10}");
            // The thicker result puts the marker more than 50 pixels further right. A marker x of
            // 0 would mean no marker pixels were found.
            Assert.True(marker10 > 0 && marker30 > marker10 + 50, $"marker x {marker10} -> {marker30}");

            // Leaving through the toolbar keeps the cell last viewed (row 0) selected on the main
            // screen.
            screen = app.Run("tap toolbar", "show");
            Assert.Contains("activity: MainActivity", screen);
            Assert.Contains("row 0: \"1\" \"10.01 mm\" image=pep_ie_method_1 (highlighted)", screen);

            // A scan saved in mm, viewed in inches, lies where it lay (the axis spans the same range).
            screen = app.Run("longtap text_counter", "tap image_menu_cell", "tap button_ascan", "show", "screenshot plot_ascan " + png);
            // 10.01 mm / 25.4 = 0.394, shown as "0.39".
            Assert.Contains("textResultValue TextView \"0.39\"", screen);
            var (traceInch, markerInch) = Plot(png);
            Assert.True(traceInch > 500 && System.Math.Abs(markerInch - marker10) < 5, $"inch: trace {traceInch}, marker x {markerInch} vs {marker10}");
        }

        // Pixels of the trace colour, and the mean x of the marker colour's pixels (0 without marker).
        private static (int Trace, double MarkerX) Plot(string png)
        {
            // Reads the screenshot the "screenshot" command wrote to disk.
            using var bitmap = SKBitmap.Decode(png);
            int trace = 0;
            var marker = Enumerable.Empty<int>().ToList();
            for (int y = 0; y < bitmap.Height; y++)
            {
                for (int x = 0; x < bitmap.Width; x++)
                {
                    var c = bitmap.GetPixel(x, y);
                    // The trace is strongly blue with little red. The marker is strongly red. The
                    // trace test runs first, so a pixel is never counted twice, and pixels of any
                    // other colour are ignored.
                    if (c.Blue > 180 && c.Red < 90 && c.Green < 170)
                        trace++;
                    else if (c.Red > 180 && c.Green < 100 && c.Blue < 100)
                        marker.Add(x);
                }
            }
            // The mean x of all marker pixels serves as the marker position. It is 0 when none
            // were found.
            return (trace, marker.Count == 0 ? 0 : marker.Average());
        }
    }
}
