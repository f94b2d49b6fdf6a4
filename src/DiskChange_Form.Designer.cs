namespace SetupBootstrapper
{
    partial class DiskChange_Form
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
            this.btn_Cancel = new System.Windows.Forms.Button();
            this.btn_Ok = new System.Windows.Forms.Button();
            this.lb_Disk_Insert = new System.Windows.Forms.Label();
            this.lb_Disk_Name = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // btn_Cancel
            // 
            this.btn_Cancel.Location = new System.Drawing.Point(291, 87);
            this.btn_Cancel.Name = "btn_Cancel";
            this.btn_Cancel.Size = new System.Drawing.Size(75, 23);
            this.btn_Cancel.TabIndex = 0;
            this.btn_Cancel.Text = "Cancel";
            this.btn_Cancel.UseVisualStyleBackColor = true;
            this.btn_Cancel.Click += new System.EventHandler(this.btn_Cancel_Click);
            // 
            // btn_Ok
            // 
            this.btn_Ok.Location = new System.Drawing.Point(210, 87);
            this.btn_Ok.Name = "btn_Ok";
            this.btn_Ok.Size = new System.Drawing.Size(75, 23);
            this.btn_Ok.TabIndex = 1;
            this.btn_Ok.Text = "OK";
            this.btn_Ok.UseVisualStyleBackColor = true;
            this.btn_Ok.Click += new System.EventHandler(this.btn_Ok_Click);
            // 
            // lb_Disk_Insert
            // 
            this.lb_Disk_Insert.BackColor = System.Drawing.Color.Transparent;
            this.lb_Disk_Insert.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lb_Disk_Insert.Location = new System.Drawing.Point(-2, 9);
            this.lb_Disk_Insert.Name = "lb_Disk_Insert";
            this.lb_Disk_Insert.Size = new System.Drawing.Size(384, 23);
            this.lb_Disk_Insert.TabIndex = 2;
            this.lb_Disk_Insert.Text = "Please Insert the Disk:";
            this.lb_Disk_Insert.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // lb_Disk_Name
            // 
            this.lb_Disk_Name.BackColor = System.Drawing.Color.Transparent;
            this.lb_Disk_Name.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lb_Disk_Name.Location = new System.Drawing.Point(-1, 44);
            this.lb_Disk_Name.Name = "lb_Disk_Name";
            this.lb_Disk_Name.Size = new System.Drawing.Size(384, 23);
            this.lb_Disk_Name.TabIndex = 3;
            this.lb_Disk_Name.Text = "Diskname";
            this.lb_Disk_Name.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // DiskChange_Form
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.BackgroundImage = global::SetupBootstrapper.Properties.Resources.DiskChange;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ClientSize = new System.Drawing.Size(374, 118);
            this.ControlBox = false;
            this.Controls.Add(this.lb_Disk_Name);
            this.Controls.Add(this.lb_Disk_Insert);
            this.Controls.Add(this.btn_Ok);
            this.Controls.Add(this.btn_Cancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DiskChange_Form";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "DiskChange_Form";
            this.TopMost = true;
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button btn_Cancel;
        private System.Windows.Forms.Button btn_Ok;
        private System.Windows.Forms.Label lb_Disk_Insert;
        private System.Windows.Forms.Label lb_Disk_Name;
    }
}
