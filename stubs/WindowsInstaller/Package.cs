// Stand-in for the Windows Installer wrapper's package classes (see Database.cs).
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Deployment.WindowsInstaller.Package
{
    public class InstallPath
    {
        public string TargetName { get; internal set; }
    }

    public class InstallPathMap : Dictionary<string, InstallPath>
    {
    }

    public class InstallPackage : Database
    {
        public InstallPackage(string packagePath, DatabaseOpenMode openMode) : base(packagePath, openMode)
        {
        }

        /// <summary>
        /// The Directory table by id. The target name is the DefaultDir part before ':', its long
        /// name after '|'; "." means the parent's folder itself.
        /// </summary>
        public InstallPathMap Directories
        {
            get
            {
                InstallPathMap map = new InstallPathMap();
                Table directories = GetTable("Directory");
                foreach (object[] row in directories.Rows)
                {
                    string target = ((string)row[directories.Column("DefaultDir")]).Split(':')[0];
                    target = target.Split('|').Last();
                    map[(string)row[directories.Column("Directory")]] = new InstallPath { TargetName = target == "." ? "" : target };
                }
                return map;
            }
        }
    }

    public class PatchPackage : Database
    {
        public PatchPackage(string packagePath) : base(packagePath, DatabaseOpenMode.ReadOnly)
        {
        }

        /// <summary>
        /// The transforms are the streams of the patch package, less the summary information
        /// (names that begin with character 5).
        /// </summary>
        public string[] GetTransforms()
        {
            return Msitools.Run("streams", FilePath).Split('\n').Select(s => s.Trim()).Where(s => s != "" && s[0] != '\x05').ToArray();
        }
    }
}
