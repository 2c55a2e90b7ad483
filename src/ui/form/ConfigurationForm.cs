/*
 * Edits the full CRM connection and sync settings: server, protocol, credentials, which record
 * types to sync and whether integration is on. The constructor loads the saved config when one
 * exists, otherwise it starts from a fresh one with HTTP selected, and then shows the install
 * folder and a build stamp. Ok runs testConnection and, only on success, copies the controls back
 * into crmConfig, saves it and closes. The Testar button runs the same check without saving.
 * enableComponents locks the controls while a check runs.
 */
using System;
using System.Windows.Forms;

namespace CRMOutlook.ui.form {
    public partial class ConfigurationForm : Form {
        private db.model.CRMConfig crmConfig;

        public ConfigurationForm() {
            InitializeComponent();

            // Without saved settings the fields keep their designer defaults (all sync boxes and
            // integration checked, public unchecked). The protocol is set here because the
            // drop-down list would otherwise start with no selection.
            if (AddinHelper.isConfigurationCreated(false)) {
                loadConfiguration();
            } else {
                crmConfig = new db.model.CRMConfig();
                cbProtocol.SelectedItem = "HTTP";
            }

            txtPath.Text = AddinHelper.getInstallationDir();

            Version asmVer = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            // Reads the version as a build stamp: Build counts days after the base day set here,
            // and Revision counts two-second units since midnight. For example, Revision 1800 adds
            // 3600 seconds, which puts the time at 01:00.
            DateTime compileDate = new DateTime(2000, 1, 1).AddDays(asmVer.Build).AddSeconds(asmVer.Revision * 2);

            lblVersion.Text = "Versão: " + asmVer.ToString() + "     Data: " + compileDate.ToString();
        }

        private void loadConfiguration() {
            crmConfig = db.model.CRMConfig.loadConfig();
            txUser.Text = crmConfig.Login;
            txPassword.Text = crmConfig.Password;
            txServer.Text = crmConfig.Server;
            ckAccount.Checked = crmConfig.inAccount;
            ckContact.Checked = crmConfig.inContact;
            ckLEAD.Checked = crmConfig.inLead;
            ckPublic.Checked = crmConfig.inPublic;
            ckSupplier.Checked = crmConfig.inSupplier;
            ckIntegrated.Checked = crmConfig.isIntegrated;
            cbProtocol.SelectedItem = crmConfig.Protocol;
        }

        private void testConnection(object sender, EventArgs e) {
            testConnection();
        }

        /// <summary>
        /// Reads every input up front, then checks that the server is reachable and then that it
        /// authenticates the user. The controls are re-enabled before each return. On success it
        /// also shows a confirmation box, so saving shows that box too.
        /// </summary>
        private Boolean testConnection() {
            enableComponents(false);

            String login = txUser.Text;
            String password = txPassword.Text;
            String server = txServer.Text;
            String protocol = cbProtocol.SelectedItem.ToString();

            services.syncService ss = new services.syncService(protocol, server);

            if (!ss.isValidServer()) {
                enableComponents(true);

                MessageBox.Show("Não foi possível acessar o servidor, verifique o endereço e porta informados respeitando o padrão SERVIDOR:PORTA", "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            try {
                if (ss.authenticateUser(login, password)) {
                    enableComponents(true);

                    MessageBox.Show("Autenticação concluída com sucesso!");
                    return true;
                } else {
                    MessageBox.Show("Não foi possível realizar a autenticação para o usuário: " + login, "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    enableComponents(true);
                    return false;
                }

            } catch (Exception ex) {
                enableComponents(true);
                MessageBox.Show(ex.Message, "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            } 

        }

        /// <summary>
        /// The null check skips the copy and save when there is no config object, but the form
        /// still closes once the check passes.
        /// </summary>
        private void saveConfig(object sender, EventArgs e) {
            if (testConnection()) {
                if (crmConfig != null) {
                    crmConfig.Login = txUser.Text;
                    crmConfig.Password = txPassword.Text;
                    crmConfig.Server = txServer.Text;
                    crmConfig.inAccount = ckAccount.Checked;
                    crmConfig.inContact = ckContact.Checked;
                    crmConfig.inLead = ckLEAD.Checked;
                    crmConfig.inPublic = ckPublic.Checked;
                    crmConfig.inSupplier = ckSupplier.Checked;
                    crmConfig.isIntegrated = ckIntegrated.Checked;
                    crmConfig.Protocol = cbProtocol.SelectedItem.ToString();
                    crmConfig.save();
                }

                closeConfig(sender, e);
            }
        }

        private void closeConfig(object sender, EventArgs e) {
            this.Close();
        }

        /// <summary>
        /// One switch for every input and button, used to lock the form while a check runs and to
        /// unlock it afterwards.
        /// </summary>
        private void enableComponents(Boolean enable) {
            btClose.Enabled = enable;
            btConfirm.Enabled = enable;
            btTest.Enabled = enable;
            txUser.Enabled = enable;
            txPassword.Enabled = enable;
            txServer.Enabled = enable;
            ckAccount.Enabled = enable;
            ckContact.Enabled = enable;
            ckLEAD.Enabled = enable;
            ckPublic.Enabled = enable;
            ckSupplier.Enabled = enable;
            ckIntegrated.Enabled = enable;
            cbProtocol.Enabled = enable;
        }
    }
}
