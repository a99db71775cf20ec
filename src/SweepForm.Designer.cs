namespace RENVILIN
{
    partial class SweepForm
    {
        private System.ComponentModel.IContainer components = null;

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
            this.formsPlot1 = new ScottPlot.WinForms.FormsPlot();
            this.Sweep_Button = new System.Windows.Forms.Button();
            this.SAVE_BUTT = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.Status_label = new System.Windows.Forms.Label();
            this.Refresh_Button = new System.Windows.Forms.Button();
            this.CrosshairToggleButton = new System.Windows.Forms.Button();
            this.Exit_button = new System.Windows.Forms.Button();
            this.Auto_button = new System.Windows.Forms.Button();
            this.Save_Image_button = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // formsPlot1
            // 
            this.formsPlot1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.formsPlot1.DisplayScale = 0F;
            this.formsPlot1.Location = new System.Drawing.Point(1, 2);
            this.formsPlot1.Name = "formsPlot1";
            this.formsPlot1.Size = new System.Drawing.Size(1331, 626);
            this.formsPlot1.TabIndex = 0;
            // 
            // Sweep_Button
            // 
            this.Sweep_Button.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.Sweep_Button.Font = new System.Drawing.Font("Arial Unicode MS", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.Sweep_Button.Location = new System.Drawing.Point(1244, 637);
            this.Sweep_Button.Name = "Sweep_Button";
            this.Sweep_Button.Size = new System.Drawing.Size(78, 36);
            this.Sweep_Button.TabIndex = 1;
            this.Sweep_Button.Text = "Sweep";
            this.Sweep_Button.UseVisualStyleBackColor = true;
            this.Sweep_Button.Click += new System.EventHandler(this.Sweep_Button_Click);
            // 
            // SAVE_BUTT
            // 
            this.SAVE_BUTT.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.SAVE_BUTT.Font = new System.Drawing.Font("Arial Unicode MS", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.SAVE_BUTT.Location = new System.Drawing.Point(423, 636);
            this.SAVE_BUTT.Name = "SAVE_BUTT";
            this.SAVE_BUTT.Size = new System.Drawing.Size(87, 36);
            this.SAVE_BUTT.TabIndex = 2;
            this.SAVE_BUTT.Text = "Save Txt";
            this.SAVE_BUTT.UseVisualStyleBackColor = true;
            this.SAVE_BUTT.Click += new System.EventHandler(this.SAVE_BUTT_Click);
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Arial Unicode MS", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.label1.Location = new System.Drawing.Point(644, 644);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(47, 20);
            this.label1.TabIndex = 3;
            this.label1.Text = "Statu:";
            // 
            // Status_label
            // 
            this.Status_label.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.Status_label.AutoSize = true;
            this.Status_label.Font = new System.Drawing.Font("Arial Unicode MS", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.Status_label.Location = new System.Drawing.Point(697, 644);
            this.Status_label.Name = "Status_label";
            this.Status_label.Size = new System.Drawing.Size(24, 20);
            this.Status_label.TabIndex = 4;
            this.Status_label.Text = "---";
            // 
            // Refresh_Button
            // 
            this.Refresh_Button.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.Refresh_Button.Font = new System.Drawing.Font("Arial Unicode MS", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.Refresh_Button.Location = new System.Drawing.Point(12, 636);
            this.Refresh_Button.Name = "Refresh_Button";
            this.Refresh_Button.Size = new System.Drawing.Size(82, 36);
            this.Refresh_Button.TabIndex = 5;
            this.Refresh_Button.Text = "Refresh";
            this.Refresh_Button.UseVisualStyleBackColor = true;
            this.Refresh_Button.Click += new System.EventHandler(this.Refresh_Button_Click);
            // 
            // CrosshairToggleButton
            // 
            this.CrosshairToggleButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.CrosshairToggleButton.Font = new System.Drawing.Font("Arial Unicode MS", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.CrosshairToggleButton.Location = new System.Drawing.Point(212, 636);
            this.CrosshairToggleButton.Name = "CrosshairToggleButton";
            this.CrosshairToggleButton.Size = new System.Drawing.Size(94, 36);
            this.CrosshairToggleButton.TabIndex = 6;
            this.CrosshairToggleButton.Text = "Cursor On";
            this.CrosshairToggleButton.UseVisualStyleBackColor = true;
            this.CrosshairToggleButton.Click += new System.EventHandler(this.Crosshair_Button_Click);
            // 
            // Exit_button
            // 
            this.Exit_button.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.Exit_button.Font = new System.Drawing.Font("Arial Unicode MS", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.Exit_button.Location = new System.Drawing.Point(545, 636);
            this.Exit_button.Name = "Exit_button";
            this.Exit_button.Size = new System.Drawing.Size(87, 36);
            this.Exit_button.TabIndex = 7;
            this.Exit_button.Text = "Return";
            this.Exit_button.UseVisualStyleBackColor = true;
            this.Exit_button.Click += new System.EventHandler(this.Exit_button_Click);
            // 
            // Auto_button
            // 
            this.Auto_button.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.Auto_button.Font = new System.Drawing.Font("Arial Unicode MS", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.Auto_button.Location = new System.Drawing.Point(100, 636);
            this.Auto_button.Name = "Auto_button";
            this.Auto_button.Size = new System.Drawing.Size(87, 36);
            this.Auto_button.TabIndex = 8;
            this.Auto_button.Text = "Autoscale";
            this.Auto_button.UseVisualStyleBackColor = true;
            this.Auto_button.Click += new System.EventHandler(this.Auto_button_Click);
            // 
            // Save_Image_button
            // 
            this.Save_Image_button.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.Save_Image_button.Font = new System.Drawing.Font("Arial Unicode MS", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.Save_Image_button.Location = new System.Drawing.Point(330, 636);
            this.Save_Image_button.Name = "Save_Image_button";
            this.Save_Image_button.Size = new System.Drawing.Size(87, 36);
            this.Save_Image_button.TabIndex = 10;
            this.Save_Image_button.Text = "Save Image";
            this.Save_Image_button.UseVisualStyleBackColor = true;
            this.Save_Image_button.Click += new System.EventHandler(this.Save_Image_button_Click);
            // 
            // SweepForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1334, 681);
            this.Controls.Add(this.Save_Image_button);
            this.Controls.Add(this.Auto_button);
            this.Controls.Add(this.Exit_button);
            this.Controls.Add(this.CrosshairToggleButton);
            this.Controls.Add(this.Refresh_Button);
            this.Controls.Add(this.Status_label);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.SAVE_BUTT);
            this.Controls.Add(this.Sweep_Button);
            this.Controls.Add(this.formsPlot1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Name = "SweepForm";
            this.Text = "SweepForm";
            this.Load += new System.EventHandler(this.SweepForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private ScottPlot.WinForms.FormsPlot formsPlot1;
        private System.Windows.Forms.Button Sweep_Button;
        private System.Windows.Forms.Button SAVE_BUTT;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label Status_label;
        private System.Windows.Forms.Button Refresh_Button;
        private System.Windows.Forms.Button CrosshairToggleButton;
        private System.Windows.Forms.Button Exit_button;
        private System.Windows.Forms.Button Auto_button;
        private System.Windows.Forms.Button Save_Image_button;
    }
}
