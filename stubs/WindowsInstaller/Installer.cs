// Stand-in for the Windows Installer service (see Database.cs). Installed products are records in
// the registry, Software\Microsoft\Installer\Products\<packed product code>, in the current user's
// hive or, for ALLUSERS=1, the machine's; no files are copied.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace Microsoft.Deployment.WindowsInstaller
{
    public enum InstallUIOptions
    {
        Silent = 2,
        Full = 5
    }

    public enum InstallMessage
    {
        User = 0x03000000,
        ActionStart = 0x08000000,
        ActionData = 0x09000000,
        Progress = 0x0A000000,
        Terminate = 0x0D000000
    }

    [Flags]
    public enum InstallLogModes
    {
        None = 0,
        FatalExit = 1 << 0,
        Error = 1 << 1,
        Warning = 1 << 2,
        User = 1 << 3,
        Info = 1 << 4,
        ResolveSource = 1 << 6,
        OutOfDiskSpace = 1 << 7,
        ActionStart = 1 << 8,
        ActionData = 1 << 9,
        Progress = 1 << 10,
        PropertyDump = 1 << 10,
        CommonData = 1 << 11,
        Verbose = 1 << 12,
        Terminate = 1 << 13,
        ExtraDebug = 1 << 13,
        LogOnlyOnError = 1 << 14
    }

    public enum MessageResult
    {
        None = 0,
        OK = 1,
        Cancel = 2,
        Ignore = 5
    }

    public enum MessageButtons
    {
        OK = 0
    }

    public enum MessageIcon
    {
        None = 0
    }

    public enum MessageDefaultButton
    {
        Button1 = 0
    }

    public enum InstallState
    {
        Absent = 2,
        Local = 3
    }

    [Flags]
    public enum ReinstallModes
    {
        FileOlderVersion = 4,
        FileReplace = 64,
        MachineData = 128,
        UserData = 256,
        Shortcut = 512,
        Package = 1024
    }

    public delegate MessageResult ExternalUIHandler(InstallMessage messageType, string message, MessageButtons buttons, MessageIcon icon, MessageDefaultButton defaultButton);

    public static class Installer
    {
        private static InstallUIOptions internalUI = InstallUIOptions.Silent;
        private static ExternalUIHandler externalUI;
        private static InstallLogModes externalFilter;
        private static string logFile;

        public static void SetInternalUI(InstallUIOptions uiOptions)
        {
            internalUI = uiOptions;
        }

        public static void SetExternalUI(ExternalUIHandler uiHandler, InstallLogModes messageFilter)
        {
            externalUI = uiHandler;
            externalFilter = messageFilter;
        }

        /// <summary>
        /// Logs every message of the installs that follow to the file; InstallLogModes.None ends it.
        /// </summary>
        public static void EnableLog(InstallLogModes logModes, string logFilePath)
        {
            logFile = logModes == InstallLogModes.None ? null : logFilePath;
        }

        public static Session OpenPackage(string packagePath, bool ignoreMachineState)
        {
            return new Session(new Database(packagePath, DatabaseOpenMode.ReadOnly));
        }

        /// <summary>
        /// Installs the package: runs its InstallExecuteSequence, then records the product with the
        /// INSTALLDIR and ALLUSERS of the command line (PROPERTY="value" pairs, with no space
        /// around '='; anything else is error 1639).
        /// </summary>
        public static void InstallProduct(string packagePath, string commandLine)
        {
            Dictionary<string, string> properties = new Dictionary<string, string>();
            string pair = "(\\w+)=(?:\"([^\"]*)\"|(\\S*))";
            if (Regex.Replace(commandLine ?? "", pair, "").Trim() != "")
                throw new InstallerException(1639, "Invalid command line argument: " + commandLine);
            foreach (Match m in Regex.Matches(commandLine ?? "", pair))
                properties[m.Groups[1].Value] = m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value;
            using (Database db = new Database(packagePath, DatabaseOpenMode.ReadOnly))
            {
                runSequence(db);
                RegistryKey hive = properties.ContainsKey("ALLUSERS") && properties["ALLUSERS"] == "1" ? Registry.LocalMachine : Registry.CurrentUser;
                string code = Products.Property(db, "ProductCode");
                using (RegistryKey product = hive.CreateSubKey(Products.KeyPath(code)))
                {
                    product.SetValue("ProductCode", code);
                    product.SetValue("ProductName", Products.Property(db, "ProductName"));
                    product.SetValue("Version", Products.Property(db, "ProductVersion"));
                    product.SetValue("InstallLocation", properties.ContainsKey("INSTALLDIR") ? properties["INSTALLDIR"] : "");
                    using (RegistryKey sourceList = product.CreateSubKey("SourceList"))
                    {
                        sourceList.SetValue("LastUsedSource", Path.GetDirectoryName(Path.GetFullPath(packagePath)));
                        sourceList.SetValue("PackageName", Path.GetFileName(packagePath));
                    }
                }
            }
        }

        /// <summary>
        /// Only removal (InstallState.Absent) is offered: the product's record is deleted.
        /// </summary>
        public static void ConfigureProduct(string productCode, int installLevel, InstallState installState, string commandLine)
        {
            RegistryKey hive = Products.Hive(productCode);
            string package;
            using (RegistryKey product = hive.OpenSubKey(Products.KeyPath(productCode)))
                package = Products.Source(product);
            if (File.Exists(package))
            {
                using (Database db = new Database(package, DatabaseOpenMode.ReadOnly))
                    runSequence(db);
            }
            hive.DeleteSubKeyTree(Products.KeyPath(productCode));
        }

        /// <summary>
        /// Reinstalls from the package at the recorded source and takes that package's version.
        /// </summary>
        public static void ReinstallProduct(string productCode, ReinstallModes reinstallModes)
        {
            RegistryKey hive = Products.Hive(productCode);
            using (RegistryKey product = hive.OpenSubKey(Products.KeyPath(productCode), true))
            {
                string package = Products.Source(product);
                if (!File.Exists(package))
                    throw new InstallerException(1612, "The installation source for this product is not available: " + package);
                using (Database db = new Database(package, DatabaseOpenMode.ReadOnly))
                {
                    runSequence(db);
                    product.SetValue("Version", Products.Property(db, "ProductVersion"));
                }
            }
        }

        /// <summary>
        /// Applies the patch to the first installed product among its target codes (the summary
        /// Template): every transform's Property rows are written to the product's record, and the
        /// patch is recorded under Patches.
        /// </summary>
        public static void ApplyPatch(string patchPackage, string commandLine)
        {
            using (Package.PatchPackage patch = new Package.PatchPackage(patchPackage))
            {
                string target = patch.SummaryInfo.Template.Split(';').FirstOrDefault(code => new ProductInstallation(code).IsInstalled);
                if (target == null)
                    throw new InstallerException(1642, "The upgrade cannot be installed because the program to be upgraded may be missing: " + patchPackage);
                List<Table> transforms = patch.GetTransforms().Select(t => Table.Parse(Msitools.Run("extract", patchPackage, t))).ToList();
                sendMessage(InstallMessage.Progress, "1: 0 2: " + transforms.Count + " 3: 0 4: 1");
                using (RegistryKey product = Products.Hive(target).OpenSubKey(Products.KeyPath(target), true))
                {
                    foreach (Table transform in transforms)
                    {
                        sendMessage(InstallMessage.ActionStart, "Action " + DateTime.Now.ToString("HH:mm:ss") + ": PatchFiles. Patching files");
                        foreach (object[] row in transform.Rows)
                        {
                            if ((string)row[transform.Column("Property")] == "ProductVersion")
                                product.SetValue("Version", row[transform.Column("Value")]);
                        }
                        sendMessage(InstallMessage.Progress, "1: 2 2: 1 3: 0");
                    }
                    using (RegistryKey patches = product.CreateSubKey("Patches"))
                        patches.SetValue(Path.GetFileName(patchPackage), Path.GetFullPath(patchPackage));
                }
                sendMessage(InstallMessage.Terminate, null);
            }
        }

        /// <summary>
        /// Announces each action of the InstallExecuteSequence (with its ActionText description)
        /// and moves the progress by the size of each file of the File table. A Cancel answer
        /// stops with error 1602 before anything is recorded.
        /// </summary>
        private static void runSequence(Database db)
        {
            Table sequence = db.Tables.Contains("InstallExecuteSequence") ? db.GetTable("InstallExecuteSequence") : new Table { Columns = new[] { "Action", "Sequence" } };
            Table files = db.Tables.Contains("File") ? db.GetTable("File") : new Table { Columns = new[] { "FileSize" } };
            List<int> sizes = files.Rows.Select(r => (int)(r[files.Column("FileSize")] ?? 0)).ToList();
            sendMessage(InstallMessage.Progress, "1: 0 2: " + Math.Max(1, sizes.Sum()) + " 3: 0 4: 1");
            foreach (object[] row in sequence.Rows.OrderBy(r => (int?)r[sequence.Column("Sequence")] ?? 0))
            {
                string action = (string)row[sequence.Column("Action")];
                string description = db.Tables.Contains("ActionText") ? (string)db.ExecuteScalar("SELECT `Description` FROM `ActionText` WHERE `Action` = ?", new Record(action)) : null;
                sendMessage(InstallMessage.ActionStart, "Action " + DateTime.Now.ToString("HH:mm:ss") + ": " + action + ". " + description);
                if (action == "InstallFiles")
                {
                    foreach (int size in sizes)
                        sendMessage(InstallMessage.Progress, "1: 2 2: " + size + " 3: 0");
                }
            }
            sendMessage(InstallMessage.Terminate, null);
        }

        /// <summary>
        /// Writes the message to the log that EnableLog named, lets the calling thread's windows
        /// handle their pending messages (as the service's call does, so that a wizard takes
        /// clicks and repaints while it waits; a silent run has no window), then hands the message
        /// to the external UI handler if its filter holds the message type's bit; with the full
        /// internal UI there are no messages to hand on.
        /// </summary>
        private static void sendMessage(InstallMessage type, string message)
        {
            if (logFile != null)
                File.AppendAllText(logFile, type + ": " + message + Environment.NewLine);
            if (System.Windows.Forms.Application.OpenForms.Count > 0)
                System.Windows.Forms.Application.DoEvents();
            int bit = 1 << ((int)type >> 24);
            if (externalUI != null && internalUI != InstallUIOptions.Full && ((int)externalFilter & bit) != 0)
            {
                if (externalUI(type, message, MessageButtons.OK, MessageIcon.None, MessageDefaultButton.Button1) == MessageResult.Cancel)
                    throw new InstallerException(1602, "User cancelled installation.");
            }
        }
    }

    /// <summary>
    /// The registry records of installed products.
    /// </summary>
    internal static class Products
    {
        /// <summary>
        /// The packed form of a product code: the first three groups reversed, the last two
        /// swapped pairwise; null for a string that is not a code.
        /// </summary>
        internal static string KeyPath(string productCode)
        {
            string[] groups = productCode.Trim('{', '}').Split('-');
            if (groups.Length != 5)
                return null;
            string packed = string.Concat(groups.Take(3).Select(g => new string(g.Reverse().ToArray())));
            packed += Regex.Replace(groups[3] + groups[4], "(.)(.)", "$2$1");
            return "Software\\Microsoft\\Installer\\Products\\" + packed;
        }

        /// <summary>
        /// The hive that holds the product's record; error 1605 when none does.
        /// </summary>
        internal static RegistryKey Hive(string productCode)
        {
            string path = KeyPath(productCode);
            foreach (RegistryKey hive in new[] { Registry.CurrentUser, Registry.LocalMachine })
            {
                using (RegistryKey key = path == null ? null : hive.OpenSubKey(path))
                {
                    if (key != null && key.GetValue("Version") != null)
                        return hive;
                }
            }
            throw new InstallerException(1605, "This action is only valid for products that are currently installed: " + productCode);
        }

        internal static string Property(Database db, string name)
        {
            return (string)db.ExecuteScalar("SELECT `Value` FROM `Property` WHERE `Property` = ?", new Record(name));
        }

        /// <summary>
        /// The package at the product's recorded source.
        /// </summary>
        internal static string Source(RegistryKey product)
        {
            using (RegistryKey sourceList = product.OpenSubKey("SourceList"))
                return Path.Combine((string)sourceList.GetValue("LastUsedSource"), (string)sourceList.GetValue("PackageName"));
        }
    }

    public class ProductInstallation
    {
        private string version;
        private string installLocation;

        public ProductInstallation(string productCode)
        {
            try
            {
                using (RegistryKey product = Products.Hive(productCode).OpenSubKey(Products.KeyPath(productCode)))
                {
                    version = (string)product.GetValue("Version");
                    installLocation = (string)product.GetValue("InstallLocation");
                }
            }
            catch (InstallerException)
            {
            }
        }

        public bool IsInstalled
        {
            get { return version != null; }
        }

        public Version ProductVersion
        {
            get { return new Version(version); }
        }

        public string InstallLocation
        {
            get { return installLocation; }
        }
    }

    /// <summary>
    /// A package opened for costing: the features of its Feature table, and the sizes of the files
    /// of each feature's components once FileCost has run.
    /// </summary>
    public class Session
    {
        private Database db;
        private Dictionary<string, long> componentCost = new Dictionary<string, long>();

        internal Session(Database db)
        {
            this.db = db;
        }

        public void DoAction(string action)
        {
            if (action == "FileCost" && db.Tables.Contains("File"))
            {
                Table files = db.GetTable("File");
                foreach (object[] row in files.Rows)
                {
                    string component = (string)row[files.Column("Component_")];
                    componentCost[component] = (componentCost.ContainsKey(component) ? componentCost[component] : 0) + (int)(row[files.Column("FileSize")] ?? 0);
                }
            }
        }

        public IEnumerable<FeatureInfo> Features
        {
            get
            {
                Table features = db.GetTable("Feature");
                return features.Rows.Select(row => new FeatureInfo(this, features, row)).ToList();
            }
        }

        internal long Cost(string feature, bool includeParents, bool includeChildren)
        {
            long cost = 0;
            if (db.Tables.Contains("FeatureComponents"))
            {
                foreach (string component in db.ExecuteStringQuery("SELECT `Component_` FROM `FeatureComponents` WHERE `Feature_` = ?", new Record(feature)))
                    cost += componentCost.ContainsKey(component) ? componentCost[component] : 0;
            }
            if (includeChildren)
            {
                foreach (string child in db.ExecuteStringQuery("SELECT `Feature` FROM `Feature` WHERE `Feature_Parent` = ?", new Record(feature)))
                    cost += Cost(child, false, true);
            }
            string parent = (string)db.ExecuteScalar("SELECT `Feature_Parent` FROM `Feature` WHERE `Feature` = ?", new Record(feature));
            if (includeParents && !string.IsNullOrEmpty(parent))
                cost += Cost(parent, true, false);
            return cost;
        }

        public void Close()
        {
            db.Close();
        }
    }

    public class FeatureInfo
    {
        private Session session;
        private string name;
        private string title;
        private string description;

        internal FeatureInfo(Session session, Table features, object[] row)
        {
            this.session = session;
            name = (string)row[features.Column("Feature")];
            title = (string)row[features.Column("Title")];
            description = (string)row[features.Column("Description")];
        }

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

        /// <summary>
        /// Bytes the feature takes in the given state: its files' sizes, with those of its child
        /// and parent features as asked; nothing when it is to be absent.
        /// </summary>
        public long GetCost(bool includeParents, bool includeChildren, InstallState installState)
        {
            return installState == InstallState.Absent ? 0 : session.Cost(name, includeParents, includeChildren);
        }
    }
}
