/*
 * Checks the add-in's local storage against a fresh database. It covers the configuration round
 * trip, lookups of accounts and links by email, updates of preferences and tasks by their key, and
 * DBManager holding commands until commit. It also checks when WriteLog writes. Every test begins
 * from the state the constructor sets up, and each test commits its writes itself before reading
 * them back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CRMOutlook.db.model;
using Xunit;

namespace CRMOutlook.Tests
{
    public class DataLayerTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test starts with the database file
        /// deleted and a new add-in started.
        /// </summary>
        public DataLayerTests()
        {
            TestSupport.startAddin();
        }

        [Fact]
        public void ConfigurationSaveRoundTrips()
        {
            CRMConfig config = CRMConfig.loadConfig();
            config.Login = "ana";
            config.Server = "crm.local:8080";
            config.Protocol = "HTTP";
            config.isIntegrated = true;
            config.inSupplier = false;
            config.save();

            // The test never sets Password or inAccount, so "senha" and true are the values
            // loadConfig gives on a fresh database, and save keeps them.
            CRMConfig loaded = CRMConfig.loadConfig();
            Assert.Equal(new object[] { "ana", "senha", "crm.local:8080", "HTTP", true, false, true },
                new object[] { loaded.Login, loaded.Password, loaded.Server, loaded.Protocol, loaded.isIntegrated, loaded.inSupplier, loaded.inAccount });
            // The stored PASSWORD column must not hold the plain text, yet loadConfig returns
            // "senha", so save must store the password in another form that loadConfig turns back.
            Assert.DoesNotContain("senha", (string)new SQLiteDatabase().GetDataTable("SELECT PASSWORD FROM " + CRMConfig._TNAME).Rows[0][0]);
        }

        [Fact]
        public void AccountsAreFoundByAnEmailWithAnApostrophe()
        {
            DBManager manager = new DBManager();
            // Each email holds an apostrophe so the saves and the lookups must cope with a quote
            // inside a value. The account keeps it in Email_1 and the link keeps it in Email_2.
            new CRMAccount { IDCRM = 7, Name = "Ana O'Neil", Email_1 = "Ana.O'Neil@x.com" }.save(true, manager);
            new CRMAccountLink { IDCRM = 8, Name = "Ana O'Neil", Email_2 = "ana.o'neil@x.com" }.save(true, manager);
            manager.commit();

            // The query has a leading space and an upper-case X, yet account 7 is found, so the
            // lookup must trim the address and ignore case.
            Assert.Equal(7, Assert.Single(CRMAccount.getAccountsByEmail(" ana.o'neil@X.com")).IDCRM);
            Assert.True(CRMAccount.isCRMAccountOnAddin("ana.o'neil@x.com"));
            Assert.Equal(8, Assert.Single(CRMAccountLink.getAccountsByEmail("ana.o'neil@x.com")).IDCRM);
            Assert.True(CRMAccountLink.isCRMAccountLinkOnAddin("ana.o'neil@x.com"));
        }

        [Fact]
        public void PreferenceSaveUpdatesAStoredName()
        {
            new CRMPreference { Name = "REG_ACAO_FIM_TAR", Value = "FALSE" }.save();
            // The second save uses the same Name, and the single row that remains must hold
            // "TRUE". So save updates the row stored under that name rather than adding one.
            CRMPreference.convertValrelinPreference(new model.preference { cName = "REG_ACAO_FIM_TAR", cDesc = "TRUE" }).save();

            Assert.Single(new SQLiteDatabase().GetDataTable("SELECT * FROM " + CRMPreference._TNAME).Rows);
            Assert.Equal("TRUE", CRMPreference.getPreference("REG_ACAO_FIM_TAR").Value);
        }

        /// <summary>
        /// Each call uses its own DBManager and commits it, always with task id 42, so later calls
        /// act on the row the earlier ones stored.
        /// </summary>
        private static void saveTask(int status, string description)
        {
            DBManager manager = new DBManager();
            CRMTask.convertValrelinTask(new model.task { idTask = 42, iStatus = status, cDesc = description, dtStart = "2026-12-14" }, 1).save(manager);
            manager.commit();
        }

        [Fact]
        public void TaskSaveUpdatesAStoredTaskAndDeletesOneWhoseStatusIs3()
        {
            saveTask(1, "Ligar");
            // Status 3 saved over the stored status-1 task keeps the row and replaces its
            // description.
            saveTask(3, "Ligar de novo");
            Assert.Equal("Ligar de novo", Assert.Single(CRMTask.loadTasks()).Description);

            // Saving status 3 again, over the stored status-3 row, leaves loadTasks empty.
            saveTask(3, "Ligar de novo");
            Assert.Empty(CRMTask.loadTasks());
        }

        [Fact]
        public void DBManagerWritesOnlyOnCommit()
        {
            DBManager manager = new DBManager();
            manager.addInsertCommand(CRMCampaign._TNAME, new Dictionary<String, String> { { "ID_CRM", "1" }, { "C_NAME", "Renovação" } });
            manager.addInsertCommand(CRMCampaign._TNAME, new Dictionary<String, String> { { "ID_CRM", "2" }, { "C_NAME", "O'Brien" } });
            manager.addUpdateCommand(CRMCampaign._TNAME, new Dictionary<String, String> { { "C_NAME", "Lançamento" } }, "ID_CRM = '1'");
            // Nothing is visible before commit. Commit then runs the queued commands in order, so
            // the update renames campaign 1 after its insert. The accents and the apostrophe come
            // back unchanged.
            Assert.Empty(CRMCampaign.loadCampaigns());

            manager.commit();
            Assert.Equal(new[] { "Lançamento", "O'Brien" }, CRMCampaign.loadCampaigns().ConvertAll(c => c.Name));
        }

        [Fact]
        public void WriteLogWritesOnlyWhenTheConfigSaysTrue()
        {
            string dir = AddinHelper.getInstallationDir();
            string log = Path.Combine(dir, "crmlog.log");
            // A malformed config ("true</CRMLOG>") leaves logging off and throws nothing.
            foreach (string state in new[] { "false", "true</CRMLOG>", "TRUE" })
            {
                File.Delete(log);
                File.WriteAllText(Path.Combine(dir, "crmlog.config"), "<config><CRMLOG>" + state + "</CRMLOG></config>");
                // The variable is cleared before each call so it is unset in every case.
                Environment.SetEnvironmentVariable("LogCRMOutlook", null);
                Addin.WriteLog("Teste", "metodo", "mensagem " + state);
                // Of the three states, only "TRUE" creates the log file.
                Assert.Equal(state == "TRUE", File.Exists(log));
            }
            Assert.Contains("Teste.metodo - LOG: mensagem TRUE", File.ReadAllText(log));
            // Removing the config and the log afterwards leaves logging off for later tests.
            File.Delete(Path.Combine(dir, "crmlog.config"));
            Environment.SetEnvironmentVariable("LogCRMOutlook", null);
            File.Delete(log);
        }
    }
}
