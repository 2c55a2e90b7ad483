using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CRMOutlook.db.model;
using CRMOutlook.services;
using CRMOutlook.ui.form;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace CRMOutlook.Tests
{
    public class AddinTests : IDisposable
    {
        private readonly Outlook.Application outlook;
        /// <summary>
        /// Only the tests that need the CRM start a server, so this stays null in the others, and
        /// Dispose checks it before stopping.
        /// </summary>
        private CrmServer.Server server;

        public AddinTests()
        {
            outlook = TestSupport.startAddin();
        }

        public void Dispose()
        {
            // Stop closes the listener, and the server's serving thread then returns on the
            // exception that GetContext throws.
            if (server != null)
                server.Stop();
        }

        private Outlook.Items contacts()
        {
            return outlook.Session.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderContacts).Items;
        }

        /// <summary>
        /// Runs one synchronization to its end, taking the btCancel caption turning to "Fechar" as
        /// the finish. An empty txError is required, so any synchronization error fails the calling
        /// test here.
        /// </summary>
        private static void synchronize(bool fullSync)
        {
            var form = new SyncronizationForm();
            form.Show();
            form.startSync(fullSync);
            TestSupport.waitFor(() => TestSupport.control<Button>(form, "btCancel").Text == "Fechar");
            Assert.Equal("", TestSupport.control<RichTextBox>(form, "txError").Text);
            form.Close();
        }

        [Fact]
        public void StartOnAFolderWithNoDatabaseMakesItWithTheDefaultConfiguration()
        {
            // The default configuration is compared field by field, in the order Login, Password,
            // Server, Protocol, isIntegrated, inLead, inPublic.
            Assert.True(AddinHelper.isConfigurationCreated(false));
            CRMConfig config = CRMConfig.loadConfig();
            Assert.Equal(new object[] { "usuario", "senha", "servidor:porta", "HTTPS", false, true, false },
                new object[] { config.Login, config.Password, config.Server, config.Protocol, config.isIntegrated, config.inLead, config.inPublic });
            Assert.Same(outlook, AddinHelper.Application);
            // No synchronization has run yet, so the panel has no tasks to show.
            Assert.Empty(AddinHelper.crmPanel().tasksList.Items);
        }

        [Fact]
        public void TotalSynchronizationFillsTheTablesContactsListsAndPanel()
        {
            server = TestSupport.startServer();
            synchronize(true);

            Assert.Equal(6, CRMAccount.loadAccounts().Count);
            // The links come back as their plain person types, so the test expects "CONTA" and
            // "CONTATO".
            Assert.Equal(new[] { "CONTA", "CONTATO" }, CRMAccountLink.loadAccounts().Select(l => l.PersonType));
            Assert.Equal(new[] { "CNPJ", "Cidade" }, CRMAccountDetail.loadDetails(101).Select(d => d.Name));
            Assert.Equal(2, CRMCampaign.loadCampaigns().Count);
            Assert.Equal(new[] { "Proposta enviada" }, CRMTaskResult.loadResults(1, 11).Select(r => r.Description));
            Assert.Equal("TRUE", CRMPreference.getPreference("REG_ACAO_FIM_TAR").Value);

            // User1 holds the account's CRM id, which the partial test's Find on [User1] also
            // relies on.
            var maria = contacts().OfType<Outlook.ContactItem>().Single(c => c.User1 == "201");
            Assert.Equal(new[] { "Maria Souza", "maria.souza@horizonte.com.br", "maria@gmail.com", "Construtora Horizonte Ltda" },
                new[] { maria.FullName, maria.Email1Address, maria.Email2Address, maria.CompanyName });
            Assert.Equal(6, contacts().OfType<Outlook.ContactItem>().Count());
            var lists = contacts().OfType<Outlook.DistListItem>().ToDictionary(l => l.DLName,
                l => Enumerable.Range(1, l.MemberCount).Select(i => l.GetMember(i).Address).ToArray());
            Assert.Equal(new[] { "joao.pereira@paodourado.com.br", "maria.souza@horizonte.com.br" }, lists["Clientes VIP"]);
            Assert.Equal(new[] { "vendas@papelariacentral.com.br" }, lists["Fornecedores"]);

            var tasks = AddinHelper.crmPanel().tasksList.Items.Cast<ListViewItem>().Select(i => i.SubItems[0].Text + " | " + i.SubItems[1].Text);
            // Assert.Equal compares sequences, so the order of the panel's rows is part of the
            // check as well as their text.
            Assert.Equal(new[] { "Ligar para confirmar o pedido | Construtora Horizonte Ltda", "Enviar a proposta comercial | Maria Souza", "Visita técnica | Padaria Pão Dourado" }, tasks);
            Assert.Equal("Enviar a proposta comercial", Assert.Single(CRMTask.loadTasks(1)).Description);

            // A second total synchronization must reuse the existing items: the counts stay at 6
            // contacts and 2 lists.
            synchronize(true);
            Assert.Equal(6, contacts().OfType<Outlook.ContactItem>().Count());
            Assert.Equal(2, contacts().OfType<Outlook.DistListItem>().Count());
        }

        [Fact]
        public void PartialSynchronizationAddsJustTheAccountThatChanged()
        {
            server = TestSupport.startServer();
            synchronize(true);
            // Maps each account's CRM id to its local ID, so the test can tell afterwards which
            // rows were created again.
            var before = CRMAccount.loadAccounts().ToDictionary(a => a.IDCRM, a => a.ID);
            // The lead goes straight to the server. The full synchronization left this user's seen
            // mark at the server's change count, here 0, and the lead's record is stamped 1. A
            // partial getAccounts therefore returns only records stamped above 0, which is just
            // the lead.
            new syncService().registerLead("Paulo Lima", "paulo@lima.com", "", "", "(11) 90000-0000");

            synchronize(false);
            var after = CRMAccount.loadAccounts();
            var lead = Assert.Single(after, a => !before.ContainsKey(a.IDCRM));
            Assert.Equal(new[] { "Paulo Lima", "paulo@lima.com", "LEAD" }, new[] { lead.Name, lead.Email_1, lead.PersonType });
            // Every other account keeps its local ID, so the partial synchronization did not
            // re-insert them.
            Assert.All(after.Where(a => a != lead), a => Assert.Equal(before[a.IDCRM], a.ID));
            // Find gives null when no contact matches, and the pattern match turns anything that
            // is not a ContactItem into null too.
            Assert.Equal("paulo@lima.com", contacts().Find("[User1]='" + lead.IDCRM + "'") is Outlook.ContactItem c ? c.Email1Address : null);
        }

        [Fact]
        public void PreSynchronizationSendsTheQueueAndKeepsWhatTheServerRefuses()
        {
            server = TestSupport.startServer();
            // Task 999 does not exist on the server, so its close is refused with a 404. Task 801
            // exists, and result 1 must belong to its campaign and action.
            CRMTaskSchedule.scheduleTask(999, 1, "Cliente contactado", "Tarefa apagada").save();
            CRMTaskSchedule.scheduleTask(801, 1, "Cliente contactado", "Confirmado").save();
            CRMLeadSchedule.scheduleLead("paulo@lima.com", "Paulo Lima", "(11) 90000-0000", "", "").save();
            CRMActionSchedule action = CRMActionSchedule.scheduleTask(1, 1, "Proposta", true).save();
            action.saveContacts(new List<CRMActionEmailSchedule> { new CRMActionEmailSchedule("maria@gmail.com", 201) });
            // The action's body and attachment are read from the mail folder, in files named after
            // the action's ID. The six bytes written to the .zip are checked by their length at
            // the end.
            string mail = Path.Combine(AddinHelper.getInstallationDir(), "mail");
            Directory.CreateDirectory(mail);
            File.WriteAllText(Path.Combine(mail, action.ID + ".txt"), "Segue a proposta, José.");
            File.WriteAllBytes(Path.Combine(mail, action.ID + ".zip"), new byte[] { 80, 75, 5, 6, 0, 0 });

            var form = new PreSyncronizationForm();
            form.Show();
            TestSupport.control<Button>(form, "btPreCancel").PerformClick();
            TestSupport.waitFor(() => TestSupport.control<Button>(form, "btPreCancel").Text == "Concluido");
            // There is one status per queued item, and only the close of task 999 is refused.
            Assert.Equal(new[] { "Erro", "Ok", "Ok", "Ok" }, TestSupport.control<ListView>(form, "PreTasksList").Items.Cast<ListViewItem>().Select(i => i.SubItems[2].Text));
            // The text carries the server's detailedMessage for the refused task.
            Assert.Equal("\n\nTarefa: 999: A tarefa 999 não existe no CRM.", TestSupport.control<RichTextBox>(form, "txPreError").Text);
            // An error in the presynchronization keeps the synchronization from being started.
            Assert.False(form.CanStartSync);
            form.Close();

            // The refused schedule stays queued while the sent ones are removed, together with
            // their e-mail contacts and mail files.
            Assert.Equal(999, Assert.Single(CRMTaskSchedule.loadSchedules()).Task);
            Assert.Empty(CRMLeadSchedule.loadSchedules());
            Assert.Empty(CRMActionSchedule.loadSchedules());
            Assert.Empty(CRMActionEmailSchedule.loadContacts(action.ID));
            Assert.Empty(Directory.GetFiles(mail));

            // On the server, a closed task has iStatus 3.
            Assert.Equal(3, server["tasks"].Single(t => (int)t["idTask"] == 801)["iStatus"]);
            Assert.Contains(server["accounts"], a => (string)a["email1"] == "paulo@lima.com");
            var sent = Assert.Single(server["actions"]);
            Assert.Equal(new object[] { "201", "Segue a proposta, José.", 6 }, new[] { sent["idCRM"], sent["cBody"], ((byte[])sent["file"]).Length });
        }

        [Fact]
        public void AuthenticationSavesTheNewPasswordWhenTheServerAcceptsIt()
        {
            // The server is started with a password that refuses the stored one. The form must
            // open with the refusal message, and after ana123 is confirmed, authentication
            // succeeds.
            server = TestSupport.startServer(password: "antiga");
            Assert.False(new syncService().isUserAuthenticated());

            var form = new AuthenticateForm();
            form.Show();
            Assert.StartsWith("A senha armazenada foi recusada", TestSupport.control<Label>(form, "label1").Text);
            TestSupport.control<TextBox>(form, "txPassword").Text = "ana123";
            TestSupport.control<Button>(form, "btConfirm").PerformClick();

            Assert.Equal(DialogResult.OK, form.DialogResult);
            Assert.True(new syncService().isUserAuthenticated());
        }

        [Fact]
        public void ClosingTheSynchronizationWhileItRunsStopsItWithNoError()
        {
            server = TestSupport.startServer();
            string dir = AddinHelper.getInstallationDir();
            // Turns the log on through crmlog.config, clears the environment variable and deletes
            // the old log, so that only this run's lines are read below. The finally block removes
            // the config again.
            File.WriteAllText(Path.Combine(dir, "crmlog.config"), "<config><CRMLOG>true</CRMLOG></config>");
            Environment.SetEnvironmentVariable("LogCRMOutlook", null);
            File.Delete(Path.Combine(dir, "crmlog.log"));
            try
            {
                var form = new SyncronizationForm();
                form.Show();
                form.startSync(true);
                // Waits until more than three steps are listed, so that the synchronization is
                // under way when the form closes.
                TestSupport.waitFor(() => TestSupport.control<ListView>(form, "TasksList").Items.Count > 3);
                form.Close();
                var clock = System.Diagnostics.Stopwatch.StartNew();
                // Pumps messages for 2 seconds, so the closing and any work the synchronization
                // still sends to the UI thread can finish before the log is read.
                while (clock.Elapsed < TimeSpan.FromSeconds(2))
                    Application.DoEvents();
                Assert.DoesNotContain("ERROR", File.ReadAllText(Path.Combine(dir, "crmlog.log")));
                // No tasks were stored, which shows the synchronization stopped before reaching
                // them.
                Assert.Empty(CRMTask.loadTasks());
            }
            finally
            {
                File.Delete(Path.Combine(dir, "crmlog.config"));
                Environment.SetEnvironmentVariable("LogCRMOutlook", null);
            }
        }

        [Fact]
        public void SynchronizationWithTheIntegrationOffStopsWithItsMessage()
        {
            // The synchronize helper isn't used here: with the integration off, btCancel never
            // reads "Fechar", so its wait would not end.
            server = TestSupport.startServer(integrated: false);
            var form = new SyncronizationForm();
            form.Show();
            form.startSync(true);
            TestSupport.waitFor(() => TestSupport.control<RichTextBox>(form, "txError").Text == "A integração com o VALRELIN CRM não está ativa!");
            // Gives the synchronization time to write anything it still would, so that the empty
            // account check means something.
            System.Threading.Thread.Sleep(500);
            Assert.Empty(CRMAccount.loadAccounts());
            Assert.Equal("Cancelar", TestSupport.control<Button>(form, "btCancel").Text);
            form.Close();
        }
    }
}
