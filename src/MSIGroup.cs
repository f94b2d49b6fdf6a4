/*
 * Groups MSI packages that install as one product: packages shared by every platform plus the x86
 * and x64 variants of paired packages. The group derives its install state, default request,
 * custom directories and needed disk space from the packages of the selected platform, and
 * recomputes them when files, platform or request change. Packages are added with addPackage, and
 * SortMsiPackageLists then settles title and state, so state read before that reflects an empty
 * group. Installation runs package by package through ICustomizable, and groups sort by
 * InstallPrio.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace SetupBootstrapper
{
    public class MSIGroup : IComparable, ICustomizable
    {
        string name;
        string title;
        /// <summary>
        /// Package file names the group accepts; an empty list makes the group accept any package.
        /// </summary>
        List<string> msiFiles;
        bool empty;
        List<MSIPackage> msiPackages;
        List<MSIPackage> x86MsiPackages;
        List<MSIPackage> x64MsiPackages;
        string sharedDir;
        State installState;
        string selectedPlatform;
        List<CustomDir> customDirs;
        Request request;
        long necessaryDiskSpace;
        bool defaultDisabled;
        /// <summary>
        /// Raised before each package is installed; RunInstallation calls it without a null check,
        /// so a handler must be attached first.
        /// </summary>
        public event currentPackage NextPackage;
        bool cancel;
        int installPrio;
        Media media;


        public string Name
        {
            get { return name; }
        }

        public string Title
        {
            get { return title; }
            set { title = value; }
        }

        public bool Empty
        {
            get { return empty; }
        }

        public string SharedDir
        {
            get { return sharedDir; }
            set { sharedDir = value; }
        }

        public State Installstate
        {
            get { return installState; }
        }

        public List<CustomDir> CustomDirs
        {
            get { return customDirs; }
        }

        public Request Request
        {
            get { return request; }
        } 

        public long NecessaryDiskSpace
        {
            get { return necessaryDiskSpace; }
        }

        public int InstallPrio
        {
            get { return installPrio; }
            // The setter only lowers the priority: from 3, setting 5 keeps 3 and setting 1 gives
            // 1. SetMedia bypasses this by writing the field directly.
            set { if (value < installPrio)
            {
                installPrio = value;
                }
            }
        }

        public Media Media
        {
            get { return media; }
            set { media = value; }
        }


        public MSIPackage Parent { get; set; }


        public MSIGroup(string name, string selectedPlatform)
        {
            empty = true;
            this.selectedPlatform = selectedPlatform;
            this.name = name;
            msiFiles = new List<string>();
            cancel = false;
            installPrio = 3;
            msiPackages = new List<MSIPackage>();
            x86MsiPackages = new List<MSIPackage>();
            x64MsiPackages = new List<MSIPackage>();
            // With no packages yet, these give Unknown, ignore, no custom directories and zero
            // disk space; SortMsiPackageLists recomputes them later.
            installState = checkInstallStates();
            request = setDefaultRequest();
            customDirs = getCustomizeDirectories();
            necessaryDiskSpace = getDiskSpace();
        }

        public bool PlatformPairsAvailable
        {
            // Only the x64 list is checked, since addPackage fills it with paired packages built
            // for x64.
            get { if (x64MsiPackages.Count > 0) return true; else return false; }
        }

        long getDiskSpace()
        {
            long diskSpace = 0;

            // Only groups that will install or update count, and within them only packages whose
            // own request is install add their NecessaryDiskSpace.
            if (request == Request.install || request == Request.update)
            {
                foreach (MSIPackage package in Packages(selectedPlatform))
                {
                    if (package.Request == Request.install)
                    {
                        diskSpace += package.NecessaryDiskSpace;
                    }
                }
            }
            return diskSpace;
        }


        List<CustomDir> getCustomizeDirectories()
        {
            List<CustomDir> customdirs = new List<CustomDir>();
            foreach (MSIPackage package in Packages(selectedPlatform))
            {
                foreach (CustomDir customDir in package.CustomDirs)
                {
                    customdirs.Add(customDir);
                }
            }
            return customdirs;
        }

        public void AddFile(string file)
        {
            msiFiles.Add(file);
            // Request and disk space are not recomputed here; they follow on SetPlatform or
            // SortMsiPackageLists.
            installState = checkInstallStates();
            customDirs = getCustomizeDirectories();
        }

        public void SetPlatform(string platform)
        {
            // Everything derived from the platform is recomputed in order: state first, because
            // setDefaultRequest reads it, and disk space last, because it reads the request.
            selectedPlatform = platform;
            installState = checkInstallStates();
            request = setDefaultRequest();
            customDirs = getCustomizeDirectories();
            necessaryDiskSpace = getDiskSpace();
        }

        public List<MSIPackage> Packages(string selectedPlatform)
        {
            List<MSIPackage> packages = new List<MSIPackage>();
            // Platform packages come before shared ones; a platform other than x86 or x64 yields
            // just the shared packages.
            if (selectedPlatform == "x86")
            {
                foreach (MSIPackage package in x86MsiPackages)
                {
                    packages.Add(package);
                }
            }
            else if (selectedPlatform == "x64")
            {
                foreach (MSIPackage package in x64MsiPackages)
                {
                    packages.Add(package);
                }
            }
            foreach (MSIPackage package in msiPackages)
            {
                packages.Add(package);
            }

            return packages;
        }

        public void SetMedia(Media media)
        {
            foreach (MSIPackage package in x86MsiPackages)
            {
                package.SetMedia(media);
            }
            foreach (MSIPackage package in x64MsiPackages)
            {
                package.SetMedia(media);
            }
            foreach (MSIPackage package in msiPackages)
            {
                package.SetMedia(media);
            }

            // Media from the second disc on pushes the group back: disc 2 gives priority 7 and
            // disc 3 gives 8. The field is set directly, so this can also raise the value.
            if (media.Number >= 2)
            {
                installPrio = 5 + media.Number;
            }

        }


        public bool addPackage(MSIPackage package)
        {
            // A package already in any list is reported as accepted without being added again.
            if (msiPackages.Contains(package) || x86MsiPackages.Contains(package) || x64MsiPackages.Contains(package))
            {
                return true;
            }
            // The _64bit marker is removed before matching, so Tool_64bit.msi is accepted when
            // Tool.msi is listed.
            if (msiFiles.Contains(Path.GetFileName(package.PackageFile).Replace("_64bit", "")) || msiFiles.Count < 1)
            {             
                // Paired packages get priority 2 and go to the list of their platform, with
                // anything not x64 treated as x86; unpaired packages go to the shared list.
                if (package.PlatformPairAvail)
                {
                    package.InstallPrio = 2;
                    if (package.Platform == "x64")
                    {
                        x64MsiPackages.Add(package);
                        empty = false;
                    }
                    else
                    {
                        x86MsiPackages.Add(package);
                        empty = false;
                    }
                }
                else
                {
                    msiPackages.Add(package);
                    empty = false;
                }
                return true;
            }
            // False tells the caller that this group does not list the package file.
            return false;
        }

        public void SortMsiPackageLists()
        {
            // Media is reapplied first so that packages added after SetMedia also get it.
            if (media != null) SetMedia(media);
            msiPackages.Sort();
            x86MsiPackages.Sort();
            x64MsiPackages.Sort();

            string productName;

            // If the title is not set, it comes from the first package after sorting, looking at
            // x86, then x64, then shared; with no packages it becomes empty.
            if (x86MsiPackages.Count > 0)
            {
                productName = x86MsiPackages[0].Properties[MSIProperty.ProductName];
            }
            else if (x64MsiPackages.Count > 0)
            {
                productName = x64MsiPackages[0].Properties[MSIProperty.ProductName];
            }
            else if (msiPackages.Count > 0)
            {
                productName = msiPackages[0].Properties[MSIProperty.ProductName];
            }
            else
            {
                productName = "";
            }

            if (title == null)
            {
                title = productName;

            }
            installState = checkInstallStates();
            request = setDefaultRequest();
            // SetPlatform repeats the state and request steps and also refreshes custom
            // directories and disk space.
            SetPlatform(selectedPlatform);
        }

        /// <summary>
        /// Any Newer package makes the group Newer at once. A mix of Absent with Same or Older also
        /// counts as Newer, so one missing and one installed package yields an update request. Only
        /// Absent gives Absent, only Same or Older gives Same, and no packages or only other states
        /// give Unknown.
        /// </summary>
        State checkInstallStates()
        {
            bool isAbsent = false;
            bool isPresent = false;
            
            foreach (MSIPackage package in Packages(selectedPlatform))
            {
                if (package.Installstate == State.Newer)
                {
                    return State.Newer;
                }
                else if (package.Installstate == State.Absent)
                {
                    isAbsent = true;
                }
                else if (package.Installstate == State.Same || package.Installstate == State.Older)
                {
                    isPresent = true;
                }
            }

            if (isAbsent && isPresent)
            {
                return State.Newer;
            }

            else if (isAbsent && !isPresent)
            {
                return State.Absent;
            }
            else if (!isAbsent && isPresent)
            {
                return State.Same;
            }

            return State.Unknown;
        }

        Request setDefaultRequest()
        {
            switch (installState)
            {
                case State.Absent:
                    // defaultDisabled turns only the install and update defaults into ignore;
                    // groups that are already installed stay at already.
                    if (defaultDisabled) return Request.ignore;
                    else return Request.install;
                case State.Newer:
                    if (defaultDisabled) return Request.ignore;
                    else return Request.update;
                case State.Older:
                    return Request.already;
                case State.Same:
                    return Request.already;
                case State.Unknown:
                    return Request.ignore;
                default:
                    return Request.ignore;
            }
        }


        public void SetRequest(Request req)
        {
            if (req == Request.defaultDisable)
            {
                // The flag is never cleared in this class, so later setDefault calls keep
                // resolving to ignore for absent or newer groups.
                defaultDisabled = true;
                request = setDefaultRequest();
            }
            else if (req == Request.setDefault)
            {
                request = setDefaultRequest();
            }
            else
            {
                request = req;
            }

            // Every package of the selected platform, shared ones included, gets the group's
            // resulting request.
            foreach (MSIPackage package in Packages(selectedPlatform))
            {
                package.SetRequest(request);
            }
            // The space needed follows the new requests.
            necessaryDiskSpace = getDiskSpace();
        }


        bool ICustomizable.RunInstallation(bool alluser, bool log)
        {
            bool success = true;
            // Sets the group to failure on any failed package, which a later package leaves as
            // it is; the return value keeps the failure too.
            foreach (ICustomizable package in Packages(selectedPlatform))
             {
                 // Only packages with an action to perform run; each is announced through
                 // NextPackage first and skipped when cancelled. The group shows inProgress until
                 // the first failure.
                 if (package.Request == Request.install ||
                 package.Request == Request.reinstall ||
                 package.Request == Request.uninstall ||
                 package.Request == Request.update)
                 {
                     if (success)
                         request = Request.inProgress;
                     NextPackage((MSIPackage)package,this);
                     if (!package.Cancel)
                     {
                        if (!package.RunInstallation(alluser, log))
                        {
                            success = false;
                            request = Request.failure;
                        }
                    }
                 }
            }

            return success;
        }

        public bool Cancel
        {
            get { return cancel; }
            set { 
                // Cancel always ends up true and reaches the packages of the selected platform and
                // the shared ones.
                cancel = true;
                foreach (MSIPackage package in Packages(selectedPlatform))
                {
                    package.Cancel = cancel;
                }
            }
        }


        #region IComparable Members

        int IComparable.CompareTo(object obj)
        {
        
            // A lower InstallPrio sorts first; comparing with anything that is not an MSIGroup, or
            // with an equal priority, gives 0.
            if (obj is MSIGroup)
            {
                MSIGroup other = (MSIGroup)obj;
                if (this.InstallPrio < other.InstallPrio) return -1;
                if (this.InstallPrio > other.InstallPrio) return 1;
            }
            return 0;
        }

        #endregion


        /// <summary>
        /// Writes the group's fields as one block through installLog.Write, which adds nothing
        /// unless the log folder exists, then lets each package of the selected platform write its
        /// own entry.
        /// </summary>
        internal void WriteLog(Log installLog)
        {
            string log = "\r\n\r\nGROUP: " + title;
            log += "\r\n----------------------------------------------------------------------------------------------------------";
            log += "\r\ncancel: " + cancel.ToString();
            log += "\r\ndefaultDisabled: " + defaultDisabled.ToString();
            log += "\r\ninstallPrio: " + installPrio.ToString();
            log += "\r\ninstallState: " + installState.ToString();
            log += "\r\nnecessaryDiskSpace: " + necessaryDiskSpace.ToString();
            log += "\r\nrequest: " + request.ToString();
            log += "\r\nname: " + name;
            if (media != null)
            {
                log += "\r\ndiskNumber: " + media.Number.ToString();
            }
            foreach (string file in msiFiles)
            {
                log += "\r\nmsi file: " + file;
            }
            log += "\r\nselectedPlatform: " + selectedPlatform;
            log += "\r\nsharedDir: " + sharedDir;
            installLog.Write(log);

            foreach (MSIPackage package in Packages(selectedPlatform))
            {
                package.WriteLog();
            }
        }
    }   
}
