using System.Drawing;
using System.Windows.Forms;
using Microsoft.Deployment.WindowsInstaller;

namespace SetupBootstrapper
{
    public partial class ScanProgress_Form : Form
    {
        public ScanProgress_Form(Setup setup, string text, Point pos)
        {
            InitializeComponent();

            // StartPosition is Manual, so this Location is what places the form: centred
            // horizontally on pos and raised by a quarter of its height, once InitializeComponent
            // has given the form its size.
            this.Location = new Point(pos.X - this.Width / 2, pos.Y - this.Height / 4);

            setup.MsiScanStatusUpdate += new msiScanStatus(setup_MsiScanStatusUpdate);

            // Placeholder range until the first scan update supplies the real maximum.
            pb_Initialize.Maximum = 10;
            lb_Wait.Text = text;
        }
        private void setup_MsiScanStatusUpdate(int count, int max)
        {
            // Maximum is set before Value because a Value above the current Maximum throws
            // ArgumentOutOfRangeException.
            pb_Initialize.Maximum = max;
            pb_Initialize.Value = count;
        }
    }
}
