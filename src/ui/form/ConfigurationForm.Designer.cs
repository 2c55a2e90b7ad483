namespace CRMOutlook.ui.form {
    partial class ConfigurationForm {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.btClose = new System.Windows.Forms.Button();
            this.btConfirm = new System.Windows.Forms.Button();
            this.gbConnection = new System.Windows.Forms.GroupBox();
            this.cbProtocol = new System.Windows.Forms.ComboBox();
            this.btTest = new System.Windows.Forms.Button();
            this.txPassword = new System.Windows.Forms.TextBox();
            this.lPassword = new System.Windows.Forms.Label();
            this.txUser = new System.Windows.Forms.TextBox();
            this.lUser = new System.Windows.Forms.Label();
            this.txServer = new System.Windows.Forms.TextBox();
            this.lServer = new System.Windows.Forms.Label();
            this.gbSync = new System.Windows.Forms.GroupBox();
            this.ckSupplier = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.ckLEAD = new System.Windows.Forms.CheckBox();
            this.ckContact = new System.Windows.Forms.CheckBox();
            this.ckAccount = new System.Windows.Forms.CheckBox();
            this.gbPublic = new System.Windows.Forms.GroupBox();
            this.ckPublic = new System.Windows.Forms.CheckBox();
            this.gbGeral = new System.Windows.Forms.GroupBox();
            this.ckIntegrated = new System.Windows.Forms.CheckBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.lblVersion = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.txtPath = new System.Windows.Forms.TextBox();
            this.gbConnection.SuspendLayout();
            this.gbSync.SuspendLayout();
            this.gbPublic.SuspendLayout();
            this.gbGeral.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // btClose
            // 
            this.btClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btClose.FlatAppearance.BorderSize = 0;
            this.btClose.Location = new System.Drawing.Point(297, 417);
            this.btClose.Name = "btClose";
            this.btClose.Size = new System.Drawing.Size(75, 23);
            this.btClose.TabIndex = 10;
            this.btClose.Text = "Fechar";
            this.btClose.UseVisualStyleBackColor = true;
            this.btClose.Click += new System.EventHandler(this.closeConfig);
            // 
            // btConfirm
            // 
            this.btConfirm.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btConfirm.FlatAppearance.BorderSize = 0;
            this.btConfirm.Location = new System.Drawing.Point(216, 417);
            this.btConfirm.Name = "btConfirm";
            this.btConfirm.Size = new System.Drawing.Size(75, 23);
            this.btConfirm.TabIndex = 9;
            this.btConfirm.Text = "Ok";
            this.btConfirm.UseVisualStyleBackColor = true;
            this.btConfirm.Click += new System.EventHandler(this.saveConfig);
            // 
            // gbConnection
            // 
            this.gbConnection.Controls.Add(this.cbProtocol);
            this.gbConnection.Controls.Add(this.btTest);
            this.gbConnection.Controls.Add(this.txPassword);
            this.gbConnection.Controls.Add(this.lPassword);
            this.gbConnection.Controls.Add(this.txUser);
            this.gbConnection.Controls.Add(this.lUser);
            this.gbConnection.Controls.Add(this.txServer);
            this.gbConnection.Controls.Add(this.lServer);
            this.gbConnection.Location = new System.Drawing.Point(13, 12);
            this.gbConnection.Name = "gbConnection";
            this.gbConnection.Size = new System.Drawing.Size(359, 103);
            this.gbConnection.TabIndex = 9;
            this.gbConnection.TabStop = false;
            this.gbConnection.Text = "Conexão";
            // 
            // cbProtocol
            // 
            this.cbProtocol.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbProtocol.FormattingEnabled = true;
            this.cbProtocol.Items.AddRange(new object[] {
            "HTTP",
            "HTTPS"});
            this.cbProtocol.Location = new System.Drawing.Point(69, 18);
            this.cbProtocol.Name = "cbProtocol";
            this.cbProtocol.Size = new System.Drawing.Size(59, 21);
            this.cbProtocol.TabIndex = 13;
            // 
            // btTest
            // 
            this.btTest.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btTest.FlatAppearance.BorderSize = 0;
            this.btTest.Location = new System.Drawing.Point(270, 68);
            this.btTest.Name = "btTest";
            this.btTest.Size = new System.Drawing.Size(75, 23);
            this.btTest.TabIndex = 4;
            this.btTest.Text = "Testar";
            this.btTest.UseVisualStyleBackColor = true;
            this.btTest.Click += new System.EventHandler(this.testConnection);
            // 
            // txPassword
            // 
            this.txPassword.Location = new System.Drawing.Point(68, 71);
            this.txPassword.MaxLength = 100;
            this.txPassword.Name = "txPassword";
            this.txPassword.Size = new System.Drawing.Size(192, 20);
            this.txPassword.TabIndex = 3;
            this.txPassword.UseSystemPasswordChar = true;
            // 
            // lPassword
            // 
            this.lPassword.AutoSize = true;
            this.lPassword.Location = new System.Drawing.Point(21, 74);
            this.lPassword.Name = "lPassword";
            this.lPassword.Size = new System.Drawing.Size(41, 13);
            this.lPassword.TabIndex = 12;
            this.lPassword.Text = "Senha:";
            // 
            // txUser
            // 
            this.txUser.Location = new System.Drawing.Point(68, 45);
            this.txUser.MaxLength = 100;
            this.txUser.Name = "txUser";
            this.txUser.Size = new System.Drawing.Size(192, 20);
            this.txUser.TabIndex = 2;
            // 
            // lUser
            // 
            this.lUser.AutoSize = true;
            this.lUser.Location = new System.Drawing.Point(16, 48);
            this.lUser.Name = "lUser";
            this.lUser.Size = new System.Drawing.Size(46, 13);
            this.lUser.TabIndex = 10;
            this.lUser.Text = "Usuário:";
            // 
            // txServer
            // 
            this.txServer.AccessibleDescription = "";
            this.txServer.Location = new System.Drawing.Point(134, 19);
            this.txServer.MaxLength = 200;
            this.txServer.Name = "txServer";
            this.txServer.Size = new System.Drawing.Size(211, 20);
            this.txServer.TabIndex = 1;
            // 
            // lServer
            // 
            this.lServer.AutoSize = true;
            this.lServer.Location = new System.Drawing.Point(13, 22);
            this.lServer.Name = "lServer";
            this.lServer.Size = new System.Drawing.Size(49, 13);
            this.lServer.TabIndex = 8;
            this.lServer.Text = "Servidor:";
            // 
            // gbSync
            // 
            this.gbSync.Controls.Add(this.ckSupplier);
            this.gbSync.Controls.Add(this.label1);
            this.gbSync.Controls.Add(this.ckLEAD);
            this.gbSync.Controls.Add(this.ckContact);
            this.gbSync.Controls.Add(this.ckAccount);
            this.gbSync.Location = new System.Drawing.Point(15, 121);
            this.gbSync.Name = "gbSync";
            this.gbSync.Size = new System.Drawing.Size(359, 66);
            this.gbSync.TabIndex = 10;
            this.gbSync.TabStop = false;
            this.gbSync.Text = "Contas";
            // 
            // ckSupplier
            // 
            this.ckSupplier.AutoSize = true;
            this.ckSupplier.Checked = true;
            this.ckSupplier.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ckSupplier.Location = new System.Drawing.Point(149, 43);
            this.ckSupplier.Name = "ckSupplier";
            this.ckSupplier.Size = new System.Drawing.Size(91, 17);
            this.ckSupplier.TabIndex = 8;
            this.ckSupplier.Text = "Fornecedores";
            this.ckSupplier.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(13, 20);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(193, 13);
            this.label1.TabIndex = 3;
            this.label1.Text = "Tipos de contas a serem sincronizadas.";
            // 
            // ckLEAD
            // 
            this.ckLEAD.AutoSize = true;
            this.ckLEAD.Checked = true;
            this.ckLEAD.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ckLEAD.Location = new System.Drawing.Point(89, 43);
            this.ckLEAD.Name = "ckLEAD";
            this.ckLEAD.Size = new System.Drawing.Size(54, 17);
            this.ckLEAD.TabIndex = 6;
            this.ckLEAD.Text = "LEAD";
            this.ckLEAD.UseVisualStyleBackColor = true;
            // 
            // ckContact
            // 
            this.ckContact.AutoSize = true;
            this.ckContact.Checked = true;
            this.ckContact.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ckContact.Location = new System.Drawing.Point(256, 43);
            this.ckContact.Name = "ckContact";
            this.ckContact.Size = new System.Drawing.Size(68, 17);
            this.ckContact.TabIndex = 7;
            this.ckContact.Text = "Contatos";
            this.ckContact.UseVisualStyleBackColor = true;
            // 
            // ckAccount
            // 
            this.ckAccount.AutoSize = true;
            this.ckAccount.Checked = true;
            this.ckAccount.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ckAccount.Location = new System.Drawing.Point(15, 43);
            this.ckAccount.Name = "ckAccount";
            this.ckAccount.Size = new System.Drawing.Size(59, 17);
            this.ckAccount.TabIndex = 5;
            this.ckAccount.Text = "Contas";
            this.ckAccount.UseVisualStyleBackColor = true;
            // 
            // gbPublic
            // 
            this.gbPublic.Controls.Add(this.ckPublic);
            this.gbPublic.Location = new System.Drawing.Point(15, 193);
            this.gbPublic.Name = "gbPublic";
            this.gbPublic.Size = new System.Drawing.Size(360, 47);
            this.gbPublic.TabIndex = 11;
            this.gbPublic.TabStop = false;
            this.gbPublic.Text = "Publico";
            // 
            // ckPublic
            // 
            this.ckPublic.AutoSize = true;
            this.ckPublic.Location = new System.Drawing.Point(16, 21);
            this.ckPublic.Name = "ckPublic";
            this.ckPublic.Size = new System.Drawing.Size(194, 17);
            this.ckPublic.TabIndex = 8;
            this.ckPublic.Text = "Deve integrar os publicos do CRM?";
            this.ckPublic.UseVisualStyleBackColor = true;
            // 
            // gbGeral
            // 
            this.gbGeral.Controls.Add(this.ckIntegrated);
            this.gbGeral.Location = new System.Drawing.Point(15, 246);
            this.gbGeral.Name = "gbGeral";
            this.gbGeral.Size = new System.Drawing.Size(357, 47);
            this.gbGeral.TabIndex = 12;
            this.gbGeral.TabStop = false;
            this.gbGeral.Text = "Geral";
            // 
            // ckIntegrated
            // 
            this.ckIntegrated.AutoSize = true;
            this.ckIntegrated.Checked = true;
            this.ckIntegrated.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ckIntegrated.Location = new System.Drawing.Point(13, 21);
            this.ckIntegrated.Name = "ckIntegrated";
            this.ckIntegrated.Size = new System.Drawing.Size(219, 17);
            this.ckIntegrated.TabIndex = 8;
            this.ckIntegrated.Text = "Ativar a integração com o VALRELIN CRM?";
            this.ckIntegrated.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.lblVersion);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.txtPath);
            this.groupBox1.Location = new System.Drawing.Point(17, 299);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(358, 100);
            this.groupBox1.TabIndex = 13;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Instalação";
            // 
            // lblVersion
            // 
            this.lblVersion.Location = new System.Drawing.Point(11, 76);
            this.lblVersion.Name = "lblVersion";
            this.lblVersion.Size = new System.Drawing.Size(290, 21);
            this.lblVersion.TabIndex = 14;
            this.lblVersion.Text = "Versão:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(10, 26);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(115, 13);
            this.label2.TabIndex = 13;
            this.label2.Text = "Diretório de instalação:";
            // 
            // txtPath
            // 
            this.txtPath.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.txtPath.Location = new System.Drawing.Point(13, 46);
            this.txtPath.Name = "txtPath";
            this.txtPath.ReadOnly = true;
            this.txtPath.Size = new System.Drawing.Size(330, 20);
            this.txtPath.TabIndex = 0;
            // 
            // ConfigurationForm
            // 
            this.AcceptButton = this.btConfirm;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.CancelButton = this.btClose;
            this.ClientSize = new System.Drawing.Size(384, 461);
            this.ControlBox = false;
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.gbGeral);
            this.Controls.Add(this.gbPublic);
            this.Controls.Add(this.gbSync);
            this.Controls.Add(this.gbConnection);
            this.Controls.Add(this.btClose);
            this.Controls.Add(this.btConfirm);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConfigurationForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Configuração - VALRELIN CRM";
            this.gbConnection.ResumeLayout(false);
            this.gbConnection.PerformLayout();
            this.gbSync.ResumeLayout(false);
            this.gbSync.PerformLayout();
            this.gbPublic.ResumeLayout(false);
            this.gbPublic.PerformLayout();
            this.gbGeral.ResumeLayout(false);
            this.gbGeral.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Button btClose;
        private System.Windows.Forms.Button btConfirm;
        private System.Windows.Forms.GroupBox gbConnection;
        private System.Windows.Forms.Button btTest;
        private System.Windows.Forms.TextBox txPassword;
        private System.Windows.Forms.Label lPassword;
        private System.Windows.Forms.TextBox txUser;
        private System.Windows.Forms.Label lUser;
        private System.Windows.Forms.TextBox txServer;
        private System.Windows.Forms.Label lServer;
        private System.Windows.Forms.GroupBox gbSync;
        private System.Windows.Forms.CheckBox ckLEAD;
        private System.Windows.Forms.CheckBox ckContact;
        private System.Windows.Forms.CheckBox ckAccount;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.GroupBox gbPublic;
        private System.Windows.Forms.CheckBox ckPublic;
        private System.Windows.Forms.GroupBox gbGeral;
        private System.Windows.Forms.CheckBox ckIntegrated;
        private System.Windows.Forms.CheckBox ckSupplier;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox txtPath;
        private System.Windows.Forms.Label lblVersion;
        private System.Windows.Forms.ComboBox cbProtocol;
    }
}
