/*
 * Keeps a local Jet (Access) image database in view and answers queries against its Images table.
 * The constructor first makes sure the external sync process is running, then watches the database
 * folder for .mdb files and turns file writes and creations into the DatabaseChanged and
 * DatabaseRepopulated events. Each static query method opens its own connection through DBConnect,
 * runs one query, and releases the connection through DBDisconnect. When no connection can be
 * opened, the methods return an empty array, zero or false instead of throwing. Tags live in one
 * semicolon-separated text column, so tag lookups are built as LIKE patterns by the helpers at the
 * end.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Windows;
using System.Security.AccessControl;
using System.Globalization;
using System.Diagnostics;
using System.Collections;
using System.Linq;
using IXVEVO.Helpers;

namespace PhotoCanvas.Workers
{
    public class DatabaseUpdateWorker
    {
        // Filename of database
        private const string FILENAME = "CanvasData.mdb";
        /// <summary>
        /// The per-user folder that holds the database; DBConnect opens the file here, DBWatcher
        /// watches it, and the constructor creates it when the watcher cannot be built on it.
        /// </summary>
        private static string DIRECTORY = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\MellaDor\TouchSmart\Canvas";
        /// <summary>
        /// Process name without extension; StartUpdateProcess counts running processes under this
        /// name and launches this name plus ".exe".
        /// </summary>
        private const string UPDATE_EXE = "CanvasDatabaseSync";

        /// <summary>
        /// The connection string ends with "Data Source=", so DBConnect only has to append the full
        /// path of the database file.
        /// </summary>
        private const string OLEDB_STR = "Provider=Microsoft.Jet.OLEDB.4.0;Jet OLEDB:Database Password=DATABASE_PASSWORD;" +
            "Data Source=";

        // Value is in milliseconds == 10 seconds
        private const int WAIT_TIME = 10 * 1000;

        // The start key for creating program automatic startup registry entry
        private const string START_KEY = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";

        /// <summary>
        /// Watches only the top level of DIRECTORY for .mdb files; its Changed and Created events
        /// are forwarded to the two public events below.
        /// </summary>
        private System.IO.FileSystemWatcher DBWatcher;

        /// <summary>
        /// Raised from the watcher's Changed event when an .mdb file's last-write time changes;
        /// FileSystemWatcher raises it on a worker thread, and a single save can raise it more than
        /// once.
        /// </summary>
        public event RoutedEventHandler DatabaseChanged;
        /// <summary>
        /// Raised from the watcher's Created event when a new .mdb file appears in the folder.
        /// </summary>
        public event RoutedEventHandler DatabaseRepopulated;

        public DatabaseUpdateWorker()
        {
            StartUpdateProcess();
            // Building the watcher throws when the folder does not exist, so the catch creates it
            // and tries once more; a second failure is not caught and leaves the constructor.
            try
            {
                DBWatcher = new FileSystemWatcher(DIRECTORY, "*.mdb");
                DBWatcher.IncludeSubdirectories = false;
            }
            catch
            {
                Directory.CreateDirectory(DIRECTORY);
                DBWatcher = new FileSystemWatcher(DIRECTORY, "*.mdb");
                DBWatcher.IncludeSubdirectories = false;
            }
            DBWatcher.NotifyFilter = NotifyFilters.LastWrite;
            DBWatcher.Changed += new FileSystemEventHandler(DBWatcher_Changed);
            DBWatcher.Created += new FileSystemEventHandler(DBWatcher_Created);
            // Set last, so both handlers are attached before any event can arrive.
            DBWatcher.EnableRaisingEvents = true;
        }

        private static void StartUpdateProcess()
        {
            // Both the plain process name and its ".vshost" variant count as a running updater, so
            // a new one starts only when neither is found.
            int numUpdaters = Process.GetProcessesByName(UPDATE_EXE).Length +
                Process.GetProcessesByName(UPDATE_EXE + ".vshost").Length;

            if (numUpdaters == 0)
            {
                // The updater lies beside this program, whatever folder it was started from.
                Process extProc = Process.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, UPDATE_EXE + ".exe"));
                // The updater runs below normal priority, so normal-priority processes get the CPU
                // first.
                extProc.PriorityClass = ProcessPriorityClass.BelowNormal;
            }
        }

        #region Database Fetch Methods

        /// <summary>
        /// Gets all file paths and filenames in the database
        /// </summary>
        /// <returns>string result of each file path (Dir\Filename.ext)</returns>
        public static string[] DBGetAllFilePaths()
        {
            // Returns an empty array rather than null when the database cannot be opened, so
            // callers can iterate the result directly.
            OleDbConnection DBConnection = DBConnect();
            if (DBConnection == null)
            {
                return new string[] {};
            }

            ArrayList results = new ArrayList();
            OleDbDataReader DBReader;
            OleDbCommand DBCommand = new OleDbCommand(
                "SELECT Directory,Filename FROM Images;",
                DBConnection);
            // The finally releases the connection even when the query or the read throws; the
            // exception itself still reaches the caller.
            try
            {
                DBReader = DBCommand.ExecuteReader();

                while (DBReader.Read())
                {
                    // Each row is joined with a backslash, e.g. Directory "C:\Pics" and Filename
                    // "a.jpg" give "C:\Pics\a.jpg".
                    results.Add(DBReader["Directory"] + @"\" + DBReader["Filename"]);
                }
                DBReader.Close();
            }
            finally
            {
                DBDisconnect(DBConnection);
            }
            return (string[]) results.ToArray(typeof (string));
        }

        /// <summary>
        /// Returns true if the given image file appears in the database
        /// </summary>
        public static bool DBImageExists(string filepath)
        {
            OleDbConnection DBConnection = DBConnect();
            if (DBConnection == null)
            {
                return false;
            }
            // Access joins Directory, "\" and Filename inside the query, so filepath must use the
            // same backslash form and no trailing separator to match.
            OleDbCommand DBCommand = new OleDbCommand(
                "SELECT ID FROM Images WHERE [Directory] & \"\\\" & [Filename] = ?;",
                DBConnection);
            // OleDb binds "?" placeholders by position, so the parameter name is not used for
            // matching; a null path is sent as an empty string.
            DBCommand.Parameters.AddWithValue("@filepath", filepath ?? string.Empty);
            OleDbDataReader DBReader = DBCommand.ExecuteReader();
            
            // HasRows answers whether any row matched without reading one.
            if (DBReader.HasRows)
            {
                DBReader.Close();
                DBDisconnect(DBConnection);
                return true;
            }

            DBReader.Close();
            DBDisconnect(DBConnection);
            return false;
        }

        /// <summary>
        /// Checks if a file has changed since it was last analyzed
        /// </summary>
        /// <returns>True if file has been updated/created since lastscan</returns>
        internal static bool DBFileHasRecentlyChanged(string filepath)
        {
            OleDbConnection DBConnection = DBConnect();
            if (DBConnection == null)
            {
                return false;
            }

            OleDbCommand DBCommand = new OleDbCommand(
                "SELECT Updated FROM Images WHERE [Directory] & \"\\\" & [Filename] = ?;",
                DBConnection);
            DBCommand.Parameters.AddWithValue("@filepath", filepath ?? string.Empty);
            OleDbDataReader DBReader = DBCommand.ExecuteReader();
            
            // A file with no row in the database is reported as unchanged.
            if (!DBReader.HasRows)
            {
                DBReader.Close();
                DBDisconnect(DBConnection);
                return false;
            }

            // Only the first matching row is read; its Updated value is the time the file was last
            // analyzed.
            DBReader.Read();

            // Updated is turned into text and parsed with en-US rules, where the month comes
            // before the day; ImageCreation.HasImageChanged then compares that time against the
            // file.
            if (ImageCreation.HasImageChanged(filepath, DateTime.Parse(DBReader["Updated"].ToString(), new CultureInfo("en-us"))))
            {
                DBReader.Close();
                DBDisconnect(DBConnection);
                return true;
            }

            DBReader.Close();
            DBDisconnect(DBConnection);
            return false;
        }

        /// <summary>
        /// Checks if any items in a dir have changed since it was last analyzed
        /// </summary>
        /// <returns>True if any items in dir have been updated/created since lastscan</returns>
        internal static bool DBFolderHasRecentlyChanged(string folder)
        {
            // 1. Does the folder have any items in it?
            // 2. Cycle through those items;
            //    if it returns true for any files, return true.  Else return false

            OleDbConnection DBConnection = DBConnect();
            if (DBConnection == null)
            {
                return false;
            }

            // Matches Directory exactly, so files in subfolders are not included.
            OleDbCommand DBCommand = new OleDbCommand(
                "SELECT Filename,Updated FROM Images WHERE [Directory] = ?;",
                DBConnection);
            DBCommand.Parameters.AddWithValue("@folder", folder ?? string.Empty);
            OleDbDataReader DBReader = DBCommand.ExecuteReader();

            if (!DBReader.HasRows)
            {
                DBReader.Close();
                DBDisconnect(DBConnection);
                return false;
            }

            while (DBReader.Read())
            {
                DateTime time = DateTime.Now;
                // A row counts as recent when Updated is less than 200,000,000 ticks (20 seconds)
                // before now; e.g. Updated 12:00:00 checked at 12:00:15 gives 150,000,000 and
                // returns true, while at 12:00:25 it gives 250,000,000 and the loop moves on.
                if ((time.Ticks - DateTime.Parse(DBReader["Updated"].ToString(), new CultureInfo("en-us")).Ticks) < 200000000)
                {
                    DBReader.Close();
                    DBDisconnect(DBConnection);
                    return true;
                }
            }

            DBReader.Close();
            DBDisconnect(DBConnection);
            return false;
        }

        /// <summary>
        /// Checks if any images with a tag have changed since it was last analyzed
        /// </summary>
        /// <returns>True if any items in dir have been updated/created since lastscan</returns>
        internal static bool DBTagHasRecentlyChanged(string tag)
        {
            // Uses the same 20-second test as DBFolderHasRecentlyChanged, but picks rows by tag
            // and wraps all of the work in a try, so any failure returns false.
            OleDbConnection DBConnection = null;
            try
            {
                DBConnection = DBConnect();
                if (DBConnection == null)
                {
                    return false;
                }

                // GenerateTagMatchQueryString leaves its last string literal open; the quote
                // appended here closes it before the semicolon.
                OleDbCommand DBCommand = new OleDbCommand(
                    "SELECT Updated FROM Images WHERE " + GenerateTagMatchQueryString(tag) + "\";",
                    DBConnection);
                OleDbDataReader DBReader = DBCommand.ExecuteReader();

                if (!DBReader.HasRows)
                {
                    DBReader.Close();
                    DBDisconnect(DBConnection);
                    return false;
                }

                while (DBReader.Read())
                {
                    DateTime time = DateTime.Now;
                    if ((time.Ticks - DateTime.Parse(DBReader["Updated"].ToString(), new CultureInfo("en-us")).Ticks) < 200000000)
                    {
                        DBReader.Close();
                        DBDisconnect(DBConnection);
                        return true;
                    }
                }

                DBReader.Close();
                DBDisconnect(DBConnection);
                return false;
            }
            catch
            {
                // A failed query counts as no change; its connection is closed.
                DBDisconnect(DBConnection);
                return false;
            }
        }

        /// <summary>
        /// Gets all tags in the database
        /// </summary>
        public static string[] DBGetAllTags()
        {
            OleDbConnection DBConnection = DBConnect();
            if (DBConnection == null)
            {
                return new string[] {};
            }
            
            ArrayList results = new ArrayList();
            string[] rgSplitChars;
            OleDbDataReader DBReader;
            OleDbCommand DBCommand = new OleDbCommand("SELECT Tags FROM Images;", DBConnection);
            DBReader = DBCommand.ExecuteReader();
            while (DBReader.Read())
            {
                // Tags is split on ';' and empty pieces are dropped, e.g. rows "a;b;" and "b;c"
                // give a, b, c in first-seen order; Contains compares case-sensitively, so "Cat"
                // and "cat" stay separate.
                rgSplitChars = DBReader["Tags"].ToString().Split(';');
                foreach (string t in rgSplitChars)
                {
                    if (!results.Contains(t) && t.Length > 0)
                    {
                        results.Add(t);
                    }
                }
            }
            DBReader.Close();
            DBDisconnect(DBConnection);
            return (string[])results.ToArray(typeof(string));
        }

        /// <summary>
        /// Gets all folders in the database
        /// </summary>
        public static string[] DBGetAllFolders()
        {
            OleDbConnection DBConnection = DBConnect();
            if (DBConnection == null)
            {
                return new string[] {};
            }
            
            ArrayList results = new ArrayList();
            OleDbDataReader DBReader;
            // DISTINCT returns each folder once, in whatever order Jet returns them.
            OleDbCommand DBCommand = new OleDbCommand("SELECT DISTINCT Directory FROM Images;", DBConnection);
            DBReader = DBCommand.ExecuteReader();
            while (DBReader.Read())
            {
                results.Add(DBReader["Directory"]);
            }
            DBReader.Close();
            DBDisconnect(DBConnection);
            return (string[])results.ToArray(typeof(string));
        }

        /// <summary>
        /// Gets a number of random file paths from the database
        /// </summary>
        /// <returns>string result of each file path</returns>
        public static string[] DBGetRandomFilePaths(int count)
        {
            string[] filepaths = DBGetAllFilePaths();
            // The result length is the smaller of count and the number of stored paths, so an
            // empty database gives an empty array.
            string[] results = new string[Math.Min(count, filepaths.Length)];
            for (int i = 0; i < count && i < filepaths.Length; i++)
            {
                Random rand = new Random((int)(DateTime.Now.Ticks * i));
                // Picks are drawn independently from the whole list, so the same path can appear
                // more than once.
                results[i] = filepaths[rand.Next(filepaths.Length)];
            }
            return results;
        }

        /// <summary>
        /// Gets all files in the specified folder
        /// </summary>
        /// <returns>string result of each file path (Dir\Filename.ext)</returns>
        public static string[] DBGetFilePathsFromDirectory(string directory)
        {
            OleDbConnection DBConnection = DBConnect();
            if (DBConnection == null)
            {
                return new string[] {};
            }

            ArrayList results = new ArrayList();
            OleDbDataReader DBReader;
            OleDbCommand DBCommand = new OleDbCommand(
                "SELECT Filename FROM Images WHERE Directory = ?;",
                DBConnection);
            // The folder must match the stored Directory exactly, so "C:\Pics" and "C:\Pics\" are
            // different values.
            DBCommand.Parameters.AddWithValue("@directory", directory ?? string.Empty);
            DBReader = DBCommand.ExecuteReader();

            while (DBReader.Read())
            {
                // The path is rebuilt from the argument rather than from the Directory column.
                results.Add(directory + @"\" + DBReader["Filename"]);
            }
            DBReader.Close();
            DBDisconnect(DBConnection);
            return (string[]) results.ToArray(typeof (string));
        }

        /// <summary>
        /// Gets all file paths and filenames in the database with the specified tag
        /// </summary>
        /// <returns>string result of each file path (Dir\Filename.ext)</returns>
        public static string[] DBGetFilePathsFromTag(string tag)
        {
            OleDbConnection DBConnection = DBConnect();
            if (DBConnection == null)
            {
                return new string[] {};
            }

            ArrayList results = new ArrayList();
            OleDbDataReader DBReader;
            // Rows are chosen by the tag pattern, and the result uses the same Directory\Filename
            // format as DBGetAllFilePaths.
            OleDbCommand DBCommand = new OleDbCommand(
                "SELECT Directory,Filename FROM Images WHERE " + GenerateTagMatchQueryString(tag) + "\";",
                DBConnection);
            DBReader = DBCommand.ExecuteReader();

            while (DBReader.Read())
            {
                results.Add(DBReader["Directory"] + @"\" + DBReader["Filename"]);
            }
            DBReader.Close();
            DBDisconnect(DBConnection);
            return (string[]) results.ToArray(typeof (string));
        }

        /// <summary>
        /// Gets the number of files in a directory
        /// </summary>
        public static int DBGetNumFilesInDirectory(string directory)
        {
            OleDbConnection DBConnection = DBConnect();
            if (DBConnection == null)
            {
                return 0;
            }
            OleDbDataReader DBReader;
            OleDbCommand DBCommand = new OleDbCommand("SELECT COUNT(*) as num FROM Images WHERE Directory = ?;",
                DBConnection);
            DBCommand.Parameters.AddWithValue("@directory", directory ?? string.Empty);
            DBReader = DBCommand.ExecuteReader();
            // COUNT(*) always returns exactly one row, so Read is not checked before "num" is
            // used.
            DBReader.Read();
            int num = int.Parse(DBReader["num"].ToString());
            DBReader.Close();
            DBDisconnect(DBConnection);
            return num;
        }

        /// <summary>
        /// Gets the number of files with a tag
        /// </summary>
        public static int DBGetNumFilesWithTag(string tag)
        {
            OleDbConnection DBConnection = DBConnect();
            if (DBConnection == null)
            {
                return 0;
            }
            OleDbDataReader DBReader;
            // The count uses the same four-way tag pattern as DBGetFilePathsFromTag, so both agree
            // on which images carry a tag.
            OleDbCommand DBCommand = new OleDbCommand("SELECT COUNT(*) as num FROM Images WHERE " + GenerateTagMatchQueryString(tag) + "\";",
                DBConnection);
            DBReader = DBCommand.ExecuteReader();
            DBReader.Read();
            int num = int.Parse(DBReader["num"].ToString());
            DBReader.Close();
            DBDisconnect(DBConnection);
            return num;
        }

        /// <summary>
        /// Gets tags associated with a certain image
        /// </summary>
        /// <returns>each tag of the image</returns>
        public static string[] DBGetAssociatedTags(string filepath)
        {
            OleDbConnection DBConnection = DBConnect();
            if (DBConnection == null)
            {
                return new string[] { };
            }
            OleDbDataReader DBReader;
            OleDbCommand DBCommand = new OleDbCommand(
                "SELECT Tags FROM Images WHERE [Directory] & \"\\\" & [Filename] = ?;",
                DBConnection);
            DBCommand.Parameters.AddWithValue("@filepath", filepath ?? string.Empty);
            DBReader = DBCommand.ExecuteReader();
            // Starts as an empty array, so a missing row or an empty Tags value both return no
            // tags.
            string[] rgSplitChars = new string[] {};
            if (DBReader.Read())
            {
                if (DBReader["Tags"].ToString().Length > 0)
                {
                    // Unlike DBGetAllTags, empty pieces are kept here, e.g. "a;b;" splits to "a",
                    // "b" and "".
                    rgSplitChars = DBReader["Tags"].ToString().Split(';');
                }
            }
            DBReader.Close();
            DBDisconnect(DBConnection);
            return rgSplitChars;
        }

        #endregion

        /// <summary>
        /// Returns an open connection, or null on any failure such as a missing file or provider;
        /// the caller owns the connection and hands it to DBDisconnect.
        /// </summary>
        private static OleDbConnection DBConnect()
        {
            OleDbConnection DBConnection;
            try
            {
                // The file name is written out here, and it must name the same file the watcher
                // and the updater use.
                DBConnection = new OleDbConnection(OLEDB_STR + DIRECTORY + @"\CanvasData.mdb");
                DBConnection.Open();
            }
            catch
            {
                return null;
            }
            return DBConnection;
        }

        /// <summary>
        /// Does nothing for null; otherwise it loops until the connection reports Closed, closing
        /// and disposing it once it is Open.
        /// </summary>
        private static void DBDisconnect(OleDbConnection DBConnection)
        {
            while (DBConnection != null && DBConnection.State != ConnectionState.Closed)
            {
                if (DBConnection.State == ConnectionState.Open)
                {
                    DBConnection.Close();
                    DBConnection.Dispose();
                }
            }
        }

        private void DBWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            // Without subscribers the file event is ignored; the sender passed on is this worker,
            // and the changed file's name is not forwarded.
            if (DatabaseChanged != null)
            {
                DatabaseChanged(this, new RoutedEventArgs());
            }
        }

        private void DBWatcher_Created(object sender, FileSystemEventArgs e)
        {
            // Follows the same pattern as DBWatcher_Changed, but for newly created .mdb files.
            if (DatabaseRepopulated != null)
            {
                DatabaseRepopulated(this, new RoutedEventArgs());
            }
        }

        #region Extra Functions

        private static string PrepareTagForWhere(string tag)
        {
            // Double quotes are doubled for an Access string literal, and LIKE wildcards are
            // wrapped in brackets so they match literally; "[" is escaped before the others so the
            // brackets added later are not escaped again, e.g. "50%_off" becomes "50[%][_]off".
            return tag.Replace("\"", "\"\"").
                Replace("[", "[[]").
                Replace("_", "[_]").
                Replace("^", "[^]").
                Replace("#", "[#]").
                Replace("%", "[%]").
                Replace("*", "[*]").
                Replace("?", "[?]");
        }
        private static string PrepareTagForInsert(string tags)
        {
            // Only double quotes are doubled, since the equality branch treats wildcard characters
            // literally.
            return tags.Replace("\"", "\"\"");
        }

        // Add a trailing semicolon as well just in case... it adds redundancy but ensures no erroneous results
        private static string GenerateTagMatchQueryString(string tag)
        {
            // The four branches match the tag as the first, last, middle or only item of the list,
            // e.g. "cat" matches "cat;dog", "dog;cat", "a;cat;b" and "cat", but not "catalog;x";
            // the last literal is left unclosed for the caller to finish.
            return "Tags LIKE \"" + PrepareTagForWhere(tag)+ ";%\" OR " +
              "Tags LIKE \"%;" + PrepareTagForWhere(tag)+ "\" OR " +
              "Tags LIKE \"%;" + PrepareTagForWhere(tag)+ ";%\" OR " +
              "Tags = \"" + PrepareTagForInsert(tag);
        }

        #endregion Extra Functions
    }
}
