/*
 * Wraps one Windows Installer package for a bootstrapper. It reads the package database to get
 * install priority, platform, properties, disk space, customizable target directories and
 * AppSearch paths, then runs install, reinstall, update or uninstall through the installer API.
 * The constructor gathers the customizable directories and the AppSearch values first, because
 * getInstallOptions joins both into the installOptions command-line string. SetRequest maps a
 * requested action onto one that fits the current install state and refreshes the attached
 * selection forms. RunInstallation later dispatches on that request and records done or failure,
 * while SetMedia and CompareTo let packages be ordered by priority.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Win32;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Deployment.WindowsInstaller.Package;

namespace SetupBootstrapper
{
    /// <summary>
    /// represantation of a msi software package
    /// </summary>
    public class MSIPackage : WindowsInstallerPackage, IComparable, ICustomizable
    {
        public MSIPackage(string file, InstallUIOptions uiOptions, Log log, bool upgrade)
            : base(file, uiOptions, log)
        {
            // Order matters: childs, customDirs and appSearch must all be assigned before
            // getInstallOptions reads them. getCustomizeDirectories also sets vstSoundSCAvailable,
            // which getInstallOptions checks.
            this.upgrade = upgrade;
            childs = new List<CustomSelectionForm>();
            customDirs = getCustomizeDirectories();
            appSearch = getAppSearch();
            // Builds an initial option string without ALLUSERS. install and the reinstall
            // fallbacks rebuild it with the caller's alluser flag.
            getInstallOptions(false);
        }

        /// <summary>
        /// Set by getCustomizeDirectories when the package has a feature named SFA_Shortcuts. It
        /// enables the feature-removal options in getInstallOptions.
        /// </summary>
        private bool vstSoundSCAvailable = false;
        /// <summary>
        /// Property assignments passed to InstallProduct. Every entry ends with a space so the
        /// pieces can be concatenated.
        /// </summary>
        private string installOptions;
        /// <summary>
        /// AppSearch assignments computed once in the constructor. sourceDir is used as it was at
        /// that moment.
        /// </summary>
        private string appSearch;
        public bool Hidden = false;
        /// <summary>
        /// Set by SetMedia. While it is null, checkDiskChange skips the disk prompt.
        /// </summary>
        private Media disk = null;
        /// <summary>
        /// Selection forms registered through AddSelections. Each is refreshed whenever SetRequest
        /// changes the request.
        /// </summary>
        private List<CustomSelectionForm> childs;
        /// <summary>
        /// When true, an update removes the product and installs it fresh, and getInstallOptions
        /// may add INSTALLDIR from installedLocation.
        /// </summary>
        private bool upgrade;
        private MSIPackage parent;

        public MSIPackage Parent
        {
            get { return parent; }
            set { parent = value; }
        }

        /// <summary>
        /// Returns 3 by default, or 4 when any Media row has a non-empty DiskPrompt. For example,
        /// rows with prompts "" and "Disk 2" give 4.
        /// </summary>
        protected override int getInstallPrio()
        {
            int prio = 3; //low priority
            using (Database db = new Database(PackageFile, DatabaseOpenMode.ReadOnly))
            {
                // Any database or query error is swallowed, so the method falls back to priority
                // 3.
                try
                {
                    if (db.Tables.Contains("Media"))
                    {
                        var Medias = db.ExecuteStringQuery("SELECT `DiskPrompt` FROM `Media`");
                        foreach (string diskPrompt in Medias)
                        {
                            if (diskPrompt != "")
                            {
                                prio = 4; //install on high priority
                            }
                        }
                    }
                }
                catch (Exception) { }
            }
            return prio;
        }

        /// <summary>
        /// retrieves appsearch propertys and validates them against the search signatures
        /// and creates the parameter for Setup.exe command line.
        /// </summary>
        /// <returns></returns>
        private string getAppSearch()
        {
            string appSearch = "";
            using (Database db = new Database(PackageFile, DatabaseOpenMode.ReadOnly))
            {
                // An exception midway returns the pairs collected up to that point, not an empty
                // string.
                try
                {
                    if (db.Tables.Contains("AppSearch"))
                    {
                        IList<string> PropList = db.ExecuteStringQuery("SELECT `Property` FROM `AppSearch`");
                        IList<string> SignatureList = new List<string>();
                        // Without a DrLocator table the signature list stays empty, so no property
                        // yields a value.
                        if (db.Tables.Contains("DrLocator"))
                            SignatureList = db.ExecuteStringQuery("SELECT `Signature_` FROM `DrLocator`");

                        foreach (string Property in PropList)
                        {
                            IList query = db.ExecuteQuery("SELECT Property FROM AppSearch");
                            if (query.Contains(Property))
                            {
                                // The ? placeholder is bound from the Record, so property names
                                // need no quoting in the SQL.
                                string Signature = (string)db.ExecuteScalar("SELECT `Signature_` FROM `AppSearch` WHERE `Property` = ?", new Record(Property));
                                if (SignatureList.Contains(Signature))
                                {
                                    string RelPath = (string)db.ExecuteScalar("SELECT `Path` FROM `DrLocator` WHERE `Signature_` = ?", new Record(Signature));

                                    //search signature is a path
                                    if (RelPath != "")
                                    {
                                        RelPath = RelPath.Replace("[SourceDir]", sourceDir + "\\");  //search in relative Property paths
                                        if (Directory.Exists(RelPath)) //create Setup.exe option
                                            appSearch += Property + "=\"" + RelPath + "\" ";
                                    }
                                    else
                                    { //search signature is a file
                                        // An empty Path means the signature locates a file. Its
                                        // directory comes from the parent DrLocator row and its
                                        // name from the Signature table, joined with a backslash
                                        // before [SourceDir] is expanded.
                                        string parSignature = (string)db.ExecuteScalar("SELECT `Parent` FROM `DrLocator` WHERE `Signature_` = ?", new Record(Signature));
                                        string parRelPath = (string)db.ExecuteScalar("SELECT `Path` FROM `DrLocator` WHERE `Signature_` = ?", new Record(parSignature));
                                        string checkFile = (string)db.ExecuteScalar("SELECT `FileName` FROM `Signature` WHERE `Signature` = ?", new Record(Signature));
                                        checkFile = (parRelPath + "\\" + checkFile).Replace("[SourceDir]", sourceDir + "\\");
                                        if (File.Exists(checkFile))
                                            appSearch += Property + "=\"" + checkFile + "\" ";
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception) { }
            }
            return appSearch;
        }

        /// <summary>
        /// creates Install string for Setup.exe
        /// </summary>
        private void getInstallOptions(bool alluser)
        {
            // Rebuilt from scratch on every call, so repeated calls do not pile up options, and
            // the result reflects the current TargetDirectory values of customDirs.
            string options = "";
            string featureOptions = "";
            foreach (CustomDir cDir in customDirs)
            {
                if (cDir.TargetDirectory != cDir.DefaultTargetDirectory)  //Custom User input
                    options += cDir.Pathname + "=\"" + cDir.TargetDirectory + "\" ";
                else
                    options += cDir.Pathname + "=\"" + cDir.DefaultTargetDirectory + "\" ";

                // Only applies when the package has the SFA_Shortcuts feature. If the chosen
                // directory lies under the common or per-user application data folder, every
                // feature is installed except SFA_Shortcuts.
                if (cDir.Pathname == "VSTSOUNDINSTDIR" && vstSoundSCAvailable)
                {
                    //workaround for VST Sound 2012 Soundbank path, because only Program Files Folder was asked for which causes to an error
                    if ((cDir.TargetDirectory.Contains(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)) || cDir.TargetDirectory.Contains(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData))))
                        featureOptions = "ADDLOCAL=ALL REMOVE=SFA_Shortcuts ";
                }

            }

            // Only for upgrade packages with a known installedLocation; the product is then
            // reinstalled into its existing directory.
            if (upgrade && !string.IsNullOrEmpty(installedLocation))  // special patch for vst banks
                options += "INSTALLDIR=\"" + installedLocation + "\" ";

            // Final order is directories, then INSTALLDIR, AppSearch, ALLUSERS=1 and the feature
            // options. For example: VSTSOUNDINSTDIR="C:\ProgramData\X" ALLUSERS=1 ADDLOCAL=ALL
            // REMOVE=SFA_Shortcuts (with a trailing space).
            installOptions = options;
            installOptions += appSearch;
            if (alluser) installOptions += "ALLUSERS=1 ";
            installOptions += featureOptions;
        }

        public void AddSelections(CustomSelectionForm selection)
        {
            childs.Add(selection);
        }

        /// <summary>
        /// sets the packages boostrapper request
        /// </summary>
        /// <param name="req">requested action</param>
        public void SetRequest(Request req)
        {
            // Narrows the requested action by Installstate. For example, install on an Absent
            // package stays install, on Newer becomes update, and otherwise becomes ignore. ignore
            // on an Older or Same package becomes already, and uninstall on Absent or Unknown
            // becomes ignore.
            switch (req)
            {
                case Request.defaultDisable:
                    // The flag is set before setDefaultRequest runs, so that call sees the package
                    // as disabled by default.
                    defaultDisabled = true;
                    request = setDefaultRequest();
                    break;
                case Request.setDefault:
                    request = setDefaultRequest();
                    break;
                case Request.install:
                    if (Installstate == State.Absent)
                        request = Request.install;
                    else if (Installstate == State.Newer)
                        request = Request.update;
                    else
                        request = Request.ignore;
                    break;
                case Request.reinstall:
                    if (Installstate == State.Absent)
                        request = Request.install;
                    else
                        request = Request.reinstall;
                    break;
                case Request.uninstall:
                    if (Installstate == State.Absent || Installstate == State.Unknown)
                        request = Request.ignore;
                    else request = Request.uninstall;
                    break;
                case Request.update:
                    if (Installstate == State.Newer)
                        request = Request.update;
                    else if (Installstate == State.Absent)
                        request = Request.install;
                    else request = Request.ignore;
                    break;
                case Request.ignore:
                    if (Installstate == State.Older || Installstate == State.Same)
                        request = Request.already;
                    else request = Request.ignore;
                    break;
                // Any other value, such as done or failure, is stored unchanged.
                default:
                    request = req;
                    break;
            }
            // Lets each attached selection form redraw its controls for the new request.
            foreach (CustomSelectionForm csf in childs)
            {
                csf.UpdateControls();
            }
        }

        public void SetMedia(Media media)
        {
            disk = media;
            // Only disc numbers of 2 and up change priority. For example, disc 3 gives installPrio
            // 8, above the 3 or 4 that getInstallPrio yields.
            if (media.Number >= 2)
                installPrio = 5 + media.Number;
        }

        /// <summary>
        /// Only a package whose installState is Absent is examined; otherwise the list is empty. It
        /// opens a silent session and runs the costing actions in the order the installer requires,
        /// so that feature costs are available.
        /// </summary>
        private List<CustomDir> getCustomizeDirectories()
        {
            List<MSIFeature> featureList = new List<MSIFeature>();
            if (installState == State.Absent)
            {
                Session session = null;
                try
                {
                    // Sets the installer UI level for later calls in this process too. install,
                    // uninstall and reinstall each set their own level before running.
                    Installer.SetInternalUI(InstallUIOptions.Silent);
                    session = Installer.OpenPackage(file, false);
                    session.DoAction("CostInitialize");
                    session.DoAction("FileCost");
                    session.DoAction("CostFinalize");
                    session.DoAction("InstallValidate");
                    foreach (FeatureInfo fInfo in session.Features)
                    {
                        if (fInfo.Name == "SFA_Shortcuts")
                            vstSoundSCAvailable = true;

                        // Features with no customizable directory return "" and are left out.
                        string dirName = getFeatureDirectory(fInfo.Name);

                        if (dirName != "")
                        {
                            // The second flag passed is true here, while getDiskSpace passes false
                            // for both flags.
                            long cost = fInfo.GetCost(false, true, InstallState.Local);
                            featureList.Add(new MSIFeature(fInfo.Name, fInfo.Title, file, fInfo.Description, dirName, true, cost));
                        }
                    }
                    session.Close();
                }
                catch (InstallerException) { if (session != null) session.Close(); }
            }

            List<CustomDir> customDirs = new List<CustomDir>();
            foreach (MSIFeature mf in featureList)
                customDirs.Add(new CustomDir(mf.Directory, mf.TargetDirectory, mf.DefaultTargetDirectory, mf.Title, mf.Cost));

            return customDirs;
        }

        protected override void getProperties()
        {
            // Creates one entry per MSIProperty value. A property missing from the package maps to
            // "".
            properties = new Dictionary<MSIProperty, string>();
            foreach (MSIProperty property in Enum.GetValues(typeof(MSIProperty)))
                properties.Add(property, getPropertyValue(property.ToString()));
            // ProductVersion must be a version string that parses, such as "5.0.10".
            version = new Version(properties[MSIProperty.ProductVersion]);
        }

        /// <summary>
        /// Opens the database on every call and returns "" when the property is absent or a query
        /// fails.
        /// </summary>
        private string getPropertyValue(string propName)
        {
            string PropValue = "";
            using (Database db = new Database(file, DatabaseOpenMode.ReadOnly))
            {
                try
                {
                    IList query = db.ExecuteQuery("SELECT Property FROM Property");
                    if (query.Contains(propName))
                    {
                        PropValue = (string)db.ExecuteScalar("SELECT `Value` FROM `Property` WHERE `Property` = ?", new Record(propName));
                    }
                }
                catch (Exception) { PropValue = ""; }
            }
            return PropValue;
        }

        /// <summary>
        /// Returns the feature's Directory_ only when it is non-empty, is not PROGRAMMENUDIR, and
        /// appears as an Argument in the ControlEvent table, so that some dialog control event
        /// refers to it. Every other case returns "".
        /// </summary>
        private string getFeatureDirectory(string featureName)
        {
            string dirName = "";
            using (Database db = new Database(file, DatabaseOpenMode.ReadOnly))
            {
                try
                {
                    IList query = db.ExecuteQuery("SELECT Feature FROM Feature");
                    if (query.Contains(featureName))
                    {
                        dirName = (string)db.ExecuteScalar("SELECT `Directory_` FROM `Feature` WHERE `Feature` = ?", new Record(featureName));
                        // properties must already hold ProductCode. Otherwise the lookup throws
                        // and the catch below turns it into "". Every feature of the product with
                        // this code gets "".
                        if (dirName != "" && dirName != "PROGRAMMENUDIR" && properties[MSIProperty.ProductCode] != "{490BF87E-1F75-4453-BF55-9F540543A3CA}") //Hack for a specific product
                        {
                            IList query2 = db.ExecuteQuery("SELECT Argument FROM ControlEvent");
                            if (!query2.Contains(dirName))
                                dirName = "";
                        }
                        else
                            dirName = "";
                    }
                }
                catch (Exception) { dirName = ""; }
            }
            return dirName;
        }

        /// <summary>
        /// Reads the summary Template, for example "x64;1033" gives x64 and "Intel;1033" gives x86.
        /// An empty template or a read error gives "unknown".
        /// </summary>
        protected override string getPlatform()
        {
            string template;
            using (Database db = new Database(file, DatabaseOpenMode.ReadOnly))
            {
                try
                {
                    template = db.SummaryInfo.Template;
                }
                catch (Exception) { template = ""; }
            }

            if (template == "")
                return "unknown";
            else
            {
                if (template.Contains("x64"))
                    return "x64";
                else
                    return "x86";
            }
        }

        /// <summary>
        /// Sums the local-install cost of each feature after the same costing actions as
        /// getCustomizeDirectories. Returns 0 unless installState is Absent, and keeps any partial
        /// sum if the installer throws.
        /// </summary>
        protected override long getDiskSpace()
        {
            long dSpace = 0;
            if (installState == State.Absent)
            {
                Session session = null;
                try
                {
                    Installer.SetInternalUI(InstallUIOptions.Silent);
                    session = Installer.OpenPackage(file, false);
                    session.DoAction("CostInitialize");
                    session.DoAction("FileCost");
                    session.DoAction("CostFinalize");
                    session.DoAction("InstallValidate");
                    foreach (FeatureInfo fInfo in session.Features)
                    {
                        dSpace += fInfo.GetCost(false, false, InstallState.Local);
                    }
                    session.Close();
                }
                catch (InstallerException) { if (session != null) session.Close(); }
            }
            return dSpace;
        }

        /// <summary>
        /// checks if right disk is inserted
        /// </summary>
        /// <returns></returns>
        private bool checkDiskChange()
        {
            if (disk != null)
            {
                // Replaces file with the path the Media returns for this package's disc. An empty
                // result means no usable disc, and the install is not attempted.
                file = disk.CheckDiskChange(file, this.Name);
                if (file == "") 
                    return false;
            }
            return true;
        }

        /// <summary>
        /// run the installation process;
        /// </summary>
        bool ICustomizable.RunInstallation(bool alluser, bool log)
        {
            // reinstall replaces all files and recaches the package; update replaces only older
            // files. already keeps its request, ignore is marked done, and any other request
            // returns false.
            switch (request)
            {
                case Request.install: return install(uiOptions, alluser, log);
                case Request.reinstall: return reinstall(uiOptions, ReinstallModes.FileReplace | ReinstallModes.MachineData | ReinstallModes.UserData | ReinstallModes.Shortcut | ReinstallModes.Package, false, alluser, log);
                case Request.uninstall: return uninstall(uiOptions, log);
                case Request.update: return reinstall(uiOptions, ReinstallModes.FileOlderVersion | ReinstallModes.MachineData | ReinstallModes.UserData | ReinstallModes.Shortcut | ReinstallModes.Package, true, alluser, log);
                case Request.already:
                    request = Request.already;
                    return true;
                case Request.ignore:
                    request = Request.done;
                    return true;
            }
            return false;
        }

        private bool install(InstallUIOptions uiOptions, bool alluser, bool log)
        {
            // Rebuilt here so the alluser choice and the current directory selections take effect.
            getInstallOptions(alluser);
            if (checkDiskChange())
            {
                // Silent mode sends messages to externalUIHandler with the ilm log modes.
                // Otherwise the handler gets no messages, the full internal UI is shown, and two
                // extra properties are passed to the package.
                if (uiOptions == InstallUIOptions.Silent)
                    Installer.SetExternalUI(externalUIHandler, ilm);
                else
                {
                    Installer.SetExternalUI(externalUIHandler, InstallLogModes.None);
                    Installer.SetInternalUI(InstallUIOptions.Full);
                    installOptions += "STRAPPED=1 DISABLESETUPTYPE=1"; //'hacky' to disable the setup page in ask custom setup mode
                }

                try
                {
                    statusUpdate("progrInstall");
                    if (installLog.Exist && log)
                        Installer.EnableLog(InstallLogModes.Verbose, Path.Combine(installLog.Directory, Name + "_" + request.ToString() + ".log"));
                    request = Request.inProgress;
                    Installer.InstallProduct(file, installOptions);
                    request = Request.done;
                    // State changes only after InstallProduct returns. A failure leaves
                    // installState unchanged and sets request to failure.
                    installState = State.Same;
                    return true;
                }
                catch (InstallerException ie)
                {
                    reportError(Name, "installation_failed", ie.Message, ie.ErrorCode);
                    Console.WriteLine(Name + " installation failed!\r\n" + ie.Message + "\r\nErrorcode: " + ie.ErrorCode);
                    request = Request.failure;
                    return false;
                }
            }
            return false;
        }

        private bool uninstall(InstallUIOptions options, bool log)
        {
            Installer.SetExternalUI(externalUIHandler, ilm);
            try
            {
                //uninstall
                Installer.SetInternalUI(options);
                statusUpdate("progrUninstall");
                if (installLog.Exist && log)
                    Installer.EnableLog(InstallLogModes.Verbose, Path.Combine(installLog.Directory, Name + "_" + request.ToString() + ".log"));
                request = Request.inProgress;
                // Install level 0 with InstallState.Absent removes the product identified by its
                // ProductCode.
                Installer.ConfigureProduct(properties[MSIProperty.ProductCode], 0, InstallState.Absent, "");
                request = Request.done;
                installState = State.Absent;
                return true;
            }
            catch (InstallerException ie)
            {
                reportError(Name, "removal_failed", ie.Message, ie.ErrorCode);
                Console.WriteLine("Removal failed!\r\n" + ie.Message + "\r\nErrorcode: " + ie.ErrorCode);
                request = Request.failure;
                return false;
            }
        }

        private bool reinstall(InstallUIOptions options, ReinstallModes modes, bool update, bool alluser, bool log)
        {
            if (checkDiskChange())
            {
                Installer.SetExternalUI(externalUIHandler, ilm);
                try
                {
                    Installer.SetInternalUI(options);
                    statusUpdate("progrReinstall");
                    if (installLog.Exist && log)
                        Installer.EnableLog(InstallLogModes.Verbose, Path.Combine(installLog.Directory, Name + "_" + request.ToString() + ".log"));
                    request = Request.inProgress;
                    if (update)
                    {
                        // For upgrade packages the old product is removed first, and the options
                        // are rebuilt before the fresh install.
                        if (upgrade)
                        {
                            Installer.ConfigureProduct(properties[MSIProperty.ProductCode], 0, InstallState.Absent, "");
                            getInstallOptions(alluser);
                            Installer.InstallProduct(file, installOptions);
                            request = Request.done;
                            return true;
                        }
                        else
                        {
                            // Looks for the product's SourceList first under the current user,
                            // then under the local machine. If found, it points LastUsedSource,
                            // Media and Net at sourceDir so the installer finds the package in its
                            // current location.
                            RegistryKey sourceList = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Installer\\Products\\" + this.CompressedGuid + "\\SourceList", true);
                            if (sourceList == null)
                                sourceList = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Installer\\Products\\" + this.CompressedGuid + "\\SourceList", true);

                            if (sourceList != null)
                            {
                                sourceList.SetValue("LastUsedSource", sourceDir);
                                RegistryKey media = sourceList.OpenSubKey("Media");
                                if (media == null)
                                    media = sourceList.CreateSubKey("Media");
                                // Reopened writable, because a key opened without the writable
                                // flag rejects SetValue.
                                media = sourceList.OpenSubKey("Media", true);
                                // Drops the first two characters of sourceDir, for example
                                // "D:\Setup" becomes "\Setup".
                                media.SetValue("MediaPackage", sourceDir.Substring(2));
                                RegistryKey net = sourceList.OpenSubKey("Net");
                                if (net == null)
                                    net = sourceList.CreateSubKey("Net");
                                net = sourceList.OpenSubKey("Net", true);
                                net.SetValue("1", sourceDir);
                            }
                        }
                    }
                    Installer.ReinstallProduct(properties[MSIProperty.ProductCode], modes);
                    request = Request.done;
                    return true;
                }
                catch (InstallerException ie)
                {
                    // Error code 1612 triggers a fallback: the product is removed and installed
                    // fresh with rebuilt options. Any other code is reported as a failure.
                    if (ie.ErrorCode == 1612)
                    {
                        try
                        {
                            Installer.ConfigureProduct(properties[MSIProperty.ProductCode], 0, InstallState.Absent, "");
                            getInstallOptions(alluser);
                            Installer.InstallProduct(file, installOptions);
                            request = Request.done;
                            return true;
                        }
                        catch (InstallerException ie2)
                        {
                            reportError(Name, "setup_failed", ie2.Message, ie2.ErrorCode);
                            Console.WriteLine("Reinstallation failed!\r\n" + ie2.Message + "\r\nErrorcode: " + ie2.ErrorCode);
                            request = Request.failure;
                            return false;
                        }
                    }
                    else
                    {
                        reportError(Name, "setup_failed", ie.Message, ie.ErrorCode);
                        Console.WriteLine("Reinstallation failed!\r\n" + ie.Message + "\r\nErrorcode: " + ie.ErrorCode);
                        request = Request.failure;
                        return false;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// defines sorting for installing packages
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        int IComparable.CompareTo(object obj)
        {
            // Orders packages by ascending InstallPrio. Equal priorities, or an object that is not
            // an MSIPackage, compare as 0.
            if (obj is MSIPackage)
            {
                MSIPackage other = (MSIPackage)obj;
                if (this.InstallPrio < other.InstallPrio)
                    return -1;
                else if (this.InstallPrio > other.InstallPrio)
                    return 1;
            }
            return 0;
        }
        public override string WriteLog()
        {
            // Adds the disc number (only if a disc is set), Hidden, installOptions and the
            // shortcut-feature flag to the base log. The result is written to installLog and also
            // returned.
            string logstr = base.WriteLog();
            if (disk != null)
                logstr += "\r\ndiskNumber: " + disk.Number.ToString();
            logstr += "\r\nHidden: " + Hidden.ToString();
            logstr += "\r\ninstallOptions: " + installOptions;
            logstr += "\r\nvstSoundSCAvailable: " + vstSoundSCAvailable.ToString();
            installLog.Write(logstr);
            return logstr;
        }
    }
}
