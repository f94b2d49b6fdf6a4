/*
 * Keeps a setup log in a folder under the temp directory named after the setup title. Create must
 * run first: it builds the DirectoryInfo used by Exist, Write and Delete, clears any earlier
 * folder, and writes a header file with system and environment details. Write then appends lines
 * to that file, PackTo zips the whole folder, and Dispose deletes it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace SetupBootstrapper
{
    public class Log : IDisposable
    {
        /// <summary>
        /// Set only by Create; until then Exist, Write and Delete have no directory to work on.
        /// </summary>
        System.IO.DirectoryInfo di;
        string setupLog;

        public string Directory
        {
            // For the title Foo this is the temp path plus "Foo Setup Log"; the value is
            // recomputed on each read, so changing SetupTitle moves it.
            get { return System.IO.Path.Combine(System.IO.Path.GetTempPath(), SetupTitle + " Setup Log"); }
        }

        public string SetupTitle
        {
            get; set;
        }

        public Log (string title)
        {
            SetupTitle = title;
  
        }

        public bool Exist
        {
            get {
                // Refresh is needed because DirectoryInfo caches Exists from its first read, and
                // the folder is created and deleted after that.
                di.Refresh();
                if (di.Exists) return true; else return false;
            }
        }

        public bool Create()
        {
            try
            {
                di = new System.IO.DirectoryInfo(Directory);
                if (Exist)
                {
                    // A folder from an earlier run is removed recursively so the new log starts
                    // empty; if that fails, Create returns false without creating anything.
                    if (!Delete()) return false; 
                }
                di.Create();
                createSetupLog();
                return true;
            }
            catch
            {
                // Any exception while creating the folder or writing the header turns into false.
                return false;
            }
           
        }

        public bool Delete()
        {
            try
            {
                di.Delete(true);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool PackTo(string zipFile)
        {
            Microsoft.Deployment.Compression.Zip.ZipInfo zip = new Microsoft.Deployment.Compression.Zip.ZipInfo(zipFile);
            // Pack compresses the files under Directory into the archive; success is judged only
            // by whether the zip file exists afterwards, so an archive left from before also
            // counts.
            zip.Pack(Directory);
            if (System.IO.File.Exists(zipFile)) return true;
            return false;
        }

        public void Write(string text)
        {
            // Text is dropped silently when the log folder does not exist.
            if (Exist)
            {
                using (System.IO.StreamWriter sw = new System.IO.StreamWriter(setupLog, true))
		        {
			        sw.WriteLine(text);
		        }
            }
        }


        void createSetupLog()
        {
            setupLog = System.IO.Path.Combine(Directory, "setupLog.txt");

            if (Exist)
            {
                // Opened without append, so the header replaces any earlier setupLog.txt, and all
                // later Write calls add below the Setup Information heading written last.
                using (System.IO.StreamWriter sw = new System.IO.StreamWriter(setupLog))
		        {
			        sw.WriteLine(SetupTitle + " SetupLog");
			        sw.WriteLine("=============================\r\n");
			        sw.WriteLine("System Information:");
                    sw.WriteLine("-------------------");
                    sw.WriteLine("UserName: " + SystemInformation.UserName);
                    sw.WriteLine("WorkingDir: " + Environment.CurrentDirectory);
                    sw.WriteLine("ApplicationdataFolder: " + Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
                    sw.WriteLine("Common ApplicationdataFolder: " + Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
                    sw.WriteLine("CommonProgramFiles: " + Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles));
                    sw.WriteLine("Desktop: " + Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
                    sw.WriteLine("DesktopDirectory: " + Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
                    sw.WriteLine("ProgramFiles: " + Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles));
                    sw.WriteLine("StartMenu: " + Environment.GetFolderPath(Environment.SpecialFolder.StartMenu));
                    sw.WriteLine("System: " + Environment.GetFolderPath(Environment.SpecialFolder.System));
                    sw.Write("Logical Drives: ");
                    foreach (string logicalDrive in Environment.GetLogicalDrives())
                    {
                        sw.Write(logicalDrive + " ");
                    }
                    sw.WriteLine("\r\nMachineName: " + Environment.MachineName);                
                    sw.WriteLine("OSVersion: " + Environment.OSVersion);
                    sw.WriteLine("ProcessorCount: " + Environment.ProcessorCount);
                    sw.WriteLine("Mapped Physical Memory: " + Environment.WorkingSet);            
                    sw.WriteLine("Displays: " + SystemInformation.MonitorCount);
                    sw.WriteLine("Main Display Resolution: " + SystemInformation.PrimaryMonitorSize);

                    sw.WriteLine("\r\nEnvironment:");
				    sw.WriteLine("-------------------");
				    System.Collections.IDictionary environmentVariables = System.Environment.GetEnvironmentVariables();
				    foreach (System.Collections.DictionaryEntry de in environmentVariables)
				    {
					    sw.WriteLine("{0} : {1}", de.Key, de.Value);
				    }

				    sw.WriteLine("\r\nDrive Information:");
				    sw.WriteLine("-------");
                    System.IO.DriveInfo[] allDrives = System.IO.DriveInfo.GetDrives();
                    foreach (System.IO.DriveInfo d in allDrives)
                    {
                        // Drives that are not ready, such as empty removable ones, are skipped
                        // because reading their size or label would throw.
                        if (d.IsReady)
                        {
                            sw.Write("Drive: " + d.Name + " " + d.DriveType);
                            sw.Write("\t" + d.VolumeLabel + "\t" + d.DriveFormat);            
                            // Sizes are bytes divided twice by 1024 with integer division; for
                            // example, 5368709120 bytes prints as 5120Mb.
                            sw.WriteLine("\tSize: " + d.TotalSize / 1024 / 1024 + "Mb\tFreeSpace: " + d.AvailableFreeSpace / 1024 / 1024 + "Mb");              
                        }
                    }
                    sw.WriteLine("\r\n=====================================================================================================");
				    sw.WriteLine("\r\n\r\nSetup Information:");
				    sw.WriteLine("-----------------------------------------------------------");
		        }
            }
 
        }

        #region IDisposable Members

        public void Dispose()
        {
            // Disposing removes the whole log folder, so PackTo must run before it if the log is
            // to be kept.
            Delete();
        }

        #endregion
    }
}
