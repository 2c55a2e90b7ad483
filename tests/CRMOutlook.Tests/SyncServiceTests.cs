/*
 * Runs syncService against a local CRM server that each test starts and stops. The stored
 * configuration points at that server with the login ana/ana123, so a syncService built with no
 * arguments uses it. The tests cover authentication and the server probe. They also cover full and
 * incremental account pulls, lead registration, closing tasks and registering actions, including
 * the exceptions that carry the server's messages.
 */
using System;
using System.Linq;
using CRMOutlook.model;
using CRMOutlook.services;
using Xunit;

namespace CRMOutlook.Tests
{
    public class SyncServiceTests : IDisposable
    {
        private readonly CrmServer.Server server;

        public SyncServiceTests()
        {
            TestSupport.startAddin();
            // startServer picks a free port and saves the configuration with that port, so it must
            // run after startAddin has reset the database.
            server = TestSupport.startServer();
        }

        public void Dispose()
        {
            // xUnit calls Dispose after each test, so each test gets and frees its own server.
            server.Stop();
        }

        [Fact]
        public void AuthenticatesOnlyAUserOfTheServer()
        {
            Assert.True(new syncService().isUserAuthenticated());
            Assert.False(new syncService().authenticateUser("ana", "errada"));
        }

        [Fact]
        public void IsValidServerProbesTheLoginPage()
        {
            Assert.True(new syncService().isValidServer());
            // Nothing listens on localhost port 1, so the probe fails and returns false rather
            // than throwing.
            Assert.False(new syncService("HTTP", "localhost:1").isValidServer());
        }

        [Fact]
        public void GetAccountsReturnsTheSelectedTypesAndAPartialCallWhatChanged()
        {
            // With the last argument true, the call returns the whole selection: ids 201, 202, 401
            // and 602 in that order.
            var accounts = new syncService().getAccounts(false, true, false, true, true).ToList();
            Assert.Equal(new[] { "201", "202", "401", "602" }, accounts.Select(a => a.idCRM));
            Assert.Equal("Maria Souza/$/Maria", accounts[0].fullName);

            var service = new syncService();
            // With the last argument false, the call returns only what changed since this
            // instance's previous call. It returns nothing first, and then only the lead
            // registered in between.
            Assert.Empty(service.getAccounts(true, true, true, true, false));
            // An empty string means the lead was accepted.
            Assert.Equal("", service.registerLead("Paulo Lima", "paulo@lima.com", "(11) 3000-0000", "", "(11) 90000-0000"));
            var changed = Assert.Single(service.getAccounts(true, true, true, true, false));
            Assert.Equal(new[] { "Paulo Lima/$/Paulo Lima", "paulo@lima.com", "LEAD" }, new[] { changed.fullName, changed.email1, changed.pType });
        }

        [Fact]
        public void RegisterLeadOfAKnownEmailReturnsTheServersMessage()
        {
            // The email differs only in case from Carla Mendes's, and the reply names her. The
            // follow-up full pull shows that no "Outra" account was created.
            Assert.Contains("Carla Mendes", new syncService().registerLead("Outra Carla", "CARLA.MENDES@gmail.com", "", "", ""));
            Assert.DoesNotContain(new syncService().getAccounts(false, false, true, false, true), a => a.fullName.StartsWith("Outra"));
        }

        [Fact]
        public void CloseTaskThrowsTheServersDetailedMessageOrElseItsMessage()
        {
            var service = new syncService();
            Assert.Equal(3, service.getTasks(false).Count());
            // Failures come back as a plain Exception whose Message is the server's text.
            Assert.Equal("A tarefa 999 não existe no CRM.", Assert.Throws<Exception>(() => service.closeTask(999, 1, "")).Message);
            Assert.Equal("O resultado 3 não pertence à campanha e à ação da tarefa 801.", Assert.Throws<Exception>(() => service.closeTask(801, 3, "")).Message);
            Assert.True(service.closeTask(801, 2, "Não atendeu"));
            // A task closed with result 2 now has iStatus 3. The second incremental pull returns
            // only that task.
            Assert.Equal(3, service.getTasks(false).Single().iStatus);
        }

        [Fact]
        public void RegisterActionAnswersForEachContact()
        {
            var service = new syncService();
            mailAction[] replies = service.registerAction(new action
            {
                iCamp = 1, iType = 1, cSubject = "Proposta", cBody = "Segue a proposta.", file = Convert.ToBase64String(new byte[] { 80, 75, 5, 6 }),
                ttOutlookActionEmail = new[] { new mailAction { cEmail = "maria@gmail.com" }, new mailAction { cEmail = "ninguem@x.com" } }
            });
            // The replies come one per contact, in request order. A known email gets its account
            // id, and an unknown one gets an empty id and the server's message.
            Assert.Equal(new[] { "201", "" }, replies.Select(r => r.cID));
            Assert.Equal(new[] { "", "Nenhuma conta do CRM tem o e-mail ninguem@x.com." }, replies.Select(r => r.cMesage));
            // An unknown campaign throws even with no contacts, so the campaign check does not
            // depend on the contact list.
            Assert.Equal("A campanha 9 não existe no CRM.", Assert.Throws<Exception>(() => service.registerAction(new action { iCamp = 9, ttOutlookActionEmail = new mailAction[0] })).Message);
        }
    }
}
