// Stand-in for the Windows Installer wrapper's compression classes (see Database.cs); the work is
// handed on to System.IO.Compression.
using System.IO;
using System.IO.Compression;

namespace Microsoft.Deployment.Compression
{
    public abstract class ArchiveInfo
    {
        private string path;

        protected ArchiveInfo(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// Packs every file under the folder into the archive, replacing an older archive.
        /// </summary>
        public void Pack(string sourceDirectory)
        {
            File.Delete(path);
            ZipFile.CreateFromDirectory(sourceDirectory, path);
        }
    }
}

namespace Microsoft.Deployment.Compression.Zip
{
    public class ZipInfo : Microsoft.Deployment.Compression.ArchiveInfo
    {
        public ZipInfo(string path) : base(path)
        {
        }
    }
}
