using System;
using System.Linq;
using System.Windows.Forms;

namespace CRMOutlook.ui.form
{
    /// <summary>
    /// Runs a synchronization on a worker task and shows one row per step in TasksList. The row
    /// index always equals the step's taskNumber, because steps add their rows in order starting
    /// from 0.
    /// </summary>
    public class SyncronizationForm : Form
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Panel PlaceHolder;
        internal System.Windows.Forms.ProgressBar pbTaskProgress;
        private System.Windows.Forms.Button btCancel;
        internal System.Windows.Forms.GroupBox DetailSeparator;
        private System.Windows.Forms.Label RunningTaskLabel;
        internal System.Windows.Forms.TabControl tcTabs;
        internal System.Windows.Forms.TabPage TasksTab;
        internal System.Windows.Forms.ListView TasksList;
        private System.Windows.Forms.ColumnHeader ColTaskName;
        private System.Windows.Forms.ColumnHeader ColTaskProgress;
        private System.Windows.Forms.TabPage ErrorsTab;
        private System.Windows.Forms.RichTextBox txError;

        /// <summary>
        /// This source is never replaced. Once it is cancelled, a later startSync on this form gets
        /// a cancelled token, and its work never starts.
        /// </summary>
        private System.Threading.CancellationTokenSource cancelTokenSource = new System.Threading.CancellationTokenSource();
        /// <summary>
        /// {0} is the number of steps finished, {1} is taskCount.
        /// </summary>
        private string _runningTasksLabel = "{0} de {1} concluídas com êxito.";
        private int taskCount = 19;

        public SyncronizationForm()
        {
            InitializeComponent();
        }

        private void setTaskCount(bool isPublic, bool fullSync)
        {
            // Steps 0 to 15 always run, which makes 16. The public-audience stage adds three more
            // steps (16 to 18) only when both inPublic and fullSync are set, which makes 19.
            // Adding or removing a step means changing these numbers.
            this.taskCount = 19;

            if (!isPublic || !fullSync)
                this.taskCount = 16;
        }

        public void startSync(bool fullSync)
        {
            Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "Init.");

            System.Threading.CancellationToken cancelToken = cancelTokenSource.Token;
            db.model.DBManager dbManager = null;
            // The token passed here only stops a task that has not started yet. Once running, a
            // cancel is seen only at the IsCancellationRequested checks between steps and between
            // items.
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                var taskNumber = 0;
                var index = 0;

                var crmConfig = db.model.CRMConfig.loadConfig();
                try
                {
                    // Must come before the first label update, which shows taskCount.
                    setTaskCount(crmConfig.inPublic, fullSync);

                    //Selecionando primeira aba
                    this.onFormThread(() =>
                    {
                        this.tcTabs.SelectTab(0);
                        // Clearing the rows restarts their numbering at 0, which keeps each row
                        // index equal to taskNumber.
                        this.TasksList.Items.Clear();
                        this.txError.Text = "";
                        this.RunningTaskLabel.Text = string.Format(this._runningTasksLabel, 0, this.taskCount);
                    });

                    // Row 0. A started step shows "Executando" until reportProgress is called
                    // again with the same number.
                    this.reportProgress(taskNumber, true, "Verificando conexão do Outlook");
                    Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "Verificando conexão do Outlook");

                    if (!AddinHelper.isOutlookConnected())
                    {
                        var msg = "Não é possível realizar a operação pois o Outlook está em modo offline!";
                        Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "ERROR: " + msg);
                        this.onFormThread(() => txError.Text = msg);
                        // A failed check cancels the shared source, and the check just below
                        // returns. The step's row stays at "Executando", and the message appears
                        // on the Erros tab.
                        this.cancelTokenSource.Cancel();
                    }
                    // This also stops the run if Cancelar was pressed earlier.
                    if (cancelToken.IsCancellationRequested)
                        return;

                    this.reportProgress(taskNumber, false);


                    this.reportProgress(++taskNumber, true, "Verificando se a integração está ativa");
                    Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "Verificando se a integração está ativa");

                    if (!crmConfig.isIntegrated)
                    {
                        var msg = "A integração com o VALRELIN CRM não está ativa!";
                        Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "ERROR: " + msg);
                        this.onFormThread(() => txError.Text = msg);
                        this.cancelTokenSource.Cancel();
                    }
                    if (cancelToken.IsCancellationRequested)
                        return;

                    this.reportProgress(taskNumber, false);

                } catch (SystemException ex)
                {
                    Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "ERROR: " + ex.Message + " - " + (ex.InnerException != null ? ex.InnerException.ToString() : ""));
                    this.onFormThread(() => txError.Text = ex.Message);
                    return;
                }


                // In this block, any exception marks the running step's row "Erro" and fills the
                // bar.
                try
                {
                    // The progress bar keeps its default maximum of 100. Without publics there are
                    // 14 increments of 5, which reach 70. With publics, 5 + 10 + 10 more reach 95.
                    // The final Increment(100) stops at the maximum.
                    this.onFormThread(() => this.pbTaskProgress.Increment(5));

                    var syncService = new services.syncService();
                    System.Collections.Generic.IEnumerable<model.preference> preferences = null;
                    System.Collections.Generic.IEnumerable<model.account> accounts = null;
                    System.Collections.Generic.IEnumerable<model.accountDetail> accountsDetails = null;
                    System.Collections.Generic.IEnumerable<model.task> tasks = null;
                    System.Collections.Generic.IEnumerable<model.taskResult> tasksResults = null;
                    System.Collections.Generic.IEnumerable<model.@public> publics = null;
                    System.Collections.Generic.IEnumerable<model.campaign> campaigns = null;

                    var crm_user = crmConfig.Login;

                    this.reportProgress(++taskNumber, true, "Autenticando usuário no VALRELIN CRM");
                    Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "Autenticando usuário no VALRELIN CRM");

                    var strException = "Não foi possível realizar a autenticação para o usuário: " + crm_user;
                    // A failed authentication check is not an exception. It cancels the run like
                    // the two checks above.
                    try
                    {
                        if (!syncService.isUserAuthenticated())
                        {
                            Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "ERROR: " + strException);
                            this.onFormThread(() => txError.Text = strException);
                            this.cancelTokenSource.Cancel();
                        }

                        if (cancelToken.IsCancellationRequested)
                            return;
                    } catch (Exception ex)
                    {
                        MessageBox.Show(strException, "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        // Wrapped so the outer catch logs the error and marks step 2 as "Erro".
                        // The message box appears first, shown from the worker thread.
                        throw new Exception(strException, ex);
                    }

                    this.reportProgress(taskNumber, false);

                    this.onFormThread(() => this.pbTaskProgress.Increment(5));
                    this.reportProgress(++taskNumber, true, "Buscando as preferências");
                    Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "Buscando as preferências");

                    // A cancel made during this call is seen only after it returns.
                    preferences = syncService.getPreferences();
                    if (cancelToken.IsCancellationRequested)
                        return;

                    this.reportProgress(taskNumber, false);

                    this.onFormThread(() => this.pbTaskProgress.Increment(5));
                    this.reportProgress(++taskNumber, true, "Processando as preferências");
                    Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "Processando as preferências");

                    if (preferences != null)
                        foreach (var valrelinPref in preferences)
                        {
                            // Preferences are saved one at a time, not through a DBManager, so a
                            // cancel mid-loop keeps those already saved.
                            db.model.CRMPreference.convertValrelinPreference(valrelinPref).save();

                            if (cancelToken.IsCancellationRequested)
                                return;
                        }

                    this.reportProgress(taskNumber, false);

                    this.onFormThread(() => this.pbTaskProgress.Increment(5));
                    this.reportProgress(++taskNumber, true, "Buscando as contas");
                    Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "Buscando as contas");

                    accounts = syncService.getAccounts(crmConfig.inAccount, crmConfig.inContact, crmConfig.inLead, crmConfig.inSupplier, fullSync);
                    if (cancelToken.IsCancellationRequested)
                        return;

                    this.reportProgress(taskNumber, false);
                    Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, " Total de contas: " + (accounts != null ? accounts.Count() : 0));

                    this.onFormThread(() => this.pbTaskProgress.Increment(5));
                    this.reportProgress(++taskNumber, true, "Processando as contas");
                    Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "Processando as contas");

                    // Only a full sync drops the account table. A partial sync keeps it and saves
                    // with save(false, ...).
                    if (fullSync)
                        AddinHelper.dropTable(db.model.CRMAccount._TNAME, db.model.CRMAccount._STCREATE);


                    // The Contacts folder's items are fetched once and passed to every
                    // generateOutlookContact.
                    var contactFolder = AddinHelper.Application.Session.GetDefaultFolder(Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderContacts);
                    var outlookContact = contactFolder.Items;

                    // Each stage gets its own DBManager and commits it at the end. Returning on a
                    // cancel skips that commit, so none of the stage's queued rows are written.
                    dbManager = new db.model.DBManager();

                    if (accounts != null)
                        foreach (var valrelinAccount in accounts)
                        {
                            // The index counts every account, including the VINCULO_ ones skipped
                            // here. For [A, VINCULO_x, B], A gets 1 and B gets 3.
                            index = index + 1;
                            // The prefix splits the list: plain accounts are handled in this
                            // stage, VINCULO_ ones in the next. A null pType throws and ends the
                            // run through the outer catch.
                            if (!valrelinAccount.pType.StartsWith("VINCULO_"))
                            {
                                Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "CONTA: convertValrelinAccount: " + valrelinAccount.fullName + " email1: " + valrelinAccount.email1 + " email2: " + valrelinAccount.email2);
                                if (fullSync)
                                    CRMOutlook.db.model.CRMAccount.createValrelinAccount(valrelinAccount, index).save(true, dbManager).generateOutlookContact(outlookContact);
                                else
                                    CRMOutlook.db.model.CRMAccount.getLocalValrelinAccount(valrelinAccount).save(false, dbManager).generateOutlookContact(outlookContact);

                                Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "Processando as contas " + index.ToString() + " de " + accounts.Count().ToString());
                                if (cancelToken.IsCancellationRequested)
                                    return;
                            }
                        }

                    // All of this stage's accounts are written in one transaction.
                    dbManager.commit();

                    this.reportProgress(taskNumber, false);

                    this.onFormThread(() => this.pbTaskProgress.Increment(5));
                    this.reportProgress(++taskNumber, true, "Processando os vínculos");
                    Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "Processando os vínculos");

                    if (fullSync)
                        AddinHelper.dropTable(db.model.CRMAccountLink._TNAME, db.model.CRMAccountLink._STCREATE);

                    dbManager = new db.model.DBManager();

                    // The numbering restarts, so links also get their position in the full account
                    // list.
                    index = 0;
                    if (accounts != null)
                        foreach (var valrelinAccount in accounts)
                        {
                            index = index + 1;
                            if (valrelinAccount.pType.StartsWith("VINCULO_"))
                            {
                                Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "CONTA Vinculada: convertValrelinAccountLync: " + valrelinAccount.fullName + " email1: " + valrelinAccount.email1 + " email2: " + valrelinAccount.email2);
                                if (fullSync)
                                    CRMOutlook.db.model.CRMAccountLink.createValrelinAccountLink(valrelinAccount, index).save(true, dbManager);
                                else
                                    CRMOutlook.db.model.CRMAccountLink.getLocalValrelinAccountLink(valrelinAccount).save(false, dbManager);

                                Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "Processando os vínculos " + index.ToString() + " de " + accounts.Count().ToString());
                                if (cancelToken.IsCancellationRequested)
                                    return;
                            }
                        }

                    dbManager.commit();

                    this.reportProgress(taskNumber, false);

                    this.onFormThread(() => this.pbTaskProgress.Increment(5));
                    this.reportProgress(++taskNumber, true, "Buscando o detalhamento das contas");
                    Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "Buscando o detalhamento das contas");

                    accountsDetails = syncService.getAccountsDetails(crmConfig.inAccount, crmConfig.inContact, crmConfig.inLead, crmConfig.inSupplier, fullSync);
                    if (cancelToken.IsCancellationRequested)
                        return;

                    this.reportProgress(taskNumber, false);

                    this.onFormThread(() => this.pbTaskProgress.Increment(5));
                    Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "Processando o detalhamento das contas");
                    this.reportProgress(++taskNumber, true, "Processando o detalhamento das contas");

                    if (fullSync)
                        AddinHelper.dropTable(db.model.CRMAccountDetail._TNAME, db.model.CRMAccountDetail._STCREATE);

                    Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, " Total de detalhes das contas: " + (accountsDetails != null ? accountsDetails.Count() : 0));

                    dbManager = new db.model.DBManager();

                    var detailIndex = 0;
                    if (accountsDetails != null)
                        foreach (var valrelinAccountDetail in accountsDetails)
                        {
                            detailIndex = detailIndex + 1;
                            db.model.CRMAccountDetail.convertValrelinAccountDetail(fullSync, valrelinAccountDetail, detailIndex).save(fullSync, dbManager);

                            if (cancelToken.IsCancellationRequested)
                                return;
                        }

                    dbManager.commit();

                    this.reportProgress(taskNumber, false);

                    this.onFormThread(() => this.pbTaskProgress.Increment(5));
                    Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "Buscando as tarefas");
                    this.reportProgress(++taskNumber, true, "Buscando as tarefas");

                    tasks = syncService.getTasks(fullSync);
                    if (cancelToken.IsCancellationRequested)
                        return;

                    this.reportProgress(taskNumber, false);

                    this.onFormThread(() => this.pbTaskProgress.Increment(5));
                    Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "Processando as tarefas");
                    this.reportProgress(++taskNumber, true, "Processando as tarefas");

                    if (fullSync)
                        AddinHelper.dropTable(db.model.CRMTask._TNAME, db.model.CRMTask._STCREATE);

                    Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, " Total de tarefas: " + (tasks != null ? tasks.Count() : 0));

                    dbManager = new db.model.DBManager();

                    var taskIndex = 0;
                    if (tasks != null)
                        foreach (var valrelinTask in tasks)
                        {
                            taskIndex = taskIndex + 1;
                            // Tasks with iStatus 3 are not saved but still advance taskIndex, so
                            // saved tasks keep their position in the fetched list.
                            if (valrelinTask.iStatus != 3)
                            {

                                Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "convertValrelinTask Tarefa: " + valrelinTask.cDesc);
                                db.model.CRMTask.convertValrelinTask(valrelinTask, taskIndex).save(dbManager);
                            }
                            if (cancelToken.IsCancellationRequested)
                                return;
                        }

                    dbManager.commit();

                    this.reportProgress(taskNumber, false);

                    this.onFormThread(() => this.pbTaskProgress.Increment(5));
                    this.reportProgress(++taskNumber, true, "Buscando os resultados para as tarefas");
                    Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "Buscando os resultados para as tarefas");

                    tasksResults = syncService.getTaskResults();
                    if (cancelToken.IsCancellationRequested)
                        return;

                    this.reportProgress(taskNumber, false);

                    Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, " Total de resultados das tarefas: " + (tasksResults != null ? tasksResults.Count() : 0));

                    this.onFormThread(() => this.pbTaskProgress.Increment(5));
                    this.reportProgress(++taskNumber, true, "Processando os resultados para as tarefas");
                    Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "Processando os resultados para as tarefas");

                    //Sempre apago os resultados das tarefas
                    AddinHelper.dropTable(db.model.CRMTaskResult._TNAME, db.model.CRMTaskResult._STCREATE);

                    // Each result is saved on its own, not through a DBManager. A cancel mid-loop
                    // keeps those already saved in the freshly dropped table.
                    if (tasksResults != null)
                        foreach (var valrelinTaskResult in tasksResults)
                        {
                            db.model.CRMTaskResult.convertValrelinTaskResult(valrelinTaskResult).save();

                            if (cancelToken.IsCancellationRequested)
                                return;
                        }

                    this.reportProgress(taskNumber, false);

                    this.onFormThread(() => this.pbTaskProgress.Increment(5));
                    this.reportProgress(++taskNumber, true, "Buscando as campanhas");
                    Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "Buscando as campanhas");

                    // The table is dropped before the fetch. If getCampaigns throws or the run is
                    // cancelled, the table stays empty until the next sync.
                    AddinHelper.dropTable(db.model.CRMCampaign._TNAME, db.model.CRMCampaign._STCREATE);

                    campaigns = syncService.getCampaigns();
                    if (cancelToken.IsCancellationRequested)
                        return;

                    this.reportProgress(taskNumber, false);

                    Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, " Total de campanhas: " + (campaigns != null ? campaigns.Count() : 0));

                    this.onFormThread(() => this.pbTaskProgress.Increment(5));
                    this.reportProgress(++taskNumber, true, "Processando as campanhas");
                    Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "Processando as campanhas");

                    if (campaigns != null)
                        foreach (model.campaign valrelinCampaign in campaigns)
                        {
                            Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "Campanha: " + valrelinCampaign.cName);
                            db.model.CRMCampaign.convertValrelinCampaign(valrelinCampaign).save();
                            if (cancelToken.IsCancellationRequested)
                                return;
                        }

                    this.reportProgress(taskNumber, false);

                    // Every full sync drops the publics table, even when inPublic is off. Such a
                    // sync leaves the table empty.
                    if (fullSync)
                        db.model.CRMPublic.dropTable();

                    if (crmConfig.inPublic && fullSync)
                    {
                        this.onFormThread(() => this.pbTaskProgress.Increment(5));
                        this.reportProgress(++taskNumber, true, "Buscando os públicos");
                        Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "Buscando os públicos");

                        publics = syncService.getPublics();
                        if (cancelToken.IsCancellationRequested)
                            return;

                        this.reportProgress(taskNumber, false);

                        Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, " Total de públicos: " + (publics != null ? publics.Count() : 0));

                        // The two public-audience processing steps weigh 10 each, not 5.
                        this.onFormThread(() => this.pbTaskProgress.Increment(10));
                        this.reportProgress(++taskNumber, true, "Processando os públicos");
                        Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "Processando os públicos");

                        dbManager = new db.model.DBManager();

                        // Public numbering restarts at 1 and is independent of the account
                        // numbering.
                        index = 0;
                        if (publics != null)
                            foreach (var valrelinPublic in publics)
                            {
                                index = index + 1;
                                Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "Público: " + valrelinPublic.cName);
                                db.model.CRMPublic.convertValrelinPublic(valrelinPublic, index).save(dbManager);

                                if (cancelToken.IsCancellationRequested)
                                    return;
                            }

                        dbManager.commit();

                        this.reportProgress(taskNumber, false);

                        this.onFormThread(() => this.pbTaskProgress.Increment(10));
                        this.reportProgress(++taskNumber, true, "Gerando as listas de distribuição");
                        Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "Gerando as listas de distribuição");
                        // Runs after the commit above, once all publics of this run are written.
                        db.model.CRMPublic.createDistLists();
                        if (cancelToken.IsCancellationRequested)
                            return;

                        //fim
                        this.reportProgress(taskNumber, false);
                    }

                    Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "End.");

                    this.onFormThread(() => this.pbTaskProgress.Increment(100));
                    AddinHelper.crmPanel().syncCompleted();
                    this.onFormThread(() => this.btCancel.Text = "Fechar");

                } catch (System.Exception e)
                {
                    Addin.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "ERROR: " + e.Message + " - " + (e.InnerException != null ? e.InnerException.ToString() : ""));

                    // Marks the row of the step that was running. Its index equals taskNumber, and
                    // that row exists from the moment the step started.
                    if (taskNumber > 0)
                        this.reportProgress(taskNumber, false, "", true);
                    // The bar is filled on failure too, so a full bar alone does not mean success.
                    this.onFormThread(() => this.pbTaskProgress.Increment(100));


                    this.onFormThread(() =>
                    {
                        // The full inner exception is included to give support the stack trace.
                        this.txError.Text = e.Message + "\n\n Erro de suporte: \n\n" + (e.InnerException != null ? e.InnerException.ToString() : "");
                        this.btCancel.Text = "Fechar";
                    });
                }

            }, cancelToken);
        }

        private void btCancelClick(object sender, EventArgs e)
        {
            this.cancelAndClose();
        }


        private void cancelAndClose()
        {
            // Cancel comes before Close, so the worker sees the request at its next check while
            // the form shuts down.
            this.cancelTokenSource.Cancel();
            this.Close();
        }

        private void showError(string msg)
        {
            // Tab 1 is Erros, the second tab added to tcTabs. Call this only on the form's thread.
            this.tcTabs.SelectTab(1);
            this.txError.Text = msg;
        }

        /// <summary>
        /// Runs a change to the form's controls on the form's thread, as the worker thread may not
        /// make it; once the form is closed and disposed, the change is dropped.
        /// </summary>
        private void onFormThread(Action action)
        {
            if (this.IsDisposed)
                return;
            if (this.InvokeRequired)
                this.Invoke(new Action(() => this.onFormThread(action)));
            else
                action();
        }

        /// <summary>
        /// A started step adds a row at the end, so taskNumber must equal the current row count.
        /// Otherwise the status goes to another row, or the index is out of range.
        /// </summary>
        private void reportProgress(int taskNumber, bool taskStart, string taskID = "", bool taskError = false)
        {
            if (this.IsDisposed)
                return;
            if (this.InvokeRequired)
            {
                this.Invoke(new Action(() => this.reportProgress(taskNumber, taskStart, taskID, taskError)));
                return;
            }
            // An error wins over taskStart and leaves the label count unchanged.
            if (taskError)
            {
                this.TasksList.Items[taskNumber].SubItems[1].Text = "Erro";
            }
            else if (taskStart)
            {
                this.TasksList.Items.Add(taskID);
                this.TasksList.Items[taskNumber].SubItems.Add("Executando");
                // Scrolls to the newest row so the running step stays in view.
                this.TasksList.Items[this.TasksList.Items.Count - 1].EnsureVisible();
            } else
            {
                this.TasksList.Items[taskNumber].SubItems[1].Text = "Ok";
                this.TasksList.Items[this.TasksList.Items.Count - 1].EnsureVisible();
                // Finishing step 15 with taskCount 16 shows "16 de 16 concluídas com êxito."
                this.RunningTaskLabel.Text = string.Format(this._runningTasksLabel, taskNumber + 1, this.taskCount);
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // A form closed while its synchronization runs stops it, as Cancelar does.
            if (disposing)
                this.cancelTokenSource.Cancel();
            if (disposing && (this.components != null))
                this.components.Dispose();
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SyncronizationForm));
            this.PlaceHolder = new System.Windows.Forms.Panel();
            this.tcTabs = new System.Windows.Forms.TabControl();
            this.TasksTab = new System.Windows.Forms.TabPage();
            this.TasksList = new System.Windows.Forms.ListView();
            this.ColTaskName = new System.Windows.Forms.ColumnHeader();
            this.ColTaskProgress = new System.Windows.Forms.ColumnHeader();
            this.ErrorsTab = new System.Windows.Forms.TabPage();
            this.txError = new System.Windows.Forms.RichTextBox();
            this.RunningTaskLabel = new System.Windows.Forms.Label();
            this.pbTaskProgress = new System.Windows.Forms.ProgressBar();
            this.btCancel = new System.Windows.Forms.Button();
            this.DetailSeparator = new System.Windows.Forms.GroupBox();
            this.PlaceHolder.SuspendLayout();
            this.tcTabs.SuspendLayout();
            this.TasksTab.SuspendLayout();
            this.ErrorsTab.SuspendLayout();
            this.SuspendLayout();
            // 
            // PlaceHolder
            // 
            this.PlaceHolder.BackColor = System.Drawing.SystemColors.Window;
            this.PlaceHolder.Controls.Add(this.tcTabs);
            this.PlaceHolder.Controls.Add(this.RunningTaskLabel);
            this.PlaceHolder.Controls.Add(this.pbTaskProgress);
            this.PlaceHolder.Controls.Add(this.btCancel);
            this.PlaceHolder.Controls.Add(this.DetailSeparator);
            this.PlaceHolder.Dock = System.Windows.Forms.DockStyle.Fill;
            this.PlaceHolder.Location = new System.Drawing.Point(0, 0);
            this.PlaceHolder.Name = "PlaceHolder";
            this.PlaceHolder.Padding = new System.Windows.Forms.Padding(0, 10, 0, 10);
            this.PlaceHolder.Size = new System.Drawing.Size(554, 260);
            this.PlaceHolder.TabIndex = 1;
            // 
            // tcTabs
            // 
            this.tcTabs.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom
            | System.Windows.Forms.AnchorStyles.Left
            | System.Windows.Forms.AnchorStyles.Right;
            this.tcTabs.Controls.Add(this.TasksTab);
            this.tcTabs.Controls.Add(this.ErrorsTab);
            this.tcTabs.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.tcTabs.Location = new System.Drawing.Point(9, 59);
            this.tcTabs.Name = "tcTabs";
            this.tcTabs.SelectedIndex = 0;
            this.tcTabs.Size = new System.Drawing.Size(536, 189);
            this.tcTabs.TabIndex = 21;
            // 
            // TasksTab
            // 
            this.TasksTab.Controls.Add(this.TasksList);
            this.TasksTab.Location = new System.Drawing.Point(4, 22);
            this.TasksTab.Name = "TasksTab";
            this.TasksTab.Padding = new System.Windows.Forms.Padding(3);
            this.TasksTab.Size = new System.Drawing.Size(528, 163);
            this.TasksTab.TabIndex = 0;
            this.TasksTab.Text = "Tarefas";
            this.TasksTab.UseVisualStyleBackColor = true;
            // 
            // TasksList
            // 
            this.TasksList.Alignment = System.Windows.Forms.ListViewAlignment.SnapToGrid;
            this.TasksList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.ColTaskName,
            this.ColTaskProgress});
            this.TasksList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TasksList.FullRowSelect = true;
            this.TasksList.HoverSelection = true;
            this.TasksList.Location = new System.Drawing.Point(3, 3);
            this.TasksList.MultiSelect = false;
            this.TasksList.Name = "TasksList";
            this.TasksList.Size = new System.Drawing.Size(522, 157);
            this.TasksList.TabIndex = 0;
            this.TasksList.UseCompatibleStateImageBehavior = false;
            this.TasksList.View = System.Windows.Forms.View.Details;
            // 
            // ColTaskName
            // 
            this.ColTaskName.Text = "Nome";
            this.ColTaskName.Width = 386;
            // 
            // ColTaskProgress
            // 
            this.ColTaskProgress.Text = "Progresso";
            this.ColTaskProgress.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.ColTaskProgress.Width = 115;
            // 
            // ErrorsTab
            // 
            this.ErrorsTab.Controls.Add(this.txError);
            this.ErrorsTab.Location = new System.Drawing.Point(4, 22);
            this.ErrorsTab.Name = "ErrorsTab";
            this.ErrorsTab.Padding = new System.Windows.Forms.Padding(3);
            this.ErrorsTab.Size = new System.Drawing.Size(528, 163);
            this.ErrorsTab.TabIndex = 1;
            this.ErrorsTab.Text = "Erros";
            this.ErrorsTab.UseVisualStyleBackColor = true;
            // 
            // txError
            // 
            this.txError.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txError.Location = new System.Drawing.Point(3, 3);
            this.txError.Name = "txError";
            this.txError.Size = new System.Drawing.Size(522, 157);
            this.txError.TabIndex = 0;
            this.txError.Text = "";
            // 
            // RunningTaskLabel
            // 
            this.RunningTaskLabel.AutoSize = true;
            this.RunningTaskLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.RunningTaskLabel.Location = new System.Drawing.Point(6, 10);
            this.RunningTaskLabel.Name = "RunningTaskLabel";
            this.RunningTaskLabel.Size = new System.Drawing.Size(192, 13);
            this.RunningTaskLabel.TabIndex = 20;
            this.RunningTaskLabel.Text = "{0} de 10 tarefas concluídas com êxito";
            // 
            // pbTaskProgress
            // 
            this.pbTaskProgress.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left
            | System.Windows.Forms.AnchorStyles.Right;
            this.pbTaskProgress.Location = new System.Drawing.Point(9, 37);
            this.pbTaskProgress.Name = "pbTaskProgress";
            this.pbTaskProgress.Size = new System.Drawing.Size(445, 15);
            this.pbTaskProgress.Step = 1;
            this.pbTaskProgress.TabIndex = 14;
            // 
            // btCancel
            // 
            this.btCancel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.btCancel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.btCancel.Location = new System.Drawing.Point(460, 30);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(87, 23);
            this.btCancel.TabIndex = 15;
            this.btCancel.Text = "Cancelar";
            this.btCancel.UseVisualStyleBackColor = true;
            this.btCancel.Click += new System.EventHandler(this.btCancelClick);
            // 
            // DetailSeparator
            // 
            this.DetailSeparator.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left
            | System.Windows.Forms.AnchorStyles.Right;
            this.DetailSeparator.Location = new System.Drawing.Point(9, 62);
            this.DetailSeparator.Name = "DetailSeparator";
            this.DetailSeparator.Size = new System.Drawing.Size(539, 4);
            this.DetailSeparator.TabIndex = 18;
            this.DetailSeparator.TabStop = false;
            // 
            // SyncronizationForm
            // 
            this.AccessibleRole = System.Windows.Forms.AccessibleRole.None;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoValidate = System.Windows.Forms.AutoValidate.Disable;
            this.CausesValidation = false;
            this.ClientSize = new System.Drawing.Size(554, 260);
            this.Controls.Add(this.PlaceHolder);
            this.Icon = resources.GetObject("$this.Icon") as System.Drawing.Icon;
            this.MaximizeBox = false;
            this.MinimumSize = new System.Drawing.Size(570, 298);
            this.Name = "SyncronizationForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Sincronização VALRELIN CRM";
            this.PlaceHolder.ResumeLayout(false);
            this.PlaceHolder.PerformLayout();
            this.tcTabs.ResumeLayout(false);
            this.TasksTab.ResumeLayout(false);
            this.ErrorsTab.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
