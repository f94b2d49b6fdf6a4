/*
 * Runs setup as a console flow without dialogs. The constructor stores the options, builds a Setup
 * from baseDir and runs it at once, so the constructor returns only after installation ends. Run
 * attaches console handlers, scans packages, picks the platform, optionally marks everything for
 * uninstall, then runs the installation sequence and disposes the log. Each package announced by
 * NextPackage gets its own handlers, and currentPackage names it in status lines.
 */
using System;
using Microsoft.Deployment.WindowsInstaller;
using System.Windows.Forms;

namespace SetupBootstrapper
{
    public class RunSilent
    {
        private string platform;
        private string baseDir;
        private Setup setup;

        private WindowsInstallerPackage currentPackage;

        private bool uninstall;

        public RunSilent(string baseDir, string platform, bool uninstall, bool allusers)
        {
            this.platform = platform;
            this.baseDir = baseDir;
            this.uninstall = uninstall;
            setup = new Setup(baseDir);
            this.Run(allusers);
        }

        private void Run(bool allusers)
        {
            // Handlers are attached before scanning and running so that scan dots and status lines
            // reach the console from the start.
            foreach (Media media in setup.Config.Media)
            {
                media.DiskChange += new diskChange(media_DiskChange);
            }
            setup.NextPackage += new currentPackage(setup_NextPackage);
            setup.MsiScanStatusUpdate += new msiScanStatus(setup_MsiScanStatusUpdate);
            setup.MsiStatusUpdate += new msiStatus(package_MsiStatusUpdate);

            Console.WriteLine("Scan Install Files");
            setup.GetMsiPackages();
            // Only "x86" or "x64" count as an explicit choice; any other value, including null,
            // falls back to setup.SelectedPlatform.
            if ((platform == "x86") || (platform == "x64"))
            {
                setup.SetPlatform(platform);
            }
            else
            {
                setup.SetPlatform(setup.SelectedPlatform);
            }
            // Without uninstall, each package keeps the request chosen from its install state when
            // it was created.
            if (uninstall)
            {
                // set uninstall packages
                foreach (MSIPackage package in setup.UngroupedMsiPackages.Packages(setup.SelectedPlatform))
                {
                    package.SetRequest(Request.uninstall);
                }
                foreach (MSIGroup group in setup.Groups)
                {
                    group.SetRequest(Request.uninstall);
                }
            }
            setup.SwitchUser(allusers);
            Console.WriteLine("\nStart Installation");
            setup.RunInstallationSequence(false);
            Console.WriteLine("\nFinished Installation");

            setup.InstallLog.Dispose();
        }

        #region Events

        private void setup_NextPackage(WindowsInstallerPackage package, ICustomizable runningGroup)
        {
            this.currentPackage = package;

            package.PackageStatusUpdate += new msiStatus(package_MsiStatusUpdate);
            package.NewMsiMessage += new msiMessage(package_NewMsiMessage);
            package.MsiProgressUpdate += new msiProgress(package_MsiProgressUpdate);
            package.ReportError += new msiError(package_ReportError);
        }

        private void setup_MsiScanStatusUpdate(int count, int max)
        {
            Console.Write(".");
        }

        private void package_MsiStatusUpdate(string status)
        {
            // Before the first package the status is the eLicenser Control Center's.
            Console.WriteLine("\n" + status + " " + (this.currentPackage != null ? this.currentPackage.Name : "eLicenser Control Center"));
        }
        private void package_NewMsiMessage(string message)
        {
        }
        /// <summary>
        /// Splits on spaces and reads fields by position. Example: "1: 2 2: 1024 3: 0 4: 1" gives
        /// [1]="2" and [3]="1024" with 8 fields, so one dot is printed.
        /// </summary>
        private void package_MsiProgressUpdate(string message)
        {
            string[] progressData = message.Split(' ');
            switch (progressData[1])
            {
                case "0":
                    // parameter for total number of ticks
                    if (progressData[7] == "1")
                        Console.WriteLine(" ");
                    break;
                case "2":
                    // parameter for total number of progress tick
                    if ((progressData[3] != "") && (progressData.Length > 5))
                    {
                        Console.Write(".");
                    }
                    break;
            }
        }
        private void package_ReportError(string name, string error, string message, int errorCode)
        {
            // 1602 is the Windows Installer code for a cancel by the user, so nothing is printed
            // for it.
            if (errorCode == 1602)
                return;
            Console.WriteLine(error);
            
            Console.WriteLine("errorcode: " + errorCode.ToString());
        }

        /// <summary>
        /// Prints the prompt and returns true at once without reading any console input.
        /// </summary>
        private bool media_DiskChange(string volumeLabel, string packageName)
        {
            string text = String.Format("Please insert the disk: {0}", volumeLabel);
            Console.WriteLine(text);
            return true;
        }
        
        #endregion

    }
}
