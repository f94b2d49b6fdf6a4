/*
 * Shows a prompt asking the user to insert a named disk, with the package name as window title and
 * a localized prompt line. OK or Cancel stores the choice in Result and closes the form. While the
 * form is open, its window procedure also answers the shell's AutoPlay query for the inserted
 * disc.
 */
using System;
using System.Resources;
using System.Text;
using System.Windows.Forms;
using Microsoft.Deployment.WindowsInstaller;

namespace SetupBootstrapper
{
    public partial class DiskChange_Form : Form
    {
        /// <summary>
        /// Keeps DialogResult.None until a button is clicked, so any other way of closing leaves
        /// Result as None.
        /// </summary>
        private DialogResult result;
        private uint m_QueryCancelAutoPlayID = 0;

        public DialogResult Result
        {
            get { return result; }
        }

        public DiskChange_Form(ResourceManager rm, string packageName, string volumeName)
        {
            InitializeComponent();

            // Message is passed in to the window. 
            m_QueryCancelAutoPlayID = Win32.RegisterWindowMessage("QueryCancelAutoPlay");

            lb_Disk_Insert.Text = rm.GetString("lb_Disk_Insert");
            lb_Disk_Name.Text = volumeName;
            this.Text = packageName;
        }

        #region Buttonevents
        private void btn_Ok_Click(object sender, EventArgs e)
        {
            result = DialogResult.OK;
            this.Close();
        }

        private void btn_Cancel_Click(object sender, EventArgs e)
        {
            result = DialogResult.Cancel;
            this.Close();
        }
        #endregion

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            // Answering 1 to the registered QueryCancelAutoPlay message tells the shell to cancel
            // AutoPlay for the disc inserted while this form is shown.
            if (m.Msg == m_QueryCancelAutoPlayID)
            {
                m.Result = (IntPtr)1;
            }
        }
    }
}
