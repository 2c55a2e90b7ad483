using System.Windows.Forms;
using CRMOutlook.db.model;

namespace CRMOutlook.ui
{
    /// <summary>
    /// The add-in's CRM panel: the local tasks, reloaded when a synchronization completes.
    /// </summary>
    public class CRMPanel : UserControl
    {
        internal readonly ListView tasksList = new ListView();

        public CRMPanel()
        {
            tasksList.Dock = DockStyle.Fill;
            tasksList.View = View.Details;
            tasksList.FullRowSelect = true;
            tasksList.Columns.Add("Descrição", 200);
            tasksList.Columns.Add("Conta", 150);
            tasksList.Columns.Add("Início", 80);
            Controls.Add(tasksList);
            loadTasks();
        }

        /// <summary>Called from the synchronization's worker thread: reloads on the panel's own thread.</summary>
        public void syncCompleted()
        {
            if (InvokeRequired)
                Invoke(new MethodInvoker(loadTasks));
            else
                loadTasks();
        }

        private void loadTasks()
        {
            tasksList.Items.Clear();
            foreach (CRMTask task in CRMTask.loadTasks())
                tasksList.Items.Add(new ListViewItem(new string[] { task.Description, task.AccountName, task.DateStart }));
        }
    }
}
