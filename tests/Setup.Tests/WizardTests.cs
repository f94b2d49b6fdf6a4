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
        const string sampleXml = "<product file=\"Studio.msi\"><title>Studio 5</title></product><group name=\"Sounds\"><title>Studio Sounds</title>"
            + "<msiPackage file=\"SoundsCore.msi\"/><msiPackage file=\"SoundsExtra.msi\"/></group><msiPackage file=\"Tools.msi\" parent=\"Studio.msi\"/>";

        static TestFolder sample()
        {
            return new TestFolder().With("Studio.msi", "Studio_64bit.msi", "SoundsCore.msi", "SoundsExtra.msi", "Tools.msi", "Studio.msp").Xml(sampleXml);
        }

        [Fact]
        public void PagesFollowInOrderAndTheLicenceMustBeAccepted()
        {
            using (TestFolder folder = sample())
            using (Wizard wizard = new Wizard(folder))
            {
                Assert.Equal("pn_Welcome", wizard.Page);
                wizard.Click("btn_Next");
                Assert.Equal("pn_License_Agreement", wizard.Page);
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
                licence.Font = new System.Drawing.Font(licence.Font.FontFamily, 40);
                string printed = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "PDF");
                int before = Directory.Exists(printed) ? Directory.GetFiles(printed).Length : 0;
                Wizard.Answer("OK");
                wizard.Click("btn_Print");
                for (int i = 0; i < 100 && (!Directory.Exists(printed) || Directory.GetFiles(printed).Length == before); i++)
                    System.Threading.Thread.Sleep(100);
                string pdf = Directory.GetFiles(printed).OrderBy(f => File.GetLastWriteTimeUtc(f)).Last();
                Assert.True(TestFolder.Pages(pdf) > 1);
            }
        }
    
        const string studio32 = "{5D1A1E10-0000-4000-8000-000000000001}";
        const string studio64 = "{5D1A1E10-0000-4000-8000-000000000002}";

        /// <summary>
        /// From the welcome page on to the Install page, the licence accepted.
        /// </summary>
        static void toInstallPage(Wizard wizard)
        {
            wizard.Click("btn_Next");
            wizard.Click("rb_Agree");
            while (wizard.Page != "pn_Install")
                wizard.Click("btn_Next");
        }

        [Fact]
        public void StartShowsTheTitleWelcomePictureAndInstallDocument()
        {
            using (TestFolder folder = sample().File("ReadMe.pdf", "%PDF-1.4").Xml("<product file=\"Studio.msi\"><title>Studio 5</title></product><document file=\"ReadMe.pdf\" type=\"button\"/>"))
            {
                new System.Drawing.Bitmap(12, 8).Save(Path.Combine(folder.Dir, "welcome.png"));
                System.Environment.SetEnvironmentVariable("PATH", Path.Combine(TestFolder.Stubs, "bin") + ":" + System.Environment.GetEnvironmentVariable("PATH"));
                using (Wizard wizard = new Wizard(folder))
                {
                    Assert.Equal("Cytador Studio 5 Setup", wizard.Form.Text);
                    Assert.Equal("Welcome to the Setup of Cytador Studio 5.", wizard.Get<Label>("lb_Welcome").Text);
                    Assert.Equal(6, wizard.Get<ProgressBar>("pb_Initialize").Value);
                    Assert.Equal(new System.Drawing.Size(12, 8), wizard.Get<PictureBox>("pb_Welcome").Image.Size);
                    LinkLabel document = wizard.Get<LinkLabel>("ll_openDoc");
                    Assert.True(document.Visible);
                    Assert.Equal("Open Read Me Document", document.Text);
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
            using (TestFolder folder = sample().Xml(sampleXml + "<guidedactivation default=\"checked\" activated=\"true\"/>"))
            {
                Copy(Path.Combine(TestFolder.Stubs, "ProgramFilesX86"), folder.ProgramFilesX86);
                using (Wizard wizard = new Wizard(folder))
                {
                    toInstallPage(wizard);
                    Assert.Equal(new[] { "Packages to install:", "Studio", "Tools", "Studio Sounds" }, wizard.Labels("pn_Install").Skip(2));
                    wizard.Click("btn_Next");
                    Assert.Equal("pn_Finish", wizard.Page);
                    List<string> states = wizard.Labels("pn_Finish");
                    Assert.Equal("done", states[states.IndexOf("Studio") + 1]);
                    Assert.Equal("ignore", states[states.IndexOf("Studio 64bit 5.0.1 Update") + 1]);
                    Assert.True(wizard.Get<CheckBox>("cb_guidedActivation").Checked);
                    Assert.Equal("Finish", wizard.Get<Button>("btn_Cancel").Text);
                    wizard.Click("btn_Cancel");
                    Assert.True(wizard.Form.IsDisposed);
                    Assert.Equal("eLCC.exe -GuidedActivation\n", folder.Recorded());
                    Assert.Equal(4, folder.Installed().Count);
                }
            }
        }

        static void Copy(string from, string to)
        {
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(to, file.Substring(from.Length + 1));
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
    }
}
