/*
 * Scans a base directory and configured include folders for MSI and MSP files, wraps them as
 * package objects, sorts them into configured groups or a default ungrouped set, and runs their
 * installation in a fixed order. The constructor hooks embedded-assembly loading, resolves the
 * base directory, detects a 64-bit OS, loads the ConfigLoader and picks a default platform.
 * GetMsiPackages must then run, because many members read the package lists and the ungrouped set
 * it creates. SetPlatform, SwitchUser and Cancel push state changes into every package and group.
 * CustomDir events are routed back here so a chosen target directory and its cost are shared
 * between packages using the same shared path.
 */
using Microsoft.Deployment.Compression;
using Microsoft.Deployment.Compression.Zip;
using Microsoft.Deployment.WindowsInstaller;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace SetupBootstrapper
{
    public class Setup
    {

        /// <summary>
        /// Empty until GetMsiPackages computes it, so the Log built in the constructor starts with
        /// an empty title and receives the real one later through SetupTitle.
        /// </summary>
        string title = "";
        /// <summary>
        /// Null until GetMsiPackages runs; holds the packages that no configured group accepted.
        /// </summary>
        private MSIGroup ungroupedMsiPackages;
        public MSIGroup UngroupedMsiPackages
        {
            get { return ungroupedMsiPackages; }
        }
        private List<MSIGroup> groups;
        public List<MSIGroup> Groups
        {
            get { return groups; }
        }
        private List<MSIPackage> msiPackages;
        private List<MSPPackage> mspPackages;
        public List<MSPPackage> MspPackages
        {
            get { return mspPackages; }
        }
        private string sharedDir;
        public string SharedDir
        {
            get { return sharedDir; }
        }
        private ConfigLoader config;
        public ConfigLoader Config
        {
            get { return config; }
        }
        private string baseDir;
        public string BaseDir
        {
            get { return baseDir; }
        }
        /// <summary>
        /// Set from check64bitOS; it controls the default platform and whether "64bit" files are
        /// filtered out.
        /// </summary>
        private bool win64;
        public bool Win64
        {
            get { return win64; }
        }
        // Scan progress
        public event msiScanStatus MsiScanStatusUpdate;
        /// <summary>
        /// Platform key ("x64", "x86" or the configured default) used to pick packages out of every
        /// group.
        /// </summary>
        private string selectedPlatform;
        public string SelectedPlatform
        {
            get { return selectedPlatform; }
        }

        public string Title
        {
            get { return title; }
        }

        public event currentPackage NextPackage;
        public event msiStatus MsiStatusUpdate;
        private bool alluser;
        public bool Alluser
        {
            get { return alluser; }
        }

        /// <summary>
        /// The InstallPrio 1 MSI for the selected platform, or otherwise the first patch; its
        /// request decides whether the external installer is launched.
        /// </summary>
        WindowsInstallerPackage mainMsiPackage;
        public MSIGroup MainGroup
        {
            get { return mainGroup; }
        }
        /// <summary>
        /// Set in sortMsiPackages to a group that accepted a package with InstallPrio 1; stays null
        /// when that package is ungrouped.
        /// </summary>
        MSIGroup mainGroup;

        public Log InstallLog;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="baseDir"></param>
        public Setup(String baseDir)
        {
            // The resolver is registered before the other steps run, so embedded assemblies needed
            // later can be found.
            GetIncludeLibraries();
            this.baseDir = resolveBaseDir(baseDir);
            win64 = check64bitOS();
            config = new ConfigLoader(this.baseDir);
            // Depends on win64 and config, so it must follow both.
            setDefaultPlatform();
            groups = config.Groups;
            sharedDir = config.SharedDir;
            InstallLog = new Log(title);
        }

        /// <summary>
        /// Load included dll as Resource into execution context
        /// </summary>
        public void GetIncludeLibraries()
        {
            // Register the event handler for loading embedded resources
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
            {

                var resourceName = new AssemblyName(args.Name).Name + ".dll";
                var resource = Array.Find(this.GetType().Assembly.GetManifestResourceNames(), element => element.EndsWith(resourceName));
                if (resource == null)
                    return null;

                // Load the assembly from the specified resource stream
                using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resource))
                {
                    byte[] assemblyData = new byte[stream.Length];
                    // The whole resource is read into one byte array and loaded from memory.
                    stream.Read(assemblyData, 0, assemblyData.Length);
                    return System.Reflection.Assembly.Load(assemblyData);
                }
            };
        }

        /// <summary>
        /// Decision for the default platform (x64 or x86)
        /// </summary>
        private void setDefaultPlatform() {
            // A 32-bit OS always gets x86, whatever the config says; a 64-bit OS uses the
            // configured default, else x64.
            if (win64)
            {
                if (config.DefaultPlatform != null)                
                    selectedPlatform = config.DefaultPlatform;                
                else                
                    selectedPlatform = "x64";
            }
            else            
                selectedPlatform = "x86";
        }
        /// <summary>
        /// Check wheter oS is 64bit or 32 bit
        /// </summary>
        /// <returns></returns>
        private bool check64bitOS()
        {
            // Decides by the existence of the ProgramFiles(x86) folder; if the variable is unset,
            // Directory.Exists receives null and returns false.
            if (System.IO.Directory.Exists(Environment.GetEnvironmentVariable("ProgramFiles(x86)")))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Gets the Platform by user
        /// </summary>
        /// <param name="platform"></param>
        public void SetPlatform(string platform) {
            // Ends by calling getMainMsiPackage, which walks msiPackages, so GetMsiPackages has to
            // run first.
            selectedPlatform = platform;
            if (ungroupedMsiPackages != null)
            {
                ungroupedMsiPackages.SetPlatform(platform);
                // Ungrouped packages of the new platform go back to their default request, then
                // parents are relinked because parents are only looked up among packages of the
                // selected platform.
                foreach (MSIPackage package in ungroupedMsiPackages.Packages(platform))
                {
                    package.SetRequest(Request.setDefault);
                }
                getParents();
            }
            foreach (MSIGroup group in groups)
            {
                group.SetPlatform(platform);
            }
            if (mspPackages != null)
            {
                foreach (MSPPackage package in mspPackages)
                {
                    package.SetRequest(Request.setDefault);
                }
            }
            mainMsiPackage = getMainMsiPackage();
        }

        private WindowsInstallerPackage getMainMsiPackage()
        {
            // The first match in scan order wins.
            foreach (MSIPackage package in msiPackages)
            {
                if (package.Platform == selectedPlatform && package.InstallPrio == 1)
                    return package;
            }
            // A setup with only patches still gets a main package; with neither kind of package
            // the result is null.
            if (mspPackages.Count > 0)
                return mspPackages[0];
            return null;
        }

        /// <summary>
        /// Resolve BaseDir
        /// </summary>
        /// <param name="baseDir"></param>
        /// <returns></returns>
        private string resolveBaseDir(string baseDir)
        {
            // An empty or missing directory falls back to the current working directory; null also
            // falls back, since Directory.Exists(null) is false.
            if (baseDir != "" && Directory.Exists(baseDir))
                return baseDir;
            else
                return System.IO.Directory.GetCurrentDirectory();
        }

        /// <summary>
        /// load msiPackages into List msiPakcages and basause on package/config information into 
        /// ungroupedMsiPackages and groups list. 
        /// </summary>
        public void GetMsiPackages()
        {
            msiPackages = new List<MSIPackage>();
            mspPackages = new List<MSPPackage>();
            List<string> msiFiles = new List<string>();
            List<string> mspFiles = new List<string>();
            System.IO.SearchOption searchOption = System.IO.SearchOption.AllDirectories;

            // With includes configured, each existing include folder is searched recursively and
            // the base directory only at top level, e.g. include "sub" gives base\sub\**\*.msi
            // plus base\*.msi; without includes the base directory is searched recursively.
            if (config.Includes.Count > 0)
            {
                foreach (var item in config.Includes)
                {
                    var includePath = Path.Combine(baseDir, item);
                    if (Directory.Exists(includePath))
                    {
                        var files = Directory.GetFiles(includePath, "*.msi", SearchOption.AllDirectories);
                        foreach (var msi in files)
                        {
                            msiFiles.Add(msi);
                        }
                        files = Directory.GetFiles(includePath, "*.msp", SearchOption.AllDirectories);
                        foreach (var msp in files)
                        {
                            mspFiles.Add(msp);
                        }

                    }
                }
                searchOption = System.IO.SearchOption.TopDirectoryOnly;
            }

            var msiFilesMain = Directory.GetFiles(baseDir, "*.msi", searchOption);
            foreach (var msi in msiFilesMain)
            {
                msiFiles.Add(msi);
            }
            // Excludes are applied to include and base results together.
            msiFiles = filterExcludes(msiFiles);

            var mspFilesMain = Directory.GetFiles(baseDir, "*.msp", searchOption);
            foreach (var msp in mspFilesMain)
            {
                mspFiles.Add(msp);
            }
            mspFiles = filterExcludes(mspFiles);
            // Progress runs over both kinds, e.g. 3 MSIs and 2 MSPs report 1/5 through 5/5; the
            // event is raised directly, so a handler must be attached before this call.
            int loop = 1;
            int count = msiFiles.Count() + mspFiles.Count();            

            foreach (string msiPackage in msiFiles)
            {
                InstallUIOptions installerUI = InstallUIOptions.Silent;
                foreach (string msiname in config.FullUiList)
                {
                    // A substring test: full UI is used when any list entry contains the file
                    // name.
                    if (msiname.Contains(Path.GetFileName(msiPackage)))
                        installerUI = InstallUIOptions.Full;
                }
                bool upgrade = false;
                foreach (string msiname in config.UpgradeList)
                {
                    // "_64bit" is stripped first so both platform builds match one entry, e.g.
                    // "App_64bit.msi" is checked as "App.msi".
                    if (msiname.Contains(Path.GetFileName(msiPackage).Replace("_64bit", ""))) upgrade = true;
                }
                MSIPackage packageToAdd = new MSIPackage(msiPackage, installerUI, InstallLog, upgrade);
                // The configured main MSI gets InstallPrio 1, again comparing names without
                // "_64bit".
                if (Path.GetFileName(packageToAdd.PackageFile).Replace("_64bit", "") == config.MainMSI)
                    packageToAdd.InstallPrio = 1;

                foreach (var media in config.Media)
                {
                    foreach (var file in media.Files)
                    {
                        // Exact file-name match; a file listed in several media ends up with the
                        // last one.
                        if (Path.GetFileName(msiPackage) == file)
                        {
                            packageToAdd.SetMedia(media);
                        }
                    }
                }
                // Routing each custom directory's events here lets cost totals and directory
                // choices span packages and groups.
                foreach (var dir in packageToAdd.CustomDirs)
                {
                    dir.GetFeatureCost += new featureCost(dir_GetFeatureCost);
                    dir.SetDir += new setDir(dir_SetDir);
                }
                msiPackages.Add(packageToAdd);
                MsiScanStatusUpdate(loop++, count);
            }

            foreach (string mspPackage in mspFiles)
            {
                InstallUIOptions installerUI = InstallUIOptions.Silent;
                foreach (string mspname in config.FullUiList)
                {
                    if (mspname.Contains(Path.GetFileName(mspPackage)))
                        installerUI = InstallUIOptions.Full;
                }
                mspPackages.Add(new MSPPackage(mspPackage, installerUI, InstallLog));
                MsiScanStatusUpdate(loop++, count);
            }
            
            // sortMsiPackages also drops empty groups and sorts the group list.
            ungroupedMsiPackages = sortMsiPackages(msiPackages);

            ungroupedMsiPackages.SortMsiPackageLists();
            foreach (MSIGroup group in groups)
            {
                group.SortMsiPackageLists();
            }            
            // Sorted again now that the groups' discs have set their priorities.
            groups.Sort();
            // Parents can only be linked after sorting, because getParents searches the ungrouped
            // set.
            getParents();
            mainMsiPackage = getMainMsiPackage();
            // The title needs the ungrouped set and patches, so it comes after sorting, and the
            // log file is created only once the title is known.
            title = getSetupTitle();
            InstallLog.SetupTitle = title;
            InstallLog.Create();
        }

        private void getParents()
        {
            // Each entry maps a child (package file name or group name) to a parent file name.
            // Only ungrouped packages of the selected platform are candidate parents. A package
            // parent matches by exact name, or without "_64bit" when the child has no platform
            // pair; a group parent always matches without "_64bit". When several candidates match,
            // the last one assigned wins.
            foreach (var item in config.Parents)
            {
                foreach (var package in ungroupedMsiPackages.Packages(selectedPlatform))
                {
                    if (Path.GetFileName(package.PackageFile) == item.Key)
                    {
                        foreach (var parentPackage in ungroupedMsiPackages.Packages(selectedPlatform))
                        {
                            if (Path.GetFileName(parentPackage.PackageFile) == item.Value)
                            {
                                package.Parent = parentPackage;
                            }
                            else if (!package.PlatformPairAvail && Path.GetFileName(parentPackage.PackageFile).Replace("_64bit", "") == item.Value)
                            {
                                package.Parent = parentPackage;
                            }
                        }
                    }
                }
                foreach (var group in groups)
                {
                    if (group.Name == item.Key)
                    {
                        foreach (var package in ungroupedMsiPackages.Packages(selectedPlatform))
                        {
                            if (Path.GetFileName(package.PackageFile).Replace("_64bit", "") == item.Value)
                            {
                                group.Parent = package;
                            }
                        }
                    }
                }            
            }
        }


        /// <summary>
        /// check wheter there are pair packages for platform x64 and x86
        /// </summary>
        public bool PlatformPairsAvailable
        {
            get {
                // Before the scan there is nothing to pair, so the answer is false.
                if (ungroupedMsiPackages != null)                
                {
                    if (ungroupedMsiPackages.PlatformPairsAvailable)                    
                        return true;
                    foreach (MSIGroup group in groups)                    
                        if (group.PlatformPairsAvailable)                        
                            return true;                                        
                }            
           return false;
            }
        }

        /// <summary>
        /// get summary of all packages (name and state) to install, uninstall, update
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, Request> ExecuteList()
        {
            // Dictionary.Add throws ArgumentException on a repeated key, so two visible entries
            // with the same title fail here. Hidden names filter packages and patches only, not
            // groups.
            Dictionary<string, Request> list = new Dictionary<string, Request>();

            foreach (MSIPackage package in ungroupedMsiPackages.Packages(selectedPlatform))
            {
                if (!config.Hidden.Contains(Path.GetFileName(package.PackageFile)))
                    list.Add(package.Title, package.Request);
            }
            foreach (MSPPackage package in mspPackages)
            {
                if (!config.Hidden.Contains(Path.GetFileName(package.PackageFile)))
                    list.Add(package.Title, package.Request);
            }
            foreach (ICustomizable packageOrGroup in groups)
            {
                list.Add(packageOrGroup.Title, packageOrGroup.Request);
            }
            return list;
        }

        /// <summary>
        /// When the changed directory sits in a group whose SharedDir equals its path, the target
        /// is copied to every same-path directory of that group. Otherwise, if the path equals the
        /// setup-wide shared directory, it is copied to same-path directories of groups with a
        /// different shared path and to ungrouped directories other than the source.
        /// </summary>
        private void dir_SetDir(CustomDir customDir)
        {
            bool matched = false;
            foreach (MSIGroup group in groups)
            {
                if (group.CustomDirs.Contains(customDir) && group.SharedDir == customDir.Pathname)
                {
                    matched = true;
                    foreach (var dir in group.CustomDirs)
                    {
                        if (dir.Pathname == customDir.Pathname)
                        {
                            dir.TargetDirectory = customDir.TargetDirectory;
                        }

                    }

                }
            }
            if (!matched && sharedDir == customDir.Pathname)
            {
                foreach (MSIGroup g in groups)
                {
                    if (g.SharedDir != customDir.Pathname)
                    {
                        foreach (var dir in g.CustomDirs)
                        {
                            if (dir.Pathname == customDir.Pathname)
                            {
                                dir.TargetDirectory = customDir.TargetDirectory;
                            }
                        }
                    }
                }
                foreach (var dir in ungroupedMsiPackages.CustomDirs)
                {
                    if (dir.Pathname == customDir.Pathname && dir != customDir)
                    {
                        dir.TargetDirectory = customDir.TargetDirectory;
                    }
                }
            }
        }

        /// <summary>
        /// Starts from the directory's own cost. If a group owns this path as its SharedDir, it
        /// adds the same-path directories of that group's installing packages and returns.
        /// Otherwise it adds same-path directories under the setup-wide shared path from installing
        /// packages in installing groups without their own SharedDir, and from installing ungrouped
        /// packages. For example, own cost 100 plus two such directories of 50 and 30 gives 180.
        /// The reference check otherDir != dir keeps the directory from counting itself.
        /// </summary>
        private long dir_GetFeatureCost(CustomDir dir)
        {
            long cost = dir.Cost;
            foreach (MSIGroup group in groups)
            {
                if (group.CustomDirs.Contains(dir) && group.SharedDir == dir.Pathname)
                {
                    foreach (var package in group.Packages(selectedPlatform))
                    {
                        if (package.Request == Request.install)
                        {
                            foreach (var otherDir in package.CustomDirs)
                            {
                                if (otherDir.Pathname == dir.Pathname && otherDir != dir)
                                {
                                    cost += otherDir.Cost;
                                }
                            }
                        }
                    }
                    return cost;
                }
            }
            foreach (MSIGroup group in groups)
            {
                if (group.Request == Request.install)
                {
                    foreach (var package in group.Packages(selectedPlatform))
                    {
                        if (package.Request == Request.install)
                        {
                            foreach (var otherDir in package.CustomDirs)
                            {
                                if (otherDir.Pathname == sharedDir && group.SharedDir == null)
                                {
                                    if (otherDir.Pathname == dir.Pathname && otherDir != dir)
                                    {
                                        cost += otherDir.Cost;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            foreach (var package in ungroupedMsiPackages.Packages(selectedPlatform))
            {
                if (package.Request == Request.install)
                {
                    foreach (var otherDir in package.CustomDirs)
                    {
                        if (otherDir.Pathname == sharedDir)
                        {
                            if (otherDir.Pathname == dir.Pathname && otherDir != dir)
                            {
                                cost += otherDir.Cost;
                            }
                        }
                    }
                }
            }
            return cost;
        }

        private string getSetupTitle()
        {
            // The configured title comes first, then the first patch's title when no ungrouped MSI
            // exists, else the ungrouped set's title.
            if (config.SetupTitle != null)
                return config.SetupTitle;
            if (ungroupedMsiPackages.Empty && mspPackages.Count > 0)
                return mspPackages[0].Title;
            return ungroupedMsiPackages.Title;
        }
        /// <summary>
        /// sort packages to groups from config information
        /// </summary>
        /// <param name="allMsiPackages"></param>
        /// <returns></returns>
        private MSIGroup sortMsiPackages(List<MSIPackage> allMsiPackages)
        {
            // Every package is offered to every group, and addPackage decides; a package may land
            // in several groups and counts as grouped if any accepts it. The group holding
            // InstallPrio 1 becomes mainGroup, and other groups take the highest InstallPrio among
            // their packages.
            MSIGroup listRest = new MSIGroup("setupPackages", selectedPlatform);
            foreach (MSIPackage package in allMsiPackages)
            {
                bool found = false;
                foreach (MSIGroup group in groups)
                {
                    if (group.addPackage(package))
                    {
                        found = true;
                        if (package.InstallPrio == 1)
                            mainGroup = group;
                        else if (package.InstallPrio > group.InstallPrio)
                            group.InstallPrio = package.InstallPrio;
                        // Disabled groups are matched by group name, ungrouped packages by exact
                        // file name.
                        if (config.Disabled.Contains(group.Name))
                        {
                            group.SetRequest(Request.defaultDisable);
                        }
                    }
                }
                if (!found)
                {
                    listRest.addPackage(package);
                    if (config.Disabled.Contains(Path.GetFileName(package.PackageFile)))
                    {
                        package.SetRequest(Request.defaultDisable);
                    }
                }
            }
            // Iterates backwards so removing an empty group does not skip the next entry.
            for (int i = groups.Count - 1; i >= 0; i--)
            {
                if (groups[i].Empty)
                {
                    groups.Remove(groups[i]);
                }
            }
            groups.Sort();
            return listRest;
        }

        /// <summary>
        /// remove packages that are noto to install
        /// </summary>
        /// <param name="packageFiles"></param>
        /// <returns></returns>
        private List<string> filterExcludes(List<string> packageFiles)
        {
            List<string> newList = new List<string>();
            bool add;
            foreach (string file in packageFiles)
            {
                add = true;
                foreach (string exclude in config.Excludes)
                {
                    // Case-insensitive substring over the full path, so an exclude like "demo"
                    // also drops every file under a folder named Demo.
                    if (file.ToLower().Contains(exclude.ToLower()))
                    {
                        add = false;
                    }
                }
                // On a 32-bit OS any path containing "64bit" (case-sensitive) is dropped.
                if (!win64 && file.Contains("64bit"))
                {
                    add = false;
                }
                if (add)
                {
                    newList.Add(file);
                }
            }
            return newList;
        }

        /// <summary>
        /// Launch the Installation Sequence by order
        /// </summary>
        /// <param name="log"></param>
        /// <returns></returns>
        public bool RunInstallationSequence(bool log)
        {
            writeSetupLog();
            //launch elc_installer
            bool success = true;
            // The external installer runs only when a main package exists, ElcInstaller is
            // non-empty and the main package is going to be installed, reinstalled or updated. It
            // is started with "/n" and awaited; start or wait errors are swallowed and leave
            // success unchanged.
            if (mainMsiPackage != null && config.ElcInstaller != "")
            {
                if (mainMsiPackage.Request == Request.install || mainMsiPackage.Request == Request.reinstall || mainMsiPackage.Request == Request.update)
                {
                    
                    Process elcInstaller = new Process();
                    elcInstaller.StartInfo.WorkingDirectory = Path.GetDirectoryName(config.ElcInstaller);
                    elcInstaller.StartInfo.FileName = config.ElcInstaller;
                    elcInstaller.StartInfo.Arguments = "/n";
                    try
                    {
                        elcInstaller.Start();
                        MsiStatusUpdate("progrInstall");
                        elcInstaller.WaitForExit();
                    }
                    catch (Exception)
                    {

                    }
                    elcInstaller.Dispose();

                }
            }
            // Ungrouped packages with InstallPrio 3 or lower run first; higher ones run last,
            // after patches and groups.
            MSIGroup singleDiskPackages = new MSIGroup("singleDiskPackages", selectedPlatform);
            MSIGroup multiDiskPackages = new MSIGroup("multiDiskPackages", selectedPlatform);
            foreach (MSIPackage package in ungroupedMsiPackages.Packages(selectedPlatform))
            {
                if (package.InstallPrio <= 3)
                    singleDiskPackages.addPackage(package);
                else
                    multiDiskPackages.addPackage(package);
            }
            singleDiskPackages.SortMsiPackageLists();
            singleDiskPackages.NextPackage += new currentPackage(msigroup_NextPackage);
            {
                // Unlike the multi-disk set, this one runs even when empty.
                ICustomizable packageOrGroup = singleDiskPackages;
                if (!(packageOrGroup.RunInstallation(Alluser, log)))
                {
                    success = false;
                }
            }
            foreach (ICustomizable packageOrGroup in mspPackages)
            {
                // Only patches marked update run; NextPackage is raised before the Cancel check,
                // so a cancelled patch is still reported.
                if (packageOrGroup.Request == Request.update)
                {
                    NextPackage(packageOrGroup as MSPPackage, ungroupedMsiPackages);
                    if (!packageOrGroup.Cancel && !packageOrGroup.RunInstallation(alluser, log))
                    {
                        success = false;
                    }
                }
            }
            foreach (ICustomizable packageOrGroup in groups)
            {
                MSIGroup group = packageOrGroup as MSIGroup;
                group.NextPackage += new currentPackage(msigroup_NextPackage);
                // Waiting groups become already without running and ignored groups stay ignored;
                // any other group runs and becomes done on success.
                if (packageOrGroup.Request == Request.waiting) //state waiting
                    packageOrGroup.SetRequest(Request.already);
                else if (packageOrGroup.Request == Request.ignore)
                {
                    packageOrGroup.SetRequest(Request.ignore);
                }
                else if (packageOrGroup.RunInstallation(Alluser, log))
                {
                    packageOrGroup.SetRequest(Request.done);
                }
                else
                {
                    success = false;
                }
            }
            if (!multiDiskPackages.Empty)
            {
                multiDiskPackages.SortMsiPackageLists();
                multiDiskPackages.NextPackage += new currentPackage(msigroup_NextPackage);
                ICustomizable packageOrGroup = multiDiskPackages;
                if (!(packageOrGroup.RunInstallation(Alluser, log)))
                {
                    success = false;
                }
            }
            return success;
        }

        /// <summary>
        /// write information about packages from ini and xml and ungrouped packagesw into log file
        /// </summary>
        private void writeSetupLog()
        {
            // The log header is built from the title, shared directory, config values and current
            // choices, one CRLF-separated line each.
            string configSetup = this.title;
            configSetup += "\r\nshared dir: " + this.sharedDir;
            configSetup += "\r\nDefaultPlatform: " + this.config.DefaultPlatform;
            configSetup += "\r\nElc: " + this.config.Elc;
            configSetup += "\r\nElcInstaller: " + this.config.ElcInstaller;
            configSetup += "\r\nGaActivated: " + this.config.GaActivated;
            configSetup += "\r\nGuidedactivation: " + this.config.Guidedactivation;
            configSetup += "\r\nMainMSI: " + this.config.MainMSI;
            configSetup += "\r\nwin64: " + this.win64;
            configSetup += "\r\nselectedPlatform: " + this.selectedPlatform;
            configSetup += "\r\nalluser: " + this.alluser;
            configSetup += "\r\n\r\nGroups and Packages:";
            configSetup += "\r\n------------------------";
            InstallLog.Write(configSetup);
            //log package and group states grouped 
            foreach (MSIPackage package in ungroupedMsiPackages.Packages(selectedPlatform))
            {
                package.WriteLog();
            }
            foreach (MSPPackage package in mspPackages)
            {
                package.WriteLog();
            }
            foreach (MSIGroup group in groups)
            {
                group.WriteLog(InstallLog);
            }

        }
        /// <summary>
        /// How many packages are to install
        /// </summary>
        /// <returns></returns>
        public int PackageCount()
        {
            int count = 0;
            foreach (var package in ungroupedMsiPackages.Packages(selectedPlatform))
            {
                // Counts install, reinstall, uninstall and update in ungrouped and grouped
                // packages regardless of their group's own request; patches count only for update.
                if (package.Request == Request.install || package.Request == Request.reinstall || package.Request == Request.uninstall || package.Request == Request.update)
                    count++;
            }
            foreach (var group in groups)
            {
                foreach (var package in group.Packages(selectedPlatform))
                {
                    if (package.Request == Request.install || package.Request == Request.reinstall || package.Request == Request.uninstall || package.Request == Request.update)
                        count++;

                }
            }
            foreach (var package in mspPackages)
            {
                if (package.Request == Request.update)
                    count++;
            }
            return count;
        }

        private void msigroup_NextPackage(WindowsInstallerPackage package, ICustomizable group)
        {
            // Forwards group progress to Setup's own NextPackage subscribers.
            NextPackage(package, group);
        }
        /// <summary>
        /// Switch from one User (local/all)
        /// </summary>
        /// <param name="alluserSwitch"></param>
        public void SwitchUser(bool alluserSwitch)
        {
            // Only acts on an actual change, then rewrites the user folders in every group and
            // ungrouped custom directory; patches are not touched.
            if (alluser != alluserSwitch)
            {
                alluser = alluserSwitch;
                foreach (var group in groups)
                {
                    foreach (var dir in group.CustomDirs)
                    {
                        dir.ReplaceUserFolders(alluser);
                    }
                }
                foreach (var dir in ungroupedMsiPackages.CustomDirs)
                {
                    dir.ReplaceUserFolders(alluser);
                }
            }
        }
        /// <summary>
        /// Cancel the Installation sequence
        /// </summary>
        /// <returns></returns>
        public bool Cancel()
        {
            // Sets the Cancel flag on every ungrouped package, group and patch; the patch loop in
            // RunInstallationSequence checks it before each run. Always returns true.
            foreach (ICustomizable package in ungroupedMsiPackages.Packages(selectedPlatform))
            {
                package.Cancel = true;
            }
            foreach (ICustomizable group in groups)
            {
                group.Cancel = true;
            }
            foreach (ICustomizable package in mspPackages)
            {
                package.Cancel = true;
            }
            MsiStatusUpdate("statCancel");
            return true;
        }
    }
}
