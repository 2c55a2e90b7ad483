/*
 * Keeps CRM accounts in a local CRM_ACCOUNT table, queried through SQLiteDatabase, and links them
 * to Outlook contacts. Records from the CRM model come in through createValrelinAccount or
 * getLocalValrelinAccount. These split the combined full name into name and alias and copy the
 * other fields. save then builds a column-to-value dictionary and passes it to the DBManager as an
 * insert, or as an update when a stored row with the same ID_CRM exists. The read methods run
 * SELECT statements and rebuild objects through convertDataRowToCRMAccount. generateOutlookContact
 * writes the CRM id into a contact's User1 field, and findOutlookContactByCRMID later searches
 * that field.
 */
using Microsoft.Office.Interop.Outlook;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace CRMOutlook.db.model
{
    /// <summary>
    /// Holds one CRM_ACCOUNT row. Every string property setter except IDERP turns null or
    /// whitespace into "". As a result those getters never return null, and save can call Trim and
    /// Replace on them without checks.
    /// </summary>
    public class CRMAccount
    {
        public static readonly string _TNAME = "CRM_ACCOUNT";
        /// <summary>
        /// The column names here must match the keys that save puts in its dictionary and the names
        /// that convertDataRowToCRMAccount reads back.
        /// </summary>
        public static readonly string _STCREATE =
            "CREATE TABLE CRM_ACCOUNT " +
            "(ID INTEGER PRIMARY KEY ASC, " +
            "ID_CRM INTEGER, " +
            "ID_ERP VARCHAR(25), " +
            "NAME VARCHAR(400), " +
            "ALIAS VARCHAR(120), " +
            "EMAIL_1 VARCHAR(400), " +
            "EMAIL_2 VARCHAR(400), " +
            "P_TYPE VARCHAR(50), " +
            "ID_COMPANY VARCHAR(400), " +
            "NAME_COMPANY VARCHAR(400), " +
            "T_PHONE_1 VARCHAR(640), " +
            "PHONE_1 VARCHAR(60), " +
            "T_PHONE_2 VARCHAR(640), " +
            "PHONE_2 VARCHAR(60) );";

        /// <summary>
        /// _id is the local row key in the ID column. _idCRM is the account's id in the CRM, and it
        /// is the value that lookups, updates and Outlook links match on.
        /// </summary>
        private int _id;
        private int _idCRM;

        /// <summary>
        /// Browsable(false) hides the local key from property grids and from columns that
        /// data-bound grids generate automatically.
        /// </summary>
        [Browsable(false)]
        public int ID
        {
            get { return _id; }
            set { _id = value; }
        }
        public int IDCRM
        {
            get { return _idCRM; }
            set { _idCRM = value; }
        }
        /// <summary>
        /// The value is stored exactly as given, so unlike the other string properties it can
        /// become null after construction.
        /// </summary>
        public string IDERP
        {
            get { return _idERP; }
            set { _idERP = value; }
        }
        public string Name
        {
            get { return _name; }
            set
            {
                // Only null or all-whitespace input is replaced, so "   " becomes "" while "  x "
                // keeps its spaces because nothing is trimmed here.
                _name = !String.IsNullOrWhiteSpace(value) ? value : "";
            }
        }
        /// <summary>
        /// The value is kept in its given case. Lowercasing and trimming happen only in save and in
        /// convertDataRowToCRMAccount, so the in-memory value can differ from the stored one until
        /// the account is reloaded.
        /// </summary>
        public string Email_1
        {
            get { return _email1; }
            set
            {
                _email1 = !String.IsNullOrWhiteSpace(value) ? value : "";
            }
        }
        public string Email_2
        {
            get { return _email2; }
            set
            {
                _email2 = !String.IsNullOrWhiteSpace(value) ? value : "";
            }
        }
        public string PersonType
        {
            get { return _pType; }
            set
            {
                _pType = !String.IsNullOrWhiteSpace(value) ? value : "";
            }
        }
        public string Phone_1
        {
            get { return _phone1; }
            set
            {
                _phone1 = !String.IsNullOrWhiteSpace(value) ? value : "";
            }
        }
        public string Phone_2
        {
            get { return _phone2; }
            set
            {
                _phone2 = !String.IsNullOrWhiteSpace(value) ? value : "";
            }
        }
        public string CompanyID
        {
            get { return _idCompany; }
            set
            {
                _idCompany = !String.IsNullOrWhiteSpace(value) ? value : "";
            }
        }
        public string CompanyName
        {
            get { return _companyName; }
            set
            {
                _companyName = !String.IsNullOrWhiteSpace(value) ? value : "";
            }
        }
        public string Alias
        {
            get { return _alias; }
            set
            {
                _alias = !String.IsNullOrWhiteSpace(value) ? value : "";
            }
        }
        /// <summary>
        /// Returns this and never assigns ID. When isNewAccount is false, a stored row with the
        /// same ID_CRM turns the save into an update of that row's local ID, and no row means an
        /// insert. When isNewAccount is true, the lookup is skipped and an insert is always issued,
        /// even if that ID_CRM is already stored.
        /// </summary>
        public CRMAccount save(Boolean isNewAccount, DBManager manager)
        {
            Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name,
                    MethodBase.GetCurrentMethod().Name,
                    "Init. name: " + this.Name.Replace("'", " "));
            try
            {
                Dictionary<String, String> values = new Dictionary<string, string>();
                // The int is turned into text by concatenation, so a default IDCRM of 0 is stored
                // as "0".
                values.Add("ID_CRM", this.IDCRM + "");
                values.Add("ID_ERP", this.IDERP);
                // Apostrophes in free text become spaces, so "Rock'n roll" is stored as "Rock n
                // roll". P_TYPE, ID_ERP and ID_COMPANY are passed unchanged.
                values.Add("NAME", this.Name.Replace("'", " "));
                // Emails get the same trim, lowercase and apostrophe treatment that
                // getAccountsByEmail and isCRMAccountOnAddin apply to their argument, which lets
                // those exact-match queries find this row.
                values.Add("EMAIL_1", this.Email_1.Trim().ToLower().Replace("'", " "));
                values.Add("EMAIL_2", this.Email_2.Trim().ToLower().Replace("'", " "));
                values.Add("P_TYPE", this.PersonType);
                values.Add("PHONE_1", this.Phone_1.Replace("'", " "));
                values.Add("PHONE_2", this.Phone_2.Replace("'", " "));
                values.Add("ID_COMPANY", this.CompanyID);
                values.Add("NAME_COMPANY", this.CompanyName.Replace("'", " "));
                values.Add("ALIAS", this.Alias.Replace("'", " "));

                if (!isNewAccount)
                {
                    // The match uses ID_CRM, not this.ID. The WHERE clause takes the local ID of
                    // the row that was found, so the ID held by this object plays no part.
                    CRMAccount acc = CRMAccount.hasAccountByIDCRM(this.IDCRM + "");
                    if (acc != null)
                    {
                        Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name,
                            MethodBase.GetCurrentMethod().Name,
                            "UPDATE: " + acc.ID);
                        manager.addUpdateCommand(CRMAccount._TNAME, values, "ID = " + acc.ID);
                    }
                    else
                    {
                        Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name,
                            MethodBase.GetCurrentMethod().Name,
                            "INSERT: " + this.IDCRM);
                        manager.addInsertCommand(CRMAccount._TNAME, values);
                    }
                }
                else
                {
                    Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name,
                        MethodBase.GetCurrentMethod().Name,
                        "INSERT: " + this.IDCRM);
                    manager.addInsertCommand(CRMAccount._TNAME, values);
                }
            }
            catch (System.Exception ex)
            {
                Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name,
                    MethodBase.GetCurrentMethod().Name,
                    "ERROR: " + ex.Message + " - " + (ex.InnerException != null ? ex.InnerException.ToString() : ""));
                // Any failure in the lookup or in the manager calls is logged and then passed on
                // to the caller.
                throw ex;
            }
            Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name,
                   MethodBase.GetCurrentMethod().Name,
                   "End.");
            return this;
        }
        /// <summary>
        /// fullName is read as name, then "/$/", then alias, and the text before the first
        /// separator is the name: "Acme/$/ACM" gives "Acme". A null fullName or one without the
        /// separator gives "", not the whole string.
        /// </summary>
        static string getAccountName(CRMOutlook.model.account acc)
        {
            if (acc.fullName != null && acc.fullName.Contains("/$/"))
            {
                string[] stmp = acc.fullName.Split(new string[] { "/$/" }, StringSplitOptions.None);
                return stmp[0];
            }
            else
                return "";
        }
        /// <summary>
        /// Index 1 is the text between the first and second separators: "Acme/$/ACM" gives "ACM",
        /// "a/$/b/$/c" gives "b" and "x/$/" gives "". The Contains check guarantees that index 1
        /// exists.
        /// </summary>
        static string getAccountAlias(CRMOutlook.model.account acc)
        {
            if (acc.fullName != null && acc.fullName.Contains("/$/"))
            {
                string[] stmp = acc.fullName.Split(new string[] { "/$/" }, StringSplitOptions.None);
                return stmp[1];
            }
            else
                return "";
        }
        /// <summary>
        /// Returns every row, sorted by NAME with COLLATE NOCASE, so "acme" and "Acme" sort
        /// together. On failure it logs, shows a message box and rethrows, so callers get both a
        /// dialog and the exception.
        /// </summary>
        public static List<CRMAccount> loadAccounts()
        {
            Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name,
                    MethodBase.GetCurrentMethod().Name,
                    "Init.");
            List<CRMAccount> accountsFound = new List<CRMAccount>();
            try
            {
                DataTable results = new SQLiteDatabase().GetDataTable("SELECT * FROM " + _TNAME + " ORDER BY NAME COLLATE NOCASE ");
                foreach (DataRow r in results.Rows)
                {
                    accountsFound.Add(convertDataRowToCRMAccount(r));
                }
            }
            catch (System.Exception ex)
            {
                Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name,
                    MethodBase.GetCurrentMethod().Name,
                    "ERROR: " + ex.Message + " - " + ex.InnerException);
                MessageBox.Show("The following error has occurred:\n\n" + ex.Message.ToString() + "\n\n");
                throw ex;
            }
            Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name,
                    MethodBase.GetCurrentMethod().Name,
                    "End.");
            return accountsFound;
        }
        public static List<CRMAccount> getAccountsByEmail(String email)
        {
            Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name,
                    MethodBase.GetCurrentMethod().Name,
                    "Init. Email: " + email);
            List<CRMAccount> accountsFound = new List<CRMAccount>();
            try
            {
                // Replacing apostrophes keeps the value from closing the quoted literal in the SQL
                // below, and it mirrors how save stored the emails.
                email = email.Trim().ToLower().Replace("'", " ");
                DataTable results = new SQLiteDatabase().GetDataTable("SELECT * FROM " + _TNAME +
                    " WHERE EMAIL_1 = '" + email + "' OR EMAIL_2 = '" + email + "' ORDER BY NAME COLLATE NOCASE");
                foreach (DataRow r in results.Rows)
                {
                    accountsFound.Add(convertDataRowToCRMAccount(r));
                }
            }
            catch (System.Exception ex)
            {
                Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name,
                    MethodBase.GetCurrentMethod().Name,
                    "ERROR: " + ex.Message + " - " + (ex.InnerException != null ? ex.InnerException.ToString() : ""));
                MessageBox.Show("The following error has occurred:\n\n" + ex.Message.ToString() + "\n\n");
                throw ex;
            }
            return accountsFound;
        }
        /// <summary>
        /// Creates or updates the Outlook contact for this account and saves it. The contact is
        /// searched by CRM id in User1 within the given Items. When it is missing, a new contact
        /// item is created and tagged with User1 so that the next call finds it.
        /// </summary>
        public CRMAccount generateOutlookContact(Items contacts)
        {
            Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name,
                    MethodBase.GetCurrentMethod().Name,
                    "Init. Email1: " + this.Email_1);
            ContactItem contact = findOutlookContactByCRMID(this.IDCRM + "", contacts);
            if (contact == null)
            {
                Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name,
                    MethodBase.GetCurrentMethod().Name,
                    "Create contact: " + this.Name + " ID: " + this.IDCRM);
                contact = AddinHelper.Application.CreateItem(OlItemType.olContactItem) as ContactItem;
                contact.User1 = this.IDCRM + "";
            }
            // The marker text is appended only once. A body that already contains it is left
            // alone, so repeated syncs do not stack lines, but the id inside an existing marker is
            // never refreshed.
            if (String.IsNullOrEmpty(contact.Body) || !contact.Body.Contains("Integrado com o Plugin VALRELIN CRM."))
            {
                contact.Body += "\n\nIntegrado com o Plugin VALRELIN CRM. ID CRM: " + this.IDCRM;
            }
            // Both addresses are overwritten on every call, so an account with no second email
            // clears Email2Address on the contact.
            contact.Email1Address = !String.IsNullOrWhiteSpace(this.Email_1) ? this.Email_1 : "";
            contact.Email2Address = !String.IsNullOrWhiteSpace(this.Email_2) ? this.Email_2 : "";
            contact.FullName = this.Name;
            contact.CompanyName = !String.IsNullOrWhiteSpace(this.CompanyName) ? this.CompanyName : "";
            contact.Save();
            
            Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name,
                    MethodBase.GetCurrentMethod().Name,
                    "End.");
            return this;
        }
        /// <summary>
        /// Searches the default Contacts folder and then Suggested Contacts, checking Email1Address
        /// before Email2Address in each, and returns the first hit or null. The email is not
        /// lowercased here, unlike the table lookups. A SystemException is logged and swallowed,
        /// and the method returns null, including when a found item cannot be cast to ContactItem.
        /// </summary>
        public static ContactItem findOutlookContactByEmail(String email)
        {
            Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name,
                    MethodBase.GetCurrentMethod().Name,
                    "Init. email: " + email);
            ContactItem contact = null;
            try
            {
                MAPIFolder folder = AddinHelper.Application.Session.GetDefaultFolder(OlDefaultFolders.olFolderContacts);
                if (folder != null && folder.Items != null && folder.Items.Count > 0) // -- olFolderContacts
                {
                    // Single quotes are doubled so they stay literal inside the Find filter, so
                    // "o'x@y" becomes "o''x@y". The SQL queries in this class turn them into
                    // spaces instead.
                    contact = (ContactItem)folder.Items.Find(String.Format("[Email1Address]='{0}'", email.Replace("'", "''")));
                    if (contact != null)
                    {
                        Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name,
                            MethodBase.GetCurrentMethod().Name,
                            "Contact found (email1): " + email);
                        return contact;
                    }
                    contact = (ContactItem)folder.Items.Find(String.Format("[Email2Address]='{0}'", email.Replace("'", "''")));
                    if (contact != null)
                    {
                        Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name,
                            MethodBase.GetCurrentMethod().Name,
                            "Contact found (email2): " + email);
                        return contact;
                    }
                }
                // This fallback runs whenever the Contacts folder is empty or has no match on
                // either address.
                folder = AddinHelper.Application.Session.GetDefaultFolder(OlDefaultFolders.olFolderSuggestedContacts);
                if (folder != null && folder.Items != null && folder.Items.Count > 0)
                {
                    contact = (ContactItem)folder.Items.Find(String.Format("[Email1Address]='{0}'", email.Replace("'", "''")));
                    if (contact != null)
                    {
                        Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name,
                            MethodBase.GetCurrentMethod().Name,
                            "Contact found (email1): " + email);
                        return contact;
                    }
                    contact = (ContactItem)folder.Items.Find(String.Format("[Email2Address]='{0}'", email.Replace("'", "''")));
                    if (contact != null)
                    {
                        Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name,
                            MethodBase.GetCurrentMethod().Name,
                            "Contact found (email2): " + email);
                        return contact;
                    }
                }
            }
            catch (System.SystemException ex)
            {
                Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name,
                    MethodBase.GetCurrentMethod().Name,
                    "ERROR: " + ex.Message + " - " + (ex.InnerException != null ? ex.InnerException.ToString() : ""));
            }
            Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name,
                    MethodBase.GetCurrentMethod().Name,
                    "End. not found contact!");
            return null;
        }
        /// <summary>
        /// Returns the first item whose User1 equals idCRM as text; for example, "42" builds the
        /// filter [User1]='42'. An empty collection skips Find and returns null. Errors are logged
        /// and rethrown, unlike in findOutlookContactByEmail.
        /// </summary>
        public static ContactItem findOutlookContactByCRMID(String idCRM, Items contacts)
        {
            Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name,
                    MethodBase.GetCurrentMethod().Name,
                    "Init. ID CRM: " + idCRM);
            try
            {
                if (contacts.Count > 0)
                {
                    return (ContactItem)contacts.Find(String.Format("[User1]='{0}'", idCRM));
                }
            }
            catch (SystemException ex)
            {
                Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name,
                    MethodBase.GetCurrentMethod().Name,
                    "ERROR: " + ex.Message + " - " + (ex.InnerException != null ? ex.InnerException.ToString() : ""));
                throw ex;
            }
            Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name,
                    MethodBase.GetCurrentMethod().Name,
                    "End. Contact not found");
            return null;
        }
        /// <summary>
        /// Pairs a CRM id with an email. The setters are private, so the values are fixed by the
        /// constructor. Chaining to this() assigns the auto-property backing fields first, which
        /// lets the struct constructor set the properties.
        /// </summary>
        public struct AccountData
        {
            public AccountData(int _idCRM, String _email) : this()
            {
                idCRM = _idCRM;
                email = _email;
            }
            /// <summary>
            /// ID do contato no CRM
            /// </summary>
            public int idCRM { get; private set; }

            /// <summary>
            /// Email do contato
            /// </summary>
            public String email { get; private set; }
        }
        /// <summary>
        /// These start as empty strings so a new object's getters return "" before any setter runs.
        /// _idERP is the only one that its setter can later set to null.
        /// </summary>
        private String _idERP = String.Empty;
        private String _pType = String.Empty;
        private String _name = String.Empty;
        private String _email1 = String.Empty;
        private String _email2 = String.Empty;
        private String _idCompany = String.Empty;
        private String _companyName = String.Empty;
        private String _phone1 = String.Empty;
        private String _phone2 = String.Empty;
        private String _alias = string.Empty;
        /// <summary>
        /// Builds a new, unsaved account with the given local ID and does no database lookup.
        /// Non-numeric idCRM text makes Convert.ToInt32 throw FormatException.
        /// </summary>
        public static CRMAccount createValrelinAccount(CRMOutlook.model.account acc, int ID)
        {
            Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name,
                    MethodBase.GetCurrentMethod().Name,
                    "Init. account: " + acc.fullName);
            CRMAccount crmAcc = new CRMAccount();
            crmAcc.ID = ID;
            crmAcc.IDCRM = Convert.ToInt32(acc.idCRM);
            crmAcc.IDERP = acc.idERP;
            crmAcc.Name = getAccountName(acc);
            crmAcc.Email_1 = acc.email1;
            crmAcc.Email_2 = acc.email2;
            crmAcc.CompanyName = acc.cCompany;
            crmAcc.CompanyID = acc.idCompany;
            crmAcc.PersonType = acc.pType;
            crmAcc.Phone_1 = acc.phone1;
            crmAcc.Phone_2 = acc.phone2;
            crmAcc.Alias = getAccountAlias(acc);
            Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name,
                    MethodBase.GetCurrentMethod().Name,
                    "End.");
            return crmAcc;
        }
        /// <summary>
        /// Starts from the stored row with the same ID_CRM when one exists, so its local ID is kept
        /// while every other field is overwritten from the CRM record. Without a stored row, the
        /// result has ID 0. Nothing is written until save is called.
        /// </summary>
        public static CRMAccount getLocalValrelinAccount(CRMOutlook.model.account acc)
        {
            Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name,
                    MethodBase.GetCurrentMethod().Name,
                    "Init. account: " + acc.fullName);
            CRMAccount crmAcc = hasAccountByIDCRM(acc.idCRM);
            if (crmAcc == null)
            {
                crmAcc = new CRMAccount();
            }
            crmAcc.IDCRM = Convert.ToInt32(acc.idCRM);
            crmAcc.IDERP = acc.idERP;
            crmAcc.Name = getAccountName(acc);
            crmAcc.Email_1 = acc.email1;
            crmAcc.Email_2 = acc.email2;
            crmAcc.CompanyName = acc.cCompany;
            crmAcc.CompanyID = acc.idCompany;
            crmAcc.PersonType = acc.pType;
            crmAcc.Phone_1 = acc.phone1;
            crmAcc.Phone_2 = acc.phone2;
            crmAcc.Alias = getAccountAlias(acc);
            Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name,
                    MethodBase.GetCurrentMethod().Name,
                    "End.");
            return crmAcc;
        }
        /// <summary>
        /// Returns the first row with that ID_CRM, or null when there is none. idCRM is converted
        /// to int before going into the SQL, so " 42 " matches 42, a null string matches 0, and
        /// non-numeric text throws FormatException, which the catch shows and rethrows.
        /// </summary>
        public static CRMAccount hasAccountByIDCRM(String idCRM)
        {
            Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name,
                    MethodBase.GetCurrentMethod().Name,
                    "Init. ID: " + idCRM);
            CRMAccount accountFound = null;
            try
            {
                DataTable results = new SQLiteDatabase().GetDataTable("SELECT * FROM " + _TNAME +
                    " WHERE ID_CRM = " + Convert.ToInt32(idCRM));
                // The loop body returns on the first row, so when several rows share an ID_CRM,
                // any others are ignored.
                foreach (DataRow r in results.Rows)
                {
                    accountFound = convertDataRowToCRMAccount(r);
                    Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name,
                        MethodBase.GetCurrentMethod().Name,
                        "End.");
                    return accountFound;
                }
            }
            catch (System.Exception ex)
            {
                Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name,
                    MethodBase.GetCurrentMethod().Name,
                    "ERROR: " + ex.Message + " - " + (ex.InnerException != null ? ex.InnerException.ToString() : ""));
                MessageBox.Show("The following error has occurred:\n\n" + ex.Message.ToString() + "\n\n");
                throw ex;
            }
            return null;
        }
        /// <summary>
        /// Checks EMAIL_1 first and queries EMAIL_2 only when that finds nothing. Each query stops
        /// at one row because of LIMIT 1. The email is normalized in the same way save normalizes
        /// it.
        /// </summary>
        public static Boolean isCRMAccountOnAddin(String email)
        {
            Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name,
                    MethodBase.GetCurrentMethod().Name,
                    "Init. Email: " + email);
            try
            {
                email = email.Trim().ToLower().Replace("'", " ");
                DataTable results = new SQLiteDatabase().GetDataTable("SELECT ID FROM " + _TNAME +
                    " WHERE EMAIL_1 = '" + email + "'" + " LIMIT 1");
                if (results.Rows.Count > 0)
                {
                    Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name,
                        MethodBase.GetCurrentMethod().Name,
                        "Found.");
                    return true;
                }
                results = new SQLiteDatabase().GetDataTable("SELECT ID FROM " + _TNAME +
                    " WHERE EMAIL_2 = '" + email + "'" + " LIMIT 1");
                Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name,
                    MethodBase.GetCurrentMethod().Name,
                    "Found: " + (results.Rows.Count > 0));
                return results.Rows.Count > 0 ? true : false;
            }
            catch (System.Exception ex)
            {
                Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name,
                    MethodBase.GetCurrentMethod().Name,
                    "ERROR: " + ex.Message + " - " + (ex.InnerException != null ? ex.InnerException.ToString() : ""));
                MessageBox.Show("The following error has occurred:\n\n" + ex.Message.ToString() + "\n\n");
                throw ex;
            }
        }
        /// <summary>
        /// Reverses save. ID and ID_CRM pass through ToString and Convert.ToInt32, so a NULL in
        /// either column turns into "" and throws FormatException. Other NULL text columns become
        /// "" through DBNull.ToString, and the emails are trimmed and lowercased again.
        /// </summary>
        static CRMAccount convertDataRowToCRMAccount(DataRow r)
        {
            Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name,
                    MethodBase.GetCurrentMethod().Name,
                    "Init. Name: " + r["NAME"].ToString());
            CRMAccount acc = new CRMAccount();
            acc.ID = Convert.ToInt32(r["ID"].ToString());
            acc.IDCRM = Convert.ToInt32(r["ID_CRM"].ToString());
            acc.IDERP = r["ID_ERP"].ToString();
            acc.Name = r["NAME"].ToString();
            acc.Email_1 = r["EMAIL_1"].ToString().Trim().ToLower();
            acc.Email_2 = r["EMAIL_2"].ToString().Trim().ToLower();
            acc.PersonType = r["P_TYPE"].ToString();
            acc.CompanyID = r["ID_COMPANY"].ToString();
            acc.CompanyName = r["NAME_COMPANY"].ToString();
            acc.Phone_1 = r["PHONE_1"].ToString();
            acc.Phone_2 = r["PHONE_2"].ToString();
            acc.Alias = r["ALIAS"].ToString();
            Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name,
                    MethodBase.GetCurrentMethod().Name,
                    "End.");
            return acc;
        }
    }
}
