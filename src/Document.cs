/*
 * Wraps one document path for the setup UI. It checks that the path is an existing PDF and whether
 * the machine has a program registered to open PDFs. It picks a localized label from a resource
 * manager by the file name, and hands the file to the shell to open.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Resources;
using Microsoft.Win32;

namespace SetupBootstrapper
{
    public class Document 
    {
        string docFile;

        public string DocFile
        {
            get { return docFile; }
        }
        public Document(string docFile)
        {
            this.docFile = docFile;
            
        }

        public bool PdfReaderInstalled
        {
            get
            {
                string filePath = "";
                string fileType = string.Format(@"HKEY_CLASSES_ROOT\{0}", ".pdf");
                // Reads the default value of HKEY_CLASSES_ROOT\.pdf, which names the file class; a
                // missing key or value leaves filePath empty, so File.Exists below returns false.
                string classType = Registry.GetValue(fileType, string.Empty, string.Empty) as string;
                if (!string.IsNullOrEmpty(classType))
                {
                    string classShellOpenCommand = string.Format(@"HKEY_CLASSES_ROOT\{0}\shell\open\command", classType);
                    filePath = Registry.GetValue(classShellOpenCommand, string.Empty, string.Empty) as string;
                    if (!string.IsNullOrEmpty(filePath))
                    {
                        // Turns the open command into a bare path by dropping the %1 placeholder
                        // and the quotes; the result only counts when File.Exists accepts it.
                        filePath = filePath.Replace('\\', '/');
                        filePath = filePath.Replace("%1", "");
                        filePath = filePath.Replace("\"", "");
                    }
                }
                if (File.Exists(filePath)) return true; else return false;
            }
        }


        public bool Valid
        {
            // The extension test is case-sensitive, so a file ending in .PDF is not valid.
            get { if ((Path.GetExtension(docFile) == ".pdf") && (File.Exists(docFile))) { return true;} else {return false;} }
        }

        public string Description(System.Resources.ResourceManager rm, DocumentType type)
        {
            
            string typeTag = "bt";
            string docType = "ReadMe";
            string fileName = Path.GetFileNameWithoutExtension(docFile).ToLower();

            if (type == DocumentType.checkbox)
            {
                typeTag = "cb";
            }

            // Checks run in this order, so a name containing both history and manual maps to
            // VersionHistory; for example, a checkbox with Manual.pdf asks for the key
            // cb_open_Manual.
            if (fileName.Contains("history"))
            {
                docType = "VersionHistory";
            }
            else if (fileName.Contains("manual"))
            {
                docType = "Manual";
            }
            else if (fileName.Contains("features"))
            {
                docType = "NewFeatures";
            }

            return rm.GetString(typeTag +"_open_"+ docType);
        }

        public void Open()
        {
            Process p = new Process();
            p.StartInfo.WorkingDirectory = Path.GetDirectoryName(docFile);
            p.StartInfo.FileName = docFile;
            // Start uses the file's shell association; any failure to start is swallowed and the
            // caller gets no signal.
            try
            {
                p.Start();
            }
            catch (Exception)
            {
            }
        }
    }
}
