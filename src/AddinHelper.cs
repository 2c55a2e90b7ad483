/*
 * Holds the Outlook application and panel the add-in shares, and wraps the local SQLite database
 * and the mail folder in small static helpers that open a fresh SQLiteDatabase for each call.
 * isConfigurationCreated both checks for and, on request, bootstraps the schema and the default
 * CRM_CONFIG row. The e-mail helpers read and delete per-action body and zip files, either under
 * the install folder's mail subfolder or the system temp folder.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using CRMOutlook.db.model;
using CRMOutlook.ui;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace CRMOutlook
{
    /// <summary>
    /// What the add-in shares: the Outlook it was started with, its panel, its folder and the
    /// local database's housekeeping.
    /// </summary>
    public static class AddinHelper
    {
        public static Outlook.Application Application { get; set; }

        internal static CRMPanel panel;

        public static CRMPanel crmPanel()
        {
            return panel;
        }

        /// <summary>
        /// The folder of the add-in's assembly, where crmlog.config, crmlog.log and the database live.
        /// </summary>
        public static string getInstallationDir()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        /// <summary>
        /// True when the database holds the CRM_CONFIG row. Otherwise, with create, it makes every
        /// missing table and that row from the default values.
        /// </summary>
        public static bool isConfigurationCreated(bool create)
        {
            try
            {
                // A missing table throws and is logged below, while an empty table simply falls
                // through; either way the code goes on to the create branch.
                if (new SQLiteDatabase().GetDataTable("SELECT ID FROM " + CRMConfig._TNAME).Rows.Count > 0)
                    return true;
            }
            catch (Exception e)
            {
                Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "Sem configuração: " + e.Message);
            }
            // Without create, a missing or empty configuration is only reported, and nothing is
            // written.
            if (!create)
                return false;

            SQLiteDatabase db = new SQLiteDatabase();
            foreach (string table in new string[] { CRMConfig._STCREATE, CRMPreference._STCREATE, CRMAccount._STCREATE,
                CRMAccountLink._STCREATE, CRMAccountDetail._STCREATE, CRMTask._STCREATE, CRMTaskResult._STCREATE,
                CRMCampaign._STCREATE, CRMPublic._STCREATE, CRMTaskSchedule._STCREATE, CRMLeadSchedule._STCREATE,
                CRMActionSchedule._STCREATE, CRMActionEmailSchedule._STCREATE })
            {
                // Rewriting each statement to IF NOT EXISTS keeps existing tables and their rows,
                // so only the missing ones are made.
                db.ExecuteNonQuery(table.Replace("CREATE TABLE ", "CREATE TABLE IF NOT EXISTS "));
            }
            // This runs whenever the row was absent, including when the table already existed but
            // was empty.
            db.Insert(CRMConfig._TNAME, CRMConfig.getDefaultValues());
            return true;
        }

        public static int getNextID(string table)
        {
            // The next ID is one past the highest: an empty table gives IFNULL 0 + 1 = 1, and a
            // table whose highest ID is 7 gives 8.
            return Convert.ToInt32(new SQLiteDatabase().GetDataTable("SELECT IFNULL(MAX(ID), 0) + 1 FROM " + table).Rows[0][0]);
        }

        public static void dropTable(string table, string create)
        {
            SQLiteDatabase db = new SQLiteDatabase();
            // Dropping before running the given create statement discards every row, so the table
            // comes back empty.
            db.ExecuteNonQuery("DROP TABLE IF EXISTS " + table);
            db.ExecuteNonQuery(create);
        }

        public static void deleteRecord(int id, string table)
        {
            new SQLiteDatabase().Delete(table, "ID = " + id);
        }

        private static string mailDir(bool temp)
        {
            // With temp true the files sit directly in the system temp folder, otherwise in the
            // mail subfolder of the installation directory.
            return temp ? Path.GetTempPath() : Path.Combine(getInstallationDir(), "mail");
        }

        /// <summary>The body of queued e-mail action id, kept as mail\id.txt.</summary>
        public static string getEmailBodyFromFile(int id)
        {
            return File.ReadAllText(Path.Combine(mailDir(false), id + ".txt"), Encoding.UTF8);
        }

        public static void deleteEmailBodyFile(int id)
        {
            File.Delete(Path.Combine(mailDir(false), id + ".txt"));
        }

        public static byte[] getZipEmail(string name, bool temp)
        {
            return File.ReadAllBytes(Path.Combine(mailDir(temp), name + ".zip"));
        }

        public static void deleteZipEmail(string name, bool temp)
        {
            File.Delete(Path.Combine(mailDir(temp), name + ".zip"));
        }

        public static bool isOutlookConnected()
        {
            // The null check comes first, so an unset Application returns false without touching
            // Session.
            return Application != null && !Application.Session.Offline;
        }
    }
}
