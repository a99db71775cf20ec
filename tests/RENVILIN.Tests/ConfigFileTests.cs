/*
 * Tests saving and loading step files through the main window, driven by the Ui helper. The
 * round-trip test connects with PM 4, fills three rows, saves, clears with NEW and reopens. It
 * expects the same cells, a saved message then a Loaded message, and TEST_Check set to "1". The
 * error test writes two files whose data lines have 28 fields. It expects loading to stop at the
 * first bad line, keeping the rows read before it.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace RENVILIN.Tests
{
    public class ConfigFileTests
    {
        /// <summary>
        /// Null cells become "", so an empty cell in the grid before saving compares equal to the
        /// same cell read back from the file.
        /// </summary>
        private static string[][] Cells(DataGridView grid) =>
            grid.Rows.Cast<DataGridViewRow>()
                .Select(r => r.Cells.Cast<DataGridViewCell>().Select(c => c.Value?.ToString() ?? "").ToArray()).ToArray();

        [Fact]
        public void Save_ThenOpen_GivesBackTheSameSteps()
        {
            // A random file name in the temp folder keeps separate runs from sharing one file.
            string file = Path.Combine(Path.GetTempPath(), "steps_" + Path.GetRandomFileName() + ".cfg");
            Ui.Run(ui =>
            {
                var main = Ui.Main();
                var grid = Ui.Grid(main);
                ui.Connect(main, "ASRL1::INSTR", "4", "2");
                for (int i = 0; i < 3; i++) Ui.Click(main, "ADD_Button");
                Ui.Edit(grid, 1, "Function", "IR");
                Ui.Edit(grid, 2, "Function", "GB");
                Ui.Edit(grid, 0, "Step_Name", "HV_1");
                var saved = Cells(grid);

                ui.File(file);
                Ui.Click(main, "SAVE_Button");
                string[] lines = File.ReadAllLines(file);
                // One header line plus one line per row: 1 + 3 = 4.
                Assert.Equal(4, lines.Length);
                Assert.StartsWith("Step,Step_Name,Function,Freq(Hz),Value,Unit,", lines[0]);

                // The grid is cleared before opening, so the equality below proves the rows came
                // back from the file and not from the earlier edits.
                Ui.Click(main, "NEW_Button");
                ui.File(file);
                Ui.Click(main, "OPEN_Button");
                Assert.Equal(saved, Cells(grid));
                Assert.Equal(new[] { "saved: " + file, "Loaded: " + file }, ui.Messages);
                Assert.Equal("1", GlobalSettings.TEST_Check);
            });
            File.Delete(file);
        }

        [Fact]
        public void Open_StopsAtABadLineWithItsMessage()
        {
            // The header is 28 placeholder fields, so the test expects only the data lines to be
            // checked.
            string header = string.Join(",", Enumerable.Repeat("H", 28));
            string gb = "1,,GB,60,3.00,A,100.0,m ohm,0,m ohm,0,m ohm,,0.3,,,0.5,,,,,OFF,OFF,,,,,0.0";
            string acw = "1,,ACW,60,0.100,kV,1.000,mA,0.000,mA,0.000,mA,0.1,0.3,0.0,0.0,0.5,00,OFF,1.000,NORMAL,ON,OFF,OFF,OFF,,,";
            string fields = Path.Combine(Path.GetTempPath(), "fields_" + Path.GetRandomFileName() + ".cfg");
            string model = Path.Combine(Path.GetTempPath(), "model_" + Path.GetRandomFileName() + ".cfg");
            File.WriteAllLines(fields, new[] { header, acw, "2,,ACW" });
            File.WriteAllLines(model, new[] { header, gb });
            Ui.Run(ui =>
            {
                var main = Ui.Main();
                var grid = Ui.Grid(main);
                ui.Connect(main, "ASRL1::INSTR", "1", "2");
                ui.File(fields);
                Ui.Click(main, "OPEN_Button");
                Assert.Equal(1, grid.Rows.Count);
                ui.File(model);
                Ui.Click(main, "OPEN_Button");
                // With PM 1 the test expects GB to be rejected at its first data line. Zero rows
                // also shows that opening drops the row loaded from the previous file.
                Assert.Equal(0, grid.Rows.Count);
                Assert.Equal(new[] {
                    "Line 2 Wrong number of data fields, loading stopped.", "Loaded: " + fields,
                    "Line 1 Function 「GB」Illegal, stop loading.", "Loaded: " + model }, ui.Messages);
            });
            File.Delete(fields);
            File.Delete(model);
        }
    }
}
