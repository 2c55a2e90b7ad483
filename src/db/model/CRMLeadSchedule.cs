/*
 * Stores scheduled leads in CRM_LEAD_SCHEDULE, each with a name, email and three phone numbers.
 * scheduleLead builds an unsaved lead with a new ID, and save inserts it under that ID.
 * loadSchedules reads every stored lead back, and hasLeadSchedules checks whether any exists. The
 * phone properties map to the columns C_RESID (Home), C_COMER (Business) and C_CEL (Mobile), both
 * in save and in convertDataRowToCRMLeadSchedule. Errors are logged and shown in a message box
 * instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Security.Cryptography;
using System.Reflection;
using System.Windows.Forms;
using CRMOutlook.model;
using System.ComponentModel;

namespace CRMOutlook.db.model
{
    class CRMLeadSchedule
    {
        private int _id;
        private string _name;
        private string _email;
        private string _telHome;
        private string _telBusiness;
        private string _telMobile;

        /// <summary>
        /// ID is hidden from property-bound views such as grids, leaving the name, email and phones
        /// visible.
        /// </summary>
        [Browsable(false)]
        public int ID
        {
            get { return _id; }
            set { _id = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string Email
        {
            get { return _email; }
            set { _email = value; }
        }

        public string Home
        {
            get { return _telHome; }
            set { _telHome = value; }
        }

        public string Business
        {
            get { return _telBusiness; }
            set { _telBusiness = value; }
        }
        
        public string Mobile
        {
            get { return _telMobile; }
            set { _telMobile = value; }
        }

        public static readonly string _TNAME = "CRM_LEAD_SCHEDULE";
        /// <summary>
        /// Phone columns allow 60 characters, and email and name allow 400 each.
        /// </summary>
        public static readonly string _STCREATE =
            "CREATE TABLE " + _TNAME + " (" +
            "ID INTEGER PRIMARY KEY ASC, " +
            "C_EMAIL VARCHAR(400), " +
            "C_NAME VARCHAR(400), " +
            "C_RESID VARCHAR(60), " +
            "C_COMER VARCHAR(60), " +
            "C_CEL VARCHAR(60)" +
            ");";

        public CRMLeadSchedule save()
        {
            // The name is logged before anything else; a null name simply logs as empty.
            Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "Init. name: " + this.Name);   

            try
            {
                Dictionary<String, String> leads = new Dictionary<String, String>();
                // save does not assign an ID; it must already be set, as scheduleLead does, or a
                // lead made with new CRMLeadSchedule() is inserted with ID 0. Null strings go into
                // the dictionary as they are.
                leads.Add("ID", this.ID.ToString());
                leads.Add("C_EMAIL", this.Email);
                leads.Add("C_NAME", this.Name);
                leads.Add("C_RESID", this.Home);
                leads.Add("C_COMER", this.Business);
                leads.Add("C_CEL", this.Mobile);

                new SQLiteDatabase().Insert(_TNAME, leads);
            }
            catch (Exception e)
            {
                Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "ERROR: " + e.Message + " - " + (e.InnerException != null ? e.InnerException.ToString() : ""));
                MessageBox.Show("The following error has occurred:\n\n" + e.Message.ToString() + "\n\n");
            }
            Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "End.");   
            return this;
        }

        /// <summary>
        /// The phone parameters come as mobile, business, home, the reverse of the Home, Business,
        /// Mobile property order, so positional callers must follow this signature.
        /// </summary>
        public static CRMLeadSchedule scheduleLead(string email, string name, 
            string mobile, string business, string home)
        {
            Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "Init. name: " + name);   

            CRMLeadSchedule lead = new CRMLeadSchedule();

            // The ID is taken when the lead is built, not when it is saved; a lead built but never
            // saved still consumed that call to getNextID.
            lead.ID = AddinHelper.getNextID(_TNAME);
            lead.Email = email;
            lead.Name = name;
            lead.Mobile = mobile;
            lead.Business = business;
            lead.Home = home;

            Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "End.");   

            return lead;
        }

        public static List<CRMLeadSchedule> loadSchedules()
        {
            Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "Init.");   

            List<CRMLeadSchedule> lst = new List<CRMLeadSchedule>();

            try
            {
                // No ORDER BY, so leads come back in the database's order.
                DataTable datTabela = new SQLiteDatabase().GetDataTable("SELECT * FROM " + _TNAME);

                foreach (DataRow row in datTabela.Rows)
                {
                    lst.Add(convertDataRowToCRMLeadSchedule(row));
                }

            }
            catch (Exception e)
            {
                Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "ERROR: " + e.Message + " - " + (e.InnerException != null ? e.InnerException.ToString() : ""));
                MessageBox.Show("The following error has occurred:\n\n" + e.Message.ToString() + "\n\n");
            }

            Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "End.");   
            // On error the list holds only the leads converted before the failure.
            return lst;
    
        }

        public static bool hasLeadSchedules()
        {
            Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "Init.");   
            bool found = false;

            try
            {
                // LIMIT 1 reads at most one row, since only existence matters.
                DataTable datTabela = new SQLiteDatabase().GetDataTable("SELECT ID FROM " + _TNAME + " LIMIT 1");

                found = datTabela.Rows.Count > 0;

                Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "End.");   
                return found;

            }
            catch (Exception e)
            {
                Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "ERROR: " + e.Message + " - " + (e.InnerException != null ? e.InnerException.ToString() : ""));
                MessageBox.Show("The following error has occurred:\n\n" + e.Message.ToString() + "\n\n");
      
                // found is still false here, so a failed query looks like an empty table.
                return found;
            }
        }

        private static CRMLeadSchedule convertDataRowToCRMLeadSchedule(DataRow row)
        {
            // Reading C_NAME for the log happens before any mapping, so a row without that column
            // fails here, before the object is built.
            Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "Init. row: " + row["C_NAME"].ToString());   

            CRMLeadSchedule lead = new CRMLeadSchedule();

            // A null ID column becomes an empty string and throws FormatException, which
            // loadSchedules catches.
            lead.ID = Convert.ToInt32(row["ID"].ToString());
            lead.Email = row["C_EMAIL"].ToString();
            lead.Name = row["C_NAME"].ToString();
            lead.Home = row["C_RESID"].ToString();
            lead.Business = row["C_COMER"].ToString();
            lead.Mobile = row["C_CEL"].ToString();

            Addin.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "End.");   
            return lead;
        }
    }
}
