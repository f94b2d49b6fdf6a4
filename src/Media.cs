using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace SetupBootstrapper
{
    //This class represents a media. It contains the filenames for the family in an ordered list
    public class Media : IComparable
    {
        int number;
        string volumeLabel;
        List<string> files;
        #region Properties
        public int Number { get { return number; } }
        public List<string> Files { get { return files; } }
        #endregion
        public event diskChange DiskChange;

        public Media(int number, string volume)
        {
            this.number = number;
            this.volumeLabel = volume;
            files = new List<string>();
        }

        /// <summary>
        /// Add a file to this media
        /// </summary>
        /// <param name="file"></param>
        public void AddFile(string file)
        {
            files.Add(file);
        }

        /// <summary>
        /// Checks for diskchange and wait until correct crom is in drive. Returns the file on the new drive.
        /// </summary>
        public string CheckDiskChange(string file, string packageName)
        {
            DriveInfo drive = new DriveInfo(file);
            if (drive.DriveType == DriveType.CDRom)
            {
                // Starting at 7 makes the first miss prompt right away; after that the user is
                // prompted again about every 7 one-second waits.
                int counter = 7;
                // A drive with no disc in it is not ready and has no label to read.
                string driveLabel = drive.IsReady ? drive.VolumeLabel : "";
                while (driveLabel != volumeLabel)
                {
                    DriveInfo searchedDrive = searchVolumeLabel(volumeLabel);
                    if (searchedDrive == null || driveLabel == null)
                    {
                        if (counter >= 7)
                        {
                            // The handler returns false to cancel; with no handler attached this
                            // throws.
                            if (DiskChange.Invoke(volumeLabel, packageName))
                                counter = 0;
                            else
                                return "";
                        }
                        Thread.Sleep(1000);
                        counter++;
                        // The next round searches the drives again.
                        driveLabel = "";
                    }
                    else
                    {
                        drive = searchedDrive;
                        driveLabel = searchedDrive.VolumeLabel;
                        // Moves the path's root onto the found drive, so D:\setup\a.msi on drive
                        // E: becomes E:\setup\a.msi.
                        file = file.Replace(Path.GetPathRoot(file), drive.Name);
                        if (File.Exists(file))
                        {
                            return file;
                        }
                        // The label matched but the file is missing, so null keeps the loop going
                        // and sends the next round down the waiting path.
                        driveLabel = null;
                    }
                }
            }
            return file;
        }

        private DriveInfo searchVolumeLabel(String label)
        {
            DriveInfo[] drives = DriveInfo.GetDrives();
            foreach (DriveInfo drive in drives)
            {
                // Drives that are not ready are skipped, since reading their label throws.
                if (drive.IsReady && drive.VolumeLabel == label)
                {
                    return drive;
                }
            }
            return null;
        }

        /// <summary>
        /// Anything that is not a Media compares as equal.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is Media)
            {
                Media media = (Media)obj;
                if (number < media.number) return -1;
                else if (number > media.number) return 1;
                else return 0;
            }
            else return 0;
        }
    }
}
