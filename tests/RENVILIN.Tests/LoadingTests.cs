/*
 * Checks the main window's Loading button against a simulated tester. A complete two-step load is
 * announced and unlocks Test Page until the grid changes. Each refused load leaves Test Page
 * locked and shows its own message, which Ui collects in the order the boxes appeared.
 */
using System.Windows.Forms;
using Xunit;

namespace RENVILIN.Tests
{
    public class LoadingTests
    {
        [Fact]
        public void Loading_TwoSteps_CompletesAndEnablesTestPageUntilAnEdit()
        {
            Ui.Run(ui =>
            {
                var main = ui.LoadTwoSteps("GPIB0::8::INSTR");
                Assert.Equal(new[] { "Loading Complete." }, ui.Messages);
                Assert.True(Ui.Find<Button>(main, "TEST_button").Enabled);
                // One entry is kept per loaded step.
                Assert.Equal(2, GlobalSettings.StepDataList.Count);

                // Editing any cell after a load locks Test Page again.
                Ui.Edit(Ui.Grid(main), 1, "Step_Name", "HV_2");
                Assert.False(Ui.Find<Button>(main, "TEST_button").Enabled);
                // The button is disabled, so its handler is invoked directly to see the refusal,
                // which follows the earlier loading message.
                Ui.ClickTestPage(main);
                Assert.Equal("The data has changed, Please loadind.", ui.Messages[1]);
            });
        }

        [Fact]
        public void Loading_RefusesWithoutStepsWithoutLinkAndOnAReadBackMismatch()
        {
            Ui.Run(ui =>
            {
                var main = Ui.Main();
                // The first LOAD has no rows, and the second has a row but no link, because Run
                // resets LinkStatus before each test.
                Ui.Click(main, "LOAD_Button");
                Ui.Click(main, "ADD_Button");
                Ui.Click(main, "LOAD_Button");

                ui.Connect(main, "TCPIP0::localhost::5025::SOCKET", "4", "2");
                // The tester's frequency read-back disagrees with what was sent to it.
                GlobalSettings.Session = new Rewritten(GlobalSettings.Session, (command, reply) => command.Contains("FREQ ?") ? "50\n" : reply);
                Ui.Click(main, "ADD_Button");
                Ui.Click(main, "LOAD_Button");

                Assert.Equal(new[] { "No configuration data.", "LINK Status is OFF.", "Line 1 Freq Setting Error." }, ui.Messages);
                // None of the three loads unlocks Test Page.
                Assert.False(Ui.Find<Button>(main, "TEST_button").Enabled);
            });
        }
    }
}
