// Stand-in for Outlook (Microsoft.Office.Interop.Outlook): Outlook is a host program that can't be
// had here. It holds only what the add-in calls, and keeps the folders' items in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlItemType { olContactItem = 2, olDistributionListItem = 7 }

    public enum OlDefaultFolders { olFolderContacts = 10, olFolderSuggestedContacts = 30 }

    public class Application
    {
        public NameSpace Session { get; } = new NameSpace();

        /// <summary>An unsaved item; Save puts it in the Contacts folder.</summary>
        public object CreateItem(OlItemType itemType)
        {
            MAPIFolder contacts = Session.GetDefaultFolder(OlDefaultFolders.olFolderContacts);
            if (itemType == OlItemType.olContactItem) return new ContactItem(contacts);
            return new DistListItem(contacts);
        }
    }

    public class NameSpace
    {
        private readonly Dictionary<OlDefaultFolders, MAPIFolder> folders = new Dictionary<OlDefaultFolders, MAPIFolder>();

        /// <summary>
        /// Offline can be set in this stub; in Outlook it is read-only and reports the connection
        /// state.
        /// </summary>
        public bool Offline { get; set; }

        public MAPIFolder GetDefaultFolder(OlDefaultFolders folder)
        {
            lock (folders)
            {
                if (!folders.ContainsKey(folder)) folders[folder] = new MAPIFolder();
                return folders[folder];
            }
        }

        public Recipient CreateRecipient(string recipientName)
        {
            return new Recipient(recipientName);
        }
    }

    public class MAPIFolder
    {
        internal readonly List<object> content = new List<object>();

        public Items Items { get { return new Items(this); } }
    }

    /// <summary>A live view of its folder's items.</summary>
    public class Items : IEnumerable
    {
        private static readonly Regex filterPattern = new Regex(@"^\s*\[(\w+)\]\s*=\s*'(.*)'\s*$");
        private readonly MAPIFolder folder;

        internal Items(MAPIFolder folder)
        {
            this.folder = folder;
        }

        private object[] snapshot()
        {
            lock (folder.content) return folder.content.ToArray();
        }

        public int Count { get { return snapshot().Length; } }

        public IEnumerator GetEnumerator()
        {
            return snapshot().GetEnumerator();
        }

        /// <summary>The first item whose property equals the value of a "[Property]='value'" filter, or null.</summary>
        public object Find(string filter)
        {
            // Only a single [Property]='value' equality is accepted here, and any other filter
            // throws ArgumentException. Outlook's Find also takes other comparison operators and
            // And/Or combinations.
            Match m = filterPattern.Match(filter);
            if (!m.Success) throw new ArgumentException("Filtro inválido: " + filter);
            string value = m.Groups[2].Value.Replace("''", "'");
            return snapshot().FirstOrDefault(item =>
            {
                var property = item.GetType().GetProperty(m.Groups[1].Value);
                return property != null && string.Equals(property.GetValue(item) as string, value, StringComparison.OrdinalIgnoreCase);
            });
        }
    }

    public abstract class OutlookItem
    {
        private readonly MAPIFolder folder;

        internal OutlookItem(MAPIFolder folder)
        {
            this.folder = folder;
        }

        public void Save()
        {
            lock (folder.content) if (!folder.content.Contains(this)) folder.content.Add(this);
        }

        public void Delete()
        {
            lock (folder.content) folder.content.Remove(this);
        }
    }

    public class ContactItem : OutlookItem
    {
        internal ContactItem(MAPIFolder folder) : base(folder) { }

        public string User1 { get; set; }
        public string Body { get; set; }
        public string Email1Address { get; set; }
        public string Email2Address { get; set; }
        public string FullName { get; set; }
        public string CompanyName { get; set; }
    }

    public class DistListItem : OutlookItem
    {
        private readonly List<Recipient> members = new List<Recipient>();

        internal DistListItem(MAPIFolder folder) : base(folder) { }

        public string DLName { get; set; }

        public int MemberCount { get { return members.Count; } }

        public void AddMember(Recipient recipient)
        {
            members.Add(recipient);
        }

        /// <summary>Members are numbered from 1, as in Outlook.</summary>
        public Recipient GetMember(int index)
        {
            return members[index - 1];
        }
    }

    public class Recipient
    {
        internal Recipient(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
        public string Address { get; private set; }
        public bool Resolved { get; private set; }

        /// <summary>Resolves when the name is an e-mail address.</summary>
        public bool Resolve()
        {
            // A display name never resolves in this stub, unlike in Outlook, which also looks
            // names up in its address books.
            Resolved = Name != null && Regex.IsMatch(Name, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
            Address = Resolved ? Name : null;
            return Resolved;
        }
    }
}
