/*
 * Dialog that picks a VISA resource string, a PM number (1 to 5) and a VT number (2 or 5), then
 * connects and stores the result in GlobalSettings for the other windows. The constructor
 * preselects the saved PM and VT. CONNECT_Button_Click saves both choices, drops any earlier
 * session, opens the resource, sets the interface type from its prefix and asks the instrument for
 * its identity. On success it publishes the session, model, resource and link flag, then closes.
 * On any exception it resets those to disconnected values and shows an error, and the dialog stays
 * open.
 */
using System;
using System.Windows.Forms;
using Ivi.Visa;

namespace RENVILIN
{
    // 介面設定視窗 Interface_Form：選擇儀器的 VISA 資源、PM 型號與 VT，並連線
    public class Interface_Form : Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label Resource_label;
        private System.Windows.Forms.TextBox Resource_textBox;
        private System.Windows.Forms.Label PM_label;
        private System.Windows.Forms.ComboBox PM_comboBox;
        private System.Windows.Forms.Label VT_label;
        private System.Windows.Forms.ComboBox VT_comboBox;
        private System.Windows.Forms.Button CONNECT_Button;

        public Interface_Form()
        {
            InitializeComponent();
            this.StartPosition = FormStartPosition.CenterParent;
            // The current choice stays selected; an unset one starts at the first entry.
            PM_comboBox.SelectedItem = GlobalSettings.SelectedPM;
            if (PM_comboBox.SelectedIndex < 0) PM_comboBox.SelectedIndex = 0;
            VT_comboBox.SelectedItem = GlobalSettings.SelectedVT;
            if (VT_comboBox.SelectedIndex < 0) VT_comboBox.SelectedIndex = 0;
        }

        // 連線：開啟 VISA 資源並以 *IDN? 讀取型號
        private void CONNECT_Button_Click(object sender, EventArgs e)
        {
            // Saved before connecting, so the chosen PM and VT stay set even when the connection
            // fails. SelectedItem is never null here, because the constructor always sets an index
            // and DropDownList allows only listed items.
            GlobalSettings.SelectedPM = PM_comboBox.SelectedItem.ToString();
            GlobalSettings.SelectedVT = VT_comboBox.SelectedItem.ToString();

            // The earlier session is closed and cleared first, so after a failed attempt
            // GlobalSettings.Session is null rather than pointing at the old connection.
            GlobalSettings.Session?.Dispose();
            GlobalSettings.Session = null;
            string resource = Resource_textBox.Text.Trim();
            IMessageBasedSession session = null;
            try
            {
                session = (IMessageBasedSession)GlobalResourceManager.Open(resource);
                string prefix = resource.ToUpperInvariant();
                // The prefix is upper-cased, so matching ignores case. A resource that matches
                // none of the four prefixes leaves CurrentVisaInterface at its earlier value.
                if (prefix.StartsWith("ASRL")) GlobalSettings.CurrentVisaInterface = GlobalSettings.VisaInterfaceType.RS232;
                else if (prefix.StartsWith("GPIB")) GlobalSettings.CurrentVisaInterface = GlobalSettings.VisaInterfaceType.GPIB;
                else if (prefix.StartsWith("TCPIP")) GlobalSettings.CurrentVisaInterface = GlobalSettings.VisaInterfaceType.TCPIP;
                else if (prefix.StartsWith("USB")) GlobalSettings.CurrentVisaInterface = GlobalSettings.VisaInterfaceType.USB_TMC;

                // *IDN? answers maker,model,serial,firmware; the model is shown in the status bar.
                session.RawIO.Write("*IDN?\r\n");
                string[] idn = session.RawIO.ReadString().Trim().Split(',');
                // The reply is trimmed before splitting, which drops the trailing line end.
                // Example: "SIMULATED,HT-SIM5,SN000001,1.00" gives four fields and the model
                // HT-SIM5. A reply without a comma is used whole.
                GlobalSettings.Model_Data = idn.Length > 1 ? idn[1].Trim() : idn[0];
                GlobalSettings.SelectedComPort = resource;
                // The session is published only after the identity read succeeds. Any failure
                // before this line leaves it local, and the catch disposes it.
                GlobalSettings.Session = session;
                GlobalSettings.LinkStatus = true;
                Close();
            }
            catch (Exception ex)
            {
                session?.Dispose();
                GlobalSettings.LinkStatus = false;
                GlobalSettings.Model_Data = "No Moedl.";
                GlobalSettings.SelectedComPort = "Device: Not Connected.";
                MessageBox.Show("Connection failed: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.Resource_label = new System.Windows.Forms.Label();
            this.Resource_textBox = new System.Windows.Forms.TextBox();
            this.PM_label = new System.Windows.Forms.Label();
            this.PM_comboBox = new System.Windows.Forms.ComboBox();
            this.VT_label = new System.Windows.Forms.Label();
            this.VT_comboBox = new System.Windows.Forms.ComboBox();
            this.CONNECT_Button = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // Resource_label
            // 
            this.Resource_label.AutoSize = true;
            this.Resource_label.Location = new System.Drawing.Point(12, 18);
            this.Resource_label.Name = "Resource_label";
            this.Resource_label.Text = "VISA Resource";
            // 
            // Resource_textBox
            // 
            this.Resource_textBox.Location = new System.Drawing.Point(130, 15);
            this.Resource_textBox.Name = "Resource_textBox";
            this.Resource_textBox.Size = new System.Drawing.Size(260, 23);
            this.Resource_textBox.TabIndex = 0;
            // 
            // PM_label
            // 
            this.PM_label.AutoSize = true;
            this.PM_label.Location = new System.Drawing.Point(12, 56);
            this.PM_label.Name = "PM_label";
            this.PM_label.Text = "PM";
            // 
            // PM_comboBox
            // 
            this.PM_comboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.PM_comboBox.Items.AddRange(new object[] { "1", "2", "3", "4", "5" });
            this.PM_comboBox.Location = new System.Drawing.Point(130, 53);
            this.PM_comboBox.Name = "PM_comboBox";
            this.PM_comboBox.Size = new System.Drawing.Size(80, 23);
            this.PM_comboBox.TabIndex = 1;
            // 
            // VT_label
            // 
            this.VT_label.AutoSize = true;
            this.VT_label.Location = new System.Drawing.Point(12, 94);
            this.VT_label.Name = "VT_label";
            this.VT_label.Text = "VT";
            // 
            // VT_comboBox
            // 
            this.VT_comboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.VT_comboBox.Items.AddRange(new object[] { "2", "5" });
            this.VT_comboBox.Location = new System.Drawing.Point(130, 91);
            this.VT_comboBox.Name = "VT_comboBox";
            this.VT_comboBox.Size = new System.Drawing.Size(80, 23);
            this.VT_comboBox.TabIndex = 2;
            // 
            // CONNECT_Button
            // 
            this.CONNECT_Button.Location = new System.Drawing.Point(300, 130);
            this.CONNECT_Button.Name = "CONNECT_Button";
            this.CONNECT_Button.Size = new System.Drawing.Size(90, 36);
            this.CONNECT_Button.TabIndex = 3;
            this.CONNECT_Button.Text = "Connect";
            this.CONNECT_Button.UseVisualStyleBackColor = true;
            this.CONNECT_Button.Click += new System.EventHandler(this.CONNECT_Button_Click);
            // 
            // Interface_Form
            // 
            this.ClientSize = new System.Drawing.Size(404, 178);
            this.Controls.Add(this.Resource_label);
            this.Controls.Add(this.Resource_textBox);
            this.Controls.Add(this.PM_label);
            this.Controls.Add(this.PM_comboBox);
            this.Controls.Add(this.VT_label);
            this.Controls.Add(this.VT_comboBox);
            this.Controls.Add(this.CONNECT_Button);
            this.Font = new System.Drawing.Font("Arial Unicode MS", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Interface_Form";
            this.Text = "Interface Setting";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
