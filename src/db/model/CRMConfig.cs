/*
 * Holds the add-in's single configuration record in CRM_CONFIG: login, password, server address,
 * protocol and six on/off flags. save only updates the row whose ID is 1 and never inserts, so
 * that row must exist beforehand; getDefaultValues supplies a full set of column values with ID 1.
 * save writes the password protected with DPAPI for the current Windows user and encoded as
 * Base64. loadConfig reverses that through unprotectPassword, which falls back to the stored text
 * when it is not a protected value. Flags are written as 1 or 0 and read back as true for anything
 * except "0".
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace CRMOutlook.db.model
{
    class CRMConfig
    {
        private int    _id;
        private string _login;
        private string _password;
        private string _server;
        private bool _inAccount;
        private bool _inLead;
        private bool _inContact;
        private bool _inPublic;
        private bool _inSupplier;
        private bool _isIntegrated;
        private string _protocol;

        public static readonly string _TNAME = "CRM_CONFIG";
        /// <summary>
        /// Flag columns are INTEGER(1) holding 1 or 0; WEB_PROTOCOL is VARCHAR(5), which fits the
        /// HTTPS default.
        /// </summary>
        public static readonly string _STCREATE = 
            "CREATE TABLE " + _TNAME + " (" +
            "ID INTEGER PRIMARY KEY ASC, " +
            "LOGIN VARCHAR(100), "+
            "PASSWORD VARCHAR(100), "+
            "ADDRESS VARCHAR(200), "+
            "IN_ACCOUNT INTEGER(1), "+
            "IN_LEAD INTEGER(1), "+
            "IN_CONTACT INTEGER(1), "+
            "IN_PUBLIC INTEGER(1), "+
            "IN_SUPPLIER INTEGER(1), "+
            "IS_INTEGRATED INTEGER(1), "+
            "WEB_PROTOCOL VARCHAR(5)"+
            ");";

        public int ID
        { 
            get {return _id;}
            set { _id = value; }
        }
        public string Login
        {
            get { return _login; }
            set { _login = value; }
        }

        public String Password
        {
            get { return _password; }
            set { _password = value; }
        }

        public String Server
        {
            get { return _server; }
            set { _server = value; }
        }

        public Boolean inAccount
        {
            get { return _inAccount; }
            set { _inAccount = value; }
        }

        public Boolean inLead
        {
            get { return _inLead; }
            set { _inLead = value; }
        }

        public Boolean inContact
        {
            get { return _inContact; }
            set { _inContact = value; }
        }

        public Boolean inPublic
        {
            get { return _inPublic; }
            set { _inPublic = value; }
        }

        public Boolean inSupplier
        {
            get { return _inSupplier; }
            set { _inSupplier = value; }
        }

        public Boolean isIntegrated
        {
            get { return _isIntegrated; }
            set { _isIntegrated = value; }
        }

        public String Protocol
        {
            get { return _protocol; }
            set { _protocol = value; }
        }




        public CRMConfig save()
        {
            Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "Init.");

            try
            {
                SQLiteDatabase db = new SQLiteDatabase();

                // Every column except ID is rewritten on each save. A null Password makes
                // Encoding.UTF8.GetBytes throw below, so the catch runs and nothing is updated.
                Dictionary<String, String> cfg = new Dictionary<String, String>();
                cfg.Add("LOGIN", this.Login);
                // The password is kept protected for the Windows user (DPAPI), never in plain text.
                cfg.Add("PASSWORD", Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(this.Password), null, DataProtectionScope.CurrentUser)));
                cfg.Add("ADDRESS", this.Server);
                // Each flag is stored as 1 for true and 0 for false, the form loadConfig expects.
                cfg.Add("IN_ACCOUNT", (inAccount?1:0).ToString());
                cfg.Add("IN_LEAD", (inLead ? 1 : 0).ToString());
                cfg.Add("IN_CONTACT", (inContact ? 1 : 0).ToString());
                cfg.Add("IN_PUBLIC", (inPublic ? 1 : 0).ToString());
                cfg.Add("IN_SUPPLIER", (inSupplier ? 1 : 0).ToString());
                cfg.Add("IS_INTEGRATED", (isIntegrated ? 1 : 0).ToString());
                cfg.Add("WEB_PROTOCOL", Protocol);

                // Only the row with ID 1 is targeted; because save never inserts, that row has to
                // be created first.
                db.Update(_TNAME, cfg, "ID = 1");
                Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "Saved.");       
        
            }
            catch (Exception e)
            {
                Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "ERROR: " + e.Message + " - " + (e.InnerException != null ? e.InnerException.ToString() : ""));
                MessageBox.Show("The following error has occurred:\n\n" + e.Message.ToString() + "\n\n");
            }

            Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "End.");       
            return this;
        }

        public static CRMConfig loadConfig()
        {
            Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "Init.");       
            // With no rows in the table, this fresh object is returned with null strings and every
            // flag false.
            CRMConfig conf = new CRMConfig();

            try
            {
                SQLiteDatabase db = new SQLiteDatabase();                

                string strSql = "SELECT * FROM " + _TNAME;

                DataTable datTabela = db.GetDataTable(strSql);

                // If the table held several rows, each would overwrite conf in turn and the last
                // one read would win.
                foreach (DataRow row in datTabela.Rows)
                {
                    conf.Login = row["LOGIN"].ToString();
                    // The column may hold a protected Base64 value written by save or plain text
                    // from the defaults; unprotectPassword handles both.
                    conf.Password = unprotectPassword(row["PASSWORD"].ToString());
                    conf.Server = row["ADDRESS"].ToString();
                    // Only the exact text "0" reads as false; "1", an empty string from a null
                    // column or any other value reads as true.
                    conf.inAccount = (row["IN_ACCOUNT"].ToString() == "0" ? false : true);
                    conf.inLead = (row["IN_LEAD"].ToString() == "0" ? false : true);
                    conf.inContact = (row["IN_CONTACT"].ToString() == "0" ? false : true);
                    conf.inPublic = (row["IN_PUBLIC"].ToString() == "0" ? false : true);
                    conf.inSupplier = (row["IN_SUPPLIER"].ToString() == "0" ? false : true);
                    conf.isIntegrated = (row["IS_INTEGRATED"].ToString() == "0" ? false : true);
                    conf.Protocol = row["WEB_PROTOCOL"].ToString();
                }

            }
            catch (Exception e)
            {
                Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "ERROR: " + e.Message + " - " + (e.InnerException != null ? e.InnerException.ToString() : ""));       
                MessageBox.Show("The following error has occurred:\n\n" + e.Message.ToString() + "\n\n");
            }
            Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "End.");       
            // After an error conf keeps whatever fields were filled before the exception.
            return conf;
        }

        /// <summary>
        /// The password that save protected; a value stored in plain text, as the seeded default or
        /// a row saved before, is read as it is.
        /// </summary>
        private static string unprotectPassword(string stored)
        {
            try
            {
                // Decodes Base64 first, then unprotects with CurrentUser scope, so only the
                // Windows account that ran save can recover the password; for any other account
                // the stored Base64 text comes back instead.
                return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(stored), null, DataProtectionScope.CurrentUser));
            }
            catch (FormatException)
            {
                // Plain text that is not valid Base64 fails FromBase64String and is returned as
                // stored.
                return stored;
            }
            catch (CryptographicException)
            {
                // Valid Base64 that DPAPI cannot unprotect, such as a plain password that happens
                // to parse as Base64 or data protected for another user, is also returned
                // unchanged.
                return stored;
            }
        }

        /// <summary>
        /// Returns one column-to-value map covering every column of _STCREATE for the row with ID
        /// 1. The password here is plain text, which unprotectPassword accepts on load. IN_ACCOUNT,
        /// IN_LEAD, IN_CONTACT and IN_SUPPLIER start on; IN_PUBLIC and IS_INTEGRATED start off.
        /// </summary>
        public static Dictionary<String, String> getDefaultValues(){
            Dictionary<String, String> defVal = new Dictionary<String, String>();
            defVal.Add("ID", "1");
            defVal.Add("LOGIN", "usuario");
            defVal.Add("PASSWORD", "senha");
            defVal.Add("ADDRESS", "servidor:porta");
            defVal.Add("IN_ACCOUNT", "1");
            defVal.Add("IN_LEAD", "1");
            defVal.Add("IN_CONTACT", "1");
            defVal.Add("IN_SUPPLIER", "1");
            defVal.Add("IN_PUBLIC", "0");
            defVal.Add("IS_INTEGRATED", "0");
            defVal.Add("WEB_PROTOCOL", "HTTPS");
            return defVal;
        }
    }
}
