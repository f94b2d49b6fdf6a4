/*
 * Represents a Windows Installer patch file as an installable package. getProperties reads the
 * patch's metadata, takes the target product code from the summary template, and takes versions
 * from the transform names. The constructor then checks the installed version against the versions
 * the patch can update. If there is no match, the request becomes ignore. RunInstallation acts on
 * whatever SetRequest left in request, and only an update request actually applies the patch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Deployment.WindowsInstaller;
using System.IO;
using Microsoft.Deployment.WindowsInstaller.Package;
using System.Text.RegularExpressions;

namespace SetupBootstrapper
{
    public class MSPPackage : WindowsInstallerPackage, IComparable,ICustomizable
    {
        /// <summary>
        /// Source versions the patch's transforms start from. getProperties fills this list, and it
        /// must be filled before checkUpdateVersions runs.
        /// </summary>
        private List<Version> updateableVersions;

        public MSIPackage Parent { get; set; }

        public MSPPackage(string file, InstallUIOptions uiOptions, Log log)
            : base(file, uiOptions, log)
        {
            checkUpdateVersions();
        }

        private void checkUpdateVersions()
        {
            // An installed version that none of the transforms start from cannot be patched. A
            // Newer state is turned into Absent, and the package is forced to ignore.
            if (!updateableVersions.Contains(InstalledVersion))
            {
                if (installState == State.Newer) installState = State.Absent;
                SetRequest(Request.ignore);
            }
        }

        protected override void getProperties()
        {
            properties = new Dictionary<MSIProperty, string>();
            updateableVersions = new List<Version>();
            foreach (MSIProperty property in Enum.GetValues(typeof(MSIProperty)))
                properties.Add(property, getPropertyValue(property.ToString()));
            // The patch's own metadata has no usable product name, so the target product's name
            // takes its place.
            properties[MSIProperty.ProductName] = properties[MSIProperty.TargetProductName];           
            PatchPackage patch = new PatchPackage(file);
            properties[MSIProperty.ProductCode] = patch.SummaryInfo.Template;
            string[] transforms = patch.GetTransforms();
            // Transform names are split at "To": the right part gives the patch's version and the
            // left part gives a version it updates. Only the first transform decides the target
            // version.
            version = getVersionFromString(transforms[0].Split(new string[] { "To" }, StringSplitOptions.None)[1]);
            foreach (string transform in transforms)
                updateableVersions.Add(getVersionFromString(transform.Split(new string[] { "To" }, StringSplitOptions.None)[0]));           
            patch.Close();
        }                

        private Version getVersionFromString(string vstring)
        {
            // Splitting on runs of non-digit, non-dot characters leaves an empty first piece when
            // the name starts with such a run, so values[1] is the first number. For example,
            // "A12" splits into "" and "12", which becomes "1.2." and is trimmed to version 1.2.
            string[] values = Regex.Split(vstring,@"[^0-9\.]+");
            vstring = "";
            foreach (char c in values[1].ToCharArray())
            {
                vstring = vstring + c;
                vstring = vstring + ".";
            }
            vstring = vstring.TrimEnd(new char[] { '.' });
            return new Version(vstring);
        }

        private string getPropertyValue(string propName)
        {
            string val = "";
            using (Database db = new Database(this.file, DatabaseOpenMode.ReadOnly))
            {
                try
                {
                    // Reads the list of property names first, so that a missing property returns
                    // an empty string rather than a failed scalar query.
                    System.Collections.IList list = db.ExecuteQuery("SELECT Property FROM MsiPatchMetadata", new Record(0));
                    if (list.Contains(propName))
                        val = (string)db.ExecuteScalar("SELECT `Value` FROM `MsiPatchMetadata` WHERE `Property` = ?", new Record(propName));
                }

                catch (Exception)
                {
                    // Any failure reading the database also yields an empty value.
                    val = "";
                }                
            }
            return val;
        }        

        protected override string getPlatform()
        {
            // The platform is inferred only from a "64bit" marker in the display name.
            if (properties[MSIProperty.DisplayName].Contains("64bit")) return "x64";
            return "x86";
        }

        protected override long getDiskSpace()
        {
            return 0;
        }

        protected override int getInstallPrio()
        {
            return 3;
        }

        public int CompareTo(object obj)
        {
            if (obj is MSPPackage)
            {
                MSPPackage p = (MSPPackage)obj;
                // Packages are ordered by install priority, which is always 3 here. Comparing
                // against any other type gives 0.
                if (this.InstallPrio < p.InstallPrio) return -1;
                if (this.InstallPrio > p.InstallPrio) return 1;
            }            
            return 0;
        }

        public void SetRequest(Request req)
        {
            switch (req)
            {
                case Request.defaultDisable:
                    defaultDisabled = true;
                    request = setDefaultRequest();
                    break;
                case Request.setDefault:
                    request = setDefaultRequest();
                    break;
                case Request.update:
                    // An update is only kept when the installed state is Newer; otherwise the
                    // package is skipped.
                    if (this.Installstate == State.Newer) request = Request.update;
                    else request = Request.ignore;
                    break;
                case Request.install:
                    // A patch is never installed on its own, so an install request becomes ignore.
                    request = Request.ignore;
                    break;                
                default:
                    request = req;
                    break;
            }
        }

        public bool RunInstallation(bool alluser, bool log)
        {
            switch (request)
            {
                case Request.already:
                    // already is kept, so an already-set package is not counted as done.
                    request = Request.already;
                    return true;                    
                case Request.ignore:
                    // An ignored package is reported as done and succeeds without running the
                    // installer.
                    request = Request.done;
                    return true;
                case Request.update:
                    return update(uiOptions, log);
                default:
                    return false;
            }
        }

        public override string Name
        {
            get
            {
                // Removes a fixed prefix from the display name.
                return properties[MSIProperty.DisplayName].Replace("Cytador ", "");
            }
        }

        private bool update(InstallUIOptions uiOptions, bool log)
        {
            // In silent mode, all messages go to the external handler with the ilm log modes.
            // Otherwise, the full internal UI is shown and the external handler receives no
            // message types.
            if (uiOptions == InstallUIOptions.Silent) Installer.SetExternalUI(externalUIHandler, ilm);            
            else
            {
                Installer.SetExternalUI(externalUIHandler, InstallLogModes.None);
                Installer.SetInternalUI(InstallUIOptions.Full);
            }
            try
            {
                statusUpdate("progrUpdate");

                if (installLog.Exist)
                    if (log) Installer.EnableLog(InstallLogModes.Verbose, Path.Combine(installLog.Directory, this.Name + "_" + request.ToString() + ".log"));
                request = Request.inProgress;
                // Applies the patch with an empty command line.
                Installer.ApplyPatch(this.file, "");

                request = Request.done;
                installState = State.Same;
                return true;                
            }
            catch (InstallerException ex)
            {
                // Only InstallerException is caught here; other exceptions leave request at
                // inProgress and propagate.
                reportError(this.Name, "installation_failed", ex.Message, ex.ErrorCode);
                Console.WriteLine(this.Name + " installation failed!\r\n" + ex.Message + "\r\nErrorcode: " + ex.ErrorCode);
                request = Request.failure;
            }
            return false;
        }

        public override string WriteLog()
        {
            string log = base.WriteLog();
            log += "\r\nupdate for Versions: ";
            // Each version the patch updates is added to the base log text before it is written.
            foreach (Version updateableVersion in updateableVersions)
                log += "\r\ntransfom: " + updateableVersion.ToString();
            installLog.Write(log);
            return log;
        }
    }
}
