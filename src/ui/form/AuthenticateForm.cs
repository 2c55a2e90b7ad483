/*
 * Asks the user to re-enter the CRM password for the saved configuration. The constructor loads
 * the stored settings into the fields, and the designer leaves only the password box editable. On
 * confirm, testConnection checks the stored protocol and the server shown, and only when the
 * server answers and accepts the user is the new password saved and the dialog closed with OK.
 */
using System;
using System.Windows.Forms;

namespace CRMOutlook.ui.form {
    public partial class AuthenticateForm : Form {
        /// <summary>
        /// Loaded once in the constructor; saveConfig changes only its Password before saving it.
        /// </summary>
        private db.model.CRMConfig crmConfig;

        public AuthenticateForm() {
            InitializeComponent();
            loadConfiguration();
        }

        private void loadConfiguration() {
            crmConfig = db.model.CRMConfig.loadConfig();
            txUser.Text = crmConfig.Login;
            txPassword.Text = crmConfig.Password;
            txServer.Text = crmConfig.Server;
        }

        private void testConnection(object sender, EventArgs e) {
            testConnection();
        }

        /// <summary>
        /// Returns true only when the server is reachable and accepts the user and password; a
        /// failure shows an error box and returns false. An exception is written to the log as
        /// three entries (message, inner exception or an empty string, stack trace) and reported
        /// with the stored login rather than the text box value.
        /// </summary>
        private Boolean testConnection() {
            try {
                services.syncService ss = new services.syncService(crmConfig.Protocol, txServer.Text);

                if (!ss.isValidServer()) {
                    MessageBox.Show("Não foi possível acessar o servidor, verifique o endereço e porta informados na tela de configuração respeitando o padrão SERVIDOR:PORTA", "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                if (ss.authenticateUser(txUser.Text, txPassword.Text)) {
                    return true;
                } else {
                    MessageBox.Show("Não foi possível realizar a autenticação para o usuário: " + txUser.Text, "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

            } catch (Exception e) {
                Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message);
                Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, e.InnerException != null ? e.InnerException.ToString() : "");
                Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, e.StackTrace);

                MessageBox.Show("Não foi possível realizar a autenticação para o usuário: " + crmConfig.Login, "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
            } 

            return false;

        }

        private void saveConfig(object sender, EventArgs e) {
            if (testConnection()) {
                crmConfig.Password = txPassword.Text;
                crmConfig.save();

                this.DialogResult = System.Windows.Forms.DialogResult.OK;
                this.Close();
            }
        }

        private void closeConfig(object sender, EventArgs e) {
            this.Close();
        }
    }
}
