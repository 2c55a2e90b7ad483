namespace CRMOutlook.ui.form {
    partial class AuthenticateForm {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AuthenticateForm));
            this.btClose = new System.Windows.Forms.Button();
            this.btConfirm = new System.Windows.Forms.Button();
            this.gbConnection = new System.Windows.Forms.GroupBox();
            this.txPassword = new System.Windows.Forms.TextBox();
            this.lPassword = new System.Windows.Forms.Label();
            this.txUser = new System.Windows.Forms.TextBox();
            this.lUser = new System.Windows.Forms.Label();
            this.txServer = new System.Windows.Forms.TextBox();
            this.lServer = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.gbConnection.SuspendLayout();
            this.SuspendLayout();
            // 
            // btClose
            // 
            this.btClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btClose.FlatAppearance.BorderSize = 0;
            this.btClose.Location = new System.Drawing.Point(166, 201);
            this.btClose.Name = "btClose";
            this.btClose.Size = new System.Drawing.Size(75, 23);
            this.btClose.TabIndex = 10;
            this.btClose.Text = "Cancelar";
            this.btClose.UseVisualStyleBackColor = true;
            this.btClose.Click += new System.EventHandler(this.closeConfig);
            // 
            // btConfirm
            // 
            this.btConfirm.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btConfirm.FlatAppearance.BorderSize = 0;
            this.btConfirm.Location = new System.Drawing.Point(247, 201);
            this.btConfirm.Name = "btConfirm";
            this.btConfirm.Size = new System.Drawing.Size(75, 23);
            this.btConfirm.TabIndex = 9;
            this.btConfirm.Text = "Ok";
            this.btConfirm.UseVisualStyleBackColor = true;
            this.btConfirm.Click += new System.EventHandler(this.saveConfig);
            // 
            // gbConnection
            // 
            this.gbConnection.Controls.Add(this.txPassword);
            this.gbConnection.Controls.Add(this.lPassword);
            this.gbConnection.Controls.Add(this.txUser);
            this.gbConnection.Controls.Add(this.lUser);
            this.gbConnection.Controls.Add(this.txServer);
            this.gbConnection.Controls.Add(this.lServer);
            this.gbConnection.Location = new System.Drawing.Point(15, 85);
            this.gbConnection.Name = "gbConnection";
            this.gbConnection.Size = new System.Drawing.Size(307, 102);
            this.gbConnection.TabIndex = 9;
            this.gbConnection.TabStop = false;
            this.gbConnection.Text = "Conexão";
            // 
            // txPassword
            // 
            this.txPassword.Location = new System.Drawing.Point(68, 71);
            this.txPassword.MaxLength = 100;
            this.txPassword.Name = "txPassword";
            this.txPassword.Size = new System.Drawing.Size(225, 20);
            this.txPassword.TabIndex = 3;
            this.txPassword.UseSystemPasswordChar = true;
            // 
            // lPassword
            // 
            this.lPassword.AutoSize = true;
            this.lPassword.Location = new System.Drawing.Point(13, 74);
            this.lPassword.Name = "lPassword";
            this.lPassword.Size = new System.Drawing.Size(41, 13);
            this.lPassword.TabIndex = 12;
            this.lPassword.Text = "Senha:";
            // 
            // txUser
            // 
            this.txUser.Enabled = false;
            this.txUser.Location = new System.Drawing.Point(68, 45);
            this.txUser.MaxLength = 100;
            this.txUser.Name = "txUser";
            this.txUser.Size = new System.Drawing.Size(225, 20);
            this.txUser.TabIndex = 2;
            // 
            // lUser
            // 
            this.lUser.AutoSize = true;
            this.lUser.Location = new System.Drawing.Point(13, 48);
            this.lUser.Name = "lUser";
            this.lUser.Size = new System.Drawing.Size(46, 13);
            this.lUser.TabIndex = 10;
            this.lUser.Text = "Usuário:";
            // 
            // txServer
            // 
            this.txServer.AccessibleDescription = "";
            this.txServer.Enabled = false;
            this.txServer.Location = new System.Drawing.Point(68, 19);
            this.txServer.MaxLength = 200;
            this.txServer.Name = "txServer";
            this.txServer.Size = new System.Drawing.Size(225, 20);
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
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(323, 64);
            this.label1.TabIndex = 11;
            this.label1.Text = resources.GetString("label1.Text");
            this.label1.UseCompatibleTextRendering = true;
            // 
            // AuthenticateForm
            // 
            this.AcceptButton = this.btConfirm;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.CancelButton = this.btClose;
            this.ClientSize = new System.Drawing.Size(334, 232);
            this.ControlBox = false;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.gbConnection);
            this.Controls.Add(this.btClose);
            this.Controls.Add(this.btConfirm);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AuthenticateForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Autenticação - VALRELIN CRM";
            this.gbConnection.ResumeLayout(false);
            this.gbConnection.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Button btClose;
        private System.Windows.Forms.Button btConfirm;
        private System.Windows.Forms.GroupBox gbConnection;
        private System.Windows.Forms.TextBox txPassword;
        private System.Windows.Forms.Label lPassword;
        private System.Windows.Forms.TextBox txUser;
        private System.Windows.Forms.Label lUser;
        private System.Windows.Forms.TextBox txServer;
        private System.Windows.Forms.Label lServer;
        private System.Windows.Forms.Label label1;
    }
}
