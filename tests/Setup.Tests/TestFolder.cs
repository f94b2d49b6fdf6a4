using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Win32;

namespace SetupBootstrapper.Tests
{
    /// <summary>
    /// An installation folder made for one test, with packages of the sample folder that the
    /// build made beside Setup.exe (stubs/product), and a clean record of installed products.
    /// </summary>
    public class TestFolder : IDisposable
    {
        static readonly string repository = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(new Uri(typeof(TestFolder).Assembly.CodeBase).LocalPath), "../../../../.."));
        static readonly string sampleBuild = Path.Combine(repository, "src/bin/Debug/net48");
        static readonly string sampleSources = Path.Combine(repository, "stubs/product");
        public static readonly string Stubs = Path.Combine(repository, "stubs");

        // Mono reads it once a process, so the machine's hive is one for all tests; each test
        // starts and ends with no installed products.
        static readonly string registry = Path.Combine(Path.GetTempPath(), "setup-test-registry-" + Process.GetCurrentProcess().Id);

        public readonly string Dir;
        public readonly string Home;
        public readonly string ProgramFilesX86;
        /// <summary>
        /// Where the stand-ins of stubs/ record how they were started.
        /// </summary>
        public readonly string StubLog;

        public TestFolder(bool win64 = true)
        {
            string root = Path.Combine(Path.GetTempPath(), "setup-test-" + Guid.NewGuid().ToString("N"));
            Dir = Path.Combine(root, "disk");
            Home = Path.Combine(root, "home");
            ProgramFilesX86 = Path.Combine(root, win64 ? "pf86" : "none");
            Directory.CreateDirectory(Dir);
            Directory.CreateDirectory(Home);
            if (win64)
                Directory.CreateDirectory(ProgramFilesX86);
            Environment.SetEnvironmentVariable("ProgramFiles(x86)", ProgramFilesX86);
            Environment.SetEnvironmentVariable("USERPROFILE", Home);
            Environment.SetEnvironmentVariable("PUBLIC", Path.Combine(root, "public"));
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registry);
            StubLog = Path.Combine(root, "stubs.log");
            Environment.SetEnvironmentVariable("STUB_LOG", StubLog);
            ClearProducts();
            // Windows Installer's settings last as long as the process: none of an earlier test's.
            Installer.SetExternalUI(null, InstallLogModes.None);
            Installer.EnableLog(InstallLogModes.None, null);
        }

        /// <summary>
        /// Copies packages of the sample folder (Studio.msi, Tools.msi, Studio.msp, ...) in, to the
        /// folder or to the sub-folder that a name gives.
        /// </summary>
        public TestFolder With(params string[] files)
        {
            foreach (string file in files)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(Dir, file)));
                System.IO.File.Copy(Path.Combine(sampleBuild, Path.GetFileName(file)), Path.Combine(Dir, file), true);
            }
            return this;
        }

        public TestFolder Xml(string body)
        {
            System.IO.File.WriteAllText(Path.Combine(Dir, "Setup.xml"), "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<setup>" + body + "</setup>");
            return this;
        }

        public void Install(string file)
        {
            Installer.InstallProduct(Path.Combine(Dir, file), "");
        }

        public TestFolder File(string name, string content)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(Dir, name)));
            System.IO.File.WriteAllText(Path.Combine(Dir, name), content);
            return this;
        }

        /// <summary>
        /// Gives a package the sample's ControlEvent row, so that its folder is offered.
        /// </summary>
        public TestFolder OfferFolder(string file)
        {
            run("msibuild", "\"" + Path.Combine(Dir, file) + "\" -i ControlEvent.idt", sampleSources, null);
            return this;
        }

        /// <summary>
        /// Changes a package's tables with SQL queries, as msibuild runs them.
        /// </summary>
        public TestFolder Query(string file, params string[] queries)
        {
            run("msibuild", "\"" + Path.Combine(Dir, file) + "\"" + string.Concat(queries.Select(q => " -q \"" + q + "\"")), Dir, null);
            return this;
        }

        /// <summary>
        /// Gives a package of the sample (one component, "Files") that many files of that size.
        /// </summary>
        public TestFolder Files(string file, int count, int size)
        {
            string table = Path.Combine(Path.GetDirectoryName(Dir), "File.idt");
            System.IO.File.WriteAllText(table, "File\tComponent_\tFileName\tFileSize\tVersion\tLanguage\tAttributes\tSequence\n"
                + "s72\ts72\tl255\ti4\tS72\tS20\tI2\ti4\nFile\tFile\n"
                + string.Concat(Enumerable.Range(1, count).Select(i => "F" + i + "\tFiles\tf" + i + ".txt\t" + size + "\t\t\t512\t" + i + "\n")));
            run("msibuild", "\"" + Path.Combine(Dir, file) + "\" -i \"" + table + "\"", Dir, null);
            return this;
        }

        /// <summary>
        /// Builds a package of the sample's package.wxs with wixl, under another name or version.
        /// </summary>
        public TestFolder Package(string file, string name, string code, string version)
        {
            run("wixl", "-o \"" + Path.Combine(Dir, file) + "\" -D Name=\"" + name + "\" -D Code=" + code + " -D Version=" + version
                + " -D Folder=Extra -D ProgramFiles=ProgramFilesFolder \"" + Path.Combine(sampleSources, "package.wxs") + "\"", sampleSources, null);
            return this;
        }

        /// <summary>
        /// Runs Setup.exe from this folder, as a user runs it from the installation disk.
        /// </summary>
        public string Run(params string[] args)
        {
            foreach (string file in Directory.GetFiles(sampleBuild).Where(f => f.EndsWith(".dll") || f.EndsWith(".so") || Path.GetFileName(f).StartsWith("Setup.exe")))
                System.IO.File.Copy(file, Path.Combine(Dir, Path.GetFileName(file)), true);
            Dictionary<string, string> env = new Dictionary<string, string> { { "HOME", Home }, { "MONO_IOMAP", "all" } };
            return run("mono", "\"" + Path.Combine(Dir, "Setup.exe") + "\" " + string.Join(" ", args), Dir, env);
        }

        /// <summary>
        /// What the stand-ins recorded, once one of them has (they run on their own).
        /// </summary>
        public string Recorded()
        {
            for (int i = 0; i < 50 && !System.IO.File.Exists(StubLog); i++)
                System.Threading.Thread.Sleep(100);
            System.Threading.Thread.Sleep(100);
            return System.IO.File.ReadAllText(StubLog);
        }

        /// <summary>
        /// The number of pages of a PDF file, as pdfinfo reads it.
        /// </summary>
        public static int Pages(string pdf)
        {
            string info = run("pdfinfo", "\"" + pdf + "\"", Path.GetTempPath(), null);
            return int.Parse(info.Split('\n').Single(l => l.StartsWith("Pages:")).Substring(6).Trim());
        }

        static string run(string program, string arguments, string workingDir, Dictionary<string, string> env)
        {
            ProcessStartInfo start = new ProcessStartInfo(program, arguments);
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            start.WorkingDirectory = workingDir;
            if (env != null)
                foreach (var pair in env)
                    start.EnvironmentVariables[pair.Key] = pair.Value;
            using (Process process = Process.Start(start))
            {
                process.ErrorDataReceived += (s, e) => { };
                process.BeginErrorReadLine();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new Exception(program + " " + arguments + " failed: " + output);
                return output;
            }
        }

        /// <summary>
        /// The product codes recorded as installed: in the machine's hive and, unless only that
        /// is asked for, this process's user hive and the user hive of Setup.exe's runs (HOME).
        /// </summary>
        public List<string> Installed(bool machineOnly = false)
        {
            List<string> codes = new List<string>();
            string runs = Path.Combine(Home, ".mono/registry");
            if (Directory.Exists(runs) && !machineOnly)
            {
                foreach (string values in Directory.GetFiles(runs, "values.xml", SearchOption.AllDirectories))
                    codes.AddRange(XDocument.Load(values).Descendants("value").Where(v => (string)v.Attribute("name") == "ProductCode").Select(v => v.Value));
            }
            foreach (RegistryKey hive in machineOnly ? new[] { Registry.LocalMachine } : new[] { Registry.CurrentUser, Registry.LocalMachine })
            {
                using (RegistryKey products = hive.OpenSubKey(productsKey))
                {
                    if (products != null)
                        foreach (string name in products.GetSubKeyNames())
                            using (RegistryKey product = products.OpenSubKey(name))
                                if (product.GetValue("ProductCode") != null)
                                    codes.Add((string)product.GetValue("ProductCode"));
                }
            }
            return codes;
        }

        const string productsKey = "Software\\Microsoft\\Installer\\Products";

        static void ClearProducts()
        {
            foreach (RegistryKey hive in new[] { Registry.CurrentUser, Registry.LocalMachine })
            {
                if (hive.OpenSubKey(productsKey) != null)
                    hive.DeleteSubKeyTree(productsKey);
            }
        }

        public void Dispose()
        {
            ClearProducts();
            Directory.Delete(Path.GetDirectoryName(Dir), true);
        }
    }
}
