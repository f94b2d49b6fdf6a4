namespace SetupBootstrapper
{
    partial class ScanProgress_Form
    {
        /// <summary>
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Windows Form-Designer generierter Code

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.pb_Initialize = new System.Windows.Forms.ProgressBar();
            this.lb_Wait = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // pb_Initialize
            // 
            this.pb_Initialize.Location = new System.Drawing.Point(12, 76);
            this.pb_Initialize.Name = "pb_Initialize";
            this.pb_Initialize.Size = new System.Drawing.Size(380, 18);
            this.pb_Initialize.TabIndex = 0;
            // 
            // lb_Wait
            // 
            this.lb_Wait.AutoSize = true;
            this.lb_Wait.Location = new System.Drawing.Point(12, 27);
            this.lb_Wait.Name = "lb_Wait";
            this.lb_Wait.Size = new System.Drawing.Size(73, 13);
            this.lb_Wait.TabIndex = 1;
            this.lb_Wait.Text = "Please Wait...";
            // 
            // ScanProgress_Form
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(400, 125);
            this.ControlBox = false;
            this.Controls.Add(this.lb_Wait);
            this.Controls.Add(this.pb_Initialize);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Name = "ScanProgress_Form";
            this.Opacity = 0.7;
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.ResumeLayout(false);
            this.PerformLayout();
            
        }

        #endregion

        private System.Windows.Forms.ProgressBar pb_Initialize;
        private System.Windows.Forms.Label lb_Wait;
    }
}
