/*
 * Runs Setup.exe from the console in a throwaway folder, then checks its printed progress lines
 * and the product codes left recorded as installed. Most tests build the folder with sample(),
 * which holds six packages and a layout naming a product and a group of two packages. Some also
 * put a shell script in place of the eLicenser installer before running Setup with arguments.
 * positions turns expected lines into output offsets so that their order can be compared.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace SetupBootstrapper.Tests
{
    /// <summary>
    /// The console starts of Setup.exe: help, silent install and silent uninstall.
    /// </summary>
    [Collection("Setup")]
    public class ConsoleTests
    {
        /// <summary>
        /// Codes the tests expect to find installed; the checks compare them sorted, so the
        /// differing last digit sets their order.
        /// </summary>
        const string studio32 = "{5D1A1E10-0000-4000-8000-000000000001}";
        const string studio64 = "{5D1A1E10-0000-4000-8000-000000000002}";
        const string soundsCore = "{5D1A1E10-0000-4000-8000-000000000003}";
        const string soundsExtra = "{5D1A1E10-0000-4000-8000-000000000004}";
        const string tools = "{5D1A1E10-0000-4000-8000-000000000005}";

        static TestFolder sample()
        {
            return new TestFolder().With("Studio.msi", "Studio_64bit.msi", "SoundsCore.msi", "SoundsExtra.msi", "Tools.msi", "Studio.msp")
                .Xml("<product file=\"Studio.msi\"><title>Studio 5</title></product><group name=\"Sounds\"><title>Studio Sounds</title>"
                    + "<msiPackage file=\"SoundsCore.msi\"/><msiPackage file=\"SoundsExtra.msi\"/></group>");
        }

        /// <summary>
        /// Writes the script under the installer's file name, starting in the folder, and makes it
        /// executable so that Setup can start it as it would the real installer.
        /// </summary>
        static void elcInstaller(TestFolder folder, string script)
        {
            string file = Path.Combine(folder.Dir, "eLicenserControlSetup.exe");
            File.WriteAllText(file, "#!/bin/sh\ncd \"" + folder.Dir + "\"\n" + script + "\n");
            Mono.Unix.Native.Syscall.chmod(file, Mono.Unix.Native.FilePermissions.ACCESSPERMS);
        }

        /// <summary>
        /// Gives the first offset of each line followed by its newline, or -1 when it is absent;
        /// the newline keeps "progrInstall Studio" from matching inside "progrInstall Studio
        /// 64bit".
        /// </summary>
        static int[] positions(string output, params string[] lines)
        {
            return lines.Select(line => output.IndexOf(line + "\n")).ToArray();
        }

        [Fact]
        public void HelpPrintsTheUsage()
        {
            using (TestFolder folder = new TestFolder())
            {
                string output = folder.Run("?");
                Assert.Contains("Setup.exe silent ( <x86> <uninstall> )", output);
                Assert.Contains("  allusers\t- install for all users", output);
            }
        }

        [Fact]
        public void SilentInstallRunsThePackagesInOrderThenTheDuePatch()
        {
            using (TestFolder folder = sample())
            {
                string output = folder.Run("silent");
                Assert.Contains("Scan Install Files\n......", output);
                int[] order = positions(output, "progrInstall Studio", "progrInstall Tools", "progrInstall Sounds Core", "progrInstall Sounds Extra", "Finished Installation");
                // All offsets positive means every line was printed; equal to its own sorted copy
                // means they were printed in the listed order.
                Assert.True(order.All(p => p > 0) && order.SequenceEqual(order.OrderBy(p => p)), output);
                Assert.Equal(new[] { studio64, soundsCore, soundsExtra, tools }, folder.Installed().OrderBy(c => c));

                // On the second run everything is already installed, so no install line appears
                // and only the patch Studio.msp is reported.
                output = folder.Run("silent");
                Assert.DoesNotContain("progrInstall", output);
                Assert.Contains("progrUpdate Studio 64bit 5.0.1 Update\n", output);
            }
        }

        [Fact]
        public void SilentX86AllUsersInstallsThe32BitPackageForTheMachine()
        {
            using (TestFolder folder = sample())
            {
                folder.Run("silent", "x86", "allusers");
                Assert.Equal(new[] { studio32, soundsCore, soundsExtra, tools }, folder.Installed(true).OrderBy(c => c));
                Assert.Equal(4, folder.Installed().Count);
            }
        }

        [Fact]
        public void SilentUninstallRemovesThePlatformsPackagesAndGroups()
        {
            using (TestFolder folder = sample())
            {
                folder.Run("silent");
                string output = folder.Run("silent", "uninstall");
                Assert.Contains("progrUninstall Studio\n", output);
                Assert.Contains("progrUninstall Sounds Extra\n", output);
                Assert.Empty(folder.Installed());
            }
        }

        [Fact]
        public void SilentRunWaitsForTheELicenserInstaller()
        {
            using (TestFolder folder = sample())
            {
                // The script saves its arguments and sleeps two seconds before leaving a marker,
                // so Setup must have passed exactly "/n" and waited if Studio's record is written
                // no earlier than the marker.
                elcInstaller(folder, "echo \"$*\" > elc-args; sleep 2; touch elc-ended");
                string output = folder.Run("silent");
                Assert.True(output.IndexOf("progrInstall eLicenser Control Center\n") < output.IndexOf("progrInstall Studio\n"), output);
                Assert.Equal("/n\n", File.ReadAllText(Path.Combine(folder.Dir, "elc-args")));
                // Mono keeps each registry key's values in a values.xml under the home folder; the
                // one file naming studio64 is Studio's record.
                string record = Directory.GetFiles(Path.Combine(folder.Home, ".mono/registry"), "values.xml", SearchOption.AllDirectories)
                    .Single(f => File.ReadAllText(f).Contains(studio64));
                Assert.True(File.GetLastWriteTimeUtc(record) >= File.GetLastWriteTimeUtc(Path.Combine(folder.Dir, "elc-ended")));
            }
        }

        [Fact]
        public void SilentRunReportsAFailedPackageAndGoesOn()
        {
            using (TestFolder folder = sample())
            {
                // The package goes missing after the scan, so the installer cannot open it.
                elcInstaller(folder, "rm Tools.msi");
                string output = folder.Run("silent");
                // 1620 is the error the package reader raises when msiinfo cannot open the file.
                Assert.Contains("installation_failed\nerrorcode: 1620\n", output);
                Assert.Contains("progrInstall Sounds Extra\n", output);
                Assert.DoesNotContain(tools, folder.Installed());
            }
        }
    }
}
