/*
 * Keeps optimizer entries and settings in a SQLite database with two tables: StudioOpt (Id,
 * Optimizer, Meta) and Settings (Id, Key, Value). Init must run first. It picks either a file
 * under %APPDATA%\AlmeNia or an in-memory database, opens the one connection held in conn, and
 * creates the tables when StudioOpt is missing. Every later method builds a command on that shared
 * connection. On SQLiteException a method prints the message and returns its default: -1 for ids,
 * 0 for counts, null for single reads, or an empty list. Close and Dispose release the connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using AlmeNia.OnAir.Library.Optimizers;

namespace AlmeNia.OnAir.Library.Persist {
    public class SqlLitePersistence : Persistence, IDisposable {
        const string TableName = "StudioOpt";
        const string SettingsTable = "Settings";
        /// <summary>
        /// The environment variable is expanded in Init, not here.
        /// </summary>
        const string DBDIRECTORY = "%APPDATA%\\AlmeNia";
        const string DBNAME = "OnAir.sqlite";
        private const string DBConnString = "Data Source={0};";

        private string DbPath;
        private string DbFileName;
        private string DbSource;
        private SQLiteConnection conn = null;
        /// <summary>
        /// With ":memory:" the database exists only while this connection stays open, so Close
        /// discards every entry and setting.
        /// </summary>
        private bool inMemory = false;

        public SqlLitePersistence() {
        }

        /// <summary>
        /// Only the file case sets DbPath and DbFileName, and the directory check is skipped for
        /// in-memory use. If Open fails, no table check or creation happens.
        /// </summary>
        public void Init(bool inMemory = false) {
            this.inMemory = inMemory;

            if (!inMemory) {
                DbPath = Environment.ExpandEnvironmentVariables(DBDIRECTORY);
                DbFileName = Path.Combine(DbPath, DBNAME);
                DbSource = string.Format(DBConnString, DbFileName);
            }
            else {
                DbSource = string.Format(DBConnString, ":memory:");
            }

            // The directory must exist before opening, because SQLite creates the database file
            // but not its folder.
            if (!inMemory && !Directory.Exists(DbPath)) {
                Directory.CreateDirectory(DbPath);
            }



            if (Open()) {
                // Only StudioOpt is checked, so an existing StudioOpt is taken to mean Settings
                // exists as well.
                if (!AreTablesCreated()) {
                    CreateTable();
                }
            }
        }
        /// <summary>
        /// Replaces conn with a new connection on every call. On failure it sets conn to null and
        /// returns false.
        /// </summary>
        private bool Open() {
            conn = new SQLiteConnection(DbSource);
            try {
                conn.Open();
            }
            catch (SQLiteException e) {
                Console.WriteLine(e.Message);
                conn = null;
            }
            return conn != null;
        }
        private bool AreTablesCreated() {
            bool result = false;
            try {
                // The table name is placed into the SQL text with string.Format because SQL
                // parameters can only carry values, not identifiers.
                string sql = string.Format("SELECT name FROM sqlite_master WHERE type = 'table' AND name = '{0}'", TableName);
                using var cmd = new SQLiteCommand(sql, conn);
                using SQLiteDataReader r = cmd.ExecuteReader();
                if (r != null && r.HasRows) {
                    result = true;
                }
            }
            catch (Exception) {

            }
            return result;
        }
        public void Close() {
            if (conn != null) {
                conn.Close();
                conn = null;
            }
        }
        private void CreateTable() {
            try {
                // AUTOINCREMENT keeps ids from being reused after deletes. The Optimizer column
                // holds the key passed in, for example "Animations:FxValue".
                string sql = string.Format("CREATE TABLE {0} (Id INTEGER PRIMARY KEY AUTOINCREMENT, Optimizer VARCHAR(64), Meta TEXT)", TableName);
                using DbCommand cmd = conn.CreateCommand();
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();

                // SQLite does not enforce the VARCHAR lengths, so longer keys or values are still
                // stored.
                sql = string.Format("CREATE TABLE {0} (Id INTEGER PRIMARY KEY AUTOINCREMENT, Key VARCHAR(64), Value VARCHAR(64))", SettingsTable);
                using DbCommand cmd2 = conn.CreateCommand();
                cmd2.CommandText = sql;
                cmd2.ExecuteNonQuery();

            }
            catch (Exception e) {
                Console.WriteLine(e.Message);
            }
        }
        /// <summary>
        /// Matches Optimizer exactly and returns only the first row as (Id, Meta). It returns null
        /// when no row matches or on error.
        /// </summary>
        public Tuple<int, string> ReadEntry(string key) {
            Tuple<int, string> result = null;
            try {
                using SQLiteCommand cmd = conn.CreateCommand();
                cmd.CommandText = string.Format("SELECT Id,Meta FROM {0} WHERE Optimizer=@key", TableName);
                cmd.Parameters.Add("@key", DbType.String).Value = key;
                using SQLiteDataReader r = cmd.ExecuteReader();
                // FieldCount 2 confirms that both Id and Meta came back before they are read by
                // index.
                if (r != null && r.FieldCount == 2) {
                    if (r.Read()) {
                        int id = r.GetInt32(0);
                        string meta = r.GetString(1);
                        result = new Tuple<int, string>(id, meta);
                    }
                }
            }
            catch (SQLiteException e) {
                Console.WriteLine(e.Message);
            }
            return result;
        }

        /// <summary>
        /// Collects Meta from every row with this key. The list is empty when none match or on
        /// error.
        /// </summary>
        public IList<string> ReadEntries(string key) {
            IList<string> result = new List<string>();
            try {
                using SQLiteCommand cmd = conn.CreateCommand();
                cmd.CommandText = string.Format("SELECT Meta FROM {0} WHERE Optimizer=@key", TableName);
                cmd.Parameters.Add("@key", DbType.String).Value = key;
                using SQLiteDataReader r = cmd.ExecuteReader();
                if (r != null) {
                    while (r.Read()) {
                        string meta = r.GetString(0);
                        result.Add(meta);
                    }
                }
            }
            catch (SQLiteException e) {
                Console.WriteLine(e.Message);
            }
            return result;
        }



        /// <summary>
        /// Example: the first call with ("Animations:MinMax", "1") inserts a row and returns its
        /// new id, say 7. A later call with "0" updates row 7 and returns 7. When several rows
        /// share a key, only the first one ReadEntry finds is updated. If the UPDATE changes no
        /// row, the result is -1.
        /// </summary>
        public int UpsertEntry(string optimizerName, string meta) {
            int idValue = -1;
            try {
                using SQLiteCommand cmd = conn.CreateCommand();

                Tuple<int, string> existing = ReadEntry(optimizerName);
                if (existing != null) {
                    cmd.CommandText = string.Format("UPDATE {0} SET Meta=@meta WHERE Id=@id;", TableName);
                    cmd.Parameters.Add("@id", DbType.Int32).Value = existing.Item1;
                    cmd.Parameters.Add("@meta", DbType.String).Value = meta;
                    if (cmd.ExecuteNonQuery() != 0) {
                        idValue = existing.Item1;
                    }
                }
                else {
                    // The batch runs both statements. ExecuteScalar returns the first column of
                    // the first row produced, which is the id from last_insert_rowid().
                    cmd.CommandText = string.Format("INSERT INTO {0}(Optimizer,Meta) VALUES(@key,@meta);SELECT last_insert_rowid()", TableName);
                    cmd.Parameters.Add("@key", DbType.String).Value = optimizerName;
                    cmd.Parameters.Add("@meta", DbType.String).Value = meta;
                    idValue = Convert.ToInt32(cmd.ExecuteScalar());
                }
            }
            catch (SQLiteException e) {
                Console.WriteLine(e.Message);
            }
            return idValue;
        }
        /// <summary>
        /// Always inserts, so repeated calls with the same key create separate rows, and ReadEntry
        /// later sees only the first.
        /// </summary>
        public int WriteEntry(string optimizerName, string meta) {
            int idValue = -1;
            try {
                using SQLiteCommand cmd = conn.CreateCommand();
                cmd.CommandText = string.Format("INSERT INTO {0}(Optimizer,Meta) VALUES(@optimizer,@meta);SELECT last_insert_rowid()", TableName);
                cmd.Parameters.Add("@optimizer", DbType.String).Value = optimizerName;
                cmd.Parameters.Add("@meta", DbType.String).Value = meta;
                idValue = Convert.ToInt32(cmd.ExecuteScalar());
            }
            catch (SQLiteException e) {
                Console.WriteLine(e.Message);
            }
            return idValue;
        }

        /// <summary>
        /// Returns the number of rows deleted for that exact Optimizer key. Keys with a ":" suffix
        /// do not match.
        /// </summary>
        public int RemoveEntries(string optimizerName) {
            int result = 0;
            try {
                using SQLiteCommand cmd = conn.CreateCommand();
                cmd.CommandText = string.Format("DELETE FROM {0} WHERE Optimizer=@optName", TableName);
                cmd.Parameters.Add("@optName", DbType.String).Value = optimizerName;
                result = cmd.ExecuteNonQuery();
            }
            catch (SQLiteException e) {
                Console.WriteLine(e.Message);
            }
            return result;
        }
        public int RemoveEntry(int itemId) {
            int result = 0;
            try {
                using SQLiteCommand cmd = conn.CreateCommand();
                cmd.CommandText = string.Format("DELETE FROM {0} WHERE Id=@id", TableName);
                cmd.Parameters.Add("@id", DbType.Int32).Value = itemId;
                result = cmd.ExecuteNonQuery();
            }
            catch (SQLiteException e) {
                Console.WriteLine(e.Message);
            }
            return result;

        }
        /// <summary>
        /// Only acts when PersistId is above 0. It deletes that single row and clears PersistId
        /// only if a row was actually removed.
        /// </summary>
        public int RemoveEntry(OptItem optitem) {
            int result = 0;
            if (optitem.PersistId>0) {
                result = RemoveEntry(optitem.PersistId);
                if (result>0) {
                    optitem.ClearPersistId();
                }
            }
            return result;
        }
        /// <summary>
        /// Deletes only rows where both the optimizer key and the meta text match exactly, and
        /// returns the count.
        /// </summary>
        public int RemoveEntry(string optName,string meta) {
            int result = 0;
            try {
                using SQLiteCommand cmd = conn.CreateCommand();
                cmd.CommandText = string.Format("DELETE FROM {0} WHERE Optimizer = @opt AND Meta = @meta", TableName);
                cmd.Parameters.Add("@opt", DbType.String).Value = optName;
                cmd.Parameters.Add("@meta", DbType.String).Value = meta;
                result = cmd.ExecuteNonQuery();
            }
            catch (SQLiteException e) {
                Console.WriteLine(e.Message);
            }
            return result;

        }

        /// <summary>
        /// Example: "Animations" becomes "Animations%", which matches "Animations:FxValue" and
        /// every other key starting with that text. LIKE in SQLite ignores ASCII case by default,
        /// and any % or _ inside the prefix also acts as a wildcard.
        /// </summary>
        public int RemovePrefixEntries(string prefixKey) {
            int result = 0;
            try {
                string searchKey = prefixKey + "%";
                using SQLiteCommand cmd = conn.CreateCommand();
                cmd.CommandText = string.Format("DELETE FROM {0} WHERE Optimizer LIKE @searchKey", TableName);
                cmd.Parameters.Add("@searchKey", DbType.String).Value = searchKey;
                result = cmd.ExecuteNonQuery();
            }
            catch (SQLiteException e) {
                Console.WriteLine(e.Message);
            }
            return result;
        }
        /// <summary>
        /// Same prefix matching as RemovePrefixEntries, applied to the Key column of Settings.
        /// </summary>
        public int RemovePrefixSettings(string prefixKey) {
            int result = 0;
            try {
                string searchKey = prefixKey + "%";
                using SQLiteCommand cmd = conn.CreateCommand();
                cmd.CommandText = "DELETE FROM Settings WHERE Key LIKE @searchKey";
                cmd.Parameters.Add("@searchKey", DbType.String).Value = searchKey;
                result = cmd.ExecuteNonQuery();
            }
            catch (SQLiteException e) {
                Console.WriteLine(e.Message);
            }
            return result;
        }
        /// <summary>
        /// Always inserts, so the same key can end up on several rows, and ReadSetting returns the
        /// first of them.
        /// </summary>
        public int WriteSetting(string key, string val) {
            int idValue = -1;
            try {
                using SQLiteCommand cmd = conn.CreateCommand();
                cmd.CommandText = "INSERT INTO Settings(Key,Value) VALUES(@key,@value);SELECT last_insert_rowid()";
                cmd.Parameters.Add("@key", DbType.String).Value = key;
                cmd.Parameters.Add("@value", DbType.String).Value = val;
                idValue = Convert.ToInt32(cmd.ExecuteScalar());
            }
            catch (SQLiteException e) {
                Console.WriteLine(e.Message);
            }
            return idValue;
        }
        /// <summary>
        /// Works like UpsertEntry but on Settings: it updates the first row ReadSetting finds, or
        /// inserts one. Writing Key again leaves it unchanged, since it is the same key that was
        /// used for the match.
        /// </summary>
        public int UpsertSetting(string key, string val) {
            int idValue = -1;
            try {
                using SQLiteCommand cmd = conn.CreateCommand();

                Tuple<int, string> existing = ReadSetting(key);
                if (existing != null) {
                    cmd.CommandText = "UPDATE Settings SET Key=@key,Value=@value WHERE Id=@id;";
                    cmd.Parameters.Add("@id", DbType.Int32).Value = existing.Item1;
                    cmd.Parameters.Add("@key", DbType.String).Value = key;
                    cmd.Parameters.Add("@value", DbType.String).Value = val;
                    if (cmd.ExecuteNonQuery() != 0) {
                        idValue = existing.Item1;
                    }
                }
                else {
                    cmd.CommandText = "INSERT INTO Settings(Key,Value) VALUES(@key,@value);SELECT last_insert_rowid()";
                    cmd.Parameters.Add("@key", DbType.String).Value = key;
                    cmd.Parameters.Add("@value", DbType.String).Value = val;
                    idValue = Convert.ToInt32(cmd.ExecuteScalar());
                }
            }
            catch (SQLiteException e) {
                Console.WriteLine(e.Message);
            }
            return idValue;
        }
        /// <summary>
        /// Returns (Id, Value) for the first row whose Key matches exactly, or null if none
        /// matches.
        /// </summary>
        public Tuple<int, string> ReadSetting(string key) {
            Tuple<int, string> result = null;
            try {
                using SQLiteCommand cmd = conn.CreateCommand();
                cmd.CommandText = "SELECT Id,Value FROM Settings WHERE Key=@key";
                cmd.Parameters.Add("@key", DbType.String).Value = key;
                using SQLiteDataReader r = cmd.ExecuteReader();
                if (r != null && r.FieldCount==2) {
                    if (r.Read()) {
                        int oid = r.GetInt32(0);
                        string val = r.GetString(1);
                        result = new Tuple<int, string>(oid, val);
                    }
                }
            }
            catch (SQLiteException e) {
                Console.WriteLine(e.Message);
            }
            return result;
        }
        /// <summary>
        /// Returns the matching key names, not their values.
        /// </summary>
        public IList<string> ReadPrefixSettings(string prefixKey) {
            IList<string> result = new List<string>();
            try {
                string searchKey = prefixKey + "%";
                using SQLiteCommand cmd = conn.CreateCommand();
                cmd.CommandText = "SELECT Key FROM Settings WHERE Key LIKE @searchKey";
                cmd.Parameters.Add("@searchKey", DbType.String).Value = searchKey;
                using SQLiteDataReader r = cmd.ExecuteReader();
                while (r.Read()) {
                    string key = r.GetString(0);
                    result.Add(key);
                }
            }
            catch (SQLiteException e) {
                Console.WriteLine(e.Message);
            }
            return result;
        }
        public int RemoveSetting(string key) {
            int result = 0;
            try {
                using SQLiteCommand cmd = conn.CreateCommand();
                cmd.CommandText = "DELETE FROM Settings WHERE Key=@key";
                cmd.Parameters.AddWithValue("@key", key);
                result = cmd.ExecuteNonQuery();
            }
            catch (SQLiteException e) {
                Console.WriteLine(e.Message);
            }

            return result;
        }


        /// <summary>
        /// Close sets conn to null, so calls after the first do nothing.
        /// </summary>
        public void Dispose() {
            Close();
        }
    }
}
