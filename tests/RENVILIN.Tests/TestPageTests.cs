using System.IO;
using System.Linq;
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
                Assert.False(main.Visible);
                var testPage = Application.OpenForms.OfType<TEST_Form>().Single();

                string status = null;
                ui.File(file).On<SweepForm>(f =>
                {
                    status = Ui.Find<Label>(f, "Statu_label").Text;
                    Ui.Click(f, "SAVE_BUTT");
                    Ui.Click(f, "Exit_button");
                });
                Ui.Click(testPage, "SWEEP_Button");

                Assert.Equal("STEP:2,MODE:ACW,SET1:0.100kV,SET2:1.000mA,TOTAL DATA:4", status);
                Assert.Equal(new[] { "Loading Complete.", "SAVE OK！" }, ui.Messages);
                Ui.Click(testPage, "RETURN_Button");
                Assert.True(main.Visible);
            });
            string[] lines = File.ReadAllLines(file);
            Assert.Equal(new[] { "TIME,VOLT,CURR", "0.100s,0.100kV,10.0uA", "0.200s,0.100kV,10.0uA",
                "0.300s,0.100kV,10.0uA", "0.400s,0.100kV,10.0uA" }, lines);
            File.Delete(file);
        }

        [Fact]
        public void Sweep_WithNoLoadedStep_SaysNoDataAndOpensNoWindow()
        {
            Ui.Run(ui =>
            {
                var main = Ui.Main();
                ui.Connect(main, "ASRL9::INSTR", "4", "2");
                var testPage = new TEST_Form();
                testPage.Show();
                Ui.Click(testPage, "SWEEP_Button");
                Assert.Equal(new[] { "No data." }, ui.Messages);
                Assert.Empty(Application.OpenForms.OfType<SweepForm>());
            });
        }
    }
}
