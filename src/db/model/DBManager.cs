/*
 * Collects insert, update and delete statements and runs them, in the order they were added, on
 * one connection inside a single transaction when commit is called. Each statement's SQL text is
 * built by SQLiteDatabase at the moment it is added, while its values are bound as parameters only
 * at commit.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace CRMOutlook.db.model
{
    /// <summary>
    /// Queues writes and runs them in one transaction on commit; nothing queued is visible before.
    /// </summary>
    public class DBManager
    {
        private readonly List<KeyValuePair<String, Dictionary<String, String>>> commands = new List<KeyValuePair<String, Dictionary<String, String>>>();

        public void addInsertCommand(String tableName, Dictionary<String, String> data)
        {
            commands.Add(new KeyValuePair<String, Dictionary<String, String>>(SQLiteDatabase.insertSql(tableName, data), data));
        }

        public void addUpdateCommand(String tableName, Dictionary<String, String> data, String where)
        {
            commands.Add(new KeyValuePair<String, Dictionary<String, String>>(SQLiteDatabase.updateSql(tableName, data, where), data));
        }

        public void addDeleteCommand(String tableName, String where)
        {
            commands.Add(new KeyValuePair<String, Dictionary<String, String>>(SQLiteDatabase.deleteSql(tableName, where), null));
        }

        public void commit()
        {
            using (SQLiteConnection cnn = new SQLiteDatabase().open())
            using (SQLiteTransaction transaction = cnn.BeginTransaction())
            {
                foreach (KeyValuePair<String, Dictionary<String, String>> command in commands)
                    SQLiteDatabase.execute(cnn, command.Key, command.Value);
                // If any statement throws, the transaction is disposed without Commit, which rolls
                // back every queued write. The Clear below is then skipped, so the queue still
                // holds them.
                transaction.Commit();
            }
            commands.Clear();
        }
    }
}
