// Does Outlook's part of starting the add-in, since Outlook can't be had here: it makes the Outlook
// stand-in's Application, starts the add-in, shows a button for each of its ribbon commands, its
// CRM panel, and the Contacts folder's items, listed again every two seconds.
using System;
using System.Linq;
using System.Windows.Forms;
using CRMOutlook;
using Outlook = Microsoft.Office.Interop.Outlook;

static class Program
{
    /// <summary>
    /// Windows Forms needs the single-threaded apartment on the thread that runs its message loop,
    /// which Application.Run starts below.
    /// </summary>
    [STAThread]
    static void Main()
    {
        var outlook = new Outlook.Application();
        var addin = new Addin();
        addin.start(outlook);

        var window = new Form { Text = "Outlook (stand-in) - CRM", Width = 1100, Height = 600 };
        var contacts = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
        foreach (string column in new[] { "Contato / lista", "E-mails", "Empresa / membros" })
            contacts.Columns.Add(column, 220);
        var panel = AddinHelper.crmPanel();
        panel.Dock = DockStyle.Right;
        panel.Width = 440;
        var ribbon = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 34 };
        ribbon.Controls.Add(command("Configurar", addin.configure));
        // false asks for a partial synchronization, and true for a total one.
        ribbon.Controls.Add(command("Sincronizar parcial", () => addin.synchronize(false)));
        ribbon.Controls.Add(command("Sincronizar total", () => addin.synchronize(true)));
        // Docking goes from the end of the collection to its start. The ribbon and the panel take
        // their edges first, and the list, placed first here, fills what remains; moving it later
        // would let it cover them.
        window.Controls.AddRange(new Control[] { contacts, panel, ribbon });
        // A Windows Forms timer raises Tick on the window's thread, so the list can be rebuilt
        // there directly. The first listing appears only after the first 2000 ms.
        var relist = new Timer { Interval = 2000, Enabled = true };
        relist.Tick += (sender, e) => listContacts(outlook, contacts);
        Application.Run(window);
    }

    static Button command(string text, Action run)
    {
        var button = new Button { Text = text, AutoSize = true };
        button.Click += (sender, e) => run();
        return button;
    }

    static void listContacts(Outlook.Application outlook, ListView view)
    {
        // The whole list is rebuilt on each tick, so a selection does not survive it.
        view.Items.Clear();
        foreach (object item in outlook.Session.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderContacts).Items)
        {
            var contact = item as Outlook.ContactItem;
            var list = item as Outlook.DistListItem;
            // Items of other types are skipped. A contact's two addresses are joined by a space. A
            // list shows its members' names, read with GetMember from 1 to MemberCount, so a list
            // of 3 calls GetMember(1), (2) and (3).
            if (contact != null)
                view.Items.Add(new ListViewItem(new[] { contact.FullName, contact.Email1Address + " " + contact.Email2Address, contact.CompanyName }));
            else if (list != null)
                view.Items.Add(new ListViewItem(new[] { list.DLName, "(lista de distribuição)",
                    string.Join(", ", Enumerable.Range(1, list.MemberCount).Select(i => list.GetMember(i).Name)) }));
        }
    }
}
