/*
 * Checks the interface dialog against SimulatedTester through the main window. A TCPIP resource
 * with PM 5 should give a green LINK OK, the model and resource in the status bar, and the TCPIP
 * interface type. It should also leave only DCW and IR in the Function column. A resource with an
 * unknown prefix should give exactly one Connection failed message, a red LINK OFF, LinkStatus
 * false and no session.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace RENVILIN.Tests
{
    public class InterfaceTests
    {
        [Fact]
        public void InterfaceSetting_ConnectsToSimulatedTester()
        {
            Ui.Run(ui =>
            {
                var main = Ui.Main();
                ui.Connect(main, "TCPIP0::localhost::5025::SOCKET", "5", "2");

                var link = main.MainMenuStrip.Items[1];
                Assert.Equal("LINK OK", link.Text);
                Assert.Equal(Color.Green, link.ForeColor);
                var status = main.Controls.OfType<StatusStrip>().Single().Items;
                // HT-SIM5 is the second comma-separated field of the simulated *IDN? reply, which
                // the dialog takes as the model.
                Assert.Equal(" | HT-SIM5", status["toolStripStatusLabel_Model"].Text);
                Assert.Equal(" | TCPIP0::localhost::5025::SOCKET", status["toolStripStatusLabel_COM"].Text);
                Assert.Equal(GlobalSettings.VisaInterfaceType.TCPIP, GlobalSettings.CurrentVisaInterface);
                var function = (DataGridViewComboBoxColumn)Ui.Find<DataGridView>(main, "dataGridView1").Columns["Function"];
                Assert.Equal(new[] { "DCW", "IR" }, function.Items.Cast<string>());
            });
        }

        [Fact]
        public void InterfaceSetting_UnknownResource_GivesErrorAndLinkOff()
        {
            Ui.Run(ui =>
            {
                var main = Ui.Main();
                // NOSUCH matches none of the ASRL, GPIB, TCPIP or USB prefixes, so
                // GlobalResourceManager.Open throws and the dialog's catch branch runs.
                ui.Connect(main, "NOSUCH::1::INSTR", "1", "2");

                Assert.StartsWith("Connection failed", Assert.Single(ui.Messages));
                Assert.Equal("LINK OFF", main.MainMenuStrip.Items[1].Text);
                Assert.Equal(Color.Red, main.MainMenuStrip.Items[1].ForeColor);
                Assert.False(GlobalSettings.LinkStatus);
                // The dialog disposes and clears any session before opening, so a failed connect
                // leaves none.
                Assert.Null(GlobalSettings.Session);
            });
        }
    }
}
