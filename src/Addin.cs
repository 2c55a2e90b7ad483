using System;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Data.SQLite;
using System.Web.Script.Serialization;
using Ionic.Zip;
using System.IO;

namespace CRMOutlook
{
    public class Addin
    {
        #region methods
        /// <summary>
        /// Called by Outlook when it loads the add-in: keeps its Application, makes the local
        /// database on the first run and makes the CRM panel that Outlook shows.
        /// </summary>
        public void start(Microsoft.Office.Interop.Outlook.Application application)
        {
            AddinHelper.Application = application;
            AddinHelper.isConfigurationCreated(true);
            AddinHelper.panel = new ui.CRMPanel();
        }

        /// <summary>Ribbon command Configurar.</summary>
        public void configure()
        {
            using (ui.form.ConfigurationForm form = new ui.form.ConfigurationForm())
            {
                form.ShowDialog();
            }
        }

        /// <summary>
        /// Ribbon commands Sincronizar parcial (false) and total (true): a refused stored password
        /// is asked again, queued items are sent first, then the synchronization runs.
        /// </summary>
        public void synchronize(bool fullSync)
        {
            if (!new services.syncService().isUserAuthenticated())
            {
                using (ui.form.AuthenticateForm form = new ui.form.AuthenticateForm())
                {
                    if (form.ShowDialog() != DialogResult.OK)
                        return;
                }
            }
            if (db.model.CRMTaskSchedule.hasTaskSchedules() || db.model.CRMLeadSchedule.hasLeadSchedules() || db.model.CRMActionSchedule.hasActionSchedules())
            {
                using (ui.form.PreSyncronizationForm form = new ui.form.PreSyncronizationForm())
                {
                    form.ShowDialog();
                    if (!form.CanStartSync)
                        return;
                }
            }
            ui.form.SyncronizationForm sync = new ui.form.SyncronizationForm();
            sync.Show();
            sync.startSync(fullSync);
        }

        /// <summary>
        /// Appends one line to crmlog.log in the installation folder when logging is enabled, and
        /// never throws: a failed write is retried once with the error text and then dropped.
        /// </summary>
        public static void WriteLog(string className, string methodName, string message)
        {
            // The process environment variable caches the setting, so the config file is read at
            // most once per process; its value is only ever "true" or "false".
            string envKeyLog = "LogCRMOutlook";
            if (Environment.GetEnvironmentVariable(envKeyLog) == null)
            {
                // Set to "false" before reading, so a missing, malformed or unreadable config
                // leaves logging off and is not retried.
                Environment.SetEnvironmentVariable(envKeyLog, "false");
                string logPath = AddinHelper.getInstallationDir() + "\\crmlog.config";
                if (System.IO.File.Exists(logPath))
                {
                    try
                    {
                        System.Xml.XmlDocument document = new System.Xml.XmlDocument();
                        // With no resolver, loading the document fetches no external DTDs or entities.
                        document.XmlResolver = null;
                        document.Load(logPath);
                        System.Xml.XmlNode logState = document.GetElementsByTagName("CRMLOG")[0];
                        // Only the first CRMLOG element counts, compared case-insensitively.
                        if (logState != null && logState.InnerText.ToLower() == "true")
                        {
                            Environment.SetEnvironmentVariable(envKeyLog, "true");
                        }
                    }
                    catch (Exception)
                    {
                        //Ignore: logging stays off
                    }
                }
            }

            try
            {
                if (Environment.GetEnvironmentVariable(envKeyLog) == "true")
                {
                    //Generate log in the installation directory
                    string logPath = AddinHelper.getInstallationDir() + "\\crmlog.log";
                    //Write the log with time and information
                    System.IO.File.AppendAllText(logPath, string.Format("{0}{1} {2}.{3} - LOG: {4}",
                        "\r\n", DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss"), className, methodName, message));
                }
            }
            catch (Exception e)
            {
                //Generate log in the installation directory
                try
                {
                    string logPath = AddinHelper.getInstallationDir() + "\\crmlog.log";
                    //Write the log with time and information
                    System.IO.File.AppendAllText(logPath, string.Format("{0}{1} {2}.{3} - ERROR: {4}",
                        "\r\n", DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss"), className, methodName, message + " - " + e.InnerException + " - " + e.Message));

                }
                catch
                {
                    //Ignore
                }
            }
        }
        #endregion
    }
} //end of root namespace
