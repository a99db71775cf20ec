/*
 * Small fixed window with two buttons. Sweep opens a SweepForm as a modal dialog owned by this
 * form, and Return closes this form.
 */
using System;
using System.Windows.Forms;

namespace RENVILIN
{
    // 測試頁 TEST_Form：開啟 Sweep 圖表，或返回主視窗
    public class TEST_Form : Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button SWEEP_Button;
        private System.Windows.Forms.Button RETURN_Button;

        public TEST_Form()
        {
            InitializeComponent();
            this.StartPosition = FormStartPosition.CenterScreen;
        }

        private void SWEEP_Button_Click(object sender, EventArgs e)
        {
            // SweepForm reads the sweep in its constructor and sets DialogResult to Cancel when
            // there is nothing to show.
            using (SweepForm sweepForm = new SweepForm())
            {
                // Only a form that is already at Cancel is skipped. The using block disposes the
                // SweepForm whether it was shown or not.
                if (sweepForm.DialogResult != DialogResult.Cancel)
                    sweepForm.ShowDialog(this);
            }
        }

        private void RETURN_Button_Click(object sender, EventArgs e)
        {
            Close();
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
            this.SWEEP_Button = new System.Windows.Forms.Button();
            this.RETURN_Button = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // SWEEP_Button
            // 
            this.SWEEP_Button.Font = new System.Drawing.Font("Arial Rounded MT Bold", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.SWEEP_Button.Location = new System.Drawing.Point(30, 30);
            this.SWEEP_Button.Name = "SWEEP_Button";
            this.SWEEP_Button.Size = new System.Drawing.Size(120, 40);
            this.SWEEP_Button.TabIndex = 0;
            this.SWEEP_Button.Text = "Sweep";
            this.SWEEP_Button.UseVisualStyleBackColor = true;
            this.SWEEP_Button.Click += new System.EventHandler(this.SWEEP_Button_Click);
            // 
            // RETURN_Button
            // 
            this.RETURN_Button.Font = new System.Drawing.Font("Arial Rounded MT Bold", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.RETURN_Button.Location = new System.Drawing.Point(170, 30);
            this.RETURN_Button.Name = "RETURN_Button";
            this.RETURN_Button.Size = new System.Drawing.Size(120, 40);
            this.RETURN_Button.TabIndex = 1;
            this.RETURN_Button.Text = "Return";
            this.RETURN_Button.UseVisualStyleBackColor = true;
            this.RETURN_Button.Click += new System.EventHandler(this.RETURN_Button_Click);
            // 
            // TEST_Form
            // 
            this.ClientSize = new System.Drawing.Size(320, 100);
            this.Controls.Add(this.SWEEP_Button);
            this.Controls.Add(this.RETURN_Button);
            this.Font = new System.Drawing.Font("Arial Unicode MS", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Name = "TEST_Form";
            this.Text = "TEST PAGE";
            this.ResumeLayout(false);
        }
    }
}
