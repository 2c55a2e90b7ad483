/*
 * Runs SQL against crmoutlook.db in the installation folder, opening a new connection for each
 * call. The static builders make INSERT, UPDATE and DELETE text from a table name, the keys of a
 * column-to-value map and a WHERE text. The static execute binds each map entry as an @key
 * parameter. DBManager uses the same builders and execute to run many statements on one
 * connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;

namespace CRMOutlook.db.model
{
    /// <summary>
    /// The add-in's local database, a file in the installation folder. Each call opens its own
    /// connection; values go in as parameters and a failure throws to the caller.
    /// </summary>
    class SQLiteDatabase
    {
        private readonly string dbConnection;

        public SQLiteDatabase()
        {
            dbConnection = "Data Source=" + Path.Combine(AddinHelper.getInstallationDir(), "crmoutlook.db");
        }

        /// <summary>
        /// The connection is returned already open, and the caller owns it and must dispose it.
        /// </summary>
        public SQLiteConnection open()
        {
            SQLiteConnection cnn = new SQLiteConnection(dbConnection);
            cnn.Open();
            return cnn;
        }

        public DataTable GetDataTable(string sql)
        {
            DataTable dt = new DataTable();
            using (SQLiteConnection cnn = open())
            using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(sql, cnn))
            {
                adapter.Fill(dt);
            }
            return dt;
        }

        public int ExecuteNonQuery(string sql, Dictionary<String, String> data = null)
        {
            using (SQLiteConnection cnn = open())
            {
                // Returns the number of rows the statement changed.
                return execute(cnn, sql, data);
            }
        }

        public void Insert(String tableName, Dictionary<String, String> data)
        {
            ExecuteNonQuery(insertSql(tableName, data), data);
        }

        /// <summary>An update that matches no row is no error.</summary>
        public void Update(String tableName, Dictionary<String, String> data, String where)
        {
            ExecuteNonQuery(updateSql(tableName, data, where), data);
        }

        public void Delete(String tableName, String where)
        {
            ExecuteNonQuery(deleteSql(tableName, where));
        }

        internal static int execute(SQLiteConnection cnn, string sql, Dictionary<String, String> data)
        {
            using (SQLiteCommand cmd = new SQLiteCommand(sql, cnn))
            {
                if (data != null)
                    foreach (KeyValuePair<String, String> val in data)
                        cmd.Parameters.AddWithValue("@" + val.Key, (object)val.Value ?? DBNull.Value);
                return cmd.ExecuteNonQuery();
            }
        }

        internal static string insertSql(String tableName, Dictionary<String, String> data)
        {
            // Columns and parameter names come from the same Keys, so they stay paired. Table t
            // with keys a and b gives "INSERT INTO t (a, b) VALUES (@a, @b);".
            return "INSERT INTO " + tableName + " (" + String.Join(", ", data.Keys) + ") VALUES (" + String.Join(", ", data.Keys.Select(k => "@" + k)) + ");";
        }

        internal static string updateSql(String tableName, Dictionary<String, String> data, String where)
        {
            // Keys a and b with where "id = 1" give "UPDATE t SET a = @a, b = @b WHERE id = 1;".
            // The where text goes in as it is, not as a parameter.
            return "UPDATE " + tableName + " SET " + String.Join(", ", data.Keys.Select(k => k + " = @" + k)) + " WHERE " + where + ";";
        }

        internal static string deleteSql(String tableName, String where)
        {
            // Table t with where "id = 1" gives "DELETE FROM t WHERE id = 1;".
            return "DELETE FROM " + tableName + " WHERE " + where + ";";
        }
    }
}
