/*
 * Checks the setup engine's rules against real packages in throwaway folders. Each test builds a
 * TestFolder from sample packages and a Setup.xml, and may install some packages through Windows
 * Installer first. It then scans with scan, or reads the configuration alone, and asserts on
 * packages, requests, run order or settings. The shared Collection makes xUnit run these tests one
 * at a time, which they need because TestFolder sets process-wide environment variables and clears
 * the one record of installed products.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Deployment.WindowsInstaller;
using Xunit;

namespace SetupBootstrapper.Tests
{
    /// <summary>
    /// The rules the console and the wizard rest on: scanning, grouping and order, requests from
    /// install states, patches, Setup.xml and the setup log.
    /// </summary>
    [Collection("Setup")]
    public class RulesTests
    {
        /// <summary>
        /// Product code of the sample Tools.msi; packages built with it count as other versions of
        /// the same product, so their install state is judged against an installed Tools.msi.
        /// </summary>
        const string toolsCode = "{5D1A1E10-0000-4000-8000-000000000005}";

        /// <summary>
        /// Scans the folder as the silent run does, with the handlers the setup needs attached.
        /// </summary>
        static Setup scan(TestFolder folder)
        {
            Setup setup = new Setup(folder.Dir);
            // Every event gets an empty handler, and NextPackage gives each package its own
            // handlers before it runs, so the engine finds subscribers wherever it raises one.
            setup.MsiScanStatusUpdate += (count, max) => { };
            setup.MsiStatusUpdate += status => { };
            setup.NextPackage += (package, group) =>
            {
                package.PackageStatusUpdate += status => { };
                package.NewMsiMessage += message => { };
                package.MsiProgressUpdate += message => { };
                package.ReportError += (name, error, message, code) => { };
            };
            // The scan must come first: SetPlatform is then handed back the platform the scan
            // chose, which is x64 here unless the folder is built as 32-bit.
            setup.GetMsiPackages();
            setup.SetPlatform(setup.SelectedPlatform);
            return setup;
        }

        static List<string> names(IEnumerable<WindowsInstallerPackage> packages)
        {
            // Sorted by display name so assertions do not depend on scan order; the name is the
            // product's, e.g. SoundsCore.msi reads as "Sounds Core".
            return packages.Select(p => p.Name).OrderBy(n => n).ToList();
        }

        static MSIPackage package(Setup setup, string file)
        {
            // Matches on file name only, so packages in subfolders are found too; Single fails the
            // test when none or several match.
            return setup.UngroupedMsiPackages.Packages(setup.SelectedPlatform).Single(p => Path.GetFileName(p.PackageFile) == file);
        }

        [Fact]
        public void ScanTakesIncludedFoldersWholeTheBaseFolderTopOnlyLessExcludes()
        {
            using (TestFolder folder = new TestFolder().With("Studio.msi", "Deep/Tools.msi", "Extras/SoundsCore.msi", "Extras/Old/SoundsExtra.msi"))
            {
                // With no Setup.xml every package is found, however deep it lies.
                Assert.Equal(new[] { "Sounds Core", "Sounds Extra", "Studio", "Tools" }, names(scan(folder).UngroupedMsiPackages.Packages("x64")));
                folder.Xml("<include><path msi=\"/Extras\"/></include><exclude><path msi=\"Old\"/></exclude>");
                // Once an include is given, /Extras is taken whole and the base folder only at its
                // top, so Deep/Tools.msi drops out; the exclude "Old" removes
                // Extras/Old/SoundsExtra.msi.
                Assert.Equal(new[] { "Sounds Core", "Studio" }, names(scan(folder).UngroupedMsiPackages.Packages("x64")));
            }
        }

        [Fact]
        public void A32BitSystemLeavesOutThe64BitPackages()
        {
            // Passing false leaves the ProgramFiles(x86) folder missing, which the setup takes as
            // a 32-bit system.
            using (TestFolder folder = new TestFolder(false).With("Studio.msi", "Studio_64bit.msi"))
            {
                Setup setup = scan(folder);
                Assert.False(setup.Win64);
                Assert.Equal("x86", setup.SelectedPlatform);
                Assert.False(setup.PlatformPairsAvailable);
                Assert.Equal("x86", setup.UngroupedMsiPackages.Packages("x86").Single().Platform);
            }
        }

        [Fact]
        public void PackagesRunUngroupedFirstThenPatchesGroupsAndLaterDiscs()
        {
            using (TestFolder folder = new TestFolder().With("Studio.msi", "Studio_64bit.msi", "SoundsCore.msi", "SoundsExtra.msi", "Tools.msi", "Studio.msp")
                .Package("Extra.msi", "Cytador Extra", "{5D1A1E10-0000-4000-8000-000000000006}", "1.0.0")
                .Xml("<product file=\"Studio.msi\"/><Media Disk=\"1\" Volume=\"DISC1\"/><Media Disk=\"2\" Volume=\"DISC2\"/>"
                    + "<group name=\"Sounds\" Disk=\"2\"><msiPackage file=\"SoundsCore.msi\"/><msiPackage file=\"SoundsExtra.msi\"/></group>"
                    + "<group name=\"Main\"><msiPackage file=\"Studio.msi\"/></group><msiPackage file=\"Extra.msi\" Disk=\"2\"/>"))
            {
                // With Studio_64bit installed, Studio.msp applies and its request becomes update.
                folder.Install("Studio_64bit.msi");
                Setup setup = scan(folder);
                Assert.Equal("Main", setup.MainGroup.Name);
                Assert.Equal(new[] { "Main", "Sounds" }, setup.Groups.Select(g => g.Name));
                List<string> order = new List<string>();
                setup.NextPackage += (package, group) => order.Add(package.Name);
                // Expected order: ungrouped Tools, then the patch, then the Sounds group in its
                // package order, then Extra. Extra is ungrouped but sits on disc 2, so it runs
                // last. The installed Studio 64bit of group Main never appears, so NextPackage is
                // not raised for it.
                Assert.True(setup.RunInstallationSequence(false));
                Assert.Equal(new[] { "Tools", "Studio 64bit 5.0.1 Update", "Sounds Core", "Sounds Extra", "Extra" }, order);
            }
        }

        [Fact]
        public void DefaultRequestsFollowTheInstallState()
        {
            using (TestFolder folder = new TestFolder().With("Studio.msi", "Tools.msi", "SoundsCore.msi")
                .Package("ToolsNew.msi", "Cytador Tools New", toolsCode, "2.2.0").Package("ToolsOld.msi", "Cytador Tools Old", toolsCode, "2.0.0")
                .Xml("<msiPackage file=\"SoundsCore.msi\" default=\"disabled\"/>"))
            {
                // ToolsNew (2.2.0) and ToolsOld (2.0.0) share the installed product's code, which
                // makes them Newer and Older rather than Absent.
                folder.Install("Tools.msi");
                Setup setup = scan(folder);
                Assert.Equal(State.Absent, package(setup, "Studio.msi").Installstate);
                // Default requests: absent gives install, default="disabled" gives ignore, the
                // same or an older version gives already, and a newer one gives update.
                Assert.Equal(Request.install, package(setup, "Studio.msi").Request);
                Assert.Equal(Request.ignore, package(setup, "SoundsCore.msi").Request);
                Assert.Equal(State.Same, package(setup, "Tools.msi").Installstate);
                Assert.Equal(Request.already, package(setup, "Tools.msi").Request);
                Assert.Equal(State.Newer, package(setup, "ToolsNew.msi").Installstate);
                Assert.Equal(Request.update, package(setup, "ToolsNew.msi").Request);
                Assert.Equal(State.Older, package(setup, "ToolsOld.msi").Installstate);
                Assert.Equal(Request.already, package(setup, "ToolsOld.msi").Request);
            }
        }

        [Fact]
        public void RequestsAreKeptToWhatTheStateAllows()
        {
            using (TestFolder folder = new TestFolder().With("Studio.msi", "Tools.msi", "SoundsCore.msi", "SoundsExtra.msi", "Studio.msp")
                .Package("ToolsNew.msi", "Cytador Tools New", toolsCode, "2.2.0")
                .Xml("<group name=\"Sounds\"><msiPackage file=\"SoundsCore.msi\"/><msiPackage file=\"SoundsExtra.msi\"/></group>"))
            {
                // Installing SoundsCore but not SoundsExtra leaves the Sounds group partly
                // installed, which the group reports as Newer.
                folder.Install("Tools.msi");
                folder.Install("SoundsCore.msi");
                Setup setup = scan(folder);
                MSIPackage absent = package(setup, "Studio.msi"), same = package(setup, "Tools.msi"), newer = package(setup, "ToolsNew.msi");
                // Each row sets a request on a package in a given state and names the request the
                // package keeps. E.g. reinstall on an absent package turns into install, and
                // uninstall on an absent one turns into ignore.
                var cases = new[]
                {
                    new { package = same, request = Request.install, result = Request.ignore },
                    new { package = newer, request = Request.install, result = Request.update },
                    new { package = absent, request = Request.reinstall, result = Request.install },
                    new { package = same, request = Request.reinstall, result = Request.reinstall },
                    new { package = absent, request = Request.uninstall, result = Request.ignore },
                    new { package = same, request = Request.uninstall, result = Request.uninstall },
                    new { package = absent, request = Request.update, result = Request.install },
                    new { package = same, request = Request.update, result = Request.ignore },
                    new { package = same, request = Request.ignore, result = Request.already },
                    new { package = newer, request = Request.defaultDisable, result = Request.ignore },
                };
                foreach (var c in cases)
                {
                    c.package.SetRequest(c.request);
                    // The message names package, state, asked and kept request, so a failing row
                    // can be told apart from the others.
                    Assert.True(c.result == c.package.Request, c.package.Name + " " + c.package.Installstate + " asked " + c.request + ": " + c.package.Request);
                }

                MSIGroup sounds = setup.Groups.Single();
                Assert.Equal(State.Newer, sounds.Installstate);
                sounds.SetRequest(Request.uninstall);
                // Uninstalling the group passes uninstall to the installed Sounds Core and ignore
                // to the absent Sounds Extra, in name order.
                Assert.Equal(new[] { Request.uninstall, Request.ignore }, sounds.Packages("x64").OrderBy(p => p.Name).Select(p => p.Request).ToArray());

                MSPPackage patch = setup.MspPackages.Single();
                // The patch's target, Studio_64bit, is not installed here, so an update request is
                // kept to ignore.
                patch.SetRequest(Request.update);
                Assert.Equal(Request.ignore, patch.Request);
            }
        }

        [Fact]
        public void APatchAppliesOnlyToTheVersionsOfItsTransforms()
        {
            using (TestFolder folder = new TestFolder().With("Studio_64bit.msi", "Studio.msp")
                .Package("Studio49.msi", "Cytador Studio", "{5D1A1E10-0000-4000-8000-000000000002}", "4.9.0"))
            {
                // Studio49 carries Studio's product code at 4.9.0, a version the patch's
                // transforms do not name, so the patch stays Absent and ignored.
                folder.Install("Studio49.msi");
                MSPPackage patch = scan(folder).MspPackages.Single();
                Assert.Equal(State.Absent, patch.Installstate);
                Assert.Equal(Request.ignore, patch.Request);

                folder.Install("Studio_64bit.msi");
                Setup setup = scan(folder);
                patch = setup.MspPackages.Single();
                Assert.Equal(State.Newer, patch.Installstate);
                Assert.Equal(Request.update, patch.Request);
                Assert.True(setup.RunInstallationSequence(false));
                // After the run the patched product reports 5.0.1, and a fresh scan sees the patch
                // as Same.
                Assert.Equal(new System.Version(5, 0, 1), new ProductInstallation("{5D1A1E10-0000-4000-8000-000000000002}").ProductVersion);
                Assert.Equal(State.Same, scan(folder).MspPackages.Single().Installstate);
            }
        }

        [Fact]
        public void AnUpgradePackageReplacesTheProductInItsFolder()
        {
            using (TestFolder folder = new TestFolder().With("Tools.msi"))
            {
                // First run installs Tools.msi; its install folder is kept to compare after the
                // upgrade.
                Assert.True(scan(folder).RunInstallationSequence(false));
                string location = new ProductInstallation(toolsCode).InstallLocation;
                // Rebuilding Tools.msi at 2.2.0 with the same code and default="upgrade" makes the
                // second run replace the installed version rather than skip it.
                folder.Package("Tools.msi", "Cytador Tools", toolsCode, "2.2.0").Xml("<msiPackage file=\"Tools.msi\" default=\"upgrade\"/>");
                Assert.True(scan(folder).RunInstallationSequence(false));
                Assert.Equal(new System.Version(2, 2, 0), new ProductInstallation(toolsCode).ProductVersion);
                // The upgrade must land in the same folder the first version used.
                Assert.Equal(location, new ProductInstallation(toolsCode).InstallLocation);
            }
        }

        [Fact]
        public void OnlyFoldersThatADialogSetsAreOfferedUpToTheirRoot()
        {
            // The root folder names itself as its parent, as a package may; a feature in the
            // program menu folder is not offered.
            using (TestFolder folder = new TestFolder().With("Tools.msi").Query("Tools.msi",
                "UPDATE Directory SET Directory_Parent = 'TARGETDIR' WHERE Directory = 'TARGETDIR'",
                "INSERT INTO Directory (Directory, Directory_Parent, DefaultDir) VALUES ('PROGRAMMENUDIR', 'TARGETDIR', 'Menu')",
                "INSERT INTO Feature (Feature, Title, Display, Level, Directory_, Attributes) VALUES ('Menu', 'Menu', 2, 1, 'PROGRAMMENUDIR', 0)"))
            {
                // The scan runs on a task with a 30-second wait, so a scan that does not end fails
                // this test instead of blocking the run.
                System.Threading.Tasks.Task<Setup> scanning = System.Threading.Tasks.Task.Run(() => scan(folder));
                Assert.True(scanning.Wait(30000), "the scan ends");
                // Only INSTALLDIR is offered; PROGRAMMENUDIR, though a feature uses it, is not.
                Assert.Equal(new[] { "INSTALLDIR" }, package(scanning.Result, "Tools.msi").CustomDirs.Select(d => d.Pathname));
            }
        }

        [Fact]
        public void SetupXmlIsReadWhole()
        {
            // The driver and documents exist as empty files so the paths Setup.xml gives point to
            // real files.
            using (TestFolder folder = new TestFolder().File("Driver/eLicenserControlSetup.exe", "").File("ReadMe.pdf", "").File("Manual.pdf", "")
                .Xml("<product file=\"Studio.msi\"><title>Studio 5</title></product><Media Disk=\"2\" Volume=\"DISC2\"/><Media Disk=\"1\" Volume=\"DISC1\"/>"
                    + "<group name=\"Sounds\" default=\"disabled\" Disk=\"2\" parent=\"Studio.msi\"><title>Studio Sounds</title><sharedDir dir=\"SOUNDDIR\"/>"
                    + "<msiPackage file=\"SoundsCore.msi\"/></group><group name=\"Far\" Disk=\"3\"><msiPackage file=\"Far.msi\"/></group>"
                    + "<msiPackage file=\"Tools.msi\" ui=\"full\" default=\"hidden\" parent=\"Studio.msi\" Disk=\"1\"/>"
                    + "<msiPackage file=\"Old.msi\" default=\"upgrade\"/><msiPackage file=\"Extra.msi\" default=\"disabled\"/>"
                    + "<sharedDir dir=\"INSTALLDIR\"/><platform default=\"x86\"/><include><path msi=\"/Extras/Packages\"/></include>"
                    + "<exclude><path msp=\"Old\"/></exclude><path graphics=\"/Art\" elc=\"Driver/eLicenserControlSetup.exe\"/>"
                    + "<document file=\"ReadMe.pdf\" type=\"button\"/><document file=\"Manual.pdf\" type=\"checkbox\" default=\"checked\"/>"
                    + "<billboard t=\"3\"/><billboard t=\"1.5\"/><guidedactivation default=\"checked\" activated=\"true\"/>"))
            {
                // path graphics="/Art" makes the configuration read images from Art; 4x4 bitmaps
                // are enough for them to load.
                Directory.CreateDirectory(Path.Combine(folder.Dir, "Art/bb"));
                new System.Drawing.Bitmap(4, 4).Save(Path.Combine(folder.Dir, "Art/welcome.png"));
                new System.Drawing.Bitmap(4, 4).Save(Path.Combine(folder.Dir, "Art/bb/slide1bbt12.png"));
                new System.Drawing.Bitmap(4, 4).Save(Path.Combine(folder.Dir, "Art/bb/slide2.png"));
                ConfigLoader config = new ConfigLoader(folder.Dir);

                Assert.Equal("Studio.msi", config.MainMSI);
                // The title from <product> comes back with a prefix in front of "Studio 5".
                Assert.Equal("Cytador Studio 5", config.SetupTitle);
                // Media are sorted by disc number even though Setup.xml lists disc 2 first.
                Assert.Equal(new[] { 1, 2 }, config.Media.Select(m => m.Number));
                // Disc 1 lists the files marked Disk="1", here Tools.msi only.
                Assert.Equal(new[] { "Tools.msi" }, config.Media[0].Files);
                MSIGroup sounds = config.Groups[0];
                Assert.Equal("Sounds", sounds.Name);
                Assert.Equal("Studio Sounds", sounds.Title);
                Assert.Equal("SOUNDDIR", sounds.SharedDir);
                Assert.Equal(2, sounds.Media.Number);
                // Group Far names disc 3, which no Media element declares, so it has no medium.
                Assert.Null(config.Groups[1].Media);
                // Disabled holds group names and package files together, in Setup.xml order.
                Assert.Equal(new[] { "Sounds", "Extra.msi" }, config.Disabled);
                Assert.Equal(new Dictionary<string, string> { { "Sounds", "Studio.msi" }, { "Tools.msi", "Studio.msi" } }, config.Parents);
                Assert.Equal(new[] { "Tools.msi" }, config.FullUiList);
                Assert.Equal(new[] { "Tools.msi" }, config.Hidden);
                Assert.Equal(new[] { "Old.msi" }, config.UpgradeList);
                Assert.Equal("INSTALLDIR", config.SharedDir);
                Assert.Equal("x86", config.DefaultPlatform);
                // The leading slash of an include path is dropped and its separator becomes a
                // backslash.
                Assert.Equal(new[] { "Extras\\Packages" }, config.Includes);
                Assert.Equal(new[] { "Old" }, config.Excludes);
                // The elc path is relative to the folder and comes back combined with it, with a
                // backslash separator.
                Assert.Equal(Path.Combine(folder.Dir, "Driver\\eLicenserControlSetup.exe"), config.ElcInstaller);
                Assert.NotNull(config.WelcomePng);
                // Only the billboard timings are compared, sorted, since the dictionary's order is
                // not relied on.
                Assert.Equal(new[] { 3, 12 }, config.Billboards.Values.OrderBy(t => t));
                Assert.True(config.InstallDocument.Valid);
                // The checkbox document becomes the finish document; the button document is the
                // one checked for validity.
                Assert.Equal(Path.Combine(folder.Dir, "Manual.pdf"), config.FinishDocument.DocFile);
                Assert.True(config.FinishDocumentChecked);
                Assert.True(config.Guidedactivation);
                Assert.True(config.GaActivated);
            }
        }

        [Fact]
        public void TheSetupLogRecordsSettingsAndPackagesAndGoesWithTheSetup()
        {
            using (TestFolder folder = new TestFolder().With("Studio.msi", "Tools.msi", "SoundsCore.msi")
                .Xml("<product file=\"Studio.msi\"><title>Studio 5</title></product><group name=\"Sounds\"><title>Studio Sounds</title><msiPackage file=\"SoundsCore.msi\"/></group>"))
            {
                Setup setup = scan(folder);
                // The run's result is not asserted; only the log it writes is checked.
                setup.RunInstallationSequence(false);
                // The log folder lies under the temp folder and is named after the setup title.
                Assert.Equal(Path.Combine(Path.GetTempPath(), "Cytador Studio 5 Setup Log"), setup.InstallLog.Directory);
                string log = File.ReadAllText(Path.Combine(setup.InstallLog.Directory, "setupLog.txt"));
                foreach (string part in new[] { "Cytador Studio 5 SetupLog", "System Information:", "selectedPlatform: x64", "msi Package: Tools", "request: install", "GROUP: Studio Sounds" })
                    Assert.Contains(part, log);
                // Disposing the log deletes its whole folder, as the next assertion checks.
                setup.InstallLog.Dispose();
                Assert.False(Directory.Exists(setup.InstallLog.Directory));
            }
        }
    }
}
