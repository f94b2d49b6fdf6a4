/*
 * Finds a Setup.xml under the base directory and reads it node by node into lists of packages,
 * groups, media, include and exclude paths and display documents. It then looks for a
 * copy-protection driver installer, a welcome image, an install image and billboard slides. The
 * constructor runs all of this in a set order: it creates the collections, parses the config if
 * one is found, and only then resolves the external files. That order matters because parsing
 * supplies the graphics path, the installer path and the default slide duration those lookups use.
 * Parsing tracks context in one string naming the current parent element, so how an attribute or
 * text node is handled depends on element order and nesting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Drawing;
using System.Text.RegularExpressions;


namespace SetupBootstrapper
{
    public class ConfigLoader
    {
        /// <summary>
        /// Finished groups in document order; a group is added only when its closing tag is read.
        /// </summary>
        private List<MSIGroup> groups = null;
        private List<String> includes = null;
        private List<String> excludes = null;

        private String mainMSI;
        private String setupTitle;
        private String sharedDir;

        /// <summary>
        /// These hold package file names as given in the file attribute; one file can appear in
        /// several lists, and the disabled list can also hold group names.
        /// </summary>
        private List<String> fullUiList = null;
        private List<String> upgradeList = null;
        private List<String> disabled = null;
        private List<String> hidden = null;

        private String elcInstaller;
        private String baseDir;
        private String configFile;

        /// <summary>
        /// Set from the guidedactivation element: the first by activated="true", the second by
        /// default="checked"; both stay false when the element is absent.
        /// </summary>
        private bool guidedactivation;
        private bool gaActivated;

        /// <summary>
        /// Stays null unless a platform element gives x86 or x64.
        /// </summary>
        private String defaultPlatform;

        private Bitmap welcomePng;
        private Bitmap installPng;
        /// <summary>
        /// Maps each slide image to its display duration; the loaded images themselves are the
        /// keys.
        /// </summary>
        private Dictionary<Bitmap, int> billboards;

        /// <summary>
        /// Maps a package file name or a group name to the value of its parent attribute.
        /// </summary>
        private Dictionary<String, String> parents;

        /// <summary>
        /// Both are set by path elements during parsing and read afterwards by the asset lookups;
        /// they stay null when the config doesn't give them.
        /// </summary>
        private String bitmapPath;
        private String elcPath;
        /// <summary>
        /// Default slide duration, used when a slide's file name carries no valid number; a
        /// billboard element's t attribute replaces it before the slides are loaded.
        /// </summary>
        private int billboardT = 7;

        /// <summary>
        /// Media entries, re-sorted after each addition; Disk attributes on groups and packages
        /// index into this list by position.
        /// </summary>
        private List<Media> media;



        /// <summary>
        /// Both start as placeholder documents built from "empty" and are replaced only by document
        /// elements with a matching type.
        /// </summary>
        private Document installDocument;
        private Document finishDocument;
        /// <summary>
        /// Set by any document element with default="checked", whatever its type.
        /// </summary>
        private bool finishDocumentChecked = false;

        public List<MSIGroup> Groups
        {
            get { return this.groups; }
        }

        public List<String> Includes
        {
            get { return this.includes; }
        }

        public List<String> Excludes
        {
            get { return this.excludes; }
        }

        public String MainMSI
        {
            get { return this.mainMSI; }
        }

        public String SetupTitle
        {
            get { return this.setupTitle; }
        }

        public String SharedDir
        {
            get { return this.sharedDir; }
        }

        public List<String> FullUiList
        {
            get { return this.fullUiList; }
        }

        public List<String> UpgradeList
        {
            get { return this.upgradeList; }
        }

        public List<String> Disabled
        {
            get { return this.disabled; }
        }

        public List<String> Hidden
        {
            get { return this.hidden; }
        }

        public String ElcInstaller
        {
            get { return this.elcInstaller; }
        }

        public bool Guidedactivation
        {
            get { return this.guidedactivation; }
        }

        public bool GaActivated
        {
            get { return this.gaActivated; }
        }

        public String DefaultPlatform
        {
            get { return this.defaultPlatform; }
        }

        private static string programFilesX86
        {
            get
            {
                // A 64-bit process, or a 32-bit process under WOW64 where PROCESSOR_ARCHITEW6432
                // is set, runs on a 64-bit OS and so uses the separate x86 Program Files folder;
                // otherwise the plain folder is that folder.
                if (8 == IntPtr.Size || (!String.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"))))
                {
                    return Environment.GetEnvironmentVariable("ProgramFiles(x86)");
                }

                return Environment.GetEnvironmentVariable("ProgramFiles");
            }
        }

        public Bitmap WelcomePng
        {
            get { return this.welcomePng; }
        }

        public Bitmap InstallPng
        {
            get { return this.installPng; }
        }

        public Dictionary<Bitmap, int> Billboards
        {
            get { return this.billboards; }
        }

        public Dictionary<String, String> Parents
        {
            get { return this.parents; }
        }

        public List<Media> Media
        {
            get { return this.media; }
        }

        public Document InstallDocument
        {
            get { return this.installDocument; }
        }

        public Document FinishDocument
        {
            get { return this.finishDocument; }
        }

        public bool FinishDocumentChecked
        {
            get { return this.finishDocumentChecked; }
        }

        /// <summary>
        /// All lists are created before parsing so that parseXml can append to them; without a
        /// config they stay empty.
        /// </summary>
        public ConfigLoader(String baseDir)
        {
            this.baseDir = baseDir;
            fullUiList = new List<String>();
            upgradeList = new List<String>();
            disabled = new List<String>();
            hidden = new List<String>();
            excludes = new List<String>();
            includes = new List<String>();
            groups = new List<MSIGroup>();
            mainMSI = "";
            media = new List<Media>();
            parents = new Dictionary<String, String>();

            installDocument = new Document("empty");
            finishDocument = new Document("empty");

            // Null when no candidate exists, in which case every parsed value keeps the defaults
            // set above.
            configFile = this.searchSetupxml();
            if (configFile != null)
            {
                this.parseXml(configFile);
            }

            // These lookups follow parsing because they read elcPath, bitmapPath and billboardT,
            // which parsing may set.
            elcInstaller = getElcInstaller();
            welcomePng = getExternalBitmaps("welcome.png");
            installPng = getExternalBitmaps("install.png");
            billboards = getBillboardBitmaps();
        }

        /// <summary>
        /// Returns the full path of the first existing candidate, trying the configured path before
        /// the fixed locations, or an empty string when none exists.
        /// </summary>
        private String getElcInstaller()
        {
            List<String> candidates = new List<String>();
            if (elcPath != null)
            {
                candidates.Add(elcPath);
            }
            candidates.Add("eLicenserControlSetup.exe");
            candidates.Add("Copy Protection Driver\\eLicenserControlSetup.exe");
            candidates.Add("Additional Content\\Copy Protection Driver\\eLicenserControlSetup.exe");
            foreach (String filename in candidates)
            {
                if (File.Exists(Path.Combine(baseDir, filename)))
                {
                    return Path.Combine(baseDir, filename);
                }
            }
            return "";

        }

        /// <summary>
        /// Tries the configured graphics folder, then the base directory, then two fixed
        /// subfolders. A file that exists but fails to load as a Bitmap is passed over and the next
        /// candidate is tried, and null is returned when nothing loads.
        /// </summary>
        private Bitmap getExternalBitmaps(String filename)
        {
            List<String> candidates = new List<String>();
            if (bitmapPath != null)
            {
                candidates.Add(Path.Combine(bitmapPath, filename));
            }
            candidates.Add(filename);
            candidates.Add("Installer Data\\" + filename);
            candidates.Add("Additional Content\\Installer Data\\" + filename);
            foreach (String name in candidates)
            {
                if (File.Exists(Path.Combine(baseDir, name)))
                {
                    try
                    {
                        Bitmap bitmap = new Bitmap(Path.Combine(baseDir, name));
                        return bitmap;
                    }
                    catch (Exception)
                    {

                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Unlike the other lookups, this one scans every existing candidate folder rather than
        /// stopping at the first, so slides from several folders are combined.
        /// </summary>
        private Dictionary<Bitmap, int> getBillboardBitmaps()
        {
            Dictionary<Bitmap, int> slides = new Dictionary<Bitmap, int>();
            List<String> candidates = new List<String>();
            if (bitmapPath != null)
            {
                candidates.Add(Path.Combine(bitmapPath, "bb"));
            }
            candidates.Add("bb");
            candidates.Add("Installer Data\\bb");
            candidates.Add("Additional Content\\Installer Data\\bb");
            foreach (String name in candidates)
            {
                if (Directory.Exists(Path.Combine(baseDir, name)))
                {
                    String[] files = Directory.GetFiles(Path.Combine(baseDir, name), "*.png");

                    if (files.Length > 0)
                    {
                        foreach (String file in files)
                        {
                            String filename = Path.GetFileNameWithoutExtension(file);
                            int t = billboardT;
                            // A name such as slide1bbt12 splits into slide1 and 12, giving 12,
                            // while slide1bbtx keeps the default. The name bbt5 splits into the
                            // single part 5 because empty entries are dropped, so it too keeps the
                            // default.
                            String[] parts = filename.Split(new String[] { "bbt" }, StringSplitOptions.RemoveEmptyEntries);
                            if (parts.Length > 1)
                            {
                                if (IsNumber(parts[1]))
                                {
                                    t = Convert.ToInt32(parts[1]);
                                }
                                else
                                {
                                    t = billboardT;
                                }
                            }
                            // An unreadable image is skipped without affecting the others.
                            try
                            {
                                Bitmap bitmap = new Bitmap(file);
                                slides.Add(bitmap, t);
                            }
                            catch (Exception)
                            {

                            }
                        }
                    }
                }
            }
            return slides;
        }

        /// <summary>
        /// Accepts an optional sign and digits, such as "7" or "-3": whole numbers, which the
        /// callers' Convert.ToInt32 reads.
        /// </summary>
        private bool IsNumber(String text)
        {
            Regex regex = new Regex(@"^[-+]?[0-9]+$");
            return regex.IsMatch(text);
        }

        /// <summary>
        /// Full path of the installed control-center program under the x86 Program Files folder, or
        /// an empty string when it is absent; the check runs on every read.
        /// </summary>
        public String Elc
        {
            get
            {
                if (File.Exists(Path.Combine(programFilesX86, "eLicenser\\eLCC\\eLCC.exe")))
                {
                    return Path.Combine(programFilesX86, "eLicenser\\eLCC\\eLCC.exe");
                }
                return "";
            }
        }

        /// <summary>
        /// Returns the first existing config in the listed order, or null when none exists.
        /// </summary>
        private String searchSetupxml()
        {
            List<String> candidates = new List<String>();
            candidates.Add("Setup.xml");
            candidates.Add("Installer Data\\Setup.xml");
            candidates.Add("Additional Content\\Installer Data\\Setup.xml");

            foreach (String filename in candidates)
            {
                if (File.Exists(Path.Combine(baseDir, filename)))
                {
                    return Path.Combine(baseDir, filename);
                }
            }
            return null;
        }

        /// <summary>
        /// Streams the file once, reacting to start tags, end tags and text according to the
        /// current parent marker.
        /// </summary>
        private void parseXml(String xmlFile)
        {
            XmlTextReader reader = new XmlTextReader(xmlFile);
            // A null resolver keeps the reader from fetching external DTDs or entities.
            reader.XmlResolver = null;

            // Context marker, set by product, group, guidedactivation, include and exclude, and
            // renamed to productTitle or groupTitle inside a title. No stack is kept, so only one
            // level of context is tracked.
            String parent = "";
            // The group being filled; packages read while it is non-null are added to it.
            MSIGroup currentGroup = null;

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            case "product":
                                parent = reader.Name;
                                // Attributes are read in document order, so a later product
                                // element overrides mainMSI.
                                while (reader.MoveToNextAttribute())
                                {
                                    if (reader.Name == "file")
                                    {
                                        mainMSI = reader.Value;
                                    }
                                }
                                break;
                            // The Text case below routes the title's text according to this
                            // renamed marker.
                            case "title":
                                if (parent == "product")
                                {
                                    parent = "productTitle";
                                }
                                else if (parent == "group")
                                {
                                    parent = "groupTitle";
                                }
                                break;

                            case "billboard":
                                while (reader.MoveToNextAttribute())
                                {
                                    if (reader.Name == "t" && IsNumber(reader.Value))
                                    {
                                        this.billboardT = Convert.ToInt32(reader.Value);
                                    }
                                }
                                break;
                            case "document":
                                // The file attribute must come before type, because type stores
                                // whichever document exists at that moment; with type first, the
                                // placeholder is stored.
                                Document document = new Document("empty");
                                while (reader.MoveToNextAttribute())
                                {
                                    if (reader.Name == "file")
                                    {
                                        document = new Document(Path.Combine(baseDir, reader.Value));
                                    }
                                    if (reader.Name == "type")
                                    {
                                        if (reader.Value == DocumentType.button.ToString())
                                        {
                                            installDocument = document;
                                        }
                                        else if (reader.Value == DocumentType.checkbox.ToString())
                                        {
                                            finishDocument = document;
                                        }
                                    }

                                    if (reader.Name == "default" && reader.Value == "checked")
                                    {
                                        finishDocumentChecked = true;
                                    }

                                }
                                break;

                            case "guidedactivation":
                                parent = reader.Name;
                                while (reader.MoveToNextAttribute())
                                {
                                    if (reader.Name == "activated" && reader.Value == "true")
                                    {
                                        this.guidedactivation = true;
                                    }
                                    if (reader.Name == "default" && reader.Value == "checked")
                                    {
                                        this.gaActivated = true;
                                    }
                                }
                                break;

                            case "group":
                                parent = reader.Name;
                                // name must be the first attribute read, since the disabled, Disk
                                // and parent branches use currentGroup and its Name as they stand
                                // when reached.
                                while (reader.MoveToNextAttribute())
                                {
                                    if (reader.Name == "name")
                                    {
                                        // Every group gets the platform argument x64.
                                        currentGroup = new MSIGroup(reader.Value, "x64");
                                    }
                                    if (reader.Name == "default" && reader.Value == "disabled")
                                    {
                                        disabled.Add(currentGroup.Name);
                                    }
                                    if (reader.Name == "Disk" && IsNumber(reader.Value))
                                    {
                                        // As for a package, a disc outside the Media list is
                                        // ignored.
                                        int diskNumber = Convert.ToInt32(reader.Value) - 1;
                                        // Disk="2" gives index 1, the second Media entry after
                                        // sorting, which need not be the entry with disk id 2.
                                        // Media elements must come before the group for the lookup
                                        // to find anything.
                                        if (diskNumber >= 0 && this.Media.Count > diskNumber)
                                        {
                                            currentGroup.Media = this.Media[diskNumber];
                                        }
                                    }
                                    if (reader.Name == "parent")
                                    {
                                        // Dictionary.Add throws if the same name already has a
                                        // parent entry.
                                        parents.Add(currentGroup.Name, reader.Value);
                                    }
                                }
                                break;

                            // As with groups, file must be read before default, parent and Disk,
                            // since those record the file value current at that point.
                            case "msiPackage":
                                {
                                    String file = "";
                                    bool fullUi = false;
                                    while (reader.MoveToNextAttribute())
                                    {
                                        if (reader.Name == "file")
                                        {
                                            file = reader.Value;
                                        }
                                        if (reader.Name == "ui" && reader.Value == "full")
                                        {
                                            fullUi = true;
                                        }
                                        if (reader.Name == "default")
                                        {
                                            if (reader.Value == "disabled")
                                            {
                                                disabled.Add(file);
                                            }
                                            if (reader.Value == "hidden")
                                            {
                                                hidden.Add(file);
                                            }
                                            if (reader.Value == "upgrade")
                                            {
                                                upgradeList.Add(file);
                                            }
                                        }
                                        if (reader.Name == "parent")
                                        {
                                            parents.Add(file, reader.Value);
                                        }
                                        if (reader.Name == "Disk" && IsNumber(reader.Value))
                                        {
                                            int diskNumber = Convert.ToInt32(reader.Value) - 1;
                                            if (diskNumber >= 0 && this.Media.Count > diskNumber)
                                            {
                                                this.Media[diskNumber].AddFile(file);
                                            }
                                        }

                                    }
                                    // A package outside any group is still recorded in the lists
                                    // above but belongs to no group.
                                    if (currentGroup != null)
                                    {
                                        currentGroup.AddFile(file);
                                    }

                                    if (fullUi == true)
                                    {
                                        fullUiList.Add(file);
                                    }
                                    break;
                                }
                            case "sharedDir":
                                while (reader.MoveToNextAttribute())
                                {
                                    if (reader.Name == "dir")
                                    {
                                        // A sharedDir read while the marker is group, including
                                        // after the group's title has closed, applies to that
                                        // group; otherwise it sets the setup-wide directory.
                                        if (parent == "group")
                                        {
                                            if (currentGroup != null)
                                            {
                                                currentGroup.SharedDir = reader.Value;
                                            }
                                        }
                                        else
                                        {
                                            this.sharedDir = reader.Value;
                                        }
                                    }
                                }
                                break;
                            case "platform":
                                while (reader.MoveToNextAttribute())
                                {
                                    if (reader.Name == "default")
                                    {
                                        // Any other value leaves the earlier default in place.
                                        if (reader.Value == "x86")
                                        {
                                            defaultPlatform = reader.Value;
                                        }
                                        else if (reader.Value == "x64")
                                        {
                                            defaultPlatform = reader.Value;
                                        }
                                    }
                                }
                                break;
                            case "include":
                                parent = reader.Name;
                                break;
                            case "exclude":
                                parent = reader.Name;
                                break;
                            case "Media":
                                // Disk must come before Volume in the element; a Volume read while
                                // diskId is still 0 (missing, zero or non-numeric Disk) is
                                // dropped.
                                int diskId = 0;
                                while (reader.MoveToNextAttribute())
                                {
                                    switch (reader.Name)
                                    {
                                        case "Disk":
                                            if (IsNumber(reader.Value))
                                            {
                                                diskId = Convert.ToInt32(reader.Value);
                                            }
                                            break;
                                        case "Volume":
                                            if (diskId > 0)
                                            {
                                                this.Media.Add(new Media(diskId, reader.Value));
                                                // Sorting by Media's own ordering after each
                                                // addition lets later positional Disk lookups ignore
                                                // the order in which Media elements were written.
                                                this.Media.Sort();
                                            }
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                break;
                            case "path":
                                while (reader.MoveToNextAttribute())
                                {
                                    switch (reader.Name)
                                    {
                                        // msi and msp paths are handled alike; outside an include
                                        // or exclude context they are ignored.
                                        case "msi":
                                            if (parent == "include")
                                            {
                                                includes.Add(convertPath(reader.Value));
                                            }
                                            else if (parent == "exclude")
                                            {
                                                excludes.Add(convertPath(reader.Value));
                                            }
                                            break;
                                        case "msp":
                                            if (parent == "include")
                                            {
                                                includes.Add(convertPath(reader.Value));
                                            }
                                            else if (parent == "exclude")
                                            {
                                                excludes.Add(convertPath(reader.Value));
                                            }
                                            break;
                                        // graphics and elc apply wherever the path element
                                        // appears, whatever the marker.
                                        case "graphics":
                                            bitmapPath = convertPath(reader.Value);
                                            break;
                                        case "elc":
                                            elcPath = convertPath(reader.Value);
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                break;
                            default:
                                break;
                        }
                        break;
                    case XmlNodeType.EndElement:
                        // End tags are matched by the current context, not by their own name.
                        switch (parent)
                        {
                            // While the marker is group, the next end tag closes the group. Empty
                            // elements such as <msiPackage/> produce no EndElement, so packages
                            // must be self-closing to stay inside their group.
                            case "group":
                                if (currentGroup != null)
                                {
                                    groups.Add(currentGroup);
                                    currentGroup = null;
                                    parent = "";
                                }
                                break;
                            // The end tag here is the title's, so context returns to the group.
                            case "groupTitle":
                                parent = "group";
                                break;
                            default:
                                break;
                        }
                        break;
                    case XmlNodeType.Text:
                        switch (parent)
                        {
                            case "productTitle":
                                // The marker stays productTitle after this text, so any later Text
                                // node read before another context-setting element replaces the
                                // title.
                                setupTitle = "Cytador " + reader.Value;
                                break;
                            case "groupTitle":
                                if (currentGroup != null)
                                {
                                    currentGroup.Title = reader.Value;
                                }
                                break;
                            default:
                                break;
                        }
                        break;
                }
            }
            reader.Close();
        }

        /// <summary>
        /// Turns "/Extras/bb" into "Extras\bb". Dropping leading slashes keeps
        /// Path.Combine(baseDir, …) from treating the result as rooted, and the remaining slashes
        /// become backslashes.
        /// </summary>
        private String convertPath(String path)
        {
            path = path.TrimStart(new char[] { '/' });
            return path.Replace('/', '\\');
        }



    }
}
