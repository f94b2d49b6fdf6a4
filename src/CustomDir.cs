/*
 * Describes one installable directory choice: its path name, current and default target folder,
 * title and accumulated cost. Cost calculation and directory-change notification are passed to
 * subscribers of its two events. SetTargetDir stores the new folder and then raises SetDir, and
 * GetCost asks the GetFeatureCost subscriber for the value. ReplaceUserFolders rewrites the target
 * between per-user and all-users locations.
 */
using System;

namespace SetupBootstrapper 
{
    public class CustomDir
    {
        private String pathname;
        private String targetDirectory;
        private String defaultTargetDirectory;
        private String title;
        private long cost;


        public String Pathname
        {
            get
            {
                return this.pathname;
            }
        }
        public String TargetDirectory
        {
            get
            {
                return this.targetDirectory;
            }
            set
            {
                this.targetDirectory = value;
            }
        }
        public String DefaultTargetDirectory
        {
            get
            {
                return this.defaultTargetDirectory;
            }
        }
        public String Title
        {
            get
            {
                return this.title;
            }
        }
        public long Cost
        {
            get
            {
                return this.cost;
            }
        }

        /// <summary>
        /// Subscription changes to both events are serialized by locking on the instance.
        /// </summary>
        private event featureCost featureCostHandler;
        public event featureCost GetFeatureCost
        {
            add
            {
                lock (this)
                {
                    featureCostHandler += value;
                }
            }
            remove
            {
                lock (this)
                {
                    featureCostHandler -= value;
                }
            }
        }

        private event setDir setDirHandler;
        public event setDir SetDir
        {
            add
            {
                lock (this)
                {
                    setDirHandler += value;
                }
            }
            remove
            {
                lock (this)
                {
                    setDirHandler -= value;
                }
            }
        }

        public CustomDir(String pathname, String targetDirectory, String defaultTargetDirectory, String title, long cost)
        {
            this.pathname = pathname;
            this.targetDirectory = targetDirectory;
            this.defaultTargetDirectory = defaultTargetDirectory;
            this.title = title;
            this.cost = cost;
        }

        /// <summary>
        /// Changes only the stored Cost; GetCost does not read this field.
        /// </summary>
        public void AddtoCost(long add)
        {
            this.cost = cost + add;
        }

        /// <summary>
        /// Invokes the subscribed handler, so at least one must be subscribed; with several, the
        /// last one's return value is the result.
        /// </summary>
        public long GetCost()
        {
            return featureCostHandler(this);
        }

        public void SetTargetDir(String dir)
        {
            // The field is set first so the handler sees the new folder.
            this.targetDirectory = dir;
            setDirHandler(this);
        }

        public void ReplaceUserFolders(bool alluser)
        {
            if (alluser)
            {
                // AppData lies under USERPROFILE, so it is swapped first:
                // <profile>\AppData\Roaming\X becomes <ProgramData>\X. Swapping the profile first
                // would give Public\AppData\Roaming\X, which the AppData match no longer fits.
                // Replace is case-sensitive, so a differently cased path is left unchanged.
                targetDirectory = targetDirectory.Replace(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
                // Without PUBLIC (older Windows) there is no public profile to move to.
                if (Environment.GetEnvironmentVariable("PUBLIC") != null)
                {
                    targetDirectory = targetDirectory.Replace(Environment.GetEnvironmentVariable("USERPROFILE"), Environment.GetEnvironmentVariable("PUBLIC"));
                }
            }
            else
            {
                // Reverse mapping: the all-users data folder goes back to per-user AppData, then
                // the public profile goes back to the user profile.
                targetDirectory = targetDirectory.Replace(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
                if (Environment.GetEnvironmentVariable("PUBLIC") != null)
                {
                    targetDirectory = targetDirectory.Replace(Environment.GetEnvironmentVariable("PUBLIC"), Environment.GetEnvironmentVariable("USERPROFILE"));

                }
            }
        }

    }

}
