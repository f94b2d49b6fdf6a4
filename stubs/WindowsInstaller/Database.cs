// Stand-in for the Windows Installer .NET wrapper (namespaces Microsoft.Deployment.WindowsInstaller,
// .Package, Microsoft.Deployment.Compression, .Zip) and the Windows Installer service behind it,
// which do not exist on this machine. It holds only the types and members that src/ calls.
// Package files are read with Debian's msitools (msiinfo); enums and error numbers keep Windows
// Installer's documented values (msi.h).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;

namespace Microsoft.Deployment.WindowsInstaller
{
    public enum DatabaseOpenMode
    {
        ReadOnly = 0,
        Transact = 1
    }

    public class InstallerException : Exception
    {
        private int errorCode;

        public InstallerException(int errorCode, string message) : base(message)
        {
            this.errorCode = errorCode;
        }

        public int ErrorCode
        {
            get { return errorCode; }
        }
    }

    public class Record
    {
        internal object[] Fields;

        public Record(params object[] fields)
        {
            Fields = fields;
        }
    }

    public class SummaryInfo
    {
        public string Template { get; internal set; }
    }

    /// <summary>
    /// One exported table: column names, which columns hold integers, and the rows (an integer
    /// column gives an int or null, a string column a string, "" when null).
    /// </summary>
    internal class Table
    {
        internal string[] Columns;
        internal List<object[]> Rows = new List<object[]>();

        internal int Column(string name)
        {
            int index = Array.IndexOf(Columns, name);
            if (index < 0)
                throw new InstallerException(1615, "Unknown column " + name);
            return index;
        }

        /// <summary>
        /// Parses msitools' table text: a line of column names, one of column types (i2, S72, ...),
        /// one with the table name and keys, then a line per row. Tabs, carriage returns and line
        /// feeds inside values are written as the control characters 0x10, 0x11 and 0x19.
        /// </summary>
        internal static Table Parse(string text)
        {
            string[] lines = text.Replace("\r", "").Split('\n');
            Table table = new Table();
            table.Columns = lines[0].Split('\t');
            string[] types = lines[1].Split('\t');
            for (int i = 3; i < lines.Length; i++)
            {
                if (lines[i] == "")
                    continue;
                string[] values = lines[i].Split('\t');
                object[] row = new object[table.Columns.Length];
                for (int c = 0; c < row.Length; c++)
                {
                    string value = c < values.Length ? values[c].Replace('\x10', '\t').Replace('\x11', '\r').Replace('\x19', '\n') : "";
                    if (char.ToLower(types[c][0]) == 'i')
                        row[c] = value == "" ? null : (object)int.Parse(value);
                    else
                        row[c] = value;
                }
                table.Rows.Add(row);
            }
            return table;
        }
    }

    /// <summary>
    /// A package database. Queries of the forms SELECT col FROM table [WHERE col = ?] are answered
    /// from the tables that msiinfo exports; anything else, or a missing table or column, throws
    /// InstallerException as Windows Installer does.
    /// </summary>
    public class Database : IDisposable
    {
        private static readonly Regex query = new Regex(@"^\s*SELECT\s+`?(\w+)`?\s+FROM\s+`?(\w+)`?\s*(?:WHERE\s+`?(\w+)`?\s*=\s*\?)?\s*$", RegexOptions.IgnoreCase);

        private string file;
        private List<string> tables;
        private Dictionary<string, Table> exported = new Dictionary<string, Table>();

        public Database(string filePath, DatabaseOpenMode mode)
        {
            file = filePath;
            tables = Msitools.Run("tables", file).Split('\n').Select(t => t.Trim()).Where(t => t != "").ToList();
        }

        internal string FilePath
        {
            get { return file; }
        }

        public IList<string> Tables
        {
            get { return tables; }
        }

        public SummaryInfo SummaryInfo
        {
            get
            {
                SummaryInfo info = new SummaryInfo();
                info.Template = "";
                foreach (string line in Msitools.Run("suminfo", file).Split('\n'))
                {
                    if (line.StartsWith("Template: "))
                        info.Template = line.Substring("Template: ".Length).TrimEnd('\r');
                }
                return info;
            }
        }

        internal Table GetTable(string name)
        {
            if (!tables.Contains(name))
                throw new InstallerException(1615, "Unknown table " + name);
            if (!exported.ContainsKey(name))
                exported[name] = Table.Parse(Msitools.Run("export", file, name));
            return exported[name];
        }

        public IList ExecuteQuery(string sql, Record record = null)
        {
            Match m = query.Match(sql);
            if (!m.Success)
                throw new InstallerException(1615, "Bad query syntax: " + sql);
            Table table = GetTable(m.Groups[2].Value);
            int column = table.Column(m.Groups[1].Value);
            int where = m.Groups[3].Success ? table.Column(m.Groups[3].Value) : -1;
            List<object> result = new List<object>();
            foreach (object[] row in table.Rows)
            {
                if (where < 0 || Convert.ToString(row[where]) == Convert.ToString(record.Fields[0]))
                    result.Add(row[column]);
            }
            return result;
        }

        public IList<string> ExecuteStringQuery(string sql, Record record = null)
        {
            return ExecuteQuery(sql, record).Cast<object>().Select(v => Convert.ToString(v)).ToList();
        }

        public object ExecuteScalar(string sql, Record record = null)
        {
            IList result = ExecuteQuery(sql, record);
            return result.Count > 0 ? result[0] : null;
        }

        public void Close()
        {
        }

        public void Dispose()
        {
            Close();
        }
    }

    internal static class Msitools
    {
        /// <summary>
        /// Runs msiinfo with the given arguments and returns what it printed; a failure (no such
        /// file, not a package, no such table or stream) becomes InstallerException 1620.
        /// </summary>
        internal static string Run(params string[] args)
        {
            ProcessStartInfo start = new ProcessStartInfo("msiinfo", string.Join(" ", args.Select(a => "\"" + a.Replace("\"", "\\\"") + "\"")));
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            using (Process process = Process.Start(start))
            {
                process.ErrorDataReceived += (sender, e) => { };
                process.BeginErrorReadLine();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new InstallerException(1620, "This installation package could not be opened: " + args[1]);
                return output;
            }
        }
    }
}
