using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace SetupBootstrapper
{
    /// <summary>
    /// this part contains the complete set of shared data types of the entire setup
    /// </summary>

    #region callback delegates

    /// <summary>
    /// Delegate for disk change messages
    /// </summary>
    public delegate bool diskChange(string volumeLabel, string packageName);

    /// <summary>
    /// Delegate for error messages
    /// </summary>
    public delegate void msiError(string productName, string error, string message, int errorCode);
    
    /// <summary>
    /// Delegate for change requests
    /// </summary>
    public delegate void changeRequest();

    /// <summary>
    /// Delegate for message boxes from installations
    /// </summary>
    public delegate void msiMessage(string message);

    /// <summary>
    /// Delegate for show process statuses from installation
    /// </summary>
    public delegate void msiStatus(string status);

    /// <summary>
    /// Delegate for show status process for init installation
    /// </summary>
    public delegate void msiScanStatus(int count, int max);

    /// <summary>
    /// shows in progress label
    /// </summary>
    public delegate void msiProgress(string message);

    /// <summary>
    /// opens the page and selection of a installation
    /// </summary>
    public delegate void selection();

    /// <summary>
    /// changes the directory of an installation
    /// </summary>
    public delegate void setDir(CustomDir dir);

    /// <summary>
    /// Delegate for MSI package file enviroment is set to
    /// </summary>
    public delegate void currentPackage(WindowsInstallerPackage package, ICustomizable group);

    /// <summary>
    /// sends required disk space of installations to the user interface
    /// </summary>
    public delegate long featureCost(CustomDir dir);
    #endregion
    #region enums

    /// <summary>
    /// Enumeration of msi properties
    /// </summary>
    public enum MSIProperty
    {
        /// <summary>
        /// Each member is looked up by its exact name, case included, in a patch's MsiPatchMetadata
        /// table, so renaming a member changes which property is read. A name absent from the table
        /// reads as "". Each member costs one database query per patch. For patches this value is
        /// overwritten with TargetProductName.
        /// </summary>
        ProductName,
        ARPCOMMENTS,
        BUILD,
        Manufacturer,
        /// <summary>
        /// For patches this is replaced by the summary information Template field after the lookup.
        /// </summary>
        ProductCode,
        ProductVersion,
        UpgradeCode,
        VERSION,
        /// <summary>
        /// For patches, a "64bit" substring here selects the x64 platform, and the displayed name
        /// is this value with its prefix removed.
        /// </summary>
        DisplayName,
        ManufacturerName,
        Classification,
        /// <summary>
        /// Copied into ProductName for patches.
        /// </summary>
        TargetProductName
    }

    /// <summary>
    /// Kinds of entries shown in the feature tree of the user interface
    /// </summary>
    public enum DocumentType
    {
        button, checkbox, unknown
    }

    /// <summary>
    /// Enumeration of state, a installation can have. 
    /// </summary>
    public enum State
    {
        /// <summary>
        /// A patch whose source versions exclude the installed version falls back here from Newer.
        /// </summary>
        Absent,
        /// <summary>
        /// The only state in which a patch accepts an update request.
        /// </summary>
        Newer,
        Older,
        /// <summary>
        /// Set once a patch has been applied successfully.
        /// </summary>
        Same,
        Unknown
    }

    /// <summary>
    /// Types of requests a installation can get
    /// </summary>
    public enum Request
    {
        /// <summary>
        /// results if required installation is already set by another one
        /// </summary>
        already,
        /// <summary>
        /// results in a not updateable installation
        /// </summary>
        defaultDisable,
        /// <summary>
        /// if installation is already done, no seperate installerprocess is required
        /// </summary>
        done,
        /// <summary>
        /// sets a failure 
        /// </summary>
        failure,
        /// <summary>
        /// doesn't run the installer process of a installation
        /// </summary>
        ignore,
        /// <summary>
        /// request that the installerprocess is still running
        /// </summary>
        inProgress,
        /// <summary>
        /// requests installation (will be rejected if version already exist)
        /// </summary>
        install,
        /// <summary>
        /// no request has been made yet
        /// </summary>
        none,
        /// <summary>
        /// request to reinstall a installation
        /// </summary>
        reinstall,
        /// <summary>
        /// requests to set a installation as default (will be rejected if version already exist)
        /// </summary>
        setDefault,
        /// <summary>
        /// sets a uninstall request
        /// </summary>
        uninstall,
        /// <summary>
        /// request to update a installation
        /// </summary>
        update,
        /// <summary>
        /// the installation waits for another one and counts as already set when its turn comes
        /// </summary>
        waiting
    }

    /// <summary>
    /// Registry roots of the Root column of an msi RegLocator table
    /// </summary>
    public enum MsiRootPath
    {
        CLASSES_ROOT = 0,
        CURRENT_USER = 1,
        LOCAL_MACHINE = 2,
        USERS = 3
    }
    #endregion

    #region win32

    /// <summary>
    /// win32 interop
    /// </summary>
    internal static class Win32
    {
        /// <summary>
        /// registers window message (needed from msi msgloop)
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern uint RegisterWindowMessage(string lpString);
    }
    #endregion
    #region interface

    /// <summary>
    /// interface to integrate any kind of installations in a group. 
    /// </summary>
    public interface ICustomizable
    {
        /// <summary>
        /// returns state of installation
        /// </summary>
        State Installstate { get; }

        List<CustomDir> CustomDirs { get; }
        
        /// <summary>
        /// returns request of installation
        /// </summary>
        Request Request { get; }

        /// <summary>
        /// returns necessary diskspace required from installation
        /// </summary>
        long NecessaryDiskSpace { get; }

        /// <summary>
        /// sets request of installation <see cref="Request"/> 
        /// </summary>
        void SetRequest(Request req);

        /// <summary>
        /// returns "nice" name (can be intended/differ from msi)
        /// </summary>
        string Name { get;}

        /// <summary>
        /// this method will initialize the installerprocesses of all installations if <see cref="Request"/> is set
        /// </summary>
        bool RunInstallation(bool alluser, bool verbose);        
        
        /// <summary>
        /// returns name of group
        /// </summary>
        string Title { get; }

        /// <summary>
        /// aborts installation
        /// </summary>
        bool Cancel { get; set; }

        /// <summary>
        /// returns parent installation
        /// </summary>
        MSIPackage Parent { get; set; }

    }
    #endregion
}
