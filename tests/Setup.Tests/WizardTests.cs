/*
 * These tests drive the setup wizard as a user would: they click buttons and radio buttons, press
 * keys and raise events on a temporary folder of package files described by an XML fragment. They
 * then check the current page, control texts and the products that end up installed. Each test
 * disposes its own TestFolder and Wizard through using blocks. The helpers toInstallPage and
 * toCustomizePage walk from the welcome page to a given page, and choice and choose reach controls
 * inside a customize row's panel. Where a prompt or folder dialog is expected, Wizard.Answer is
 * called before the action that brings it up. Some tests change process-wide state (PATH, PUBLIC,
 * the current culture), and xUnit runs tests of the "Setup" collection one after another rather
 * than in parallel.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace SetupBootstrapper.Tests
{
    /// <summary>
    /// The wizard's pages, used through its buttons on a folder of real packages.
    /// </summary>
    [Collection("Setup")]
    public class WizardTests
    {
        /// <summary>
        /// The fragment has several top-level elements, so tests extend it by appending further
        /// elements such as guidedactivation, sharedDir or a second group. Tools.msi names
        /// Studio.msi as its parent, which is what the child-lock test depends on.
        /// </summary>
        const string sampleXml = "<product file=\"Studio.msi\"><title>Studio 5</title></product><group name=\"Sounds\"><title>Studio Sounds</title>"
            + "<msiPackage file=\"SoundsCore.msi\"/><msiPackage file=\"SoundsExtra.msi\"/></group><msiPackage file=\"Tools.msi\" parent=\"Studio.msi\"/>";

        /// <summary>
        /// With this folder and sampleXml the customize page shows four rows: Studio at index 0,
        /// Tools at 1, the Studio.msp patch at 2 and the Studio Sounds group at 3. Studio.msi and
        /// Studio_64bit.msi form the 32/64-bit pair.
        /// </summary>
        static TestFolder sample()
        {
            return new TestFolder().With("Studio.msi", "Studio_64bit.msi", "SoundsCore.msi", "SoundsExtra.msi", "Tools.msi", "Studio.msp").Xml(sampleXml);
        }

        /// <summary>
        /// The expected sequence is Welcome, Licence, 64-bit choice, Customize and Install. On the
        /// Install page Next reads "Install", so a further click would start installing; the test
        /// therefore steps back instead.
        /// </summary>
        [Fact]
        public void PagesFollowInOrderAndTheLicenceMustBeAccepted()
        {
            using (TestFolder folder = sample())
            using (Wizard wizard = new Wizard(folder))
            {
                Assert.Equal("pn_Welcome", wizard.Page);
                wizard.Click("btn_Next");
                Assert.Equal("pn_License_Agreement", wizard.Page);
                // Next stays disabled on the licence page until rb_Agree is clicked.
                Assert.False(wizard.Get<Button>("btn_Next").Enabled);
                wizard.Click("rb_Agree");
                Assert.True(wizard.Get<Button>("btn_Next").Enabled);
                wizard.Click("btn_Next");
                Assert.Equal("pn_64bit", wizard.Page);
                wizard.Click("btn_Next");
                Assert.Equal("pn_Customize", wizard.Page);
                wizard.Click("btn_Next");
                Assert.Equal("pn_Install", wizard.Page);
                Assert.Equal("Install", wizard.Get<Button>("btn_Next").Text);
                wizard.Click("btn_Back");
                Assert.Equal("pn_Customize", wizard.Page);
            }
        }
    
        [Fact]
        public void LicencePrintsOverAsManyPagesAsItTakes()
        {
            using (TestFolder folder = sample())
            using (Wizard wizard = new Wizard(folder))
            {
                wizard.Click("btn_Next");
                RichTextBox licence = wizard.Get<RichTextBox>("rt_License");
                Assert.StartsWith("Cytador End User License Agreement", licence.Text);
                // At 40 points the licence no longer fits on one page, so pages > 1 shows that
                // printing continues onto further pages rather than cutting the text.
                licence.Font = new System.Drawing.Font(licence.Font.FontFamily, 40);
                string printed = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "PDF");
                // Counting the files first means a PDF left by an earlier run is not taken for
                // this one; only a rise in the count starts the page check.
                int before = Directory.Exists(printed) ? Directory.GetFiles(printed).Length : 0;
                // The answer is given before the click, since the click is what shows the print
                // prompt.
                Wizard.Answer("OK");
                wizard.Click("btn_Print");
                // The PDF printer creates its file empty and fills it afterwards: wait until pdfinfo
                // reads the new file.
                int pages = 0;
                // The loop polls every 100 ms for up to 10 seconds. It reads the newest file by
                // last write time and swallows any exception, so an unfinished file simply leads
                // to another try. If no readable file appears, pages stays 0 and the assertion
                // fails.
                System.DateTime end = System.DateTime.Now.AddSeconds(10);
                while (pages == 0 && System.DateTime.Now < end)
                {
                    System.Threading.Thread.Sleep(100);
                    if (Directory.Exists(printed) && Directory.GetFiles(printed).Length > before)
                        try { pages = TestFolder.Pages(Directory.GetFiles(printed).OrderBy(f => File.GetLastWriteTimeUtc(f)).Last()); }
                        catch (System.Exception) { }
                }
                Assert.True(pages > 1);
            }
        }
    
        /// <summary>
        /// Each product code is checked in folder.Installed() to tell which platform's Studio
        /// package was actually installed.
        /// </summary>
        const string studio32 = "{5D1A1E10-0000-4000-8000-000000000001}";
        const string studio64 = "{5D1A1E10-0000-4000-8000-000000000002}";

        /// <summary>
        /// From the welcome page on to the Install page, the licence accepted.
        /// </summary>
        static void toInstallPage(Wizard wizard)
        {
            wizard.Click("btn_Next");
            wizard.Click("rb_Agree");
            // The first Next leads to the licence page, where rb_Agree enables Next. The loop then
            // passes however many pages the folder produces, so the helper also fits setups
            // without a 64-bit page. It stops before the click that would start the install.
            while (wizard.Page != "pn_Install")
                wizard.Click("btn_Next");
        }

        [Fact]
        public void StartShowsTheTitleWelcomePictureAndInstallDocument()
        {
            // Replacing the XML leaves only the product and a button-type document, so the welcome
            // page offers a link to ReadMe.pdf.
            using (TestFolder folder = sample().File("ReadMe.pdf", "%PDF-1.4").Xml("<product file=\"Studio.msi\"><title>Studio 5</title></product><document file=\"ReadMe.pdf\" type=\"button\"/>"))
            {
                new System.Drawing.Bitmap(12, 8).Save(Path.Combine(folder.Dir, "welcome.png"));
                // Putting the stubs' shell folder first on PATH means the explorer.exe that the
                // link starts is found there. The assertion below then reads back the command line
                // it recorded.
                System.Environment.SetEnvironmentVariable("PATH", Path.Combine(TestFolder.Stubs, "shell") + ":" + System.Environment.GetEnvironmentVariable("PATH"));
                using (Wizard wizard = new Wizard(folder))
                {
                    Assert.Equal("Cytador Studio 5 Setup", wizard.Form.Text);
                    Assert.Equal("Welcome to the Cytador Studio 5 Setup program.", wizard.Get<Label>("lb_Welcome").Text);
                    Assert.Equal(6, wizard.Get<ProgressBar>("pb_Initialize").Value);
                    Assert.Equal(new System.Drawing.Size(12, 8), wizard.Get<PictureBox>("pb_Welcome").Image.Size);
                    LinkLabel document = wizard.Get<LinkLabel>("ll_openDoc");
                    Assert.True(document.Visible);
                    Assert.Equal("Open Read Me Document", document.Text);
                    // The link is fired through its OnLinkClicked handler with its first link, as
                    // a user's click on it would.
                    Wizard.Raise(document, "OnLinkClicked", new LinkLabelLinkClickedEventArgs(document.Links[0]));
                    Assert.Equal("explorer.exe /select, " + Path.Combine(folder.Dir, "ReadMe.pdf") + "\n", folder.Recorded());
                }
            }
        }

        [Fact]
        public void ChoosingThe32BitPlatformInstallsIts32BitPackages()
        {
            using (TestFolder folder = sample())
            using (Wizard wizard = new Wizard(folder))
            {
                wizard.Click("btn_Next");
                wizard.Click("rb_Agree");
                wizard.Click("btn_Next");
                // The clicks run: licence to 64-bit page, the 32-bit choice (which sets
                // SelectedPlatform to "x86"), then Customize, then Install, and the last Next
                // starts installing.
                wizard.Click("rb_32bit");
                Assert.Equal("x86", wizard.Setup.SelectedPlatform);
                wizard.Click("btn_Next");
                wizard.Click("btn_Next");
                wizard.Click("btn_Next");
                Assert.Contains(studio32, folder.Installed());
                Assert.DoesNotContain(studio64, folder.Installed());
            }
        }

        [Fact]
        public void InstallRunsTheListAndFinishShowsEachFinalState()
        {
            // guidedactivation, with default="checked", makes the Finish page show an activation
            // box that is already ticked.
            using (TestFolder folder = sample().Xml(sampleXml + "<guidedactivation default=\"checked\" activated=\"true\"/>"))
            {
                // The stub ProgramFilesX86 tree is copied in because finishing with activation
                // checked runs a program from there. The assertion on folder.Recorded() checks its
                // command line.
                Copy(Path.Combine(TestFolder.Stubs, "ProgramFilesX86"), folder.ProgramFilesX86);
                Directory.CreateDirectory(Path.Combine(folder.Dir, "bb"));
                // A picture under bb gives the billboard timer a slide to show during the install.
                new System.Drawing.Bitmap(12, 8).Save(Path.Combine(folder.Dir, "bb", "slide1bbt1.png"));
                using (Wizard wizard = new Wizard(folder))
                {
                    toInstallPage(wizard);
                    // The first two labels of the Install page are skipped; after them come the
                    // heading and the package titles in install order.
                    Assert.Equal(new[] { "Packages to install:", "Studio", "Tools", "Studio Sounds" }, wizard.Labels("pn_Install").Skip(2));
                    wizard.Click("btn_Next");
                    Assert.Contains(wizard.Get<Panel>("pn_Install").Controls.OfType<Label>(), l => l.Text == "Copying new files");
                    // Only the billboard timer, which runs while the install does, shows a slide.
                    Assert.Contains(wizard.Get<PictureBox>("pb_Install").Image, wizard.Setup.Config.Billboards.Keys);
                    Assert.Equal("pn_Finish", wizard.Page);
                    List<string> states = wizard.Labels("pn_Finish");
                    // On the Finish page each title label is followed by its state label, so
                    // IndexOf plus one gives the state. The patch stays "ignore" because the
                    // 64-bit Studio is not installed.
                    Assert.Equal("done", states[states.IndexOf("Studio") + 1]);
                    Assert.Equal("ignore", states[states.IndexOf("Studio 64bit 5.0.1 Update") + 1]);
                    Assert.True(wizard.Get<CheckBox>("cb_guidedActivation").Checked);
                    Assert.Equal("Finish", wizard.Get<Button>("btn_Cancel").Text);
                    wizard.Click("btn_Cancel");
                    Assert.True(wizard.Form.IsDisposed);
                    Assert.Equal("eLCC.exe -GuidedActivation\n", folder.Recorded());
                    // Four products are installed: Studio, Tools and the two Sounds packages. The
                    // ignored patch is not among them.
                    Assert.Equal(4, folder.Installed().Count);
                }
            }
        }

        [Fact]
        public void AGroupOnlySetupFinishesWithTheActivationBoxOffered()
        {
            // With no product element, only a group is installed, yet the Finish page still shows
            // the activation box.
            using (TestFolder folder = new TestFolder().With("SoundsCore.msi", "SoundsExtra.msi")
                .Xml("<group name=\"Sounds\"><msiPackage file=\"SoundsCore.msi\"/><msiPackage file=\"SoundsExtra.msi\"/></group><guidedactivation default=\"checked\" activated=\"true\"/>"))
            {
                Copy(Path.Combine(TestFolder.Stubs, "ProgramFilesX86"), folder.ProgramFilesX86);
                using (Wizard wizard = new Wizard(folder))
                {
                    toInstallPage(wizard);
                    wizard.Click("btn_Next");
                    Assert.Equal("pn_Finish", wizard.Page);
                    Assert.True(wizard.Get<CheckBox>("cb_guidedActivation").Visible);
                    Assert.Equal(2, folder.Installed().Count);
                }
            }
        }

        static void Copy(string from, string to)
        {
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                // Adding 1 to from.Length also drops the separator after the source folder. For
                // example, from "C:\s" and file "C:\s\a\b.exe" give "a\b.exe", which is then
                // joined to the target.
                string target = Path.Combine(to, file.Substring(from.Length + 1));
                // Subfolders are created first because File.Copy does not create missing folders.
                // Without overwrite it fails on a target that already exists.
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
        }

        [Fact]
        public void CancelBeforeInstallingAsksAndClosesTheWizard()
        {
            using (TestFolder folder = sample())
            using (Wizard wizard = new Wizard(folder))
            {
                wizard.Click("btn_Next");
                // Answering No keeps the wizard open, while Yes closes it, and in both cases
                // nothing is installed.
                Wizard.Answer("No");
                wizard.Click("btn_Cancel");
                Assert.False(wizard.Form.IsDisposed);
                Wizard.Answer("Yes");
                wizard.Click("btn_Cancel");
                Assert.True(wizard.Form.IsDisposed);
                Assert.Empty(folder.Installed());
            }
        }

        [Fact]
        public void GermanUsersGetGermanStringsAndLicence()
        {
            System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
            // The culture is saved and restored in finally, so a failed assertion does not leave
            // de-DE for the tests that run after this one. The window title is expected to stay
            // the same in German.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                using (TestFolder folder = sample())
                using (Wizard wizard = new Wizard(folder))
                {
                    Assert.Equal("Weiter", wizard.Get<Button>("btn_Next").Text);
                    Assert.Equal("Cytador Studio 5 Setup", wizard.Form.Text);
                    Assert.StartsWith("Cytador Endbenutzer-Lizenzvereinbarung", wizard.Get<RichTextBox>("rt_License").Text);
                }
            }
            finally
            {
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }
        }
    
        static void toCustomizePage(Wizard wizard)
        {
            wizard.Click("btn_Next");
            wizard.Click("rb_Agree");
            // This stops on Customize instead of Install, so tests can inspect and change rows
            // before the install list is built.
            while (wizard.Page != "pn_Customize")
                wizard.Click("btn_Next");
        }

        static Control choice(Control[] row, string name)
        {
            // row[0] is the row's clickable header and row[1] its detail panel. The search goes
            // through nested controls, and null comes back when the row does not offer that
            // choice, which tests use with Assert.Null.
            return row[1].Controls.Find(name, true).FirstOrDefault();
        }

        static void choose(Control[] row, string name)
        {
            ((RadioButton)choice(row, name)).PerformClick();
            // DoEvents handles whatever the click posted to the message queue before the test
            // looks at other rows.
            Application.DoEvents();
        }

        [Fact]
        public void CustomizeRowsOfferTheChoicesOfTheirStateAndChangeTheInstallList()
        {
            using (TestFolder folder = sample())
            using (Wizard wizard = new Wizard(folder))
            {
                toCustomizePage(wizard);
                List<Control[]> rows = wizard.Rows;
                Assert.Equal(4, rows.Count);
                Assert.True(rows[0][1].Visible);
                // Only one detail panel is open at a time. Down moves from row 0 to row 1; from
                // row 1, Up goes back to row 0, and a second Up wraps round to the last row, 3.
                wizard.Key(Keys.Down);
                Assert.True(rows[1][1].Visible);
                Assert.False(rows[0][1].Visible);
                wizard.Key(Keys.Up);
                wizard.Key(Keys.Up);
                Assert.True(rows[3][1].Visible);
                // Clicking a row's header through OnClick opens that row's panel.
                Wizard.Raise(rows[1][0], "OnClick", System.EventArgs.Empty);
                Assert.True(rows[1][1].Visible);

                Control[] tools = rows[1];
                Assert.Equal("Customize: Tools", tools[1].Text);
                Assert.NotNull(choice(tools, "radioInstall"));
                Assert.Null(choice(tools, "radioReinstall"));
                Assert.Contains(tools[1].Controls.OfType<Label>(), l => l.Text == "Required disk space: 95 bytes");
                // Tools' default folder is built from the test folder's ProgramFilesX86, with
                // backslash-joined parts.
                Assert.Equal(folder.ProgramFilesX86 + "\\Cytador\\Tools", choice(tools, "cstmDirTb_INSTALLDIR").Text);
                Control[] patch = rows[2];
                Assert.Null(choice(patch, "radioUpdate"));
                // The patch row offers no Update, since its product is not installed.
                Assert.Contains(patch[1].Controls.OfType<Label>(), l => l.Text == "This update is for Cytador Studio, which is not installed.");

                // Setting the Sounds group to Ignore drops it from the install list, while Tools
                // stays on it.
                choose(rows[3], "radioIgnore");
                wizard.Click("btn_Next");
                Assert.DoesNotContain("Studio Sounds", wizard.Labels("pn_Install"));
                Assert.Contains("Tools", wizard.Labels("pn_Install"));
            }
        }

        [Fact]
        public void InstalledPackagesOfferReinstallAndUninstallAndTheirPatchAnUpdate()
        {
            using (TestFolder folder = sample())
            {
                // Installing the 64-bit Studio first turns its row into a choice between reinstall
                // and uninstall, and makes Update the preselected choice for the patch.
                folder.Install("Studio_64bit.msi");
                using (Wizard wizard = new Wizard(folder))
                {
                    toCustomizePage(wizard);
                    Control[] studio = wizard.Rows[0], patch = wizard.Rows[2];
                    Assert.Null(choice(studio, "radioInstall"));
                    Assert.NotNull(choice(studio, "radioReinstall"));
                    Assert.True(((RadioButton)choice(patch, "radioUpdate")).Checked);
                    choose(studio, "radioUninstall");
                    wizard.Click("btn_Next");
                    List<string> labels = wizard.Labels("pn_Install");
                    // On the Install page each heading label is followed by the packages under it,
                    // so the label after the heading is the first package.
                    Assert.Equal("Studio", labels[labels.IndexOf("Packages to uninstall:") + 1]);
                    Assert.Equal("Studio 64bit 5.0.1 Update", labels[labels.IndexOf("Packages to update:") + 1]);
                }
            }
        }

        [Fact]
        public void AChildRowIsLockedWhileItsParentIsToBeInstalled()
        {
            using (TestFolder folder = sample())
            using (Wizard wizard = new Wizard(folder))
            {
                toCustomizePage(wizard);
                Control[] studio = wizard.Rows[0], tools = wizard.Rows[1];
                // While Studio is to be installed, Tools cannot be ignored. Setting Studio back to
                // Install after Tools was ignored forces Tools back to Install and locks it again.
                Assert.False(choice(tools, "radioIgnore").Enabled);
                choose(studio, "radioIgnore");
                Assert.True(choice(tools, "radioIgnore").Enabled);
                choose(tools, "radioIgnore");
                choose(studio, "radioInstall");
                Assert.True(((RadioButton)choice(tools, "radioInstall")).Checked);
                Assert.False(choice(tools, "radioIgnore").Enabled);
            }
        }

        [Fact]
        public void SharedFoldersChangeTogetherAndFollowTheAllUsersSwitch()
        {
            // OfferFolder makes SoundsCore offer an INSTALLDIR folder, and sharedDir ties that
            // folder to the Tools one, so a change in either row reaches both.
            using (TestFolder folder = sample().OfferFolder("SoundsCore.msi").Xml(sampleXml + "<sharedDir dir=\"INSTALLDIR\"/>"))
            using (Wizard wizard = new Wizard(folder))
            {
                toCustomizePage(wizard);
                TextBox tools = (TextBox)choice(wizard.Rows[1], "cstmDirTb_INSTALLDIR");
                string chosen = Path.Combine(folder.Home, "Cytador");
                tools.Text = chosen;
                // Raising OnLeave stands for the user leaving the box, after which the Sounds
                // group's folder shows the same typed path.
                Wizard.Raise(tools, "OnLeave", System.EventArgs.Empty);
                Assert.Equal(chosen, wizard.Setup.Groups[0].CustomDirs.Single().TargetDirectory);

                // Ticking the all-users box moves the shared folder under PUBLIC, and the Sounds
                // row's text box follows.
                wizard.Click("cb_Allusers");
                string common = Path.Combine(System.Environment.GetEnvironmentVariable("PUBLIC"), "Cytador");
                Assert.Equal(common, wizard.Setup.Groups[0].CustomDirs.Single().TargetDirectory);
                Assert.Equal(common, ((TextBox)choice(wizard.Rows[3], "cstmDirTb_INSTALLDIR")).Text);
                // Without PUBLIC (older Windows) a user's folder stays where it is.
                wizard.Click("cb_Allusers");
                System.Environment.SetEnvironmentVariable("PUBLIC", null);
                wizard.Click("cb_Allusers");
                Assert.Equal(chosen, wizard.Setup.Groups[0].CustomDirs.Single().TargetDirectory);
                wizard.Click("btn_Next");
                wizard.Click("btn_Next");
                Assert.Equal(4, folder.Installed(true).Count);
            }
        }

        [Fact]
        public void NothingToDoLeavesOnlyFinish()
        {
            // Without XML, and with both Studio_64bit.msi and Tools.msi installed, the Install
            // page has nothing to do. Cancel then closes the wizard without any prompt being
            // answered.
            using (TestFolder folder = new TestFolder().With("Studio.msi", "Studio_64bit.msi", "Tools.msi"))
            {
                folder.Install("Studio_64bit.msi");
                folder.Install("Tools.msi");
                using (Wizard wizard = new Wizard(folder))
                {
                    toInstallPage(wizard);
                    Assert.Contains("There is nothing to install. Click Finish to close the Setup.", wizard.Labels("pn_Install"));
                    Assert.False(wizard.Get<Button>("btn_Next").Enabled);
                    wizard.Click("btn_Cancel");
                    Assert.True(wizard.Form.IsDisposed);
                }
            }
        }

        [Fact]
        public void RightClicksWriteVerboseLogsAndSaveThemAsAZip()
        {
            using (TestFolder folder = sample())
            using (Wizard wizard = new Wizard(folder))
            {
                toInstallPage(wizard);
                // Right-clicking Next installs with verbose logging, which writes one log per
                // package, such as Tools_install.log, into the install log's folder.
                wizard.RightClick("btn_Next");
                Assert.Equal("pn_Finish", wizard.Page);
                string logs = wizard.Setup.InstallLog.Directory;
                Assert.Contains("ActionStart: Action", File.ReadAllText(Path.Combine(logs, "Tools_install.log")));
                Wizard.Answer("Save");
                // Right-clicking Cancel on the Finish page saves the logs as a zip in the current
                // folder. The zip is deleted afterwards so that Single still finds exactly one on
                // a later run.
                wizard.RightClick("btn_Cancel");
                string zip = Directory.GetFiles(System.Environment.CurrentDirectory, "Cytador Studio 5 setupLog.zip").Single();
                using (System.IO.Compression.ZipArchive archive = System.IO.Compression.ZipFile.OpenRead(zip))
                    Assert.Contains(archive.Entries, e => e.Name == "setupLog.txt");
                File.Delete(zip);
            }
        }

        [Fact]
        public void CancelWhileInstallingAsksAndStopsTheSequence()
        {
            // A group holds the 32/64-bit pair.
            using (TestFolder folder = sample().Xml(sampleXml + "<group name=\"Main\"><msiPackage file=\"Studio.msi\"/></group>"))
            using (Wizard wizard = new Wizard(folder))
            {
                toInstallPage(wizard);
                // The click waits in the window's queue, as a user's does, until the window
                // handles its messages while a package installs.
                Wizard.Answer("Yes");
                // Both answers are given before anything starts, in the order the prompts are
                // expected once cancelling begins.
                Wizard.Answer("OK");
                // BeginInvoke only posts the Cancel click, and the click that follows starts the
                // install, so the cancel is handled mid-install. The test then expects a closed
                // wizard and nothing installed.
                wizard.Form.BeginInvoke((System.Action)(() => wizard.Click("btn_Cancel")));
                wizard.Click("btn_Next");
                Assert.True(wizard.Form.IsDisposed);
                Assert.Empty(folder.Installed());
            }
        }
    
        [Fact]
        public void TheBrowseButtonMakesTheChosenFolderTheTarget()
        {
            using (TestFolder folder = sample())
            using (Wizard wizard = new Wizard(folder))
            {
                toCustomizePage(wizard);
                CustomDir dir = wizard.Setup.UngroupedMsiPackages.CustomDirs.Single();
                // The callback picks the "Personal" node under the dialog tree's first root before
                // OK is given. Clicking Tools' browse button then makes that folder Tools' target.
                Wizard.Answer("OK", dialog =>
                {
                    TreeView folders = dialog.Controls.OfType<TreeView>().Single();
                    folders.SelectedNode = folders.Nodes[0].Nodes.Cast<TreeNode>().Single(n => n.Text == "Personal");
                });
                Wizard.Raise(choice(wizard.Rows[1], "cstmDirBtn_INSTALLDIR"), "OnClick", System.EventArgs.Empty);
                Assert.Equal(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), dir.TargetDirectory);
            }
        }

        [Fact]
        public void ATypedFolderIsRefusedWhenItsDriveHasNoRoom()
        {
            // The package says its files take 2 TB.
            using (TestFolder folder = sample().Files("Tools.msi", 1000, int.MaxValue))
            using (Wizard wizard = new Wizard(folder))
            {
                toCustomizePage(wizard);
                TextBox tools = (TextBox)choice(wizard.Rows[1], "cstmDirTb_INSTALLDIR");
                CustomDir dir = wizard.Setup.UngroupedMsiPackages.CustomDirs.Single();
                tools.Text = Path.Combine(folder.Home, "Tools");
                // OK answers the prompt about the drive having no room, after which the target
                // falls back to its default.
                Wizard.Answer("OK");
                Wizard.Raise(tools, "OnLeave", System.EventArgs.Empty);
                Assert.Equal(dir.DefaultTargetDirectory, dir.TargetDirectory);
                // A cleared box names no drive.
                tools.Text = "";
                Wizard.Raise(tools, "OnLeave", System.EventArgs.Empty);
                Assert.Equal(dir.DefaultTargetDirectory, dir.TargetDirectory);
            }
        }
    }
}
