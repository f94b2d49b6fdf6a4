/*
 * Describes one feature of an MSI package and works out where its directory would be installed on
 * this machine. The constructor walks the package's Directory table from the feature directory up
 * through its parents. It then builds a path from the leaf upward, stopping at the first ancestor
 * that resolves from the registry through AppSearch and RegLocator, from a CustomAction target, or
 * from a standard system folder. Each lookup opens the package database read-only and closes it
 * again. The result becomes DefaultTargetDirectory and the starting value of the public
 * TargetDirectory field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Deployment.WindowsInstaller.Package;
using Microsoft.Win32;
using System.Windows.Forms;
using System.IO;

namespace SetupBootstrapper
{
    public class MSIFeature
    {

        
        string name;
        string title;
        string description;
        string directory;
        bool install;
        string msiFile;
        List<string> directoryIDs;
        string defaultTargetDirectory;
        /// <summary>
        /// Public and writable so a caller can change the install location, while
        /// DefaultTargetDirectory keeps the computed value; both stay null when the feature has no
        /// directory.
        /// </summary>
        public string TargetDirectory;
        long cost;

        public string Name
        {
            get { return name; }
        }

        public string Title
        {
            get { return title; }
        }

        public string Description
        {
            get { return description; }
        }

        public string Directory
        {
            get { return directory; }
        }

        public bool Install
        {
            get { return install; }
            private set { install = value; }
        }

        /// <summary>
        /// An IntPtr.Size of 8 means a 64-bit process, and PROCESSOR_ARCHITEW6432 is set for a
        /// 32-bit process on 64-bit Windows; in both cases the 32-bit program folder is
        /// ProgramFiles(x86), otherwise it is ProgramFiles.
        /// </summary>
        static string programFilesX86
        {
            get
            {
                if (8 == IntPtr.Size
                    || (!String.IsNullOrEmpty(System.Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"))))
                {
                    return System.Environment.GetEnvironmentVariable("ProgramFiles(x86)");
                }

                return System.Environment.GetEnvironmentVariable("ProgramFiles");
            }
        }

        public string DefaultTargetDirectory
        {
            get { return defaultTargetDirectory; }
        }

        public long Cost
        {
            get { return cost; }
        }


        public MSIFeature(string name, string title, string msiFile, string description, string directory, bool install, long cost)
        {
            this.name = name;
            this.title = title;
            this.msiFile = msiFile;
            this.cost = cost;
            this.description = description;
            this.directory = directory;
            this.install = install;

            // Runs after all fields are set because the lookups read msiFile and directory.
            getDirectory(directory);

        }

        void getDirectory(string dir)
        {
            if (!String.IsNullOrEmpty(dir))
            {
                // The directory map must be loaded first, since resolveDirectory reads TargetName
                // from it for each unresolved ID.
                getPackageDirectories();
                directoryIDs = getDirectoryIDs(directory);
                defaultTargetDirectory = resolveDirectory();
                TargetDirectory = defaultTargetDirectory;
            }
        }

 
        /// <summary>
        /// Example: with the IDs INSTALLDIR, VendorDir and ProgramFilesFolder and the target names
        /// App and Vendor, the first two resolve to nothing and are prepended as App\ and then
        /// Vendor\App\. ProgramFilesFolder maps to the program folder, giving for instance
        /// C:\Program Files (x86)\Vendor\App once the trailing backslash is trimmed.
        /// </summary>
        string resolveDirectory()
        {
            string path = "";
            string dir;
            
            foreach (string directoryID in directoryIDs)
            {
                dir = resolveRegistry(directoryID);
                // An ID counts as resolved only when the lookup returns something other than null
                // or the ID itself, which is how both helpers report a miss.
                if (dir != directoryID && dir != null)
                {
                    path = path.Insert(0, dir + "\\");
                    break;
                }

                dir = resolveSystemFolders(directoryID);
                if (dir != directoryID)
                {
                    path = path.Insert(0, dir + "\\");
                    break;
                }

                // No mapping was found, so the directory's own target name is prepended and the
                // loop continues with its parent.
                path = path.Insert(0, packageDirectories[directoryID].TargetName + "\\");

            }

            return path.Trim('\\');

        }

        /// <summary>
        /// Tries to find a folder path for a directory ID from the package's search tables. If the
        /// ID is itself an AppSearch property it is used; otherwise it takes the AppSearch property
        /// that appears as a ControlEvent condition with the highest Ordering above zero. That
        /// property's signature leads to a RegLocator row whose root, key and value name are read
        /// from the registry.
        /// </summary>
        string resolveRegistry(string folderID)
        {
            string resolvedDir = null;
            using (Database db = new Database(msiFile, DatabaseOpenMode.ReadOnly))
            {
 
                try
                {
                    string propertyName = "";
                    List<string> appSearchProperties = (List<string>)db.ExecuteStringQuery("SELECT `Property` FROM `AppSearch`");
                    if (appSearchProperties.Contains(folderID))
                    {
                        propertyName = folderID;
                    }
                    else
                    {
                        int ordering = 0;
                        string propname = "";
                        foreach (string property in appSearchProperties)
                        {
                            System.Collections.IList list = db.ExecuteQuery("SELECT Condition FROM ControlEvent");
                            if (list.Contains(property))
                            {
                                int rowOrdering = (int)db.ExecuteScalar("SELECT `Ordering` FROM `ControlEvent` WHERE `Condition` = ?", new Record(property));
                                if (rowOrdering > ordering)
                                {
                                    ordering = rowOrdering;
                                    propname = property;
                                }
                            }
                        }
                        propertyName = propname;
                    }
                    if (propertyName != "")
                    {
                        string signature = (string)db.ExecuteScalar(@"SELECT `Signature_` FROM `AppSearch` WHERE `Property` = ?", new Record(propertyName));
                        string key = (string)db.ExecuteScalar(@"SELECT `Key` FROM `RegLocator` WHERE `Signature_` = ?", new Record(signature));
                        int root = (int)db.ExecuteScalar(@"SELECT `Root` FROM `RegLocator` WHERE `Signature_` = ?", new Record(signature));
                        string valueName = (string)db.ExecuteScalar(@"SELECT `Name` FROM `RegLocator` WHERE `Signature_` = ?", new Record(signature));

                        string registryHive = "";
                        // Roots that match none of the four MsiRootPath cases leave the hive
                        // empty, so no registry read happens and resolvedDir stays null.
                        switch (root)
                        {
                            case (int)MsiRootPath.CLASSES_ROOT:
                                registryHive = @"HKEY_CLASSES_ROOT";
                                break;
                            case (int)MsiRootPath.CURRENT_USER:
                                registryHive = @"HKEY_CURRENT_USER";
                                break;
                            case (int)MsiRootPath.LOCAL_MACHINE:
                                registryHive = @"HKEY_LOCAL_MACHINE";
                                break;
                            case (int)MsiRootPath.USERS:
                                registryHive = @"HKEY_USERS";
                                break;
                        }

                        if (registryHive != "")
                        {
                            string registryKey = registryHive + @"\" + key;
                            // Registry.GetValue returns the default, folderID, when the value name
                            // is missing and null when the key is missing; both are treated as
                            // misses below.
                            resolvedDir = (string)Registry.GetValue(registryKey,
                            valueName,
                            folderID);
                        }

                        if (resolvedDir == folderID)
                        {
                            // When the registry gave nothing, a CustomAction whose Source is this
                            // ID and whose Target contains a backslash supplies the path, with the
                            // CommonAppDataFolder and AppDataFolder placeholders replaced; if
                            // several match, the last one wins.
                            List<string> targets = (List<string>)db.ExecuteStringQuery("SELECT `Target` FROM `CustomAction`WHERE `Source` = ?", new Record(folderID));
                            foreach (string target in targets)
                            {
                                if (target.Contains('\\'))
                                {
                                    resolvedDir = target.Replace("[CommonAppDataFolder]", resolveSystemFolders("CommonAppDataFolder") + "\\");
                                    resolvedDir = resolvedDir.Replace("[AppDataFolder]", resolveSystemFolders("AppDataFolder") + "\\");
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }


                // Same fallback for the case where an exception or an absent property left
                // resolvedDir null.
                if ( resolvedDir == null)
                {
                    List<string> targets = (List<string>)db.ExecuteStringQuery("SELECT `Target` FROM `CustomAction`WHERE `Source` = ?", new Record(folderID));
                    foreach (string target in targets)
                    {
                        if (target.Contains('\\'))
                        {
                            resolvedDir = target.Replace("[CommonAppDataFolder]", resolveSystemFolders("CommonAppDataFolder") + "\\");
                            resolvedDir = resolvedDir.Replace("[AppDataFolder]", resolveSystemFolders("AppDataFolder") + "\\");
                        }
                    }
                }


                
            }

            return resolvedDir;
        }

        List<string> getDirectoryIDs(string dir)
        {
            
            // Produces the chain from the given directory up to the root, leaf first, for example
            // INSTALLDIR, VendorDir, ProgramFilesFolder.
            List<string> dirs = new List<string>();
            string currentDir = dir;

            dirs.Add(currentDir);
            // Relies on the root row having an empty parent (or itself as parent) or on the
            // lookup failing to "", so a longer cycle in the Directory table would never end.
            while (currentDir != "")
            {
                currentDir = getParentDirectory(currentDir);
                if (currentDir != "")
                {
                    dirs.Add(currentDir);
                }

            }


            return dirs;
        }

        /// <summary>
        /// Starts as an empty map so the field is never null; getPackageDirectories replaces it
        /// with the package's map.
        /// </summary>
        InstallPathMap packageDirectories = new InstallPathMap();
        void getPackageDirectories()
        {
            InstallPackage package = new InstallPackage(msiFile, DatabaseOpenMode.ReadOnly);

            // Only the directory map is kept; the package is closed right after reading it.
            packageDirectories = package.Directories;

            package.Close();
        }

        string getParentDirectory(string dir)
        {
            string parent;
            // Each call opens the database anew, so walking the chain opens it once per level; any
            // query error maps to an empty parent, which ends the walk in getDirectoryIDs.
            using (Database db = new Database(msiFile, DatabaseOpenMode.ReadOnly))
            {
                try
                {
                    parent = (string)db.ExecuteScalar(@"SELECT `Directory_Parent` FROM `Directory` WHERE `Directory` = ?", new Record(dir));
                    // A root row may name itself as its parent.
                    if (parent == dir)
                        parent = "";
                }
                catch (Exception)
                {
                    parent = "";

                }
                         
            }

            return parent;
        }

        string resolveSystemFolders(string dir)
        {
            // Maps standard MSI folder property names to this machine's paths; any other name is
            // returned unchanged, which callers read as not resolved. The 32-bit names use
            // programFilesX86 and the 64-bit names use the ProgramFiles special folder.
            switch (dir)
            {
                case "ProgramFilesFolder": dir = MSIFeature.programFilesX86;
                    break;
                case "ProgramFiles64Folder": dir = System.Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                    break;
                case "ProgramMenuFolder": dir = System.Environment.GetFolderPath(Environment.SpecialFolder.Programs);
                    break;
                case "DesktopFolder": dir = System.Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                    break;
                case "CommonAppDataFolder": dir = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                    break;
                case "AppDataFolder": dir = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    break;
                case "CommonFilesFolder": dir = System.IO.Path.Combine(MSIFeature.programFilesX86, "Common Files");
                    break;
                case "CommonFiles64Folder": dir = System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Common Files");
                    break;
                    

            }
            return dir;
        }
    }


}
