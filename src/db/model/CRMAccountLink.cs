/*
 * Maps between account objects and rows of the local SQLite table CRM_ACCOUNT_LINK, whose layout
 * is given by the create statement below. The factory methods copy an account's fields into a
 * link, splitting its full name into name and alias. The read methods run one query each on a new
 * SQLiteDatabase and turn the rows into objects through convertDataRowToCRMAccountLink. save
 * builds column values and passes an insert or an update to the DBManager it is given, using
 * getAccountLinkByIDCRM to decide which. Most members log on entry and exit; on failure they log
 * the exception and rethrow it, and the read methods also show it in a message box.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Reflection;
using System.Windows.Forms;
using CRMOutlook.model;

namespace CRMOutlook.db.model
{
    public class CRMAccountLink
    {
        public static readonly string _TNAME = "CRM_ACCOUNT_LINK";
        /// <summary>
        /// ID is declared INTEGER PRIMARY KEY, so SQLite fills it in on insert when no value is
        /// given; save never supplies ID, so new rows get their key this way.
        /// </summary>
        public static readonly string _STCREATE = "CREATE TABLE " + _TNAME +
                                                  " (ID INTEGER PRIMARY KEY ASC, ID_CRM INTEGER, ID_ERP VARCHAR(25), NAME VARCHAR(400), ALIAS VARCHAR(120), EMAIL_1 VARCHAR(400), EMAIL_2 VARCHAR(400), P_TYPE VARCHAR(50), ID_COMPANY TEXT, NAME_COMPANY VARCHAR(400), T_PHONE_1 VARCHAR(640), PHONE_1 VARCHAR(60), T_PHONE_2 VARCHAR(640), PHONE_2 VARCHAR(60) );";

        /// <summary>
        /// _id is the local row key, while _idCRM is the CRM identifier that save and
        /// getAccountLinkByIDCRM use to find an existing row.
        /// </summary>
        private int _id;
        private int _idCRM;
        /// <summary>
        /// String fields start as empty, so a new instance never returns null. The setters below
        /// keep this by turning null or blank input into "", but IDERP stores whatever it is given.
        /// </summary>
        private string _idERP = string.Empty;
        private string _pType = string.Empty;
        private string _name = string.Empty;
        private string _email1 = string.Empty;
        private string _email2 = string.Empty;
        private string _idCompany = string.Empty;
        private string _companyName = string.Empty;
        private string _phone1 = string.Empty;
        private string _phone2 = string.Empty;
        private string _alias = string.Empty;

        /// <summary>
        /// Browsable(false) hides ID from a PropertyGrid and from columns that a DataGridView
        /// generates automatically when data-bound.
        /// </summary>
        [Browsable(false)]
        public int ID
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }

        public int IDCRM
        {
            get
            {
                return _idCRM;
            }
            set
            {
                _idCRM = value;
            }
        }

        public string IDERP
        {
            get
            {
                return _idERP;
            }
            set
            {
                _idERP = value;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                // Null, empty or whitespace-only input becomes "". Any other value is kept
                // untrimmed, so " Ann " stays " Ann ". Every string property below except IDERP
                // follows the same rule.
                _name = !string.IsNullOrWhiteSpace(value) ? value : "";
            }
        }

        public string Email_1
        {
            get
            {
                return _email1;
            }
            set
            {
                _email1 = !string.IsNullOrWhiteSpace(value) ? value : "";
            }
        }

        public string Email_2
        {
            get
            {
                return _email2;
            }
            set
            {
                _email2 = !string.IsNullOrWhiteSpace(value) ? value : "";
            }
        }

        public string PersonType
        {
            get
            {
                return _pType;
            }
            set
            {
                _pType = !string.IsNullOrWhiteSpace(value) ? value : "";
            }
        }

        public string Phone_1
        {
            get
            {
                return _phone1;
            }
            set
            {
                _phone1 = !string.IsNullOrWhiteSpace(value) ? value : "";
            }
        }

        public string Phone_2
        {
            get
            {
                return _phone2;
            }
            set
            {
                _phone2 = !string.IsNullOrWhiteSpace(value) ? value : "";
            }
        }

        public string CompanyID
        {
            get
            {
                return _idCompany;
            }
            set
            {
                _idCompany = !string.IsNullOrWhiteSpace(value) ? value : "";
            }
        }

        public string CompanyName
        {
            get
            {
                return _companyName;
            }
            set
            {
                _companyName = !string.IsNullOrWhiteSpace(value) ? value : "";
            }
        }

        public string Alias
        {
            get
            {
                return _alias;
            }
            set
            {
                _alias = !string.IsNullOrWhiteSpace(value) ? value : "";
            }
        }

        /// <summary>
        /// Returns the same instance. After an insert, its ID is not updated with the key the
        /// database assigns.
        /// </summary>
        public CRMAccountLink save(bool isNewAccount, DBManager manager)
        {
            Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "Init. name: " + Name.Replace("'", " "));

            try
            {
                // Apostrophes become spaces in the name, e-mails, phones, company name and alias.
                // ID_ERP, P_TYPE and ID_COMPANY are passed on unchanged.
                Dictionary<string, string> values = new Dictionary<string, string>();
                values.Add("ID_CRM", IDCRM.ToString());
                values.Add("ID_ERP", IDERP);
                values.Add("NAME", Name.Replace("'", " "));
                // E-mails are stored trimmed, lower-cased and with apostrophes as spaces so the
                // lookups, which change their argument the same way, can compare with plain
                // equality in SQL.
                values.Add("EMAIL_1", Email_1.Trim().ToLower().Replace("'", " "));
                values.Add("EMAIL_2", Email_2.Trim().ToLower().Replace("'", " "));
                values.Add("P_TYPE", PersonType);
                values.Add("PHONE_1", Phone_1.Replace("'", " "));
                values.Add("PHONE_2", Phone_2.Replace("'", " "));
                values.Add("ID_COMPANY", CompanyID);
                values.Add("NAME_COMPANY", CompanyName.Replace("'", " "));
                values.Add("ALIAS", Alias.Replace("'", " "));

                if (!isNewAccount)
                {
                    // The existing row is found by CRM id, not by this instance's ID. For example,
                    // if IDCRM 42 is stored in row 7, the filter becomes "ID = 7", whatever ID
                    // holds here. If the lookup fails, it shows its own message box before the
                    // exception reaches the catch below.
                    CRMAccountLink accountLink = getAccountLinkByIDCRM(IDCRM.ToString());

                    if (accountLink != null)
                    {
                        Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "UPDATE: " + accountLink.ID.ToString());
                        manager.addUpdateCommand(CRMAccountLink._TNAME, values, "ID = " + accountLink.ID);
                    }
                    else
                    {
                        Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "INSERT: " + IDCRM.ToString());
                        manager.addInsertCommand(CRMAccountLink._TNAME, values);
                    }
                }
                else
                {
                    // A new account is inserted without checking whether ID_CRM already exists, so
                    // a second row with the same CRM id can be added. The lookup then returns
                    // whichever of those rows the query yields first.
                    Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "INSERT: " + IDCRM.ToString());
                    manager.addInsertCommand(CRMAccountLink._TNAME, values);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and thrown on to the caller; no message box is shown
                // here.
                Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "ERROR: " + ex.Message + " - " + (ex.InnerException != null ? ex.InnerException.ToString() : ""));
                throw ex;
            }

            Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "End.");
            return this;
        }

        /// <summary>
        /// Returns every row, ordered by name regardless of case; an empty table gives an empty
        /// list.
        /// </summary>
        public static List<CRMAccountLink> loadAccounts()
        {
            Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "Init.");

            List<CRMAccountLink> accounts = new List<CRMAccountLink>();

            try
            {
                DataTable results = new SQLiteDatabase().GetDataTable("SELECT * FROM " + CRMAccountLink._TNAME + " ORDER BY NAME COLLATE NOCASE ");

                foreach (DataRow row in results.Rows)
                    accounts.Add(convertDataRowToCRMAccountLink(row));
            }
            catch (Exception ex)
            {
                // The inner exception is concatenated directly, so a missing one adds nothing to
                // the message.
                Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "ERROR: " + ex.Message + " - " + ex.InnerException);
                MessageBox.Show("The following error has occurred:\n\n" + ex.Message.ToString() + "\n\n");
                throw ex;
            }

            Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "End.");
            return accounts;
        }

        public static List<CRMAccountLink> getAccountsByEmail(string email)
        {
            Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "Init. Email: " + email);

            List<CRMAccountLink> accounts = new List<CRMAccountLink>();

            try
            {
                email = email.Trim().ToLower().Replace("'", " ");
                // A row matches when either e-mail column equals the argument. Each matching row
                // appears once even if both columns match.
                DataTable results = new SQLiteDatabase().GetDataTable("SELECT * FROM " + CRMAccountLink._TNAME + " WHERE EMAIL_1 = '" + email + "' OR EMAIL_2 = '" + email + "' ORDER BY NAME COLLATE NOCASE");

                foreach (DataRow row in results.Rows)
                    accounts.Add(convertDataRowToCRMAccountLink(row));
            }
            catch (Exception ex)
            {
                Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "ERROR: " + ex.Message + " - " + (ex.InnerException != null ? ex.InnerException.ToString() : ""));
                MessageBox.Show("The following error has occurred:\n\n" + ex.Message.ToString() + "\n\n");
                throw ex;
            }
            return accounts;
        }

        /// <summary>
        /// fullName carries the name and the alias joined by "/$/". "Ann Lee/$/Annie" gives "Ann
        /// Lee". A fullName without the separator, or a null one, gives "".
        /// </summary>
        private static String getAccountName(CRMOutlook.model.account acc)
        {
            if (acc.fullName != null && acc.fullName.Contains("/$/"))
            {
                String[] names = acc.fullName.Split(new string[] { "/$/" }, StringSplitOptions.None);

                return names[0];
            }

            return "";
        }

        /// <summary>
        /// Split keeps empty parts, so index 1 exists whenever the separator is present.
        /// "a/$/b/$/c" gives "b", and anything after a second separator is dropped.
        /// </summary>
        private static String getAccountAlias(CRMOutlook.model.account acc)
        {
            if (acc.fullName != null && acc.fullName.Contains("/$/"))
            {
                String[] names = acc.fullName.Split(new string[] { "/$/" }, StringSplitOptions.None);

                return names[1];
            }

            return "";
        }

        /// <summary>
        /// Builds a fresh link under the given local ID without reading the database. The name and
        /// alias both come from splitting fullName.
        /// </summary>
        public static CRMAccountLink createValrelinAccountLink(CRMOutlook.model.account acc, int ID)
        {
            Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "Init. account: " + acc.fullName);

            CRMAccountLink link = new CRMAccountLink();
            link.ID = ID;
            // Convert.ToInt32 turns a null idCRM into 0 and throws on non-numeric text; nothing
            // here catches that.
            link.IDCRM = Convert.ToInt32(acc.idCRM);
            link.IDERP = acc.idERP;
            link.Name = getAccountName(acc); 
            link.Email_1 = acc.email1;
            link.Email_2 = acc.email2;
            link.CompanyName = acc.cCompany;
            link.CompanyID = acc.idCompany;
            // Any pType beginning with "VINCULO_P" has every "VINCULO_PAI_" removed; all others
            // have every "VINCULO_FILHO_" removed. "VINCULO_PAI_X" gives "X". A null pType throws
            // at StartsWith.
            if (acc.pType.StartsWith("VINCULO_P"))
            {
                link.PersonType = acc.pType.Replace("VINCULO_PAI_","");
            }
            else
            {
                link.PersonType = acc.pType.Replace("VINCULO_FILHO_", "");
            }
            link.Phone_1 = acc.phone1;
            link.Phone_2 = acc.phone2;
            link.Alias = getAccountAlias(acc); 
            
            Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "End.");
            return link;
        }

        /// <summary>
        /// Starts from the stored row with the same CRM id, if there is one, so its local ID is
        /// kept. Otherwise it starts from a new instance whose ID is 0. All other fields are then
        /// overwritten from the account.
        /// </summary>
        public static CRMAccountLink getLocalValrelinAccountLink(CRMOutlook.model.account acc)
        {
            Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "Init. account: " + acc.fullName);

            CRMAccountLink link = getAccountLinkByIDCRM(acc.idCRM);
            if (link==null)
            {
                link = new CRMAccountLink();
            }

            link.IDCRM = Convert.ToInt32(acc.idCRM);
            link.IDERP = acc.idERP;
            link.Name = getAccountName(acc);
            link.Email_1 = acc.email1;
            link.Email_2 = acc.email2;
            link.CompanyName = acc.cCompany;
            link.CompanyID = acc.idCompany;
            // Unlike createValrelinAccountLink, the person type is copied without removing any
            // prefix, so values stored through the two paths can differ for the same account.
            link.PersonType = acc.pType;
            link.Phone_1 = acc.phone1;
            link.Phone_2 = acc.phone2;
            link.Alias = getAccountAlias(acc);

            Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "End.");
            return link;
        }

        /// <summary>
        /// Returns the first row whose ID_CRM equals the parsed number, or null if none does.
        /// </summary>
        public static CRMAccountLink getAccountLinkByIDCRM(string idCRM)
        {
            Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "Init. ID: " + idCRM);

            CRMAccountLink link = null;
            try
            {
                long numericId;
                // Text that is not a whole number becomes SQL NULL. Because "ID_CRM = NULL" is
                // never true, "42" finds rows with ID_CRM 42, while "abc", "" or null find none,
                // and the method returns null.
                string idFilter = long.TryParse(idCRM, out numericId) ? numericId.ToString() : "NULL";
                DataTable results = new SQLiteDatabase().GetDataTable("SELECT * FROM " + CRMAccountLink._TNAME + " WHERE ID_CRM = " + idFilter);

                // The loop returns on its first row, so any further matches are ignored.
                foreach (DataRow row in results.Rows)
                {
                    link = convertDataRowToCRMAccountLink(row);
                    Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "End.");
                    return link;
                }
            }
            catch (Exception ex)
            {
                Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "ERROR: " + ex.Message + " - " + (ex.InnerException != null ? ex.InnerException.ToString() : ""));
                MessageBox.Show("The following error has occurred:\n\n" + ex.Message.ToString() + "\n\n");
                throw ex;
            }
            
            return null;
        }

        /// <summary>
        /// Pairs a CRM id with an e-mail address. The private setters mean both values are fixed by
        /// the constructor.
        /// </summary>
        public struct AccountData
        {
            /// <summary>
            /// Chaining to this() zero-initialises the struct first, which lets the constructor
            /// assign through the auto-properties.
            /// </summary>
            public AccountData(int _idCRM, string _email) : this()
            {
                idCRM = _idCRM;
                email = _email;
            }

            public int idCRM { get; private set; }
            public string email { get; private set; }
        }

        /// <summary>
        /// Returns true if any stored row has the normalised address in EMAIL_1 or EMAIL_2. EMAIL_1
        /// is checked first, and EMAIL_2 is queried only when that finds nothing.
        /// </summary>
        public static Boolean isCRMAccountLinkOnAddin(string email)
        {
            Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "Init. Email: " + email);

            try
            {
                email = email.Trim().ToLower().Replace("'", " ");

                // LIMIT 1 is enough here, since only the presence of a row is tested.
                DataTable results = new SQLiteDatabase().GetDataTable("SELECT ID FROM " + CRMAccountLink._TNAME + " WHERE EMAIL_1 = '" + email + "' LIMIT 1");

                if (results.Rows.Count > 0)
                {
                    Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "Found.");
                    return true;
                }
                else
                {
                    results = new SQLiteDatabase().GetDataTable("SELECT ID FROM " + CRMAccountLink._TNAME + " WHERE EMAIL_2 = '" + email + "' LIMIT 1");
                    Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "Found: " + (results.Rows.Count > 0) );
                    return results.Rows.Count > 0;
                }
            }
            catch (Exception ex)
            {
                Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "ERROR: " + ex.Message + " - " + (ex.InnerException != null ? ex.InnerException.ToString() : ""));
                MessageBox.Show("The following error has occurred:\n\n" + ex.Message.ToString() + "\n\n");
                throw ex;
            }
        }

        /// <summary>
        /// Columns are read by name, so the row must come from a SELECT * on this table. A query
        /// that selects only ID, as in isCRMAccountLinkOnAddin, could not be converted.
        /// </summary>
        private static CRMAccountLink convertDataRowToCRMAccountLink(DataRow r)
        {
            Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "Init. Name: " + r["NAME"].ToString());

            CRMAccountLink link = new CRMAccountLink();
            // DBNull converts to "", so a NULL ID or ID_CRM makes Convert.ToInt32 throw a
            // FormatException. A NULL text column simply becomes "".
            link.ID         = Convert.ToInt32(r["ID"].ToString());
            link.IDCRM      = Convert.ToInt32(r["ID_CRM"].ToString());
            link.IDERP      = r["ID_ERP"].ToString();
            link.Name       = r["NAME"].ToString();
            // E-mails are trimmed and lower-cased again on read, so values stored in another form
            // still come back normalised.
            link.Email_1    = r["EMAIL_1"].ToString().Trim().ToLower();
            link.Email_2    = r["EMAIL_2"].ToString().Trim().ToLower();
            link.PersonType = r["P_TYPE"].ToString();
            link.CompanyID  = r["ID_COMPANY"].ToString();
            link.CompanyName= r["NAME_COMPANY"].ToString();
            link.Phone_1    = r["PHONE_1"].ToString();
            link.Phone_2    = r["PHONE_2"].ToString();
            link.Alias      = r["ALIAS"].ToString();

            Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "End.");

            return link;
        }
    }
}
