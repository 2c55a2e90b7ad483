/*
 * Lists the task closures, leads and mail actions stored locally to be sent to the CRM, lets the
 * user uncheck any of them, and sends the checked ones on a worker thread. Each list item carries
 * its schedule object in Tag, which is how the worker tells the three kinds apart. The single
 * button drives the run: btClick chooses what to do by its text, which moves from Iniciar to
 * Cancelar while sending, then to Concluido or Fechar. Every control change made from the worker
 * goes through Invoke. Afterwards, CanStartSync reports whether the run ended with no cancellation
 * and no thrown failure.
 */
using CRMOutlook.db.model;
using CRMOutlook.model;
using CRMOutlook.services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CRMOutlook.ui.form
{
    public class PreSyncronizationForm : Form
    {
        /// <summary>
        /// Created once per form. After cancel() it stays cancelled, so the checks in startSync
        /// stop any later run on this form.
        /// </summary>
        private CancellationTokenSource cancelTokenSource = new CancellationTokenSource();
        List<CRMTaskSchedule> _taskSchedules;
        List<CRMLeadSchedule> _leadSchedules;
        List<CRMActionSchedule> _actionSchedules;
        /// <summary>
        /// Starts true. It becomes false on cancel, when any item throws, or when the whole run
        /// fails.
        /// </summary>
        private bool canStartSync = true;

        private IContainer components = null;
        internal TabControl tcPreTabs;
        internal TabPage TasksTab;
        internal ListView PreTasksList;
        private ColumnHeader ColID;
        private ColumnHeader ColName;
        private ColumnHeader ColProgress;
        private TabPage ErrorsTab;
        private RichTextBox txPreError;
        private Label RunningTaskLabel;
        internal ProgressBar pbPreTaskProgress;
        private Button btPreCancel;

        /// <summary>
        /// Runs on the creating thread, so the onFormThread call in loadSchedules runs
        /// populateSchedules directly.
        /// </summary>
        public PreSyncronizationForm()
        {
            InitializeComponent();
            loadSchedules();
        }

        /// <summary>
        /// Reads all three stores again and rebuilds the list. After a failed run it is called with
        /// clearErrors false, so the error text that was already shown stays visible.
        /// </summary>
        private void loadSchedules(bool clearErrors=true)
        {
            _taskSchedules = CRMTaskSchedule.loadSchedules();
            _leadSchedules = CRMLeadSchedule.loadSchedules();
            _actionSchedules = CRMActionSchedule.loadSchedules();

            onFormThread(() => populateSchedules(clearErrors));
        }

        private void populateSchedules(bool clearErrors)
        {
            // Returns to the Tarefas tab (index 0), since showError may have switched to the Erros
            // tab (index 1).
            tcPreTabs.SelectTab(0);
            PreTasksList.Items.Clear();
            if (clearErrors)
            {
                txPreError.Text = "";
            }
            var preferenciaResultado = CRMPreference.getPreference("REG_ACAO_FIM_TAR");
            // A missing preference, or any value other than TRUE in any letter case, hides the
            // result name.
            var showResult = preferenciaResultado != null && preferenciaResultado.Value.Equals("TRUE", StringComparison.InvariantCultureIgnoreCase);
            // The three loops share one running index because items are addressed by position.
            // This only works because the list was cleared just above. With 2 tasks and 1 lead,
            // the lead lands at index 2.
            int i = 0;
            foreach(CRMTaskSchedule t in _taskSchedules)
            {
                PreTasksList.Items.Add(" Tarefa ");
                var taskItem = " ID: " + t.Task;
                if(showResult)
                {
                    taskItem = taskItem + " | Resultado: " + t.ResultName;
                }
                PreTasksList.Items[i].SubItems.Add(taskItem);
                // The empty third subitem is the Progresso column, which reportProgress later
                // writes through SubItems[2].
                PreTasksList.Items[i].SubItems.Add("");
                PreTasksList.Items[i].Checked = true;
                PreTasksList.Items[i].Tag = t;
                i++;
            }
            foreach(CRMLeadSchedule l in _leadSchedules)
            {
                PreTasksList.Items.Add(" LEAD ");
                PreTasksList.Items[i].SubItems.Add(l.Email);
                PreTasksList.Items[i].SubItems.Add("");
                PreTasksList.Items[i].Checked = true;
                PreTasksList.Items[i].Tag = l;
                i++;
            }
            foreach (CRMActionSchedule a in _actionSchedules)
            {
                PreTasksList.Items.Add(" Ação ");
                PreTasksList.Items[i].SubItems.Add(a.Subject);
                PreTasksList.Items[i].SubItems.Add("");
                PreTasksList.Items[i].Checked = true;
                PreTasksList.Items[i].Tag = a;
                i++;
            }
        }

        private void startSync()
        {
            btPreCancel.Text = "Cancelar";

            CancellationToken cancelToken = cancelTokenSource.Token;
            // Runs off the form's thread. The token only stops the task if it is cancelled before
            // the task starts, so the body checks the token itself after each precondition.
            Task.Factory.StartNew(() =>
            {
                CRMConfig config = CRMConfig.loadConfig();
                try
                {
                    // showError and cancel do not leave the method. The following
                    // IsCancellationRequested check is what ends the run.
                    if (!AddinHelper.isOutlookConnected())
                    {
                        showError("Não é possível realizar a operação pois o Outlook está em modo offline!");
                        cancel();
                    }
                    if (cancelToken.IsCancellationRequested) return;
                    onFormThread(() => pbPreTaskProgress.Increment(5));
                    if (!config.isIntegrated)
                    {
                        showError("A integração com o VALRELIN CRM não está ativa!");
                        cancel();
                    }
                    if (cancelToken.IsCancellationRequested) return;
                    onFormThread(() => pbPreTaskProgress.Increment(5));
                }
                catch (SystemException e)
                {
                    // An exception from the precondition checks is shown and stops the run, as a
                    // failed check does.
                    showError(e.Message);
                    cancel();
                    return;
                }
                try
                {
                    syncService sync = new syncService();
                    onFormThread(() => pbPreTaskProgress.Increment(5));
                    // The checked list items, taken on the form's thread, are walked rather than
                    // the loaded schedules, so unchecked items are neither sent nor deleted and
                    // remain stored for a later run.
                    ListViewItem[] items = null;
                    // Invoke waits until the delegate finishes, so items is filled before the loop
                    // reads it.
                    onFormThread(() => items = PreTasksList.Items.Cast<ListViewItem>().Where(item => item.Checked).ToArray());
                    foreach (ListViewItem i in items)
                    {
                        if (i.Tag is CRMTaskSchedule)
                        {
                            CRMTaskSchedule t = (CRMTaskSchedule)i.Tag;
                            reportProgress(i, true);
                            try
                            {
                                // The local record is deleted only after the server call succeeds.
                                // If the call throws, the record stays stored and is offered again
                                // on the next run.
                                sync.closeTask(t.Task, t.Result, t.Reason);
                                AddinHelper.deleteRecord(t.ID, CRMTaskSchedule._TNAME);
                                reportProgress(i, false);
                                // The step divides by every listed item, checked or not, using
                                // integer division. With 7 items each step is 90 / 7 = 12. If the
                                // list is empty the loop body never runs, so no division happens.
                                onFormThread(() => pbPreTaskProgress.Increment(90 / PreTasksList.Items.Count));
                                continue;
                            }
                            catch (Exception e)
                            {
                                reportProgress(i, false, true);
                                showError("Tarefa: " + t.Task + ": " + e.Message);
                                // A single failed item does not stop the loop. The remaining items
                                // are still sent, and only the flag records the failure.
                                canStartSync = false;
                                onFormThread(() => pbPreTaskProgress.Increment(90 / PreTasksList.Items.Count));
                                continue;
                            }
                        }
                        if (i.Tag is CRMLeadSchedule)
                        {
                            CRMLeadSchedule l = (CRMLeadSchedule)i.Tag;
                            reportProgress(i, true);
                            try
                            {
                                string resultado = sync.registerLead(l.Name, l.Email, l.Business, l.Home, l.Mobile);
                                // A non-empty reply is shown as an error, but the lead is still
                                // deleted and canStartSync stays true.
                                if(resultado.Trim().Length > 0)
                                {
                                    showError("Lead: " + resultado);
                                }
                                AddinHelper.deleteRecord(l.ID, CRMLeadSchedule._TNAME);
                                reportProgress(i, false);
                                onFormThread(() => pbPreTaskProgress.Increment(90 / PreTasksList.Items.Count));
                                continue;
                            }
                            catch (Exception e)
                            {
                                reportProgress(i, false, true);
                                showError("Lead: " + l.Email + ": " + e.Message);
                                canStartSync = false;
                                onFormThread(() => pbPreTaskProgress.Increment(90 / PreTasksList.Items.Count));
                                continue;
                            }
                        }
                        if (i.Tag is CRMActionSchedule)
                        {
                            CRMActionSchedule t = (CRMActionSchedule)i.Tag;
                            reportProgress(i, true);
                            try
                            {
                                // The body and the optional zip are kept in files keyed by the
                                // schedule ID. They are read before the call and removed only once
                                // it returns.
                                string cBody = AddinHelper.getEmailBodyFromFile(t.ID);
                                action a = new action();
                                a.iCamp = t.Campaign;
                                a.iType = t.Type;
                                a.cSubject = t.Subject;
                                a.cBody = cBody;
                                a.ttOutlookActionEmail = t.loadContacts();
                                if(t.HasAttachment)
                                {
                                    a.file = Convert.ToBase64String(AddinHelper.getZipEmail(t.ID.ToString(),false));
                                }
                                // Each returned mailAction with a non-empty message adds one block
                                // to a single error entry. The action is still treated as sent and
                                // cleaned up.
                                mailAction[] r = sync.registerAction(a);
                                if(r.Length > 0)
                                {
                                    string msgsErro = "";
                                    foreach (mailAction m in r)
                                    {
                                        if(m.cMesage.Length > 0)
                                        {
                                            msgsErro += m.cMesage + "\n\n";
                                        }
                                    }
                                    if (msgsErro.Length > 0)
                                    {
                                        showError("Ação: " + msgsErro);
                                    }
                                }
                                // Contacts, record, body file and zip are removed in this order
                                // only after registerAction returns. A throw anywhere in the block
                                // skips the rest of the cleanup.
                                t.deleteContacts();
                                AddinHelper.deleteRecord(t.ID, CRMActionSchedule._TNAME);
                                AddinHelper.deleteEmailBodyFile(t.ID);
                                if (t.HasAttachment) 
                                {
                                    AddinHelper.deleteZipEmail(t.ID.ToString(), false);
                                }
                                reportProgress(i, false);
                                onFormThread(() => pbPreTaskProgress.Increment(90 / PreTasksList.Items.Count));
                            }
                            catch (Exception e)
                            {
                                reportProgress(i, false, true);
                                showError("Ação: " + t.Subject + ": " + e.Message);
                                canStartSync = false;
                                onFormThread(() => pbPreTaskProgress.Increment(90 / PreTasksList.Items.Count));
                            }
                        }
                    }
                    onFormThread(() =>
                    {
                        // Increment stops at the bar's Maximum, so adding 100 always fills the
                        // bar, whatever the integer steps added up to.
                        pbPreTaskProgress.Increment(100);
                        btPreCancel.Text = "Concluido";
                    });
                }
                catch (Exception ee)
                {
                    // Reached when the service cannot be created or something outside an item's
                    // own try throws. The button becomes Fechar, and btClick's last branch handles
                    // that text.
                    onFormThread(() =>
                    {
                        pbPreTaskProgress.Increment(100);
                        txPreError.Text = txPreError.Text + "\n\n" + ee.Message;
                        btPreCancel.Text = "Fechar";
                    });
                    canStartSync = false;
                    // Reloads from the stores so the list shows only what is still unsent. It runs
                    // on the worker, and loadSchedules marshals the repopulation itself.
                    loadSchedules(false);
                }
            }, cancelToken);
        }

        /// <summary>
        /// Writes Erro, Enviando or Ok into the Progresso column. taskError takes precedence over
        /// taskStart. A call from another thread re-enters itself through Invoke.
        /// </summary>
        private void reportProgress(ListViewItem item, bool taskStart, bool taskError = false)
        {
            if (InvokeRequired)
            {
                Invoke(new Action(() => reportProgress(item, taskStart, taskError)));
                return;
            }
            if(taskError)
            {
                item.SubItems[2].Text = "Erro";
                return;
            }
            if(taskStart)
            {
                item.SubItems[2].Text = "Enviando";
                return;
            }
            item.SubItems[2].Text = "Ok";
        }

        /// <summary>
        /// Each message is appended after a blank line, so earlier errors are kept, and the Erros
        /// tab is brought forward.
        /// </summary>
        private void showError(String msg)
        {
            if (InvokeRequired)
            {
                Invoke(new Action(() => showError(msg)));
                return;
            }
            tcPreTabs.SelectTab(1);
            txPreError.Text = txPreError.Text + "\n\n" + msg;
        }

        /// <summary>Runs a change to the form's controls on the form's thread, as the worker thread may not make it.</summary>
        private void onFormThread(Action action)
        {
            if (InvokeRequired)
                Invoke(action);
            else
                action();
        }

        /// <summary>
        /// The button's text serves as the form's state. Any text other than Iniciar, Concluido or
        /// Cancelar, such as Fechar, closes the form with OK.
        /// </summary>
        private void btClick(object sender, EventArgs e)
        {
            Button button = sender as Button;
            if(button.Text == "Iniciar")
            {
                startSync();
            }
            else if (button.Text == "Concluido")
            {
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
            else if (button.Text == "Cancelar")
            {
                // Cancelling only sets the token and the flag. The item loop never checks the
                // token, so an item loop that is already running keeps sending after the form
                // closes.
                cancel();
                this.Close();
            }
            else
            {
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
        }

        private void cancel()
        {
            cancelTokenSource.Cancel();
            canStartSync = false;
        }

        /// <summary>
        /// False once the run was cancelled or any step threw. This includes a precondition failure
        /// before any item was sent.
        /// </summary>
        public bool CanStartSync
        {
            get { return canStartSync; }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout. The list has checkboxes and three columns. Tabs are at index 0
        /// (Tarefas) and 1 (Erros), and SelectTab relies on those indexes. The button starts as
        /// Iniciar and is wired to btClick.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PreSyncronizationForm));
            this.tcPreTabs = new System.Windows.Forms.TabControl();
            this.TasksTab = new System.Windows.Forms.TabPage();
            this.PreTasksList = new System.Windows.Forms.ListView();
            this.ColID = new System.Windows.Forms.ColumnHeader();
            this.ColName = new System.Windows.Forms.ColumnHeader();
            this.ColProgress = new System.Windows.Forms.ColumnHeader();
            this.ErrorsTab = new System.Windows.Forms.TabPage();
            this.txPreError = new System.Windows.Forms.RichTextBox();
            this.RunningTaskLabel = new System.Windows.Forms.Label();
            this.pbPreTaskProgress = new System.Windows.Forms.ProgressBar();
            this.btPreCancel = new System.Windows.Forms.Button();
            this.tcPreTabs.SuspendLayout();
            this.TasksTab.SuspendLayout();
            this.ErrorsTab.SuspendLayout();
            this.SuspendLayout();
            // 
            // tcPreTabs
            // 
            this.tcPreTabs.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tcPreTabs.Controls.Add(this.TasksTab);
            this.tcPreTabs.Controls.Add(this.ErrorsTab);
            this.tcPreTabs.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tcPreTabs.Location = new System.Drawing.Point(10, 60);
            this.tcPreTabs.Name = "tcPreTabs";
            this.tcPreTabs.SelectedIndex = 0;
            this.tcPreTabs.Size = new System.Drawing.Size(536, 166);
            this.tcPreTabs.TabIndex = 25;
            // 
            // TasksTab
            // 
            this.TasksTab.Controls.Add(this.PreTasksList);
            this.TasksTab.Location = new System.Drawing.Point(4, 22);
            this.TasksTab.Name = "TasksTab";
            this.TasksTab.Padding = new System.Windows.Forms.Padding(3);
            this.TasksTab.Size = new System.Drawing.Size(528, 140);
            this.TasksTab.TabIndex = 0;
            this.TasksTab.Text = "Tarefas";
            this.TasksTab.UseVisualStyleBackColor = true;
            // 
            // PreTasksList
            // 
            this.PreTasksList.Alignment = System.Windows.Forms.ListViewAlignment.SnapToGrid;
            this.PreTasksList.CheckBoxes = true;
            this.PreTasksList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.ColID,
            this.ColName,
            this.ColProgress});
            this.PreTasksList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.PreTasksList.FullRowSelect = true;
            this.PreTasksList.HoverSelection = true;
            this.PreTasksList.Location = new System.Drawing.Point(3, 3);
            this.PreTasksList.MultiSelect = false;
            this.PreTasksList.Name = "PreTasksList";
            this.PreTasksList.Size = new System.Drawing.Size(522, 134);
            this.PreTasksList.TabIndex = 0;
            this.PreTasksList.UseCompatibleStateImageBehavior = false;
            this.PreTasksList.View = System.Windows.Forms.View.Details;
            // 
            // ColID
            // 
            this.ColID.Text = "Item";
            // 
            // ColName
            // 
            this.ColName.Text = "Descrição";
            this.ColName.Width = 380;
            // 
            // ColProgress
            // 
            this.ColProgress.Text = "Progresso";
            this.ColProgress.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.ColProgress.Width = 75;
            // 
            // ErrorsTab
            // 
            this.ErrorsTab.Controls.Add(this.txPreError);
            this.ErrorsTab.Location = new System.Drawing.Point(4, 22);
            this.ErrorsTab.Name = "ErrorsTab";
            this.ErrorsTab.Padding = new System.Windows.Forms.Padding(3);
            this.ErrorsTab.Size = new System.Drawing.Size(528, 140);
            this.ErrorsTab.TabIndex = 1;
            this.ErrorsTab.Text = "Erros";
            this.ErrorsTab.UseVisualStyleBackColor = true;
            // 
            // txPreError
            // 
            this.txPreError.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txPreError.Location = new System.Drawing.Point(3, 3);
            this.txPreError.Name = "txPreError";
            this.txPreError.Size = new System.Drawing.Size(522, 134);
            this.txPreError.TabIndex = 0;
            this.txPreError.Text = "";
            // 
            // RunningTaskLabel
            // 
            this.RunningTaskLabel.AutoSize = true;
            this.RunningTaskLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.RunningTaskLabel.Location = new System.Drawing.Point(7, 11);
            this.RunningTaskLabel.Name = "RunningTaskLabel";
            this.RunningTaskLabel.Size = new System.Drawing.Size(213, 13);
            this.RunningTaskLabel.TabIndex = 24;
            this.RunningTaskLabel.Text = "Itens a serem enviados para o VALRELIN CRM";
            // 
            // pbPreTaskProgress
            // 
            this.pbPreTaskProgress.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pbPreTaskProgress.Location = new System.Drawing.Point(10, 38);
            this.pbPreTaskProgress.Name = "pbPreTaskProgress";
            this.pbPreTaskProgress.Size = new System.Drawing.Size(445, 15);
            this.pbPreTaskProgress.Step = 1;
            this.pbPreTaskProgress.TabIndex = 22;
            // 
            // btPreCancel
            // 
            this.btPreCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btPreCancel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btPreCancel.Location = new System.Drawing.Point(461, 31);
            this.btPreCancel.Name = "btPreCancel";
            this.btPreCancel.Size = new System.Drawing.Size(87, 23);
            this.btPreCancel.TabIndex = 23;
            this.btPreCancel.Text = "Iniciar";
            this.btPreCancel.UseVisualStyleBackColor = true;
            this.btPreCancel.Click += new System.EventHandler(this.btClick);
            // 
            // PreSyncronizationForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoValidate = System.Windows.Forms.AutoValidate.Disable;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(554, 237);
            this.Controls.Add(this.tcPreTabs);
            this.Controls.Add(this.RunningTaskLabel);
            this.Controls.Add(this.pbPreTaskProgress);
            this.Controls.Add(this.btPreCancel);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimumSize = new System.Drawing.Size(570, 275);
            this.Name = "PreSyncronizationForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Pré Sincronização VALRELIN CRM";
            this.tcPreTabs.ResumeLayout(false);
            this.TasksTab.ResumeLayout(false);
            this.ErrorsTab.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
