using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Deployment.WindowsInstaller;
using System.Security.AccessControl;
using System.Security.Principal;
using System.IO;

using Microsoft.Deployment.Compression;

namespace SetupBootstrapper
{
    /// <summary>
    /// Base for package kinds. Derived classes fill properties, version, customDirs and
    /// defaultDisabled through the abstract getters, which the base constructor calls.
    /// </summary>
    public abstract class WindowsInstallerPackage
    {
        #region Properties

        protected string file;
        protected State installState;
        protected InstallUIOptions uiOptions;
        protected int installPrio;
        protected bool cancel;
        protected Log installLog;
        private string productCode;
        private long necessaryDiskSpace;
        private string platform;
        protected Request request;
        protected Dictionary<MSIProperty, string> properties;
        private Version installedVersion = new Version("0.0.0.0");
        private bool alreadyInstalled;
        protected string installedLocation = "";
        protected Version version;
        protected bool defaultDisabled;
        protected List<CustomDir> customDirs;

        #endregion

        #region Events

        public event msiStatus PackageStatusUpdate;
        public event msiMessage NewMsiMessage;
        public event msiProgress MsiProgressUpdate;
        public event msiError ReportError;

        #endregion

        #region public Properties

        /// <summary>
        /// Returns the File of the installation Package
        /// </summary>
        public string PackageFile
        {
            get
            {
                return file;
            }
        }
        /// <summary>
        /// Returns the state if the package is not, newer or older installed
        /// </summary>
        public State Installstate
        {
            get
            {
                return installState;
            }
        }
        /// <summary>
        /// Gets/Sets the installation sequence, lower values get installed first
        /// Set only lowers the value to higher install priority
        /// </summary>
        public int InstallPrio
        {
            get
            {
                return installPrio;
            }
            set
            {
                // Only lowers the value. With prio 5, setting 3 gives 3, and setting 7 leaves 5.
                if (value < installPrio)
                {
                    installPrio = value;
                }
            }
        }
        /// <summary>
        /// Gets/Sets the state of the cancel flag
        /// </summary>
        public bool Cancel
        {
            get
            {
                return cancel;
            }
            set
            {
                cancel = value;
            }
        }
        /// <summary>
        /// Returns the diskspace necessary to install the package in kilobytes
        /// </summary>
        public long NecessaryDiskSpace
        {
            get
            {
                return necessaryDiskSpace;
            }
        }
        /// <summary>
        /// Returns the platform of the installation package
        /// </summary>
        public string Platform
        {
            get
            {
                return platform;
            }
        }
        /// <summary>
        /// Returns the request which previously was set
        /// </summary>
        public Request Request
        {
            get
            {
                return request;
            }
        }
        /// <summary>
        /// Gets the properties of the msi package
        /// </summary>
        public Dictionary<MSIProperty, string> Properties
        {
            get
            {
                return properties;
            }
        }
        /// <summary>
        /// The Name of the package
        /// </summary>
        public string Title
        {
            get
            {
                return Name;
            }
        }
        /// <summary>
        /// Returns the Version of the installation package which is already installed
        /// </summary>
        public Version InstalledVersion
        {
            get
            {
                return installedVersion;
            }
        }
        /// <summary>
        /// Returns the Install Location of the installation package which is already installed
        /// </summary>
        public string InstalledLocation
        {
            get
            {
                return installedLocation;
            }
        }
        /// <summary>
        /// Returns the Version of the installation package
        /// </summary>
        public Version Version
        {
            get
            {
                return version;
            }
        }
        /// <summary>
        /// Returns the dir where the installation package is located
        /// </summary>
        protected string sourceDir
        {
            get
            {
                // Parent directory of the package file.
                return Directory.GetParent(file).FullName;
            }
        }
        /// <summary>
        /// Returns the List of Custom Folders defined in the Installation package
        /// </summary>
        public List<CustomDir> CustomDirs
        {
            get { return customDirs; }
        }
        
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor of the abstract Class
        /// </summary>
        /// <param name="file"></param>
        /// <param name="uiOptions"></param>
        /// <param name="log"></param>
        public WindowsInstallerPackage(string file, InstallUIOptions uiOptions, Log log)
        {   
            this.file = file;
            this.uiOptions = uiOptions;
            // Called before getProperties, so an override cannot rely on properties here. Like
            // every abstract call in this constructor, it runs before the derived constructor
            // body.
            installPrio = getInstallPrio();
            cancel = false;
            installLog = log;

            // Must come before getProductCode and getProductInfo, which read the ProductCode entry
            // from properties.
            getProperties();

            productCode = getProductCode();
            // Sets installState, which setDefaultRequest reads, so the request is computed last.
            getProductInfo();
            necessaryDiskSpace = getDiskSpace();
            platform = getPlatform();

            request = setDefaultRequest();
        }
        /// <summary>
        /// set the default setup request, depending on installation state
        /// </summary>
        /// <returns>default request</returns>
        protected Request setDefaultRequest()
        {
            switch (Installstate)
            {
                // An absent package is installed by default only if it is an MSIPackage. Other
                // kinds, such as CAB files, are ignored until requested.
                case State.Absent:
                    if (defaultDisabled)
                    {
                        return Request.ignore;
                    }
                    else if (this is MSIPackage)
                    {
                        return Request.install;
                    }
                    else
                    {
                        // CAB file
                        return Request.ignore;
                    }

                case State.Newer:
                    if (defaultDisabled)
                    {
                        return Request.ignore;
                    }
                    else
                    {
                        return Request.update;
                    }

                // Older means the installed version is above the package version. Downgrades are
                // never proposed.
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

        /// <summary>
        /// returns the guid in compressed format (clear textformat missing {,})
        /// </summary>
        public string CompressedGuid
        {
            get
            {
                // productCode has its braces stripped and must have five dash groups. The first
                // three groups are reversed and the last two are swapped pairwise. Example:
                // "12345678-ABCD-EF01-2345-6789ABCDEF01" gives "87654321DCBA10FE32547698BADCFE10".
                string[] groups = productCode.Split('-');
                string compressed = this.reverseString(groups[0]) + this.reverseString(groups[1]) + this.reverseString(groups[2]);
                compressed += this.swapTwoChars(groups[3])+ this.swapTwoChars(groups[4]);
                return compressed;
            }
        }

        /// <summary>
        /// reverses the order of the characters in a string
        /// </summary>
        /// <param name="forward">string</param>
        /// <returns>reversed string</returns>
        private string reverseString(string forward)
        {
            char [] chars = forward.ToCharArray();
            Array.Reverse(chars);
            string reverse = "";
            foreach (char c in chars)
            {
                reverse += c.ToString();
            }
            return reverse;
        }

        /// <summary>
        /// swaps 2 characters in a group
        /// </summary>
        /// <param name="group">group of char</param>
        /// <returns></returns>
        private string swapTwoChars(string group)
        {
            string swapped = "";
            // Works on character pairs. GUID groups 4 and 5 have even lengths (4 and 12).
            for (int i = 0; i <= (group.Length / 2) - 1; i++)
            {
                string chars = group.Substring(i * 2, 2);
                swapped += chars.Substring(1, 1) + chars.Substring(0, 1);
            }
            return swapped;
        }

        /// <summary>
        /// Gets info for the actual package installed
        /// </summary>
        private void getProductInfo()
        {
            // Looked up with the code as stored in properties, braces included.
            ProductInstallation productInfo = new ProductInstallation(properties[MSIProperty.ProductCode]);
            alreadyInstalled = productInfo.IsInstalled;
            if (alreadyInstalled)
            {
                installedVersion = productInfo.ProductVersion;
                installedVersion = new Version(installedVersion.Major, installedVersion.Minor, installedVersion.Build);
                installedLocation = productInfo.InstallLocation;
            }
            installState = checkInstallState();
        }

        private string getProductCode()
        {
            return properties[MSIProperty.ProductCode].Replace("{", "").Replace("}","");
        }

        #endregion

        #region Operations
        public virtual string Name
        {
            // Removes a fixed product prefix from the displayed name.
            get { return properties[MSIProperty.ProductName].Replace("Cytador ",""); }
        }
        private State checkInstallState()
        {
            // Newer means the package offers a higher version than the one installed, so it
            // becomes an update.
            if (alreadyInstalled)
            {
                if (installedVersion > version)
                {
                    return State.Older;
                }
                else if (installedVersion < version)
                {
                    return State.Newer;
                }
                else if (installedVersion == version)
                {
                    return State.Same;
                }
                else
                {
                    return State.Unknown;
                }
            }
            else
            {
                return State.Absent;
            }
        }

        public virtual string WriteLog()
        {
            string str =  "\r\nmsi Package: " + Name;
                   str += "\r\n-----------------------------------------------------------";
                   str += "\r\ncancel: " + cancel.ToString();
                   str += "\r\ndefaultDisabled: " + defaultDisabled.ToString();
                   str += "\r\nfile" + file;
                   str += "\r\ninstalledLocation: " + installedLocation;
                   str += "\r\ninstalledVersion: " + installedVersion.ToString();
                   str += "\r\ninstallPrio: " + installPrio.ToString();
                   str += "\r\ninstallState: " + installState.ToString();
                   str += "\r\nnecessaryDiskSpace: " + necessaryDiskSpace.ToString();
                   str += "\r\nplatform: " + platform;
                   str += "\r\nproductCode: " + productCode;
                   str += "\r\nVERSION: " + properties[MSIProperty.VERSION];
                   str += "\r\nBUILD: " + properties[MSIProperty.BUILD];
                   str += "\r\nrequest: " + request.ToString();
                   str += "\r\nsourceDir: " + sourceDir;
                   str += "\r\nuiOptions: " + uiOptions.ToString();
                   str += "\r\nversion: " + version.ToString();            
            return str;
        }
        public bool PlatformPairAvail
        {
            get
            {
                string pairFile = "platformdepending";
                // Derives the counterpart file name, e.g. "Tool_64bit.msi" gives "Tool.msi" and
                // "Tool.msi" gives "Tool_64bit.msi". Any other platform tests a fixed relative
                // name in the working directory.
                if (Platform == "x64")
                {
                    pairFile = PackageFile.Replace("_64bit", "");
                }
                else if (Platform == "x86")
                {
                    pairFile = PackageFile.Replace(".msi", "_64bit.msi");
                }
                if (File.Exists(pairFile))
                {
                    return true;
                }
                return false;
            }
        }
        #endregion

        #region MSIStatus

        /// <summary>
        /// Messagebox creating on msi package request
        /// </summary>
        /// <param name="messageType"></param>
        /// <param name="message"></param>
        /// <param name="buttons"></param>
        /// <param name="icon"></param>
        /// <param name="defaultButton"></param>
        /// <returns></returns>
        protected MessageResult externalUIHandler(InstallMessage messageType, string message, MessageButtons buttons, MessageIcon icon, MessageDefaultButton defaultButton)
        {
            switch (messageType)
            {
                case InstallMessage.User:
                    // The casts rely on Windows Installer and WinForms enums sharing the Win32
                    // MessageBox values. Other results such as Yes, No or Retry go back as the
                    // same value.
                    DialogResult res = MessageBox.Show(message, Name, (MessageBoxButtons)buttons, (MessageBoxIcon)icon, (MessageBoxDefaultButton)defaultButton);
                    if (res == DialogResult.Cancel)
                    {
                        return MessageResult.Cancel;
                    }
                    else if (res == DialogResult.OK)
                    {
                        return MessageResult.OK;
                    }
                    else if (res == DialogResult.Ignore)
                    {
                        return MessageResult.Ignore;
                    }
                    return (MessageResult)res;
                case InstallMessage.ActionStart:
                    NewMsiMessage(message);
                    break;
                case InstallMessage.Terminate:
                    NewMsiMessage(message);
                    break;
                case InstallMessage.Progress:
                    // Progress after cancellation is not forwarded.
                    if ((message != "") && !cancel)
                    {
                        MsiProgressUpdate(message);
                    }
                    break;
                case InstallMessage.ActionData:
                    break;
            }
            // Returning Cancel from this callback makes Windows Installer abort, so setting Cancel
            // stops a running install at its next message.
            if (cancel)
            {
                return MessageResult.Cancel;
            }
            else
            {
                return MessageResult.OK;
            }

        }
        /// <summary>
        /// Updates the UI with the new MSI status
        /// </summary>
        /// <param name="state"></param>
        protected void statusUpdate(string state)
        {
            PackageStatusUpdate(state);
        }
        protected void reportError(string productName, string error, string message, int errorCode)
        {
            ReportError(productName, error, message, errorCode);
        }
        #endregion
        #region Log
        protected static InstallLogModes ilm = InstallLogModes.FatalExit | InstallLogModes.Error
            | InstallLogModes.Warning | InstallLogModes.User | InstallLogModes.Info
            | InstallLogModes.ResolveSource | InstallLogModes.OutOfDiskSpace
            | InstallLogModes.ActionStart | InstallLogModes.ActionData
            | InstallLogModes.CommonData | InstallLogModes.PropertyDump
            | InstallLogModes.Verbose | InstallLogModes.ExtraDebug | InstallLogModes.LogOnlyOnError;
        #endregion
        #region get Platform
        protected abstract void getProperties();
        protected abstract string getPlatform();
        protected abstract long getDiskSpace();
        protected abstract int getInstallPrio();
        #endregion
    }
}
