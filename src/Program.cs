/*
 * Entry point that parses the command line, lets only one setup instance run, and then starts a
 * silent installation, prints a console help text, or opens the setup window.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using System.Runtime.InteropServices;


namespace SetupBootstrapper
{
    static class Program
    {
        /// <summary>
        /// Passed to AttachConsole so that output goes to the console of the process that started
        /// setup.
        /// </summary>
        const int ATTACH_PARENT_PROCESS = -1;

        [DllImport("kernel32.dll")]
        static extern bool AttachConsole(int dwProcessId);

        /// <summary>
        /// Der Haupteinstiegspunkt für die Anwendung.
        /// </summary>
        [STAThread]

        static void Main(string[] args)
        {
            string productDir = Path.GetDirectoryName(Application.ExecutablePath);

            bool silent = false;
            bool help = false;
            bool allUsers = false;
            string forceX86 = "";
            bool uninstall = false;

            // Only the first argument selects the mode; the silent options are looked up among all
            // arguments, so Setup.exe silent allusers=1 x86 sets silent, allUsers, and forceX86 to
            // x86.
            if (args.Length > 0)
            {
                if (args[0] == "silent")
                {
                    silent = true;
                    if (args.Contains("x86"))
                    {
                        forceX86 = "x86";
                    }
                    if (args.Contains("uninstall"))
                    {
                        uninstall = true;
                    }

                    // Matching is exact, so only these spellings enable all-users installs.
                    if (args.Contains("allusers") || args.Contains("allusers=1") || args.Contains("Allusers=1") || args.Contains("AllUsers=1"))
                    {
                        allUsers = true;        
                    }
                    
                }
                else if (args[0] == "?")
                {
                    help = true;
                }
                else
                {
                    // Any other first argument replaces the executable's folder as the product
                    // directory handed to the window.
                    productDir = args[0];
                }
            }
            


            
            bool mutexIsFree=true;
            // The named mutex is requested already owned; mutexIsFree is false when another
            // instance holds it, and a second instance then exits without any output.
            using (Mutex mutex = new Mutex(true, "Setup.exe", out mutexIsFree))
            {

                if (mutexIsFree)
                {
                    if (silent)
                    {
                        AttachConsole(ATTACH_PARENT_PROCESS);
                        // The RunSilent instance is not kept after construction.
                        new RunSilent(productDir, forceX86, uninstall, allUsers);

                    }
                    else if (help)
                    {
                        AttachConsole(ATTACH_PARENT_PROCESS);
                        Console.WriteLine("\nCytador Setup");
                        Console.WriteLine("----------------");
                        Console.WriteLine("Setup.exe silent ( <x86> <uninstall> )");
                        Console.WriteLine("silent\t\t- install all platform specific packages in silent mode.");
                        Console.WriteLine("  x86\t\t- install/uninstall x86 packages on x64 platform");
                        Console.WriteLine("  uninstall\t- uninstall all platform specific packages.");
                        Console.WriteLine("  allusers\t- install for all users");

                    }
                    else
                    {
                        Application.EnableVisualStyles();
                        Application.SetCompatibleTextRenderingDefault(false);
                        Application.Run(new Setup_Form(productDir));
                    }
                    
                }


            }
    
        }
    }
}
