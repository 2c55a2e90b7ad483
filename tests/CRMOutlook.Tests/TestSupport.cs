using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using CRMOutlook.db.model;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

// The tests share the add-in's database file.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CRMOutlook.Tests
{
    static class TestSupport
    {
        /// <summary>Outlook's part: a new Outlook starts the add-in on a folder with no database.</summary>
        public static Outlook.Application startAddin()
        {
            File.Delete(Path.Combine(AddinHelper.getInstallationDir(), "crmoutlook.db"));
            var outlook = new Outlook.Application();
            new Addin().start(outlook);
            return outlook;
        }

        /// <summary>The CRM server stand-in on a free port, and the stored configuration pointed at it.</summary>
        public static CrmServer.Server startServer(string login = "ana", string password = "ana123", bool integrated = true)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var server = new CrmServer.Server(File.ReadAllText(Path.Combine(AddinHelper.getInstallationDir(), "data.json")));
            server.Start(port);
            CRMConfig config = CRMConfig.loadConfig();
            config.Server = "localhost:" + port;
            config.Protocol = "HTTP";
            config.Login = login;
            config.Password = password;
            config.isIntegrated = integrated;
            config.inPublic = true;
            config.save();
            return server;
        }

        /// <summary>Runs the window's messages until the condition holds.</summary>
        public static void waitFor(Func<bool> condition)
        {
            var clock = Stopwatch.StartNew();
            while (!condition() && clock.Elapsed < TimeSpan.FromSeconds(60))
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
            Assert.True(condition());
        }

        public static T control<T>(Form form, string name)
        {
            return (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }
    }
}
