/*
 * Builds the customization UI for one setup package: a clickable selection row, plus a hidden
 * group box with radio buttons, a disk space label and folder rows. Which radio buttons appear
 * depends on the package's install state and kind. Every radio change runs UpdateControls, which
 * writes the chosen request back to the package and refreshes the row text, the disk space text
 * and the folder rows. A child package registers with its parent and is forced to install or
 * update while the parent is being installed or updated. Each CustomizeDirForm edits one custom
 * directory's target path and checks free disk space before accepting a new folder.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Resources;
using System.Windows.Forms;

namespace SetupBootstrapper
{
    /// <summary>
    /// Not a Form itself: it builds controls and exposes the selection row and group box through
    /// Controls, for the owning window to place.
    /// </summary>
    public class CustomSelectionForm
    {
        /// <summary>
        /// Index 0 holds the selection row panel and index 1 the group box; both slots are filled
        /// during construction.
        /// </summary>
        public Control[] Controls;
        GroupBox groupBox;
        SelectionRect selection;
        string labelText;
        /// <summary>
        /// Localized text of the package's current request, shown on the selection row; it is set
        /// by UpdateControls and is still unset when the row is first created.
        /// </summary>
        string stateText;
        /// <summary>
        /// Holds one entry per folder row built in initCstmDirs; it stays null until then.
        /// </summary>
        List<CustomizeDirForm> customDirs;
        public ToolTip SelectionToolTip;
        public enum Direction { left, right }

        /// <summary>
        /// Running vertical position inside the group box. It starts at 8, and each radio adds 20,
        /// so the first radio lands at y 28; each label adds 30.
        /// </summary>
        int groupBoxControlsY = 8;
        RadioButton radioInstall = new RadioButton();
        RadioButton radioUpdate = new RadioButton();
        RadioButton radioReinstall = new RadioButton();
        RadioButton radioUninstall = new RadioButton();
        RadioButton radioIgnore = new RadioButton();
        /// <summary>
        /// Created at declaration, so UpdateControls can hide it and set its text even when it runs
        /// from a radio event before initDiskSpaceLabel positions it.
        /// </summary>
        Label diskSpaceLabel = new Label();
        ICustomizable package;
        int yLocation;
        ResourceManager rm;

        #region Events
        /// <summary>
        /// Raised at the start of GroupBoxShow, before this package's group box becomes visible.
        /// </summary>
        public event selection Show;
        #endregion

        /// <summary>
        /// Folder path that initCstmDirs compares against to cut short a group's list of folder
        /// rows.
        /// </summary>
        string globalSharedDir;

        public bool IsSelected { get { return this.isSelected; } }
        /// <summary>
        /// True from GroupBoxShow until GroupBoxHide.
        /// </summary>
        private bool isSelected;

        /// <summary>
        /// Used only to measure the group box caption so the tooltip panel can be sized to it.
        /// </summary>
        Graphics g;
        Panel ttPanel;
        /// <summary>
        /// Tooltip text, computed once in the constructor for the platform passed in; the platform
        /// itself is not kept.
        /// </summary>
        string description;

        public CustomSelectionForm(ICustomizable package, int yLocation, ResourceManager rm, string globalSharedDir, ToolTip toolTip, Graphics g, string selectedPlatform)
        {
            this.package = package;
            this.yLocation = yLocation;
            this.rm = rm;
            this.globalSharedDir = globalSharedDir;
            this.SelectionToolTip = toolTip;
            this.g = g;
            description = getDescription(selectedPlatform);

            // Fixed at two entries: initSelectionRect fills slot 0 and initGroupBox fills slot 1.
            Controls = new Control[2];
            initControls();
        }

        /// <summary>
        /// Order matters: the group box must exist before the tooltip panel, radio buttons, labels
        /// and folder rows are added to it, and UpdateControls needs the disk space label and folder
        /// rows in place before it runs.
        /// </summary>
        private void initControls()
        {
            initSelectionRect();
            initGroupBox();
            initGroupBoxTooltip();
            initRadioButtons();
            initDescLabel();
            initDiskSpaceLabel();
            initCstmDirs();
            UpdateControls();
            // Each form starts with its group box hidden and its row deselected; only a click on
            // the row opens it.
            GroupBoxHide();

            //Add this sub package as selection to the package
            if (package.Parent != null)
                package.Parent.AddSelections(this);
        }

        private void initSelectionRect()
        {
            labelText = package.Title;
            // stateText has no value yet, so the row's state text is filled in later through
            // selection.UpdateText in UpdateControls.
            selection = new SelectionRect(new Point(30, yLocation), new Size(340, 20), labelText, stateText);
            //Add control to list
            Controls[0] = selection.SelectionPanel;
            // A click on the row opens this package's group box through state_Click.
            selection.SelectionPanel.Click += state_Click;
        }

        private void initGroupBox()
        {
            groupBox = new GroupBox();
            groupBox.BackColor = Color.Transparent;
            groupBox.Location = new System.Drawing.Point(381, 78);
            groupBox.Name = "groupBox";
            groupBox.Size = new System.Drawing.Size(365, 326);
            groupBox.TabIndex = 0;
            groupBox.TabStop = true;
            // The caption is the localized prefix plus the package title; initGroupBoxTooltip
            // measures this exact text.
            groupBox.Text = rm.GetString("tab_Customize") + " " + package.Title;
            groupBox.Font = new Font("Segoe UI", 9, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            //Add control to list
            Controls[1] = groupBox;
        }

        private void initGroupBoxTooltip()
        {
            ttPanel = new Panel();
            ttPanel.BackColor = Color.Transparent;
            ttPanel.Location = new Point(0, 0);
            groupBox.Controls.Add(ttPanel);
            // The panel sits at the box's top-left and has the caption's measured size, so only
            // hovering the caption shows the description tooltip.
            ttPanel.Size = this.g.MeasureString(groupBox.Text, groupBox.Font).ToSize();

            ttPanel.MouseHover += ttPanel_MouseHover;
        }

        //Returns a string of all packages that are part of a group, or if it is only one MSI-Package it just returns the full package name.
        private string getDescription(string platform)
        {
            string description = "";
            if (package is MSIPackage)
            {
                MSIPackage pkg = package as MSIPackage;
                // One line in the form "Name <versionLabel> Major.Minor.Build"; for version 2.5.1
                // the tail reads 2.5.1, and the revision is dropped.
                description = pkg.Name + " " + rm.GetString("versionLabel") + " " + pkg.Version.Major.ToString() + "." + pkg.Version.Minor.ToString() + "." + pkg.Version.Build.ToString();
            }
            if (package is MSPPackage)
            {
                MSPPackage pkg = package as MSPPackage;
                description = pkg.Name + " " + rm.GetString("versionLabel") + " " + pkg.Version.Major.ToString() + "." + pkg.Version.Minor.ToString() + "." + pkg.Version.Build.ToString();
            }
            else if (package is MSIGroup)
            {
                MSIGroup grp = package as MSIGroup;

                // Only the group members for the given platform are listed, each line ending in a
                // newline; an empty group, or a package of another kind, gives an empty string.
                foreach (MSIPackage pkg in grp.Packages(platform))
                {
                    description += pkg.Name + " " + rm.GetString("versionLabel") + " " + pkg.Version.Major.ToString() + "." + pkg.Version.Minor.ToString() + "." + pkg.Version.Build.ToString() + "\n";
                }
            }
            return description;
        }

        private void initRadioButtons()
        {
            // Install is offered only for absent packages that are not MSP patches. Radios are
            // stacked only when their condition holds, so the list has no gaps.
            if (package.Installstate == State.Absent && !(package is MSPPackage))
            {
                groupBoxControlsY += 20;

                radioInstall.AutoSize = true;
                radioInstall.Location = new Point(17, groupBoxControlsY);
                radioInstall.Name = "radioInstall";
                radioInstall.Size = new System.Drawing.Size(85, 17);
                radioInstall.TabIndex = 0;
                radioInstall.TabStop = true;
                radioInstall.Text = rm.GetString("statInstall");
                radioInstall.Font = new Font("Segoe UI", 9, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
                radioInstall.UseVisualStyleBackColor = true;
                // Install starts checked only when the package already requests install; the
                // handler is attached afterwards, so this first assignment does not run
                // UpdateControls.
                if (package.Request == Request.install)
                {
                    radioInstall.Checked = true;
                }
                else
                {
                    radioInstall.Checked = false;
                }
                radioInstall.CheckedChanged += radioInstall_CheckedChanged;
                groupBox.Controls.Add(radioInstall);
            }

            if (package.Installstate == State.Newer)
            {
                groupBoxControlsY += 20;

                radioUpdate.AutoSize = true;
                radioUpdate.Location = new Point(17, groupBoxControlsY);
                radioUpdate.Name = "radioUpdate";
                radioUpdate.Size = new System.Drawing.Size(85, 17);
                radioUpdate.TabIndex = 1;
                radioUpdate.TabStop = true;
                radioUpdate.Text = rm.GetString("statUpdate");
                radioUpdate.Font = new Font("Segoe UI", 9, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
                radioUpdate.UseVisualStyleBackColor = true;
                // Update starts checked unless the request is ignore; as with install, the handler
                // is attached only after the initial state is set.
                if (package.Request == Request.ignore)
                {
                    radioUpdate.Checked = false;
                }
                else
                {
                    radioUpdate.Checked = true;
                }
                radioUpdate.CheckedChanged += radioUpdate_CheckedChanged;
                groupBox.Controls.Add(radioUpdate);
            }

            // Reinstall is offered for same or older installed versions of a non-patch package and
            // is never checked at start.
            if (package.Installstate == State.Same || package.Installstate == State.Older)
            {
                if (!(package is MSPPackage))
                {
                    groupBoxControlsY += 20;

                    radioReinstall.AutoSize = true;
                    radioReinstall.Location = new Point(17, groupBoxControlsY);
                    radioReinstall.Name = "radioReinstall";
                    radioReinstall.Size = new System.Drawing.Size(85, 17);
                    radioReinstall.TabIndex = 2;
                    radioReinstall.TabStop = true;
                    radioReinstall.Text = rm.GetString("statReinstall");
                    radioReinstall.Font = new Font("Segoe UI", 9, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
                    radioReinstall.UseVisualStyleBackColor = true;
                    radioReinstall.CheckedChanged += radioReinstall_CheckedChanged;
                    groupBox.Controls.Add(radioReinstall);
                }
            }

            // Uninstall is offered for every installed state, Newer included, unless the package
            // is a patch.
            if (package.Installstate == State.Same || package.Installstate == State.Older || package.Installstate == State.Newer)
            {
                if (!(package is MSPPackage))
                {
                    groupBoxControlsY += 20;

                    radioUninstall.AutoSize = true;
                    radioUninstall.Location = new Point(17, groupBoxControlsY);
                    radioUninstall.Name = "radioUninstall";
                    radioUninstall.Size = new System.Drawing.Size(85, 17);
                    radioUninstall.TabIndex = 3;
                    radioUninstall.TabStop = true;
                    radioUninstall.Text = rm.GetString("statUninstall");
                    radioUninstall.Font = new Font("Segoe UI", 9, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
                    radioUninstall.UseVisualStyleBackColor = true;
                    radioUninstall.CheckedChanged += radioUninstall_CheckedChanged;
                    groupBox.Controls.Add(radioUninstall);
                }
            }

            // Ignore is added whatever the state, so every box has at least one radio.
            groupBoxControlsY += 20;

            radioIgnore.AutoSize = true;
            radioIgnore.Location = new Point(17, groupBoxControlsY);
            radioIgnore.Name = "radioIgnore";
            radioIgnore.Size = new System.Drawing.Size(85, 17);
            radioIgnore.TabIndex = 4;
            radioIgnore.TabStop = true;
            radioIgnore.Text = rm.GetString("statIgnore");
            radioIgnore.Font = new Font("Segoe UI", 9, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            radioIgnore.UseVisualStyleBackColor = true;
            // The handler is attached before Checked may be set below, so that assignment runs
            // UpdateControls before the disk space label and folder rows are placed.
            radioIgnore.CheckedChanged += radioIgnore_CheckedChanged;
            groupBox.Controls.Add(radioIgnore);

            // Example layouts: an absent MSI gets install at 28 and ignore at 48; a Newer one gets
            // update at 28, uninstall at 48 and ignore at 68; a patch that is not Newer gets only
            // ignore at 28.
            if (package.Request == Request.ignore || package.Request == Request.none)
            {
                radioIgnore.Checked = true;
            }
        }

        private void initDescLabel()
        {
            // For a patch not yet applied, a separate local label naming the target product goes
            // 30 below the radios. It is not the disk space field, so UpdateControls never hides
            // or rewrites it.
            if (package is MSPPackage && package.Installstate == State.Absent)
            {
                MSPPackage pkg = package as MSPPackage;
                groupBoxControlsY += 30;

                Label diskSpaceLabel = new Label();
                diskSpaceLabel.AutoSize = true;
                diskSpaceLabel.Font = new Font("Segoe UI", 9, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
                diskSpaceLabel.Location = new Point(17, groupBoxControlsY);
                diskSpaceLabel.Name = "diskSpaceLabel";
                diskSpaceLabel.Size = new System.Drawing.Size(46, 17);
                diskSpaceLabel.Text = string.Format(rm.GetString("descLabel"), pkg.Properties[MSIProperty.TargetProductName]);
                groupBox.Controls.Add(diskSpaceLabel);
            }
        }

        private void initDiskSpaceLabel()
        {
            // Placed 30 below the last radio, or below the patch label when there is one.
            groupBoxControlsY += 30;

            diskSpaceLabel.AutoSize = true;
            diskSpaceLabel.Font = new Font("Segoe UI", 9, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            diskSpaceLabel.Location = new Point(17, groupBoxControlsY);
            diskSpaceLabel.Name = "diskSpaceLabel";
            diskSpaceLabel.Size = new System.Drawing.Size(46, 17);
            diskSpaceLabel.Text = diskSpaceString();
            groupBox.Controls.Add(diskSpaceLabel);
        }

        private void initCstmDirs()
        {
            List<CustomDir> dirs = new List<CustomDir>();
            // Non-group packages keep every custom dir. A group keeps dirs up to and including the
            // first one whose path equals the group's shared dir or the global one, because each
            // dir is added before the check: for A, Shared, B the rows are A and Shared.
            bool found = false;
            if (package.CustomDirs != null)
            {
                foreach (CustomDir dir in package.CustomDirs)
                {
                    if (!found)
                        dirs.Add(dir);
                    if(package is MSIGroup)
                    {
                        MSIGroup msiGroup = package as MSIGroup;
                        if (msiGroup.SharedDir == dir.Pathname || dir.Pathname == globalSharedDir)
                            found = true;
                    }
                }
            }


            //Create textboxes, buttons and labels according to number of custom dirs
            int startingPointY = groupBox.Bottom - 80 - dirs.Count * 50;
            customDirs = new List<CustomizeDirForm>();
            // Rows are stacked so they end 80 above the group box's Bottom (78 + 326 = 404). With
            // two dirs the start is 404 - 80 - 100 = 224, so the rows sit at 224 and 274.
            foreach (CustomDir dir in dirs)
            {
                CustomizeDirForm cd = new CustomizeDirForm(this, dir, rm, new Point(8, startingPointY));
                customDirs.Add(cd);
                groupBox.Controls.Add(cd.Panel);
                startingPointY += 50;
            }
        }

        private string diskSpaceString()
        {
            string diskSpaceString = "";
            // Only an install request shows the package's needed space; every other request
            // reports a size of zero.
            if (package.Request == Request.install)
            {
                diskSpaceString = toFuzzyByteString(package.NecessaryDiskSpace);
            }
            else
            {
                diskSpaceString = toFuzzyByteString(0);
            }
            return string.Format(rm.GetString("diskSpaceLabel"), diskSpaceString);
        }

        /// <summary>
        /// Divides by 1024 per step and truncates to two decimals. For example, 1536 becomes 1.5
        /// with the KB suffix, 1,000,000 becomes 976.5625, which is cut to 976.56 KB, and anything
        /// under 1024 keeps the bytes suffix.
        /// </summary>
        private string toFuzzyByteString(long bytes)
        {
            double b = bytes;
            string[] formats = { "{0} " + rm.GetString("size_bytes"), "{0} " + rm.GetString("size_KB"),
                                "{0} "+ rm.GetString("size_MB"), "{0} "+ rm.GetString("size_GB"),
                                "{0} "+ rm.GetString("size_TB"), "{0} "+ rm.GetString("size_PB"),
                                "{0} "+ rm.GetString("size_EB") };
            var suffixIndex = 0;
            while (suffixIndex < formats.Length && b >= 1024)
            {
                b = (long)(100 * b / 1024d) / 100d;
                suffixIndex++;
            }
            return string.Format(formats[suffixIndex], b);
        }

        /// <summary>
        /// A radio raises CheckedChanged both when it becomes checked and when it becomes
        /// unchecked, so one switch runs UpdateControls twice; the second pass sees the final
        /// state.
        /// </summary>
        private void radioInstall_CheckedChanged(object sender, EventArgs e)
        {
            UpdateControls();
        }

        private void radioUpdate_CheckedChanged(object sender, EventArgs e)
        {
            UpdateControls();
        }

        private void radioReinstall_CheckedChanged(object sender, EventArgs e)
        {
            UpdateControls();
        }

        /// <summary>
        /// Uninstall has no branch in UpdateControls, so its request is set here before the shared
        /// refresh.
        /// </summary>
        private void radioUninstall_CheckedChanged(object sender, EventArgs e)
        {
            if (radioUninstall.Checked)
            {
                package.SetRequest(Request.uninstall);
            }
            UpdateControls();
        }

        private void radioIgnore_CheckedChanged(object sender, EventArgs e)
        {
            UpdateControls();
        }

        /// <summary>
        /// The one place that maps the checked radio to the package request and refreshes the row,
        /// the disk space label and the folder rows. It is called by every radio handler, at the
        /// end of construction and from GroupBoxShow.
        /// </summary>
        public void UpdateControls()
        {
            if (package.Parent != null)
            {
                // While the parent installs or updates, an absent or Newer child is forced to
                // install or update and every radio is locked. Otherwise every radio is unlocked,
                // including ones never added to the box.
                if ((package.Parent.Request == Request.install || package.Parent.Request == Request.update)
                    && (package.Installstate == State.Absent || package.Installstate == State.Newer))
                {
                    // Setting Checked raises CheckedChanged, which re-enters UpdateControls; the
                    // nested call takes this same branch with the radio already checked, so it
                    // raises nothing further.
                    if (package.Installstate == State.Absent)
                        radioInstall.Checked = true;
                    else if (package.Installstate == State.Newer)
                        radioUpdate.Checked = true;
                    radioInstall.Enabled = false;
                    radioIgnore.Enabled = false;
                    radioReinstall.Enabled = false;
                    radioUninstall.Enabled = false;
                    radioUpdate.Enabled = false;
                }
                else
                {
                    radioInstall.Enabled = true;
                    radioIgnore.Enabled = true;
                    radioReinstall.Enabled = true;
                    radioUninstall.Enabled = true;
                    radioUpdate.Enabled = true;
                }
            }

            // Hidden by default and shown again only when install is checked.
            diskSpaceLabel.Hide();
            if (radioInstall.Checked)
            {
                diskSpaceLabel.Show();
                package.SetRequest(Request.install);
            }
            else if (radioUpdate.Checked)
            {
                package.SetRequest(Request.update);
            }
            else if (radioReinstall.Checked)
            {
                package.SetRequest(Request.reinstall);

            }
            else if (radioIgnore.Checked)
            {
                // Ignoring a package that is already present (same or older) is recorded as
                // already rather than ignore, which statString shows as statAlready.
                if (package.Installstate == State.Older || package.Installstate == State.Same)
                {
                    package.SetRequest(Request.already);
                }
                else
                {
                    package.SetRequest(Request.ignore);
                }
            }
            // If no radio is checked, the request is left as it was and only the texts are
            // refreshed from it.
            stateText = statString(package.Request);
            selection.UpdateText(labelText, stateText);
            diskSpaceLabel.Text = diskSpaceString();
            // Still null when UpdateControls runs from radioIgnore during initRadioButtons, before
            // initCstmDirs has built any rows.
            if (customDirs != null)
            {
                foreach (CustomizeDirForm cdf in customDirs)
                {
                    // Each folder text box is reset to the shortened display form of its current
                    // target.
                    foreach (Control c in cdf.Panel.Controls)
                        if (c is TextBox)
                            c.Text = cdf.TextBoxText();
                }


                // Folder rows are visible only for install; update, reinstall, uninstall and
                // ignore all hide them.
                if (package.Request == Request.install)
                {
                    foreach (CustomizeDirForm cdf in customDirs)
                    {
                        cdf.Panel.Visible = true;
                    }
                }
                else
                {
                    foreach (CustomizeDirForm cdf in customDirs)
                    {
                        cdf.Panel.Visible = false;
                    }
                }
            }
        }

        /// <summary>
        /// Request.none, and any value not listed, gives an empty string.
        /// </summary>
        private string statString(Request request)
        {
            switch (request)
            {
                case Request.already: { return rm.GetString("statAlready"); }
                case Request.uninstall: { return rm.GetString("todoUninstall"); }
                case Request.reinstall: { return rm.GetString("todoReinstall"); }
                case Request.update: { return rm.GetString("todoUpdate"); }
                case Request.install: { return rm.GetString("todoInstall"); }
                case Request.ignore: { return rm.GetString("statIgnore"); }
            }
            return "";
        }

        private void state_Click(object sender, EventArgs e)
        {
            GroupBoxShow();
        }

        private void selectLabel()
        {
            selection.Show();
        }

        private void deSelectLabel()
        {
            selection.Hide();
        }

        private void ttPanel_MouseHover(object sender, EventArgs e)
        {
            SelectionToolTip.SetToolTip(ttPanel, description);
        }

        public void GroupBoxHide()
        {
            groupBox.Hide();
            deSelectLabel();
            isSelected = false;
        }

        /// <summary>
        /// Raises Show before its own box appears. Child packages rerun UpdateControls here, so a
        /// change to the parent's request since the last time the box was shown forces or frees
        /// their radios.
        /// </summary>
        public void GroupBoxShow()
        {
            Show();
            groupBox.Show();
            selectLabel();
            isSelected = true;
            if (package.Parent != null)
                UpdateControls();
        }
    }

    /// <summary>
    /// One folder row: a label, a text box and a browse button in a 350 by 46 panel, editing one
    /// CustomDir's target. The text box shows a shortened path while idle and the full path while
    /// being edited.
    /// </summary>
    public class CustomizeDirForm
    {

        TextBox textbox;
        Button button;
        Label description;
        Panel panel;
        string pathdescription;
        Point location;
        CustomSelectionForm customSelection;
        ResourceManager rm;
        CustomDir customDir;

        public Panel Panel { get { return panel; } }

        /// <summary>
        /// initDescription must follow initTextbox because it copies the text box's x position, and
        /// initPanel comes last because it adds all three controls.
        /// </summary>
        public CustomizeDirForm(CustomSelectionForm customSelection, CustomDir customDir, ResourceManager rm, Point location)
        {
            this.customDir = customDir;
            this.pathdescription = customDir.Title + " " + rm.GetString("pathdescription");
            this.location = location;
            this.customSelection = customSelection;
            this.rm = rm;
            initTextbox();
            initButton();
            initDescription();
            initPanel();
            button.Click += button_Click;
        }

        private void initTextbox()
        {
            textbox = new TextBox();
            textbox.Location = new System.Drawing.Point(6, 19);
            textbox.Name = "cstmDirTb_" + customDir.Pathname;
            textbox.Size = new System.Drawing.Size(310, 12);
            textbox.TabIndex = 2;
            textbox.Visible = true;

            //Functions to toggle the textbox from URL and textbox view mode
            textbox.Leave += textbox_Leave;
            textbox.Enter += textbox_Enter;
            textbox.Click += textbox_Enter;
            textbox.VisibleChanged += textbox_VisibleChanged;
            textbox.Enabled = true;

            // TextBoxText reads the text box's width, so this call needs the text box to exist
            // already.
            textbox.Text = this.TextBoxText();

            //Explicitly set Font to Segoe UI - 9 Points to overwrite Validations
            textbox.Font = new Font("Segoe UI", 9, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));

            //Unallowed Characters can not be entered
            textbox.TextChanged += textbox_TextChanged;

            //Pressing Enter will cause the selection of label
            textbox.KeyDown += textbox_KeyDown;
        }

        private void initButton()
        {
            button = new Button();
            button.Image = global::SetupBootstrapper.Properties.Resources.folder;
            button.Location = new System.Drawing.Point(322, 19);
            button.Name = "cstmDirBtn_" + customDir.Pathname;
            button.Size = new System.Drawing.Size(28, 23);
            button.TabIndex = 3;
            button.UseVisualStyleBackColor = true;
            button.Visible = true;
            // The tooltip object belongs to the owning CustomSelectionForm, so all rows share it.
            customSelection.SelectionToolTip.SetToolTip(button, rm.GetString("browse_tooltip"));
        }

        private void initDescription()
        {
            description = new Label();
            description.Name = "cstmDirDc_" + customDir.Pathname;
            description.Text = pathdescription;
            description.Location = new System.Drawing.Point(textbox.Location.X, 0);
            description.Size = new System.Drawing.Size(300, 16);
            description.Font = new Font("Segoe UI", 9, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            description.BackColor = Color.Transparent;
        }

        private void initPanel()
        {
            panel = new Panel();
            panel.Controls.Add(description);
            panel.Controls.Add(button);
            panel.Controls.Add(textbox);
            panel.Location = this.location;
            panel.Name = "cstmDirGb_" + customDir.Pathname;
            panel.Size = new System.Drawing.Size(350, 46);
            panel.TabStop = false;
            panel.Visible = true;
            panel.BackColor = Color.Transparent;
        }

        /// <summary>
        /// Shortens the target for display by replacing known folder prefixes with short names. The
        /// text box is created 310 wide, under the 340 limit, so the shortening applies at that
        /// width.
        /// </summary>
        public string TextBoxText()
        {
            string s = customDir.TargetDirectory;
            if (textbox.Width <= 340)
            {
                // A system without a start menu folder has nothing to shorten there.
                if (Environment.GetFolderPath(Environment.SpecialFolder.StartMenu) != "")
                    s = s.Replace(Environment.GetFolderPath(Environment.SpecialFolder.StartMenu), "Startmenu");
                // The common start menu path must be replaced before the common app data folder
                // that contains it; otherwise it would turn into
                // CommonAppDataFolder\Microsoft\Windows\Start Menu and no longer match.
                s = s.Replace(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Microsoft\Windows\Start Menu", "CommonStartMenu");
                s = s.Replace(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "CommonAppDataFolder");
                s = s.Replace(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "AppDataFolder");
            }
            return s;
        }

        private string toFuzzyByteString(long bytes)
        {
            double b = bytes;
            string[] formats = { "{0} " + rm.GetString("size_bytes"), "{0} " + rm.GetString("size_KB"),
                                "{0} "+ rm.GetString("size_MB"), "{0} "+ rm.GetString("size_GB"),
                                "{0} "+ rm.GetString("size_TB"), "{0} "+ rm.GetString("size_PB"),
                                "{0} "+ rm.GetString("size_EB") };
            var suffixIndex = 0;
            while (suffixIndex < formats.Length && b >= 1024)
            {
                b = (long)(100 * b / 1024d) / 100d;
                suffixIndex++;
            }
            return string.Format(formats[suffixIndex], b);
        }

        private void button_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog folderBrowser = new FolderBrowserDialog();
            // The dialog text includes this directory's cost, formatted the same way as the disk
            // space label.
            folderBrowser.Description = string.Format(rm.GetString("browser_text"), toFuzzyByteString(customDir.GetCost()));
            // A system without a start menu folder has no start menu to root the dialog in.
            if (Environment.GetFolderPath(Environment.SpecialFolder.StartMenu) != "" && customDir.TargetDirectory.Contains(Environment.GetFolderPath(Environment.SpecialFolder.StartMenu)))
            {
                // The dialog is rooted at the start menu only when the current target lies inside
                // it.
                folderBrowser.RootFolder = Environment.SpecialFolder.StartMenu;
            }
            folderBrowser.SelectedPath = customDir.TargetDirectory;
            if (folderBrowser.ShowDialog() == DialogResult.OK)
            {
                // A chosen folder is accepted only if its drive has room; the text box then shows
                // the full path until the next refresh shortens it.
                if (checkDiskSpace(folderBrowser.SelectedPath))
                {
                    customDir.SetTargetDir(folderBrowser.SelectedPath);
                    textbox.Text = customDir.TargetDirectory;
                }
            }
            folderBrowser.Dispose();
        }

        /// <summary>
        /// Free space must be strictly greater than the cost; on failure the message shows the
        /// shortfall, free space minus cost made positive. A path without a drive to measure
        /// (empty, a missing drive, a network share) is refused.
        /// </summary>
        private bool checkDiskSpace(string path)
        {
            try
            {
                // DriveInfo is built from the path's root; a path it cannot map throws and ends up
                // in the catch below.
                DriveInfo drive = new DriveInfo(path);
                if (drive.TotalFreeSpace > customDir.GetCost())
                    return true;
                else
                {
                    // Example: with 100 MB free and a cost of 150 MB, (100 - 150) * -1 gives the
                    // 50 MB shortfall shown in the message.
                    MessageBox.Show(string.Format(rm.GetString("outOfDiskspaceText"), toFuzzyByteString((drive.TotalFreeSpace - customDir.GetCost()) * -1)));
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Enter and Click both swap in the full editable target and put the caret at its end.
        /// </summary>
        private void textbox_Enter(object sender, EventArgs e)
        {
            textbox.Text = customDir.TargetDirectory;
            textbox.Select(textbox.Text.Length, 0);
        }

        private void textbox_Leave(object sender, EventArgs e)
        {
            // Leaving the box commits the typed path only when its drive has room; otherwise the
            // directory keeps its old target.
            if (checkDiskSpace(textbox.Text))
            {
                customDir.SetTargetDir(textbox.Text);
            }
        }

        //Focus changes on label, which results in selection of the installation option
        private void textbox_KeyDown(object sender, KeyEventArgs e)
        {
            //Pressing enter results in selection of option
            if (e.KeyData == Keys.Return)
            {
                description.Focus();
                Cursor.Show();
            }
            if (e.KeyData == Keys.Escape)
            {
                description.Focus();
                Cursor.Show();
            }
        }

        //No forbidden characters allowed
        private void textbox_TextChanged(object sender, EventArgs e)
        {
            // Only the last character is checked, which matches typing one character at a time.
            // Removing an invalid final character raises TextChanged again, which checks the new
            // last one, and the caret is put back at the end.
            if (textbox.Text.Length > 0)
            {
                int cursorPos = textbox.Text.Length - 1;
                if (Path.GetInvalidPathChars().Contains(textbox.Text[cursorPos]))
                {
                    textbox.Text = textbox.Text.Remove(cursorPos);
                    textbox.SelectionStart = cursorPos;
                }
            }
        }

        private void textbox_VisibleChanged(object sender, EventArgs e)
        {
            // UpdateControls shows and hides the panel, and each change comes through here,
            // resetting the box to the shortened form of the stored target.
            textbox.Text = this.TextBoxText();
        }
    }
}
