/*
 * Drives Test Page and its sweep window against the simulated tester. A sweep is shown and its
 * records are saved to a text file. The plot tools are used with currents rewritten to amps, and a
 * sweep with nothing loaded is refused. Work inside the sweep window is queued with ui.On before
 * SWEEP_Button is clicked. Ui's timer runs it once the window opens, and the assertions after the
 * click read what it captured. Output paths are unique in the temp folder and are deleted after
 * checking.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace RENVILIN.Tests
{
    public class TestPageTests
    {
        [Fact]
        public void TestPage_SweepPlotsAndSavesTheRecords()
        {
            string file = Path.Combine(Path.GetTempPath(), "sweep_" + Path.GetRandomFileName() + ".txt");
            Ui.Run(ui =>
            {
                var main = ui.LoadTwoSteps("USB0::0x1234::0x5678::SIM01::INSTR");
                Ui.Click(main, "TEST_button");
                // Opening Test Page hides the main window until RETURN is clicked.
                Assert.False(main.Visible);
                var testPage = Application.OpenForms.OfType<TEST_Form>().Single();

                string status = null;
                // The queued path answers the save dialog that SAVE_BUTT opens.
                ui.File(file).On<SweepForm>(f =>
                {
                    status = Ui.Find<Label>(f, "Status_label").Text;
                    Ui.Click(f, "SAVE_BUTT");
                    Ui.Click(f, "Exit_button");
                });
                Ui.Click(testPage, "SWEEP_Button");

                // The status names step 2 of the loaded pair and counts its four records.
                Assert.Equal("STEP:2,MODE:ACW,SET1:0.100kV,SET2:1.000mA,TOTAL DATA:4", status);
                Assert.Equal(new[] { "Loading Complete.", "SAVE OK！" }, ui.Messages);
                Ui.Click(testPage, "RETURN_Button");
                Assert.True(main.Visible);
            });
            // The file is read after Run returns. It holds a header line, then one record per
            // 0.100 s, four in all, as TOTAL DATA reported.
            string[] lines = File.ReadAllLines(file);
            Assert.Equal(new[] { "TIME,VOLT,CURR", "0.100s,0.100kV,10.0uA", "0.200s,0.100kV,10.0uA",
                "0.300s,0.100kV,10.0uA", "0.400s,0.100kV,10.0uA" }, lines);
            File.Delete(file);
        }

        [Fact]
        public void SweepTools_AutoscaleCursorImageAndRefresh()
        {
            string image = Path.Combine(Path.GetTempPath(), "plot_" + Path.GetRandomFileName() + ".png");
            Ui.Run(ui =>
            {
                var main = ui.LoadTwoSteps("TCPIP0::localhost::5025::SOCKET");
                // The tester reports its sweep currents in amps, with no unit prefix.
                GlobalSettings.Session = new Rewritten(GlobalSettings.Session, (command, reply) => reply.Replace("10.0uA", "0.0000100A"));
                Ui.Click(main, "TEST_button");
                var testPage = Application.OpenForms.OfType<TEST_Form>().Single();
                ScottPlot.Plot plot = null;
                string cursor = null, readouts = null;
                double autoscaledTop = 0, refreshedTop = 0;
                // The single queued path answers the image save dialog.
                ui.File(image).On<SweepForm>(f =>
                {
                    var plotControl = Ui.Find<ScottPlot.WinForms.FormsPlot>(f, "formsPlot1");
                    plot = plotControl.Plot;
                    plotControl.Refresh();
                    Ui.Click(f, "Auto_button");
                    autoscaledTop = plot.Axes.Left.Max;
                    Ui.Click(f, "CrosshairToggleButton");
                    cursor = Ui.Find<Button>(f, "CrosshairToggleButton").Text;
                    // With the crosshair on, a mouse move over the plot updates the two private
                    // readout texts, which are read back by reflection; each holds a number with
                    // three decimals.
                    typeof(Control).GetMethod("OnMouseMove", BindingFlags.Instance | BindingFlags.NonPublic)
                        .Invoke(plotControl, new object[] { new MouseEventArgs(MouseButtons.None, 0, 600, 300, 0) });
                    var left = (ScottPlot.Plottables.Text)typeof(SweepForm).GetField("leftText", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(f);
                    var right = (ScottPlot.Plottables.Text)typeof(SweepForm).GetField("rightText", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(f);
                    readouts = left.LabelText + "|" + right.LabelText;
                    Ui.Click(f, "Save_Image_button");
                    // Refresh sets the left axis back to a fixed top of 1.2 and changes the
                    // crosshair button's text.
                    Ui.Click(f, "Refresh_Button");
                    refreshedTop = plot.Axes.Left.Max;
                    cursor += "|" + Ui.Find<Button>(f, "CrosshairToggleButton").Text;
                    Ui.Click(f, "Exit_button");
                });
                Ui.Click(testPage, "SWEEP_Button");

                var lines = plot.GetPlottables().OfType<ScottPlot.Plottables.Scatter>().ToList();
                // The plot holds two scatter lines and one horizontal line.
                Assert.Equal(2, lines.Count);
                // The current line, added first, scales amps to the limit's milliamps: 0.0000100A plots as 0.01 mA.
                Assert.All(lines[0].Data.GetScatterPoints().Skip(1), p => Assert.Equal(0.01, p.Y, 9));
                Assert.Single(plot.GetPlottables().OfType<ScottPlot.Plottables.HorizontalLine>());
                Assert.Equal("Cursor Off|Cursor On", cursor);
                Assert.Matches(@"^-?\d+\.\d{3}\|-?\d+\.\d{3}$", readouts);
                // Autoscale fits the 0.01 mA points, so its top lies between 0.01 and 0.1, well
                // below the 1.2 that Refresh sets.
                Assert.InRange(autoscaledTop, 0.01, 0.1);
                Assert.Equal(1.2, refreshedTop, 6);
                // The last box reports the saved image path.
                Assert.Equal("已儲存：" + image, ui.Messages.Last());
            });
            byte[] png = File.ReadAllBytes(image);
            // The file begins with the PNG signature bytes.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.Take(4));
            File.Delete(image);
        }

        [Fact]
        public void Sweep_WithNoLoadedStep_SaysNoDataAndOpensNoWindow()
        {
            Ui.Run(ui =>
            {
                var main = Ui.Main();
                // A link is made, but no step is added or loaded, and Test Page is opened
                // directly.
                ui.Connect(main, "ASRL9::INSTR", "4", "2");
                var testPage = new TEST_Form();
                testPage.Show();
                Ui.Click(testPage, "SWEEP_Button");
                // Sweep refuses with a message and opens no sweep window.
                Assert.Equal(new[] { "No data." }, ui.Messages);
                Assert.Empty(Application.OpenForms.OfType<SweepForm>());
            });
        }
    }
}
