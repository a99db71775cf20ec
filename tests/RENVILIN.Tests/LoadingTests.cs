using System.Windows.Forms;
using Ivi.Visa;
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
                Assert.Equal(2, GlobalSettings.StepDataList.Count);

                Ui.Edit(Ui.Grid(main), 1, "Step_Name", "HV_2");
                Assert.False(Ui.Find<Button>(main, "TEST_button").Enabled);
                Ui.ClickTestPage(main);
                Assert.Equal("The data has changed, Please loadind.", ui.Messages[1]);
            });
        }

        // A tester whose frequency read-back disagrees with what was sent to it.
        private class WrongFrequency : IMessageBasedSession, IMessageBasedRawIO
        {
            private readonly IMessageBasedSession tester;
            private bool frequencyAsked;
            public WrongFrequency(IMessageBasedSession tester) { this.tester = tester; }
            public IMessageBasedRawIO RawIO => this;
            public void Write(string message) { frequencyAsked = message.Contains("FREQ ?"); tester.RawIO.Write(message); }
            public string ReadString() { string reply = tester.RawIO.ReadString(); return frequencyAsked ? "50\n" : reply; }
            public void Clear() => tester.Clear();
            public void Dispose() => tester.Dispose();
        }

        [Fact]
        public void Loading_RefusesWithoutStepsWithoutLinkAndOnAReadBackMismatch()
        {
            Ui.Run(ui =>
            {
                var main = Ui.Main();
                Ui.Click(main, "LOAD_Button");
                Ui.Click(main, "ADD_Button");
                Ui.Click(main, "LOAD_Button");

                ui.Connect(main, "TCPIP0::localhost::5025::SOCKET", "4", "2");
                GlobalSettings.Session = new WrongFrequency(GlobalSettings.Session);
                Ui.Click(main, "ADD_Button");
                Ui.Click(main, "LOAD_Button");

                Assert.Equal(new[] { "No configuration data.", "LINK Status is OFF.", "Line 1 Freq Setting Error." }, ui.Messages);
                Assert.False(Ui.Find<Button>(main, "TEST_button").Enabled);
            });
        }
    }
}
