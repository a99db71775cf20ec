/*
 * Opens a fresh main window and checks its first state: title, menu, grid layout and a locked Test
 * Page. It then checks the status bar once the message loop has run.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;

namespace RENVILIN.Tests
{
    public class MainFormTests
    {
        [Fact]
        public void Start_ShowsMenuGridButtonsAndStatusBar()
        {
            Ui.Run(ui =>
            {
                var main = new MAIN_Form();
                main.Show();
                Assert.Equal("HIPOT TEST", main.Text);
                var items = main.MainMenuStrip.Items.Cast<ToolStripItem>().ToList();
                Assert.Equal(new[] { "Setting", "LINK OFF", "Exit" }, items.Select(i => i.Text));
                // The link item is red while no link is up.
                Assert.Equal(Color.Red, items[1].ForeColor);
                // The grid has 28 columns.
                Assert.Equal(28, Ui.Find<DataGridView>(main, "dataGridView1").Columns.Count);
                Assert.False(Ui.Find<Button>(main, "TEST_button").Enabled);

                // Pumping for 1.2 s lets the form's timers tick before the status labels are read.
                Ui.Pump(1200);
                var status = main.Controls.OfType<StatusStrip>().Single().Items;
                Assert.Matches(@"^\d{4}/\d{2}/\d{2} \d{2}:\d{2}:\d{2}$", status["toolStripStatusLabel_Time"].Text);
                // Run clears the selected model and the link, so both labels show their unset
                // texts.
                Assert.Equal(" | No Moedl.", status["toolStripStatusLabel_Model"].Text);
                Assert.Equal(" | Device: Not Connected.", status["toolStripStatusLabel_COM"].Text);
                // The version label is the software version after the separator.
                Assert.Equal(" | " + GlobalSettings.Soft_Ver, status["toolStripStatusLabel_Ver"].Text);
                Assert.StartsWith("Ver 1.0", GlobalSettings.Soft_Ver);
            });
        }
    }
}
