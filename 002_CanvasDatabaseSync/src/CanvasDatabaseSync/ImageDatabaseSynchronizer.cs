/*
 * Mirrors image files under the Pictures library folders into the Images table of a Jet database
 * kept under local application data. If the database file is missing, it is first restored from an
 * embedded resource. StartUpdate runs a scan thread that opens the shared connection and deletes
 * rows for missing, hidden or unwatched files. The scan then starts one child thread per library
 * folder to insert or refresh rows, and attaches a recursive watcher to each folder so later
 * changes are applied one by one. Files whose tags or date cannot be read because of an
 * IOException are queued on BusyFiles and retried by RetryBusyFiles once the child threads have
 * ended. A write to a Pictures library file tears the scan down and starts a fresh one.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.Data.OleDb;
using System.Globalization;
using System.Threading;
using System.Linq;
using System.Runtime.CompilerServices;

namespace CanvasDatabaseSync
{
    /// <summary>
    /// Keeps the Images table of the Jet database in step with the Pictures library folders, using
    /// one scan thread per library folder and a FileSystemWatcher per folder for later changes.
    /// The database methods are synchronized, since those threads share one connection.
    /// </summary>
    class ImageDatabaseSynchronizer
    {
        /// <summary>
        /// Public, and replaced by each DBConnect call. Every database method opens it itself when
        /// it finds it closed, so any of them can be the first to run.
        /// </summary>
        public OleDbConnection DBConnection;

        /// <summary>
        /// The thread running StartDatabaseUpdating; DBDisconnect aborts it and
        /// LibraryWatcher_Changed replaces it.
        /// </summary>
        private Thread UpdateThread;
        /// <summary>
        /// Recursive watchers, one per library folder, created by the latest scan and disposed by
        /// the next one.
        /// </summary>
        private ArrayList ChangeWatchers;
        private FileSystemWatcher LibraryWatcher;
        /// <summary>
        /// Full paths whose tag or date read threw IOException, popped last-in first-out by
        /// RetryBusyFiles. Scan threads and watcher handlers both push to it.
        /// </summary>
        private Stack<string> BusyFiles;
        /// <summary>
        /// The per-folder scan threads of the current scan; ThreadsAreBusy empties it as they end.
        /// </summary>
        private Stack<Thread> ChildThreads;
        /// <summary>
        /// Holds both the database file and error.log.
        /// </summary>
        private string DIRECTORY = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\MellaDor\TouchSmart\Canvas";
        private const string FILENAME = "CanvasData.mdb";
        /// <summary>
        /// DBConnect appends the database path after Data Source=.
        /// </summary>
        private const string OLEDB_STR = "Provider=Microsoft.Jet.OLEDB.4.0;Jet OLEDB:Database Password=DATABASE_PASSWORD;Data Source=";
        /// <summary>
        /// Caps the consecutive retries of one file in RetryBusyFiles, and is also the per-pop
        /// sleep, in milliseconds, in ThreadsAreBusy.
        /// </summary>
        private const int MAX_TRIES = 200;
        // How long to wait to give the system a little time
        private const int WAIT_TIME = 400;

        /// <summary>
        /// One row of Images. Updated is parsed back with the en-US culture, the same culture every
        /// write method formats it with.
        /// </summary>
        public struct FileEntry
        {
            public int ID;
            public string Filename;
            public string Directory;
            public string Tags;
            public DateTime Updated;

            public FileEntry(int id, string filename, string directory, string tags, DateTime updated)
            {
                ID = id;
                Filename = filename;
                Directory = directory;
                Tags = tags;
                Updated = updated;
            }
        }

        /// <summary>
        /// Only prepares the database file and the library watcher; no scan or connection starts
        /// until StartUpdate.
        /// </summary>
        public ImageDatabaseSynchronizer()
        {
            // Set the database up
            DBVerifyExists();

            BusyFiles = new Stack<string>();

            // Set up to watch for library changes
            LibraryWatcher = new FileSystemWatcher(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Microsoft\Windows\Libraries");
            // Only files whose names start with Pictures in the user's Libraries folder are
            // watched, and only for last-write changes.
            LibraryWatcher.NotifyFilter = NotifyFilters.LastWrite;
            LibraryWatcher.Filter = "Pictures*";
            LibraryWatcher.IncludeSubdirectories = false;
            LibraryWatcher.Changed += new FileSystemEventHandler(LibraryWatcher_Changed);
            // From here on LibraryWatcher_Changed can run on a thread-pool thread, whether or not
            // StartUpdate was called.
            LibraryWatcher.EnableRaisingEvents = true;
        }

        public void StartUpdate()
        {
            // The scan runs off the caller's thread, so StartUpdate returns at once.
            UpdateThread = new Thread(StartDatabaseUpdating);
            UpdateThread.Start();
        }

        private void StartDatabaseUpdating()
        {
            try
            {
                // A new connection object is made for every scan, so the one closed and disposed
                // by DBDisconnect is not reused.
                DBConnect();
                DBConnection.Open();
                UpdateDatabaseFromPicturesLibrary();
            }
            catch (Exception e)
            {
                // Every failure of a scan lands here, including the ThreadAbortException raised by
                // DBDisconnect. The runtime rethrows that exception when this block ends, so an
                // abort still leaves an entry in the log.
                string log = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\MellaDor\TouchSmart\Canvas\error.log";
                File.AppendAllText(log, "----------------------------------------------------------");
                File.AppendAllText(log, "\r\n");
                File.AppendAllText(log, System.DateTime.Now.ToString());
                File.AppendAllText(log, "\r\n");
                File.AppendAllText(log, e.ToString());
                File.AppendAllText(log, "\r\n");
                if (e.InnerException != null)
                {
                    File.AppendAllText(log, e.InnerException.ToString());
                }
                File.AppendAllText(log, "\r\n");
                File.AppendAllText(log, "----------------------------------------------------------");
            }
        }

        /// <summary>
        /// Checks the existence of the canvasdata file; if it does not exist, it attempts
        /// to restore from embedded resource
        /// </summary>
        private void DBVerifyExists()
        {
            // Verify that the database is present; it not, restore the file from embedded resources
            if (!System.IO.File.Exists(DIRECTORY + '\\' + FILENAME))
            {
                // The file is only written when absent; an existing database is never overwritten.
                if (!System.IO.Directory.Exists(DIRECTORY))
                {
                    System.IO.Directory.CreateDirectory(DIRECTORY);
                }

                Stream fs = null;
                FileStream output = null;
                try
                {
                    byte[] bytes;

                    // The resource name is the default namespace, the Resources folder and
                    // FILENAME, joined by dots.
                    fs = System.Reflection.Assembly.GetExecutingAssembly().
                        GetManifestResourceStream("CanvasDatabaseSync.Resources." + FILENAME);

                    // The whole resource is read into memory and written out in one call.
                    bytes = new byte[fs.Length];
                    fs.Read(bytes, 0, (int)fs.Length);

                    output = new FileStream(DIRECTORY + '\\' + FILENAME, FileMode.Create);
                    output.Write(bytes, 0, (int)fs.Length);
                    output.Close();
                }
                catch (Exception)
                {
                    // Rethrown unchanged, so a missing resource or an unwritable folder stops the
                    // constructor.
                    throw;
                }
                finally
                {
                    // Clean up all of our possible open files
                    if (output != null)
                    {
                        output.Close();
                        output = null;
                    }
                    fs = null;
                }
            }
        }

        public void DBConnect()
        {
            // Builds the connection but does not open it.
            DBConnection = new OleDbConnection(OLEDB_STR + DIRECTORY + (@"\") + FILENAME);
        }

        /// <summary>
        /// Aborts the scan while UpdateThread is alive, sleeping or not; the child scan threads are
        /// aborted along with it, and the connection is then closed whatever state it was in.
        /// </summary>
        public void DBDisconnect()
        {
            if (UpdateThread.IsAlive)
            {
                UpdateThread.Abort();
                // The scan has ended before its child threads are taken off the stack it reads.
                UpdateThread.Join();
                while (ChildThreads.Count > 0)
                {
                    Thread t = ChildThreads.Pop();
                    t.Abort();
                }
            }

            // DBConnection is null only while no scan has connected yet.
            if (DBConnection != null)
            {
                DBConnection.Close();
                DBConnection.Dispose();
            }
        }

        #region Database manipulation
        /// <summary>
        /// Gets all filenames within a directory
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public FileEntry[] DBGetFilesInDirectory(string directory)
        {
            ArrayList output = new ArrayList();

            if (DBConnection.State == System.Data.ConnectionState.Closed)
            {
                DBConnection.Open();
            }
            // Matches Directory exactly, so rows of subfolders are not returned. The ? is bound by
            // position, not by the @ name.
            OleDbCommand command = new OleDbCommand("SELECT * FROM Images WHERE Directory = ?;", DBConnection);
            command.Parameters.AddWithValue("@Directory", directory);
            OleDbDataReader reader = command.ExecuteReader();
            while (reader.Read())
            {
                // Updated is written as an en-US general-format string, so it is parsed back with
                // that culture.
                output.Add(new FileEntry(int.Parse(reader["ID"].ToString()),
                    reader["Filename"].ToString(),
                    reader["Directory"].ToString(),
                    reader["Tags"].ToString(),
                    DateTime.Parse(reader["Updated"].ToString(), new CultureInfo("en-us"))));
            }
            reader.Close();

            return (FileEntry[])output.ToArray(typeof(FileEntry));
        }

        /// <summary>
        /// Gets all of the filenames in the database
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public FileEntry[] DBGetAllFiles()
        {
            ArrayList output = new ArrayList();

            if (DBConnection.State == System.Data.ConnectionState.Closed)
            {
                DBConnection.Open();
            }
            // Reads the whole table; DBDeleteNonexistentEntries uses this to test every stored
            // path.
            OleDbCommand command = new OleDbCommand("SELECT * FROM Images;", DBConnection);
            OleDbDataReader reader = command.ExecuteReader();
            while (reader.Read())
            {
                output.Add(new FileEntry(int.Parse(reader["id"].ToString()),
                    reader["Filename"].ToString(),
                    reader["Directory"].ToString(),
                    reader["tags"].ToString(),
                    DateTime.Parse(reader["Updated"].ToString(), new CultureInfo("en-us"))));
            }
            reader.Close();

            return (FileEntry[])output.ToArray(typeof(FileEntry));
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool DBImageExists(string filepath)
        {
            if (DBConnection.State == System.Data.ConnectionState.Closed)
            {
                DBConnection.Open();
            }
            // Jet's & joins Directory, a backslash and Filename, so the path passed in must match
            // exactly: for example, C:\Pics plus \ plus a.jpg gives C:\Pics\a.jpg.
            OleDbCommand command = new OleDbCommand("SELECT ID FROM Images WHERE [Directory] & \"\\\" & [Filename] = ?;", DBConnection);
            command.Parameters.AddWithValue("@Filepath", filepath);
            OleDbDataReader reader = command.ExecuteReader();
            // Only the presence of a row is checked; several matching rows count the same as one.
            if (reader.HasRows)
            {
                reader.Close();
                return true;
            }
            else
            {
                reader.Close();
                return false;
            }
        }

        /// <summary>
        /// Inserts a new entry into the database with the specified information
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void DBInsertEntry(string filename, string directory, string tags, DateTime created, DateTime updated)
        {
            if (DBConnection.State == System.Data.ConnectionState.Closed)
            {
                DBConnection.Open();
            }

            // Calling DBImageExists here re-enters the lock this method already holds, since both
            // are synchronized on the same instance. A path already stored is left as it is, so no
            // second row is made.
            if (DBImageExists(directory + '\\' + filename))
            {
                return;
            }

            // Text values go through ? parameters, which are bound in the order they are added.
            // The dates are inlined as quoted en-US general-format strings that include seconds.
            string insert = "INSERT INTO Images (Filename, Directory, Tags, Created, Updated) VALUES ( " +
                "?, " +
                "?, " +
                "?, " +
                "\"" + string.Format(new CultureInfo("en-us"), "{0:G}", created) + "\", " +
                "\"" + string.Format(new CultureInfo("en-us"), "{0:G}", updated) + "\");";

            OleDbCommand command = new OleDbCommand(insert, DBConnection);
            command.Parameters.AddWithValue("@Filename", filename);
            command.Parameters.AddWithValue("@Directory", directory);
            command.Parameters.AddWithValue("@Tags", tags);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Inserts a new entry into the database with the specified information
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void DBInsertEntry(string filename, string directory, string tags, DateTime updated)
        {
            if (DBConnection.State == System.Data.ConnectionState.Closed)
            {
                DBConnection.Open();
            }

            if (DBImageExists(directory + '\\' + filename))
            {
                return;
            }



            // Created is left out, so the row keeps whatever the table gives that column by
            // default; RetryBusyFiles may fill it later.
            string insert = "INSERT INTO Images (Filename, Directory, Tags, Updated) VALUES ( " +
                "?, " +
                "?, " +
                "?, " +
                "\"" + string.Format(new CultureInfo("en-us"), "{0:G}", updated) + "\");";

            OleDbCommand command = new OleDbCommand(insert, DBConnection);
            command.Parameters.AddWithValue("@Filename", filename);
            command.Parameters.AddWithValue("@Directory", directory);
            command.Parameters.AddWithValue("@Tags", tags);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Updates the name and path of the entry in the database
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void DBUpdateEntryNameAndPath(string oldName, string oldDir, string newName, string newDir, DateTime updated)
        {
            if (DBConnection.State == System.Data.ConnectionState.Closed)
            {
                DBConnection.Open();
            }

            // Updated is the only inlined value. The four ? are bound in the order new name, new
            // directory, old name, old directory, so the AddWithValue calls below must keep that
            // order.
            string update = "UPDATE Images SET " +
                "Filename = ?, " +
                "Directory = ?, " +
                "Updated = \"" + string.Format(new CultureInfo("en-us"), "{0:G}", updated) + "\" " +
                "WHERE Filename = ? AND " +
                "Directory = ?;";

            OleDbCommand command = new OleDbCommand(update, DBConnection);
            command.Parameters.AddWithValue("@NewName", newName);
            command.Parameters.AddWithValue("@NewDir", newDir);
            command.Parameters.AddWithValue("@OldName", oldName);
            command.Parameters.AddWithValue("@OldDir", oldDir);
            // When no row has the old name and directory, nothing changes; the renamed file is not
            // inserted here.
            command.ExecuteNonQuery();
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        private void DBUpdateEntry(int id, string filename, string directory, string tags, DateTime updated)
        {
            if (DBConnection.State == System.Data.ConnectionState.Closed)
            {
                DBConnection.Open();
            }

            // The int id is concatenated, so only its digits reach the SQL. The row is found by
            // ID, which lets the scan rewrite its name and directory too.
            string update = "UPDATE Images SET " +
                "Filename = ?, " +
                "Directory = ?, " +
                "Tags = ?, " +
                "Updated = \"" + string.Format(new CultureInfo("en-us"), "{0:G}", updated) + "\" " +
                "WHERE ID = " + id + ";";

            OleDbCommand command = new OleDbCommand(update, DBConnection);
            command.Parameters.AddWithValue("@Filename", filename);
            command.Parameters.AddWithValue("@Directory", directory);
            command.Parameters.AddWithValue("@Tags", tags);
            command.ExecuteNonQuery();
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        private void DBUpdateEntry(string filename, string directory, string tags, DateTime updated)
        {
            if (DBConnection.State == System.Data.ConnectionState.Closed)
            {
                DBConnection.Open();
            }

            // Sets tags and Updated on a row found by path; a file not yet in the table is not
            // added.
            string update = "UPDATE Images SET " +
                "Tags = ?, " +
                "Updated = \"" + string.Format(new CultureInfo("en-us"), "{0:G}", updated) + "\" " +
                "WHERE Filename = ? AND Directory = ?;";




            OleDbCommand command = new OleDbCommand(update, DBConnection);
            command.Parameters.AddWithValue("@Tags", tags);
            command.Parameters.AddWithValue("@Filename", filename);
            command.Parameters.AddWithValue("@Directory", directory);
            command.ExecuteNonQuery();
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        private void DBUpdateEntry(string filename, string directory, string tags, DateTime creation, DateTime updated)
        {
            if (DBConnection.State == System.Data.ConnectionState.Closed)
            {
                DBConnection.Open();
            }
            
            // Like the four-argument update, but also sets Created, which RetryBusyFiles needs for
            // rows inserted without a date taken.
            string update = "UPDATE Images SET " +
                "Tags = ?, " +
                "Created = \"" + string.Format(new CultureInfo("en-us"), "{0:G}", creation) + "\", " +
                "Updated = \"" + string.Format(new CultureInfo("en-us"), "{0:G}", updated) + "\" " +
                "WHERE Filename = ? AND Directory = ?;";

            OleDbCommand command = new OleDbCommand(update, DBConnection);
            command.Parameters.AddWithValue("@Tags", tags);
            command.Parameters.AddWithValue("@Filename", filename);
            command.Parameters.AddWithValue("@Directory", directory);
            command.ExecuteNonQuery();
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        private void DBRenameDirectory(string olddir, string newdir)
        {
            if (DBConnection.State == System.Data.ConnectionState.Closed)
            {
                DBConnection.Open();
            }

            // Matches Directory exactly, unlike DBDeleteDirectory, which also takes subfolders by
            // prefix.
            string update = "UPDATE Images SET Directory = ? WHERE Directory = ?;";

            OleDbCommand command = new OleDbCommand(update, DBConnection);
            command.Parameters.AddWithValue("@NewDir", newdir);
            command.Parameters.AddWithValue("@OldDir", olddir);
            command.ExecuteNonQuery();
        }
        
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void DBDeleteNonexistentEntries(string[] watchedFolders)
        {
            // Runs inside this method's lock, so no other database method interleaves with the
            // whole cleanup.
            FileEntry[] dbEntries = DBGetAllFiles();
            StringBuilder query = new StringBuilder();

            for (int i = 0; i < dbEntries.Length; i++)
            {
                FileEntry entry = dbEntries[i];

                // The || short-circuits, so GetAttributes is only called for a file that exists.
                if (!File.Exists(entry.Directory + @"\" + entry.Filename) ||
                    ((File.GetAttributes(entry.Directory + @"\" + entry.Filename) & FileAttributes.Hidden) == FileAttributes.Hidden) ||
                    !ExistsWithinFolders(entry.Directory, watchedFolders))
                {
                    // Builds "ID = a OR ID = b OR ..."; the trailing OR is cut off before each
                    // delete runs.
                    query.Append("ID = " + entry.ID + " OR ");
                }

                // Flushes after index 0 and after every hundredth index, so no WHERE clause holds
                // more than 100 IDs. For example, if entries 0 to 100 are all stale, the first
                // delete has one ID and the next has a hundred.
                if (i % 100 == 0 && query.Length > 0)
                {
                    string s = query.ToString();
                    if (s.Length > 0)
                    {
                        if (DBConnection.State == System.Data.ConnectionState.Closed)
                        {
                            DBConnection.Open();
                        }

                        OleDbCommand command = new OleDbCommand("DELETE FROM Images WHERE " +
                            s.Substring(0, s.Length - " OR ".Length), DBConnection);
                        command.ExecuteNonQuery();
                    }
                    query = new StringBuilder();
                }
            }

            // Deletes what remains after the last hundred-boundary: for 251 entries, indices 201
            // to 250.
            string x = query.ToString();
            if (x.Length > 0)
            {
                if (DBConnection.State == System.Data.ConnectionState.Closed)
                {
                    DBConnection.Open();
                }

                OleDbCommand command = new OleDbCommand("DELETE FROM Images WHERE " +
                    x.Substring(0, x.Length - " OR ".Length), DBConnection);
                command.ExecuteNonQuery();
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        private void DeleteEntry(string filename, string directory)
        {
            if (DBConnection.State == System.Data.ConnectionState.Closed)
            {
                DBConnection.Open();
            }
            // No existence check is needed, since a path not in the table deletes zero rows.
            OleDbCommand command = new OleDbCommand("DELETE FROM Images WHERE Filename = ? AND Directory = ?", DBConnection);
            command.Parameters.AddWithValue("@Filename", filename);
            command.Parameters.AddWithValue("@Directory", directory);
            command.ExecuteNonQuery();
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        private void DBDeleteDirectory(string directory)
        {
            if (DBConnection.State == System.Data.ConnectionState.Closed)
            {
                DBConnection.Open();
            }

            OleDbCommand command = new OleDbCommand("DELETE FROM Images WHERE Directory = ? OR Directory LIKE ?", DBConnection);
            // The rows of this folder and of its subfolders are deleted, and no others.
            command.Parameters.AddWithValue("@Directory", directory);
            command.Parameters.AddWithValue("@Subdirectory", directory + @"\%");
            command.ExecuteNonQuery();
        }

        #endregion

        #region File watchers
        /// <summary>
        /// Runs on a watcher thread when a Pictures library file is written. It stops the scan and
        /// connection, then starts a fresh scan that re-reads the library folders and replaces
        /// every folder watcher.
        /// </summary>
        private void LibraryWatcher_Changed(System.Object sender, FileSystemEventArgs e)
        {
            try
            {
                // Gives the writer of the library file time to finish before the folder list is
                // re-read.
                Thread.Sleep(WAIT_TIME);
                DBDisconnect();
                UpdateThread = new Thread(StartDatabaseUpdating);
                UpdateThread.Start();
                
            }
            catch
            {
                // Any failure is retried after 50 ms by calling this handler again, with no limit
                // on how many times.
                Thread.Sleep(50);
                LibraryWatcher_Changed(sender, e);
            }
        }

        private void ChangeWatcher_Deleted(System.Object sender, FileSystemEventArgs e)
        {
            // Treated as one image only when IsJpegImage accepts the path, the path is really
            // gone, and no path + .tmp file exists. For example, deleting a.jpg while a.jpg.tmp
            // exists goes to the else branch. That branch matches only rows whose Directory is
            // a.jpg's path or below it, so the a.jpg row is kept for ChangeWatcher_Renamed.
            if (IXVEVO.Helpers.ImageCreation.IsJpegImage(e.FullPath) &&
                !File.Exists(e.FullPath + ".tmp") &&
                !File.Exists(e.FullPath))
            {
                // e.Name is relative to the watched folder and may include subfolders: Name
                // Trips\a.jpg gives a.jpg. For C:\Pics\Trips\a.jpg, the path is everything before
                // that name minus its backslash, C:\Pics\Trips.
                string filename = e.Name.Substring(e.Name.LastIndexOf('\\') + 1);
                string path = e.FullPath.Substring(0, e.FullPath.IndexOf(filename) - 1);
                DeleteEntry(filename, path);
            }
            else
            {
                DBDeleteDirectory(e.FullPath);
            }
        }

        private void ChangeWatcher_Renamed(Object sender, RenamedEventArgs e)
        {
            // Waits so the renamed file can be read.
            Thread.Sleep(WAIT_TIME);
            if (IXVEVO.Helpers.ImageCreation.IsJpegImage(e.FullPath))
            {
                // A .tmp file renamed onto the image name replaces the image's content, so the
                // existing row gets fresh tags rather than a new name.
                if (e.OldName.EndsWith(".tmp"))
                {
                    string newfilename = e.Name.Substring(e.Name.LastIndexOf('\\') + 1);
                    string newpath = e.FullPath.Substring(0, e.FullPath.IndexOf(newfilename) - 1);

                    string tags = string.Empty;
                    try
                    {
                        tags = IXVEVO.Helpers.ImageTagging.GetTags(e.FullPath, ";");
                    }
                    catch (IOException)
                    {
                        // The row is still updated below with empty tags; RetryBusyFiles later
                        // sets the real ones.
                        BusyFiles.Push(e.FullPath);
                    }

                    DBUpdateEntry(newfilename, newpath, tags, File.GetLastWriteTime(e.FullPath));

                    RetryBusyFiles();
                }
                else
                {
                    // A rename
                    string oldfilename = e.OldName.Substring(e.OldName.LastIndexOf('\\') + 1);
                    string oldpath = e.OldFullPath.Substring(0, e.OldFullPath.IndexOf(oldfilename) - 1);

                    string newfilename = e.Name.Substring(e.Name.LastIndexOf('\\') + 1);
                    string newpath = e.FullPath.Substring(0, e.FullPath.IndexOf(newfilename) - 1);

                    // The row keeps its ID and tags; only name, directory and Updated change.
                    DBUpdateEntryNameAndPath(oldfilename, oldpath, newfilename, newpath, File.GetLastWriteTime(e.FullPath));
                }
            }
            else
            {
                // A rename that IsJpegImage rejects is taken as a folder rename.
                DBRenameDirectory(e.OldFullPath, e.FullPath);
            }
        }

        private void ChangeWatcher_Created(System.Object sender, FileSystemEventArgs e)
        {
            // A file that is gone by the time the wait ends raises FileNotFoundException, which is
            // ignored.
            try
            {
                // Waits so the new file is fully written before its attributes and metadata are
                // read.
                Thread.Sleep(WAIT_TIME);
                if ((File.GetAttributes(e.FullPath) & FileAttributes.Hidden) != FileAttributes.Hidden)
                {
                    // Skips a path already in the table, which a scan thread may have inserted
                    // first.
                    if (IXVEVO.Helpers.ImageCreation.IsJpegImage(e.FullPath) && !DBImageExists(e.FullPath))
                    {
                        string filename = e.Name.Substring(e.Name.LastIndexOf('\\') + 1);
                        string path = e.FullPath.Substring(0, e.FullPath.IndexOf(filename) - 1);
                        string tags = string.Empty;
                        DateTime updated = File.GetLastWriteTime(e.FullPath);


                        try
                        {
                            // The date taken is read before the tags. If either read throws
                            // IOException, the catch inserts the row with no Created date and
                            // empty tags, and queues the file.
                            DateTime created = IXVEVO.Helpers.ImageTagging.GetDateTaken(e.FullPath);
                            tags = IXVEVO.Helpers.ImageTagging.GetTags(e.FullPath, ";");
                            DBInsertEntry(filename, path, tags, created, updated);
                        }
                        catch (IOException)
                        {
                            BusyFiles.Push(e.FullPath);
                            DBInsertEntry(filename, path, tags, updated);
                        }

                        RetryBusyFiles();
                    }
                    else if (Directory.Exists(e.FullPath))
                    {
                        // A new folder is walked whole, including any subfolders it already holds.
                        UpdateDatabaseFromFolder(e.FullPath);
                    }
                }
            }
            catch (FileNotFoundException)
            {
            }
        }

        private void ChangeWatcher_Changed(System.Object sender, FileSystemEventArgs e)
        {
            // Name and path are worked out before the try, so the hidden-file branch below can use
            // them too.
            string filename = e.Name.Substring(e.Name.LastIndexOf('\\') + 1);
            string path = e.FullPath.Substring(0, e.FullPath.IndexOf(filename) - 1);

            // Every exception, including a file that vanished during the wait, is ignored.
            try
            {
                Thread.Sleep(WAIT_TIME);
                if ((File.GetAttributes(e.FullPath) & FileAttributes.Hidden) != FileAttributes.Hidden)
                {
                    if (IXVEVO.Helpers.ImageCreation.IsJpegImage(e.FullPath))
                    {
                        string tags = string.Empty;

                        try
                        {
                            tags = IXVEVO.Helpers.ImageTagging.GetTags(e.FullPath, ";");
                        }
                        catch (IOException)
                        {
                            BusyFiles.Push(e.FullPath);
                        }

                        // Only updates an existing row; a changed image not yet stored is left to
                        // the Created handler or the next scan.
                        DBUpdateEntry(filename, path, tags, File.GetLastWriteTime(e.FullPath));

                        RetryBusyFiles();
                    }
                    else if (Directory.Exists(e.FullPath))
                    {
                        UpdateDatabaseFromFolder(e.FullPath);
                    }
                }
                else
                {
                    // A file that turns hidden is removed from the table, as
                    // DBDeleteNonexistentEntries also drops hidden files.
                    DeleteEntry(filename, path);
                }
            }
            catch
            {

            }
        }
        #endregion

        private void UpdateDatabaseFromPicturesLibrary()
        {
            // Replaced on every scan, so ThreadsAreBusy only waits on this scan's threads.
            ChildThreads = new Stack<Thread>();

            Thread t;
            // The folder list is fetched on every scan, so a library change is picked up by the
            // rescan that LibraryWatcher_Changed starts.
            string[] subfolders = IXVEVO.Helpers.PicturesLibraryLoader.GetPicturesLibrarySubfolders();
            // The previous scan's watchers are stopped; this scan sets up its own.
            if (ChangeWatchers != null)
            {
                foreach (FileSystemWatcher oldWatcher in ChangeWatchers)
                {
                    oldWatcher.Dispose();
                }
            }
            ChangeWatchers = new ArrayList();
            
            // Stale rows are removed synchronously, before any folder thread starts, so this
            // delete does not overlap the inserts of those threads.
            DBDeleteNonexistentEntries(subfolders);

            // Go through and look at the ones that have been changed
            for (int i = 0; i < subfolders.Length; i++)
            {
                // Declared inside the loop so each lambda captures its own copy; capturing i would
                // let a thread read a later index.
                string folderpath = subfolders[i];
                
                t = new Thread(() => UpdateDatabaseFromFolder(folderpath));
                // Each folder tree is walked on its own thread, and all of them share DBConnection
                // through the synchronized methods.
                t.Start();
                ChildThreads.Push(t);

                // Add watchers for each folder
                FileSystemWatcher folderWatcher = new FileSystemWatcher(folderpath);
                folderWatcher.Changed += new FileSystemEventHandler(ChangeWatcher_Changed);
                folderWatcher.Created += new FileSystemEventHandler(ChangeWatcher_Created);
                folderWatcher.Deleted += new FileSystemEventHandler(ChangeWatcher_Deleted);
                folderWatcher.Renamed += new RenamedEventHandler(ChangeWatcher_Renamed);
                // Recursive, so changes in any subfolder reach the handlers. These run on
                // thread-pool threads, alongside the scan threads.
                folderWatcher.IncludeSubdirectories = true;
                folderWatcher.EnableRaisingEvents = true;

                ChangeWatchers.Add(folderWatcher);
            }

            // Blocks this thread until every child thread has ended, then retries the queued
            // files.
            RetryBusyFiles();
        }

        /// <summary>
        /// Retries run while ThreadsAreBusy says scan threads are still running, and once more
        /// after they end. A file popped more than MAX_TRIES times in a row is left on the stack.
        /// </summary>
        private void RetryBusyFiles()
        {
            string file;
            string previous = "";
            string tags;
            string[] split;
            int attempts = 0;
            DateTime created;
            bool busy;
            // busy is taken before each pass. ThreadsAreBusy returns only once every child has
            // ended, so a scan makes one pass with busy true and a second with busy false. A
            // watcher call made after the scan makes just one pass.
            do
            {
                busy = ThreadsAreBusy();
                // attempts is not reset between passes, so if it reached the cap, the second pass
                // does nothing.
                while (BusyFiles.Count > 0 && attempts < MAX_TRIES)
                {
                    file = BusyFiles.Pop();

                    split = file.Split('\\');
                    // A failed file is pushed back on top and popped again next, so attempts
                    // counts its consecutive failures: 0 on the first pop, 1 on the next, and 200
                    // on the 201st, after which the loop stops with the file still queued. Only
                    // the file name is compared, so same-named files in different folders share
                    // one count.
                    if (previous == split.Last())
                    {
                        attempts++;
                    }
                    else
                    {
                        attempts = 0;
                    }
                    previous = split.Last();

                    try
                    {
                        tags = IXVEVO.Helpers.ImageTagging.GetTags(file, ";");
                        created = IXVEVO.Helpers.ImageTagging.GetDateTaken(file);
                    }
                    catch (IOException)
                    {
                        BusyFiles.Push(file);
                        continue;
                    }

                    // previous holds the file name, so the directory is the path before it minus
                    // its backslash. The five-argument update also fills Created.
                    DBUpdateEntry(previous, file.Substring(0, file.IndexOf(previous) - 1), tags, created, File.GetLastWriteTime(file));
                }
            }
            while (busy);
        }

        /// <summary>
        /// Pops every child thread and pushes back the ones still alive, sleeping MAX_TRIES
        /// milliseconds after each. It keeps looping until no running thread is left on the stack.
        /// </summary>
        private bool ThreadsAreBusy()
        {
            Thread t;
            bool busy = false;

            while (ChildThreads.Count > 0)
            {
                // With one ended and one running thread, each loop sleeps 200 ms and re-pops the
                // running one until it ends. The result is true if any pop found a live thread.
                t = ChildThreads.Pop();
                if (t.IsAlive)
                {
                    ChildThreads.Push(t);
                    busy = true;
                }
                Thread.Sleep(MAX_TRIES);
            }

            return busy;
        }

        private void UpdateDatabaseFromFolder(string directory)
        {
            DirectoryInfo dir = new DirectoryInfo(directory);
            // A hidden folder is skipped along with all its subfolders.
            if ((dir.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden)
            {
                return;
            }
            
            DateTime created;
            string tags = string.Empty;

            FileEntry dbFile;
            string[] localFiles;

            try
            {
                // An unreadable folder gives an empty file list instead of stopping the walk; its
                // subfolders are still tried below.
                localFiles = Directory.GetFiles(directory);
            }
            catch
            {
                localFiles = new string[0];
            }

            
            string[] split;
            string filename;

            DateTime modified;
            // This folder's rows are fetched once, before the loop, and matched in memory by full
            // path.
            FileEntry[] dbEntries = DBGetFilesInDirectory(directory);
            // Files in Canvas Library
            foreach (string file in localFiles)
            {
                if (IXVEVO.Helpers.ImageCreation.IsJpegImage(file) && 
                    ((File.GetAttributes(file) & FileAttributes.Hidden) != FileAttributes.Hidden))
                {
                    split = file.Split('\\');
                    filename = split.Last();

                    modified = File.GetLastWriteTime(file);

                    if (FindFileInEntries(file, dbEntries, out dbFile))
                    {
                        // Timestamps are compared as en-US general-format strings, which stop at
                        // seconds, so a write that changes only fractions of a second does not
                        // count as a change.
                        if (string.Format(new CultureInfo("en-us"), "{0:G}", dbFile.Updated) != string.Format(new CultureInfo("en-us"), "{0:G}", modified))
                        {
                            try
                            {
                                // Image has been updated
                                tags = IXVEVO.Helpers.ImageTagging.GetTags(file, ";");
                            }
                            catch (IOException)
                            {
                                // The row is left as it was and the file is queued; RetryBusyFiles
                                // then sets its tags, Created and Updated.
                                BusyFiles.Push(file);
                                continue;
                            }

                            DBUpdateEntry(dbFile.ID, filename, directory, tags, modified);
                        }
                    }
                    else
                    {
                        // Insert new data
                        try
                        {
                            // A new image is inserted with its date taken. If a read throws
                            // IOException, it is still inserted, without Created and with empty
                            // tags, and queued for retry.
                            created = IXVEVO.Helpers.ImageTagging.GetDateTaken(file);
                            tags = IXVEVO.Helpers.ImageTagging.GetTags(file, ";");
                            DBInsertEntry(filename, directory, tags, created, modified);
                        }
                        catch (IOException)
                        {
                            BusyFiles.Push(file);
                            tags = "";
                            DBInsertEntry(filename, directory, tags, modified);
                        }
                    }
                }
            }

            string[] subdirectories;
            try
            {
                // Subfolders are walked depth-first on this same thread.
                subdirectories = Directory.GetDirectories(directory);
            }
            catch
            {
                subdirectories = new string[0];
            }
            foreach (string subdir in subdirectories)
            {
                UpdateDatabaseFromFolder(subdir);
            }
        }

        /// <summary>
        /// Linear search with an exact, case-sensitive comparison against Directory + \ + Filename.
        /// When nothing matches, the out value is a default FileEntry and false is returned.
        /// </summary>
        private static bool FindFileInEntries(string file, FileEntry[] dbFiles, out FileEntry dbFileEntry)
        {
            dbFileEntry = new FileEntry();

            foreach (FileEntry item in dbFiles)
            {
                if (file == item.Directory + @"\" + item.Filename)
                {
                    dbFileEntry = item;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A directory counts as watched when any watched folder path occurs anywhere in it as a
        /// substring: C:\Pics\Trips passes for watched C:\Pics. An empty list means nothing is
        /// watched.
        /// </summary>
        private bool ExistsWithinFolders(string directory, string[] watchedFolders)
        {
            foreach (string s in watchedFolders)
            {
                if (directory.Contains(s))
                {
                    return true;
                }
            }
            return false;
        }

        private static string PrepareTagForWhere(string tag)
        {
            // Doubles quotes for a quoted Jet literal and wraps Jet LIKE wildcards in brackets. [
            // is replaced first so the brackets added afterwards are not escaped again; for
            // example, 50%[a] becomes 50[%][[]a].
            return tag.Replace("\"", "\"\"").Replace("[", "[[]").Replace("^", "[^]").Replace("#", "[#]").Replace("%", "[%]").Replace("*", "[*]").Replace("?", "[?]");
        }

        private static string PrepareTagForInsert(string tag)
        {
            // Doubles each double quote: a"b becomes a""b.
            return tag.Replace("\"", "\"\"");
        }
    }
}
