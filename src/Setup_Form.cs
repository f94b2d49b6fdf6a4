/*
 * Runs a step-by-step setup wizard. One form stacks several full-size panels and shows only the
 * one at panelIndex, while Next and Back move through a page list built from what the Setup object
 * scans. The Shown event triggers the package scan, then rebuilds the page list, platform choice
 * and customization rows from its results. Install runs the Setup sequence while Setup and package
 * events redraw per-package labels, progress bars and check marks. Button roles live in visible
 * state: Cancel acts as Finish once its text equals the localized Finish string, and each panel's
 * VisibleChanged handler decides which buttons are enabled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using Microsoft.Deployment.WindowsInstaller;

namespace SetupBootstrapper
{
    public class Setup_Form : Form
    {
        /// <summary>
        /// Top Y coordinate shared by the first customization row, the loading circle (placed 5 px
        /// higher, at 79) and the per-package result list added to the Finish panel.
        /// </summary>
        private const int executeListY = 84;

        #region Controls

        private IContainer components;
        private Button btn_Next;
        private Button btn_Back;
        private Button btn_Cancel;
        private PrintDialog printDialog1;
        private PrintDocument printDocument1;
        private Label lb_OS64bit;
        private Panel pn_Architecture;
        private RadioButton rb_64bit;
        private RadioButton rb_32bit;
        private Button btn_Print;
        private Panel pn_Agree;
        private RadioButton rb_Disagree;
        private RadioButton rb_Agree;
        private Label lb_License_Desc;
        private RichTextBoxPrintCtrl rt_License;
        private Label lb_Install;
        private Label lb_Message;
        /// <summary>
        /// pB_MsiProgress, lb_Message and lb_State are not built by InitializeComponent;
        /// setup_NextPackage disposes and recreates them for each package.
        /// </summary>
        private ProgressBar pB_MsiProgress;
        private Label lb_State;
        private Label lb_Finish;
        private ProgressBar pb_Complete;
        private Label lb_Customize;
        private CheckBox cb_Allusers;
        private Panel pn_Welcome;
        private Panel pn_License_Agreement;
        private Panel pn_64bit;
        private Panel pn_Install;
        private Panel pn_Customize;
        private Label lb_Welcome;
        private Panel pn_Finish;
        private Label lb_Welcome_Title;
        private Label lb_License_Title;
        private Label lb_64bit_Title;
        private Label lb_Customize_Title;
        private Label lb_Install_Title;
        private Label lb_Finish_Title;
        private CheckBox cb_guidedActivation;
        private Label lb_Wait;
        private ProgressBar pb_Initialize;
        private PictureBox pb_Welcome;
        private PictureBox pb_Install;
        private System.Windows.Forms.Timer timerBillboard;
        private LinkLabel ll_openDoc;
        private CheckBox cb_openDoc;

        #endregion Controls

        #region Parameters

        private Process linkProcess = new Process();
        private List<Label> executeList = new List<Label>();
        /// <summary>
        /// Check-mark images currently drawn beside finished rows on the Install page; they are
        /// removed and rebuilt on every package switch.
        /// </summary>
        private List<PictureBox> oks;
        /// <summary>
        /// Share of pb_Complete's 0–1000 range given to one package, recomputed in
        /// startInstallSequence as Maximum / package count, so 3 packages give 333 each.
        /// </summary>
        private int progressIncStep = 100;
        private ToolTip toolTip;
        /// <summary>
        /// Index of the next billboard to show; it wraps to 0 once it passes the end of the
        /// billboard collection.
        /// </summary>
        private int billboardInd;
        /// <summary>
        /// Message ID returned by RegisterWindowMessage for QueryCancelAutoPlay, compared against
        /// incoming messages in WndProc.
        /// </summary>
        private uint m_QueryCancelAutoPlayID;

        private Setup setup;
        private ResourceManager rm;

        /// <summary>
        /// Ordered wizard pages from getPanels; panelIndex selects the one updatePanels shows, and
        /// Next and Back clamp it to the list bounds.
        /// </summary>
        private List<Panel> panels;
        private int panelIndex;

        /// <summary>
        /// Character position reached in the license text while printing; reset to 0 in BeginPrint.
        /// </summary>
        private int printOffset;
        private List<CustomSelectionForm> customSelections;

        /// <summary>
        /// Number of packages started so far; multiplied by progressIncStep it gives each package's
        /// starting point on pb_Complete.
        /// </summary>
        private int progressCount;

        private PictureBox loadingCircle;
        /// <summary>
        /// Separator used by package_NewMsiMessage; the constructor reads langSuffix while building
        /// rm, so it is assigned before any installer message can arrive.
        /// </summary>
        private string messageSplit;

        /// <summary>
        /// Set by right-clicking Next on the Install page and passed to RunInstallationSequence;
        /// nothing sets it back to false.
        /// </summary>
        private bool log;

        #endregion Parameters

        #region Designer

        /// <summary>
        /// Disposes the components container, which owns timerBillboard, before the base class
        /// disposes the controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds every control with placeholder English text; getTextStrings overwrites most of it
        /// from localized resources once Shown runs. All six wizard panels sit at (12,12) on top of
        /// each other, so updatePanels must hide all but one. Each panel's VisibleChanged handler
        /// is wired here, and btn_Cancel's Click goes to btn_Abort_Click.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(Setup_Form));
            this.btn_Next = new Button();
            this.btn_Back = new Button();
            this.btn_Cancel = new Button();
            this.printDialog1 = new PrintDialog();
            this.printDocument1 = new PrintDocument();
            this.lb_Finish = new Label();
            this.pb_Complete = new ProgressBar();
            this.lb_Install = new Label();
            this.cb_Allusers = new CheckBox();
            this.lb_Customize = new Label();
            this.lb_OS64bit = new Label();
            this.pn_Architecture = new Panel();
            this.rb_64bit = new RadioButton();
            this.rb_32bit = new RadioButton();
            this.btn_Print = new Button();
            this.pn_Agree = new Panel();
            this.rb_Disagree = new RadioButton();
            this.rb_Agree = new RadioButton();
            this.lb_License_Desc = new Label();
            this.pn_Welcome = new Panel();
            this.ll_openDoc = new LinkLabel();
            this.lb_Wait = new Label();
            this.pb_Initialize = new ProgressBar();
            this.lb_Welcome_Title = new Label();
            this.lb_Welcome = new Label();
            this.pb_Welcome = new PictureBox();
            this.pn_License_Agreement = new Panel();
            this.lb_License_Title = new Label();
            this.rt_License = new RichTextBoxPrintCtrl();
            this.pn_64bit = new Panel();
            this.lb_64bit_Title = new Label();
            this.pn_Customize = new Panel();
            this.lb_Customize_Title = new Label();
            this.pn_Install = new Panel();
            this.pb_Install = new PictureBox();
            this.lb_Install_Title = new Label();
            this.pn_Finish = new Panel();
            this.cb_openDoc = new CheckBox();
            this.cb_guidedActivation = new CheckBox();
            this.lb_Finish_Title = new Label();
            this.timerBillboard = new System.Windows.Forms.Timer(this.components);
            this.pn_Architecture.SuspendLayout();
            this.pn_Agree.SuspendLayout();
            this.pn_Welcome.SuspendLayout();
            ((ISupportInitialize)(this.pb_Welcome)).BeginInit();
            this.pn_License_Agreement.SuspendLayout();
            this.pn_64bit.SuspendLayout();
            this.pn_Customize.SuspendLayout();
            this.pn_Install.SuspendLayout();
            ((ISupportInitialize)(this.pb_Install)).BeginInit();
            this.pn_Finish.SuspendLayout();
            this.SuspendLayout();
            // 
            // btn_Next
            // 
            this.btn_Next.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.btn_Next.Location = new Point(601, 427);
            this.btn_Next.Name = "btn_Next";
            this.btn_Next.Size = new Size(75, 23);
            this.btn_Next.TabIndex = 10;
            this.btn_Next.Text = "Next";
            this.btn_Next.UseVisualStyleBackColor = true;
            this.btn_Next.Click += new EventHandler(this.btn_Next_Click);
            this.btn_Next.MouseDown += new MouseEventHandler(this.btn_Next_MouseDown);
            // 
            // btn_Back
            // 
            this.btn_Back.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.btn_Back.Location = new Point(520, 427);
            this.btn_Back.Name = "btn_Back";
            this.btn_Back.Size = new Size(75, 23);
            this.btn_Back.TabIndex = 11;
            this.btn_Back.Text = "Back";
            this.btn_Back.UseVisualStyleBackColor = true;
            this.btn_Back.Click += new EventHandler(this.btn_Back_Click);
            // 
            // btn_Cancel
            // 
            this.btn_Cancel.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.btn_Cancel.Location = new Point(697, 427);
            this.btn_Cancel.Name = "btn_Cancel";
            this.btn_Cancel.Size = new Size(75, 23);
            this.btn_Cancel.TabIndex = 12;
            this.btn_Cancel.Text = "Cancel";
            this.btn_Cancel.UseVisualStyleBackColor = true;
            this.btn_Cancel.Click += new EventHandler(this.btn_Abort_Click);
            this.btn_Cancel.MouseDown += new MouseEventHandler(this.btn_Cancel_MouseDown);
            // 
            // printDialog1
            // 
            this.printDialog1.Document = this.printDocument1;
            this.printDialog1.UseEXDialog = true;
            // 
            // printDocument1
            // 
            this.printDocument1.DocumentName = "License Agreement";
            // 
            // lb_Finish
            // 
            this.lb_Finish.AutoSize = true;
            this.lb_Finish.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.lb_Finish.Location = new Point(30, 40);
            this.lb_Finish.Name = "lb_Finish";
            this.lb_Finish.Size = new Size(187, 15);
            this.lb_Finish.TabIndex = 0;
            this.lb_Finish.Text = "All Products successfully installed.";
            // 
            // pb_Complete
            // 
            this.pb_Complete.Location = new Point(30, 387);
            this.pb_Complete.Maximum = 1000;
            this.pb_Complete.Name = "pb_Complete";
            this.pb_Complete.Size = new Size(696, 16);
            this.pb_Complete.Style = ProgressBarStyle.Continuous;
            this.pb_Complete.TabIndex = 5;
            // 
            // lb_Install
            // 
            this.lb_Install.AutoSize = true;
            this.lb_Install.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.lb_Install.Location = new Point(30, 40);
            this.lb_Install.Name = "lb_Install";
            this.lb_Install.Size = new Size(234, 15);
            this.lb_Install.TabIndex = 0;
            this.lb_Install.Text = "Click Install Button to begin the Installation";
            // 
            // cb_Allusers
            // 
            this.cb_Allusers.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.cb_Allusers.Location = new Point(33, 363);
            this.cb_Allusers.MaximumSize = new Size(330, 50);
            this.cb_Allusers.Name = "cb_Allusers";
            this.cb_Allusers.Size = new Size(330, 42);
            this.cb_Allusers.TabIndex = 14;
            this.cb_Allusers.Text = "Install for anyone who uses this computer (all users)";
            this.cb_Allusers.UseVisualStyleBackColor = true;
            this.cb_Allusers.CheckedChanged += new EventHandler(this.cb_Allusers_CheckedChanged);
            // 
            // lb_Customize
            // 
            this.lb_Customize.Location = new Point(30, 40);
            this.lb_Customize.Name = "lb_Customize";
            this.lb_Customize.Size = new Size(696, 40);
            this.lb_Customize.TabIndex = 1;
            this.lb_Customize.Text = "Please select the packages to be installed on your system.";
            // 
            // lb_OS64bit
            // 
            this.lb_OS64bit.AutoSize = true;
            this.lb_OS64bit.Location = new Point(30, 40);
            this.lb_OS64bit.Name = "lb_OS64bit";
            this.lb_OS64bit.Size = new Size(306, 60);
            this.lb_OS64bit.TabIndex = 0;
            this.lb_OS64bit.Text = "Windows 64-bit has been detected on your Computer.\r\nYou can now choose between 32-bit and 64-bit versions.\r\n\r\nWhich version of %APPTITLE% would you like to install ?";
            // 
            // pn_Architecture
            // 
            this.pn_Architecture.Controls.Add(this.rb_64bit);
            this.pn_Architecture.Controls.Add(this.rb_32bit);
            this.pn_Architecture.Location = new Point(218, 152);
            this.pn_Architecture.Name = "pn_Architecture";
            this.pn_Architecture.Size = new Size(324, 97);
            this.pn_Architecture.TabIndex = 3;
            // 
            // rb_64bit
            // 
            this.rb_64bit.Appearance = Appearance.Button;
            this.rb_64bit.Font = new Font("Segoe UI", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.rb_64bit.Location = new Point(194, 30);
            this.rb_64bit.Name = "rb_64bit";
            this.rb_64bit.Size = new Size(130, 40);
            this.rb_64bit.TabIndex = 2;
            this.rb_64bit.TabStop = true;
            this.rb_64bit.Text = "64-bit Version";
            this.rb_64bit.TextAlign = ContentAlignment.MiddleCenter;
            this.rb_64bit.UseVisualStyleBackColor = true;
            // 
            // rb_32bit
            // 
            this.rb_32bit.Appearance = Appearance.Button;
            this.rb_32bit.Font = new Font("Segoe UI", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.rb_32bit.Location = new Point(0, 30);
            this.rb_32bit.Name = "rb_32bit";
            this.rb_32bit.Size = new Size(130, 40);
            this.rb_32bit.TabIndex = 1;
            this.rb_32bit.TabStop = true;
            this.rb_32bit.Text = "32-bit Version";
            this.rb_32bit.TextAlign = ContentAlignment.MiddleCenter;
            this.rb_32bit.UseVisualStyleBackColor = true;
            this.rb_32bit.CheckedChanged += new EventHandler(this.rb_32bit_CheckedChanged);
            // 
            // btn_Print
            // 
            this.btn_Print.Image = Properties.Resources.PrintHS;
            this.btn_Print.Location = new Point(33, 364);
            this.btn_Print.Name = "btn_Print";
            this.btn_Print.Size = new Size(28, 23);
            this.btn_Print.TabIndex = 3;
            this.btn_Print.UseVisualStyleBackColor = true;
            this.btn_Print.Click += new EventHandler(this.btn_Print_Click);
            // 
            // pn_Agree
            // 
            this.pn_Agree.Controls.Add(this.rb_Disagree);
            this.pn_Agree.Controls.Add(this.rb_Agree);
            this.pn_Agree.Location = new Point(314, 358);
            this.pn_Agree.Name = "pn_Agree";
            this.pn_Agree.Size = new Size(387, 52);
            this.pn_Agree.TabIndex = 2;
            // 
            // rb_Disagree
            // 
            this.rb_Disagree.AutoSize = true;
            this.rb_Disagree.Checked = true;
            this.rb_Disagree.Location = new Point(10, 29);
            this.rb_Disagree.Name = "rb_Disagree";
            this.rb_Disagree.Size = new Size(294, 19);
            this.rb_Disagree.TabIndex = 3;
            this.rb_Disagree.TabStop = true;
            this.rb_Disagree.Text = "I do not accept the terms in the License Agreement";
            this.rb_Disagree.UseVisualStyleBackColor = true;
            this.rb_Disagree.CheckedChanged += new EventHandler(this.rb_Disagree_CheckedChanged);
            // 
            // rb_Agree
            // 
            this.rb_Agree.AutoSize = true;
            this.rb_Agree.Location = new Point(10, 6);
            this.rb_Agree.Name = "rb_Agree";
            this.rb_Agree.Size = new Size(256, 19);
            this.rb_Agree.TabIndex = 2;
            this.rb_Agree.Text = "I accept the terms in the License Agreement";
            this.rb_Agree.UseVisualStyleBackColor = true;
            this.rb_Agree.CheckedChanged += new EventHandler(this.rb_Agree_CheckedChanged);
            // 
            // lb_License_Desc
            // 
            this.lb_License_Desc.AutoSize = true;
            this.lb_License_Desc.Location = new Point(30, 39);
            this.lb_License_Desc.Name = "lb_License_Desc";
            this.lb_License_Desc.Size = new Size(286, 15);
            this.lb_License_Desc.TabIndex = 1;
            this.lb_License_Desc.Text = "Please read the following license agreement carefully";
            // 
            // pn_Welcome
            // 
            this.pn_Welcome.BackColor = Color.Transparent;
            this.pn_Welcome.Controls.Add(this.ll_openDoc);
            this.pn_Welcome.Controls.Add(this.lb_Wait);
            this.pn_Welcome.Controls.Add(this.pb_Initialize);
            this.pn_Welcome.Controls.Add(this.lb_Welcome_Title);
            this.pn_Welcome.Controls.Add(this.lb_Welcome);
            this.pn_Welcome.Controls.Add(this.pb_Welcome);
            this.pn_Welcome.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.pn_Welcome.Location = new Point(12, 12);
            this.pn_Welcome.Name = "pn_Welcome";
            this.pn_Welcome.Size = new Size(760, 400);
            this.pn_Welcome.TabIndex = 4;
            this.pn_Welcome.VisibleChanged += new EventHandler(this.pn_Welcome_VisibleChanged);
            // 
            // ll_openDoc
            // 
            this.ll_openDoc.AutoSize = true;
            this.ll_openDoc.Location = new Point(30, 65);
            this.ll_openDoc.Name = "ll_openDoc";
            this.ll_openDoc.Size = new Size(144, 15);
            this.ll_openDoc.TabIndex = 9;
            this.ll_openDoc.TabStop = true;
            this.ll_openDoc.Text = "Open Read Me Document";
            this.ll_openDoc.Visible = false;
            this.ll_openDoc.LinkClicked += new LinkLabelLinkClickedEventHandler(this.ll_openDoc_LinkClicked);
            // 
            // lb_Wait
            // 
            this.lb_Wait.BackColor = Color.Transparent;
            this.lb_Wait.Location = new Point(190, 192);
            this.lb_Wait.Name = "lb_Wait";
            this.lb_Wait.Size = new Size(400, 15);
            this.lb_Wait.TabIndex = 4;
            this.lb_Wait.Text = "Please wait while Setup is initializing...";
            this.lb_Wait.UseMnemonic = false;
            this.lb_Wait.UseWaitCursor = true;
            this.lb_Wait.Visible = false;
            // 
            // pb_Initialize
            // 
            this.pb_Initialize.Location = new Point(190, 215);
            this.pb_Initialize.Name = "pb_Initialize";
            this.pb_Initialize.Size = new Size(380, 15);
            this.pb_Initialize.TabIndex = 3;
            // 
            // lb_Welcome_Title
            // 
            this.lb_Welcome_Title.AutoSize = true;
            this.lb_Welcome_Title.Font = new Font("Segoe UI", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.lb_Welcome_Title.Location = new Point(30, 15);
            this.lb_Welcome_Title.Name = "lb_Welcome_Title";
            this.lb_Welcome_Title.Size = new Size(60, 15);
            this.lb_Welcome_Title.TabIndex = 2;
            this.lb_Welcome_Title.Text = "Welcome";
            // 
            // lb_Welcome
            // 
            this.lb_Welcome.AutoSize = true;
            this.lb_Welcome.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.lb_Welcome.Location = new Point(30, 40);
            this.lb_Welcome.Name = "lb_Welcome";
            this.lb_Welcome.Size = new Size(176, 15);
            this.lb_Welcome.TabIndex = 1;
            this.lb_Welcome.Text = "Welcome to the Setup program.";
            // 
            // pb_Welcome
            // 
            this.pb_Welcome.BackColor = Color.Transparent;
            this.pb_Welcome.Image = Properties.Resources.welcome;
            this.pb_Welcome.Location = new Point(33, 97);
            this.pb_Welcome.Name = "pb_Welcome";
            this.pb_Welcome.Size = new Size(692, 302);
            this.pb_Welcome.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pb_Welcome.TabIndex = 5;
            this.pb_Welcome.TabStop = false;
            // 
            // pn_License_Agreement
            // 
            this.pn_License_Agreement.BackColor = Color.Transparent;
            this.pn_License_Agreement.Controls.Add(this.lb_License_Title);
            this.pn_License_Agreement.Controls.Add(this.btn_Print);
            this.pn_License_Agreement.Controls.Add(this.lb_License_Desc);
            this.pn_License_Agreement.Controls.Add(this.pn_Agree);
            this.pn_License_Agreement.Controls.Add(this.rt_License);
            this.pn_License_Agreement.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.pn_License_Agreement.Location = new Point(12, 12);
            this.pn_License_Agreement.Name = "pn_License_Agreement";
            this.pn_License_Agreement.Size = new Size(760, 409);
            this.pn_License_Agreement.TabIndex = 5;
            this.pn_License_Agreement.VisibleChanged += new EventHandler(this.pn_License_Agreement_VisibleChanged);
            // 
            // lb_License_Title
            // 
            this.lb_License_Title.AutoSize = true;
            this.lb_License_Title.Font = new Font("Segoe UI", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.lb_License_Title.Location = new Point(30, 15);
            this.lb_License_Title.Name = "lb_License_Title";
            this.lb_License_Title.Size = new Size(48, 15);
            this.lb_License_Title.TabIndex = 4;
            this.lb_License_Title.Text = "License";
            // 
            // rt_License
            // 
            this.rt_License.BackColor = SystemColors.Window;
            this.rt_License.Location = new Point(33, 55);
            this.rt_License.Name = "rt_License";
            this.rt_License.ReadOnly = true;
            this.rt_License.ScrollBars = RichTextBoxScrollBars.Vertical;
            this.rt_License.Size = new Size(693, 303);
            this.rt_License.TabIndex = 0;
            this.rt_License.Text = "";
            // 
            // pn_64bit
            // 
            this.pn_64bit.BackColor = Color.Transparent;
            this.pn_64bit.Controls.Add(this.lb_64bit_Title);
            this.pn_64bit.Controls.Add(this.lb_OS64bit);
            this.pn_64bit.Controls.Add(this.pn_Architecture);
            this.pn_64bit.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.pn_64bit.Location = new Point(12, 12);
            this.pn_64bit.Name = "pn_64bit";
            this.pn_64bit.Size = new Size(760, 400);
            this.pn_64bit.TabIndex = 5;
            // 
            // lb_64bit_Title
            // 
            this.lb_64bit_Title.AutoSize = true;
            this.lb_64bit_Title.Font = new Font("Segoe UI", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.lb_64bit_Title.Location = new Point(30, 15);
            this.lb_64bit_Title.Name = "lb_64bit_Title";
            this.lb_64bit_Title.Size = new Size(137, 15);
            this.lb_64bit_Title.TabIndex = 5;
            this.lb_64bit_Title.Text = "Computer Architecture";
            // 
            // pn_Customize
            // 
            this.pn_Customize.BackColor = Color.Transparent;
            this.pn_Customize.Controls.Add(this.lb_Customize_Title);
            this.pn_Customize.Controls.Add(this.cb_Allusers);
            this.pn_Customize.Controls.Add(this.lb_Customize);
            this.pn_Customize.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.pn_Customize.Location = new Point(12, 12);
            this.pn_Customize.Name = "pn_Customize";
            this.pn_Customize.Size = new Size(760, 410);
            this.pn_Customize.TabIndex = 3;
            this.pn_Customize.TabStop = true;
            this.pn_Customize.VisibleChanged += new EventHandler(this.pn_Customize_VisibleChanged);
            // 
            // lb_Customize_Title
            // 
            this.lb_Customize_Title.AutoSize = true;
            this.lb_Customize_Title.Font = new Font("Segoe UI", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.lb_Customize_Title.Location = new Point(30, 15);
            this.lb_Customize_Title.Name = "lb_Customize_Title";
            this.lb_Customize_Title.Size = new Size(65, 15);
            this.lb_Customize_Title.TabIndex = 6;
            this.lb_Customize_Title.Text = "Customize";
            // 
            // pn_Install
            // 
            this.pn_Install.BackColor = Color.Transparent;
            this.pn_Install.Controls.Add(this.pb_Install);
            this.pn_Install.Controls.Add(this.lb_Install_Title);
            this.pn_Install.Controls.Add(this.pb_Complete);
            this.pn_Install.Controls.Add(this.lb_Install);
            this.pn_Install.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.pn_Install.Location = new Point(12, 12);
            this.pn_Install.Name = "pn_Install";
            this.pn_Install.Size = new Size(760, 409);
            this.pn_Install.TabIndex = 5;
            this.pn_Install.VisibleChanged += new EventHandler(this.pn_Install_VisibleChanged);
            // 
            // pb_Install
            // 
            this.pb_Install.BackColor = Color.Transparent;
            this.pb_Install.Image = Properties.Resources.install;
            this.pb_Install.Location = new Point(390, 84);
            this.pb_Install.Name = "pb_Install";
            this.pb_Install.Size = new Size(335, 230);
            this.pb_Install.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pb_Install.TabIndex = 8;
            this.pb_Install.TabStop = false;
            // 
            // lb_Install_Title
            // 
            this.lb_Install_Title.AutoSize = true;
            this.lb_Install_Title.Font = new Font("Segoe UI", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.lb_Install_Title.Location = new Point(30, 15);
            this.lb_Install_Title.Name = "lb_Install_Title";
            this.lb_Install_Title.Size = new Size(40, 15);
            this.lb_Install_Title.TabIndex = 7;
            this.lb_Install_Title.Text = "Install";
            // 
            // pn_Finish
            // 
            this.pn_Finish.BackColor = Color.Transparent;
            this.pn_Finish.Controls.Add(this.cb_openDoc);
            this.pn_Finish.Controls.Add(this.cb_guidedActivation);
            this.pn_Finish.Controls.Add(this.lb_Finish_Title);
            this.pn_Finish.Controls.Add(this.lb_Finish);
            this.pn_Finish.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.pn_Finish.Location = new Point(12, 12);
            this.pn_Finish.Name = "pn_Finish";
            this.pn_Finish.Size = new Size(760, 400);
            this.pn_Finish.TabIndex = 5;
            this.pn_Finish.Visible = false;
            this.pn_Finish.VisibleChanged += new EventHandler(this.pn_Finish_VisibleChanged);
            // 
            // cb_openDoc
            // 
            this.cb_openDoc.AutoSize = true;
            this.cb_openDoc.Location = new Point(33, 378);
            this.cb_openDoc.Name = "cb_openDoc";
            this.cb_openDoc.Size = new Size(291, 19);
            this.cb_openDoc.TabIndex = 10;
            this.cb_openDoc.Text = "Open the Read Me Document after the installation";
            this.cb_openDoc.UseVisualStyleBackColor = true;
            // 
            // cb_guidedActivation
            // 
            this.cb_guidedActivation.AutoSize = true;
            this.cb_guidedActivation.Location = new Point(33, 356);
            this.cb_guidedActivation.Name = "cb_guidedActivation";
            this.cb_guidedActivation.Size = new Size(330, 19);
            this.cb_guidedActivation.TabIndex = 9;
            this.cb_guidedActivation.Text = "Launch License Download Wizard to activate your License";
            this.cb_guidedActivation.UseVisualStyleBackColor = true;
            // 
            // lb_Finish_Title
            // 
            this.lb_Finish_Title.AutoSize = true;
            this.lb_Finish_Title.Font = new Font("Segoe UI", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.lb_Finish_Title.Location = new Point(30, 15);
            this.lb_Finish_Title.Name = "lb_Finish_Title";
            this.lb_Finish_Title.Size = new Size(38, 15);
            this.lb_Finish_Title.TabIndex = 8;
            this.lb_Finish_Title.Text = "Finish";
            // 
            // timerBillboard
            // 
            this.timerBillboard.Tick += new EventHandler(this.timerBillboard_Tick);
            // 
            // Setup_Form
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.BackgroundImage = Properties.Resources.background;
            this.ClientSize = new Size(784, 462);
            this.Controls.Add(this.btn_Cancel);
            this.Controls.Add(this.btn_Back);
            this.Controls.Add(this.btn_Next);
            this.Controls.Add(this.pn_Customize);
            this.Controls.Add(this.pn_Finish);
            this.Controls.Add(this.pn_Install);
            this.Controls.Add(this.pn_License_Agreement);
            this.Controls.Add(this.pn_Welcome);
            this.Controls.Add(this.pn_64bit);
            this.Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = FormBorderStyle.Fixed3D;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "Setup_Form";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Cytador Setup";
            this.Load += new EventHandler(this.Setup_Form_Load);
            this.Shown += new EventHandler(this.Setup_Form_Shown);
            this.pn_Architecture.ResumeLayout(false);
            this.pn_Agree.ResumeLayout(false);
            this.pn_Agree.PerformLayout();
            this.pn_Welcome.ResumeLayout(false);
            this.pn_Welcome.PerformLayout();
            ((ISupportInitialize)(this.pb_Welcome)).EndInit();
            this.pn_License_Agreement.ResumeLayout(false);
            this.pn_License_Agreement.PerformLayout();
            this.pn_64bit.ResumeLayout(false);
            this.pn_64bit.PerformLayout();
            this.pn_Customize.ResumeLayout(false);
            this.pn_Customize.PerformLayout();
            this.pn_Install.ResumeLayout(false);
            this.pn_Install.PerformLayout();
            ((ISupportInitialize)(this.pb_Install)).EndInit();
            this.pn_Finish.ResumeLayout(false);
            this.pn_Finish.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion Designer

        #region Init

        /// <summary>
        /// InitializeComponent must run first because the following lines set control text and hook
        /// printDocument1. The Setup event subscriptions are in place before Shown, where
        /// GetMsiPackages raises MsiScanStatusUpdate.
        /// </summary>
        public Setup_Form(string baseDir)
        {
            InitializeComponent();
            // For a culture whose language is fr, this loads the base name
            // SetupBootstrapper.Resources.Resources_fra; unlisted languages fall back to _eng.
            this.rm = new ResourceManager("SetupBootstrapper.Resources.Resources" + this.langSuffix, Assembly.GetExecutingAssembly());
            lb_Wait.Text = this.rm.GetString("Progress_Descr");
            this.setup = new Setup(baseDir);
            this.m_QueryCancelAutoPlayID = Win32.RegisterWindowMessage("QueryCancelAutoPlay");

            this.setup.NextPackage += new currentPackage(setup_NextPackage);
            this.printDocument1.BeginPrint += new PrintEventHandler(printDocument1_BeginPrint);
            this.printDocument1.PrintPage += new PrintPageEventHandler(printDocument1_PrintPage);
            this.setup.MsiScanStatusUpdate += new msiScanStatus(setup_MsiScanStatusUpdate);
            this.panelIndex = 0;
        }

        /// <summary>
        /// Shows only the wait label and initialization bar, and hides content and navigation until
        /// Setup_Form_Shown has scanned the packages, so the user cannot move through pages built
        /// from incomplete data.
        /// </summary>
        private void Setup_Form_Load(object sender, EventArgs e)
        {
            this.lb_Wait.Show();
            this.pb_Welcome.Hide();
            this.lb_Welcome_Title.Hide();
            this.lb_Welcome.Hide();
            this.btn_Back.Hide();
            this.btn_Next.Hide();
            this.btn_Cancel.Hide();
            this.cb_openDoc.Hide();
            this.initTooltip();

            // Uses the configured title when present, otherwise a fixed name, each followed by the
            // localized SetupString.
            if (this.setup.Config.SetupTitle != null)
            {
                this.Text = this.setup.Config.SetupTitle + " " + this.rm.GetString("SetupString");
            }
            else
            {
                this.Text = "Cytador " + this.rm.GetString("SetupString");
            }

            // remove architecture panel on 32-bit systems
            if (!setup.Win64)
                this.pn_64bit.Dispose();

            this.loadExternalBitmaps();
            // This page list is provisional; Shown rebuilds it after the scan and resets
            // visibility again.
            this.panels = this.getPanels();
            this.updatePanels();
            this.pb_Complete.Hide();
            this.cb_Allusers.Hide();
            this.cb_guidedActivation.Visible = false;
            this.btn_Back.Enabled = false;

            // load RTF Stream
            Stream textStream = this.GetType().Module.Assembly.GetManifestResourceStream("SetupBootstrapper.Resources.License" + this.langSuffix + ".rtf");
            // The license RTF is an embedded resource chosen by the same language suffix as rm,
            // for example License_deu.rtf for German.
            using (textStream)
            {
                this.rt_License.LoadFile(textStream, RichTextBoxStreamType.RichText);
            }

            // add link handler
            this.rt_License.LinkClicked += new LinkClickedEventHandler(rt_License_LinkClicked);
        }

        /// <summary>
        /// Runs the package scan on first display so the wait label is visible while it runs. It
        /// then rebuilds pages from the scan results, applies the platform, loads localized strings
        /// and reveals the wizard. The radio button matching SelectedPlatform is checked and bolded
        /// last; in the 32-bit case, checking rb_32bit raises its CheckedChanged handler, which may
        /// call SetPlatform and rebuild the rows again.
        /// </summary>
        private void Setup_Form_Shown(object sender, EventArgs e)
        {
            // GetMsiPackages reports its progress through setup_MsiScanStatusUpdate into
            // pb_Initialize.
            this.setup.GetMsiPackages();
            this.panels = this.getPanels();
            this.setup.SetPlatform(this.setup.SelectedPlatform);
            this.updatePanels();
            this.getTextStrings();
            this.btn_Back.Show();
            this.btn_Next.Show();
            this.btn_Cancel.Show();
            this.lb_Welcome_Title.Show();
            this.lb_Welcome.Show();
            this.pb_Welcome.Show();
            this.lb_Wait.Hide();
            this.pb_Initialize.Hide();
            this.createCustomSelections();

            this.btn_Next.Focus();

            if (this.setup.SelectedPlatform == "x64")
            {
                this.rb_64bit.Checked = true;
                this.rb_64bit.Font = new Font("Segoe UI", 10, FontStyle.Bold);
            }
            else
            {
                this.rb_32bit.Checked = true;
                this.rb_32bit.Font = new Font("Segoe UI", 10, FontStyle.Bold);
            }

            // The Welcome page link appears only for a valid install document, and its text comes
            // from that document's button description.
            if (this.setup.Config.InstallDocument.Valid)
            {
                this.ll_openDoc.Text = this.setup.Config.InstallDocument.Description(this.rm, DocumentType.button);
                this.ll_openDoc.Show();
            }
        }

        /// <summary>
        /// Sets Maximum before Value so each count is checked against the current total.
        /// </summary>
        private void setup_MsiScanStatusUpdate(int count, int max)
        {
            this.pb_Initialize.Maximum = max;
            this.pb_Initialize.Value = count;
        }

        /// <summary>
        /// Replaces the built-in welcome and install images only when the configuration supplies
        /// one; during installation the install image is replaced again by billboards.
        /// </summary>
        private void loadExternalBitmaps()
        {
            if (this.setup.Config.WelcomePng != null)
            {
                this.pb_Welcome.Image = this.setup.Config.WelcomePng;
            }

            if (this.setup.Config.InstallPng != null)
            {
                this.pb_Install.Image = this.setup.Config.InstallPng;
            }
        }

        /// <summary>
        /// The welcome, architecture and finish format strings take the setup title as {0}.
        /// </summary>
        private void getTextStrings()
        {
            this.btn_Cancel.Text = this.rm.GetString("btn_Cancel");
            this.btn_Next.Text = this.rm.GetString("btn_Next");
            this.btn_Back.Text = this.rm.GetString("btn_Back");
            this.lb_Welcome_Title.Text = this.rm.GetString("pn_Welcome_Title");
            this.lb_License_Title.Text = this.rm.GetString("pn_License_Agreement_Title");
            this.lb_64bit_Title.Text = this.rm.GetString("pn_64bit_Title");
            this.lb_Customize_Title.Text = this.rm.GetString("pn_Customize_Title");
            this.lb_Install_Title.Text = this.rm.GetString("pn_Install_Title");
            this.lb_Finish_Title.Text = this.rm.GetString("pn_Finish_Title");
            this.lb_License_Desc.Text = this.rm.GetString("License_Desc");
            this.rb_Agree.Text = this.rm.GetString("rb_Agree");
            this.rb_Disagree.Text = this.rm.GetString("rb_Disagree");
            this.lb_Welcome.Text = string.Format(this.rm.GetString("lb_Welcome"), this.setup.Title);
            this.lb_OS64bit.Text = string.Format(this.rm.GetString("lb_OS64bit"), this.setup.Title);
            this.rb_32bit.Text = this.rm.GetString("rb_32bit");
            this.rb_64bit.Text = this.rm.GetString("rb_64bit");
            this.lb_Install.Text = this.rm.GetString("pn_Install_Text");
            this.lb_Finish.Text = string.Format(this.rm.GetString("lb_Finish"), this.setup.Title);
            this.lb_Customize.Text = this.rm.GetString("lb_Customize");
            this.cb_Allusers.Text = this.rm.GetString("cb_Allusers");
            this.cb_guidedActivation.Text = this.rm.GetString("cb_LaunchElc");
        }

        /// <summary>
        /// Builds the page order Welcome, License, Architecture, Customize, Install, Finish,
        /// leaving out pages that do not apply. Disposing a skipped panel removes it from the form,
        /// so it can never be shown. While UngroupedMsiPackages is null both decisions are
        /// deferred: License is kept and Architecture is neither added nor disposed, so a later
        /// call can still include it.
        /// </summary>
        private List<Panel> getPanels()
        {
            List<Panel> panels = new List<Panel>();
            panels.Add(this.pn_Welcome);

            if (this.setup.UngroupedMsiPackages != null)
            {
                if (!setup.UngroupedMsiPackages.Empty || setup.Groups.Count > 0)  // no EULA without SetupUngrouped or Groups
                {
                    panels.Add(this.pn_License_Agreement);
                }
                else
                {
                    // Example: an empty ungrouped set with no groups drops the License page, so
                    // Next on Welcome goes straight to Architecture or Customize.
                    this.pn_License_Agreement.Dispose();
                }
            }
            else
            {
                panels.Add(this.pn_License_Agreement);
            }

            // The Architecture page is offered only on 64-bit Windows and only when Setup reports
            // platform pairs.
            if (setup.Win64 && setup.PlatformPairsAvailable)
            {
                panels.Add(this.pn_64bit);
            }
            else
            {
                if (this.setup.UngroupedMsiPackages != null)
                {
                    this.pn_64bit.Dispose();
                }
            }

            panels.Add(this.pn_Customize);
            panels.Add(this.pn_Install);
            panels.Add(this.pn_Finish);
            return panels;
        }

        /// <summary>
        /// Hides every page, then shows the current one. Each hide or show raises that panel's
        /// VisibleChanged handler, and those handlers set button captions and enablement. The
        /// previous page's hidden handler therefore runs before the new page's shown handler, which
        /// has the final say.
        /// </summary>
        private void updatePanels()
        {
            foreach (Panel panel in this.panels)
            {
                panel.Hide();
            }

            this.panels[this.panelIndex].Show();
        }

        /// <summary>
        /// Maps the current culture's two-letter language to a resource suffix. Every read also
        /// resets messageSplit: an ideographic full stop plus space for Japanese, a period plus
        /// space otherwise.
        /// </summary>
        private string langSuffix
        {
            get
            {
                // message splitting is language specific, Japanese uses its own full stop
                this.messageSplit = ". ";

                string suffix;
                switch (CultureInfo.CurrentCulture.TwoLetterISOLanguageName)
                {
                    case "de":
                        suffix = "_deu";
                        break;

                    case "es":
                        suffix = "_spa";
                        break;

                    case "fr":
                        suffix = "_fra";
                        break;

                    case "it":
                        suffix = "_ita";
                        break;

                    case "ja":
                        suffix = "_jpn";
                        this.messageSplit = "。 ";
                        break;

                    case "zh":
                        suffix = "_zho";
                        break;

                    default:
                        suffix = "_eng";
                        break;
                }
                return suffix;
            }
        }

        /// <summary>
        /// Rebuilds the Customize rows for the current platform in this order: main group, visible
        /// ungrouped packages, patch packages, then the remaining groups. Each row sits 20 px below
        /// the last, starting at executeListY. For example, a main group and two visible packages
        /// give rows at 84, 104 and 124. Packages whose file name is listed in Config.Hidden get no
        /// row.
        /// </summary>
        private void createCustomSelections()
        {
            int y = executeListY;

            // remove old forms,dispose does not work...
            if (this.customSelections != null)
            {
                // Only the controls each old row added to pn_Customize are removed and disposed;
                // the old CustomSelectionForm objects are dropped along with the old list.
                foreach (CustomSelectionForm form in this.customSelections)
                {
                    foreach (Control control in form.Controls)
                    {
                        this.pn_Customize.Controls.Remove(control);
                        control.Dispose();
                    }
                }
            }

            this.customSelections = new List<CustomSelectionForm>();

            if (this.setup.MainGroup != null)
            {
                this.customSelections.Add(new CustomSelectionForm(this.setup.MainGroup, y, this.rm, this.setup.SharedDir, this.toolTip, this.CreateGraphics(), this.setup.SelectedPlatform));
                y += 20;
            }

            foreach (MSIPackage package in this.setup.UngroupedMsiPackages.Packages(this.setup.SelectedPlatform))
            {
                if (!this.setup.Config.Hidden.Contains(Path.GetFileName(package.PackageFile)))
                {
                    this.customSelections.Add(new CustomSelectionForm(package, y, this.rm, this.setup.SharedDir, this.toolTip, this.CreateGraphics(), this.setup.SelectedPlatform));
                    y += 20;
                }
            }

            foreach (MSPPackage package in this.setup.MspPackages)
            {
                if (!this.setup.Config.Hidden.Contains(Path.GetFileName(package.PackageFile)))
                {
                    this.customSelections.Add(new CustomSelectionForm(package, y, this.rm, this.setup.SharedDir, this.toolTip, this.CreateGraphics(), this.setup.SelectedPlatform));
                    y += 20;
                }
            }

            // MainGroup is skipped here because it already has the first row.
            foreach (MSIGroup group in this.setup.Groups)
            {
                if (group != this.setup.MainGroup)
                {
                    this.customSelections.Add(new CustomSelectionForm(group, y, this.rm, this.setup.SharedDir, this.toolTip, this.CreateGraphics(), this.setup.SelectedPlatform));
                    y += 20;
                }
            }

            // Row controls join pn_Customize directly, and each row's Show event is routed to
            // selection_Show.
            foreach (CustomSelectionForm customSelection in this.customSelections)
            {
                this.pn_Customize.Controls.AddRange(customSelection.Controls);
                customSelection.Show += new selection(selection_Show);
            }
        }

        /// <summary>
        /// One ToolTip instance is shared with every customization row. It is built in Load, before
        /// createCustomSelections needs it in Shown. Tips appear after 500 ms and stay for 3 s.
        /// </summary>
        private void initTooltip()
        {
            this.toolTip = new ToolTip();
            this.toolTip.AutoPopDelay = 3000;
            this.toolTip.InitialDelay = 500;
            this.toolTip.ReshowDelay = 500;
            this.toolTip.ShowAlways = true;
            this.toolTip.UseFading = true;
            this.toolTip.UseAnimation = true;
            this.toolTip.SetToolTip(this.btn_Print, this.rm.GetString("print_tooltip"));
        }

        /// <summary>
        /// Whenever any row raises Show, collapses the group box of every row currently reporting
        /// IsSelected.
        /// </summary>
        private void selection_Show()
        {
            foreach (CustomSelectionForm form in this.customSelections)
            {
                if (form.IsSelected)
                {
                    form.GroupBoxHide();
                }
            }
        }

        #endregion Init

        #region Install

        /// <summary>
        /// Runs the whole installation from the Install page: hooks disk-change prompts, starts
        /// billboards, splits pb_Complete among packages, hides navigation and calls
        /// RunInstallationSequence. The steps after that call run once it returns: the timer stops,
        /// panelIndex moves to the Finish page, and the Finish list is built with per-package state
        /// labels.
        /// </summary>
        private void startInstallSequence()
        {
            // Each medium calls media_DiskChange when a different disk is needed.
            foreach (Media medium in this.setup.Config.Media)
                medium.DiskChange += new diskChange(this.media_DiskChange);

            // start billboards
            this.billboardInd = 0;
            this.timerBillboard.Enabled = true;
            this.timerBillboard.Start();

            // Example: 4 packages give progressIncStep 1000 / 4 = 250; with zero packages the step
            // is 0, so pb_Complete does not advance.
            int count = this.setup.PackageCount();
            if (count > 0)
            {
                this.progressIncStep = this.pb_Complete.Maximum / count;
            }
            else
            {
                this.progressIncStep = 0;
            }

            this.lb_Install.Hide();
            // A first state label is placed 16 px above pb_Complete; setup_NextPackage disposes it
            // when the first package starts.
            this.lb_State = new Label();
            this.lb_State.AutoSize = true;
            this.lb_State.Location = new Point(this.pb_Complete.Left, this.pb_Complete.Top - 16);
            this.lb_State.Name = "lb_State";
            this.lb_State.Size = new Size(65, 13);
            this.lb_State.Text = "eLicenser Control Center";

            // Setup-level and per-package status updates go to the same handler, which prefixes
            // lb_State.
            this.setup.MsiStatusUpdate += new msiStatus(package_MsiStatusUpdate);

            this.pn_Install.Controls.Add(this.lb_State);
            this.oks = new List<PictureBox>();
            this.createLoadingCircle();
            this.btn_Next.Hide();
            this.btn_Back.Hide();
            this.pb_Complete.Show();
            // log is true when the sequence was started by a right-click on Next.
            this.setup.RunInstallationSequence(this.log);
            this.timerBillboard.Stop(); this.timerBillboard.Enabled = false;
            this.panelIndex++;
            this.pb_Complete.Hide();
            this.updatePanels();
            // The Finish page lists every ExecuteList entry at x 30 with its state label at x 330,
            // starting at executeListY.
            this.pn_Finish.Controls.AddRange(this.listLabel(this.setup.ExecuteList(), executeListY, true).ToArray());
        }

        /// <summary>
        /// Creates the hidden spinner for the Install page at x 30, y 79; updateExecuteList shows
        /// it and moves it to the row of the running package or group.
        /// </summary>
        private void createLoadingCircle()
        {
            this.loadingCircle = new PictureBox();
            this.loadingCircle.Image = Properties.Resources.load_circle;
            this.loadingCircle.Location = new Point(30, executeListY - 5);
            this.loadingCircle.Name = "circle";
            this.loadingCircle.Size = new Size(20, 20);
            this.loadingCircle.Hide();
            this.TabStop = false;
            this.pn_Install.Controls.Add(this.loadingCircle);
        }

        /// <summary>
        /// Raised by Setup as each package starts. pb_Complete first jumps to the start of this
        /// package's share: with step 250, the first call sets 0 and the second sets 250. The
        /// previous package's state label, bar and message label are replaced by fresh ones above
        /// pb_Complete, at y 371, 345 and 329 in the designer layout. This package's events are
        /// then hooked, and the list marks are refreshed.
        /// </summary>
        private void setup_NextPackage(WindowsInstallerPackage package, ICustomizable runningGroup)
        {
            this.pb_Complete.Value = this.progressCount * this.progressIncStep;
            this.progressCount++;

            if (this.lb_State != null)
            {
                this.lb_State.Dispose();
            }

            this.lb_State = new Label();
            this.lb_State.AutoSize = true;
            this.lb_State.Location = new Point(this.pb_Complete.Left, this.pb_Complete.Top - 16);
            this.lb_State.Name = "lb_State";
            this.lb_State.Size = new Size(65, 13);
            this.lb_State.Text = package.Name;
            this.pn_Install.Controls.Add(this.lb_State);

            if (this.pB_MsiProgress != null)
            {
                this.pB_MsiProgress.Dispose();
            }

            this.pB_MsiProgress = new ProgressBar();
            this.pB_MsiProgress.Location = new Point(this.pb_Complete.Left, this.pb_Complete.Top - 42);
            this.pB_MsiProgress.Name = "pB_MsiProgress";
            this.pB_MsiProgress.Size = new Size(696, 16);
            this.pB_MsiProgress.Step = 1;
            this.pB_MsiProgress.Value = 0;
            this.pB_MsiProgress.Maximum = 100;
            this.pn_Install.Controls.Add(this.pB_MsiProgress);

            if (this.lb_Message != null)
            {
                this.lb_Message.Dispose();
            }

            this.lb_Message = new Label();
            this.lb_Message.AutoSize = true;
            this.lb_Message.Location = new Point(this.pb_Complete.Left, this.pB_MsiProgress.Top - 16);
            this.lb_Message.Name = "lb_Message";

            this.pn_Install.Controls.Add(this.lb_Message);

            package.PackageStatusUpdate += new msiStatus(package_MsiStatusUpdate);
            package.NewMsiMessage += new msiMessage(package_NewMsiMessage);
            package.MsiProgressUpdate += new msiProgress(package_MsiProgressUpdate);
            package.ReportError += new msiError(package_ReportError);

            this.updateExecuteList(this.executeList, package, runningGroup);
        }

        /// <summary>
        /// Returns true only when the user confirms the disk with OK. Cancel goes through the
        /// Cancel button, so the user still gets the cancel confirmation; any other result returns
        /// false without that prompt.
        /// </summary>
        private bool media_DiskChange(string volumeLabel, string packageName)
        {
            DiskChange_Form disk_form = new DiskChange_Form(this.rm, packageName, volumeLabel);
            disk_form.ShowDialog(this);
            DialogResult dialogResult = disk_form.Result;
            if (dialogResult == DialogResult.OK)
            {
                return true;
            }
            else if (dialogResult == DialogResult.Cancel)
            {
                this.btn_Cancel.PerformClick();
            }
            return false;
        }

        /// <summary>
        /// Error 1602 is treated as the user cancelling the installer and closes the form without a
        /// message. For other codes, error is a resource key whose text takes the package name as
        /// {0}. The formatted text replaces lb_State and heads a modal error box with the raw
        /// message and the code.
        /// </summary>
        private void package_ReportError(string name, string error, string message, int errorCode)
        {
            if (errorCode == 1602)  // Installer cancel
            {
                this.Close();
                return;
            }

            string result = string.Format(this.rm.GetString(error), name);
            this.lb_State.Text = result;

            MessageBox.Show(result + "\r\n" + message + "\r\n" + this.rm.GetString("errorCode") + " " + errorCode, result, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Parses a space-separated progress record whose values sit at odd indexes after numbered
        /// labels; for "1: 2 2: 300 3: 0", fields[1] is 2 and fields[3] is 300. Case 0 sets the
        /// package bar's maximum and, when fields[7] is 1, restarts it and puts pb_Complete back at
        /// this package's start. Case 1 with fields[5] equal to 1 enlarges the maximum. Case 2
        /// advances the package bar and a scaled share of pb_Complete.
        /// </summary>
        private void package_MsiProgressUpdate(string message)
        {
            string[] fields = message.Split(' ');
            switch (fields[1])
            {
                //start and reset case
                case "0":
                    this.pB_MsiProgress.Maximum = Convert.ToInt32(fields[3]);
                    if (fields[7] == "1") // Forward
                    {
                        this.pB_MsiProgress.Value = 0;
                        this.pb_Complete.Value = (this.progressCount - 1) * this.progressIncStep;
                    }
                    break;
                //progress move case
                case "1":
                    if (fields[5] == "1") // Total
                    {
                        this.pB_MsiProgress.Maximum += Convert.ToInt32(fields[3]);
                    }
                    break;
                //progress case
                case "2":
                    if (fields[3] != "" && fields.Length > 5)
                    {
                        int fieldMove = Convert.ToInt32(fields[3]);
                        // The package bar moves only when the step keeps it within Maximum;
                        // otherwise it stays where it is.
                        if (this.pB_MsiProgress.Maximum >= this.pB_MsiProgress.Value + fieldMove)
                        {
                            this.pB_MsiProgress.Value += fieldMove;
                        }
                        // Converts package ticks into pb_Complete units: with Maximum 5000 and
                        // step 250, inc is 20, so a move of 100 adds 5. For small maximums inc is
                        // raised to 1, and this update never lets pb_Complete reach its Maximum.
                        int inc = this.pB_MsiProgress.Maximum / this.progressIncStep;
                        if (inc < 1) inc = 1;
                        if (this.pb_Complete.Value + fieldMove / inc < this.pb_Complete.Maximum)
                            this.pb_Complete.Value += fieldMove / inc;
                    }
                    break;
            }
        }

        /// <summary>
        /// Shows the tail of the latest installer message under the package bar; a null message, or
        /// text that ends up empty, leaves the previous message in place.
        /// </summary>
        private void package_NewMsiMessage(string message)
        {
            if (message != null)
            {
                // The + 2 skips the separator, since both values messageSplit can take are two
                // characters long. messageSplit is set only as a side effect of reading
                // langSuffix. A message without the separator is shown whole.
                if (message.Contains(this.messageSplit))
                    message = message.Substring(message.LastIndexOf(this.messageSplit) + 2);
                // Example: for "Copying new files. File: a.dll" only "File: a.dll" remains, and
                // any > becomes a space.
                message = message.Replace('>', ' ');
                if (message != "")
                {
                    this.lb_Message.Text = message;
                }
            }
        }

        /// <summary>
        /// Prepends the localized text for status to whatever lb_State already holds, so repeated
        /// updates stack in front of the package name.
        /// </summary>
        private void package_MsiStatusUpdate(string status)
        {
            this.lb_State.Text = this.rm.GetString(status) + " " + this.lb_State.Text;
        }

        /// <summary>
        /// Rebuilds the Install page summary from Setup.ExecuteList. Entries are bucketed by
        /// request, and each non-empty bucket gets an underlined heading and indented rows, in the
        /// order install, update, reinstall, uninstall; entries with any other request get no row.
        /// With nothing to do, Cancel is relabeled Finish, which changes what btn_Abort_Click does,
        /// and Next is disabled.
        /// </summary>
        private void createExecuteList(List<Label> executeList)
        {
            // Example: two installs and one update place the install heading at 64, its rows at 84
            // and 104, the update heading at 124 and its row at 144.
            int y = 64;

            // remove old labels
            foreach (Label label in executeList)
            {
                this.pn_Install.Controls.Remove(label);
                label.Dispose();
            }

            executeList.Clear();

            Dictionary<string, Request> install = new Dictionary<string, Request>(), update = new Dictionary<string, Request>(), reinstall = new Dictionary<string, Request>(), uninstall = new Dictionary<string, Request>();

            foreach (KeyValuePair<string, Request> keyValuePair in this.setup.ExecuteList())
            {
                switch (keyValuePair.Value)
                {
                    case Request.install:
                        install.Add(keyValuePair.Key, keyValuePair.Value);
                        break;

                    case Request.update:
                        update.Add(keyValuePair.Key, keyValuePair.Value);
                        break;

                    case Request.reinstall:
                        reinstall.Add(keyValuePair.Key, keyValuePair.Value);
                        break;

                    case Request.uninstall:
                        uninstall.Add(keyValuePair.Key, keyValuePair.Value);
                        break;
                }
            }

            bool opsrequest = false;

            Label install_title;
            if (install.Count > 0)
            {
                opsrequest = true;
                install_title = new Label();
                install_title.Text = this.rm.GetString("lb_Install_PackagesToInstall");
                install_title.Location = new Point(30, y);
                install_title.Font = new Font("Segoe UI", 9, FontStyle.Underline);
                install_title.Size = new Size(250, 20);
                install_title.BackColor = Color.Transparent;
                executeList.Add(install_title);
                y += 20;
                executeList.AddRange(this.listLabel(install, y, false).ToArray());
                y = y + (20 * install.Count);
            }

            Label update_title;
            if (update.Count > 0)
            {
                opsrequest = true;
                update_title = new Label();
                update_title.Text = this.rm.GetString("lb_Install_PackagesToUpdate");
                update_title.Location = new Point(30, y);
                update_title.Font = new Font("Segoe UI", 9, FontStyle.Underline);
                update_title.Size = new Size(250, 20);
                update_title.BackColor = Color.Transparent;
                executeList.Add(update_title);
                y += 20;
                executeList.AddRange(this.listLabel(update, y, false).ToArray());
                y = y + (20 * update.Count);
            }

            Label reinstall_title;
            if (reinstall.Count > 0)
            {
                opsrequest = true;
                reinstall_title = new Label();
                reinstall_title.Text = this.rm.GetString("lb_Install_PackagesToReinstall");
                reinstall_title.Location = new Point(30, y);
                reinstall_title.Font = new Font("Segoe UI", 9, FontStyle.Underline);
                reinstall_title.Size = new Size(250, 20);
                reinstall_title.AutoSize = true;
                reinstall_title.BackColor = Color.Transparent;
                executeList.Add(reinstall_title);
                y += 20;
                executeList.AddRange(this.listLabel(reinstall, y, false).ToArray());
                y = y + (20 * reinstall.Count);
            }

            Label uninstall_title;
            if (uninstall.Count > 0)
            {
                opsrequest = true;
                uninstall_title = new Label();
                uninstall_title.Text = this.rm.GetString("lb_Install_PackagesToUninstall");
                uninstall_title.Location = new Point(30, y);
                uninstall_title.Font = new Font("Segoe UI", 9, FontStyle.Underline);
                uninstall_title.Size = new Size(250, 20);
                uninstall_title.BackColor = Color.Transparent;
                executeList.Add(uninstall_title);
                y += 20;
                executeList.AddRange(this.listLabel(uninstall, y, false).ToArray());
                y = y + (20 * uninstall.Count);
            }

            this.pn_Install.Controls.AddRange(executeList.ToArray());
            if (opsrequest)
            {
                this.lb_Install.Text = this.rm.GetString("pn_Install_Text");
                this.btn_Back.Enabled = true;
            }
            else
            {
                this.lb_Install.Text = this.rm.GetString("pn_Install_Nothing_Todo");
                this.btn_Cancel.Text = this.rm.GetString("btn_Finish");
                this.btn_Next.Enabled = false;
            }
        }

        /// <summary>
        /// Redraws progress marks on the Install summary. All old check marks are removed, then
        /// each row whose text matches an ExecuteList key now marked done gets a new mark just left
        /// of it. The loading circle is hidden first and reappears on the row titled like the
        /// running package or, failing that, the active group.
        /// </summary>
        private void updateExecuteList(List<Label> executeList, WindowsInstallerPackage runningPackage, ICustomizable activeICustomizable)
        {
            this.loadingCircle.Hide();

            // remove marks
            foreach (PictureBox ok in this.oks)
            {
                this.pn_Install.Controls.Remove(ok);
            }

            this.oks.Clear();

            foreach (KeyValuePair<string, Request> keyValuePair in this.setup.ExecuteList())
            {
                foreach (Label label in executeList)
                {
                    if (label.Text == keyValuePair.Key && keyValuePair.Value == Request.done)
                    {
                        PictureBox ok = new PictureBox();
                        ok.BackColor = Color.Transparent;
                        ok.Image = Properties.Resources.ok;
                        ok.Location = new Point(30, label.Location.Y - 1);
                        ok.Size = new Size(14, 14);
                        ok.SizeMode = PictureBoxSizeMode.Zoom;
                        ok.TabStop = false;
                        ok.BringToFront();
                        this.pn_Install.Controls.Add(ok);
                        this.oks.Add(ok);
                    }

                    if (label.Text == runningPackage.Title)
                    {
                        this.loadingCircle.Show();
                        this.loadingCircle.Location = new Point(this.loadingCircle.Location.X, label.Location.Y);                        
                    }
                    else if (label.Text == activeICustomizable.Title)
                    {
                        this.loadingCircle.Show();
                        this.loadingCircle.Location = new Point(this.loadingCircle.Location.X, label.Location.Y);
                    }
                }
            }
        }

        /// <summary>
        /// Makes one row per entry, 20 px apart starting at y. Without state, the name is indented
        /// to x 50 under a heading. With state, it sits at x 30 and a second label at x 330, named
        /// after the entry key, shows the localized request state.
        /// </summary>
        private List<Label> listLabel(Dictionary<string, Request> list, int y, bool includeState)
        {
            List<Label> labelList = new List<Label>();

            foreach (KeyValuePair<string, Request> keyValuePair in list)
            {
                Label label = new Label();
                label.Text = keyValuePair.Key;
                label.Location = new Point(50, y);
                if (includeState)
                {
                    label.Location = new Point(30, y);
                }
                label.Font = new Font("Segoe UI", 9, FontStyle.Regular);
                label.Size = new Size(300, 20);
                labelList.Add(label);

                if (includeState)
                {
                    Label state = new Label();
                    this.updateStatLabel(state, keyValuePair.Value);

                    state.Name = keyValuePair.Key;
                    state.Location = new Point(330, y);
                    state.AutoSize = false;
                    state.Font = new Font("Segoe UI", 9, FontStyle.Regular);
                    state.Size = new Size(200, 20);
                    state.BackColor = Color.Transparent;

                    labelList.Add(state);
                }
                y += 20;
            }
            return labelList;
        }

        /// <summary>
        /// Any request not listed here is shown with the statIgnore text.
        /// </summary>
        private void updateStatLabel(Label label, Request request)
        {
            switch (request)
            {
                case Request.already:
                    label.Text = this.rm.GetString("statAlready");
                    break;

                case Request.uninstall:
                    label.Text = this.rm.GetString("statUninstall");
                    break;

                case Request.reinstall:
                    label.Text = this.rm.GetString("statReinstall");
                    break;

                case Request.update:
                    label.Text = this.rm.GetString("statUpdate");
                    break;

                case Request.install:
                    label.Text = this.rm.GetString("statInstall");
                    break;

                case Request.done:
                    label.Text = this.rm.GetString("statDone");
                    break;

                case Request.failure:
                    label.Text = this.rm.GetString("statFailure");
                    break;

                default:
                    label.Text = this.rm.GetString("statIgnore");
                    break;
            }
        }

        #endregion Install

        #region Misc

        /// <summary>
        /// Up and Down move the row selection only while the Customize page is visible and are
        /// consumed there; elsewhere the keys keep their normal behavior.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == Keys.Up)
            {
                if (this.pn_Customize.Visible)
                {
                    this.selectNextCustomSelection(true);
                    return true;
                }
            }
            else if (keyData == Keys.Down)
            {
                if (this.pn_Customize.Visible)
                {
                    this.selectNextCustomSelection(false);
                    return true;
                }
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Moves the highlighted row one step with wraparound. The loop keeps the last selected
        /// index, or 0 when none is selected. Example: with three rows and row 2 selected, Down
        /// gives 3, which wraps to 0; with none selected, Up gives -1, which wraps to 2.
        /// </summary>
        private void selectNextCustomSelection(bool back)
        {
            // With no rows there is nothing to select.
            if (this.customSelections.Count == 0)
                return;
            int selectedIndex = 0;
            foreach (CustomSelectionForm form in this.customSelections)
            {
                if (form.IsSelected)
                {
                    selectedIndex = this.customSelections.IndexOf(form);
                }
            }

            if (back)
            {
                selectedIndex--;
            }
            else
            {
                selectedIndex++;
            }

            if (selectedIndex > this.customSelections.Count - 1)
            {
                selectedIndex = 0;
            }
            else if (selectedIndex < 0)
            {
                selectedIndex = this.customSelections.Count - 1;
            }
            this.customSelections[selectedIndex].GroupBoxShow();
        }

        #endregion Misc

        #region Gui Misc

        /// <summary>
        /// Serves as both Finish and Cancel, told apart by comparing the button text with the
        /// localized Finish string. As Finish it may start the Config.Elc program with
        /// -GuidedActivation and may open the finish document, then disposes the install log and
        /// the form. As Cancel it asks first, defaulting to No. While pb_Complete is visible it
        /// asks Setup to cancel and keeps the form; otherwise it disposes the log and the form.
        /// </summary>
        private void btn_Abort_Click(object sender, EventArgs e)
        {
            if (this.btn_Cancel.Text == this.rm.GetString("btn_Finish"))
            {
                if (this.cb_guidedActivation.Checked)
                {
                    Process proc = new Process();
                    proc.StartInfo.WorkingDirectory = Path.GetDirectoryName(this.setup.Config.Elc);
                    proc.StartInfo.FileName = this.setup.Config.Elc;
                    proc.StartInfo.Arguments = "-GuidedActivation";

                    try
                    {
                        proc.Start();
                    }
                    catch (Exception)
                    {
                        // not fatal if elc cant be found
                    }
                }

                if (this.cb_openDoc.Checked)
                {
                    this.setup.Config.FinishDocument.Open();
                }
                this.setup.InstallLog.Dispose();
                this.Dispose();
                return;
            }

            DialogResult result = MessageBox.Show(this.rm.GetString("Cancel_Text"), "", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
            if (result == DialogResult.Yes)
            {
                if (this.pb_Complete.Visible)
                {
                    this.setup.Cancel();
                    MessageBox.Show(string.Format(this.rm.GetString("msg_Canceled_Text"), this.setup.Title), this.rm.GetString("msg_Canceled_Title"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else
                {
                    this.setup.InstallLog.Dispose();
                    this.Dispose();
                }
            }
        }

        /// <summary>
        /// Right-clicking the button once it reads Finish offers to save the install logs as a ZIP
        /// named after the setup title; a failed PackTo shows an error box.
        /// </summary>
        private void btn_Cancel_MouseDown(object sender, MouseEventArgs e)
        {
            if (this.btn_Cancel.Text == this.rm.GetString("btn_Finish") && e.Button == MouseButtons.Right)
            {
                SaveFileDialog sfd = new SaveFileDialog();
                sfd.Filter = "ZIP Files|*.zip";
                sfd.CheckPathExists = true;
                sfd.Title = "Save Install Log Files";
                sfd.FileName = this.setup.Title + " setupLog.zip";
                if (sfd.ShowDialog() == DialogResult.OK)
                {
                    if (!this.setup.InstallLog.PackTo(sfd.FileName))
                    {
                        MessageBox.Show("Unable to save Install Log files", "Error saving Log files", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }

        /// <summary>
        /// A right-click on the Install page starts installation with logging turned on; a normal
        /// click goes through btn_Next_Click instead.
        /// </summary>
        private void btn_Next_MouseDown(object sender, MouseEventArgs e)
        {
            if (this.pn_Install.Visible && e.Button == MouseButtons.Right)
            {
                this.log = true;
                this.startInstallSequence();
            }
        }

        /// <summary>
        /// On the Install page Next acts as Install; elsewhere it advances one page, clamped to the
        /// last page.
        /// </summary>
        private void btn_Next_Click(object sender, EventArgs e)
        {
            if (this.pn_Install.Visible)
            {
                this.startInstallSequence();
            }
            else
            {
                this.panelIndex++;
                if (this.panelIndex > this.panels.Count - 1)
                {
                    this.panelIndex = this.panels.Count - 1;
                }
                this.updatePanels();
            }
        }

        /// <summary>
        /// Steps back one page, never below the first.
        /// </summary>
        private void btn_Back_Click(object sender, EventArgs e)
        {
            this.panelIndex--;
            if (this.panelIndex <= 0)
            {
                this.panelIndex = 0;
            }
            this.updatePanels();
        }

        /// <summary>
        /// Starts the clicked license link text as a process through the shell.
        /// </summary>
        private void rt_License_LinkClicked(object sender, LinkClickedEventArgs e)
        {
            this.linkProcess = Process.Start(e.LinkText);
        }

        private void rb_Agree_CheckedChanged(object sender, EventArgs e)
        {
            if (this.rb_Agree.Checked)
            {
                this.btn_Next.Enabled = true;
            }
            else
            {
                this.btn_Next.Enabled = false;
            }
        }

        /// <summary>
        /// Both radio handlers set Next to enabled exactly when Agree is checked, so whichever
        /// button of the pair raises the event, the result is the same.
        /// </summary>
        private void rb_Disagree_CheckedChanged(object sender, EventArgs e)
        {
            if (this.rb_Agree.Checked)
            {
                this.btn_Next.Enabled = true;
            }
            else
            {
                this.btn_Next.Enabled = false;
            }
        }

        /// <summary>
        /// Printing starts only if the user confirms the print dialog; pages are produced by
        /// printDocument1_PrintPage.
        /// </summary>
        private void btn_Print_Click(object sender, EventArgs e)
        {
            if (this.printDialog1.ShowDialog() == DialogResult.OK)
            {
                this.printDocument1.Print();
            }
        }

        /// <summary>
        /// Starts every print job at the first character, so a second print does not continue from
        /// where the previous job ended.
        /// </summary>
        private void printDocument1_BeginPrint(object sender, PrintEventArgs e)
        {
            this.printOffset = 0;
        }

        private void printDocument1_PrintPage(object sender, PrintPageEventArgs e)
        {
            // printOffset carries the offset reached on this page into the next PrintPage call.
            // Pages are requested until it reaches the end of the text.
            this.printOffset = this.rt_License.Print(this.printOffset, this.rt_License.TextLength, e);
            if (this.printOffset < this.rt_License.TextLength)
            {
                e.HasMorePages = true;
            }
            else
            {
                e.HasMorePages = false;
            }
        }

        /// <summary>
        /// Handles changes in the architecture pair. Only rb_32bit is subscribed, but switching
        /// between the two buttons raises its event either way. The chosen button is bolded, Setup
        /// switches platform, and the Customize rows are rebuilt for the new package set.
        /// </summary>
        private void rb_32bit_CheckedChanged(object sender, EventArgs e)
        {
            // ignore all messages while panel is populated
            if (this.setup.UngroupedMsiPackages != null)
            {
                if (this.rb_32bit.Checked)
                {
                    this.rb_32bit.Font = new Font("Segoe UI", 10, FontStyle.Bold);
                    this.rb_64bit.Font = new Font("Segoe UI", 10, FontStyle.Regular);
                    this.setup.SetPlatform("x86");
                    this.createCustomSelections();
                }
                else if (this.rb_64bit.Checked)
                {
                    this.rb_64bit.Font = new Font("Segoe UI", 10, FontStyle.Bold);
                    this.rb_32bit.Font = new Font("Segoe UI", 10, FontStyle.Regular);
                    this.setup.SetPlatform("x64");
                    this.createCustomSelections();
                }
            }
        }

        /// <summary>
        /// Passes the all-users choice to Setup, then lets each row refresh its controls for the
        /// new scope.
        /// </summary>
        private void cb_Allusers_CheckedChanged(object sender, EventArgs e)
        {
            this.setup.SwitchUser(this.cb_Allusers.Checked);

            foreach (CustomSelectionForm form in this.customSelections)
            {
                form.UpdateControls();
            }
        }

        /// <summary>
        /// When Finish shows, Cancel is relabeled Finish and Next and Back are disabled, which
        /// makes the Cancel button run the finishing path in btn_Abort_Click. The btn_Next and rm
        /// checks keep the handler harmless if it runs before the constructor has assigned rm.
        /// </summary>
        private void pn_Finish_VisibleChanged(object sender, EventArgs e)
        {
            if (this.pn_Finish.Visible)
            {
                if (this.btn_Next != null && this.rm != null)
                {
                    this.btn_Cancel.Text = this.rm.GetString("btn_Finish");
                    this.btn_Next.Enabled = false;
                    this.btn_Back.Enabled = false;

                    // The activation box is offered only when activation is configured with a
                    // program path. It is prechecked only when the first ungrouped package for the
                    // platform ended done with an unchanged install state, so never when there is
                    // no ungrouped package.
                    if (this.setup.Config.Guidedactivation && this.setup.Config.Elc != string.Empty)
                    {
                        this.cb_guidedActivation.Show();

                        if (this.setup.Config.GaActivated &&
                            this.setup.UngroupedMsiPackages.Packages(this.setup.SelectedPlatform).Count > 0 &&
                            this.setup.UngroupedMsiPackages.Packages(this.setup.SelectedPlatform)[0].Request == Request.done &&
                            this.setup.UngroupedMsiPackages.Packages(this.setup.SelectedPlatform)[0].Installstate == State.Same)
                        {
                            this.cb_guidedActivation.Checked = true;
                        }
                    }

                    // The open-document box is offered only for a valid finish document with a
                    // reader available, and its initial check comes from configuration.
                    if (this.setup.Config.FinishDocument.Valid && this.setup.Config.FinishDocument.PdfReaderInstalled)
                    {
                        this.cb_openDoc.Checked = this.setup.Config.FinishDocumentChecked;
                        this.cb_openDoc.Text = this.setup.Config.FinishDocument.Description(this.rm, DocumentType.checkbox);
                        this.cb_openDoc.Show();
                    }
                }
            }
            else
            {
                if (this.btn_Next != null && this.rm != null)
                {
                    this.btn_Next.Text = this.rm.GetString("btn_Next");
                }
            }
        }

        /// <summary>
        /// Back is disabled only while the first page, Welcome, is visible.
        /// </summary>
        private void pn_Welcome_VisibleChanged(object sender, EventArgs e)
        {
            if (this.pn_Welcome.Visible)
            {
                if (this.btn_Back != null)
                {
                    this.btn_Back.Enabled = false;
                }
            }
            else
            {
                if (this.btn_Back != null)
                {
                    this.btn_Back.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Showing License keeps Next disabled until Agree is checked; leaving it re-enables Next,
        /// which the next page's own handler may change again.
        /// </summary>
        private void pn_License_Agreement_VisibleChanged(object sender, EventArgs e)
        {
            if (this.pn_License_Agreement.Visible)
            {
                if (this.rb_Agree != null)
                {
                    if (!this.rb_Agree.Checked)
                    {
                        this.btn_Next.Enabled = false;
                    }
                }
            }
            else
            {
                if (this.btn_Next != null)
                {
                    this.btn_Next.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Each time the Install page appears, its summary is rebuilt from the current selections
        /// and Next is relabeled Install.
        /// </summary>
        private void pn_Install_VisibleChanged(object sender, EventArgs e)
        {
            if (this.pn_Install.Visible)
            {
                this.createExecuteList(this.executeList);
                if (this.btn_Next != null && this.rm != null)
                {
                    this.btn_Next.Text = this.rm.GetString("btn_Install");
                }
            }
            else
            {
                if (this.btn_Next != null && this.rm != null)
                {
                    this.btn_Next.Text = this.rm.GetString("btn_Next");
                }
            }
        }

        /// <summary>
        /// Returning to Customize undoes the nothing-to-do state set by createExecuteList by
        /// re-enabling Next and restoring the Cancel caption; the rows are then refreshed and the
        /// first row is highlighted.
        /// </summary>
        private void pn_Customize_VisibleChanged(object sender, EventArgs e)
        {
            if (this.pn_Customize.Visible && this.btn_Next != null)
            {
                this.btn_Next.Enabled = true;
                this.btn_Cancel.Text = this.rm.GetString("btn_Cancel");
                this.cb_Allusers.Show();
                if (this.customSelections != null)
                {
                    foreach (CustomSelectionForm form in this.customSelections)
                    {
                        form.UpdateControls();
                    }

                    if (this.customSelections.Count > 0 && this.customSelections[0] != null)
                    {
                        this.customSelections[0].GroupBoxShow();
                    }
                }
            }
            else
            {
                this.cb_Allusers.Hide();
            }
        }

        /// <summary>
        /// Shows billboard number billboardInd in the install picture and sets the next tick from
        /// that entry's value in seconds, so 5 gives 5000 ms. The first image waits for the timer's
        /// designer-default interval. With no billboards the picture is left unchanged.
        /// </summary>
        private void timerBillboard_Tick(object sender, EventArgs e)
        {
            if (this.setup.Config.Billboards.Count > 0)
            {
                if (this.billboardInd >= this.setup.Config.Billboards.Count)
                {
                    this.billboardInd = 0;
                }

                this.pb_Install.Image = this.setup.Config.Billboards.Keys.ToList()[this.billboardInd];
                this.timerBillboard.Interval = this.setup.Config.Billboards.Values.ToList()[this.billboardInd] * 1000;
                this.billboardInd++;
            }
        }

        /// <summary>
        /// The base handler runs first. A QueryCancelAutoPlay message then gets result 1, which
        /// tells the shell to cancel AutoPlay while this window is in the foreground.
        /// </summary>
        protected override void WndProc(ref Message m) 
        {
            base.WndProc(ref m);
            if (m.Msg == this.m_QueryCancelAutoPlayID)
            {
                m.Result = (IntPtr)1;
            }
        }

        /// <summary>
        /// Opens the install document with its reader when one is installed; otherwise Explorer
        /// opens with the file selected through /select.
        /// </summary>
        private void ll_openDoc_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if (this.setup.Config.InstallDocument.Valid)
            {
                if (this.setup.Config.InstallDocument.PdfReaderInstalled) {
                    this.setup.Config.InstallDocument.Open();
                } else {
                    string argument = "/select, " + Path.GetFullPath(this.setup.Config.InstallDocument.DocFile);
                    Process.Start("explorer.exe", argument);
                }
            }
        }

        #endregion Gui Misc
    }
}
